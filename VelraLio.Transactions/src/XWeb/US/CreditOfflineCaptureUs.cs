/*
 * Presets country Us and currency USD for a CreditOfflineCapture; nothing else is overridden.
 */
using VelraLio.Transactions.Helper;

namespace VelraLio.Transactions.XWeb.US
{
    internal class CreditOfflineCaptureUs : XWeb.Common.CreditOfflineCapture
    {
        public CreditOfflineCaptureUs(global::Common.Utilities.CommonInterfaces.IProcessor processor) : base(processor)
        {
            Country = Countries.Us;
            Currency = Currencies.USD;
        }

    }
}
