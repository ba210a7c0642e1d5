using System;
using System.Collections.Generic;
using System.Linq;
using Common.Utilities.Utilities;
using Common.Utilities.Security.Data;
using VelraLio.Hardware.PinPad.Helper;

namespace VelraLio.Hardware.PinPad.Devices.Serial.Ingenico.Cpx.CpxCommands.F1Commands
{
	#region EMV_CALL_BACK

	//Request content: EMV enrichment data.

	//Response content: 1 byte = 0x03 or null

	class EmvAsyncCallBack : EmvAsyncCommand
	{
		public bool Initialize(byte sequenceNo, int emvStep, TransactionTypes tranType)
		{
			// For credit refunds and credit offline captures at step 3, the callback carries the
			// contactless transaction type 0x03. Every other case replies with no data.
			if (emvStep == 3 && (tranType == TransactionTypes.CreditRefund || tranType == TransactionTypes.CreditOfflineCapture))
			{
				TagValueList tags = new TagValueList();
				tags.Add(EmvTags.EMV_CONTACTLESS_TRANSACTION_TYPE, new byte[] { 0x03 });
				return Initialize(sequenceNo, VegaServiceCode.EMV_CALL_BACK, VegaReasonCode.EMV_OK, StringUtilities.GetBytesAsCharString(tags.ToFixedLenghtByteArray()));
			}
			else
			{
				return Initialize(sequenceNo, VegaServiceCode.EMV_CALL_BACK, VegaReasonCode.EMV_OK);
			}
		}
	}

	#endregion

	#region EMV_CONFIRM

	//Request content: Card confirmation type.

	//Response content: 1 byte = 0x03 or null
	class EmvAsyncConfirm : EmvAsyncCommand
	{
		public bool Initialize(byte sequenceNo, bool confirmed)
		{
			if (confirmed)
			{
				return Initialize(sequenceNo, VegaServiceCode.EMV_CONFIRM, VegaReasonCode.EMV_OK);
			}
			else
			{
				return Initialize(sequenceNo, VegaServiceCode.EMV_CONFIRM, VegaReasonCode.EMV_DECLINED);
			}
		}
	}

	#endregion
	
	#region EMV_GET_AMOUNT
	//Request content: Transaction amount (* optional).

	//Response content: Transaction amount confirmation or IDLE(float).

	class EmvAsyncGetAmount : EmvAsyncCommand
	{
		/// <summary>
		/// Both amounts are sent as decimal text, each after its own 2-byte little-endian length.
		/// For example, 1250 and 0 give 04 00 '1' '2' '5' '0' 01 00 '0'. Negative amounts return
		/// false.
		/// </summary>
		public bool Initialize(byte sequenceNo, int amount, int cashbackAmount)
		{
			if (amount < 0 || cashbackAmount < 0)
			{
				return false;
			}

			var amountString = amount.ToInternalString();
			var cashbackAmountString = cashbackAmount.ToInternalString();

			var amountLength = new byte[2];
			var cashbackLength = new byte[2];
			Utility.SetShortLittleEndian((short)amountString.Length, amountLength);
			Utility.SetShortLittleEndian((short)cashbackAmountString.Length, cashbackLength);

			byte[] buffer = new byte[amountString.Length + 2 + cashbackAmountString.Length + 2];
			var amountBuffer = new byte[amountString.Length];
			var cashbackAmountBuffer = new byte[cashbackAmountString.Length];
			Utility.SetStringValue(amountString, amountBuffer);
			Utility.SetStringValue(cashbackAmountString, cashbackAmountBuffer);

			int counter = 0;
			buffer[counter++] = amountLength[0];
			buffer[counter++] = amountLength[1];
			foreach (byte value in amountBuffer)
			{
				buffer[counter++] = value;
			}

			buffer[counter++] = cashbackLength[0];
			buffer[counter++] = cashbackLength[1];
			foreach (byte value in cashbackAmountBuffer)
			{
				buffer[counter++] = value;
			}

			return Initialize(sequenceNo, VegaServiceCode.EMV_GET_AMOUNT, VegaReasonCode.EMV_OK, buffer.Length, 0, buffer, false, false);
		}
	}

	#endregion

	#region EMV_GET_OFFLINE_PIN

	//Request content: EMV Offline PIN control buffer

	//Response content: Char message, where the message's FIRST byte contains an offline PIN status code, 
	//and remaining characters are contact event reason strings.
	//example “0”,”1”,”2”, etc.
	//Offline PIN status codes:
	//  0 = User selected ABORT
	//  1 = Offline PIN paddefault 
	//  2 = Card event
	class EmvAsyncGetOfflinePin : EmvAsyncCommand
	{
		public bool Initialize(byte sequenceNo)
		{
			return Initialize(sequenceNo, VegaServiceCode.EMV_GET_OFFLINE_PIN, VegaReasonCode.EMV_OK);
		}
	}

	#endregion

	#region EMV_GET_PREVIOUS_AMOUNT
	//Request content: Original transaction amount.

	//Response content: Cardholder verification result null (OK) or IDLE with an EMV error code.

	class EmvAsyncGetPrevAmount : EmvAsyncCommand
	{
		public bool Initialize(byte sequenceNo, int amount)
		{
			if (amount < 0)
			{
				return false;
			}

			return Initialize(sequenceNo, VegaServiceCode.EMV_GET_PREVIOUS_AMOUNT, VegaReasonCode.EMV_OK, amount.ToInternalString());
		}
	}

	#endregion

	#region EMV_GO_ONLINE

	//Request content: Host response EMV card data object(s).

	//Response content: Transaction result null (ok) or IDLE with an EMV error code.
	//or on failure:
	//Failure due to declined case, offline response should be sent to PIN Pad with: 
	//       Service Code: “EMV_GO_ONLINE”
	//       Reason Code: “EMV_DECLINED”
	//       EMV Tags: “EMV_OK”

	class EmvAsyncGoOnline : EmvAsyncCommand
	{
		public bool Initialize(byte sequenceNo, TagValueList tags, HostDecision decision)
		{
			if (tags == null)
			{
				return false;
			}
			// Returns false when the tag list is null or produces no bytes. Only a failure to
			// connect is reported as host-not-available; any other decision is sent with EMV_OK.
			var tagResponse = tags.ToFixedLenghtByteArray();
			if (tagResponse == null || tagResponse.Length == 0)
			{
				return false;
			}

			if (decision == HostDecision.FailedToConnect)
			{
				return Initialize(sequenceNo, VegaServiceCode.EMV_GO_ONLINE, VegaReasonCode.EMV_HOST_NOT_AVAILABLE, tagResponse.Length, 0, tagResponse, false, false);
			}
			else
			{
				return Initialize(sequenceNo, VegaServiceCode.EMV_GO_ONLINE, VegaReasonCode.EMV_OK, tagResponse.Length, 0, tagResponse, false, false);
			}
		}
	}

	#endregion

	#region EMV_INIT

	//Request content: EMV initialization data (containing EMV Key Index ‘CA’ and 1 or more EMV
	//configuration key
	//sets).

	//Response content: Initialization result null (ok) or IDLE with an EMV error code.
	class EmvAsyncInit : EmvAsyncCommand
	{
		public bool Initialize(byte sequenceNo, int numberOfBytes, int offset, byte[] buffer, bool moreBytesToCome)
		{
			return Initialize(sequenceNo, VegaServiceCode.EMV_INIT, VegaReasonCode.EMV_UNDEF, numberOfBytes, offset, buffer, true, moreBytesToCome);
		}
	}
	#endregion

	#region EMV_PREPARE_CONTACTLESS

//Request content: Transaction amount.

//Response content: Preparation synchronous response or IDLE(float).

class EmvAsyncPrepareContactless : EmvAsyncCommand
{
	public bool Initialize(byte sequenceNo, int amount)
	{
		TagValueList tags = new TagValueList();

		// The amount goes into the tag as a 4-byte big-endian binary value; for example, 1000
		// becomes 00 00 03 E8.
		var amountBytes = StringUtilities.GetBytesFromHexString(amount.ToString("X8"));
		tags.Add(EmvTags.AmountAuthorisedBinary, amountBytes);


		var responseBuffer = tags.ToFixedLenghtByteArray();
		return Initialize(sequenceNo, VegaServiceCode.EMV_PREPARE_CONTACTLESS, VegaReasonCode.EMV_UNDEF, responseBuffer.Length, 0, responseBuffer, false, false);
	}
}
#endregion

	#region EMV_RELEASE_SSA

	//Request content: Additional language tag ** (optional)
	//  0xDF 0x81 2d Preferred language indication in growing order of preference:
	//
	//  “en” – English
	//  "fr” – French
	//Response content: null (OK) or IDLE with an EMV error code.
	class EmvAsyncReleaseSsa : EmvAsyncCommand
	{
		public bool Initialize(byte sequenceNo, Languages language)
		{
			//set default to english
			string lang = "en";

			//overwrite if set to french
			if (language == Languages.French)
			{
				lang = "fr";
			}

			return Initialize(sequenceNo, VegaServiceCode.EMV_RELEASE_SSA, VegaReasonCode.EMV_OK, lang);
		}
	}
	#endregion

	#region EMV_SELECT_APPLICATION

	//Request content: Approved application record.

	//Response content: Selected application result null (OK) or IDLE with an EMV error code.
	class EmvAsyncSelectApplication : EmvAsyncCommand
	{
        public bool Initialize(byte sequenceNo, CpxEmv.AidData data)
        {
            if (data.RawData == null || data.RawData.Length < 1)
            {
                return false;
            }

            return Initialize(sequenceNo, VegaServiceCode.EMV_SELECT_APPLICATION, VegaReasonCode.EMV_OK, StringUtilities.GetBytesAsCharString(data.RawData));
        }
    }
	#endregion
	
	#region EMV_SELECT_LANGUAGE
	//Request content: EMV Language Preference ASCII string.

	//Response content: null (OK) or IDLE with an EMV error code.
	class EmvAsyncSelectLanguage : EmvAsyncCommand
	{
		public bool Initialize(byte sequenceNo, Languages language)
		{
			//set default to english
			string lang = "en";

			//overwrite if set to french
			if (language == Languages.French)
			{
				lang = "fr";
			}

			return Initialize(sequenceNo, VegaServiceCode.EMV_SELECT_LANGUAGE, VegaReasonCode.EMV_OK, lang);
		}
	}
	#endregion

	#region EMV_START

	//Request content: Transaction type and amount.

	//Response content: Start synchronous response or IDLE(float).

	class EmvAsyncStart : EmvAsyncCommand
	{
		public bool Initialize(byte sequenceNo, TransactionTypes tranType, int transactionSequenceCounter)
		{
			//EMV_MODE_SELECTION 0xFF “FF” (optional)
			//EMV_APPLICATION_VERSION_NR 0xFF 0x04 “FF04” (optional)
			//EMV_TRACE_NR 0xDF 0x81 0x0A 0x04 “DF810A04” (mandatory)
			//EMV_TRAN_TYPE 0x9C 0x01 TerminalTransactionTypeField (mandatory)
			//EMV_SEND_ISSUER_SRIPT_RESULTS 0x9D 0x01 TerminalScriptOnlineResult (mandatory)

			//“00000001”	(8*2=16)
			if (transactionSequenceCounter > 99999999 || transactionSequenceCounter < 1)
			{
				return false;
			}
			var counter = transactionSequenceCounter.ToInternalString().PadLeft(2 * 4, '0');

			string val;
			switch (tranType)
			{
				case TransactionTypes.DebitPurchase:
				case TransactionTypes.CreditPurchase:
					val = "0";
					break;
				case TransactionTypes.DebitPurchaseCorrection:
					val = "1";
					break;
				case TransactionTypes.DebitRefund:
				case TransactionTypes.CreditRefund:
					val = "3";
					break;
				case TransactionTypes.DebitRefundCorrection:
					val = "4";
					break;
				case TransactionTypes.CreditAuth:
					val = "5";
					break;
				case TransactionTypes.CreditOfflineCapture:
					val = "6";
					break;
				case TransactionTypes.DebitPurchaseVoid:
				case TransactionTypes.DebitRefundVoid:
					// Voids use FF. All other types are padded on the left to two hex digits, so
					// "3" becomes 03.
					val = "FF";
					break;
				default:
					return false;
			}

			var emv_Mode_Selection = StringUtilities.GetBytesFromHexString("FF");
			var appVersion = StringUtilities.GetBytesFromHexString("FF040001" + val.PadLeft(2, '0'));
			var emv_trace_nr = StringUtilities.GetBytesFromHexString(EmvUtilities.GetNameFromTag(EmvTags.EMV_TRACE_NR) + @"0004" + counter);
			var emv_send_issuer_results = StringUtilities.GetBytesFromHexString(EmvUtilities.GetNameFromTag(EmvTags.EMV_SEND_ISSUER_SCRIPT_RESULTS) + @"000105");

			List<byte> output = new List<byte>();
			output.AddRange(emv_Mode_Selection);
			output.AddRange(appVersion);
			// The script-results tag goes before the trace number, which is the reverse of the
			// order listed above.
			output.AddRange(emv_send_issuer_results);
			output.AddRange(emv_trace_nr);

			var buffer = output.ToArray();

			return Initialize(sequenceNo, VegaServiceCode.EMV_START, VegaReasonCode.EMV_UNDEF, buffer.Length, 0, buffer, false, false);
		}
	}

	#endregion

	#region EMV_START_CONTACTLESS

	//Request content: Transaction amount, type, and cashback amount.
	//  Requesting a PIN after card presentation should NOT be set.
	//Response content: Start synchronous response or IDLE(float).

	class EmvAsyncStartContactless : EmvAsyncCommand
	{
		public bool Initialize(byte sequenceNo, int amount, int cashbackAmount, TransactionTypes transactionType)
		{
			TagValueList tags = new TagValueList();

			//amount, authorized (binary)
			var amountBytes = StringUtilities.GetBytesFromHexString(amount.ToString("X8"));

			//amount, other (binary)
			var cashbackBytes = StringUtilities.GetBytesFromHexString(cashbackAmount.ToString("X8"));

			//amount, authorized (numeric)
			var amountNumeric = StringUtilities.GetBytesFromHexString(amount.ToString("000000000000"));

			//amount, other (numeric)
			var cashbackNumeric = StringUtilities.GetBytesFromHexString(cashbackAmount.ToString("000000000000"));

			// The date and time come from the local clock and are encoded the same way, so yyMMdd
			// and HHmmss each become 3 BCD bytes.
			var currentTime = DateTime.Now;
			var date = StringUtilities.GetBytesFromHexString(currentTime.ToString("yyMMdd"));
			var time = StringUtilities.GetBytesFromHexString(currentTime.ToString("HHmmss"));

			string applications = string.Empty;
			applications += "0120";
			applications += "0220";
			applications += "0420";
			applications += "0520";
			applications += "0601";
			tags.Add(EmvTags.EMV_CONTACTLESS_APPLICATION_LIST, StringUtilities.GetBytesFromHexString(applications));

			if (transactionType == TransactionTypes.CreditRefund || transactionType == TransactionTypes.DebitRefund)
			{
				tags.Add(EmvTags.TransactionType, new byte[] { 0x03 });
				tags.Add(EmvTags.EMV_CONTACTLESS_REFUND, new byte[] { 0x01 });
			}
			else
			{
				// Purchases send a zero byte for both the transaction type and the contactless
				// refund indicator.
				tags.Add(EmvTags.TransactionType, new byte[1]);
				tags.Add(EmvTags.EMV_CONTACTLESS_REFUND, new byte[1]);
			}

			tags.Add(EmvTags.AmountAuthorisedBinary, amountBytes);
			tags.Add(EmvTags.AmountOtherBinary, cashbackBytes);
			tags.Add(EmvTags.AmountAuthorisedNumeric, amountNumeric);
			tags.Add(EmvTags.AmountOtherNumeric, cashbackNumeric);
			tags.Add(EmvTags.TransactionDate, date);
			tags.Add(EmvTags.TransactionTime, time);

			byte[] responseBuffer = tags.ToFixedLenghtByteArray();

			return Initialize(sequenceNo, VegaServiceCode.EMV_START_CONTACTLESS, VegaReasonCode.EMV_UNDEF, responseBuffer.Length, 0, responseBuffer, false, false);
		}
	}

	#endregion

	#region EMV_STOP_TRANSACTION

	//Request content: none.

	//Response content: none.
	class EmvAsyncCancel : EmvAsyncCommand
	{
		public bool Initialize(byte sequenceNo)
		{
			return Initialize(sequenceNo, VegaServiceCode.EMV_STOP_TRANSACTION, VegaReasonCode.EMV_USER_CANCELLED);
		}
	}
	#endregion
}
