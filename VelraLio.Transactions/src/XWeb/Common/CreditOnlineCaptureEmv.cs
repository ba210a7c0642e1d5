/*
 * Abstract EMV variant of the online capture that adds nothing to its request or validation.
 */
using Common.Utilities.CommonInterfaces;

namespace VelraLio.Transactions.XWeb.Common
{
    internal abstract class CreditOnlineCaptureEmv : CreditOnlineCapture
    {
        protected CreditOnlineCaptureEmv(IProcessor processor) : base(processor)
        {
        }
    }
}
