using GalviTra.Helper;
using GalviTra.XWeb.Common;

namespace GalviTra.XWeb.Canada
{
    /// <summary>
    /// Credit Update Transaction
    /// </summary>
    public class CreditUpdateEmvCa : CreditUpdateEmv
    {
        /// <summary>
        /// Create a Credit Update in Canada
        /// </summary>
        public CreditUpdateEmvCa()
        {
            // Runs after the CreditUpdateEmv constructor, so these values replace any it sets.
            Country = Countries.Canada;
            Currency = Currencies.CAD;
        }
    }
}
