/*
 * An EMV debit update preset to US country and USD currency; request building and checks come from
 * the base.
 */
using GalviTra.Helper;
using GalviTra.XWeb.Common;

namespace GalviTra.XWeb.US
{
    public class DebitUpdateEmvUs : DebitUpdateEmv
    {
        #region constructor
        public DebitUpdateEmvUs()
        {
            Country = Countries.Us;
            Currency = Currencies.USD;
        }
        #endregion
    }
}
