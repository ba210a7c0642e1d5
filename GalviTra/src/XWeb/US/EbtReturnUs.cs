/*
 * Builds a US EBT return. It adds the original purchase date and time after the inherited EBT
 * request. The constructor sets the return type, US and USD, and no follow-up. ValidateRequest
 * rejects the cash benefit EBT type once the base checks pass.
 */
using System;
using GalviTra.Helper;
using StringUtilities = Common.Utilities.Utilities.StringUtilities;

namespace GalviTra.XWeb.US
{
    public class EbtReturnUs : EbtCardBasedTransactionUs
    {
        #region fields
        public string OriginalPurchaseDate = string.Empty;
        public string OriginalPurchaseTime = string.Empty;
        #endregion

        public EbtReturnUs()
            : base()
        {
            TranType = XWebTranType.EBTReturnTransaction;

            // Set Currency and Country
            Country = Countries.Us;
            Currency = Currencies.USD;

            // No FollowupTransaction for this transaction
            SendFollowupTransaction = false;
        }

        #region request
        internal override string GetRequest()
        {
            var fullRequest = string.Empty;

            // Request
            fullRequest += base.GetRequest();

            // Original Purchase Date
            if (StringUtilities.IsNullOrWhitespace(OriginalPurchaseDate) || StringUtilities.IsNullOrWhitespace(OriginalPurchaseTime))
            {
                // Both fields fall back to the current local time when either one is blank, so a
                // lone date or time is not sent. The format is MMddyy and 24-hour HHmmss.
                fullRequest += TransactionHelper.GetParamValue(XWebRequestFields.OriginalPurchaseDate, DateTime.Now.ToString("MMddyy"));
                fullRequest += TransactionHelper.GetParamValue(XWebRequestFields.OriginalPurchaseTime, DateTime.Now.ToString("HHmmss"));
            }
            else
            {
                fullRequest += TransactionHelper.GetParamValue(XWebRequestFields.OriginalPurchaseDate, OriginalPurchaseDate);
                fullRequest += TransactionHelper.GetParamValue(XWebRequestFields.OriginalPurchaseTime, OriginalPurchaseTime);
            }

            return fullRequest;
        }
        
        internal override bool ValidateRequest(out string errorMsg)
        {
            // Check base
            if (!base.ValidateRequest(out errorMsg))
            {
                return false;
            }

            // Cash Benefit not supported for Return
            if (EbtType == XWebEbtType.CashBenefit)
            {
                // This check runs after the base, so base errors are reported first; only
                // CashBenefit is blocked, and other EBT types pass.
                errorMsg = "Cash Benefit not supported for Return";
                return false;
            }

            return true;
        }
        #endregion
    }
}
