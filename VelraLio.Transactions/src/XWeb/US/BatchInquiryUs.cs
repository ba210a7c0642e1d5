/*
 * A batch transaction preset in its constructor to the INQUIRY batch type; it adds nothing else.
 */
using VelraLio.Transactions.Helper;

namespace VelraLio.Transactions.XWeb.US
{
    internal class BatchInquiryUs : XWeb.Common.BatchTransaction
    {
        public BatchInquiryUs(global::Common.Utilities.CommonInterfaces.IProcessor processor) : base(processor)
        {
            TranType = XWebTranType.BatchTransaction;
            BatchTransactionType = XWebBatchTransactionType.INQUIRY;
        }
    }
}
