/*
 * Credit void that adds six EMV result fields after the void request. The values are plain strings
 * set by the caller, and GetRequest appends each in a fixed order whether or not it is set.
 * Validation is the unchanged credit void check, so none of these fields is required. Unlike the
 * other EMV variants, it holds no EmvDataElements.
 */
using Common.Utilities.CommonInterfaces;
using VelraLio.Transactions.Helper;

namespace VelraLio.Transactions.XWeb.Common
{
    abstract class CreditVoidEmv : CreditVoid
    {
        public string EMVIssuerScriptResults = "";
        public string EMVIssuerApplicationData = "";
        public string EMVApplicationCryptogram = "";
        public string EMVCryptogramInformationData = "";
        public string EMVTerminalVerificationResults = "";
        public string EMVTransactionStastusInformation = "";

        protected CreditVoidEmv(IProcessor processor) : base(processor)
        {
        }

        internal override string GetRequest()
        {
            var requestString = "";
            requestString += base.GetRequest();
            // The order here sets the order of the EMV fields in the request, after the return ID
            // from the base void.
            requestString += TransactionHelper.GetParamValue(XWebRequestFields.EMVIssuerScriptResults, EMVIssuerScriptResults);
            requestString += TransactionHelper.GetParamValue(XWebRequestFields.EMVIssuerApplicationData, EMVIssuerApplicationData);
            requestString += TransactionHelper.GetParamValue(XWebRequestFields.EMVApplicationCryptogram, EMVApplicationCryptogram);
            requestString += TransactionHelper.GetParamValue(XWebRequestFields.EMVCryptogramInformationData, EMVCryptogramInformationData);
            requestString += TransactionHelper.GetParamValue(XWebRequestFields.EMVTerminalVerificationResults, EMVTerminalVerificationResults);
            requestString += TransactionHelper.GetParamValue(XWebRequestFields.EMVTransactionStatusInformation, EMVTransactionStastusInformation);
            return requestString;
        }
    }
}
