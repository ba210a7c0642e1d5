/*
 * Startup for the tray application: it forces TLS 1.2 for outgoing connections, allows only one
 * running copy, makes sure the MSMQ service is installed and running, and makes sure the CalraNix
 * service is running. If the process is not elevated, it relaunches itself through an elevation
 * prompt and shuts the current copy down. Problems found along the way are gathered in one string
 * and shown together before normal WPF startup continues.
 */
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Windows;
using Common.Utilities.CommonInterfaces;
using Common.Utilities.Utilities;

namespace CalraNix
{
    /// <summary>
    /// Tray application entry point.
    /// </summary>
    public partial class App
    {
        /// <summary>
        /// These fields are internal and only filled with defaults when still null, so a caller can
        /// assign substitutes before OnStartup runs.
        /// </summary>
        internal IServiceUtilities ServiceUtilities;
        internal IProcessHelper ProcessHelper;

        protected override void OnStartup(StartupEventArgs e)
        {
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

            if (ServiceUtilities == null)
                ServiceUtilities = new ServiceUtilities();
            if (ProcessHelper == null)
                ProcessHelper = new ProcessUtilities();

            var currentProcess = Process.GetCurrentProcess();
            // The elevated relaunch passes "IgnoreMultiple", so it is not shut down while the copy
            // that launched it is still exiting. The same flag also suppresses the CalraNix
            // service message further down.
            var ignoreMultiple = e.Args.Length != 0 && e.Args.Contains("IgnoreMultiple");
            // The count includes this process, so a value above 1 means another copy with the same
            // process name is running.
            if (!ignoreMultiple && Process.GetProcessesByName(currentProcess.ProcessName).Length > 1)
            {
                Application.Current.Shutdown();
                return;
            }

            var issues = string.Empty;

            // The install result is not checked here; the running check below decides whether a
            // message is added.
            if (!ServiceUtilities.IsServiceInstalled("MSMQ"))
                ServiceUtilities.InstallMsmqService();

            // A start is attempted only when MSMQ is not running, and the message is added only
            // when that start also fails.
            if (!ServiceUtilities.IsServiceRunning("MSMQ") && !ServiceUtilities.AttemptToStartService("MSMQ"))
                issues += "The MSMQ Service is either not installed or not running. Please contact support\n\r\n\r";

            if (!ServiceUtilities.IsServiceRunning("CalraNix"))
            {
                if (ProcessHelper.IsProcessElevated())
                {
                    try
                    {
                        // The return value of the start attempt is not used; only an exception
                        // adds to issues.
                        ServiceUtilities.AttemptToStartService("CalraNix");
                    }
                    catch
                    {
                        if (!ignoreMultiple)
                            issues += "The TelriLin Updater Service is either not installed or not running. Please contact support";
                    }
                }
                else
                {
                    var workingDirectory = System.Environment.CurrentDirectory;
                    // With UseShellExecute, the "runas" verb asks Windows for elevation before
                    // running this same executable.
                    var startInfo = new ProcessStartInfo
                    {
                        UseShellExecute = true,
                        WorkingDirectory = workingDirectory,
                        FileName = Assembly.GetExecutingAssembly().Location,
                        Verb = "runas",
                        Arguments = "IgnoreMultiple"
                    };
                    ProcessHelper.StartNewProcess(startInfo);
                    // Shutdown does not leave OnStartup, so execution continues to the issues
                    // check below.
                    Application.Current.Shutdown();
                }
            }

            if (!string.IsNullOrWhiteSpace(issues))
                MessageBox.Show(issues, "Issues Starting Updater", MessageBoxButton.OK, MessageBoxImage.Error);

            base.OnStartup(e);
        }
    }
}
