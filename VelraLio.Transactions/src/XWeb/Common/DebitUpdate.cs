/*
 * Debit update: the update transaction with its type set to debit update, adding no fields or
 * checks.
 */
using Common.Utilities.CommonInterfaces;
using VelraLio.Transactions.Helper;

namespace VelraLio.Transactions.XWeb.Common
{
    abstract class DebitUpdate : UpdateTransaction
    {
        protected DebitUpdate(IProcessor processor) : base(processor)
        {
            TranType = XWebTranType.DebitUpdateTransaction;
        }
    }
}
