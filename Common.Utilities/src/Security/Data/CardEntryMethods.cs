namespace Common.Utilities.Security.Data
{
    /// <summary>
    /// Fallback values mark swiped or keyed entry used in place of a chip read.
    /// </summary>
    public enum CardEntryMethods
    {
        Unknown,
        Swiped,
        ManuallyEntered,
        ProximityReader,
        ProximityReaderMsd,
        ChipReader,
        FallbackSwiped,
        FallbackManuallyEntered,
        /// <summary>
        /// A contactless read the CPX pad reports as a magnetic-stripe entry rather than an MSD one
        /// (consumer device CVM, contact chip decline or a decline).
        /// </summary>
        ContactlessMagSwipe = 8,
        /// <summary>
        /// A chip read with no PIN (XpressLink2's Canadian handler), and a voice-authorised
        /// post (XpressLink2's US handler).
        /// </summary>
        PinlessEmv = 9,
        VoicePost = 10

    }
}
