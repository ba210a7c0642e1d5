/*
 * Legacy serial entry whose only setup action, TestDevice, sends code 9 to
 * PinPadLegacy.LegacySetupFunction with the setup model's window handle and reports Success. Its
 * closed feature list adds DeviceMid and has no logo or slide features, and any unlisted feature
 * returns false without calling the base class.
 */
using VelraLio.Hardware.PinPad.Classes;
using VelraLio.Hardware.PinPad.Interfaces;

namespace VelraLio.Hardware.PinPad.Devices.Legacy.Devices
{
    internal class VerifoneSc5000: LegacyDevice
    {
        internal const string DeviceName = "VeriFone SC 5000 (Canadian Debit)";
        internal override string MyDeviceName => DeviceName;

        public override DeviceTypes GetDeviceType()
        {
            return DeviceTypes.Sc5000;
        }
        public override bool SupportsFeature(Features feature)
        {
            switch (feature)
            {
                case Features.CommMethodSerial:
                case Features.DeviceMid:
                case Features.TestDevice:
                case Features.LegacyDevices:
                case Features.PinPad1Devices:
                case Features.AllDevices:
                    return true;
            }

            return false;
        }

        public override ResponseCodes TestDevice()
        {
            PinPadLegacy.LegacySetupFunction(DeviceAccessor.DeviceSetup.SetupModel.Handle.ToInt32(), 9);
            return ResponseCodes.Success;
        }
    }
}
