/*
 * Update manifest read from an extracted device update folder.
 */
using VelraLio.Updater;

namespace VelraLio.Hardware.PinPad.Helper
{
	public class DeviceUpdateManifest : UpdateManifest
	{
		public string DeviceName { get; set; }
		public string FirmwareType { get; set; }
		public string Version { get; set; }
	}
}
