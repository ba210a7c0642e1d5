using GalviTra.Helper;
using GalviTra.XWeb.Common;

namespace GalviTra.XWeb.Canada
{
    /// <summary>
    /// Credit offline capture transaction
    /// </summary>
    public class CreditOfflineCaptureEmvCa : CreditOfflineCaptureEmv
    {
        /// <summary>
        /// Create a credit offline capture Emv in Canada
        /// </summary>
        public CreditOfflineCaptureEmvCa()
        {
            // Runs after the CreditOfflineCaptureEmv constructor, so these values replace any it
            // sets.
            Country = Countries.Canada;
            Currency = Currencies.CAD;
        }
    }
}
