/*
 * Vx device for the Canadian debit model; it reports its own name and device type and sets the
 * minimum send delay to 500.
 */
namespace VelraLio.Hardware.PinPad.Devices.Serial.Verifone.Vx
{
    internal class Vx820CaDebit : VxDevice
    {
        internal const string DeviceName = "VeriFone Vx 820 (Canadian Debit)";
        internal override string MyDeviceName => DeviceName;

        public override DeviceTypes GetDeviceType()
        {
            return DeviceTypes.Vx820Ca;
        }

        public Vx820CaDebit()
        {
            DefaultMinimumSendDelay = 500;
        }
    }
}
