/*
 * Converts between EMV tag identifiers in three forms: EmvTags enum values, uppercase hex strings
 * such as "9F02", and raw tag bytes. It also renders a tag's value for display. Lookups go through
 * two hand-written switch tables, GetTagFromName (hex string to enum) and GetNameFromTag (enum to
 * hex string), which mirror each other. The byte helpers are built on top of these tables.
 * GetNameFromBytes produces the exact uppercase form the string switch expects, so a byte array
 * can be turned into a hex name and then into an enum value. The byte-producing methods go the
 * other way through StringUtilities. No state is shared; every member is static and depends only
 * on its arguments.
 */
using System;
using System.Text;
using Common.Utilities.Security.Data;

namespace Common.Utilities.Utilities
{
	/// <summary>
	/// Has no access modifier, so it is internal to its assembly. It holds only static members and
	/// is never instantiated here. Adding a tag means adding a case to both GetTagFromName and
	/// GetNameFromTag. Otherwise one direction quietly yields Unknown or null.
	/// </summary>
	class EmvUtilities
	{
		/// <summary>
		/// Used for Tags known from inside the system.
		/// </summary>
        public static byte[] GetBytesFromTag(EmvTags tag)
		{
			// Two lookups: the enum goes to its hex name through the table, then the name goes to
			// bytes. For example, ApplicationPrimaryAccountNumber becomes "5A", which is then
			// passed for byte conversion. A tag with no case in GetNameFromTag, including Unknown,
			// reaches the converter as null.
			return GetBytesFromName(GetNameFromTag(tag));
		}

		/// <summary>
		/// Used to retrieve non fixed byte arrays
		/// </summary>
        public static byte[] GetBytesFromName(string name)
		{
		    // The name is handed over unchanged, so any hex text is accepted here, not only names
		    // found in the switch tables. The result has as many bytes as the string's hex pairs,
		    // so callers get variable-length arrays of one, two or three bytes for the tags listed
		    // below.
		    return StringUtilities.GetBytesFromHexString(name);
		}

		/// <summary>
		/// Used to add a leading zero byte as the VeriFone OS will return "00 24"
		/// for 1 tag value.
		/// </summary>
        public static byte[] GetFixedBytesFromTag(EmvTags tag)
		{
			// Same lookup chain as GetBytesFromTag, but the result goes through the padding rule
			// in GetFixedBytesFromName, so one-byte tags come back as two bytes.
			return GetFixedBytesFromName(GetNameFromTag(tag));
		}

        /// <summary>
        /// Guarantees a result of at least two bytes when the hex name decodes to at least one
        /// byte. That lets one-byte tags be compared with tag values that arrive as a zero byte
        /// followed by the tag byte.
        /// </summary>
        public static byte[] GetFixedBytesFromName(string name)
		{
			// Decodes the name first; only the length of the decoded array decides whether padding
			// is applied.
			byte[] test = StringUtilities.GetBytesFromHexString(name);
			// Only a single-byte result is padded. For example, "5A" decodes to {0x5A} and becomes
			// {0x00, 0x5A}. "9F02" decodes to {0x9F, 0x02} and "DF8105" to three bytes, and both
			// are returned as decoded. An empty decode also falls through unpadded.
			if (test.Length == 1)
			{
				byte[] fixedBytes = new byte[2];
				fixedBytes[0] = 0;
				fixedBytes[1] = test[0];
				return fixedBytes;
			}
            // Reached for two-byte and longer tags, which are already in the form the padding rule
            // produces.
            return test;
        }

		/// <summary>
		/// Used to convert emv hex code strings to enumerated values
		/// </summary>
        public static EmvTags GetTagFromName(string tagName)
		{
			// Matching is an exact, case-sensitive string comparison, so "9f02" or " 9F02" fall to
			// the default and give Unknown. A null tagName also lands in the default, because a C#
			// string switch treats null as matching no case. Keys are uppercase hex with an even
			// number of characters, which is the format GetNameFromBytes emits.
			switch (tagName)
			{
				// The keys follow BER-TLV tag numbering. A first byte whose low five bits are all
				// ones (9F, 5F, BF, DF, FF) means a second tag byte follows. So "5F57" is one
				// two-byte tag, not the tags 5F and 57.
				case "5F57":
					return EmvTags.AccountType;
				case "9F01":
					return EmvTags.AcquirerIdentifier;
				case "9F40":
					return EmvTags.AdditionalTerminalCapabilities;
				// One-byte tags such as "81" have a first byte whose low five bits are not all
				// ones. The whole tag is that single byte, which is why GetFixedBytesFromName pads
				// these.
				case "81":
					return EmvTags.AmountAuthorisedBinary;
				case "9F02":
					return EmvTags.AmountAuthorisedNumeric;
				case "9F04":
					return EmvTags.AmountOtherBinary;
				case "9F03":
					return EmvTags.AmountOtherNumeric;
				case "9F3A":
					return EmvTags.AmountReferenceCurrency;
				case "9F5D":
					return EmvTags.ApplicationCapabilitiesInformation;
				case "9F26":
					return EmvTags.ApplicationCryptogram;
				case "9F42":
					return EmvTags.ApplicationCurrencyCode;
				case "9F44":
					return EmvTags.ApplicationCurrencyExponent;
				case "9F05":
					return EmvTags.ApplicationDiscretionaryData;
				case "5F25":
					return EmvTags.ApplicationEffectiveDate;
				case "5F24":
					return EmvTags.ApplicationExpirationDate;
				case "94":
					return EmvTags.ApplicationFileLocator;
				case "4F":
					return EmvTags.ApplicationIdentifierCard;
				case "9F06":
					return EmvTags.ApplicationIdentifierTerminal;
				case "82":
					return EmvTags.ApplicationInterchangeProfile;
				case "50":
					return EmvTags.ApplicationLabel;
				case "9F12":
					return EmvTags.ApplicationPreferredName;
				case "5A":
					return EmvTags.ApplicationPrimaryAccountNumber;
				case "5F34":
					return EmvTags.ApplicationPrimaryAccountNumberSequenceNumber;
				case "87":
					return EmvTags.ApplicationPriorityIndicator;
				case "9F3B":
					return EmvTags.ApplicationReferenceCurrency;
				case "9F43":
					return EmvTags.ApplicationReferenceCurrencyExponent;
				case "61":
					return EmvTags.ApplicationTemplate;
				case "9F36":
					return EmvTags.ApplicationTransactionCounter;
				case "9F07":
					return EmvTags.ApplicationUsageControl;
				case "9F08":
					return EmvTags.ApplicationVersionNumberICC;
				case "9F09":
					return EmvTags.ApplicationVersionNumberTerminal;
				case "89":
					return EmvTags.AuthorisationCode;
				case "8A":
					return EmvTags.AuthorisationResponseCode;
				// Three-byte tags such as "DF8105" arise because the second byte 0x81 has its high
				// bit set. Under BER-TLV that means a third tag byte follows, so the hex name is
				// six characters long.
				case "DF8105":
					return EmvTags.BalanceReadAfterGenAC;
				case "DF8104":
					return EmvTags.BalanceReadBeforeGenAC;
				case "5F54":
					return EmvTags.BankIdentifierCodeBIC;
				case "8C":
					return EmvTags.CardRiskManagementDataObjectList1;
				case "8D":
					return EmvTags.CardRiskManagementDataObjectList2;
				case "DF8117":
					return EmvTags.CardDataInputCapability;
				case "5F20":
					return EmvTags.CardholderName;
				case "9F0B":
					return EmvTags.CardholderNameExtended;
				case "8E":
					return EmvTags.CardholderVerificationMethodCVMList;
				case "9F34":
					return EmvTags.CardholderVerificationMethodCVMResults;
				case "DF8107":
					return EmvTags.CDOL1RelatedData;
				case "8F":
					return EmvTags.CertificationAuthorityPublicKeyIndexICC;
				case "9F22":
					return EmvTags.CertificationAuthorityPublicKeyIndexTerminal;
				case "83":
					return EmvTags.CommandTemplate;
				case "9F27":
					return EmvTags.CryptogramInformationData;
				case "9F60":
					return EmvTags.CVC3Track1;
				case "9F61":
					return EmvTags.CVC3Track2;
				case "DF8118":
					return EmvTags.CVMCapabilityCVMRequired;
				case "DF8119":
					return EmvTags.CVMCapabilityNoCVMRequired;
				case "9F45":
					return EmvTags.DataAuthenticationCode;
				case "DF8106":
					return EmvTags.DataNeeded;
				// The FF81xx keys are three-byte tags in the same way. The string must match all
				// six characters; "FF81" alone would not reach this case.
				case "FF8105":
					return EmvTags.DataRecord;
				case "FF8104":
					return EmvTags.DataToSend;
				case "DF812A":
					return EmvTags.DDCardTrack1;
				case "DF812B":
					return EmvTags.DDCardTrack2;
				case "84":
					return EmvTags.DedicatedFileName;
				case "DF811A":
					return EmvTags.DefaultUDOL;
				case "9D":
					return EmvTags.DirectoryDefinitionFileDDFName;
				case "73":
					return EmvTags.DirectoryDiscretionaryTemplate;
				case "FF8106":
					return EmvTags.DiscretionaryData;
				case "9F51":
					return EmvTags.DRDOL;
				case "DF8113":
					return EmvTags.DRDOLRelatedData;
				case "DF8108":
					return EmvTags.DSACType;
				case "DF61":
					return EmvTags.DSDigestH;
				case "9F5E":
					return EmvTags.DSID;
				case "DF60":
					return EmvTags.DSInputCard;
				case "DF8109":
					return EmvTags.DSInputTerm;
				case "9F54":
					return EmvTags.DSODSCard;
				case "DF62":
					return EmvTags.DSODSInfo;
				case "DF810A":
					return EmvTags.DSODSInfoForReader;
				case "DF63":
					return EmvTags.DSODSTerm;
				case "9F5C":
					return EmvTags.DSRequestedOperatorID;
				case "9F5F":
					return EmvTags.DSSlotAvailability;
				case "9F6F":
					return EmvTags.DSSlotManagementControl;
				case "9F7D":
					return EmvTags.DSSummary1;
				case "DF810B":
					return EmvTags.DSSummaryStatus;
				case "9F7F":
					return EmvTags.DSUnpredictableNumber;
				case "DF810D":
					return EmvTags.DSVNTerm;
				case "9F49":
					return EmvTags.DynamicDataAuthenticationDataObjectList;
				case "70":
					return EmvTags.EMVProprietaryTemplate;
				case "DF8115":
					return EmvTags.ErrorIndication;
				case "BF0C":
					return EmvTags.FileControlInformationIssuerDiscretionaryData;
				case "A5":
					return EmvTags.FileControlInformationProprietaryTemplate;
				case "6F":
					return EmvTags.FileControlInformationTemplate;
				case "DF8130":
					return EmvTags.HoldTimeValue;
				case "9F4C":
					return EmvTags.ICCDynamicNumber;
				case "DF8128":
					return EmvTags.IDSStatus;
				case "9F2D":
					return EmvTags.IntegratedCircuitCardPINEnciphermentPublicKeyCertificate;
				case "9F2E":
					return EmvTags.IntegratedCircuitCardPINEnciphermentPublicKeyExponent;
				case "9F2F":
					return EmvTags.IntegratedCircuitCardPINEnciphermentPublicKeyRemainder;
				case "9F46":
					return EmvTags.IntegratedCircuitCardPublicKeyCertificate;
				case "9F47":
					return EmvTags.IntegratedCircuitCardPublicKeyExponent;
				case "9F48":
					return EmvTags.IntegratedCircuitCardPublicKeyRemainder;
				case "9F1E":
					return EmvTags.InterfaceDeviceIFDSerialNumber;
				case "5F53":
					return EmvTags.InternationalBankAccountNumber;
				case "9F0D":
					return EmvTags.IssuerActionCodeDefault;
				case "9F0E":
					return EmvTags.IssuerActionCodeDenial;
				case "9F0F":
					return EmvTags.IssuerActionCodeOnline;
				case "9F10":
					return EmvTags.IssuerApplicationData;
				case "91":
					return EmvTags.IssuerAuthenticationData;
				case "9F11":
					return EmvTags.IssuerCodeTableIndex;
				case "5F28":
					return EmvTags.IssuerCountryCode;
				case "5F55":
					return EmvTags.IssuerCountryCodealpha2format;
				case "5F56":
					return EmvTags.IssuerCountryCodealpha3format;
				case "42":
					return EmvTags.IssuerIdentificationNumber;
				case "90":
					return EmvTags.IssuerPublicKeyCertificate;
				case "9F32":
					return EmvTags.IssuerPublicKeyExponent;
				case "92":
					return EmvTags.IssuerPublicKeyRemainder;
				case "86":
					return EmvTags.IssuerScriptCommand;
				case "9F18":
					return EmvTags.IssuerScriptIdentifier;
				case "71":
					return EmvTags.IssuerScriptTemplate1;
				case "72":
					return EmvTags.IssuerScriptTemplate2;
				case "5F50":
					return EmvTags.IssuerURL;
				case "DF811B":
					return EmvTags.KernelConfiguration;
				case "DF810C":
					return EmvTags.KernelID;
				case "5F2D":
					return EmvTags.LanguagePreference;
				case "9F13":
					return EmvTags.LastOnlineApplicationTransactionCounterRegister;
				case "9F4D":
					return EmvTags.LogEntry;
				case "9F4F":
					return EmvTags.LogFormat;
				case "9F14":
					return EmvTags.LowerConsecutiveOfflineLimit;
				case "9F6D":
					return EmvTags.MagstripeApplicationVersionNumberReader;
				case "DF811E":
					return EmvTags.MagstripeCVMCapabilityCVMRequired;
				case "DF812C":
					return EmvTags.MagstripeCVMCapabilityNoCVMRequired;
				case "DF811C":
					return EmvTags.MaxLifetimeofTornTransactionLogRecord;
				case "DF811D":
					return EmvTags.MaxNumberofTornTransactionLogRecords;
				case "9F15":
					return EmvTags.MerchantCategoryCode;
				case "9F7C":
					return EmvTags.CustomerExclusiveData;
				case "9F16":
					return EmvTags.MerchantIdentifier;
				case "9F4E":
					return EmvTags.MerchantNameandLocation;
				case "DF812D":
					return EmvTags.MessageHoldTime;
				case "9F7E":
					return EmvTags.MobileSupportIndicator;
				case "9F64":
					return EmvTags.NATCTrack1;
				case "9F67":
					return EmvTags.NATCTrack2;
				case "9F50":
					return EmvTags.OfflineAccumulatorBalance;
				case "DF8129":
					return EmvTags.OutcomeParameterSet;
				case "9F62":
					return EmvTags.PCVC3Track1;
				case "9F65":
					return EmvTags.PCVC3Track2;
				case "DF8111":
					return EmvTags.PDOLRelatedData;
				case "9F17":
					return EmvTags.PersonalIdentificationNumberTryCounter;
				case "DF8131":
					return EmvTags.PhoneMessageTable;
				case "9F39":
					return EmvTags.PointOfServiceEntryMode;
				case "DF4B":
					return EmvTags.POSCardholderInteractionInformation;
				case "DF810E":
					return EmvTags.PostGenACPutDataStatus;
				case "DF810F":
					return EmvTags.PreGenACPutDataStatus;
				case "DF8110":
					return EmvTags.ProceedToFirstWriteFlag;
				case "9F38":
					return EmvTags.ProcessingOptionsDataObjectList;
				case "9F70":
					return EmvTags.ProtectedDataEnvelope1;
				case "9F71":
					return EmvTags.ProtectedDataEnvelope2;
				case "9F72":
					return EmvTags.ProtectedDataEnvelope3;
				case "9F73":
					return EmvTags.ProtectedDataEnvelope4;
				case "9F74":
					return EmvTags.ProtectedDataEnvelope5;
				case "9F63":
					return EmvTags.PUNATCTrack1;
				case "DF8123":
					return EmvTags.ReaderContactlessFloorLimit;
				case "DF8124":
					return EmvTags.ReaderContactlessTransactionLimitNoOndeviceCVM;
				case "DF8125":
					return EmvTags.ReaderContactlessTransactionLimitOndeviceCVM;
				case "DF8126":
					return EmvTags.ReaderCVMRequiredLimit;
				case "DF8114":
					return EmvTags.ReferenceControlParameter;
				case "80":
					return EmvTags.ResponseMessageTemplateFormat1;
				case "77":
					return EmvTags.ResponseMessageTemplateFormat2;
				case "DF811F":
					return EmvTags.SecurityCapability;
				case "5F30":
					return EmvTags.ServiceCode;
				case "88":
					return EmvTags.ShortFileIdentifierSFI;
				case "9F4B":
					return EmvTags.SignedDynamicApplicationData;
				case "93":
					return EmvTags.SignedStaticApplicationData;
				case "9F4A":
					return EmvTags.StaticDataAuthenticationTagList;
				case "DF8112":
					return EmvTags.TagsToRead;
				case "FF8103":
					return EmvTags.TagsToWriteAfterGenAC;
				case "FF8102":
					return EmvTags.TagsToWriteBeforeGenAC;
				case "DF8120":
					return EmvTags.TerminalActionCodeDefault;
				case "DF8121":
					return EmvTags.TerminalActionCodeDenial;
				case "DF8122":
					return EmvTags.TerminalActionCodeOnline;
				case "9F33":
					return EmvTags.TerminalCapabilities;
				case "9F1A":
					return EmvTags.TerminalCountryCode;
				case "9F1B":
					return EmvTags.TerminalFloorLimit;
				case "9F1C":
					return EmvTags.TerminalIdentification;
				case "9F1D":
					return EmvTags.TerminalRiskManagementData;
				case "9F35":
					return EmvTags.TerminalType;
				case "95":
					return EmvTags.TerminalVerificationResults;
				case "9F6E":
					return EmvTags.FormFactorIndicator;
				case "DF8127":
					return EmvTags.TimeOutValue;
				case "56":
					return EmvTags.Track1Data;
				case "9F1F":
					return EmvTags.Track1DiscretionaryData;
				case "9F20":
					return EmvTags.Track2DiscretionaryData;
				case "57":
					return EmvTags.Track2EquivalentData;
				case "98":
					return EmvTags.TransactionCertificateTCHashValue;
				case "9F53":
					return EmvTags.TransactionCategoryCode;
				case "97":
					return EmvTags.TransactionCertificateDataObjectList;
				case "5F2A":
					return EmvTags.TransactionCurrencyCode;
				case "5F36":
					return EmvTags.TransactionCurrencyExponent;
				case "9A":
					return EmvTags.TransactionDate;
				case "99":
					return EmvTags.TransactionPersonalIdentificationNumber;
				case "9F3C":
					return EmvTags.TransactionReferenceCurrencyCode;
				case "9F3D":
					return EmvTags.TransactionReferenceCurrencyExponent;
				case "9F41":
					return EmvTags.TransactionSequenceCounter;
				case "9B":
					return EmvTags.TransactionStatusInformation;
				case "9F21":
					return EmvTags.TransactionTime;
				case "9C":
					return EmvTags.TransactionType;
				case "9F37":
					return EmvTags.UnpredictableNumber;
				case "9F6A":
					return EmvTags.UnpredictableNumberNumeric;
				case "9F75":
					return EmvTags.UnprotectedDataEnvelope1;
				case "9F76":
					return EmvTags.UnprotectedDataEnvelope2;
				case "9F77":
					return EmvTags.UnprotectedDataEnvelope3;
				case "9F78":
					return EmvTags.UnprotectedDataEnvelope4;
				case "9F79":
					return EmvTags.UnprotectedDataEnvelope5;
				case "9F23":
					return EmvTags.UpperConsecutiveOfflineLimit;
				case "DF8116":
					return EmvTags.UserInterfaceRequestData;
				// From here on the cases cover two-byte DFxx and FFxx tags and scheme-specific
				// 9Fxx tags mapped to their own enum members. They follow the same exact-string
				// rule as the entries above.
				case "DF03":
					return EmvTags.CpxTacDefault;
				case "DF04":
					return EmvTags.CpxTacDenial;
				case "DF05":
					return EmvTags.CpxTacOnline;
				case "DF11":
					return EmvTags.CpxScriptResults;
				case "FF04":
					return EmvTags.CpxTransactionType;
				case "FF15":
					return EmvTags.CpxEndOfTranStep;
				case "FF03":
					return EmvTags.CpxKernelReturnCode;
				case "FF0B":
					return EmvTags.CpxContactlessTransactionOutcome1;
				case "FF18":
					return EmvTags.CpxContactlessTransactionOutcome2;
				case "FF00":
					return EmvTags.CpxSW1SW2Values;
				case "FF21":
					return EmvTags.IngenicoCustomFF21;
				case "FF22":
					return EmvTags.IngenicoCustomFF22;
				case "FF24":
					return EmvTags.IngenicoCustomFF24;
				case "FF25":
					return EmvTags.IngenicoCustomFF25;
				case "9F5B":
					return EmvTags.InternalIssuerScriptResults;
				case "9F66":
					return EmvTags.VisaTerminalTransactionQualifiers;
				case "9F6C":
					return EmvTags.VisaCardTransactionQualifiers;
				case "9F69":
					return EmvTags.VisaCardAuthenticationRelatedData;
				case "9F6B":
					return EmvTags.PayPassTrack2Data;
				case "9F5A":
					return EmvTags.InteracTerminalTransactionType;
				// Any name not listed, including an empty string, maps to Unknown rather than
				// throwing. Callers must test for Unknown to tell an unrecognised tag from a real
				// one.
				default: return EmvTags.Unknown;
			}
		}

		/// <summary>
		/// Byte-array entry point for tag recognition, built by chaining two of this class's
		/// lookups.
		/// </summary>
		public static EmvTags GetTagFromBytes(byte[] bytes)
		{
			// The bytes become an uppercase hex name, which the string table then resolves. For
			// example, {0x9F, 0x02} becomes "9F02", which resolves to AmountAuthorisedNumeric.
			// Null bytes give a null name and then Unknown. An empty array gives "", also Unknown.
			// A zero-padded pair such as {0x00, 0x5A} becomes "005A", which matches no case and
			// gives Unknown.
			return GetTagFromName(GetNameFromBytes(bytes));
		}

		/// <summary>
		/// Used to convert emv enumerated values to hex code strings
		/// </summary>
        public static string GetNameFromTag(EmvTags tag)
		{
			// Inverse of GetTagFromName. Each case returns the uppercase hex key used there, so a
			// name returned here can be looked up again and gives back the same enum value for the
			// tags listed in both tables.
			switch (tag)
			{
				// Case order differs slightly from GetTagFromName further down (for example around
				// the Cpx entries). Order has no effect in a switch; only the pairings matter.
				case EmvTags.AccountType:
					return "5F57";
				case EmvTags.AcquirerIdentifier:
					return "9F01";
				case EmvTags.AdditionalTerminalCapabilities:
					return "9F40";
				case EmvTags.AmountAuthorisedBinary:
					return "81";
				case EmvTags.AmountAuthorisedNumeric:
					return "9F02";
				case EmvTags.AmountOtherBinary:
					return "9F04";
				case EmvTags.AmountOtherNumeric:
					return "9F03";
				case EmvTags.AmountReferenceCurrency:
					return "9F3A";
				case EmvTags.ApplicationCapabilitiesInformation:
					return "9F5D";
				case EmvTags.ApplicationCryptogram:
					return "9F26";
				case EmvTags.ApplicationCurrencyCode:
					return "9F42";
				case EmvTags.ApplicationCurrencyExponent:
					return "9F44";
				case EmvTags.ApplicationDiscretionaryData:
					return "9F05";
				case EmvTags.ApplicationEffectiveDate:
					return "5F25";
				case EmvTags.ApplicationExpirationDate:
					return "5F24";
				case EmvTags.ApplicationFileLocator:
					return "94";
				case EmvTags.ApplicationIdentifierCard:
					return "4F";
				case EmvTags.ApplicationIdentifierTerminal:
					return "9F06";
				case EmvTags.ApplicationInterchangeProfile:
					return "82";
				case EmvTags.ApplicationLabel:
					return "50";
				case EmvTags.ApplicationPreferredName:
					return "9F12";
				case EmvTags.ApplicationPrimaryAccountNumber:
					return "5A";
				case EmvTags.ApplicationPrimaryAccountNumberSequenceNumber:
					return "5F34";
				case EmvTags.ApplicationPriorityIndicator:
					return "87";
				case EmvTags.ApplicationReferenceCurrency:
					return "9F3B";
				case EmvTags.ApplicationReferenceCurrencyExponent:
					return "9F43";
				case EmvTags.ApplicationTemplate:
					return "61";
				case EmvTags.ApplicationTransactionCounter:
					return "9F36";
				case EmvTags.ApplicationUsageControl:
					return "9F07";
				case EmvTags.ApplicationVersionNumberICC:
					return "9F08";
				case EmvTags.ApplicationVersionNumberTerminal:
					return "9F09";
				case EmvTags.AuthorisationCode:
					return "89";
				case EmvTags.AuthorisationResponseCode:
					return "8A";
				case EmvTags.BalanceReadAfterGenAC:
					return "DF8105";
				case EmvTags.BalanceReadBeforeGenAC:
					return "DF8104";
				case EmvTags.BankIdentifierCodeBIC:
					return "5F54";
				case EmvTags.CardRiskManagementDataObjectList1:
					return "8C";
				case EmvTags.CardRiskManagementDataObjectList2:
					return "8D";
				case EmvTags.CardDataInputCapability:
					return "DF8117";
				case EmvTags.CardholderName:
					return "5F20";
				case EmvTags.CardholderNameExtended:
					return "9F0B";
				case EmvTags.CardholderVerificationMethodCVMList:
					return "8E";
				case EmvTags.CardholderVerificationMethodCVMResults:
					return "9F34";
				case EmvTags.CDOL1RelatedData:
					return "DF8107";
				case EmvTags.CertificationAuthorityPublicKeyIndexICC:
					return "8F";
				case EmvTags.CertificationAuthorityPublicKeyIndexTerminal:
					return "9F22";
				case EmvTags.CommandTemplate:
					return "83";
				case EmvTags.CryptogramInformationData:
					return "9F27";
				case EmvTags.CVC3Track1:
					return "9F60";
				case EmvTags.CVC3Track2:
					return "9F61";
				case EmvTags.CVMCapabilityCVMRequired:
					return "DF8118";
				case EmvTags.CVMCapabilityNoCVMRequired:
					return "DF8119";
				case EmvTags.DataAuthenticationCode:
					return "9F45";
				case EmvTags.DataNeeded:
					return "DF8106";
				case EmvTags.DataRecord:
					return "FF8105";
				case EmvTags.DataToSend:
					return "FF8104";
				case EmvTags.DDCardTrack1:
					return "DF812A";
				case EmvTags.DDCardTrack2:
					return "DF812B";
				case EmvTags.DedicatedFileName:
					return "84";
				case EmvTags.DefaultUDOL:
					return "DF811A";
				case EmvTags.DirectoryDefinitionFileDDFName:
					return "9D";
				case EmvTags.DirectoryDiscretionaryTemplate:
					return "73";
				case EmvTags.DiscretionaryData:
					return "FF8106";
				case EmvTags.DRDOL:
					return "9F51";
				case EmvTags.DRDOLRelatedData:
					return "DF8113";
				case EmvTags.DSACType:
					return "DF8108";
				case EmvTags.DSDigestH:
					return "DF61";
				case EmvTags.DSID:
					return "9F5E";
				case EmvTags.DSInputCard:
					return "DF60";
				case EmvTags.DSInputTerm:
					return "DF8109";
				case EmvTags.DSODSCard:
					return "9F54";
				case EmvTags.DSODSInfo:
					return "DF62";
				case EmvTags.DSODSInfoForReader:
					return "DF810A";
				case EmvTags.DSODSTerm:
					return "DF63";
				case EmvTags.DSRequestedOperatorID:
					return "9F5C";
				case EmvTags.DSSlotAvailability:
					return "9F5F";
				case EmvTags.DSSlotManagementControl:
					return "9F6F";
				case EmvTags.DSSummary1:
					return "9F7D";
				case EmvTags.DSSummaryStatus:
					return "DF810B";
				case EmvTags.DSUnpredictableNumber:
					return "9F7F";
				case EmvTags.DSVNTerm:
					return "DF810D";
				case EmvTags.DynamicDataAuthenticationDataObjectList:
					return "9F49";
				case EmvTags.EMVProprietaryTemplate:
					return "70";
				case EmvTags.ErrorIndication:
					return "DF8115";
				case EmvTags.FileControlInformationIssuerDiscretionaryData:
					return "BF0C";
				case EmvTags.FileControlInformationProprietaryTemplate:
					return "A5";
				case EmvTags.FileControlInformationTemplate:
					return "6F";
				case EmvTags.HoldTimeValue:
					return "DF8130";
				case EmvTags.ICCDynamicNumber:
					return "9F4C";
				case EmvTags.IDSStatus:
					return "DF8128";
				case EmvTags.IntegratedCircuitCardPINEnciphermentPublicKeyCertificate:
					return "9F2D";
				case EmvTags.IntegratedCircuitCardPINEnciphermentPublicKeyExponent:
					return "9F2E";
				case EmvTags.IntegratedCircuitCardPINEnciphermentPublicKeyRemainder:
					return "9F2F";
				case EmvTags.IntegratedCircuitCardPublicKeyCertificate:
					return "9F46";
				case EmvTags.IntegratedCircuitCardPublicKeyExponent:
					return "9F47";
				case EmvTags.IntegratedCircuitCardPublicKeyRemainder:
					return "9F48";
				case EmvTags.InterfaceDeviceIFDSerialNumber:
					return "9F1E";
				case EmvTags.InternationalBankAccountNumber:
					return "5F53";
				case EmvTags.IssuerActionCodeDefault:
					return "9F0D";
				case EmvTags.IssuerActionCodeDenial:
					return "9F0E";
				case EmvTags.IssuerActionCodeOnline:
					return "9F0F";
				case EmvTags.IssuerApplicationData:
					return "9F10";
				case EmvTags.IssuerAuthenticationData:
					return "91";
				case EmvTags.IssuerCodeTableIndex:
					return "9F11";
				case EmvTags.IssuerCountryCode:
					return "5F28";
				case EmvTags.IssuerCountryCodealpha2format:
					return "5F55";
				case EmvTags.IssuerCountryCodealpha3format:
					return "5F56";
				case EmvTags.IssuerIdentificationNumber:
					return "42";
				case EmvTags.IssuerPublicKeyCertificate:
					return "90";
				case EmvTags.IssuerPublicKeyExponent:
					return "9F32";
				case EmvTags.IssuerPublicKeyRemainder:
					return "92";
				case EmvTags.IssuerScriptCommand:
					return "86";
				case EmvTags.IssuerScriptIdentifier:
					return "9F18";
				case EmvTags.IssuerScriptTemplate1:
					return "71";
				case EmvTags.IssuerScriptTemplate2:
					return "72";
				case EmvTags.IssuerURL:
					return "5F50";
				case EmvTags.KernelConfiguration:
					return "DF811B";
				case EmvTags.KernelID:
					return "DF810C";
				case EmvTags.LanguagePreference:
					return "5F2D";
				case EmvTags.LastOnlineApplicationTransactionCounterRegister:
					return "9F13";
				case EmvTags.LogEntry:
					return "9F4D";
				case EmvTags.LogFormat:
					return "9F4F";
				case EmvTags.LowerConsecutiveOfflineLimit:
					return "9F14";
				case EmvTags.MagstripeApplicationVersionNumberReader:
					return "9F6D";
				case EmvTags.MagstripeCVMCapabilityCVMRequired:
					return "DF811E";
				case EmvTags.MagstripeCVMCapabilityNoCVMRequired:
					return "DF812C";
				case EmvTags.MaxLifetimeofTornTransactionLogRecord:
					return "DF811C";
				case EmvTags.MaxNumberofTornTransactionLogRecords:
					return "DF811D";
				case EmvTags.MerchantCategoryCode:
					return "9F15";
				case EmvTags.CustomerExclusiveData:
					return "9F7C";
				case EmvTags.MerchantIdentifier:
					return "9F16";
				case EmvTags.MerchantNameandLocation:
					return "9F4E";
				case EmvTags.MessageHoldTime:
					return "DF812D";
				case EmvTags.MobileSupportIndicator:
					return "9F7E";
				case EmvTags.NATCTrack1:
					return "9F64";
				case EmvTags.NATCTrack2:
					return "9F67";
				case EmvTags.OfflineAccumulatorBalance:
					return "9F50";
				case EmvTags.OutcomeParameterSet:
					return "DF8129";
				case EmvTags.PCVC3Track1:
					return "9F62";
				case EmvTags.PCVC3Track2:
					return "9F65";
				case EmvTags.PDOLRelatedData:
					return "DF8111";
				case EmvTags.PersonalIdentificationNumberTryCounter:
					return "9F17";
				case EmvTags.PhoneMessageTable:
					return "DF8131";
				case EmvTags.PointOfServiceEntryMode:
					return "9F39";
				case EmvTags.POSCardholderInteractionInformation:
					return "DF4B";
				case EmvTags.PostGenACPutDataStatus:
					return "DF810E";
				case EmvTags.PreGenACPutDataStatus:
					return "DF810F";
				case EmvTags.ProceedToFirstWriteFlag:
					return "DF8110";
				case EmvTags.ProcessingOptionsDataObjectList:
					return "9F38";
				case EmvTags.ProtectedDataEnvelope1:
					return "9F70";
				case EmvTags.ProtectedDataEnvelope2:
					return "9F71";
				case EmvTags.ProtectedDataEnvelope3:
					return "9F72";
				case EmvTags.ProtectedDataEnvelope4:
					return "9F73";
				case EmvTags.ProtectedDataEnvelope5:
					return "9F74";
				case EmvTags.PUNATCTrack1:
					return "9F63";
				case EmvTags.ReaderContactlessFloorLimit:
					return "DF8123";
				case EmvTags.ReaderContactlessTransactionLimitNoOndeviceCVM:
					return "DF8124";
				case EmvTags.ReaderContactlessTransactionLimitOndeviceCVM:
					return "DF8125";
				case EmvTags.ReaderCVMRequiredLimit:
					return "DF8126";
				case EmvTags.ReferenceControlParameter:
					return "DF8114";
				case EmvTags.ResponseMessageTemplateFormat1:
					return "80";
				case EmvTags.ResponseMessageTemplateFormat2:
					return "77";
				case EmvTags.SecurityCapability:
					return "DF811F";
				case EmvTags.ServiceCode:
					return "5F30";
				case EmvTags.ShortFileIdentifierSFI:
					return "88";
				case EmvTags.SignedDynamicApplicationData:
					return "9F4B";
				case EmvTags.SignedStaticApplicationData:
					return "93";
				case EmvTags.StaticDataAuthenticationTagList:
					return "9F4A";
				case EmvTags.TagsToRead:
					return "DF8112";
				case EmvTags.TagsToWriteAfterGenAC:
					return "FF8103";
				case EmvTags.TagsToWriteBeforeGenAC:
					return "FF8102";
				case EmvTags.TerminalActionCodeDefault:
					return "DF8120";
				case EmvTags.TerminalActionCodeDenial:
					return "DF8121";
				case EmvTags.TerminalActionCodeOnline:
					return "DF8122";
				case EmvTags.TerminalCapabilities:
					return "9F33";
				case EmvTags.TerminalCountryCode:
					return "9F1A";
				case EmvTags.TerminalFloorLimit:
					return "9F1B";
				case EmvTags.TerminalIdentification:
					return "9F1C";
				case EmvTags.TerminalRiskManagementData:
					return "9F1D";
				case EmvTags.TerminalType:
					return "9F35";
				case EmvTags.TerminalVerificationResults:
					return "95";
				case EmvTags.FormFactorIndicator:
					return "9F6E";
				case EmvTags.TimeOutValue:
					return "DF8127";
				case EmvTags.Track1Data:
					return "56";
				case EmvTags.Track1DiscretionaryData:
					return "9F1F";
				case EmvTags.Track2DiscretionaryData:
					return "9F20";
				case EmvTags.Track2EquivalentData:
					return "57";
				case EmvTags.TransactionCertificateTCHashValue:
					return "98";
				case EmvTags.TransactionCategoryCode:
					return "9F53";
				case EmvTags.TransactionCertificateDataObjectList:
					return "97";
				case EmvTags.TransactionCurrencyCode:
					return "5F2A";
				case EmvTags.TransactionCurrencyExponent:
					return "5F36";
				case EmvTags.TransactionDate:
					return "9A";
				case EmvTags.TransactionPersonalIdentificationNumber:
					return "99";
				case EmvTags.TransactionReferenceCurrencyCode:
					return "9F3C";
				case EmvTags.TransactionReferenceCurrencyExponent:
					return "9F3D";
				case EmvTags.TransactionSequenceCounter:
					return "9F41";
				case EmvTags.TransactionStatusInformation:
					return "9B";
				case EmvTags.TransactionTime:
					return "9F21";
				case EmvTags.TransactionType:
					return "9C";
				case EmvTags.UnpredictableNumber:
					return "9F37";
				case EmvTags.UnpredictableNumberNumeric:
					return "9F6A";
				case EmvTags.UnprotectedDataEnvelope1:
					return "9F75";
				case EmvTags.UnprotectedDataEnvelope2:
					return "9F76";
				case EmvTags.UnprotectedDataEnvelope3:
					return "9F77";
				case EmvTags.UnprotectedDataEnvelope4:
					return "9F78";
				case EmvTags.UnprotectedDataEnvelope5:
					return "9F79";
				case EmvTags.UpperConsecutiveOfflineLimit:
					return "9F23";
				case EmvTags.UserInterfaceRequestData:
					return "DF8116";
				case EmvTags.CpxTacDefault:
					return "DF03";
				case EmvTags.CpxTacDenial:
					return "DF04";
				case EmvTags.CpxTacOnline:
					return "DF05";
				case EmvTags.CpxScriptResults:
					return "DF11";
				case EmvTags.CpxEndOfTranStep:
					return "FF15";
				case EmvTags.CpxTransactionType:
					return "FF04";
				case EmvTags.CpxKernelReturnCode:
					return "FF03";
				case EmvTags.CpxContactlessTransactionOutcome1:
					return "FF0B";
				case EmvTags.CpxContactlessTransactionOutcome2:
					return "FF18";
				case EmvTags.CpxSW1SW2Values:
					return "FF00";
				case EmvTags.IngenicoCustomFF21:
					return "FF21";
				case EmvTags.IngenicoCustomFF22:
					return "FF22";
				case EmvTags.IngenicoCustomFF24:
					return "FF24";
				case EmvTags.IngenicoCustomFF25:
					return "FF25";
				case EmvTags.InternalIssuerScriptResults:
					return "9F5B";
				case EmvTags.VisaTerminalTransactionQualifiers:
					return "9F66";
				case EmvTags.VisaCardTransactionQualifiers:
					return "9F6C";
				case EmvTags.VisaCardAuthenticationRelatedData:
					return "9F69";
				case EmvTags.PayPassTrack2Data:
					return "9F6B";
				case EmvTags.InteracTerminalTransactionType:
					return "9F5A";
				// Enum values with no case, including Unknown, give null rather than an empty
				// string. GetBytesFromTag and GetFixedBytesFromTag pass that null straight on to
				// the hex decoder.
				default:
					return null;
			}
		}

		/// <summary>
		/// Renders raw tag bytes in the exact format the GetTagFromName keys use: two uppercase hex
		/// digits per byte, no separators.
		/// </summary>
		public static string GetNameFromBytes(byte[] bytes)
		{
			// Null input gives null output instead of an empty string. GetTagFromBytes passes that
			// null on, where the switch default turns it into Unknown.
			if (bytes == null)
			{
			    return null;
			}
		    // A StringBuilder avoids building a new string for every byte. Tags are at most a few
		    // bytes here, but the method accepts any length.
		    var name = new StringBuilder();
		    foreach (var b in bytes)
		    {
		        // The "X" format gives uppercase hex without a minimum width, so values below 16
		        // would print one digit. PadLeft restores two. For example, 0x0C prints "C" and is
		        // padded to "0C", keeping byte boundaries aligned so "9F0C"-style keys can match.
		        name.Append(b.ToString("X").PadLeft(2, '0'));
		    }
		    // An empty array skips the loop and returns "", which differs from the null returned
		    // for a null array.
		    return name.ToString();
		}

		/// <summary>
		/// Chooses how a tag's value is shown. Six tags are tried as text; every other tag,
		/// including Unknown, is shown as hex. The tag decides the format, not the content of the
		/// bytes.
		/// </summary>
		public static string GetPrintableValue(EmvTags tag, byte[] value)
		{
			switch (tag)
			{
				// These six tags are grouped as text-bearing values. For them, printing hex would
				// hide readable content, so they go through the ASCII check first.
				case EmvTags.ApplicationLabel:
				case EmvTags.ApplicationPreferredName:
				case EmvTags.CardholderName:
				case EmvTags.CardholderNameExtended:
				case EmvTags.AuthorisationResponseCode:
				case EmvTags.TransactionPersonalIdentificationNumber:
					// For these tags, a value containing any byte outside the allowed character
					// set yields an empty string, not a hex fallback. See GetAsciiString for the
					// accepted set.
					return GetAsciiString(value);
				// Default path for every tag not listed above. The value is passed to the hex
				// formatter unchanged, with no null or length check in this method.
				default:
					return StringUtilities.GetHexString(value);
			}
		}

		/// <summary>
		/// Returns the value as text only if every byte is a space, a digit, or an unaccented Latin
		/// letter. Otherwise it returns an empty string, so a partly printable value never comes
		/// back half-converted.
		/// </summary>
		private static string GetAsciiString(byte[] p)
		{
			// Null and empty input are both reported as an empty string before the scan. The
			// result therefore cannot tell "no value" apart from "rejected value".
			if (p == null || p.Length == 0)
			{
				return "";
			}
			// Scans the whole array before converting anything. The first disallowed byte ends the
			// method, so conversion happens only after every byte has passed.
			foreach (byte t in p)
			{
			    int val = t;
			    // The allowed decimal ranges are ASCII codes: 32 is space, 48–57 are '0'–'9',
			    // 65–90 are 'A'–'Z', 97–122 are 'a'–'z'. For example, "VISA 01" passes every
			    // check, while "SMITH/J" contains '/' (47) and fails.
			    if (val == 32 || (val >= 48 && val <= 57) || (val >= 65 && val <= 90) || (val >= 97 && val <= 122))
			        continue;
			    // One bad byte rejects the whole value. Punctuation, control bytes such as 0x00,
			    // and bytes above 122 all end here with String.Empty.
			    return String.Empty;
			}
		    // Reached only when every byte is in the allowed set. The whole original array is then
		    // passed for character conversion.
		    return StringUtilities.GetBytesAsCharString(p);
		}
	}
}
