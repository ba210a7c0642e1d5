/*
 * Describes the HHP TT8500 legacy pin pad. It reports its name and device type, answers feature
 * queries from a fixed list, and runs each supported operation as one call to
 * PinPadLegacy.LegacySetupFunction with a fixed setup code. The logo update, test and template
 * operations pass the configured setup model's handle, cast to int. No operation reads anything
 * back, so each returns Success once the call completes without throwing.
 */
using VelraLio.Hardware.PinPad.Classes;


namespace VelraLio.Hardware.PinPad.Devices.Legacy.Devices
{
    internal class HhpTt8500 : LegacyDevice
    {
        /// <summary>
        /// MyDeviceName returns this constant, so the two always agree.
        /// </summary>
        internal const string DeviceName = "HHP TT8500";
        internal override string MyDeviceName
        {
            get { return DeviceName; }
        }

        public override DeviceTypes GetDeviceType()
        {
            return DeviceTypes.Hhp8500;
        }

        /// <summary>
        /// Unlike the 8810, this model also lists USB and script loading.
        /// </summary>
        public override bool SupportsFeature(Features feature)
        {
            // The stacked case labels share one return true. A feature counts as supported only if
            // it has a label here, and any other Features value falls through to false.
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
        /// The setup codes differ from the 8810 and 8501, so they must not be copied between
        /// models.
        /// </summary>
        public override ResponseCodes UpdateLogo()
        {
            PinPadLegacy.LegacySetupFunction((int)DeviceAccessor.DeviceSetup.SetupModel.Handle, 10);
            return ResponseCodes.Success;
        }
        public override ResponseCodes TestDevice()
        {
            // Follows the same pattern as UpdateLogo with setup code 12, so the returned Success
            // says nothing about how the test went.
            PinPadLegacy.LegacySetupFunction((int)DeviceAccessor.DeviceSetup.SetupModel.Handle, 12);
            return ResponseCodes.Success;
        }
        /// <summary>
        /// Slide settings and script loading pass 0 instead of the model handle.
        /// </summary>
        public override ResponseCodes UpdateSlideSettings()
        {
            PinPadLegacy.LegacySetupFunction(0, 14);
            return ResponseCodes.Success;
        }
        public override ResponseCodes LogoTemplate()
        {
            PinPadLegacy.LegacySetupFunction((int)DeviceAccessor.DeviceSetup.SetupModel.Handle, 11);
            return ResponseCodes.Success;
        }
        public override ResponseCodes LoadScript()
        {
            PinPadLegacy.LegacySetupFunction(0, 13);
            return ResponseCodes.Success;
        }
    }
}
