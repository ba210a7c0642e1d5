/*
 * Exposes, through IInterops, the kernel32 calls that switch off and restore WOW64 file system
 * redirection for the calling thread. The value that DisableWow64FsRedirection writes to ptr must
 * be passed back to RevertWow64FsRedirection on that same thread.
 */
using Common.Utilities.CommonInterfaces;
using System;
using System.Runtime.InteropServices;

namespace Common.Utilities.CommonImplementations
{
    internal class InteropImp : IInterops
    {
        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern bool Wow64DisableWow64FsRedirection(ref IntPtr ptr);

        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern bool Wow64RevertWow64FsRedirection(IntPtr ptr);

        public bool DisableWow64FsRedirection(ref IntPtr ptr)
        {
            return Wow64DisableWow64FsRedirection(ref ptr);
        }

        public bool RevertWow64FsRedirection(IntPtr ptr)
        {
            return Wow64RevertWow64FsRedirection(ptr);
        }
    }
}
