/*
 * Builds a US debit sale. It adds gratuity and cash-back amounts after the US debit card request,
 * with the debit sale type, US and USD, and no follow-up. Both amounts are checked with
 * TransactionValidate.IsValidAmount only when they are not null or empty.
 */
using GalviTra.Helper;

namespace GalviTra.XWeb.US
{
    public class DebitSaleUs : DebitCardBasedTransactionUs
    {
        #region fields
        public string GratuityAmount = string.Empty;
        public string CashBackAmount = string.Empty;
        #endregion

        public DebitSaleUs()
            : base()
        {
            TranType = XWebTranType.DebitSaleTransaction;

            // Set Currency and Country
            Country = Countries.Us;
            Currency = Currencies.USD;

            // No FollowupTransaction for this transaction
            SendFollowupTransaction = false;
        }

        #region request
        internal override string GetRequest()
        {
            string fullRequest = string.Empty;

            // Request
            fullRequest += base.GetRequest();

            // Gratuity Amount
            fullRequest += TransactionHelper.GetParamValue(XWebRequestFields.GratuityAmount, GratuityAmount);

            // Cash Back Amount
            if (CashBackAmount != "0.00")
            {
                // Cash back is skipped only for the exact text 0.00. The empty default, "0" or
                // "0.0" still reach this line.
                fullRequest += TransactionHelper.GetParamValue(XWebRequestFields.CashBackAmount, CashBackAmount);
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

            // A null or empty amount skips this check, so the default values pass validation.
            if (!string.IsNullOrEmpty(GratuityAmount) && !TransactionValidate.IsValidAmount(GratuityAmount, true))
            {
                errorMsg = "Invalid Gratuity Amount";
                return false;
            }

            if (!string.IsNullOrEmpty(CashBackAmount) && !TransactionValidate.IsValidAmount(CashBackAmount, true))
            {
                errorMsg = "Invalid Cashback Amount";
                return false;
            }

            return true;
        }
        #endregion
    }
}
