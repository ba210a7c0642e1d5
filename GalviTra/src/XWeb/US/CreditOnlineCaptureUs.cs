/*
 * An online credit capture preset to US country and USD currency; all request logic is inherited.
 */
using GalviTra.Helper;
using GalviTra.XWeb.Common;

namespace GalviTra.XWeb.US
{
    public class CreditOnlineCaptureUs : CreditOnlineCapture
    {
        public CreditOnlineCaptureUs()
        {
            Country = Countries.Us;
            Currency = Currencies.USD;
        }
    }
}
