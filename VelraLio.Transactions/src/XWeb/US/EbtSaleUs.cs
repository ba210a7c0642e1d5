/*
 * US non-EMV EBT sale: the inherited EBT request, an optional cash back amount and the order ID.
 * Validation checks the PIN data, the cash back format, and that cash back is used only with the
 * cash benefit type.
 */
namespace VelraLio.Transactions.XWeb.US
{
    using VelraLio.Transactions.Helper;
    using VelraLio.Transactions.XWeb.Common;
    using global::Common.Utilities.CommonInterfaces;

    /// <summary>
    /// US EBT Non EMV Sale transaction
    /// </summary>
    internal class EbtSaleUs : EbtCardBasedTransactionUs
    {
        public string CashBackAmount = "";

        public EbtSaleUs(IProcessor processor) : base(processor)
        {
            TranType = XWebTranType.EBTSaleTransaction;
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
            string sRequest = "";
            sRequest += base.GetRequest();

            // Only the exact string "0.00" is skipped; an empty cash back is still passed to
            // GetParamValue.
            if (CashBackAmount != "0.00")
            {
                sRequest += TransactionHelper.GetParamValue(XWebRequestFields.CashBackAmount, CashBackAmount);
            }
            // The order ID comes after the cash back field.
            sRequest += TransactionHelper.GetParamValue(XWebRequestFields.OrderID, OrderID);
            return sRequest;
        }

        internal override bool ValidateRequest(out string errorMsg)
        {
            if (!base.ValidateRequest(out errorMsg))
            {
                return false;
            }
            
            // A null UsEbtData or a failed check replaces any detailed message with this fixed
            // text.
            if (UsEbtData == null || !UsEbtData.ValidateRequest(out errorMsg))
            {
                errorMsg = "No US EBT PIN Data";
                return false;
            }

            // An empty amount skips the format check. For example, "5.00" must pass IsValidAmount
            // here and then also needs CashBenefit in the next check.
            if (!string.IsNullOrEmpty(CashBackAmount) && !TransactionValidate.IsValidAmount(CashBackAmount, true))
            {
                errorMsg = "Invalid Cashback Amount";
                return false;
            }

            // A non-blank cash back other than "0.00", which GetRequest leaves out, needs the
            // cash benefit type.
            if (!string.IsNullOrWhiteSpace(CashBackAmount) && CashBackAmount != "0.00" && (EbtType != XWebEbtType.CashBenefit))
            {
                errorMsg = "Cashback only supported with Cash Benefit transactions";
                return false;
            }

            return true;
        }
    }
}
