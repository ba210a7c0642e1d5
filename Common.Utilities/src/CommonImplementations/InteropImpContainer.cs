using System;

namespace Common.Utilities.CommonImplementations
{
    /// <summary>
    /// Carries the WOW64 file system redirection state between InteropImp's disable and revert
    /// calls. Ptr is a field so it can be passed by ref to DisableWow64FsRedirection.
    /// </summary>
    internal class InteropImpContainer
    {
        /// <summary>
        /// The value DisableWow64FsRedirection returns, to be handed back to
        /// RevertWow64FsRedirection.
        /// </summary>
        public IntPtr Ptr = IntPtr.Zero;

        /// <summary>
        /// True only when redirection was disabled and so has to be reverted.
        /// </summary>
        public bool Wow64Disabled;
    }
}
