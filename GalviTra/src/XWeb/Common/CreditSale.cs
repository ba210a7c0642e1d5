using GalviTra.Helper;

namespace GalviTra.XWeb.Common
{
    /// <summary>
    /// Credit Sale Transaction
    /// </summary>
    public class CreditSale : CreditCardPurchaseTransaction
    {
        /// <summary>
        /// Constructor
        /// </summary>
        protected CreditSale()
        {
            TranType = XWebTranType.CreditSaleTransaction;
        }
    }
}
