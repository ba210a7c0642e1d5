/*
 * A credit sale preset to US country and USD currency; all request logic is inherited.
 */
using GalviTra.Helper;
using GalviTra.XWeb.Common;

namespace GalviTra.XWeb.US
{
    public class CreditSaleUs : CreditSale
    {
        public CreditSaleUs()
        {
            Country = Countries.Us;
            Currency = Currencies.USD;
        }
    }
}
