// Stand-in for the legacy PIN pad COM server PINPadDevice.PINPad (CLSID
// 2E46D751-3F49-4C71-858F-AF523BA2C899), which drives the HHP and VeriFone Mx/SC5000 pads through
// its own setup screens. It is not installed here and no such pad is attached, so a setup
// function has nothing to act on: it logs that to the trace and returns.
using System.Diagnostics;

namespace PINPadDevice
{
    public class PINPad
    {
        /// <summary>Runs setup function <paramref name="function"/> with <paramref name="hWnd"/> as owner window.</summary>
        public void LegacySetupFunction(int hWnd, int function)
        {
            Trace.WriteLine("PINPadDevice.PINPad: no legacy PIN pad device; setup function " + function + " not run");
        }
    }
}
