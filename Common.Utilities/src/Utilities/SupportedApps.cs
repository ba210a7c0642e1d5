/*
 * Applications the library supports, with fixed IDs that are not contiguous; no member is 0, so
 * the default value names none.
 */
namespace Common.Utilities.Utilities
{
    internal enum SupportedApps
    {
        XpressLinkCloud = 8,
        XpressLink2 = 9,
        PinPadDevice = 13,
        RCM = 18,
        Updater = 19,
        Auro = 20,
        ProcessorSample = 21,
        DeviceUpdateMonitor = 22
    }
}
