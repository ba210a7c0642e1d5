/*
 * US back-office entry: reports the BackOfficeUs device type and its display name, and adds the US
 * country feature to those inherited from BackOfficeBase, which answers every other feature query.
 */
using VelraLio.Hardware.PinPad.Classes;
using VelraLio.Hardware.PinPad.Interfaces;

namespace VelraLio.Hardware.PinPad.Devices.BackOffice
{
    internal class BackOfficeUs : BackOfficeBase
    {
        internal const string DeviceName = "Back Office (US)";
        internal override string MyDeviceName => DeviceName;

        public override DeviceTypes GetDeviceType()
        {
            return DeviceTypes.BackOfficeUs;
        }

        public override bool SupportsFeature(Features feature)
        {
            switch (feature)
            {
                case Features.CountryUs:
                    return true;
                default:
                    return base.SupportsFeature(feature);
            }
        }
    }
}
