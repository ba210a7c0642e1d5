using GalviTra.Helper;

namespace GalviTra.XWeb.Common
{
    /// <summary>
    /// Credit Return transaction
    /// </summary>
    public abstract class CreditReturn : CreditCardBasedTransaction
    {
        /// <summary>
        /// Constructor
        /// </summary>
        protected CreditReturn()
        {
            TranType = XWebTranType.CreditReturnTransaction;
        }

        #region ITransactionSpecific Implementation

        /// <summary>
        /// Returns empty so no fallback field is sent for returns.
        /// </summary>
        protected override string GetFallback()
        {
            return string.Empty; // credit transactions don't have Fallback
        }

        #endregion
    }
}
