/*
 * Abstract base that fixes a batch transaction to the INQUIRY sub-type, while request building and
 * validation come from BatchTransaction.
 */
#region

using Common.Utilities.CommonInterfaces;
using VelraLio.Transactions.Helper;

#endregion

namespace VelraLio.Transactions.XWeb.Common
{
    internal abstract class BatchInquiry : BatchTransaction
    {
        protected BatchInquiry(IProcessor processor) : base(processor)
        {
            TranType = XWebTranType.BatchTransaction;
            BatchTransactionType = XWebBatchTransactionType.INQUIRY;
        }
    }
}
