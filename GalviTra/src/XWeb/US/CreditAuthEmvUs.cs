/*
 * An EMV credit authorization preset to US country and USD currency; all request logic is
 * inherited.
 */
using GalviTra.Helper;
using GalviTra.XWeb.Common;

namespace GalviTra.XWeb.US
{
    public class CreditAuthEmvUs : CreditAuthEmv
    {
        public CreditAuthEmvUs()
        {
            Country = Countries.Us;
            Currency = Currencies.USD;
        }
    }
}
