using System;
using System.Diagnostics;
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
