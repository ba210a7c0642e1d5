/*
 * Sends a credit capture for an authorization that was approved offline. The request is the
 * purchase request plus the approval code and a receipt tip line of FALSE. Validation adds a
 * required approval-code check after the base checks. The EMV fallback field is always sent as
 * false.
 */
using Common.Utilities.CommonInterfaces;
using VelraLio.Transactions.Helper;

namespace VelraLio.Transactions.XWeb.Common
{
    abstract class CreditOfflineCapture : CreditCardPurchaseTransaction
    {
        public string AuthApprovalCode = "";

        protected CreditOfflineCapture(IProcessor processor) : base(processor)
        {
            TranType = XWebTranType.CreditCaptureTransaction;
        }

        internal override string GetRequest()
        {
            var requestString = "";
            requestString += base.GetRequest();

            requestString += TransactionHelper.GetParamValue(XWebRequestFields.AuthApprovalCode, AuthApprovalCode);
            // The tip line is turned off for every offline capture; no setting on this class can
            // change it.
            requestString += TransactionHelper.GetParamValue(XWebRequestFields.ReceiptTipLine, "FALSE");

            return requestString;
        }

        internal override bool ValidateRequest(out string errorMsg)
        {
            if(!base.ValidateRequest(out errorMsg))
                return false;

            // An empty or null approval code is rejected only after all base validation has
            // passed.
            if(string.IsNullOrEmpty(AuthApprovalCode))
            {
                errorMsg = "ApprovalCode is required";
                return false;
            }

            return true;
        }

        protected override string GetFallback()
        {
            return TransactionHelper.GetParamValue(XWebRequestFields.EMVFallback, TransactionUtility.BoolToXWebStr(false));
        }
    }
}
