namespace VelraLio.Hardware.PinPad.Devices.Serial.Ingenico.Rba
{
    /// <summary>
    /// Error = 3 is a separate preset duration, not a longer step after Long.
    /// </summary>
    enum RbaBeepDuration
    {
        /// <summary>
        /// Duration of the click.
        /// </summary>
        Click = 0, // lg-neutral: IGNORE
        /// <summary>
        /// Short duration.
        /// </summary>
        Short = 1, // lg-neutral: IGNORE
        /// <summary>
        /// Long duration.
        /// </summary>
        Long = 2, // lg-neutral: IGNORE
        /// <summary>
        /// Duration of the error beep.
        /// </summary>
        Error = 3
    }
}
