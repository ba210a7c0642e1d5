using GalviTra.Helper;
using GalviTra.XWeb.Common;

namespace GalviTra.XWeb.US
{
    /// <summary>
    /// The country and currency are left unset here, so whatever the base class sets is used.
    /// </summary>
    public class CreditUpdateUs : CreditUpdate
    {
        public CreditUpdateUs()
        {
            // CreditUpdateUs does not have currency set because we cannot
            // reliably determine the currency of the original transaction being updated.
        }
    }
}
