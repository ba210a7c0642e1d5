/*
 * Console entry point for the pin pad update. It hides library console output, reads the silent
 * switch, names a timestamped log file beside the executable, and runs DeviceUpdate with its own
 * progress and error handlers. Every message goes to the log, and also to the real console unless
 * running silently. An error flagged for the user produces at most one failure message box per
 * run, which is skipped in silent mode. The process waits three seconds before exiting.
 */
namespace PPD2UpdateDevice
{
    using System;
    using System.IO;
    using System.Reflection;
    using System.Threading;
    using System.Windows.Forms;
    using Common.Utilities;
    using Settings = Common.Utilities.Settings;
    using static Common.Utilities.Utilities.CrossPlatformUtilities;
    using VelraLio.Hardware.PinPad.Devices;

    internal delegate void ReportProgressHandler(string progress);

    /// <summary>
    /// The optional error code and text are logged only when a code is passed; showMessage asks for
    /// the one-time failure message box.
    /// </summary>
    internal delegate void ReportErrorHandler(string message, ResponseCodes? error = null, string errorMessage = null, bool showMessage = false);

    internal class Program
    {
        private const string LogFileNamePrefix = "PPD2UpdateDeviceLog_";

        private static string _logFileName;

        private static bool _errorMessageShown;

        private static bool _suppressUiElements;

        private static TextWriter _standardOut;
        private static StringWriter _redirectedOut;

        [STAThread]
        private static void Main(string[] args)
        {
            try
            {
                // prevent any library referenced console messages from being displayed.
                _redirectedOut = new StringWriter();
                // The original writer is kept so ReportProgress can switch back to it for its own
                // lines.
                _standardOut = Console.Out;
                Console.SetOut(_redirectedOut);

                // Silent mode is on only when the single argument is /S in any letter case; any
                // extra argument leaves it off.
                if (args.Length == 1 && args[0].ToUpper() == "/S")
                {
                    _suppressUiElements = true;
                }

                var uriBuilder = new UriBuilder(Assembly.GetExecutingAssembly().CodeBase);
                // The log goes in the assembly's folder, named with the prefix and a
                // yy-MM-dd.HH-mm-ss stamp, so each run writes a new file.
                _logFileName = Path.Combine(Path.GetDirectoryName(Uri.UnescapeDataString(uriBuilder.Path)), LogFileNamePrefix + DateTime.Now.ToString("yy-MM-dd.HH-mm-ss") + ".txt");

                // create device instance    
                using (var deviceUpdater = new DeviceUpdate())
                {
                    deviceUpdater.ReportProgress += ReportProgress;
                    deviceUpdater.ReportError += ReportError;

                    deviceUpdater.RunUpdate(_suppressUiElements);
                }
            }
            catch (Exception ex)
            {
                // In debug secure mode the full exception text, including the stack trace, is
                // logged before the short message that also triggers the failure box.
                if (Settings.Mode.isDebugSecure)
                {
                    ReportError(ex.ToString());
                }

                ReportError(ex.Message, null, null, true);
            }
            finally
            {
                ReportProgress("Pin Pad Device Update Process Completed");
                // Keeps the console window open for three seconds so the last lines can be read.
                Thread.Sleep(3000);
            }
        }

        private static void ReportProgress(string message)
        {
            if (!_suppressUiElements)
            {
                // Console.Out stays redirected for the rest of the run, so the real writer is
                // restored just for this line and then redirected again.
                Console.SetOut(_standardOut);
                Console.WriteLine(message);
                Console.SetOut(_redirectedOut);
            }

            LogMessage(message);
        }

        private static void ReportError(string message, ResponseCodes? error = null, string errorMessage = null, bool showMessage = false)
        {
            ReportProgress(message);

            if (error != null)
            {
                ReportProgress(error.ToString());
                ReportProgress(errorMessage);
            }

            if (showMessage)
            {
                ReportErrorMessageToUser();
            }
        }

        private static void ReportErrorMessageToUser()
        {
            // The flag is set even when the box is suppressed, so later errors never show a box in
            // the same run.
            if (!_errorMessageShown)
            {
                var message = "HARDWARE DEVICE UPDATE HAS FAILED." + Environment.NewLine + Environment.NewLine;

                if (SystemInformation.TerminalServerSession)
                {
                    message += "Remote Desktop Connection session was detected.  This has prevented the automatic update of the PIN Pad device.  Please verify hardware device configuration in the Device Setup window after installation has completed.";
                }
                else
                {
                    message += "An update to the PIN pad device was attempted and failed.  Please verify hardware device configuration in the Device Setup window after installation has completed.";
                }

                if (!_suppressUiElements)
                {
                    Utility.GenerateMessageBox(message, "HARDWARE DEVICE UPDATE HAS FAILED", CrossPlatformMessageBoxIcon.Error, CrossPlatformMessageBoxButtons.Ok);
                }

                _errorMessageShown = true;
            }
        }

        private static void LogMessage(string message)
        {
            // AppendAllText creates the file on first use; each line gets a millisecond time
            // stamp.
            File.AppendAllText(_logFileName, DateTime.Now.ToString("HH:mm:ss.fff") + " - " + message + Environment.NewLine);
        }
    }
}
