/*
 * Adds purchase amounts to the credit-card request: gratuity, tax and, for IIAS sales, the
 * authorized and Rx amounts, each appended after the inherited fields. ValidateRequest runs the
 * base checks first. It then requires every supplied amount to parse as a non-negative number and
 * stops at the first failure with a field-specific message. The constructor sets the sale
 * transaction type, which subclasses may overwrite.
 */
using GalviTra.Helper;

namespace GalviTra.XWeb.Common
{
    public abstract class CreditCardPurchaseTransaction : CreditCardBasedTransaction
    {
        public string GratuityAmount = string.Empty;
        public string IiasAuthorizedAmount = string.Empty;
        public string IiasRxAmount = string.Empty;
        public bool IiasTransaction = false;
        public string TaxAmount = string.Empty;

        protected CreditCardPurchaseTransaction()
        {
            TranType = XWebTranType.CreditSaleTransaction;
        }

        internal override string GetRequest()
        {
            var request = base.GetRequest();

            // Only the literal strings "0.00" and "0" are treated as zero and skipped. A value
            // such as "5.25" is sent as is, and no other spellings are filtered here.
            if (GratuityAmount != "0.00" && GratuityAmount != "0")
            {
                request += TransactionHelper.GetParamValue(XWebRequestFields.GratuityAmount, GratuityAmount);
            }

            if (TaxAmount != "0.00" && TaxAmount != "0")
            {
                request += TransactionHelper.GetParamValue(XWebRequestFields.TaxAmount, TaxAmount);
            }

            // IIAS amounts are considered only under this flag, and the flag itself is sent as the
            // literal "TRUE".
            if (IiasTransaction)
            {
                request += TransactionHelper.GetParamValue(XWebRequestFields.IIASTransaction, "TRUE");
                if (IiasAuthorizedAmount != "0.00" && IiasAuthorizedAmount != "0")
                {
                    request += TransactionHelper.GetParamValue(XWebRequestFields.IIASAuthorizedAmount, IiasAuthorizedAmount);
                }

                if (IiasRxAmount != "0.00" && IiasRxAmount != "0")
                {
                    request += TransactionHelper.GetParamValue(XWebRequestFields.IIASRxAmount, IiasRxAmount);
                }
            }

            return request;
        }

        internal override bool ValidateRequest(out string errorMsg)
        {
            if (!base.ValidateRequest(out errorMsg))
            {
                return false;
            }

            // An empty amount is skipped. Otherwise double.TryParse must succeed under the current
            // culture and the value must be at least zero, so "-1" and "abc" both fail.
            if (!string.IsNullOrEmpty(GratuityAmount))
            {
                double amt;
                if (!double.TryParse(GratuityAmount, out amt) || amt < 0)
                {
                    errorMsg = "Invalid GratuityAmount";
                    return false;
                }
            }

            if (!string.IsNullOrEmpty(TaxAmount))
            {
                double amt;
                if (!double.TryParse(TaxAmount, out amt) || amt < 0)
                {
                    errorMsg = "Invalid TaxAmount";
                    return false;
                }
            }

            // IIAS amounts are checked only when IiasTransaction is set, mirroring GetRequest.
            if (IiasTransaction)
            {
                if (!string.IsNullOrEmpty(IiasAuthorizedAmount))
                {
                    double fsaAuthAmt;
                    if (!double.TryParse(IiasAuthorizedAmount, out fsaAuthAmt) || fsaAuthAmt < 0)
                    {
                        errorMsg = "Invalid FSA Authorized Amount";
                        return false;
                    }
                }

                if (!string.IsNullOrEmpty(IiasRxAmount))
                {
                    double iiasRxAmt;
                    if (!double.TryParse(IiasRxAmount, out iiasRxAmt) || iiasRxAmt < 0)
                    {
                        errorMsg = "Invalid FSA Rx Amount";
                        return false;
                    }
                }
            }

            return true;
        }
    }
}
