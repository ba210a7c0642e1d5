using GalviTra.Helper;
using GalviTra.XWeb.Common;

namespace GalviTra.XWeb.Canada
{
    /// <summary>
    /// Credit online capture transaction
    /// </summary>
    public class CreditOnlineCaptureCa : CreditOnlineCapture
    {
        /// <summary>
        /// Create a credit online capture in Canada
        /// </summary>
        public CreditOnlineCaptureCa()
        {
            // Runs after the CreditOnlineCapture constructor, so these values replace any it sets.
            Country = Countries.Canada;
            Currency = Currencies.CAD;
        }
    }
}
