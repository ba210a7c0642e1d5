/*
 * Builds and checks a Canadian debit sale request in CAD with a follow-up transaction flagged. The
 * inherited card-based request is extended with the tip amount and, in most cases, the cash-back
 * amount. The inherited validation runs first, then the two optional amounts are checked.
 */
using GalviTra.Helper;
using GalviTra.XWeb.Common;

namespace GalviTra.XWeb.Canada
{
    public class DebitSaleCa : DebitCardBasedTransactionCa
    {
        public string GratuityAmount = string.Empty;
        public string CashBackAmount = string.Empty;

        public DebitSaleCa()
        {
            TranType = XWebTranType.DebitSaleTransaction;
            Country = Countries.Canada;
            Currency = Currencies.CAD;
            SendFollowupTransaction = true;
        }

        internal override string GetRequest()
        {
            var request = string.Empty;
            request += base.GetRequest();
            request += TransactionHelper.GetParamValue(XWebRequestFields.GratuityAmount, GratuityAmount);
            // Only the exact text "0.00" suppresses the cash-back field: "0", "0.0" or an empty
            // string still go to GetParamValue.
            if (CashBackAmount != "0.00")
            {
                request += TransactionHelper.GetParamValue(XWebRequestFields.CashBackAmount, CashBackAmount);
            }
			
            return request;
        }

        internal override bool ValidateRequest(out string errorMsg)
        {
            if (!base.ValidateRequest(out errorMsg))
            {
                return false;
            }
            // A null or empty tip or cash-back amount skips the check and passes. Only non-empty
            // values must satisfy IsValidAmount.
            if (!string.IsNullOrEmpty(GratuityAmount) && !TransactionValidate.IsValidAmount(GratuityAmount, true))
            {
                errorMsg = "Invalid GratuityAmount";
                return false;
            }
            if (!string.IsNullOrEmpty(CashBackAmount) && !TransactionValidate.IsValidAmount(CashBackAmount, true))
            {
                errorMsg = "Invalid CashBackAmount";
                return false;
            }
            return true;
        }
    }
}
