using GalviTra.Helper;
using GalviTra.XWeb.Common;

namespace GalviTra.XWeb.Canada
{
    /// <summary>
    /// Credit sale emv transaction
    /// </summary>
    public class CreditSaleEmvCa : CreditSaleEmv
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public CreditSaleEmvCa()
        {
            // Runs after the CreditSaleEmv constructor, replacing any values it sets.
            Country = Countries.Canada;
            Currency = Currencies.CAD;
        }
    }
}
