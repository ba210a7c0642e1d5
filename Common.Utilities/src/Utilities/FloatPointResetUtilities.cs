/*
 * Resets the C runtime floating-point state through a native _fpreset call, ignoring any failure
 * such as the DLL or entry point being unavailable.
 */
using System;
using System.Runtime.InteropServices;

namespace Common.Utilities.Utilities
{
    internal static class FloatPointResetUtilities
    {
        [DllImport("msvcr70.dll", EntryPoint = "_fpreset", CallingConvention = CallingConvention.Cdecl)]
        private static extern int _fpreset();

        public static void ResetFloatPoint()
        {
            try
            {
                _fpreset();
            }
            catch (Exception)
            {

            }
        }
    }
}
