using GalviTra.Helper;
using GalviTra.XWeb.Common;

namespace GalviTra.XWeb.Canada
{
    /// <summary>
    /// Credit offline capture transaction
    /// </summary>
    public class CreditOfflineCaptureCa : CreditOfflineCapture
    {
        /// <summary>
        /// Create a credit offline capture in Canada
        /// </summary>
        public CreditOfflineCaptureCa()
        {
            // Runs after the CreditOfflineCapture constructor, so these values replace any it
            // sets.
            Country = Countries.Canada;
            Currency = Currencies.CAD;
        }
    }
}
