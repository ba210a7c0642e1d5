/*
 * US non-EMV debit return: the inherited debit request with its US debit block, followed by the
 * original purchase date and time. Validation is taken unchanged from DebitCardBasedTransactionUs.
 */
using System;

namespace VelraLio.Transactions.XWeb.US
{
    using VelraLio.Transactions.Helper;
    using VelraLio.Transactions.XWeb.Common;
    using global::Common.Utilities.CommonInterfaces;

    /// <summary>
    /// US Non EMV Debit Return transaction
    /// </summary>
    internal class DebitReturnUs : DebitCardBasedTransactionUs {

        public string OriginalPurchaseDate = "";
        public string OriginalPurchaseTime = "";

        public DebitReturnUs(IProcessor processor) : base(processor)
        {
            TranType = XWebTranType.DebitReturnTransaction;
	        Country = Countries.Us;
	        Currency = Currencies.USD;
        }

        /// <summary>
        /// Builds full request message
        /// </summary>
        /// <returns></returns>
        internal override string GetRequest()
        {
            string sRequest = string.Empty;
            sRequest += base.GetRequest();
            // Both fields fall back together to the current local date (MMddyy) and time (HHmmss)
            // when either one is blank. A caller must set both for the given values to be sent.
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
            return sRequest;
        }
    }
}
