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
        FallbackManuallyEntered
    }
}
