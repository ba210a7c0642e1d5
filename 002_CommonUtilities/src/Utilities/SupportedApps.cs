namespace Common.Utilities.Utilities
{
    /// <summary>
    /// The explicit numbers are not contiguous, so they can be matched against stored ids.
    /// </summary>
    internal enum SupportedApps
    {
        XpressLinkCloud = 8,
        XpressLink2 = 9,
        PinPadDevice = 13,
        RCM = 18,
        /// <summary>
        /// Names VelraLio.Updater's PhoneHome uses: PPD is the pin pad device (its version is read
        /// from the pin pad's UpdatePath.xml) and XLink2Client the XpressLink2 client. Updater and
        /// Auro have no known stored id; the numbers here only keep them apart.
        /// </summary>
        PPD = PinPadDevice,
        XLink2Client = XpressLink2,
        Updater = 19,
        Auro = 20,
        /// <summary>
        /// Names VelraLio.Transactions' loggers use: XL2 is XpressLink2 (XpressLinkLogger), and
        /// VelraLio the XLCloud client's log (CloudLogger).
        /// </summary>
        XL2 = XpressLink2,
        VelraLio = XpressLinkCloud,
        /// <summary>
        /// Names the pin pad library (VelraLio.Hardware.PinPad) uses: PinPad is the pin pad device
        /// (its log folder); ProcessorSample has no known stored id.
        /// </summary>
        PinPad = PinPadDevice,
        ProcessorSample = 21
    }
}
