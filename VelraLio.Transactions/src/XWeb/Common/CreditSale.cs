/*
 * Credit sale: the purchase transaction with its type set to credit sale, adding no fields or
 * checks.
 */
using Common.Utilities.CommonInterfaces;
using VelraLio.Transactions.Helper;

namespace VelraLio.Transactions.XWeb.Common
{
    class CreditSale : CreditCardPurchaseTransaction
    {
        protected CreditSale(IProcessor processor) : base(processor)
        {
            TranType = XWebTranType.CreditSaleTransaction;
        }
    }
}
