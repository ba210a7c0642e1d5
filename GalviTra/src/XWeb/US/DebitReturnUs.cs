/*
 * Builds a US debit return. It adds the original purchase date and time after everything the US
 * debit card base produces. The constructor sets the debit return type, US and USD, and turns off
 * the follow-up transaction.
 */
using System;
using GalviTra.Helper;
using StringUtilities = Common.Utilities.Utilities.StringUtilities;

namespace GalviTra.XWeb.US
{
    public class DebitReturnUs : DebitCardBasedTransactionUs
    {
        #region fields
        public string OriginalPurchaseDate = string.Empty;
        public string OriginalPurchaseTime = string.Empty;
        #endregion

        public DebitReturnUs()
            : base()
        {
            TranType = XWebTranType.DebitReturnTransaction;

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
                // If either value is blank, both are replaced by the current local time, so a
                // supplied date with an empty time is dropped. The date is written as month, day
                // and two-digit year, and the time as 24-hour hours, minutes and seconds.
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
        #endregion
    }
}
