/*
 * Holds EMV chip data as public string fields plus a few flags, and turns it into request
 * parameter text. Callers fill the fields, may check them with ValidateChipTransactionFields (the
 * authorization set is present) or ValidateReceiptOnlyFields (only receipt data is present), then
 * build text with GetFullRequest, GetFullRequestWithPinData or GetReceiptRequest. Each builder
 * appends one TransactionHelper.GetParamValue result per field to a StringBuilder in a fixed
 * order, so the output is the concatenation of those pieces. GetFullRequestWithPinData starts from
 * GetFullRequest's output and adds the PIN fields after it.
 */
using System.Text;
using Common.Utilities;
using Common.Utilities.Logging;
using NORNEZA.XLCloud.Helper;

namespace VelraLio.Transactions.Helper
{
    /// <summary>
    /// Emv Data Elements
    /// </summary>
    internal class EmvDataElements
    {
        #region Fields
        /* Resp fields: */
        // Support emv
        public string EMVApplicationCryptogram;

        public string EMVApplicationInterchangeProfile;
        public string EMVApplicationTransactionCounter;
        /// <summary>
        /// The version number, the CVM results on the next line and the terminal capability profile
        /// are not required by ValidateChipTransactionFields, yet any one of them being set makes
        /// ValidateReceiptOnlyFields return false.
        /// </summary>
        public string EMVApplicationVersionNumber;
        public string EMVCardholderVerificationMethodResults;
        public string EMVCryptogramCurrencyCode;
        public string EMVCryptogramInformationData;
        /// <summary>
        /// Required by ValidateChipTransactionFields but not checked by ValidateReceiptOnlyFields,
        /// and it is the one chip field that GetReceiptRequest also sends.
        /// </summary>
        public string EMVDedicatedFileName;
        public string EMVIssuerApplicationData;
        public string EMVTerminalCapabilityProfile;
        public string EMVTerminalCountryCode;
        public string EMVTerminalType;
        public string EMVTerminalVerificationResults;
        public string EMVTransactionDate;
        public string EMVTransactionType;
        public string EMVUnpredictableNumber;
        /// <summary>
        /// Form factor and customer exclusive data are checked by neither validator, and only
        /// GetFullRequest sends them.
        /// </summary>
        public string EMVFormFactorIndicator;
        public string EMVCustomerExclusiveData;

        //US only
        public string EMVTransactionPINData;

        //receipt
        public string EMVCardholderName;

        /// <summary>
        /// These four are optional for chip validation but must all be empty for
        /// ValidateReceiptOnlyFields. GetFullRequest sends them right after the cardholder name
        /// slot.
        /// </summary>
        public string EMVTransactionSequenceCounter;
        public string EMVResponseCode;
        public string EMVIssuerScriptResults;
        public string EMVCardSequenceNumber;

        /* Receipt Only fields: */
        public string EMVApplicationPreferredName;

        /// <summary>
        /// Like the preferred name, these two are checked by neither validator and are sent by both
        /// GetFullRequest and GetReceiptRequest.
        /// </summary>
        public string EMVApplicationLabel;
        public string EMVTransactionStatusInformation;

        // flag to tell if "receipt only" fields have been set
        public bool ReceiptOnly;

        /// <summary>
        /// PinVerified matters only in GetFullRequestWithPinData. QuickChip adds the QuickChip
        /// parameter in GetFullRequest when true.
        /// </summary>
        public bool PinVerified;
        public bool QuickChip;

        /// <summary>
        /// Required by both validators. It is sent last in GetReceiptRequest and just before the
        /// EMV flag in GetFullRequest.
        /// </summary>
        public string CAKeyVersion;

        /// <summary>
        /// CAKeyVersion starts empty, so both validators fail until it is set.
        /// </summary>
        public EmvDataElements()
        {
            // The other string fields are left null. Both validators use IsNullOrEmpty, so null
            // and empty are treated alike.
            CAKeyVersion = "";
        }
        #endregion

        /// <summary>
        /// True only when every field a chip authorization needs, including CAKeyVersion, is
        /// non-empty.
        /// </summary>
        public bool ValidateChipTransactionFields()
        {
            //Check
            if (string.IsNullOrEmpty(EMVApplicationCryptogram) ||
                string.IsNullOrEmpty(EMVApplicationInterchangeProfile) ||
                string.IsNullOrEmpty(EMVCryptogramCurrencyCode) ||
                string.IsNullOrEmpty(EMVCryptogramInformationData) ||
                string.IsNullOrEmpty(EMVDedicatedFileName) ||
                string.IsNullOrEmpty(EMVIssuerApplicationData) ||
                string.IsNullOrEmpty(EMVTerminalCountryCode) ||
                string.IsNullOrEmpty(EMVTerminalType) ||
                string.IsNullOrEmpty(EMVTerminalVerificationResults) ||
                string.IsNullOrEmpty(EMVTransactionDate) ||
                string.IsNullOrEmpty(EMVApplicationTransactionCounter) ||
                string.IsNullOrEmpty(EMVTransactionType) ||
                string.IsNullOrEmpty(EMVUnpredictableNumber) ||
                string.IsNullOrEmpty(CAKeyVersion))
                return false;

            // Reached only when all 14 checked values are non-empty. For example, a null
            // EMVUnpredictableNumber alone returns false above.
            return true;
        }

        /// <summary>
        /// Receipt-only data must carry none of the chip authorization fields and must still have
        /// CAKeyVersion.
        /// </summary>
        public bool ValidateReceiptOnlyFields()
        {
            //Check
            if (
                //Output only (set for "QC")
                !string.IsNullOrEmpty(EMVApplicationCryptogram) ||
                !string.IsNullOrEmpty(EMVApplicationInterchangeProfile) ||
                !string.IsNullOrEmpty(EMVApplicationVersionNumber) ||
                !string.IsNullOrEmpty(EMVCardSequenceNumber) ||
                !string.IsNullOrEmpty(EMVCardholderVerificationMethodResults) ||
                !string.IsNullOrEmpty(EMVCryptogramCurrencyCode) ||
                !string.IsNullOrEmpty(EMVCryptogramInformationData) ||
                !string.IsNullOrEmpty(EMVIssuerApplicationData) ||
                !string.IsNullOrEmpty(EMVTerminalCapabilityProfile) ||
                !string.IsNullOrEmpty(EMVTerminalCountryCode) ||
                !string.IsNullOrEmpty(EMVTerminalType) ||
                !string.IsNullOrEmpty(EMVTerminalVerificationResults) ||
                !string.IsNullOrEmpty(EMVTransactionDate) ||
                !string.IsNullOrEmpty(EMVApplicationTransactionCounter) ||
                !string.IsNullOrEmpty(EMVTransactionType) ||
                !string.IsNullOrEmpty(EMVUnpredictableNumber) ||
                !string.IsNullOrEmpty(EMVTransactionSequenceCounter) ||
                !string.IsNullOrEmpty(EMVResponseCode) ||
                !string.IsNullOrEmpty(EMVIssuerScriptResults) ||
                //Required
                string.IsNullOrEmpty(CAKeyVersion))
                return false;

            // Data with only, say, EMVApplicationLabel and CAKeyVersion set reaches here. Setting
            // any one of the 19 listed chip fields returns false instead.
            return true;
        }

        /// <summary>
        /// Unknown is passed so the cardholder name is always included.
        /// </summary>
        public string GetFullRequest()
        {
            return GetFullRequest(XWebTranType.Unknown);
        }

        /// <summary>
        /// Field order is kept from here on, and blank fields are skipped rather than sent empty.
        /// </summary>
        public string GetFullRequest(XWebTranType tranType)
        {
            // The builder adds no separator of its own; each piece is appended exactly as
            // GetParamValue returns it.
            var request = new StringBuilder();

            // The sixteen opening fields go in a fixed order, from the cryptogram to the
            // unpredictable number.
            request.Append(TransactionHelper.GetParamValue(XWebRequestFields.EMVApplicationCryptogram, EMVApplicationCryptogram));
            request.Append(TransactionHelper.GetParamValue(XWebRequestFields.EMVApplicationInterchangeProfile, EMVApplicationInterchangeProfile));
            request.Append(TransactionHelper.GetParamValue(XWebRequestFields.EMVApplicationTransactionCounter, EMVApplicationTransactionCounter));
            request.Append(TransactionHelper.GetParamValue(XWebRequestFields.EMVApplicationVersionNumber, EMVApplicationVersionNumber));
            request.Append(TransactionHelper.GetParamValue(XWebRequestFields.EMVCardholderVerificationMethodResults, EMVCardholderVerificationMethodResults));
            request.Append(TransactionHelper.GetParamValue(XWebRequestFields.EMVCryptogramCurrencyCode, EMVCryptogramCurrencyCode));
            request.Append(TransactionHelper.GetParamValue(XWebRequestFields.EMVCryptogramInformationData, EMVCryptogramInformationData));
            request.Append(TransactionHelper.GetParamValue(XWebRequestFields.EMVDedicatedFileName, EMVDedicatedFileName));
            request.Append(TransactionHelper.GetParamValue(XWebRequestFields.EMVIssuerApplicationData, EMVIssuerApplicationData));
            request.Append(TransactionHelper.GetParamValue(XWebRequestFields.EMVTerminalCapabilityProfile, EMVTerminalCapabilityProfile));
            request.Append(TransactionHelper.GetParamValue(XWebRequestFields.EMVTerminalCountryCode, EMVTerminalCountryCode));
            request.Append(TransactionHelper.GetParamValue(XWebRequestFields.EMVTerminalType, EMVTerminalType));
            request.Append(TransactionHelper.GetParamValue(XWebRequestFields.EMVTerminalVerificationResults, EMVTerminalVerificationResults));
            request.Append(TransactionHelper.GetParamValue(XWebRequestFields.EMVTransactionDate, EMVTransactionDate));
            request.Append(TransactionHelper.GetParamValue(XWebRequestFields.EMVTransactionType, EMVTransactionType));
            request.Append(TransactionHelper.GetParamValue(XWebRequestFields.EMVUnpredictableNumber, EMVUnpredictableNumber));

            // Update transactions are the only ones that leave the cardholder name out.
            switch (tranType)
            {
                //do not specify cardholder name for US credit or US debit update transactions

                case XWebTranType.CreditUpdateTransaction:
                // For either update type, control reaches this break and EMVCardholderName is
                // skipped even when it holds a value.
                case XWebTranType.DebitUpdateTransaction:
                    break;

                default:
                    // Every other type, Unknown included, appends the name here, between the
                    // unpredictable number and the sequence counter.
                    request.Append(TransactionHelper.GetParamValue(XWebRequestFields.EMVCardholderName, EMVCardholderName));
                    break;
            }

            // Sequence counter, response code, issuer script results and card sequence number
            // follow in this order.
            request.Append(TransactionHelper.GetParamValue(
                XWebRequestFields.EMVTransactionSequenceCounter, EMVTransactionSequenceCounter));
            request.Append(TransactionHelper.GetParamValue(
                XWebRequestFields.EMVResponseCode, EMVResponseCode));
            request.Append(TransactionHelper.GetParamValue(
                XWebRequestFields.EMVIssuerScriptResults, EMVIssuerScriptResults));
            request.Append(TransactionHelper.GetParamValue(
                XWebRequestFields.EMVCardSequenceNumber, EMVCardSequenceNumber));

            // These receipt fields go into the full request as well, so a request can carry both
            // sets.
            request.Append(TransactionHelper.GetParamValue(
                XWebRequestFields.EMVFormFactorIndicator, EMVFormFactorIndicator));
            request.Append(TransactionHelper.GetParamValue(
                XWebRequestFields.EMVCustomerExclusiveData, EMVCustomerExclusiveData));
            request.Append(TransactionHelper.GetParamValue(
                XWebRequestFields.EMVApplicationPreferredName, EMVApplicationPreferredName));
            request.Append(TransactionHelper.GetParamValue(
                XWebRequestFields.EMVApplicationLabel, EMVApplicationLabel));
            request.Append(TransactionHelper.GetParamValue(
                XWebRequestFields.EMVTransactionStatusInformation, EMVTransactionStatusInformation));

            // specify CAKeyVersion
            request.Append(TransactionHelper.GetParamValue(
                XWebRequestFields.CAKeyVersion, CAKeyVersion));

            // Is this EMV?
            request.Append(TransactionHelper.GetParamValue(XWebRequestFields.EMV, true));

            // is quick-chip transaction?
            if (QuickChip)
                request.Append(TransactionHelper.GetParamValue(XWebRequestFields.QuickChip, QuickChip));

            // When QuickChip is set, its parameter is the last one in this text, and
            // GetFullRequestWithPinData appends after it.
            return request.ToString();
        }

        /// <summary>
        /// Full request with the PIN fields added at the end.
        /// </summary>
        public string GetFullRequestWithPinData()
        {
            var request = new StringBuilder();

            // Calls the parameterless overload, so the cardholder name is always included and no
            // update type can be passed through this method.
            request.Append(GetFullRequest());

            // The PIN data field is appended after the EMV flag and CAKeyVersion, and is dropped
            // when blank.
            request.Append(TransactionHelper.GetParamValue(
                XWebRequestFields.EMVTransactionPINData, EMVTransactionPINData));

            // The offline PIN field is sent only as TRUE, never as FALSE.
            if (PinVerified)
            {
                request.Append(TransactionHelper.GetParamValue(XWebRequestFields.OfflinePinValidated, true));
            }

            return request.ToString();
        }

        /// <summary>
        /// Receipt request: display fields plus DF name, cardholder name and CAKeyVersion, with no
        /// EMV flag.
        /// </summary>
        public string GetReceiptRequest()
        {
            // Starts a fresh builder, so none of the full-request text is reused.
            var request = new StringBuilder();

            // The three display fields come first, then the DF name, which GetFullRequest sends
            // much earlier in its own order.
            request.Append(TransactionHelper.GetParamValue(
                XWebRequestFields.EMVApplicationPreferredName, EMVApplicationPreferredName));
            request.Append(TransactionHelper.GetParamValue(
                XWebRequestFields.EMVApplicationLabel, EMVApplicationLabel));
            request.Append(TransactionHelper.GetParamValue(
                XWebRequestFields.EMVTransactionStatusInformation, EMVTransactionStatusInformation));
            request.Append(TransactionHelper.GetParamValue(XWebRequestFields.EMVDedicatedFileName, EMVDedicatedFileName));

            request.Append(TransactionHelper.GetParamValue(
                XWebRequestFields.EMVCardholderName, EMVCardholderName));

            // specify CAKeyVersion
            request.Append(TransactionHelper.GetParamValue(
                XWebRequestFields.CAKeyVersion, CAKeyVersion));

            // QuickChip, PinVerified and EMVTransactionPINData have no effect on this text.
            return request.ToString();
        }
    }
}
