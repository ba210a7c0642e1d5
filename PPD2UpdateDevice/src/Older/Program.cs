/*
 * Runs a console pass that initializes a PIN pad device, asks it whether an update is available or
 * required, applies the update if so, and then re-initializes the device. Main drives the
 * sequence, ValidateUpdate decides whether to update, and PerformUpdate runs it, choosing the
 * silent or interactive call from the "/S" flag. Every step goes through ReportProgress, which
 * prints to the console unless UI is suppressed and always appends a timestamped line to a log
 * file in the running assembly's folder. The static fields are shared state: the log path must be
 * set before the first message, and the device must exist before ReportError is given a result
 * code.
 */
using System;

namespace PPD2UpdateDevice
{
    using System.IO;
    using System.Reflection;
    using VelraLio.Hardware.PinPad;
    using VelraLio.Hardware.PinPad.Devices;
    using Common.Utilities.Utilities;

    class Program
    {
        private const string LogFileNamePrefix = "PPD2UpdateDeviceLog_";
        /// <summary>
        /// Built once in Main from the assembly folder and start time; it must be assigned before
        /// any message is reported.
        /// </summary>
        private static string _logFileName;
        private static PinPadDevice2 _ppd;
        /// <summary>
        /// Keeps the failure text to one showing per run, even when several steps report errors
        /// with showMessage set.
        /// </summary>
        private static bool _errorMessageShown = false;
        private static bool _suppressUiElements = false;

        [STAThread]
        static void Main(string[] args)
        {
            try
            {
                // Only a single argument equal to "/S" in any letter case turns on silent mode;
                // "/S" with extra arguments leaves the UI on.
                if (args.Length == 1 && args[0].ToUpper() == "/S")
                {
                    _suppressUiElements = true;
                }

                // CodeBase is a file URI, so UriBuilder and UnescapeDataString turn it into a
                // local path; a folder escaped as "My%20Apps" becomes "My Apps".
                string executingAssemblyFilename = Assembly.GetExecutingAssembly().CodeBase;
                UriBuilder uri = new UriBuilder(executingAssemblyFilename);
                string path = Uri.UnescapeDataString(uri.Path);
                // The timestamp in the name gives each run, to the second, its own log file.
                _logFileName = Path.Combine(Path.GetDirectoryName(path), LogFileNamePrefix + DateTime.Now.ToString("yy-MM-dd.HH-mm-ss") + ".txt");
                ReportProgress("Pin Pad Device Update Process Started");

                _ppd = new PinPadDevice2();

                // Silently initialize the device
                ReportProgress("Initializing Device");
                var result = _ppd.SilentInit();
                switch (result)
                {
                    // No device is configured
                    case ResponseCodes.RC_Failure:
                    // RC_Failure is handled like no configured device: logged as progress,
                    // returning without the failure dialog, though the finally block still runs.
                    case ResponseCodes.RC_DeviceNotConfigured:
                        ReportProgress("Initializing Device - No Device Configured");
                        return;

                    // The device returned successfully
                    case ResponseCodes.RC_Success:
                        ReportProgress("Initializing Device - Success");
                        break;

                    // Something failed while initializing the device
                    default:
                        // Any other code logs its name and the device's text for it and raises the
                        // failure dialog.
                        ReportError("Initializing Device - Failed", result, true);
                        return;
                }


                ReportProgress("Checking Device For Update");

                bool updateIsAvailable;
                bool updateIsRequired;
                result = _ppd.CheckForDeviceUpdate(out updateIsAvailable, out updateIsRequired);
                switch (result)
                {
                    // Success
                    case ResponseCodes.RC_Success:
                        ReportProgress("Checking Device For Update - Success");
                        // Any needed update runs inside this case, before the connection is
                        // re-initialized below.
                        ValidateUpdate(updateIsAvailable, updateIsRequired);
                        break;

                    // The device type is not supported
                    case ResponseCodes.RC_NotSupported:
                        ReportProgress("Checking Device For Update - Device Not Supported - Exiting");
                        return;

                    // Some unknown error has occurred
                    default:
                        ReportError("Checking Device For Update - Failed", result, true);
                        return;
                }


                ReportProgress("Closing Connection to Device");
                // The connection is closed by calling SilentInit again; a failure here is logged
                // without the code details or the dialog.
                result = _ppd.SilentInit();
                if (result != ResponseCodes.RC_Success)
                {
                    ReportError("Closing Connection to Device - Failure");
                    return;
                }
                ReportProgress("Closing Connection to Device - Success");
            }
            catch (Exception exc)
            {
                // An exception from any step is logged by its message and raises the failure
                // dialog.
                ReportError(exc.Message, showMessage: true);
            }
            finally
            {
                ReportProgress("Pin Pad Device Update Process Completed");
                // The pause runs on every exit path, including the early returns, holding the
                // console for three seconds before the process ends.
                System.Threading.Thread.Sleep(3000);
            }
        }

        private static void ValidateUpdate(bool updateIsAvailable, bool updateIsRequired)
        {
            // Either flag alone is enough to update; with both set, both progress lines are logged
            // before one PerformUpdate call.
            if (!updateIsAvailable && !updateIsRequired)
            {
                ReportProgress("Checking Device For Update - Success - Update Not Needed");
                return;
            }

            if (updateIsAvailable)
            {
                ReportProgress("Checking Device For Update - Success - Update Available");
            }

            if (updateIsRequired)
            {
                ReportProgress("Checking Device For Update - Success - Update Required");
            }

            PerformUpdate();
        }


        private static void PerformUpdate()
        {
            ReportProgress("Device Update Process - Starting");

            ResponseCodes result;
            if (_suppressUiElements)
            {
                result = _ppd.SilentDeviceUpdate();
            }
            else
            {
                result = _ppd.DeviceUpdate();
            }

            // Logged whatever the result; success or failure is reported after it.
            ReportProgress("Device Update Process - Complete");

            if (result != ResponseCodes.RC_Success)
            {
                ReportError("Device Update Process - Failure", result, true);
                return;
            }

            ReportProgress("Device Update Process - Success");
        }


        private static void ReportProgress(string message)
        {
            if (!_suppressUiElements)
            {
                Console.WriteLine(message);
            }
            LogMessage(message);
        }
        /// <summary>
        /// With a code, the enum name and the device's text for it are logged too, which reads
        /// _ppd, so calls passing a code come only after the device is created.
        /// </summary>
        private static void ReportError(string message, ResponseCodes? error = null, bool showMessage = false)
        {
            ReportProgress(message);
            if (error != null)
            {
                ReportProgress(error.ToString());
                ReportProgress(_ppd.GetResultMessage((ResponseCodes)error));
            }
            if (showMessage)
            {
                ReportErrorMessageToUser();
            }
        }

        /// <summary>
        /// Picks the Remote Desktop wording when running in a terminal server session; the dialog
        /// shows only outside silent mode, but the flag is set either way, so later calls do
        /// nothing.
        /// </summary>
        private static void ReportErrorMessageToUser()
        {
            if (!_errorMessageShown)
            {
                string messageToShow = "HARDWARE DEVICE UPDATE HAS FAILED." + Environment.NewLine + Environment.NewLine;

                if (System.Windows.Forms.SystemInformation.TerminalServerSession)
                {
                    messageToShow += "Remote Desktop Connection session was detected.  This has prevented the automatic update of the PIN Pad device.  Please verify hardware device configuration in the Device Setup window after installation has completed.";
                }
                else
                {
                    messageToShow += "An update to the PIN pad device was attempted and failed.  Please verify hardware device configuration in the Device Setup window after installation has completed.";
                }

                if (!_suppressUiElements)
                {
                    CrossPlatformUtilities.GenerateMessageBox(messageToShow, "HARDWARE DEVICE UPDATE HAS FAILED",
                        CrossPlatformMessageBoxIcon.Warning, CrossPlatformMessageBoxButtons.Ok, true, false);
                }

                _errorMessageShown = true;
            }
        }
        private static void LogMessage(string message)
        {
            // Each line starts with the time to the millisecond, for example "14:05:09.123 -
            // Initializing Device".
            File.AppendAllText(_logFileName, DateTime.Now.ToString("HH:mm:ss.fff") + " - " + message + Environment.NewLine);
        }
    }
}
