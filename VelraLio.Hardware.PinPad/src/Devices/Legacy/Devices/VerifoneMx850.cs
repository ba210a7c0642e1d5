/*
 * Legacy serial device entry that answers feature queries from a fixed list, returning false for
 * anything unlisted without asking the base class. Its logo, test, slide loading and slide
 * settings actions each call PinPadLegacy.LegacySetupFunction with one numeric code and report
 * Success after it returns.
 */
using VelraLio.Hardware.PinPad.Classes;
using VelraLio.Hardware.PinPad.Interfaces;

namespace VelraLio.Hardware.PinPad.Devices.Legacy.Devices
{
    internal class VerifoneMx850 : LegacyDevice
    {
        internal const string DeviceName = "VeriFone Mx 850";
        internal override string MyDeviceName => DeviceName;

        public override DeviceTypes GetDeviceType()
        {
            return DeviceTypes.Mx850;
        }
        public override bool SupportsFeature(Features feature)
        {
            switch (feature)
            {
                case Features.CommMethodSerial:
                case Features.SlideShow:
                case Features.ShowLogo:
                case Features.LoadForms:
                case Features.TestDevice:
                case Features.LegacyDevices:
                case Features.PinPad1Devices:
                case Features.AllDevices:
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Logo, test and slide loading use codes 1, 2 and 3 together with the setup model's window
        /// handle as an int.
        /// </summary>
        public override ResponseCodes UpdateLogo()
        {
            PinPadLegacy.LegacySetupFunction(DeviceAccessor.DeviceSetup.SetupModel.Handle.ToInt32(), 1);
            return ResponseCodes.Success;
        }

        public override ResponseCodes TestDevice()
        {
            PinPadLegacy.LegacySetupFunction(DeviceAccessor.DeviceSetup.SetupModel.Handle.ToInt32(), 2);
            return ResponseCodes.Success;
        }

        public override ResponseCodes LoadSlides()
        {
            PinPadLegacy.LegacySetupFunction(DeviceAccessor.DeviceSetup.SetupModel.Handle.ToInt32(), 3);
            return ResponseCodes.Success;
        }

        /// <summary>
        /// Unlike the other actions, slide settings pass a handle of 0 alongside code 4.
        /// </summary>
        public override ResponseCodes UpdateSlideSettings()
        {
            PinPadLegacy.LegacySetupFunction(0, 4);
            return ResponseCodes.Success;
        }
    }
}
