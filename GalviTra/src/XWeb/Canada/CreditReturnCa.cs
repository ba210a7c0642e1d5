using GalviTra.Helper;
using GalviTra.XWeb.Common;

namespace GalviTra.XWeb.Canada
{
    /// <summary>
    /// Credit return transaction
    /// </summary>
    public class CreditReturnCa : CreditReturn
    {
        /// <summary>
        /// Create a credit return in Canada
        /// </summary>
        public CreditReturnCa()
        {
            // Runs after the CreditReturn constructor, so these values replace any it sets.
            Country = Countries.Canada;
            Currency = Currencies.CAD;
        }
    }
}
