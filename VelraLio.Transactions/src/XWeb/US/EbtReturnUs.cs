/*
 * US non-EMV EBT return: the inherited EBT request, then the original purchase date and time, then
 * the order ID. Validation requires valid US EBT PIN data and refuses the cash benefit type.
 */
using System;

namespace VelraLio.Transactions.XWeb.US
{
    using VelraLio.Transactions.Helper;
    using VelraLio.Transactions.XWeb.Common;
    using global::Common.Utilities.CommonInterfaces;

    /// <summary>
    /// US EBT Non EMV Return transaction
    /// </summary>
    internal class EbtReturnUs : EbtCardBasedTransactionUs {

        public string OriginalPurchaseDate = "";
        public string OriginalPurchaseTime = "";

        public EbtReturnUs(IProcessor processor) : base(processor)
        {
            TranType = XWebTranType.EBTReturnTransaction;
            Country = Countries.Us;
            Currency = Currencies.USD;
            SendFollowupTransaction = false;
        }

        /// <summary>
        /// Builds full request message
        /// </summary>
        /// <returns></returns>
        internal override string GetRequest()
        {
            string sRequest = base.GetRequest();
            // If either value is blank, both fall back to the current local date (MMddyy) and time
            // (HHmmss), so a date set without a time is not sent.
            if (string.IsNullOrWhiteSpace(OriginalPurchaseDate) || string.IsNullOrWhiteSpace(OriginalPurchaseTime))
            {
                sRequest += TransactionHelper.GetParamValue(XWebRequestFields.OriginalPurchaseDate, DateTime.Now.ToString("MMddyy"));
                sRequest += TransactionHelper.GetParamValue(XWebRequestFields.OriginalPurchaseTime, DateTime.Now.ToString("HHmmss"));
            }
            else
            {
                sRequest += TransactionHelper.GetParamValue(XWebRequestFields.OriginalPurchaseDate, OriginalPurchaseDate);
                sRequest += TransactionHelper.GetParamValue(XWebRequestFields.OriginalPurchaseTime, OriginalPurchaseTime);
            }
            // The order ID is added last, after the date and time fields.
            sRequest += TransactionHelper.GetParamValue(XWebRequestFields.OrderID, OrderID);
            return sRequest;
        }

        internal override bool ValidateRequest(out string errorMsg)
        {
            if (!base.ValidateRequest(out errorMsg))
            {
                return false;
            }

            // A null UsEbtData or a failed check gives this fixed message in place of any message
            // UsEbtData produced.
            if (UsEbtData == null || !UsEbtData.ValidateRequest(out errorMsg))
            {
                errorMsg = "No US EBT PIN Data";
                return false;
            }

            // Checked after the PIN data, so a request missing both reports the PIN error first.
            if (EbtType == XWebEbtType.CashBenefit)
            {
                errorMsg = "Cash Benefit not supported for Return";
                return false;
            }

            return true;
        }
    }
}
