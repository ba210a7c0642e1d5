/*
 * Fixes a batch inquiry to Canada and CAD. Everything else it does comes from BatchInquiry.
 */
using GalviTra.Helper;
using GalviTra.XWeb.Common;

namespace GalviTra.XWeb.Canada
{
    public class BatchInquiryCa : BatchInquiry
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public BatchInquiryCa()
        {
            Country = Countries.Canada;
            Currency = Currencies.CAD;
        }
    }
}
