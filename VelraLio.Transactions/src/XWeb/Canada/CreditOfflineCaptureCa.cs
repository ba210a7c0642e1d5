/*
 * Sets the inherited offline capture to Canada and Canadian dollars in its constructor; request
 * building and validation stay in CreditOfflineCapture.
 */
using Common.Utilities.CommonInterfaces;
using VelraLio.Transactions.Helper;
using VelraLio.Transactions.XWeb.Common;

namespace VelraLio.Transactions.XWeb.Canada
{
    class CreditOfflineCaptureCa : CreditOfflineCapture
    {
        public CreditOfflineCaptureCa(IProcessor processor) : base(processor)
        {
            Country = Countries.Canada;
            Currency = Currencies.CAD;   
        }
    }
}
