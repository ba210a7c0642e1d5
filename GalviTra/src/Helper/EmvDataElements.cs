using System.Text;

namespace GalviTra.Helper
{
    /// <summary>
    /// US EMV specific settings
    /// </summary>
    public class EmvDataElements
    {
        /// <summary>
        /// EMV Cryptogram.
        /// </summary>
        public string EMVApplicationCryptogram;

        /// <summary>
        /// EMV Application Interchange Profile.
        /// </summary>
        public string EMVApplicationInterchangeProfile;

        /// <summary>
        /// EMV Application Transaction Counter.
        /// </summary>
        public string EMVApplicationTransactionCounter;

        /// <summary>
        /// EMV Application Version Number.
        /// </summary>
        public string EMVApplicationVersionNumber;

        /// <summary>
        /// EMV Cardholder Verification Method.
        /// </summary>
        public string EMVCardholderVerificationMethodResults;

        /// <summary>
        /// EMV Cryptogram Currency Code.
        /// </summary>
        public string EMVCryptogramCurrencyCode;

        /// <summary>
        /// EMV Cryptogram Information Data.
        /// </summary>
        public string EMVCryptogramInformationData;

        /// <summary>
        /// EMV Dedicated File Name.
        /// </summary>
        public string EMVDedicatedFileName;

        /// <summary>
        /// EMV Issuer Application Data.
        /// </summary>
        public string EMVIssuerApplicationData;

        /// <summary>
        /// EMV Terminal Capability Profile.
        /// </summary>
        public string EMVTerminalCapabilityProfile;

        /// <summary>
        /// EMV Terminal Country Code.
        /// </summary>
        public string EMVTerminalCountryCode;

        /// <summary>
        /// EMV Terminal Type.
        /// </summary>
        public string EMVTerminalType;

        /// <summary>
        /// EMV Terminal Verification Results.
        /// </summary>
        public string EMVTerminalVerificationResults;

        /// <summary>
        /// EMV Transaction Date.
        /// </summary>
        public string EMVTransactionDate;

        /// <summary>
        /// EMV Transaction Type
        /// </summary>
        public string EMVTransactionType;

        /// <summary>
        /// EMV Unpredictable Number.
        /// </summary>
        public string EMVUnpredictableNumber;

        /// <summary>
        /// EMV Form Factor Indicator. A 4 digit tag value sent to US cards acceptors that support EMV and MSD transactions.  
        /// The format of the tag is as follows:
        ///  USB1 Byte 1 EMV data source (0 = Magnetic Stripe, 1 = Chip)
        ///  USB1 Byte 2 Acceptance environment (0 = Card Present, 1 = Not Card Present)
        ///  USB1 Byte 3 Cardholder presence status (0 = Not Cardholder, 1 = Cardholder)
        ///  USB1 Byte 4 Card presence status (0 = Not Present, 1 = Present)
        /// </summary>
        public string EMVFormFactorIndicator;

        /// <summary>
        /// EMV Customer Exclusive Data
        /// </summary>
        public string EMVCustomerExclusiveData;

        /// <summary>
        /// EMV Transaction PIN Data
        /// </summary>
        public string EMVTransactionPINData;

        /// <summary>
        /// EMV Transaction Sequence Counter
        /// </summary>
        public string EMVTransactionSequenceCounter;

        /// <summary>
        /// EMV Response Code
        /// </summary>
        public string EMVResponseCode;

        /// <summary>
        /// EMV Issuer Script Results
        /// </summary>
        public string EMVIssuerScriptResults;

        /// <summary>
        /// EMV Card Sequence Number
        /// </summary>
        public string EMVCardSequenceNumber;

        /// <summary>
        /// EMV Application Preferred Name (Tag 9F12, ASCII 20 characters max)
        /// </summary>
        public string EMVApplicationPreferredName;

        /// <summary>
        /// EMV Application Label (Tag 50, ASCII 20 characters max)
        /// </summary>
        public string EMVApplicationLabel;

        /// <summary>
        /// EMV Transaction Status Information
        /// </summary>
        public string EMVTransactionStatusInformation;

        /// <summary>
        /// CA Key Version (Tag 9F22 value)
        /// </summary>
        public string CAKeyVersion = string.Empty;

        /// <summary>
        /// A void transaction will verify PIN offline (receipt only)
        /// </summary>
        public bool ReceiptOnly;

        /// <summary>
        /// Flag to send offline PIN validation custom 
        /// </summary>
        public bool PinVerified;

        #region Functions

        /// <summary>
        /// Validates the chip transaction fields.
        /// </summary>
        /// <returns><c>true</c> if valid, <c>false</c> otherwise.</returns>
        public bool ValidateChipTransactionFields()
        {
            // A chip transaction needs these fourteen fields non-empty, including CAKeyVersion.
            // Whitespace-only text passes. Version number, CVM results, capability profile and
            // card sequence number are optional here.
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
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Validates the receipt only fields.
        /// </summary>
        /// <returns><c>true</c> if valid, <c>false</c> otherwise.</returns>
        public bool ValidateReceiptOnlyFields()
        {
            // Receipt-only mode is the reverse of the chip check: every field listed here must be
            // null or empty. Preferred name, label, status information, DF name (which the
            // receipt request sends), form factor, customer exclusive data and PIN data may still
            // be set.
            if (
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
                !string.IsNullOrEmpty(EMVIssuerScriptResults))
            {
                return false;
            }

            // CAKeyVersion is required in both modes. It defaults to an empty string, so it must
            // be set explicitly.
            if (string.IsNullOrEmpty(CAKeyVersion))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Gets the EMV full request.
        /// </summary>
        /// <returns>System.String.</returns>
        public string GetFullRequest()
        {
            // Every field is appended in a fixed order, and GetParamValue drops null or empty
            // values, so unset fields add nothing. CAKeyVersion and the EMV flag come last.
            var returnString = new StringBuilder();

            returnString.Append(TransactionHelper.GetParamValue(XWebRequestFields.EMVApplicationCryptogram, EMVApplicationCryptogram));
            returnString.Append(TransactionHelper.GetParamValue(XWebRequestFields.EMVApplicationInterchangeProfile, EMVApplicationInterchangeProfile));
            returnString.Append(TransactionHelper.GetParamValue(XWebRequestFields.EMVApplicationTransactionCounter, EMVApplicationTransactionCounter));
            returnString.Append(TransactionHelper.GetParamValue(XWebRequestFields.EMVApplicationVersionNumber, EMVApplicationVersionNumber));
            returnString.Append(TransactionHelper.GetParamValue(XWebRequestFields.EMVCardholderVerificationMethodResults, EMVCardholderVerificationMethodResults));
            returnString.Append(TransactionHelper.GetParamValue(XWebRequestFields.EMVCryptogramCurrencyCode, EMVCryptogramCurrencyCode));
            returnString.Append(TransactionHelper.GetParamValue(XWebRequestFields.EMVCryptogramInformationData, EMVCryptogramInformationData));
            returnString.Append(TransactionHelper.GetParamValue(XWebRequestFields.EMVDedicatedFileName, EMVDedicatedFileName));
            returnString.Append(TransactionHelper.GetParamValue(XWebRequestFields.EMVIssuerApplicationData, EMVIssuerApplicationData));
            returnString.Append(TransactionHelper.GetParamValue(XWebRequestFields.EMVTerminalCapabilityProfile, EMVTerminalCapabilityProfile));
            returnString.Append(TransactionHelper.GetParamValue(XWebRequestFields.EMVTerminalCountryCode, EMVTerminalCountryCode));
            returnString.Append(TransactionHelper.GetParamValue(XWebRequestFields.EMVTerminalType, EMVTerminalType));
            returnString.Append(TransactionHelper.GetParamValue(XWebRequestFields.EMVTerminalVerificationResults, EMVTerminalVerificationResults));
            returnString.Append(TransactionHelper.GetParamValue(XWebRequestFields.EMVTransactionDate, EMVTransactionDate));
            returnString.Append(TransactionHelper.GetParamValue(XWebRequestFields.EMVTransactionType, EMVTransactionType));
            returnString.Append(TransactionHelper.GetParamValue(XWebRequestFields.EMVUnpredictableNumber, EMVUnpredictableNumber));
            returnString.Append(TransactionHelper.GetParamValue(XWebRequestFields.EMVTransactionSequenceCounter, EMVTransactionSequenceCounter));
            returnString.Append(TransactionHelper.GetParamValue(XWebRequestFields.EMVResponseCode, EMVResponseCode));
            returnString.Append(TransactionHelper.GetParamValue(XWebRequestFields.EMVIssuerScriptResults, EMVIssuerScriptResults));
            returnString.Append(TransactionHelper.GetParamValue(XWebRequestFields.EMVCardSequenceNumber, EMVCardSequenceNumber));
            returnString.Append(TransactionHelper.GetParamValue(XWebRequestFields.EMVFormFactorIndicator, EMVFormFactorIndicator));
            returnString.Append(TransactionHelper.GetParamValue(XWebRequestFields.EMVCustomerExclusiveData, EMVCustomerExclusiveData));
            returnString.Append(TransactionHelper.GetParamValue(XWebRequestFields.EMVApplicationPreferredName, EMVApplicationPreferredName));
            returnString.Append(TransactionHelper.GetParamValue(XWebRequestFields.EMVApplicationLabel, EMVApplicationLabel));
            returnString.Append(TransactionHelper.GetParamValue(XWebRequestFields.EMVTransactionStatusInformation, EMVTransactionStatusInformation));
            returnString.Append(TransactionHelper.GetParamValue(XWebRequestFields.CAKeyVersion, CAKeyVersion));
            // The EMV flag is always sent as TRUE. This happens even when every field above is
            // empty.
            returnString.Append(TransactionHelper.GetParamValue(XWebRequestFields.EMV, true));
            return returnString.ToString();
        }

        /// <summary>
        /// Gets the EMV full request with pin data.
        /// </summary>
        /// <returns>System.String.</returns>
        public string GetFullRequestWithPinData()
        {
            // PIN data follows the complete EMV set. GetFullRequest gives the same set without it.
            var returnString = new StringBuilder();

            returnString.Append(GetFullRequest());
            returnString.Append(TransactionHelper.GetParamValue(XWebRequestFields.EMVTransactionPINData, EMVTransactionPINData));

            // The offline-PIN flag is sent only when PinVerified is true. When it is false,
            // nothing is sent at all, not FALSE.
            if (PinVerified)
            {
                returnString.Append(TransactionHelper.GetParamValue(XWebRequestFields.OfflinePinValidated, true));
            }

            return returnString.ToString();
        }

        /// <summary>
        /// Gets the EMV receipt request.
        /// </summary>
        /// <returns>System.String.</returns>
        public string GetReceiptRequest()
        {
            // This is the receipt-only subset: display fields, DF name and CA key version. Unlike
            // GetFullRequest, no EMV flag is appended.
            StringBuilder requestString = new StringBuilder();

            requestString.Append(TransactionHelper.GetParamValue(XWebRequestFields.EMVApplicationPreferredName, EMVApplicationPreferredName));
            requestString.Append(TransactionHelper.GetParamValue(XWebRequestFields.EMVApplicationLabel, EMVApplicationLabel));
            requestString.Append(TransactionHelper.GetParamValue(XWebRequestFields.EMVTransactionStatusInformation, EMVTransactionStatusInformation));
            requestString.Append(TransactionHelper.GetParamValue(XWebRequestFields.EMVDedicatedFileName, EMVDedicatedFileName));
            requestString.Append(TransactionHelper.GetParamValue(XWebRequestFields.CAKeyVersion, CAKeyVersion));

            return requestString.ToString();
        }

        #endregion
    }
}
