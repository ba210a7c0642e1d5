/*
 * Extends the card-based credit request with optional gratuity, tax and Iias amounts, and defaults
 * the type to CreditSaleTransaction. Each amount is appended after the base body unless it is
 * literally "0.00" or "0". The Iias fields are considered only when IiasTransaction is set.
 * Validation checks that each non-empty amount parses as a non-negative number.
 */
using Common.Utilities.CommonInterfaces;
using VelraLio.Transactions.Helper;

namespace VelraLio.Transactions.XWeb.Common
{
    internal abstract class CreditCardPurchaseTransaction : CreditCardBasedTransaction
    {
        public bool IiasTransaction;
        public string GratuityAmount = "";
        public string TaxAmount = "";
        public string IiasAuthorizedAmount = "";
        public string IiasRxAmount = "";

        protected CreditCardPurchaseTransaction(IProcessor processor) : base(processor)
        {
            TranType = XWebTranType.CreditSaleTransaction;
        }

        internal override string GetRequest()
        {
            var request = base.GetRequest();
            
            // The comparison is on the exact text: "0.00" and "0" are left out, while "0.0" or an
            // empty string is still passed to GetParamValue.
            if (GratuityAmount != "0.00" && GratuityAmount != "0")
                request += TransactionHelper.GetParamValue(XWebRequestFields.GratuityAmount, GratuityAmount);

            if (TaxAmount != "0.00" && TaxAmount != "0")
                request += TransactionHelper.GetParamValue(XWebRequestFields.TaxAmount, TaxAmount);

            if (IiasTransaction)
            {
                // The flag is sent as the literal TRUE. When IiasTransaction is false, none of the
                // Iias fields are sent.
                request += TransactionHelper.GetParamValue(XWebRequestFields.IIASTransaction, "TRUE");

                if (IiasAuthorizedAmount != "0.00" && IiasAuthorizedAmount != "0")
                    request += TransactionHelper.GetParamValue(XWebRequestFields.IIASAuthorizedAmount,
                        IiasAuthorizedAmount);

                if (IiasRxAmount != "0.00" && IiasRxAmount != "0")
                    request += TransactionHelper.GetParamValue(XWebRequestFields.IIASRxAmount, IiasRxAmount);
            }
            
            
            return request;
            
        }

        internal override bool ValidateRequest(out string errorMsg)
        {
            if (!base.ValidateRequest(out errorMsg)) return false;
            // Empty amounts skip their check. A value such as "-1.50" or "abc" fails, because
            // double.TryParse parses under the current culture.
            double amount;
            if (!string.IsNullOrEmpty(GratuityAmount))
                if (!double.TryParse(GratuityAmount, out amount) || amount < 0)
                {
                    errorMsg = "Invalid GratuityAmount";
                    return false;
                }

            if (!string.IsNullOrEmpty(TaxAmount))
                if (!double.TryParse(TaxAmount, out amount) || amount < 0)
                {
                    errorMsg = "Invalid TaxAmount";
                    return false;
                }

            // Iias amounts are validated only for Iias transactions, the same condition under
            // which GetRequest sends them.
            if (IiasTransaction)
            {
                if (!string.IsNullOrEmpty(IiasAuthorizedAmount))
                    if (!double.TryParse(IiasAuthorizedAmount, out amount) || amount < 0)
                    {
                        errorMsg = "Invalid FSA Authorized Amount";
                        return false;
                    }

                if (!string.IsNullOrEmpty(IiasRxAmount))
                    if (!double.TryParse(IiasRxAmount, out amount) || amount < 0)
                    {
                        errorMsg = "Invalid FSA Rx Amount";
                        return false;
                    }
            }

            return true;
        }
    }
}
