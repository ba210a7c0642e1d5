/*
 * Vx EMV device for the Canadian EMV model; it reports its own name and device type and sets the
 * minimum send delay to 500.
 */
namespace VelraLio.Hardware.PinPad.Devices.Serial.Verifone.Vx
{
    internal class Vx820CaEmv : VxEmv
    {
        internal const string DeviceName = "VeriFone Vx 820 (Canadian EMV)";
        internal override string MyDeviceName => DeviceName;

        public override DeviceTypes GetDeviceType()
        {
            return DeviceTypes.Vx820Emv;
        }

        public Vx820CaEmv()
        {
            DefaultMinimumSendDelay = 500;
        }
    }
}
