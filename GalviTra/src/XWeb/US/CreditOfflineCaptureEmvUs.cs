/*
 * An EMV offline credit capture preset to US country and USD currency; all request logic is
 * inherited.
 */
using GalviTra.Helper;
using GalviTra.XWeb.Common;

namespace GalviTra.XWeb.US
{
    public class CreditOfflineCaptureEmvUs : CreditOfflineCaptureEmv
    {
        public CreditOfflineCaptureEmvUs()
        {
            Country = Countries.Us;
            Currency = Currencies.USD;
        }
    }
}
