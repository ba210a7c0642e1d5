/*
 * Adapts the shared CpxEmv behaviour to the iPP320 Canadian EMV variant, supplying its name and
 * device type.
 */
using VelraLio.Hardware.PinPad.Devices;

namespace VelraLio.Hardware.PinPad.Devices.Serial.Ingenico.Cpx
{
	/// <summary>
	/// iPP320 Canadian Configuration Controller
	/// </summary>
	class Ipp320CaEmv : CpxEmv
	{
		internal const string DeviceName = "Ingenico iPP320 (Canadian EMV)";
		internal override string MyDeviceName { get { return DeviceName; } }

		public override DeviceTypes GetDeviceType()
		{
			return DeviceTypes.Ipp320;		}

		public Ipp320CaEmv()
		{
			// No minimum delay is kept between sends.
			DefaultMinimumSendDelay = 0;		}
	}
}
