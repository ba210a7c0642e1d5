/*
 * Credit sale with EMV chip data. The constructor creates empty EMV elements and sets
 * SendFollowupTransaction. GetRequest appends the full EMV string with PIN data after the sale
 * request. ValidateRequest runs the sale checks first, then rejects a null EmvData or missing chip
 * fields with "Missing EMV data".
 */
using System.Text;
using Common.Utilities.CommonInterfaces;
using VelraLio.Transactions.Helper;

namespace VelraLio.Transactions.XWeb.Common
{
    abstract class CreditSaleEmv : CreditSale, IEmvTransaction
    {
        public EmvDataElements EmvData { get; set; }

        protected CreditSaleEmv(IProcessor processor) : base(processor)
        {
            EmvData = new EmvDataElements();
            SendFollowupTransaction = true;
        }
        
        internal override string GetRequest()
        {
            var builder = new StringBuilder();
            builder.Append(base.GetRequest());
            // A null EmvData adds nothing here, but such a request does not pass ValidateRequest.
            if(EmvData != null)
            {
                builder.Append(EmvData.GetFullRequestWithPinData());
            }
            return builder.ToString();
        }

        internal override bool ValidateRequest(out string errorMsg)
        {
            if(!base.ValidateRequest(out errorMsg))
                return false;

            if(EmvData == null || !EmvData.ValidateChipTransactionFields())
            {
                errorMsg = "Missing EMV data";
                return false;
            }

            return true;
        }
    }
}
