/*
 * Builds and validates a credit authorization request. ValidateRequest checks the transaction
 * type, the header fields and then each amount in order, stopping at the first failure and setting
 * errorMsg. GetRequest takes the purchase request from the base class and adds a receipt tip line
 * flag only when ShowTipLine is set.
 */
using VelraLio.Transactions.Helper;
using Common.Utilities.CommonInterfaces;

namespace VelraLio.Transactions.XWeb.Common
{
    abstract class CreditAuth : CreditCardPurchaseTransaction
    {
        /// <summary>
        /// When true, GetRequest adds the receipt tip line parameter with the value TRUE; when
        /// false, no tip line field is added.
        /// </summary>
        public bool ShowTipLine;

        protected CreditAuth(IProcessor processor) : base(processor)
        {
            TranType = XWebTranType.CreditAuthTransaction;
        }

        internal override bool ValidateRequest(out string errorMsg)
        {
            // Validation fails here only when both the transaction type and the function type are
            // unknown; if either one is set, it goes on to the next checks.
            if(TranType == XWebTranType.Unknown && FunctionType == XWebFunctionType.Unknown)
            {
                errorMsg = "Unknown transaction or function type.";
                return false;
            }

            if(!ValidHeaderFields(out errorMsg))
                return false;
            
            if(!TransactionValidate.IsValidAmount(Amount, true))
            {
                errorMsg = "Invalid Amount";
                return false;
            }

            double amt;
            // An optional amount that is null or empty passes. A value that is set must parse as a
            // double and be zero or more, so "0" passes while "-1" or "abc" fail.
            if(!string.IsNullOrEmpty(GratuityAmount) && (!double.TryParse(GratuityAmount, out amt) || amt < 0))
            {
                errorMsg = "Invalid GratuityAmount";
                return false;
            }

            if(!string.IsNullOrEmpty(TaxAmount) && (!double.TryParse(TaxAmount, out amt) || amt < 0))
            {
                errorMsg = "Invalid TaxAmount";
                return false;
            }

            // The IIAS amounts are checked as a purchase checks them, only for an IIAS auth.
            if(IiasTransaction)
            {
                if(!string.IsNullOrEmpty(IiasAuthorizedAmount) && (!double.TryParse(IiasAuthorizedAmount, out amt) || amt < 0))
                {
                    errorMsg = "Invalid FSA Authorized Amount";
                    return false;
                }

                if(!string.IsNullOrEmpty(IiasRxAmount) && (!double.TryParse(IiasRxAmount, out amt) || amt < 0))
                {
                    errorMsg = "Invalid FSA Rx Amount";
                    return false;
                }
            }

            return true;
        }

        internal override string GetRequest()
        {
            // The tip line is added after the full purchase request, so it follows all of the base
            // fields.
            var requestString = base.GetRequest();

            if(ShowTipLine)
                requestString += TransactionHelper.GetParamValue(XWebRequestFields.ReceiptTipLine, "TRUE");

            return requestString;
        }
    }
}
