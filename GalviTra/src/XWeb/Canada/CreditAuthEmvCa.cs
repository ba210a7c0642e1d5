using GalviTra.Helper;
using GalviTra.XWeb.Common;

namespace GalviTra.XWeb.Canada
{
    /// <summary>
    /// Define a CreditAuthEmv transaction
    /// </summary>
    public class CreditAuthEmvCa : CreditAuthEmv
    {
        /// <summary>
        /// Create a credit auth for Canada
        /// </summary>
        public CreditAuthEmvCa()
        {
            // Runs after the CreditAuthEmv constructor, so these values replace any it sets.
            Country = Countries.Canada;
            Currency = Currencies.CAD;
        }
    }
}
