/*
 * Holds one card read: a raw magnetic-stripe swipe parsed into fields, or fields set directly for
 * manual entry. The object can be serialized, cloned, classified and encrypted. ParseTrackData is
 * the entry point. It clears the object, splits a secure-reader swipe into its encrypted block and
 * masked tracks, strips pipes, picks a layout with GetTrackFormat and checks sentinels with
 * IsValidTrackData, then fills tracks, account number, name, expiry and language through the track
 * and gift-card parsers. Every failure inside ParseTrackData ends in a Clear, so a failed parse
 * leaves the card fields empty rather than half filled, and GenerateEncryptedSwipe later builds a
 * tagged payload from the fields and hands it with Modulus to RsaEncryption.EncryptData.
 */
using System;
using System.Runtime.Serialization;
using System.Security.Authentication;
using Common.Utilities.Security;

namespace Common.Utilities.Security.Data
{
	[DataContract]
	public class SecureCardData : ICloneable
	{
		/// <summary>
		/// Layouts GetTrackFormat can assign to a swipe; the layout picks the start-sentinel rule
		/// in IsValidTrackData and the parser ParseTrackData dispatches to. TrackCc is a non-empty
		/// swipe matching no other layout and gets no field parsing; Invalid marks an empty or
		/// whitespace swipe.
		/// </summary>
		private enum TrackFormatType
		{
			Track1Then2,
			Track2Then1,
			Track1,
			Track2,
			TrackGift,
			TrackCc,
			Invalid,
			TrackGift1Then2
		}

		private const string Track1StartDelimiter = "%";

		private const string Track1FormatDelimiter = "B";

		private const string Track2StartDelimiter = ";";

		private const string EndDelimiter = "?";

		private const string NameDelimiter = "^";

		private const string ExpirationDelimiter = "=";

		private const char PipeChar = '|';

		private const string SecureMsrPrefixMagtekHid = "IPAD-HID";

		private const string SecureMsrPrefixIngenicoHid = "INGENICO-HID";

		[DataMember]
		public CardEntryMethods CardEntryMethod;

		[DataMember]
		public string ErrorString;

		[DataMember]
		public SensitiveString Name;

		[DataMember]
		public Languages PreferredLanguage;

		[DataMember]
		public CardSecurityMethods SecurityMethod;

		[DataMember]
		public int TipAmount;

		[DataMember]
		public string PinBlock;

		[DataMember]
		public bool ClessMobileCVMPerformed;

		[DataMember]
		public bool ClessOnlinePinCvmFlag;

		[DataMember]
		public string FormFactorIndicator;

		[DataMember]
		public bool PhysicalCardPresent = true;

		[DataMember]
		public ContactlessDeviceTypes ContactlessDeviceType = ContactlessDeviceTypes.False;

		/// <summary>
		/// Serialized although private; written by GenerateEncryptedSwipe or by the secure-reader
		/// split, and while set it makes the two-track parse skip the account-number match.
		/// </summary>
		[DataMember]
		private string _encryptedSwipe;

		/// <summary>
		/// Set only by IsSecureCardReaderSwipe when it returns true and read by ParseTrackData
		/// right after; it is not serialized and Clear does not reset it.
		/// </summary>
		private SecureCardReaderType _secureCardReaderType;

		/// <summary>
		/// The getters of this and the other card-data properties are internal, so code outside the
		/// assembly reads them through GetInternalValue.
		/// </summary>
		[DataMember]
		public SensitiveString CcNum
		{
			internal get;
			set;
		}

		[DataMember]
		public SensitiveString ExpMonth
		{
			internal get;
			set;
		}

		[DataMember]
		public SensitiveString ExpYear
		{
			internal get;
			set;
		}

		[DataMember]
		public string Modulus
		{
			get;
			set;
		}

		public string EncryptedCardData
		{
			get
			{
				return _encryptedSwipe;
			}
			internal set
			{
				_encryptedSwipe = value;
			}
		}

		public string CardType
		{
			get
			{
				return GetAccountTypeName(CcNum);
			}
		}

		public SensitiveString MaskedCardData
		{
			get
			{
				// Account numbers shorter than five trimmed characters give an empty value;
				// otherwise X padding sized to all but the last four characters is followed by
				// those four.
				if (SensitiveString.IsNullOrWhitespace(CcNum) || CcNum.Trim().Length < 5)
				{
					return new SensitiveString();
				}
				SensitiveString sensitiveString = new SensitiveString();
				sensitiveString.PadLeft(CcNum.Trim().Length - 4, 'X');
				sensitiveString.Append(CcNum.Trim().Substring(CcNum.Trim().Length - 4, 4));
				return sensitiveString;
			}
		}

		public string ServiceCode
		{
			get
			{
				// With Track2 ';4111111111111111=2512101?' the '=' is at index 17, YYMM fills 18
				// to 21, and the three characters from 22 give '101'; a track with fewer than nine
				// characters from '=' onward gives an empty string.
				if (Track2 != null && Track2.Contains("=") && Track2.Length > Track2.IndexOf('=') + 8)
				{
					return Track2.Substring(Track2.IndexOf('=') + 5, 3).ToString();
				}
				return "";
			}
		}

		[DataMember]
		public SensitiveString Track1
		{
			internal get;
			set;
		}

		[DataMember]
		public SensitiveString Track2
		{
			internal get;
			set;
		}

		[DataMember]
		public SensitiveString Track3
		{
			internal get;
			set;
		}

		[DataMember]
		public SensitiveString TrackData
		{
			internal get;
			set;
		}

		/// <summary>
		/// PreferredLanguage stays Unknown until a track 2 parse or a caller sets it.
		/// </summary>
		public SecureCardData(string modulus)
		{
			Modulus = modulus;
			PreferredLanguage = Languages.Unknown;
		}

		public object Clone()
		{
			// Copy does not carry over the entry method, name, language, security method, PIN
			// block or encrypted data, so they are copied here.
			SecureCardData superSecureCardData = new SecureCardData(Modulus);
			Copy(this, superSecureCardData);
			superSecureCardData.CardEntryMethod = CardEntryMethod;
			superSecureCardData.Name = Name;
			superSecureCardData.PreferredLanguage = PreferredLanguage;
			superSecureCardData.SecurityMethod = SecurityMethod;
			superSecureCardData.PinBlock = PinBlock;
			superSecureCardData._encryptedSwipe = _encryptedSwipe;
			return superSecureCardData;
		}

		/// <summary>
		/// Neither this nor Clone copies ContactlessDeviceType, so a clone keeps its default.
		/// </summary>
		public static void Copy(SecureCardData source, SecureCardData destination)
		{
			destination.Modulus = source.Modulus;
			destination.TrackData = source.TrackData;
			destination.Track1 = source.Track1;
			destination.Track2 = source.Track2;
			destination.Track3 = source.Track3;
			destination.CcNum = source.CcNum;
			destination.ExpMonth = source.ExpMonth;
			destination.ExpYear = source.ExpYear;
			destination.TipAmount = source.TipAmount;
			destination.ErrorString = source.ErrorString;
			destination.PhysicalCardPresent = source.PhysicalCardPresent;
			destination.FormFactorIndicator = source.FormFactorIndicator;
			destination.ClessMobileCVMPerformed = source.ClessMobileCVMPerformed;
			destination.ClessOnlinePinCvmFlag = source.ClessOnlinePinCvmFlag;
		}
		
		/// <summary>
		/// Returns false without touching the encrypted value when no modulus is set. Manual and
		/// fallback manual entry encrypt the account number and expiry as month then year, so month
		/// '12' and year '25' give '1225'; every other entry method encrypts Track1 followed by
		/// Track2. A success replaces any encrypted block a secure-reader swipe left in
		/// EncryptedCardData.
		/// </summary>
		public bool GenerateEncryptedSwipe()
		{
			if (string.IsNullOrWhiteSpace(Modulus))
			{
				return false;
			}
			string data;
			if (CardEntryMethod == CardEntryMethods.ManuallyEntered || CardEntryMethod == CardEntryMethods.FallbackManuallyEntered)
			{
				data = "<AcctNum>" + CcNum + "</AcctNum>";
				data = data + "<ExpDate>" + ExpMonth + ExpYear + "</ExpDate>";
			}
			else
			{
				data = "<Track>" + Track1 + Track2 + "</Track>";
			}
			// If encryption fails, the encrypted value is left empty and the method returns false.
			_encryptedSwipe = null;
			EncryptData(data, Modulus);
			return _encryptedSwipe != null;
		}

		public bool IsCanadianDebitCard()
		{
			// Reads the same three characters as ServiceCode, five past the '='. The bounds need
			// '=' after the first character and at least nine characters from '=' to the end, and
			// only the two listed codes return true.
			if (HasTrack2Data() && Track2.IndexOf('=') > 0 && Track2.IndexOf('=') < Track2.Length - 8)
			{
				SensitiveString sensitiveString = Track2.Substring(Track2.IndexOf('=') + 5, 3);
				if (sensitiveString.Equals("120") || sensitiveString.Equals("220"))
				{
					return true;
				}
			}
			return false;
		}

		public bool IsUsDebitCard()
		{
			return true;
		}

		public bool IsUsEbtCard()
		{
			return true;
		}

		public Languages Track2Language()
		{
			// Reads the character just before the last one. '2' means French; anything else,
			// including a short or missing track, falls back to English, whereas GetTrack2Info
			// records Unknown for values other than '1' or '2'.
			if (Track2 != null && Track2.Length > 2 && Track2.Substring(Track2.Length - 2, 1).Equals("2"))
			{
				return Languages.French;
			}
			return Languages.English;
		}

		public bool HasTrackData()
		{
			if (Track1 == null)
			{
				return Track2 != null;
			}
			return true;
		}

		public bool HasTrack1Data()
		{
			return Track1 != null;
		}

		public bool HasTrack2Data()
		{
			return Track2 != null;
		}

		public bool HasCardNumber()
		{
			return CcNum != null;
		}

		/// <summary>
		/// Rules are tried in order and the first match wins. For example '3012...' matches no
		/// earlier rule, its three-digit prefix 301 falls in 300 to 305, and that label is
		/// returned; '36' is reached only after that range and maps to the same label as 50 to 55.
		/// </summary>
		public static string GetAccountTypeName(SensitiveString account)
		{
			try
			{
				// Requires 13 to 19 digits but skips the check-digit test; anything else,
				// including a conversion exception below, gives 'Unknown'.
				if (SensitiveString.IsNullOrWhitespace(account) || !IsValidAccountNumber(account, doMod10Check: false))
				{
					return "Unknown";
				}
				if (account.Substring(0, 1).ToString() == "2")
				{
					return "MasterCard";
				}
				int num = Convert.ToInt32(account.Substring(0, 2).ToString());
				if (num >= 50 && num <= 55)
				{
					return "MasterCard";
				}
				if (account.Substring(0, 1).ToString() == "4")
				{
					return "Visa";
				}
				if (account.Substring(0, 2).ToString() == "34")
				{
					return "American Express";
				}
				if (account.Substring(0, 2).ToString() == "37")
				{
					return "American Express";
				}
				if (account.Substring(0, 4).ToString() == "6011")
				{
					return "Discover";
				}
				if (account.Substring(0, 2).ToString() == "65")
				{
					return "Discover";
				}
				if (account.Substring(0, 3).ToString() == "622")
				{
					return "Discover";
				}
				num = Convert.ToInt32(account.Substring(0, 3).ToString());
				if (num >= 300 && num <= 305)
				{
					return "Diners";
				}
				if (account.Substring(0, 2).ToString() == "36")
				{
					return "MasterCard";
				}
				if (account.Substring(0, 2).ToString() == "38")
				{
					return "Diners";
				}
				num = Convert.ToInt32(account.Substring(0, 4).ToString());
				if (num >= 3528 && num <= 3589)
				{
					return "JCB";
				}
				return "Unknown";
			}
			catch
			{
				return "Unknown";
			}
		}

		/// <summary>
		/// A key that SecureDataAuthentication.ValidateKey rejects for the given date, or a data
		/// type with no case here, ends in the AuthenticationException, never a null return.
		/// </summary>
		public SensitiveString GetInternalValue(InternalDataTypeToReturn dataType, string key, DateTime validatorDate)
		{
			if (SecureDataAuthentication.ValidateKey(key, validatorDate))
			{
				switch (dataType)
				{
				case InternalDataTypeToReturn.CcNumber:
					return CcNum;
				case InternalDataTypeToReturn.ExpMonth:
					return ExpMonth;
				case InternalDataTypeToReturn.ExpYear:
					return ExpYear;
				case InternalDataTypeToReturn.Track1:
					return Track1;
				case InternalDataTypeToReturn.Track2:
					return Track2;
				case InternalDataTypeToReturn.Track3:
					return Track3;
				case InternalDataTypeToReturn.TrackData:
					return TrackData;
				}
			}
			throw new AuthenticationException("Unable to retrieve internal value");
		}

		/// <summary>
		/// Removes only the raw card fields; unlike Clear it keeps the encrypted block, name, entry
		/// method and the other metadata.
		/// </summary>
		public void ClearSensitiveData()
		{
			Track1 = null;
			Track2 = null;
			Track3 = null;
			TrackData = null;
			CcNum = null;
			ExpMonth = null;
			ExpYear = null;
		}

		/// <summary>
		/// Called by ParseTrackData before parsing and by every failed parse. ClessOnlinePinCvmFlag
		/// returns to true, not false, and Modulus, PinBlock, PhysicalCardPresent,
		/// FormFactorIndicator and ContactlessDeviceType are left as they are.
		/// </summary>
		public void Clear()
		{
			TrackData = null;
			_encryptedSwipe = null;
			Track1 = null;
			Track2 = null;
			Track3 = null;
			CcNum = null;
			ExpMonth = null;
			ExpYear = null;
			Name = null;
			TipAmount = 0;
			ErrorString = null;
			CardEntryMethod = CardEntryMethods.Unknown;
			SecurityMethod = CardSecurityMethods.Unknown;
			PreferredLanguage = Languages.Unknown;
			ClessMobileCVMPerformed = false;
			ClessOnlinePinCvmFlag = true;
		}

		/// <summary>
		/// Doubles a digit and sums the digits of the product, which is the doubled-position step
		/// of the mod 10 check. For example 7 gives 14 and then 1 + 4 = 5, while 4 gives 8.
		/// </summary>
		private static int AddDigits(int nNum)
		{
			int num = 0;
			string text = Convert.ToString(nNum * 2);
			for (int i = 0; i < text.Length; i++)
			{
				num += Convert.ToInt32(Convert.ToString(text[i]));
			}
			return num;
		}

		/// <summary>
		/// Writes _encryptedSwipe only when RsaEncryption.EncryptData reports success.
		/// </summary>
		private void EncryptData(string data, string modulus)
		{
			if (RsaEncryption.EncryptData(data, modulus, out var encryptedData))
			{
				_encryptedSwipe = encryptedData;
			}
		}

		/// <summary>
		/// More than one start sentinel of either kind means a repeated track. For Track1 layouts a
		/// '%' must be the first character, and for Track2 and TrackGift a ';' must be;
		/// TrackGift1Then2 and TrackCc skip that check. As Track2, 'x;123=45?' fails with
		/// DataBeforeStartSentinel and ';123=45?x' fails with DataAfterEndSentinel.
		/// </summary>
		private static CardDataParseResult IsValidTrackData(SensitiveString swipe, TrackFormatType trackFormat)
		{
			if (SensitiveString.IsNullOrWhitespace(swipe))
			{
				return CardDataParseResult.UnknownTrackFormat;
			}
			if (swipe.CharCount("%"[0]) > 1 || swipe.CharCount(";"[0]) > 1)
			{
				return CardDataParseResult.MoreThanOneGivenTrack;
			}
			switch (trackFormat)
			{
			case TrackFormatType.Track1Then2:
			case TrackFormatType.Track1:
				if (swipe.Contains("%") && !swipe.StartsWith("%"))
				{
					return CardDataParseResult.DataBeforeStartSentinel;
				}
				break;
			case TrackFormatType.Track2Then1:
			case TrackFormatType.Track2:
			case TrackFormatType.TrackGift:
				if (swipe.Contains(";") && !swipe.StartsWith(";"))
				{
					return CardDataParseResult.DataBeforeStartSentinel;
				}
				break;
			}
			if (swipe.Contains("?") && !swipe.EndsWith("?"))
			{
				return CardDataParseResult.DataAfterEndSentinel;
			}
			return CardDataParseResult.Success;
		}

		private CardDataParseResult GetTrack1AndTrack2Info(SensitiveString swipe, TrackFormatType trackFormat)
		{
			try
			{
				CardDataParseResult cardDataParseResult = CardDataParseResult.UnknownTrackFormat;
				switch (trackFormat)
				{
				case TrackFormatType.Track1Then2:
					cardDataParseResult = GetTrack1Info(swipe);
					break;
				case TrackFormatType.Track2Then1:
					cardDataParseResult = GetTrack2Info(swipe);
					break;
				}
				if (cardDataParseResult != 0)
				{
					return ClearAndReturnResult(cardDataParseResult);
				}
				// Cloned because parsing the second track overwrites CcNum.
				SensitiveString sensitiveString = (SensitiveString)CcNum.Clone();
				// The second track is whatever follows the first end sentinel.
				SensitiveString swipe2 = swipe.Substring(swipe.IndexOf("?"[0]) + 1);
				switch (trackFormat)
				{
				case TrackFormatType.Track1Then2:
					cardDataParseResult = GetTrack2Info(swipe2);
					break;
				case TrackFormatType.Track2Then1:
					cardDataParseResult = GetTrack1Info(swipe2);
					break;
				}
				if (cardDataParseResult != 0)
				{
					return ClearAndReturnResult(cardDataParseResult);
				}
				// The two parsed tracks must account for every character of the swipe, so any text
				// between or around them fails.
				if (Track1.Length + Track2.Length != swipe.Length)
				{
					return ClearAndReturnResult(CardDataParseResult.DataBetweenTracks);
				}
				// The match is skipped while EncryptedCardData is set, as after the secure-reader
				// split. Spaces are removed from the first track's number before comparing.
				if (EncryptedCardData == null && sensitiveString.Replace(" ", "") != CcNum)
				{
					return ClearAndReturnResult(CardDataParseResult.AccountNumbersDifferentOnTracks);
				}
				// Track2Then1 rebuilds TrackData with Track1 first; Track1Then2 keeps the
				// TrackData ParseTrackData stored.
				if (trackFormat == TrackFormatType.Track2Then1)
				{
					TrackData = Track1 + Track2;
				}
				return CardDataParseResult.Success;
			}
			catch (Exception)
			{
				return ClearAndReturnResult(CardDataParseResult.Exception);
			}
		}

		/// <summary>
		/// Accepts a track with both sentinels, or a bare body with neither, which is wrapped as
		/// '%B' + body + '?' and also stored as TrackData. A bare body containing '=' looks like
		/// track 2 and returns UnknownTrackFormat without clearing.
		/// </summary>
		private CardDataParseResult GetTrack1Info(SensitiveString swipe)
		{
			try
			{
				if (swipe.Contains("%") && swipe.Contains("?"))
				{
					Track1 = swipe.Mid("%"[0], "?"[0]);
				}
				else
				{
					if (swipe.Contains("%") || swipe.Contains("?"))
					{
						return ClearAndReturnResult(CardDataParseResult.MissingTrackSentinel);
					}
					if (swipe.Contains("="))
					{
						return CardDataParseResult.UnknownTrackFormat;
					}
					Track1 = new SensitiveString();
					Track1.Append("%");
					Track1.Append("B");
					Track1.Append(swipe);
					Track1.Append("?");
					TrackData = (SensitiveString)Track1.Clone();
				}
				// Four characters or fewer, such as '%B?', hold no card data.
				if (Track1.Length <= 4)
				{
					return ClearAndReturnResult(CardDataParseResult.MissingTrackData);
				}
				// A '%M' format code becomes '%B' so that the account extraction, which starts
				// after 'B', works for both codes.
				Track1 = Track1.Replace("%M", "%B");
				// With '%B4111111111111111^DOE/J^2512101?', the account is the text between 'B'
				// and the first '^', and the name is the trimmed text between the two '^'.
				CcNum = Track1.Between("B"[0], "^"[0]);
				SensitiveString sensitiveString = Track1.Substring(Track1.IndexOf("^"[0]) + 1);
				if (sensitiveString.IndexOf("^"[0]) > 0)
				{
					sensitiveString = sensitiveString.Remove(sensitiveString.IndexOf("^"[0]));
					sensitiveString = sensitiveString.Trim();
					Name = sensitiveString;
				}
				else
				{
					Name = new SensitiveString();
				}
				// From the last '^' at index n, the year is at n+1 and the month at n+3, so
				// '^2512' gives year '25' and month '12'; the track must reach past n+4, or both
				// become empty.
				int num = Track1.LastIndexOf("^"[0]);
				if (num > -1 && Track1.Length > num + 4)
				{
					ExpMonth = Track1.Substring(num + 3, 2);
					ExpYear = Track1.Substring(num + 1, 2);
				}
				else
				{
					ExpMonth = new SensitiveString();
					ExpYear = new SensitiveString();
				}
				return CardDataParseResult.Success;
			}
			catch (Exception)
			{
				return ClearAndReturnResult(CardDataParseResult.Exception);
			}
		}

		private CardDataParseResult ClearAndReturnResult(CardDataParseResult result)
		{
			Clear();
			return result;
		}

		/// <summary>
		/// Works like GetTrack1Info: a track with ';' and '?' is used as is, a bare body is wrapped
		/// as ';' + body + '?' and copied to TrackData, and a lone sentinel fails.
		/// </summary>
		private CardDataParseResult GetTrack2Info(SensitiveString swipe)
		{
			try
			{
				if (swipe.Contains(";") && swipe.Contains("?"))
				{
					Track2 = swipe.Mid(";"[0], "?"[0]);
				}
				else
				{
					if (swipe.Contains(";") || swipe.Contains("?"))
					{
						return ClearAndReturnResult(CardDataParseResult.MissingTrackSentinel);
					}
					Track2 = new SensitiveString();
					Track2.Append(";");
					Track2.Append(swipe);
					Track2.Append("?");
					TrackData = (SensitiveString)Track2.Clone();
				}
				if (Track2.Length <= 3)
				{
					return ClearAndReturnResult(CardDataParseResult.MissingTrackData);
				}
				// For ';4111111111111111=2512101?' this gives the sixteen digits, then year '25'
				// and month '12'. Expiry is read only when at least five characters follow '=';
				// otherwise any expiry from an earlier Track1 parse is kept.
				CcNum = Track2.Between(";"[0], "="[0]);
				int num = Track2.IndexOf("="[0]);
				if (num > 0 && Track2.Length > num + 5)
				{
					ExpMonth = Track2.Substring(Track2.IndexOf("="[0]) + 3, 2);
					ExpYear = Track2.Substring(Track2.IndexOf("="[0]) + 1, 2);
				}
				// The character before the last one sets the language: '1' is English, '2' is
				// French, and anything else is Unknown. The example above gives '1'.
				switch (Track2.Substring(Track2.Length - 2, 1).ToString())
				{
				case "1":
					PreferredLanguage = Languages.English;
					break;
				case "2":
					PreferredLanguage = Languages.French;
					break;
				default:
					PreferredLanguage = Languages.Unknown;
					break;
				}
				return CardDataParseResult.Success;
			}
			catch (Exception)
			{
				return ClearAndReturnResult(CardDataParseResult.Exception);
			}
		}

		/// <summary>
		/// The track 1 and track 2 bodies must be equal, as in '%1234567?;1234567?'. The
		/// sentinel-free body is then passed on and wrapped again as a track 2.
		/// </summary>
		private CardDataParseResult GetGiftCardAccountTrack1Then2(SensitiveString swipe)
		{
			SensitiveString sensitiveString = swipe.Between("%".ToCharArray()[0], "?".ToCharArray()[0]);
			SensitiveString sensitiveString2 = swipe.Between(";".ToCharArray()[0], "?".ToCharArray()[0]);
			if (sensitiveString != sensitiveString2)
			{
				return CardDataParseResult.InvalidGiftAccount;
			}
			// Gift swipes carry no expiry or name, so these are set empty rather than left null.
			ExpMonth = new SensitiveString();
			ExpYear = new SensitiveString();
			Name = new SensitiveString();
			return GetGiftCardAccount(sensitiveString2);
		}

		/// <summary>
		/// The account must be 7 to 19 characters that parse as an unsigned 64-bit number;
		/// ';1234567?' gives account '1234567', with Track2 and TrackData ';1234567?'. The
		/// InvalidGiftAccount returns do not clear here, because ParseTrackData clears on any
		/// failure.
		/// </summary>
		private CardDataParseResult GetGiftCardAccount(SensitiveString swipe)
		{
			SensitiveString sensitiveString = swipe;
			if (swipe.Contains(";") && swipe.Contains("?"))
			{
				sensitiveString = swipe.Between(";"[0], "?"[0]);
				Track2 = (SensitiveString)swipe.Clone();
			}
			else
			{
				if (swipe.Contains(";") || swipe.Contains("?"))
				{
					return ClearAndReturnResult(CardDataParseResult.MissingTrackSentinel);
				}
				Track2 = new SensitiveString();
				Track2.Append(";");
				Track2.Append(swipe);
				Track2.Append("?");
			}
			if (sensitiveString == null || sensitiveString.Length < 7 || sensitiveString.Length > 19)
			{
				return CardDataParseResult.InvalidGiftAccount;
			}
			if (string.IsNullOrEmpty(sensitiveString.ToString()))
			{
				return CardDataParseResult.InvalidGiftAccount;
			}
			ulong result2;
			if (!ulong.TryParse(sensitiveString.ToString(), out result2))
			{
				return CardDataParseResult.InvalidGiftAccount;
			}
			CcNum = sensitiveString;
			TrackData = (SensitiveString)Track2.Clone();
			return CardDataParseResult.Success;
		}

		/// <summary>
		/// Checks run in order and the first match wins, so a swipe with both start sentinels never
		/// reaches the '^' or '=' tests. A two-sentinel swipe with no '=' and no 'B' is a gift
		/// card; otherwise the earlier sentinel decides the order, so ';...?%B...?' is Track2Then1.
		/// </summary>
		private static TrackFormatType GetTrackFormat(SensitiveString swipe)
		{
			if (swipe.Contains("%") && swipe.Contains(";") && !swipe.Contains("=") && !swipe.Contains("B"))
			{
				return TrackFormatType.TrackGift1Then2;
			}
			if (swipe.Contains("%") && swipe.Contains(";"))
			{
				if (swipe.IndexOf("%"[0]) >= swipe.IndexOf(";"[0]))
				{
					return TrackFormatType.Track2Then1;
				}
				return TrackFormatType.Track1Then2;
			}
			if (swipe.Contains("^"))
			{
				return TrackFormatType.Track1;
			}
			if (swipe.Contains("="))
			{
				return TrackFormatType.Track2;
			}
			if (swipe.StartsWith(";") && swipe.Contains("?"))
			{
				return TrackFormatType.TrackGift;
			}
			if (SensitiveString.IsNullOrWhitespace(swipe))
			{
				return TrackFormatType.Invalid;
			}
			return TrackFormatType.TrackCc;
		}

		/// <summary>
		/// Parses a swipe, rejecting a track the reader marked as an error read.
		/// </summary>
		public CardDataParseResult ParseTrackData(SensitiveString swipe)
		{
			return ParseTrackData(swipe, false);
		}

		public CardDataParseResult ParseTrackData(SensitiveString swipe, bool allowErrorTrack)
		{
			Clear();
			try
			{
				// An 'E' body after any start sentinel is the error-read marker and rejects the
				// whole swipe.
				if (swipe.Contains("%E?") || swipe.Contains(";E?") || swipe.Contains("+E?"))
				{
					Clear();
					return CardDataParseResult.ErrorTrackDetected;
				}
				
				CardDataParseResult cardDataParseResult;
				// Detection also records the reader type that the switch reads, so this call must
				// come before the switch.
				if (IsSecureCardReaderSwipe(swipe))
				{
					SensitiveString maskedTrackData;
					switch (_secureCardReaderType)
					{
					case SecureCardReaderType.None:
						throw new ArgumentNullException();
					case SecureCardReaderType.MagTekHid:
						ParseSecureMagTekInfo(swipe, out maskedTrackData);
						break;
					case SecureCardReaderType.IngenicoRbaTdesDukptHid:
						ParseSecureIngenicoInfo(swipe, out maskedTrackData);
						break;
					default:
						throw new ArgumentOutOfRangeException();
					}
					// TrackData keeps the whole raw secure-reader string, while parsing continues
					// on the masked tracks after the last pipe.
					TrackData = (SensitiveString)swipe.Clone();
					swipe = maskedTrackData;
				}
				else
				{
					TrackData = swipe.Replace("|", string.Empty);
				}
				// Pipes are removed before format detection, so '%B...?|;...=...?' becomes two
				// adjacent tracks that the two-track parse can check for gaps.
				swipe = swipe.Replace("|", string.Empty);
				TrackFormatType trackFormat = GetTrackFormat(swipe);
				cardDataParseResult = IsValidTrackData(swipe, trackFormat);
				if (cardDataParseResult != 0)
				{
					Clear();
					return cardDataParseResult;
				}
				switch (trackFormat)
				{
				case TrackFormatType.Track1Then2:
				case TrackFormatType.Track2Then1:
					cardDataParseResult = GetTrack1AndTrack2Info(swipe, trackFormat);
					break;
				case TrackFormatType.Track1:
					cardDataParseResult = GetTrack1Info(swipe);
					break;
				case TrackFormatType.Track2:
					cardDataParseResult = GetTrack2Info(swipe);
					break;
				case TrackFormatType.TrackGift1Then2:
					cardDataParseResult = GetGiftCardAccountTrack1Then2(swipe);
					break;
				case TrackFormatType.TrackGift:
					cardDataParseResult = GetGiftCardAccount(swipe);
					break;
				// TrackCc keeps the successful validation result and leaves only TrackData filled.
				case TrackFormatType.TrackCc:
					break;
				}
				if (cardDataParseResult != 0)
				{
					return ClearAndReturnResult(cardDataParseResult);
				}
				return CardDataParseResult.Success;
			}
			catch
			{
				return ClearAndReturnResult(CardDataParseResult.Exception);
			}
		}

		/// <summary>
		/// Format checks run before the optional mod 10 step: no surrounding whitespace, no
		/// apostrophe, no leading 'B', 13 to 19 characters after removing spaces, and every
		/// character a digit, so an inner space fails here.
		/// </summary>
		public static bool IsValidAccountNumber(SensitiveString account, bool doMod10Check)
		{
			int num = 0;
			try
			{
				if (account.Length != account.Trim().Length)
				{
					return false;
				}
				if (account.Contains("'"))
				{
					return false;
				}
				if (account.StartsWith("B"))
				{
					return false;
				}
				if (!IsValidAccountLength(account))
				{
					return false;
				}
				short result;
				for (int i = 0; i < account.Length; i++)
				{
					if (!short.TryParse(Convert.ToString(account[i]), out result))
					{
						return false;
					}
				}
				if (!doMod10Check)
				{
					return true;
				}
				// Doubling depends on parity so that the rightmost digit is never doubled: even
				// lengths double even indexes, and odd lengths double odd indexes. For
				// '4111111111111111' the doubled indexes 0 to 14 give 8 + 7×2 = 22, the eight
				// undoubled 1s add 8, and 30 passes.
				bool flag = account.Length % 2 == 0;
				for (int j = 0; j < account.Length; j++)
				{
					int num2 = Convert.ToInt32(Convert.ToString(account[j]));
					if (num2 < 0)
					{
						return false;
					}
					if ((j + 1) % 2 == 0)
					{
						if (flag)
						{
							num += num2;
						}
						else
						{
							num += AddDigits(num2);
						}
					}
					else if (flag)
					{
						num += AddDigits(num2);
					}
					else
					{
						num += num2;
					}
				}
				return num % 10 == 0;
			}
			catch
			{
				return false;
			}
		}

		/// <summary>
		/// Spaces are removed before measuring, and a null account is rejected.
		/// </summary>
		private static bool IsValidAccountLength(SensitiveString account)
		{
			if (account == null)
			{
				return false;
			}
			account = account.Replace(" ", string.Empty);
			return account.Length >= 13 && account.Length < 20;
		}

		/// <summary>
		/// On a match this stores the reader type in _secureCardReaderType; on no match the field
		/// keeps its previous value.
		/// </summary>
		internal bool IsSecureCardReaderSwipe(SensitiveString sSwipe)
		{
			if (IsMagTekHidSwipe(sSwipe))
			{
				_secureCardReaderType = SecureCardReaderType.MagTekHid;
				return true;
			}
			if (IsIngenicoHidSwipe(sSwipe))
			{
				_secureCardReaderType = SecureCardReaderType.IngenicoRbaTdesDukptHid;
				return true;
			}
			return false;
		}

		/// <summary>
		/// The prefix must be followed by a pipe, and the swipe must hold at least three pipes in
		/// total.
		/// </summary>
		private static bool IsMagTekHidSwipe(SensitiveString sSwipe)
		{
			if (sSwipe.StartsWith("IPAD-HID|"))
			{
				return sSwipe.CharCount('|') >= 3;
			}
			return false;
		}

		private static bool IsIngenicoHidSwipe(SensitiveString sSwipe)
		{
			if (sSwipe.StartsWith("INGENICO-HID|"))
			{
				return sSwipe.CharCount('|') >= 3;
			}
			return false;
		}

		internal void ParseSecureMagTekInfo(SensitiveString swipe, out SensitiveString maskedTrackData)
		{
			ParseSecureGenericInfo(swipe, out maskedTrackData);
		}

		internal void ParseSecureIngenicoInfo(SensitiveString swipe, out SensitiveString maskedTrackData)
		{
			ParseSecureGenericInfo(swipe, out maskedTrackData);
			// The generic split leaves the last pipe at the end of the encrypted block, and this
			// drops that final character, so 'P|a|b|' becomes 'P|a|b'.
			EncryptedCardData = (EncryptedCardData.Length > 0 ? EncryptedCardData.Substring(0, EncryptedCardData.Length - 1) : EncryptedCardData);
		}

		/// <summary>
		/// Splits at the last pipe: 'P|a|b|tracks' gives masked data 'tracks' and the encrypted
		/// block 'P|a|b|', pipe included. With no pipe, both results are empty.
		/// </summary>
		internal void ParseSecureGenericInfo(SensitiveString swipe, out SensitiveString maskedTrackData)
		{
			maskedTrackData = new SensitiveString();
			int num = swipe.LastIndexOf('|') + 1;
			if (num > 0)
			{
				maskedTrackData = swipe.Substring(num);
			}
			EncryptedCardData = swipe.Substring(0, swipe.LastIndexOf('|') + 1).ToString();
		}
	}
}
