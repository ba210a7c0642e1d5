/*
 * Builds a US EMV debit return: the DebitReturnEmv request, then the original purchase date and
 * time, then the US debit PIN block. Validation runs the base checks first. It then rejects a card
 * whose application ID is not allowed for debit, and finally checks the US debit data.
 */
using System;

namespace VelraLio.Transactions.XWeb.US
{
    using VelraLio.Transactions.Helper;
    using VelraLio.Transactions.XWeb.Common;
    using global::Common.Utilities.CommonInterfaces;
    using global::Common.Utilities.Utilities;

    /// <summary>
    /// US EMV Debit Return transaction
    /// </summary>
    internal class DebitReturnEmvUs : DebitReturnEmv
    {
        public UsDebitElements UsDebitData { get; set; }
        /// <summary>
        /// GetRequest falls back to the current date in MMddyy and the current time in HHmmss, so
        /// given values are best kept in the same forms.
        /// </summary>
        public string OriginalPurchaseDate = "";
        public string OriginalPurchaseTime = "";

        public DebitReturnEmvUs(IProcessor processor) : base(processor)
        {
            UsDebitData = new UsDebitElements();
            TranType = XWebTranType.DebitReturnTransaction;
            Country = Countries.Us;
            Currency = Currencies.USD;
        }

        /// <summary>
        /// Returns the full request message
        /// </summary>
        /// <returns></returns>
        internal override string GetRequest()
        {
            var request = base.GetRequest();
            // If either value is blank, both are replaced by the current local date and time. For
            // example, a set date with an empty time sends today's date, not the one that was set.
            if (string.IsNullOrWhiteSpace(OriginalPurchaseDate) || string.IsNullOrWhiteSpace(OriginalPurchaseTime))
            {
                request += TransactionHelper.GetParamValue(XWebRequestFields.OriginalPurchaseDate, DateTime.Now.ToString("MMddyy"));
                request += TransactionHelper.GetParamValue(XWebRequestFields.OriginalPurchaseTime, DateTime.Now.ToString("HHmmss"));
            }
            else
            {
                request += TransactionHelper.GetParamValue(XWebRequestFields.OriginalPurchaseDate, OriginalPurchaseDate);
                request += TransactionHelper.GetParamValue(XWebRequestFields.OriginalPurchaseTime, OriginalPurchaseTime);
            }
            // UsDebitData is created in the constructor, but a caller may set it to null. The
            // block is then left out of the request, and ValidateRequest rejects such a request.
            if (UsDebitData != null)
            {
                request += UsDebitData.GetRequest();
            }
            
            return request;
        }

        internal override bool ValidateRequest(out string errorMsg)
        {
            if (!base.ValidateRequest(out errorMsg))
            {
                return false;
            }

            // An empty CardAid skips this check; only a non-empty AID is tested against the debit
            // list.
            if (!string.IsNullOrEmpty(CardAid) && !CardDataUtilities.IsAidAllowedforDebitSale(CardAid))
            {
                errorMsg = "Card Not Supported for Debit Transactions.";
                return false;
            }

            if (UsDebitData == null || !UsDebitData.ValidateRequest(out errorMsg))
            {
                errorMsg = "No US Data";
                return false;
            }

            return true;
        }
    }
}
