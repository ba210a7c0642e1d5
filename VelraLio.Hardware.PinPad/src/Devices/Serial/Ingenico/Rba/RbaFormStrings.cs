/*
 * Holds the form file names the device is told to show, one per form; RbaUtility.GetRbaFormName
 * returns these strings for the matching RbaForms value.
 */
using Common.Utilities;
using Common.Utilities.Logging;
using Common.Utilities.Security.Data;

namespace VelraLio.Hardware.PinPad.Devices.Serial.Ingenico.Rba {
	internal static class RbaFormStrings {
		public static string CustomLogoForm = "CUSTOMLOGO.K3Z";

		public static string YesNoForm = "YesNo.K3Z";

		public static string YesNoLongForm = "YesNoLong.K3Z";

		public static string CustomMessageForm = "CustMsg.K3Z";

		public static string CustomMessageSmallForm = "CustMsgSm.K3Z";

		public static string CreditOrDebitForm = "CredDebt.K3Z";

		public static string PinEntry = "Pin.K3Z";

		public static string TipPrompt = "Tip.K3Z";
	}
}
