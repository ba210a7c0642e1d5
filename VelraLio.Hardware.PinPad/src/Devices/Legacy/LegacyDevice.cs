/*
 * Base for legacy PIN pad devices: Init, Close and Reset report success without touching hardware,
 * IsLegacyDevice answers true, and subclasses share one PINPad object.
 */
using PINPadDevice;
using VelraLio.Hardware.PinPad.Classes;
using VelraLio.Hardware.PinPad.Models;

namespace VelraLio.Hardware.PinPad.Devices.Legacy
{
    internal abstract class LegacyDevice : PinPadBaseClass
    {
        private static PINPad _pinPadLegacy;
        protected  static PINPad PinPadLegacy
        {
            // Static field, so all subclasses share one PINPad, created on the first read.
            get { return _pinPadLegacy ?? (_pinPadLegacy = new PINPad()); }
        }

        public override ResponseCodes Init()
        {
            return ResponseCodes.Success;
        }
        public override ResponseCodes Close()
        {
            return ResponseCodes.Success;
        }

        public override ResponseCodes Reset()
        {
            return ResponseCodes.Success;
        }

        public override bool IsLegacyDevice()
        {
            return true;
        }
    }
}
