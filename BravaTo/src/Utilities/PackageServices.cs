/*
 * Starts a downloaded installer as a new process after warning the tray application that an update
 * is beginning. The tray message goes out first, then the process starts with the "runas" verb.
 * Only the new process's id is returned, and the method does not wait for the process to exit.
 */
using System.Diagnostics;
using Common.Utilities.CommonInterfaces;
using Common.Utilities.Logging;
using Ioc = Common.Utilities.Ioc.Container;

namespace BravaTo.Utilities
{
    internal class PackageServices : IPackageServices
    {
        private readonly IProcessHelper _processHelper;
        private readonly ILogger _logger;
        private readonly ITrayAppMessage _trayAppMessage;
        /// <summary>
        /// The "\n" splits the warning into two lines where the tray application displays it.
        /// </summary>
        private const string _message = "An update is about to begin. \nTransaction processing may be temporarily unavailable.";

        public PackageServices()
        {
            _processHelper = Ioc.Get<IProcessHelper>();
            _logger = Ioc.Get<ILogger>("LoggerForOEUInstallService");
            _trayAppMessage = Ioc.Get<ITrayAppMessage>();
        }

        /// <summary>
        /// Returns the started process's id; the caller must track the process itself to learn when
        /// it finishes.
        /// </summary>
        public int RunPackage(string fileName, string ProcessArguments, string workingDirectory)
        {
            ProcessStartInfo processInfo = new ProcessStartInfo()
            {
                WorkingDirectory = workingDirectory,
                FileName = fileName,
                Verb = "runas",
                Arguments = ProcessArguments
            };

            _logger.Log("HandleEzUpdatePush - Sending outgoing message to tray application", LoggingLevel.Message);
            // Sent before the process starts, so the user sees the warning before the update runs.
            _trayAppMessage.SendMessageToTrayApp(_message);
            _logger.Log("HandleEzUpdatePush - Message Sent", LoggingLevel.Message);

            return _processHelper.StartNewProcess(processInfo).Id;
        }
    }
}
