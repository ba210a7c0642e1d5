/*
 * Canadian debit refund that adds the original purchase date and time to the debit request. When
 * either field is blank, both are taken from the current local clock, so the pair is always sent
 * together and a single caller value is discarded.
 */
using Common.Utilities.Utilities;
using System;
using GalviTra.Helper;

namespace GalviTra.XWeb.Canada
{
    /// <summary>
    /// Canadian debit return transaction
    /// </summary>
    public class DebitReturnCa : DebitCardBasedTransactionCa
    {
        /// <summary>
        /// value
        /// </summary>
        public string OriginalPurchaseDate = string.Empty;
        /// <summary>
        /// value
        /// </summary>
        public string OriginalPurchaseTime = string.Empty;

        /// <summary>
        /// Constructor
        /// </summary>
        public DebitReturnCa()
        {
            // Country and currency repeat what the DebitCardBasedTransactionCa constructor already
            // set.
            TranType = XWebTranType.DebitReturnTransaction;

            Country = Countries.Canada;
            Currency = Currencies.CAD;

            SendFollowupTransaction = true;
        }

        internal override string GetRequest()
        {
            string _urlString = base.GetRequest();

            if (StringUtilities.IsNullOrWhitespace(OriginalPurchaseDate)
                || StringUtilities.IsNullOrWhitespace(OriginalPurchaseTime))
            {
                // The date uses MMddyy, month then day then two-digit year. The time uses HHmmss,
                // so a call at 14:05:09 sends 140509. Both come from separate DateTime.Now reads.
                _urlString += TransactionHelper.GetParamValue(XWebRequestFields.OriginalPurchaseDate, DateTime.Now.ToString("MMddyy"));
                _urlString += TransactionHelper.GetParamValue(XWebRequestFields.OriginalPurchaseTime, DateTime.Now.ToString("HHmmss"));
            }
            else
            {
                // Caller values are sent as given. No format check is made on them here or in
                // ValidateRequest.
                _urlString += TransactionHelper.GetParamValue(XWebRequestFields.OriginalPurchaseDate, OriginalPurchaseDate);
                _urlString += TransactionHelper.GetParamValue(XWebRequestFields.OriginalPurchaseTime, OriginalPurchaseTime);
            }

            return _urlString;
        }
    }
}
