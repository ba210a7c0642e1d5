using Microsoft.Win32;

namespace Common.Utilities.Security
{
	internal class SecureCardReader
	{
		/// <summary>
		/// Order fixes the integer saved in the registry; inserting or reordering members changes
		/// what existing saved values mean.
		/// </summary>
		public enum SecureCardReaderType
		{
			None,
			SecureMagKBE,
			SecureMagHID,
			DynaMagKBE,
			DynaMagHID,
			IPADSecureHID,
			IPADSecureKBE,
			IngenicoSecureHID
		}

		private const string RegKey = @"Software\GalviRa\SelectedSecureMSR";
		private const string RegValue = "SelectedMSR";
		private const string KeyNotFoundMessage = @"Registry Key not Found: Software\GalviRa\SelectedSecureMSR";
		private const string ExceptionAccessingRegistryMessage = @"Exception accessing registry.  Registry Key: Software\GalviRa\SelectedSecureMSR";

		private const string SecureMSRPrefixSecureMagKBE = "SECUREMAG-KBE";
		private const string SecureMSRPrefixSecureMagHID = "SECUREMAG-HID";
		private const string SecureMSRPrefixDynamagKBE = "DYNAMAG-KBE";
		private const string SecureMSRPrefixDynamagHID = "DYNAMAG-HID";
		private const string SecureMSRPrefixIpadKBE = "IPAD-KBE";
		private const string SecureMSRPrefixIpadHID = "IPAD-HID";
		private const string SecureMSRPrefixIngenicoHID = "INGENICO-HID";


		private SecureCardReaderType _secureCardReaderType;
		internal SecureCardReaderType SecureMSRTypeFromSwipe;
		internal SecureCardReaderType SecureMSRTypeFromRegistry
		{
			get { return _secureCardReaderType; }
		}
		internal string SecureMSRPrefix = string.Empty;
		internal bool? IsHID;




		public SecureCardReader()
		{
			LoadMSRType();
		}

		public void LoadMSRType()
		{
			try
			{
				// Reset first so any early return or exception leaves None rather than a stale
				// type.
				_secureCardReaderType = SecureCardReaderType.None;
				var regKey = Registry.CurrentUser.OpenSubKey(RegKey);
				if (regKey == null) return;
				// The stored DWord is read back through ToString and Int16, then cast; a missing
				// value, non-numeric text or overflow throws and lands in the catch, so the type
				// falls back to None.
				var regValue = System.Convert.ToInt16(regKey.GetValue(RegValue).ToString());
				_secureCardReaderType = (SecureCardReaderType) regValue;
			}
			catch
			{
				_secureCardReaderType = SecureCardReaderType.None;
			}
		}

		public void SaveMSRType(SecureCardReaderType secureCardReaderType)
		{
			try
			{
				// Cleared before writing so a failed save never leaves the cached type claiming a
				// value the registry does not hold.
				_secureCardReaderType = SecureCardReaderType.None;
				var regKey = Registry.CurrentUser.CreateSubKey(RegKey);
				if (regKey == null) return;
				// Stored as a DWord holding the enum's integer, which is the form LoadMSRType
				// parses back.
				regKey.SetValue(RegValue, secureCardReaderType, RegistryValueKind.DWord);
				_secureCardReaderType = secureCardReaderType;
			}
			catch
			{
				_secureCardReaderType = SecureCardReaderType.None;
			}
		}




		/// <summary>
		/// True for any known prefix; only the prefix is tested, so swipes matched by registry
		/// fallback alone return false here.
		/// </summary>
		internal bool IsSwipeHasSecureCardPrefix(string sSwipe)
		{
			// All secure card readers have a prefix, but the prefix doesn't not identify the model.
			// There are two versions of the SecureMag: HID and KBE.  They don't know whether it is going to be HID or KBE
			// when it gets written.  It depends on the setting of the Configurator.
			// So, we can't know whether it is a SecureMag based on the swipe data.  We have to look at the setting in the
			// registry that was written by the Configurator. If the registry setting has not been specified, then we assume that is KBE.

			if (sSwipe.StartsWith(SecureMSRPrefixSecureMagKBE)
			    || sSwipe.StartsWith(SecureMSRPrefixSecureMagHID)
				|| sSwipe.StartsWith(SecureMSRPrefixDynamagKBE)
				|| sSwipe.StartsWith(SecureMSRPrefixDynamagHID)
				|| sSwipe.StartsWith(SecureMSRPrefixIpadKBE)
				|| sSwipe.StartsWith(SecureMSRPrefixIpadHID)
				|| sSwipe.StartsWith(SecureMSRPrefixIngenicoHID)
				) return true;

			return false;
		}

		/// <summary>
		/// Checks run in a fixed order and the first match wins, setting the type, prefix and HID
		/// flag together; on no match those fields keep their earlier values.
		/// </summary>
		internal bool IsSecureCardReaderSwipe(string sSwipe)
		{
			if (IsSecureMagKBESwipe(sSwipe))
			{
				SecureMSRTypeFromSwipe = SecureCardReaderType.SecureMagKBE;
				SecureMSRPrefix = SecureMSRPrefixSecureMagKBE;
				IsHID = false;
				return true;
			}
			if (IsSecureMagHIDSwipe(sSwipe))
			{
				SecureMSRTypeFromSwipe = SecureCardReaderType.SecureMagHID;
				SecureMSRPrefix = SecureMSRPrefixSecureMagHID;
				IsHID = true;
				return true;
			}
			if (IsDynamagKBESwipe(sSwipe))
			{
				SecureMSRTypeFromSwipe = SecureCardReaderType.DynaMagKBE;
				SecureMSRPrefix = SecureMSRPrefixDynamagKBE;
				IsHID = false;
				return true;
			}
			if (IsDynamagHIDSwipe(sSwipe))
			{
				SecureMSRTypeFromSwipe = SecureCardReaderType.DynaMagHID;
				SecureMSRPrefix = SecureMSRPrefixDynamagHID;
				IsHID = true;
				return true;
			}
			if (IsIPadKBESwipe(sSwipe))
			{
				SecureMSRTypeFromSwipe = SecureCardReaderType.IPADSecureKBE;
				SecureMSRPrefix = SecureMSRPrefixIpadKBE;
				IsHID = false;
				return true;
			}
			if (IsIPadHIDSwipe(sSwipe))
			{
				SecureMSRTypeFromSwipe = SecureCardReaderType.IPADSecureHID;
				SecureMSRPrefix = SecureMSRPrefixIpadHID;
				IsHID = true;
				return true;
			}
			if (IsIngenicoHIDSwipe(sSwipe))
			{
				SecureMSRTypeFromSwipe = SecureCardReaderType.IngenicoSecureHID;
				SecureMSRPrefix = SecureMSRPrefixIngenicoHID;
				IsHID = true;
				return true;
			}
			return false;
		}

		private bool IsSecureMagKBESwipe(string sSwipe)
		{
			// A swipe counts as SecureMag KBE either by its own prefix or, with no prefix, when
			// the registry choice is SecureMag KBE and the data holds a run of seven asterisks.
			if (sSwipe.StartsWith("SECUREMAG-KBE|")
				|| SecureMSRTypeFromRegistry == SecureCardReaderType.SecureMagKBE
				   && sSwipe.Contains("*******"))
			{
				return true;
			}
			return false;
		}

		private bool IsSecureMagHIDSwipe(string sSwipe)
		{
			if (sSwipe.StartsWith("SECUREMAG-HID|")
				|| SecureMSRTypeFromRegistry == SecureCardReaderType.SecureMagHID
				   && sSwipe.Contains("*******"))
			{
				return true;
			}
			return false;
		}

		private bool IsDynamagKBESwipe(string sSwipe)
		{
			// Without the prefix, the registry choice decides, but only if the swipe carries no
			// other reader's prefix and has at least two '|' separators.
			if (sSwipe.StartsWith("DYNAMAG-KBE|")
				|| SecureMSRTypeFromRegistry == SecureCardReaderType.DynaMagKBE
				   && !sSwipe.StartsWith("DYNAMAG-HID|")
				   && !sSwipe.StartsWith("IPAD-KBE|")
				   && !sSwipe.StartsWith("IPAD-HID|")
				   && !sSwipe.StartsWith("INGENICO-HID|")
				   && Common.Utilities.Utilities.StringUtilities.CharCount(sSwipe, '|') >= 2)
			{
				return true;
			}
			return false;
		}

		private bool IsDynamagHIDSwipe(string sSwipe)
		{
			if (sSwipe.StartsWith("DYNAMAG-HID|")
				|| SecureMSRTypeFromRegistry == SecureCardReaderType.DynaMagHID
				   && !sSwipe.StartsWith("DYNAMAG-KBE|")
				   && !sSwipe.StartsWith("IPAD-KBE|")
				   && !sSwipe.StartsWith("IPAD-HID|")
				&& !sSwipe.StartsWith("INGENICO-HID|")
				   && Common.Utilities.Utilities.StringUtilities.CharCount(sSwipe, '|') >= 2)
			{
				return true;
			}
			return false;
		}

		private bool IsIPadKBESwipe(string sSwipe)
		{
			// The iPad fallback needs at least three '|' separators, one more than the DynaMag and
			// Ingenico fallbacks.
			if (sSwipe.StartsWith("IPAD-KBE|")
				|| SecureMSRTypeFromRegistry == SecureCardReaderType.IPADSecureKBE // we may use it as default if we don't have the prefix with this card reader
				   && !sSwipe.StartsWith("DYNAMAG-KBE|") // Dynamag reader prefix
				   && !sSwipe.StartsWith("DYNAMAG-HID|")
				   && !sSwipe.StartsWith("IPAD-HID|")
				   && !sSwipe.StartsWith("INGENICO-HID|")
				   && Common.Utilities.Utilities.StringUtilities.CharCount(sSwipe, '|') >= 3)
			{
				return true;
			}
			return false;
		}

		private bool IsIPadHIDSwipe(string sSwipe)
		{
			if (sSwipe.StartsWith("IPAD-HID|")
				|| SecureMSRTypeFromRegistry == SecureCardReaderType.IPADSecureHID // we may use it as default if we don't have the prefix with this card reader
				   && !sSwipe.StartsWith("DYNAMAG-KBE|") // Dynamag reader prefix
				   && !sSwipe.StartsWith("DYNAMAG-HID|")
				   && !sSwipe.StartsWith("IPAD-KBE|")
				   && !sSwipe.StartsWith("INGENICO-HID|")
				   && Common.Utilities.Utilities.StringUtilities.CharCount(sSwipe, '|') >= 3)
			{
				return true;
			}
			return false;
		}
		private bool IsIngenicoHIDSwipe(string sSwipe)
		{
			// Because earlier checks win, a registry fallback here is reached only after every
			// prefixed and fallback test above has failed.
			if (sSwipe.StartsWith("INGENICO-HID|")
				|| SecureMSRTypeFromRegistry == SecureCardReaderType.IngenicoSecureHID // we may use it as default if we don't have the prefix with this card reader
				   && !sSwipe.StartsWith("DYNAMAG-KBE|") // Dynamag reader prefix
				   && !sSwipe.StartsWith("DYNAMAG-HID|")
				   && !sSwipe.StartsWith("IPAD-KBE|")
				   && !sSwipe.StartsWith("IPAD-HID|")
				   && Common.Utilities.Utilities.StringUtilities.CharCount(sSwipe, '|') >= 2)
			{
				return true;
			}
			return false;
		}
	}
}
