namespace VelraLio.Hardware.PinPad.Devices.Serial.Ingenico.Rba
{
    /// <summary>
    /// Zero means unknown, so a card status that has not been set never reads as inserted.
    /// </summary>
    enum RbaCardStatus
    {
        /// <summary>
        /// Unkown
        /// </summary>
        Unkown = 0,
        /// <summary>
        /// Inserted
        /// </summary>
        Inserted = 1,
        /// <summary>
        /// Removed
        /// </summary>
        Removed = 2
    }
}
