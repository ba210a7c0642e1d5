/*
 * A credit authorization preset to US country and USD currency; all request logic is inherited.
 */
using GalviTra.Helper;
using GalviTra.XWeb.Common;

namespace GalviTra.XWeb.US
{
    public class CreditAuthUs : CreditAuth
    {
        public CreditAuthUs()
        {
            Country = Countries.Us;
            Currency = Currencies.USD;
        }
    }
}
