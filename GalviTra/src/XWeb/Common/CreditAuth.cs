/*
 * Sets credit authorisation as the transaction type and replaces the inherited validation with its
 * own sequence. That sequence checks the type, the header fields and the amount. Then it checks
 * the optional tip and tax. For IIAS transactions only, it also checks the authorised and Rx
 * amounts. Each check stops at the first failure with its own message.
 */
using System;
using GalviTra.Helper;

namespace GalviTra.XWeb.Common
{
    public abstract class CreditAuth : CreditCardPurchaseTransaction
    {
        protected CreditAuth()
        {
            TranType = XWebTranType.CreditAuthTransaction;
        }

        /// <summary>
        /// base.ValidateRequest is not called. The type and header checks are repeated here, so
        /// checks added to the parent are not applied to auths.
        /// </summary>
        internal override bool ValidateRequest(out string errorMsg)
        {
            // Fails only when both the transaction type and the function type are Unknown.
            if (TranType == XWebTranType.Unknown && FunctionType == XWebFunctionType.Unknown)
            {
                errorMsg = "Unknown transaction or function type.";
                return false;
            }
            if (!ValidHeaderFields(out errorMsg))
            {
                return false;
            }
            // IsValidAmount is called with true here, while CardBasedTransaction passes false.
            if (!TransactionValidate.IsValidAmount(Amount, true))
            {
                errorMsg = "Invalid Amount";
                return false;
            }

            double dTest;

            // Optional amounts are accepted when empty. A non-empty value must parse as a double
            // and be at least 0, so "-1" or "abc" fail, while "0" passes.
            if (!String.IsNullOrEmpty(GratuityAmount))
            {
                if (!Double.TryParse(GratuityAmount, out dTest) || dTest < 0.0)
                {
                    errorMsg = "Invalid GratuityAmount";
                    return false;
                }
            }
            if (!String.IsNullOrEmpty(TaxAmount))
            {
                if (!Double.TryParse(TaxAmount, out dTest) || dTest < 0.0)
                {
                    errorMsg = "Invalid TaxAmount";
                    return false;
                }
            }
            // The IIAS amounts are checked as a purchase checks them, only for an IIAS auth.
            if (IiasTransaction)
            {
                if (!String.IsNullOrEmpty(IiasAuthorizedAmount))
                {
                    if (!Double.TryParse(IiasAuthorizedAmount, out dTest) || dTest < 0.0)
                    {
                        errorMsg = "Invalid FSA Authorized Amount";
                        return false;
                    }
                }
                if (!String.IsNullOrEmpty(IiasRxAmount))
                {
                    if (!Double.TryParse(IiasRxAmount, out dTest) || dTest < 0.0)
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
