/*
 * Presets country Us and currency USD for a CreditOfflineCaptureEmv; all other behavior is
 * inherited.
 */
using VelraLio.Transactions.Helper;

namespace VelraLio.Transactions.XWeb.US
{
    internal class CreditOfflineCaptureEmvUs : XWeb.Common.CreditOfflineCaptureEmv
    {
        public CreditOfflineCaptureEmvUs(global::Common.Utilities.CommonInterfaces.IProcessor processor) : base(processor)
        {
            Country = Countries.Us;
            Currency = Currencies.USD;
        }

    }
}
