/*
 * Builds a US EBT sale. It adds an optional cash-back amount after the inherited EBT request, with
 * the sale type, US and USD, and no follow-up. Validation needs a well-formed amount when one is
 * given. It allows non-zero cash back only on cash benefit transactions.
 */
using GalviTra.Helper;

namespace GalviTra.XWeb.US
{
    public class EbtSaleUs : EbtCardBasedTransactionUs
    {
        #region fields
        public string CashBackAmount = string.Empty;
        #endregion

        public EbtSaleUs()
            : base()
        {
            TranType = XWebTranType.EBTSaleTransaction;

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

            // Cash Back Amount
            if (CashBackAmount != "0.00")
            {
                // Only the exact text 0.00 is left out; the empty default is still passed to
                // GetParamValue.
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

            // Validate Cash Back Amount
            if (!string.IsNullOrEmpty(CashBackAmount) && !TransactionValidate.IsValidAmount(CashBackAmount, true))
            {
                errorMsg = "Invalid Cashback Amount";
                return false;
            }

            // CashBackAmount requires EBT Type = CashBenefits
            if (!string.IsNullOrWhiteSpace(CashBackAmount) && CashBackAmount != "0.00" && EbtType != XWebEbtType.CashBenefit)
            {
                // For example, a CashBackAmount of 5.00 with any EbtType other than CashBenefit
                // fails here. Empty, whitespace or 0.00 pass whatever the type.
                errorMsg = "Cashback only supported with Cash Benefit transactions";
                return false;
            }

            return true;
        }
        #endregion
    }
}
