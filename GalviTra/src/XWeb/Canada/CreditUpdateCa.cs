using GalviTra.Helper;
using GalviTra.XWeb.Common;

namespace GalviTra.XWeb.Canada
{
    /// <summary>
    /// Credit Update Transaction
    /// </summary>
    public class CreditUpdateCa : CreditUpdate
    {
        /// <summary>
        /// Create a Credit Update in Canada
        /// </summary>
        public CreditUpdateCa()
        {
            // Runs after the CreditUpdate constructor, so these values replace any it sets.
            Country = Countries.Canada;
            Currency = Currencies.CAD;
        }
    }
}
