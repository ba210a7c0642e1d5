using GalviTra.Helper;
using GalviTra.XWeb.Common;

namespace GalviTra.XWeb.Canada
{
    /// <summary>
    /// Define a CreditAuth transaction
    /// </summary>
    public class CreditAuthCa : CreditAuth
    {
        /// <summary>
        /// Create a credit auth for Canada
        /// </summary>
        public CreditAuthCa()
        {
            // Runs after the CreditAuth constructor, so these values replace any it sets.
            Country = Countries.Canada;
            Currency = Currencies.CAD;
        }
    }
}
