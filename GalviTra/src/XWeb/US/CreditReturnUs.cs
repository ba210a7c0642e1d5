/*
 * A credit return preset to US country and USD currency; all request logic is inherited.
 */
using GalviTra.Helper;
using GalviTra.XWeb.Common;

namespace GalviTra.XWeb.US
{
    public class CreditReturnUs : CreditReturn
    {
        public CreditReturnUs()
        {
            Country = Countries.Us;
            Currency = Currencies.USD;
        }
    }
}
