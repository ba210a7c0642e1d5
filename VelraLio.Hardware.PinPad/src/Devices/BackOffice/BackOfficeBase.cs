/*
 * Base for back-office device entries with no physical reader: Init, Reset and Close only set the
 * DeviceInitialized flag and always report Success. SupportsFeature enables the lifecycle,
 * back-office and device-group features and otherwise defers to the base class, so subclasses add
 * their country on top.
 */
using VelraLio.Hardware.PinPad.Classes;
using VelraLio.Hardware.PinPad.Interfaces;

namespace VelraLio.Hardware.PinPad.Devices.BackOffice
{
    internal abstract class BackOfficeBase : PinPadBaseClass
    {
        public override bool SupportsFeature(Features feature)
        {
            switch (feature)
            {
                case Features.Init:
                case Features.Close:
                case Features.BackOffice:
                case Features.AllDevices:
                case Features.RcmDevices:
                    return true;

                default:
                    return base.SupportsFeature(feature);
            }
        }

        public override ResponseCodes Init()
        {
            DeviceInitialized = true;

            return ResponseCodes.Success;
        }

        public override ResponseCodes Close()
        {
            DeviceInitialized = false;

            return ResponseCodes.Success;
        }

        public override ResponseCodes Reset()
        {
            DeviceInitialized = true;
            return ResponseCodes.Success;
        }
    }
}
