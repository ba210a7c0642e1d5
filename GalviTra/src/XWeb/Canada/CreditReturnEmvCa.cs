using GalviTra.Helper;
using GalviTra.XWeb.Common;

namespace GalviTra.XWeb.Canada
{
    /// <summary>
    /// Credit return emv transaction
    /// </summary>
    public class CreditReturnEmvCa : CreditReturnEmv
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public CreditReturnEmvCa()
        {
            // Runs after the CreditReturnEmv constructor, so these values replace any it sets.
            Country = Countries.Canada;
            Currency = Currencies.CAD;
        }
    }
}
