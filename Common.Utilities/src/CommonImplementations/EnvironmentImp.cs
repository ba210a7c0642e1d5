/*
 * Passes each call straight to System.Environment, so callers can depend on IEnvironment instead
 * of the static class.
 */
using Common.Utilities.CommonInterfaces;
using System;

namespace Common.Utilities.CommonImplementations
{
    internal class EnvironmentImp : IEnvironment
    {
        /// <summary>
        /// Reports the operating system's bitness, independent of whether this process runs as
        /// 32-bit.
        /// </summary>
        public bool Is64BitOperatingSystem()
        {
            return Environment.Is64BitOperatingSystem;
        }

        public bool Is64BitProcess()
        {
            return Environment.Is64BitProcess;
        }

        public string GetFolderPath(Environment.SpecialFolder folder)
        {
            return Environment.GetFolderPath(folder);
        }
    }
}
