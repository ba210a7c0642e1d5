using GalviTra.Helper;
using GalviTra.XWeb.Common;

namespace GalviTra.XWeb.Canada
{
    /// <summary>
    /// Credit void transaction
    /// </summary>
    public class CreditVoidEmvCa : CreditVoidEmv
    {
        /// <summary>
        /// Create a credit void in Canada
        /// </summary>
        public CreditVoidEmvCa()
        {
            // Runs after the CreditVoidEmv constructor, so these values replace any it sets.
            Country = Countries.Canada;
            Currency = Currencies.CAD;
        }
    }
}
