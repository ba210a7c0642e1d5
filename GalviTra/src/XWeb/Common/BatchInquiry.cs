/*
 * Fixes a batch transaction to the inquiry type so subclasses only set region details.
 */
using GalviTra.Helper;

namespace GalviTra.XWeb.Common
{
    public abstract class BatchInquiry : BatchTransaction
    {
        protected BatchInquiry()
        {
            TranType = XWebTranType.BatchTransaction;
            BatchTransactionType = XWebBatchTransactionType.INQUIRY;
        }
    }
}
