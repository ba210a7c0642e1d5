namespace VelraLio.Hardware.PinPad.Devices.Serial.Ingenico.Rba
{
    /// <summary>
    /// The numbers 0 to 7 match one to one with the display variables of the same names in
    /// RbaVariable, where those variables exist.
    /// </summary>
    enum RbaForms
    {
        /// <summary>
        /// Custom message with header and logo.
        /// </summary>
        CustomLogo = 0, // lg-neutral: IGNORE
        /// <summary>
        /// Yes/No message.
        /// </summary>
        YesNo = 1, // lg-neutral: IGNORE
        /// <summary>
        /// Long Yes/No message.
        /// </summary>
        YesNoLong = 2, // lg-neutral: IGNORE
        /// <summary>
        /// Custom message with header.
        /// </summary>
        CustomMessage = 3, // lg-neutral: IGNORE
        /// <summary>
        /// Custom message with header in small font.
        /// </summary>
        CustomMessageSmall = 4, // lg-neutral: IGNORE
        /// <summary>
        /// Credit/Debit message.
        /// </summary>
        CreditOrDebit = 5, // lg-neutral: IGNORE
        /// <summary>
        /// PIN entry with default message.
        /// </summary>
        PinEntry = 6, // lg-neutral: IGNORE
        /// <summary>
        /// Tip Prompt
        /// </summary>
        TipPrompt = 7
    }
}
