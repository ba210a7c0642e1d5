using GalviTra.Helper;
using GalviTra.XWeb.Common;

namespace GalviTra.XWeb.Canada
{
    /// <summary>
    /// Credit void transaction
    /// </summary>
    public class CreditVoidCa : CreditVoid
    {
        /// <summary>
        /// Create a credit void in Canada
        /// </summary>
        public CreditVoidCa()
        {
            // Runs after the CreditVoid constructor, so these values replace any it sets.
            Country = Countries.Canada;
            Currency = Currencies.CAD;
        }
    }
}
