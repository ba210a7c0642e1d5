/*
 * Declares the Canadian debit Vx 810 variant of VxDevice, giving its display name and reporting
 * DeviceTypes.Vx810Ca as its device type.
 */
namespace VelraLio.Hardware.PinPad.Devices.Serial.Verifone.Vx
{
    internal class Vx810CaDebit : VxDevice
    {
        internal const string DeviceName = "VeriFone Vx 810 (Canadian Debit)";
        internal override string MyDeviceName
        {
            get { return DeviceName; }
        }

        public override DeviceTypes GetDeviceType()
        {
            return DeviceTypes.Vx810Ca;
        }
    }
}
