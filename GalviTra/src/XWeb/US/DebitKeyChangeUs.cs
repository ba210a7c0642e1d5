/*
 * Builds a US debit key change request with no fields beyond the header. The constructor sets the
 * type, US and USD, and GetRequest returns only the full header.
 */
using GalviTra.Helper;
using GalviTra.XWeb.Common;

namespace GalviTra.XWeb.US
{
    public class DebitKeyChangeUs : TransactionBase
    {
        public DebitKeyChangeUs()
            : base()
        {
            TranType = XWebTranType.DebitKeyChange;

            Country = Countries.Us;
            Currency = Currencies.USD;
        }

        #region request
        internal override string GetRequest()
        {
            // no data
            return GetHeader(XWebHeaderType.Full);
        }
        #endregion
    }
}
