/*
 * Fixes a batch transaction to the settlement type so subclasses only set region details.
 */
using GalviTra.Helper;

namespace GalviTra.XWeb.Common
{
	public abstract class BatchSettlement : BatchTransaction
    {
        protected BatchSettlement() 
        {
			TranType = XWebTranType.BatchTransaction;
			BatchTransactionType = XWebBatchTransactionType.SETTLEMENT;
        }
    }
}
