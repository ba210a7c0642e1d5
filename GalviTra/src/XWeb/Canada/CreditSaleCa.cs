using GalviTra.Helper;
using GalviTra.XWeb.Common;

namespace GalviTra.XWeb.Canada
{
    /// <summary>
    /// Define a CreditSale transaction
    /// </summary>
    public class CreditSaleCa : CreditSale
    {
        /// <summary>
        /// Create a Credit Sale in Canada
        /// </summary>
        public CreditSaleCa()
        {
            // Runs after the CreditSale constructor, so these values replace any it sets.
            Country = Countries.Canada;
            Currency = Currencies.CAD;
        }
    }
}
