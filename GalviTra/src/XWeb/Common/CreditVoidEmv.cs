/*
 * Extends the credit void with six EMV result values, appended after all void fields whether they
 * are set or not. It adds no validation, so CreditVoid's header and TransactionId checks apply
 * unchanged.
 */
using GalviTra.Helper;

namespace GalviTra.XWeb.Common
{
    /// <summary>
    /// Credit Void EMV
    /// </summary>
    public abstract class CreditVoidEmv : CreditVoid
    {
        public string EMVIssuerScriptResults = string.Empty;
        public string EMVIssuerApplicationData = string.Empty;
        public string EMVApplicationCryptogram = string.Empty;
        public string EMVCryptogramInformationData = string.Empty;
        public string EMVTerminalVerificationResults = string.Empty;
        /// <summary>
        /// The name is used as it stands, and its value is sent under the
        /// EMVTransactionStatusInformation request field.
        /// </summary>
        public string EMVTransactionStastusInformation = string.Empty;

        protected CreditVoidEmv()
        {
        }

        internal override string GetRequest()
        {
            var returnValue = string.Empty;
            // The base void parameters come first and the EMV values follow in a fixed order, each
            // sent even when it is still the empty default.
            returnValue += base.GetRequest();
            returnValue += TransactionHelper.GetParamValue(XWebRequestFields.EMVIssuerScriptResults, EMVIssuerScriptResults);
            returnValue += TransactionHelper.GetParamValue(XWebRequestFields.EMVIssuerApplicationData, EMVIssuerApplicationData);
            returnValue += TransactionHelper.GetParamValue(XWebRequestFields.EMVApplicationCryptogram, EMVApplicationCryptogram);
            returnValue += TransactionHelper.GetParamValue(XWebRequestFields.EMVCryptogramInformationData, EMVCryptogramInformationData);
            returnValue += TransactionHelper.GetParamValue(XWebRequestFields.EMVTerminalVerificationResults, EMVTerminalVerificationResults);
            returnValue += TransactionHelper.GetParamValue(XWebRequestFields.EMVTransactionStatusInformation, EMVTransactionStastusInformation);
            return returnValue;
        }
    }
}
