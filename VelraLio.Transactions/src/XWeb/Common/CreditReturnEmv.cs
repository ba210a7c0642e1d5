/*
 * Credit return whose EMV data is used only for the receipt. The elements are created receipt-only
 * and GetRequest appends the receipt EMV string. After the base return checks pass,
 * ValidateRequest fails with "Invalid ICC Data" when EmvData is null or its receipt-only fields do
 * not validate.
 */
using Common.Utilities.CommonInterfaces;
using VelraLio.Transactions.Helper;

namespace VelraLio.Transactions.XWeb.Common
{
    abstract class CreditReturnEmv : CreditReturn, IEmvTransaction
    {
        public EmvDataElements EmvData { get; set; }

        protected CreditReturnEmv(IProcessor processor) : base(processor)
        {
            EmvData = new EmvDataElements();
            EmvData.ReceiptOnly = true;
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
            if(EmvData == null || !EmvData.ValidateReceiptOnlyFields())
            {
                errorMsg = "Invalid ICC Data";
                return false;
            }
            return true;
        }
    }
}
