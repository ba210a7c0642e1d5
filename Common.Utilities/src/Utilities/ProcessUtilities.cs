using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Common.Utilities.CommonImplementations;
using Common.Utilities.CommonInterfaces;

namespace Common.Utilities.Utilities
{
    /// <summary>
    /// The real process, exit and sleep calls behind IProcessHelper.
    /// </summary>
    internal class ProcessUtilities : IProcessHelper
    {
        /// <summary>
        /// Returns null when Process.Start starts no new process, which happens when the shell
        /// hands the start info to a process that is already running.
        /// </summary>
        public IProcess StartNewProcess(ProcessStartInfo startInfo)
        {
            // Through the shell, Windows finds a program named without a folder in WorkingDirectory;
            // Mono looks only in the current directory, so such a program is named with its folder.
            if (startInfo.UseShellExecute && !string.IsNullOrEmpty(startInfo.WorkingDirectory) && !Path.IsPathRooted(startInfo.FileName)
                && File.Exists(Path.Combine(startInfo.WorkingDirectory, startInfo.FileName)))
            {
                startInfo.FileName = Path.Combine(startInfo.WorkingDirectory, startInfo.FileName);
            }
            var process = Process.Start(startInfo);
            return process == null ? null : new ProcessImp(process);
        }

        public void EnvironmentExit(int resultCode)
        {
            Environment.Exit(resultCode);
        }

        public void ThreadSleep(int milliseconds)
        {
            Thread.Sleep(milliseconds);
        }

        public bool IsProcessElevated()
        {
            return UserUtilities.IsProcessElevated;
        }
    }
}
