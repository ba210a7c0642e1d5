namespace VelraLio.Hardware.PinPad.UI
{
    /// <summary>
    /// None, meaning no answer was recorded, is the default value; NoResponse is the separate case
    /// where the PC was asked but did not answer.
    /// </summary>
    enum PcResponse
    {
        /// <summary>
        /// No value for response
        /// </summary>
        None,
        /// <summary>
        /// The PC responded cancelled.
        /// </summary>
        Cancelled,
        /// <summary>
        /// The PC responded with YES
        /// </summary>
        Yes,
        /// <summary>
        /// The PC responded with NO
        /// </summary>
        No,
        /// <summary>
        /// The PC responded with RETRY
        /// </summary>
        Retry,
        /// <summary>
        /// The PC responded with DECLINE
        /// </summary>
        Decline,
        /// <summary>
        /// The PC response with ACCEPT
        /// </summary>
        Accept,
        /// <summary>
        /// The PC responded with a DEBIT selection
        /// </summary>
        Debit,
        /// <summary>
        /// The PC responded with a CREDIT selection
        /// </summary>
        Credit,
        /// <summary>
        /// No response for the PC
        /// </summary>
        NoResponse
    }
}
