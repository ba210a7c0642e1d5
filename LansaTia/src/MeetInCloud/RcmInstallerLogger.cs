using Common.Utilities.Logging;

namespace LansaTia.MeetInCloud
{
    /// <summary>
    /// The log of the token-set refresh and version report ("LoggerForRcm"): the updater's log
    /// folder, file LansaTia.
    /// </summary>
    internal class RcmInstallerLogger : PhoneHomeLogger { }
}
