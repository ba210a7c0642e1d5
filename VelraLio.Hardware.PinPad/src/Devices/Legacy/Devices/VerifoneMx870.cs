/*
 * Legacy serial device entry whose SupportsFeature grants a fixed set of features and returns
 * false for every other one, never reaching the base class. Logo, test, slide loading and slide
 * settings each hand one numeric code to PinPadLegacy.LegacySetupFunction and then return Success.
 */
using VelraLio.Hardware.PinPad.Classes;
using VelraLio.Hardware.PinPad.Interfaces;

namespace VelraLio.Hardware.PinPad.Devices.Legacy.Devices
{
    internal class VerifoneMx870: LegacyDevice
    {
        internal const string DeviceName = "VeriFone Mx 870";
        internal override string MyDeviceName => DeviceName;

        public override DeviceTypes GetDeviceType()
        {
            return DeviceTypes.Mx870;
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
        /// Codes 1 (logo), 2 (test) and 3 (slide loading) are sent together with the setup model's
        /// window handle converted to an int.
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
        /// Slide settings use code 4 and pass 0 as the handle.
        /// </summary>
        public override ResponseCodes UpdateSlideSettings()
        {
            PinPadLegacy.LegacySetupFunction(0, 4);
            return ResponseCodes.Success;
        }
    }
}
