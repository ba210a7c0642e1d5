/*
 * An offline credit capture preset to US country and USD currency; all request logic is inherited.
 */
using GalviTra.Helper;
using GalviTra.XWeb.Common;

namespace GalviTra.XWeb.US
{
    public class CreditOfflineCaptureUs : CreditOfflineCapture
    {
        public CreditOfflineCaptureUs()
        {
            Country = Countries.Us;
            Currency = Currencies.USD;
        }
    }
}
