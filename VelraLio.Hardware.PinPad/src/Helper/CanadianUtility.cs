/*
 * Builds the plain strings that are passed to MAC calculation for Canadian debit requests and host
 * responses, in either a standard layout or an EMV layout. The two public methods choose the
 * layout from the emv flag and forward to the matching internal builder. Each builder replaces
 * null inputs with empty strings and picks a two-digit code from the transaction type. It then
 * joins fixed literals with padded fields in a set order. A transaction type a builder does not
 * handle gives an empty result, not an exception. Request strings include track 2 data and are
 * built as SensitiveString, while response strings are plain strings.
 */
namespace VelraLio.Hardware.PinPad.Helper
{
    using Common.Utilities.Security.Data;
    using Common.Utilities.Utilities;
    using Devices;

    internal class CanadianUtility
    {
        #region Public Methods

        /// <summary>
        /// Date, time and posSequenceNo reach only the standard layout, and the three new-key flags
        /// reach only the EMV layout, so unused arguments for the chosen layout can be null.
        /// </summary>
        public static string ComputeResponseDataToMac(bool emv, TransactionTypes transactionType, string transactionDate, string transactionTime, string bankResponseCode, string approvalCode, string macKey, string fieldKey, string pinKey, string posSequenceNo, string tid, bool newFieldKey, bool newPinKey, bool newMacKey)
        {
            if (emv)
            {
                return ComputeResponseDataToMacEmv(transactionType, bankResponseCode, approvalCode, macKey, fieldKey, pinKey, tid, newFieldKey, newPinKey, newMacKey);
            }

            return ComputeResponseDataToMacStandard(transactionType, transactionDate, transactionTime, bankResponseCode, approvalCode, macKey, fieldKey, pinKey, posSequenceNo, tid);
        }

        /// <summary>
        /// accountType is used only by the standard layout, because the EMV request string carries
        /// no account type.
        /// </summary>
        public static SensitiveString ComputeRequestDataToMac(bool emv, TransactionTypes transactionType, string amount, BankAccountTypes accountType, string posSequenceNo, SensitiveString track2, string tid)
        {
            if (emv)
            {
                return ComputeRequestDataToMacEmv(transactionType, amount, posSequenceNo, track2, tid);
            }

            return ComputeRequestDataToMacStandard(transactionType, amount, accountType, posSequenceNo, track2, tid);
        }

        #endregion

        #region Internal Methods

        /// <summary>
        /// Example for Credit with tid "T1", approval code "AB12" and sequence "7": "9.00" + "T1"
        /// and 20 spaces + date + time + "MO" + "00" + "000" + response code + "AB12" and 4 spaces
        /// + MAC, field and PIN keys + "001001" + "007" + "0". Date and time are not padded, so
        /// their lengths go straight into the string.
        /// </summary>
        internal static string ComputeResponseDataToMacStandard(TransactionTypes transactionType, string transactionDate, string transactionTime, string bankResponseCode, string approvalCode, string macKey, string fieldKey, string pinKey, string posSequenceNo, string tid)
        {
            #region Assert valid non-null inputs

            if (transactionDate == null)
            {
                transactionDate = "";
            }

            if (transactionTime == null)
            {
                transactionTime = "";
            }

            if (bankResponseCode == null)
            {
                bankResponseCode = "";
            }

            if (macKey == null)
            {
                macKey = "";
            }

            if (fieldKey == null)
            {
                fieldKey = "";
            }

            if (pinKey == null)
            {
                pinKey = "";
            }

            if (posSequenceNo == null)
            {
                posSequenceNo = "";
            }

            if (tid == null)
            {
                tid = "";
            }


            #endregion


            string valueToHash;
            string approvalCodeString = "";

            if (approvalCode != null)
            {
                approvalCodeString = approvalCode;
            }

            // Short approval codes are padded to 8 characters, but PadRight never truncates, so a
            // longer code shifts every later field.
            approvalCodeString = approvalCodeString.PadRight(8, ' ');


            switch (transactionType)
            {
                case TransactionTypes.Credit:
                case TransactionTypes.DebitRefund:
                {
                    string debitOrCreditCode = "00";

                    if (transactionType == TransactionTypes.DebitRefund)
                    {
                        debitOrCreditCode = "04";
                    }

                    // In the standard layout all three keys are always appended, unlike the EMV
                    // layout, which appends only keys flagged as new.
                    valueToHash = "9.00" + tid.PadRight(22, ' ') + transactionDate + transactionTime + "MO" + debitOrCreditCode + "000" + bankResponseCode + approvalCodeString + macKey + fieldKey + pinKey + "001" + "001" + posSequenceNo.PadLeft(3, '0') + "0";
                }
                    break;
                case TransactionTypes.KeyChange:
                {
                    // KeyChange uses its own fixed marker and carries no response or approval
                    // code, only the three keys after the date and time.
                    valueToHash = "9.00" + tid.PadRight(22, ' ') + transactionDate + transactionTime + "LO" + "96000007" + macKey + fieldKey + pinKey;
                }
                    break;
                // Any other transaction type returns "", so the caller gets an empty string rather
                // than an error.
                default:
                {
                    valueToHash = "";
                }
                    break;
            }

            return valueToHash;
        }

        /// <summary>
        /// Only Credit ("00") and DebitRefund ("04") are handled here. Any other type returns an
        /// empty SensitiveString before track 2 or any other input is touched.
        /// </summary>
        internal static SensitiveString ComputeRequestDataToMacStandard(TransactionTypes transactionType, string amount, BankAccountTypes accountType, string posSequenceNo, SensitiveString track2, string tid)
        {
            SensitiveString debitOrCreditCode;

            switch (transactionType)
            {
                case TransactionTypes.Credit:
                {
                    debitOrCreditCode = new SensitiveString("00");
                    break;
                }
                case TransactionTypes.DebitRefund:
                {
                    debitOrCreditCode = new SensitiveString("04");
                    break;
                }
                default:
                {

                    return new SensitiveString();
                }
            }

            var localTrack2 = track2;
            if (localTrack2 == null)
            {
                localTrack2 = new SensitiveString();
            }

            // The ';' start and '?' end sentinels are added only when missing, so track 2 that is
            // already framed is not framed twice. A null track 2 becomes just ";?".
            if (!localTrack2.StartsWith(";"))
            {
                localTrack2.Prepend(";");
            }
            if (!localTrack2.EndsWith("?"))
            {
                localTrack2.Append("?");
            }

            if (posSequenceNo == null)
            {
                posSequenceNo = "";
            }

            if (tid == null)
            {
                tid = "";
            }

            if (amount == null)
            {
                amount = "";
            }

            SensitiveString valueToHash = new SensitiveString();

            valueToHash.Append("9.");
            valueToHash.Append("00");
            valueToHash.Append(tid.PadRight(22, ' '));
            // The two six-zero fields sit where the response layout places date and time.
            valueToHash.Append("000000");
            valueToHash.Append("000000");
            valueToHash.Append("MO");
            valueToHash.Append(debitOrCreditCode);
            valueToHash.Append("000");
            valueToHash.Append("000");
            // Decimal points are removed but the amount is not padded, so "12.50" becomes "1250"
            // and the field width follows the caller's input.
            valueToHash.Append(amount.Replace(".", ""));
            valueToHash.Append(StringUtilities.ToInternalString((int)accountType));
            // Sequence "42" gives "0010010420". PadLeft does not truncate, so a sequence number
            // longer than 3 digits lengthens the string.
            valueToHash.Append("001001" + posSequenceNo.PadLeft(3, '0') + "0");
            valueToHash.Append(localTrack2);

            return valueToHash;
        }

        /// <summary>
        /// This builder handles more types than the standard request. Purchase correction and
        /// purchase void both map to "11", and refund correction and refund void both map to "12".
        /// The tid is padded to 16, not 22, there is no "9." prefix, and the account type is
        /// omitted.
        /// </summary>
        internal static SensitiveString ComputeRequestDataToMacEmv(TransactionTypes transactionType, string amount, string posSequenceNo, SensitiveString track2, string tid)
        {
            string debitOrCreditCode;

            switch (transactionType)
            {
                case TransactionTypes.Credit:
                {
                    debitOrCreditCode = "00";
                    break;
                }
                case TransactionTypes.DebitRefund:
                {
                    debitOrCreditCode = "04";
                    break;
                }
                case TransactionTypes.DebitPurchaseCorrection:
                {
                    debitOrCreditCode = "11";
                    break;
                }
                case TransactionTypes.DebitRefundCorrection:
                {
                    debitOrCreditCode = "12";
                    break;
                }
                case TransactionTypes.DebitPurchaseVoid:
                {
                    debitOrCreditCode = "11";
                    break;
                }
                case TransactionTypes.DebitRefundVoid:
                {
                    debitOrCreditCode = "12";
                    break;
                }
                default:
                {

                    return new SensitiveString();
                }
            }

            var localTrack2 = track2;
            if (localTrack2 == null)
            {
                localTrack2 = new SensitiveString();
            }

            if (!localTrack2.StartsWith(";"))
            {
                localTrack2.Prepend(";");
            }
            if (!localTrack2.EndsWith("?"))
            {
                localTrack2.Append("?");
            }

            if (tid == null)
            {
                tid = "";
            }

            if (amount == null)
            {
                amount = "";
            }

            if (posSequenceNo == null)
            {
                posSequenceNo = "";
            }

            var valueToHash = new SensitiveString();
            valueToHash.Append("00");
            valueToHash.Append(tid.PadRight(16, ' '));
            valueToHash.Append(debitOrCreditCode);
            valueToHash.Append(amount.Replace(".", ""));
            // Three "001" groups come before the sequence number here, against two in the standard
            // layout. Sequence "5" gives "0010010010050".
            valueToHash.Append("001001001" + posSequenceNo.PadLeft(3, '0') + "0");
            valueToHash.Append(localTrack2);

            return valueToHash;
        }

        /// <summary>
        /// KeyChange gives "00" + tid padded to 16 + "95007" + all three keys. Credit and
        /// DebitRefund append each key only when its new-key flag is set, always in the order MAC,
        /// field, PIN. For example, newMacKey and newPinKey true with newFieldKey false appends
        /// macKey then pinKey.
        /// </summary>
        internal static string ComputeResponseDataToMacEmv(TransactionTypes transactionType, string bankResponseCode, string approvalCode, string macKey, string fieldKey, string pinKey, string tid, bool newFieldKey, bool newPinKey, bool newMacKey)
        {
            #region  Assert default data for null value

            if (bankResponseCode == null)
            {
                bankResponseCode = "";
            }

            if (approvalCode == null)
            {
                approvalCode = "";
            }

            if (macKey == null)
            {
                macKey = "";
            }

            if (fieldKey == null)
            {
                fieldKey = "";
            }

            if (pinKey == null)
            {
                pinKey = "";
            }

            if (tid == null)
            {
                tid = "";
            }

            #endregion

            string valueToHash;

            if (transactionType == TransactionTypes.KeyChange)
            {
                valueToHash = "00" + tid.PadRight(16, ' ') + "95007" + macKey + fieldKey + pinKey;
            }
            else if (transactionType == TransactionTypes.Credit || transactionType == TransactionTypes.DebitRefund)
            {
                string approvalCodeString = "";

                if (approvalCode != null)
                {
                    approvalCodeString = approvalCode;
                }

                approvalCodeString = approvalCodeString.PadRight(8, ' ');

                string debitOrCreditCode = "00";

                if (transactionType == TransactionTypes.DebitRefund)
                {
                    debitOrCreditCode = "04";
                }

                valueToHash = "00" + tid.PadRight(16, ' ') + debitOrCreditCode + bankResponseCode + approvalCodeString;

                if (newMacKey)
                {
                    valueToHash += macKey;
                }

                if (newFieldKey)
                {
                    valueToHash += fieldKey;
                }

                if (newPinKey)
                {
                    valueToHash += pinKey;
                }
            }
            else
            {
                // Any other transaction type gives "", the same as the standard response builder.
                valueToHash = "";
            }

            return valueToHash;
        }

        #endregion
    }
}
