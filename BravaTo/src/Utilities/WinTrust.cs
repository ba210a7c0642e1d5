using System;
using System.Security.Cryptography.X509Certificates;
using System.Runtime.InteropServices;

namespace BravaTo.Utilities
{
    // Win Trust is used for binary files only    
    // Do not change, and do not change WinTrustFileInfo, WinTrustData, WinTrustData etc.
    // as any memory mismatches cased by this object may potentially make the service instable.
    internal sealed class WinTrust : IWinTrust
    {
        private const string WINTRUST_ACTION_GENERIC_VERIFY_V2 = "{00AAC56B-CD44-11d0-8CC2-00C04FC295EE}";

        // Invalid handle value is of different size in 32- and 64-bit Windows.
        // This matters only when using shared memory (hwnd field).
        private static readonly IntPtr INVALID_HANDLE_VALUE = new IntPtr(-1);

        [DllImport("wintrust.dll", ExactSpelling = true, SetLastError = false, CharSet = CharSet.Unicode)]
        private static extern WinVerifyTrustResult WinVerifyTrust(
            [In] IntPtr hwnd, [In][MarshalAs(UnmanagedType.LPStruct)] Guid pgActionID, [In] WinTrustData pWVTData);

        /// <summary>
        /// Checks the embedded code signature of a binary. True only when WinVerifyTrust returns
        /// Success; every other result yields false.
        /// </summary>
        public static bool VerifyEmbeddedSignature(string fileName)
        {
            var fileInfo = new WinTrustFileInfo(fileName);
            var data = new WinTrustData(fileInfo);
            var result = WinVerifyTrust(INVALID_HANDLE_VALUE, new Guid(WINTRUST_ACTION_GENERIC_VERIFY_V2), data) == WinVerifyTrustResult.Success;
            // Frees the native path buffer, and only after the call, because the native side reads
            // it during the call.
            fileInfo.Dispose();
            data.Dispose();
            return result;
        }

        bool IWinTrust.VerifyEmbeddedSignature(string filename)
        {
            return VerifyEmbeddedSignature(filename);
        }
    }


    /// <summary>
    /// Sequential layout keeps the declared field order, which must match the native file-info
    /// struct. Do not reorder or add fields.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    internal class  WinTrustFileInfo
    {
        /// <summary>
        /// The native side reads this size first to interpret the struct, so it must stay the first
        /// field.
        /// </summary>
        private readonly uint StructSize = (uint)Marshal.SizeOf(typeof(WinTrustFileInfo));

        // pcwszFilePath
        private  IntPtr pszFilePath;

        // hFile, optional file handle
        private readonly IntPtr hFile = IntPtr.Zero;

        // pgKnownSubject, optional GUID that defines the actual type
        private readonly IntPtr pgKnownSubject = IntPtr.Zero;

        public WinTrustFileInfo(String _filePath)
        {
            // The path is copied to COM task memory. Dispose must release it with FreeCoTaskMem.
            pszFilePath = Marshal.StringToCoTaskMemAuto(_filePath);
        }

        public void Dispose()
        {
            if (pszFilePath != IntPtr.Zero)
            {
                Marshal.FreeCoTaskMem(pszFilePath);
                pszFilePath = IntPtr.Zero;
            }
        }
    }
}
