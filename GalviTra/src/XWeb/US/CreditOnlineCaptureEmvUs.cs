/*
 * An EMV online credit capture preset to US country and USD currency; all request logic is
 * inherited.
 */
using GalviTra.Helper;
using GalviTra.XWeb.Common;

namespace GalviTra.XWeb.US
{
    public class CreditOnlineCaptureEmvUs : CreditOnlineCaptureEmv
    {
        public CreditOnlineCaptureEmvUs()
        {
            Country = Countries.Us;
            Currency = Currencies.USD;
        }
    }
}
