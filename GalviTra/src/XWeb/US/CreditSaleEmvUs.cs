/*
 * An EMV credit sale preset to US country and USD currency; all request logic is inherited.
 */
using GalviTra.Helper;
using GalviTra.XWeb.Common;

namespace GalviTra.XWeb.US
{
    public class CreditSaleEmvUs : CreditSaleEmv
    {
        public CreditSaleEmvUs()
        {
            Country = Countries.Us;
            Currency = Currencies.USD;
        }
    }
}
