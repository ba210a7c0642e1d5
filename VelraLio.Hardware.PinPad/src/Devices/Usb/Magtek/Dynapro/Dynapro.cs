/*
 * Describes the DynaPro SC reader as a MagtekDevice: it supplies the display name, the device type
 * and the list of supported features. Everything else, from connecting to prompting for a PIN,
 * swipe, signature or manual card entry, comes from the MagtekDevice base class without change.
 */
using System.Windows.Forms;

using Common.Utilities.Security.Data;
using Common.Utilities.Utilities;

using IPADLib;
using static VelraLio.Hardware.PinPad.Classes.DeviceAccessor;
using static VelraLio.Hardware.PinPad.Helper.Utility;
using VelraLio.Hardware.PinPad.UI;

namespace VelraLio.Hardware.PinPad.Devices.Usb.Magtek.Dynapro
{
	#region MagTek DynaPro SC class
	/// <summary>
	/// Summary description for PpDynaProSc.
	/// </summary>
	internal class Dynapro: MagtekDevice
	{
        #region constructor
        public Dynapro()
		{}
		#endregion
		#region constants
		internal const string DeviceName = "MagTek DynaPro SC";
		internal override string MyDeviceName
		{
			get { return DeviceName; }
		}
		#endregion
        #region public interface

	    /// <summary>
	    /// Each listed family or feature falls through to the single return true. Any Features
	    /// value not named here returns false, so a new capability has to be added as a case to be
	    /// reported.
	    /// </summary>
	    public override bool SupportsFeature(Features feature)
	    {
	        switch (feature)
	        {
                // FAMILIES:
                case Features.AllDevices:           // deprecated, but appears as a string only to be set in the RegistryDump.
                case Features.RcmDevices:           // deprecated, but appears as a string only to be set in the RegistryDump.
                case Features.PinPad2Devices:
                    // FEATURES:
                case Features.DebitPin:
                case Features.Swipe:
                case Features.Signature:
                case Features.PromptDebitCredit:
                case Features.Init:
                case Features.Close:
                case Features.TestDevice:
                case Features.PromptManualCardData:
                case Features.SecureDebitPin:
                case Features.DeviceEncryption:
                case Features.VelraLioNonEmv:
	                return true;
            }
	        return false;
	    }

	    /// <summary>
	    /// Other code can use this value to tell this model apart from other MagTek readers that
	    /// share the same base class.
	    /// </summary>
	    public override DeviceTypes GetDeviceType()
		{
			return DeviceTypes.MagtekDynapro;
		}

		#endregion
	}
	#endregion
}
