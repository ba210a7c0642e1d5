/*
 * Debit return that carries EMV data only for the receipt. It builds on the debit card-based
 * request rather than on DebitReturn, appends the reference order ID and the receipt EMV string,
 * and sends no EMV fallback. The constructor sets SendFollowupTransaction and makes the EMV
 * elements receipt-only.
 */
using VelraLio.Transactions.Helper;
using VelraLio.Transactions.XWeb.Common;
using Common.Utilities.CommonInterfaces;

namespace VelraLio.Transactions.XWeb.Common
{
    abstract class DebitReturnEmv : DebitCardBasedTransaction, IEmvTransaction
    {
        public EmvDataElements EmvData { get; set; }

        public string TransactionId = "";

        protected DebitReturnEmv(IProcessor processor)
            : base(processor)
        {
            SendFollowupTransaction = true;
            EmvData = new EmvDataElements();
            EmvData.ReceiptOnly = true;
        }

        internal override string GetRequest()
        {
            var requestString = "";
            requestString += base.GetRequest();

            requestString += TransactionHelper.GetParamValue(XWebRequestFields.OrderID, ReferenceOrderID);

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
            // Runs only after the base debit checks pass. A null EmvData or invalid receipt fields
            // fail with "Invalid ICC Data".
            if(EmvData == null || !EmvData.ValidateReceiptOnlyFields())
            {
                errorMsg = "Invalid ICC Data";
                return false;
            }
            return true;
        }
        protected override string GetFallback()
        {
            return "";
        }
    }
}
