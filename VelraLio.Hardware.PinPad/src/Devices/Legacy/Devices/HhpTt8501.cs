/*
 * Describes the HHP TT8501 legacy pin pad. Its name, device type and feature answers are constant.
 * Each operation is a single PinPadLegacy.LegacySetupFunction call with a fixed setup code,
 * passing either the setup model's handle cast to int or 0. Apart from the logo template, its
 * codes (15 to 18) differ from the TT8500's codes, which run from 10 to 14.
 */
using VelraLio.Hardware.PinPad.Classes;


namespace VelraLio.Hardware.PinPad.Devices.Legacy.Devices
{
    internal class HhpTt8501 : LegacyDevice
    {
        /// <summary>
        /// MyDeviceName returns this constant, which keeps the display name and the constant in
        /// step.
        /// </summary>
        internal const string DeviceName = "HHP TT8501";
        internal override string MyDeviceName
        {
            get { return DeviceName; }
        }

        public override DeviceTypes GetDeviceType()
        {
            return DeviceTypes.Hhp8501;
        }

        /// <summary>
        /// Features match the 8500, but the setup codes differ.
        /// </summary>
        public override bool SupportsFeature(Features feature)
        {
            // Any Features value without a label here falls through to false.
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
                case Features.CommMethodUsb:
                case Features.LoadScript:
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Each operation always reports success, whatever the setup call does.
        /// </summary>
        public override ResponseCodes UpdateLogo()
        {
            PinPadLegacy.LegacySetupFunction((int)DeviceAccessor.DeviceSetup.SetupModel.Handle, 15);
            return ResponseCodes.Success;
        }
        public override ResponseCodes TestDevice()
        {
            // Uses code 16, where the TT8500 uses 12. The returned Success does not reflect the
            // test result.
            PinPadLegacy.LegacySetupFunction((int)DeviceAccessor.DeviceSetup.SetupModel.Handle, 16);
            return ResponseCodes.Success;
        }
        public override ResponseCodes UpdateSlideSettings()
        {
            // As on the TT8500, the slide settings code is one above the script loading code: 18
            // and 17 here, 14 and 13 there.
            PinPadLegacy.LegacySetupFunction(0, 18);
            return ResponseCodes.Success;
        }
        /// <summary>
        /// Shares setup code 11 with the 8500 logo template.
        /// </summary>
        public override ResponseCodes LogoTemplate()
        {
            PinPadLegacy.LegacySetupFunction((int)DeviceAccessor.DeviceSetup.SetupModel.Handle, 11);
            return ResponseCodes.Success;
        }
        /// <summary>
        /// Script and slide settings pass 0 instead of the model handle.
        /// </summary>
        public override ResponseCodes LoadScript()
        {
            PinPadLegacy.LegacySetupFunction(0, 17);
            return ResponseCodes.Success;
        }
    }
}
