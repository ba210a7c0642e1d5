using System.IO.Ports;
using VelraLio.Hardware.PinPad.Devices.Virtual;

namespace VelraLio.Hardware.PinPad.Devices.Usb
{
	using static Helper.Utility;

	/// <summary>
    /// Base class for all Usb devices
    /// </summary>
    internal abstract class UsbDevice : PinPadBaseClass
	{
		/// <summary>
		/// Leaves all setup to PinPadBaseClass.
		/// </summary>
		protected UsbDevice()
        {
            
        }
	}
}
