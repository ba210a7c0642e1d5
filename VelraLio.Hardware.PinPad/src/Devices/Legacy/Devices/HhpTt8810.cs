/*
 * Describes the HHP TT8810 legacy pin pad. Unlike the TT8500 and TT8501, its fixed feature list
 * leaves out USB communication and script loading. It overrides four operations, none of them
 * LoadScript. Each operation is one PinPadLegacy.LegacySetupFunction call that uses a setup code
 * from 19 to 22.
 */
using VelraLio.Hardware.PinPad.Classes;

namespace VelraLio.Hardware.PinPad.Devices.Legacy.Devices
{
    internal class HhpTt8810 : LegacyDevice
    {
        /// <summary>
        /// MyDeviceName returns this constant, so the name reported for the device and the constant
        /// always match.
        /// </summary>
        internal const string DeviceName = "HHP TT8810";
        internal override string MyDeviceName
        {
            get { return DeviceName; }
        }
        public override DeviceTypes GetDeviceType()
        {
            return DeviceTypes.Hhp8810;
        }
        /// <summary>
        /// Features not listed here report false.
        /// </summary>
        public override bool SupportsFeature(Features feature)
        {
            // Eight features are listed. CommMethodUsb and LoadScript, which the other two models
            // support, fall through to false here.
            switch (feature)
            {
                case Features.SlideShow:
                case Features.PinPad1Devices:
                case Features.ShowLogo:
                case Features.CommMethodSerial:
                case Features.TestDevice:
                case Features.AllDevices:
                case Features.LegacyDevices:
                case Features.LogoTemplate:
                    return true;
            }
            return false;
        }
        /// <summary>
        /// Each operation sends a model-specific setup code and always reports success, whatever
        /// the call does.
        /// </summary>
        public override ResponseCodes UpdateLogo()
        {
            PinPadLegacy.LegacySetupFunction((int)DeviceAccessor.DeviceSetup.SetupModel.Handle, 19);
            return ResponseCodes.Success;
        }
        public override ResponseCodes TestDevice()
        {
            PinPadLegacy.LegacySetupFunction((int)DeviceAccessor.DeviceSetup.SetupModel.Handle, 21);
            return ResponseCodes.Success;
        }
        /// <summary>
        /// Slide settings pass 0 instead of the model handle.
        /// </summary>
        public override ResponseCodes UpdateSlideSettings()
        {
            PinPadLegacy.LegacySetupFunction(0, 22);
            return ResponseCodes.Success;
        }
        public override ResponseCodes LogoTemplate()
        {
            // The template uses code 20, between the logo update's 19 and the test's 21, and not
            // the code 11 that the other two models share.
            PinPadLegacy.LegacySetupFunction((int)DeviceAccessor.DeviceSetup.SetupModel.Handle, 20);
            return ResponseCodes.Success;
        }
    }
}
