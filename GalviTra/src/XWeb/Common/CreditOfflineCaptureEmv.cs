/*
 * Adds receipt-only EMV data to an offline capture. The constructor creates EmvDataElements
 * flagged ReceiptOnly, and GetRequest appends its receipt request after all capture fields
 * whenever EmvData is not null. Validation adds nothing to the inherited checks.
 */
using GalviTra.Helper;

namespace GalviTra.XWeb.Common
{
    public abstract class CreditOfflineCaptureEmv : CreditOfflineCapture, IEmvTransaction
    {
        protected CreditOfflineCaptureEmv()
        {
            EmvData = new EmvDataElements();
            EmvData.ReceiptOnly = true;
            TranType = XWebTranType.CreditCaptureTransaction;
        }

        #region IEmvTransaction Members

        public EmvDataElements EmvData { get; set; }

        #endregion

        internal override string GetRequest()
        {
            var request = string.Empty;
            request += base.GetRequest();
            // EmvData is settable, and if it is set to null the capture request goes out without
            // the EMV receipt part.
            if (EmvData != null)
            {
                request += EmvData.GetReceiptRequest();
            }
            return request;
        }

        internal override bool ValidateRequest(out string errorMsg)
        {
            if (!base.ValidateRequest(out errorMsg))
            {
                return false;
            }


            return true;
        }
    }
}
