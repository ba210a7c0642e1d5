using GalviTra.Helper;
using GalviTra.XWeb.Common;

namespace GalviTra.XWeb.Canada
{
    /// <summary>
    /// Credit online capture transaction
    /// </summary>
    public class CreditOnlineCaptureEmvCa : CreditOnlineCaptureEmv
    {
        /// <summary>
        /// Create a credit online capture emv in Canada
        /// </summary>
        public CreditOnlineCaptureEmvCa()
        {
            // Runs after the CreditOnlineCaptureEmv constructor, so these values replace any it
            // sets.
            Country = Countries.Canada;
            Currency = Currencies.CAD;
        }
    }
}
