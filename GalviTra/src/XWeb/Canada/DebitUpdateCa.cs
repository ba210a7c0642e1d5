/*
 * Sets the inherited debit update to Canada and CAD.
 */
using GalviTra.Helper;
using GalviTra.XWeb.Common;

namespace GalviTra.XWeb.Canada
{
    public class DebitUpdateCa : DebitUpdate
    {
        public DebitUpdateCa()
        {
            Country = Countries.Canada;
            Currency = Currencies.CAD;
        }
    }
}
