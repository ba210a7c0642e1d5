using System;
using System.Runtime.InteropServices;

namespace BravaTo.Utilities
{
    /// <summary>
    /// WINTRUST_DATA, WinVerifyTrust's description of the check: one file (its WinTrustFileInfo,
    /// copied to native memory until Dispose), no UI, no revocation check. Field order and sizes
    /// are the native struct's.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    internal class WinTrustData
    {
        private readonly uint StructSize = (uint)Marshal.SizeOf(typeof(WinTrustData));
        private readonly IntPtr PolicyCallbackData = IntPtr.Zero;
        private readonly IntPtr SIPClientData = IntPtr.Zero;
        // WTD_UI_NONE
        private readonly uint UIChoice = 2;
        // WTD_REVOKE_NONE
        private readonly uint RevocationChecks = 0;
        // WTD_CHOICE_FILE: FileInfoPtr points at a WINTRUST_FILE_INFO
        private readonly uint UnionChoice = 1;
        private IntPtr FileInfoPtr;
        // WTD_STATEACTION_IGNORE
        private readonly uint StateAction = 0;
        private readonly IntPtr StateData = IntPtr.Zero;
        private readonly string URLReference = null;
        private readonly uint ProvFlags = 0;
        private readonly uint UIContext = 0;
        private readonly IntPtr SignatureSettings = IntPtr.Zero;

        public WinTrustData(WinTrustFileInfo fileInfo)
        {
            FileInfoPtr = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(WinTrustFileInfo)));
            Marshal.StructureToPtr(fileInfo, FileInfoPtr, false);
        }

        public void Dispose()
        {
            if (FileInfoPtr != IntPtr.Zero)
            {
                Marshal.FreeCoTaskMem(FileInfoPtr);
                FileInfoPtr = IntPtr.Zero;
            }
        }
    }

    /// <summary>
    /// WinVerifyTrust's answer: Success, or an error code (an HRESULT) that says why the file is not
    /// trusted.
    /// </summary>
    internal enum WinVerifyTrustResult : uint
    {
        Success = 0
    }
}
