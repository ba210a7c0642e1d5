/*
 * A batch transaction preset to the inquiry type; unlike the other US classes it sets no country
 * or currency.
 */
using GalviTra.Helper;
using GalviTra.XWeb.Common;

namespace GalviTra.XWeb.US
{
    public class BatchInquiryUs : BatchTransaction
    {
        public BatchInquiryUs()
        {
            TranType = XWebTranType.BatchTransaction;
            BatchTransactionType = XWebBatchTransactionType.INQUIRY;
        }
    }
}
