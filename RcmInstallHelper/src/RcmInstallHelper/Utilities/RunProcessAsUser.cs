using System;
using System.Diagnostics;
using System.Threading;

namespace RcmInstallHelper.Utilities
{
    /// <summary>
    /// Starts a program for the user running the install and waits until it has finished. A
    /// program may hand its work on to a new process of the same name and exit, so the wait is on
    /// the process name, not on the process started.
    /// </summary>
    internal static class RunProcessAsUser
    {
        /// <summary>
        /// The command line is the program's path, which may hold spaces, then its arguments after
        /// ".exe", e.g. "C:\ProgramData\XpressLink2\PinPadDevice\DeviceUpdate\PPD2UpdateDevice.exe /S".
        /// </summary>
        public static void LaunchAndWaitForExit(string commandLine, string processName)
        {
            var split = commandLine.IndexOf(".exe", StringComparison.OrdinalIgnoreCase);
            var fileName = split < 0 ? commandLine.Trim() : commandLine.Substring(0, split + 4);
            var arguments = split < 0 ? string.Empty : commandLine.Substring(split + 4).Trim();

            using (var process = Process.Start(new ProcessStartInfo(fileName, arguments) { UseShellExecute = false }))
            {
                process?.WaitForExit();
            }

            while (Process.GetProcessesByName(processName).Length > 0)
            {
                Thread.Sleep(500);
            }
        }
    }
}
