/*
 * Legacy serial device entry whose setup actions each pass a numeric code to
 * PinPadLegacy.LegacySetupFunction and report Success once that call returns. SupportsFeature is a
 * closed list: any feature not named returns false without consulting the base class.
 */
using VelraLio.Hardware.PinPad.Classes;
using VelraLio.Hardware.PinPad.Interfaces;

namespace VelraLio.Hardware.PinPad.Devices.Legacy.Devices
{
    internal class HhpTt3101 : LegacyDevice
    {
        internal const string DeviceName = "WelchAllyn HHP 3100";
        internal override string MyDeviceName => DeviceName;

        public override DeviceTypes GetDeviceType()
        {
            return DeviceTypes.Hhp3100;
        }

        /// <summary>
        /// Unlike the other legacy entries here, this list includes LogoTemplate and leaves out
        /// LoadForms.
        /// </summary>
        public override bool SupportsFeature(Features feature)
        {
            switch (feature)
            {
                case Features.CommMethodSerial:
                case Features.SlideShow:
                case Features.ShowLogo:
                case Features.TestDevice:
                case Features.LegacyDevices:
                case Features.PinPad1Devices:
                case Features.AllDevices:
                case Features.LogoTemplate:
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Logo update, test and logo template pass the setup model's window handle converted to an
        /// int, with codes 5, 7 and 6 respectively.
        /// </summary>
        public override ResponseCodes UpdateLogo()
        {
            PinPadLegacy.LegacySetupFunction(DeviceAccessor.DeviceSetup.SetupModel.Handle.ToInt32(), 5);
            return ResponseCodes.Success;
        }

        public override ResponseCodes TestDevice()
        {
            PinPadLegacy.LegacySetupFunction(DeviceAccessor.DeviceSetup.SetupModel.Handle.ToInt32(), 7);
            return ResponseCodes.Success;
        }

        public override ResponseCodes UpdateSlideSettings()
        {
            // Slide settings pass 0 instead of a handle, with code 8.
            PinPadLegacy.LegacySetupFunction(0, 8);
            return ResponseCodes.Success;
        }

        public override ResponseCodes LogoTemplate()
        {
            PinPadLegacy.LegacySetupFunction(DeviceAccessor.DeviceSetup.SetupModel.Handle.ToInt32(), 6);
            return ResponseCodes.Success;
        }
    }
}
