namespace VelraLio.Hardware.PinPad.Devices.Serial.Ingenico.Cpx
{
    /// <summary>
    /// Status byte of an F1 (EMV) response besides 0, which is success.
    /// </summary>
    enum VegaStatuses
    {
        /// <summary>
        /// An open-session request was refused because a session is already open; closing that
        /// session first lets the open succeed.
        /// </summary>
        SESSION_OPEN = 1
    }
}
