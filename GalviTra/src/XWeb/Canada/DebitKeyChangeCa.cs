using GalviTra.Helper;
using GalviTra.XWeb.Common;

namespace GalviTra.XWeb.Canada
{
    /// <summary>
    /// Class to perform a Canadian Debit Key Change
    /// </summary>
    public class DebitKeyChangeCa : TransactionBase
    {
        /// <summary>
        /// Create a debit key change Canada
        /// </summary>
        public DebitKeyChangeCa()
        {
            base.TranType = XWebTranType.DebitKeyChange;
            Country = Countries.Canada;
            Currency = Currencies.CAD;
        }

        /// <summary>
        /// Only the full header is sent; no other parameters are appended for a key change.
        /// </summary>
        internal override string GetRequest()
        {
            return GetHeader(XWebHeaderType.Full);
        }
    }
}
