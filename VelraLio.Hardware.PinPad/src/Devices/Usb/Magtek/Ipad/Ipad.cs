using System.Windows.Forms;
using Common.Utilities;
using static VelraLio.Hardware.PinPad.Classes.DeviceAccessor;
using static VelraLio.Hardware.PinPad.Helper.Utility;

namespace VelraLio.Hardware.PinPad.Devices.Usb.Magtek.Ipad
{
	#region MagTek IPAD SC class
	/// <summary>
	/// Summary description for PpIpadSc.
	/// </summary>
	///
	internal class Ipad: MagtekDevice
	{
		#region constructor
		/// <summary>
		/// The IPAD SC model. All device behaviour comes from MagtekDevice, and this class only
		/// supplies its name, device type and feature list.
		/// </summary>
		public Ipad()
		{}
		#endregion
		#region constants
		internal const string DeviceName = "MagTek IPAD SC";
		internal override string MyDeviceName
		{
			get { return DeviceName; }
		}
		#endregion
		#region public interface

		/// <summary>
		/// Gets DeviceTypes for this instance.
		/// </summary>
		/// <returns>DeviceTypes</returns>

		public override DeviceTypes GetDeviceType()
		{
			return DeviceTypes.MagtekIpadSc;
		}

		/// <summary>
		/// Tells if a given feature is supported or not.
		/// </summary>
		/// <param name="feature">The feature</param>
		/// <returns>True if supported, false otherwise.</returns>
		public override bool SupportsFeature(Features feature)
		{
			// Reports the features this model supports. Any feature not listed returns false, so a
			// new feature must be added here to be offered on this device.
			switch(feature)
			{
				//legacy feature set
				case Features.DebitPin:
				case Features.Swipe:
				case Features.Signature:
				case Features.PromptDebitCredit:
				case Features.Init:
				case Features.Close:
				case Features.TestDevice:
				case Features.PromptManualCardData:

				//secure feature set
				case Features.SecureDebitPin:
				case Features.DeviceEncryption:

				//General features
				case Features.AllDevices:  // deprecated, but appears as a string only to be set in the RegistryDump.
				case Features.VelraLioNonEmv:
				case Features.PinPad2Devices:
					return true;
			}
			return false;
		}
		#endregion
	}
	#endregion
}
