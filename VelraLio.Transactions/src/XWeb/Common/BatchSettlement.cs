/*
 * Makes a batch transaction a settlement: the constructor sets the transaction type to batch and
 * the batch subtype to settlement.
 */
using Common.Utilities.CommonInterfaces;
using VelraLio.Transactions.Helper;

namespace VelraLio.Transactions.XWeb.Common
{
    abstract class BatchSettlement : BatchTransaction
    {
        protected BatchSettlement(IProcessor processor) : base(processor)
        {
            TranType = XWebTranType.BatchTransaction;
            BatchTransactionType = XWebBatchTransactionType.SETTLEMENT;
        }
    }
}
