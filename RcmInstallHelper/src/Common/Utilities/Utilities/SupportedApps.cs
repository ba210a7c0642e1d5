namespace Common.Utilities.Utilities
{
    /// <summary>
    /// Numbers are set explicitly and have gaps, so reordering members keeps their values.
    /// </summary>
    internal enum SupportedApps
    {
        /// <summary>
        /// Represents XLC
        /// </summary>
        XpressLinkCloud = 8,
        /// <summary>
        /// Represents XL2
        /// </summary>
        XpressLink2 = 9,
        /// <summary>
        /// Represents PPD
        /// </summary>
        PinPadDevice = 13,
        RCM = 18
    }
}
