/*
 * Maps each SupportedApps value to its name string, with PinPadDevice placed under XpressLink2 as
 * a backslash path; any other value gives "Unknown".
 */
namespace Common.Utilities.Utilities
{
    internal class AppUtilities
    {
        public static string GetAppName(SupportedApps app)
        {
            switch(app)
            {
                case SupportedApps.XpressLinkCloud: return "XLCloud";
                case SupportedApps.XpressLink2: return "XpressLink2";
                case SupportedApps.PinPadDevice: return "XpressLink2\\PinPadDevice";
                case SupportedApps.RCM: return "RCM";
                default: return "Unknown";
            }
        }
    }
}
