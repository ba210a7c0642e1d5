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
        VoicePost = 10,

        // The names the pin pad devices (VelraLio.Hardware.PinPad) give the same entry methods.
        Undefined = Unknown,
        CardEntryMethodUnknown = Unknown,
        Swipe = Swiped,
        SwipedCard = Swiped,
        Msr = Swiped,
        MSR = Swiped,
        /// <summary>A swipe on the CPX pad's combined reader.</summary>
        MagSwipeCtls = Swiped,
        /// <summary>POS entry mode 02: the card's magnetic stripe read by an EMV terminal.</summary>
        EmvMagneticStripe = Swiped,
        Manual = ManuallyEntered,
        ManualCard = ManuallyEntered,
        ManualTrack = ManuallyEntered,
        Keyed = ManuallyEntered,
        /// <summary>RBA card source "H": the account keyed on the pad.</summary>
        KeyedWithSwipe = ManuallyEntered,
        /// <summary>RBA card source "E": the account keyed on the pad.</summary>
        KeyedWithIdtech = ManuallyEntered,
        EmvContactless = ProximityReader,
        ContactlessIcc = ProximityReader,
        TapCard = ProximityReader,
        EmvContactlessMagstripe = ProximityReaderMsd,
        ContactlessMsdMagStripe = ProximityReaderMsd,
        /// <summary>
        /// RBA card source "C" of a track-data (23.0) reply: the card was tapped and read in
        /// magnetic-stripe mode.
        /// </summary>
        ICC = ProximityReaderMsd,
        Emv = ChipReader,
        EmvChip = ChipReader,
        ChipCard = ChipReader,
        MsrFromChip = FallbackSwiped,
        Fallback = FallbackSwiped,
        MagneticStripeFallback = FallbackSwiped,
        ManualTrackFromChip = FallbackManuallyEntered,
        EmvWithManualFallback = FallbackManuallyEntered,
        KeyedFallback = FallbackManuallyEntered
    }
}
