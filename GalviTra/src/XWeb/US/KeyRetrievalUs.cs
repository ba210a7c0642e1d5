/*
 * Builds a US EMV CA key retrieval request with no data fields. GetRequest returns only the
 * limited header, not the full header that DebitKeyChangeUs sends.
 */
using GalviTra.Helper;
using GalviTra.XWeb.Common;

namespace GalviTra.XWeb.US
{
    public class KeyRetrievalUs : TransactionBase
    {
        public KeyRetrievalUs()
            : base()
        {
            TranType = XWebTranType.EmvCAKeyRetrievalTransaction;

            Country = Countries.Us;
            Currency = Currencies.USD;
        }

        #region request
        internal override string GetRequest()
        {
            // No data fields required
            return GetHeader(XWebHeaderType.Limited);
        }
        #endregion
    }
}
