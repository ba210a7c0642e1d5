namespace VelraLio.Hardware.PinPad.Devices.Serial.Ingenico.Rba
{
    /// <summary>
    /// Error = 3 is a separate preset frequency, not a higher pitch after High.
    /// </summary>
    internal enum RbaBeepTones
    {
        /// <summary>
        /// Low frequency.
        /// </summary>
        Low = 0, // lg-neutral: IGNORE
        /// <summary>
        /// Middle frequency.
        /// </summary>
        Middle = 1, // lg-neutral: IGNORE
        /// <summary>
        /// High frequency.
        /// </summary>
        High = 2, // lg-neutral: IGNORE
        /// <summary>
        /// Frequency of the error beep.
        /// </summary>
        Error = 3
    }
}
