/*
 * Turns a purchase into an offline capture. The constructor replaces the sale type with the
 * capture type, and GetRequest appends the authorization approval code after every purchase field.
 * Validation also requires that code, and fallback is always reported as false.
 */
using GalviTra.Helper;

namespace GalviTra.XWeb.Common
{
    /// <summary>
    /// Credit Offline Capture
    /// </summary>
    public abstract class CreditOfflineCapture : CreditCardPurchaseTransaction
    {
        public string AuthApprovalCode = string.Empty;

        /// <summary>
        /// Constructor
        /// </summary>
        protected CreditOfflineCapture()
        {
            // Base constructors run first, so this assignment overrides the sale type set by
            // CreditCardPurchaseTransaction.
            TranType = XWebTranType.CreditCaptureTransaction;
        }

        internal override string GetRequest()
        {
            var request = string.Empty;
            request += base.GetRequest();
            request += TransactionHelper.GetParamValue(XWebRequestFields.AuthApprovalCode, AuthApprovalCode);
            return request;
        }

        internal override bool ValidateRequest(out string errorMsg)
        {
            if (!base.ValidateRequest(out errorMsg))
            {
                return false;
            }

            // This check is reached only after all inherited validation has passed.
            if (string.IsNullOrEmpty(AuthApprovalCode))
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
