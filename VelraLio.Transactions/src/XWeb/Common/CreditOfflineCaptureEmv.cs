/*
 * Offline capture that carries EMV data only for the receipt. The constructor marks the EMV
 * elements as receipt-only. GetRequest appends the receipt EMV string after the capture request,
 * which already holds the approval code and tip line.
 */
using Common.Utilities.CommonInterfaces;
using VelraLio.Transactions.Helper;

namespace VelraLio.Transactions.XWeb.Common
{
    abstract class CreditOfflineCaptureEmv : CreditOfflineCapture, IEmvTransaction
    {
        public EmvDataElements EmvData { get; set; }

        protected CreditOfflineCaptureEmv(IProcessor processor) : base(processor)
        {
            EmvData = new EmvDataElements();
            EmvData.ReceiptOnly = true;
            // Sets the same capture type that the base constructor already set.
            TranType = XWebTranType.CreditCaptureTransaction;
        }

        internal override string GetRequest()
        {
            var requestString = "";
            requestString += base.GetRequest();

            if(EmvData != null)
            {
                requestString += EmvData.GetReceiptRequest();
            }

            return requestString;
        }

        internal override bool ValidateRequest(out string errorMsg)
        {
            if(!base.ValidateRequest(out errorMsg))
                return false;

            return true;
        }
    }
}
