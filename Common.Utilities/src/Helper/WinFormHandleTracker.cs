using System;

namespace Common.Utilities.Helper
{
    /// <summary>
    /// Remembers the handle of the window most recently shown, so a dialog can be given that
    /// window as its owner.
    /// </summary>
    internal static class WinFormHandleTracker
    {
        private static IntPtr _windowHandle = IntPtr.Zero;

        /// <summary>
        /// Each call replaces the handle set before, so the last window shown becomes the owner.
        /// </summary>
        public static void SetWindowHandle(IntPtr handle)
        {
            _windowHandle = handle;
        }
    }
}
