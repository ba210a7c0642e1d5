/*
 * Adds EMV chip data to a credit authorization. The constructor creates empty EMV elements and
 * sets SendFollowupTransaction. GetRequest appends the full EMV string with PIN data after the
 * auth request, and ValidateRequest runs the auth checks first and then requires the chip fields.
 */
using System.Text;
using VelraLio.Transactions.Helper;
using VelraLio.Transactions.XWeb.Common;
using Common.Utilities.CommonInterfaces;

namespace VelraLio.Transactions.XWeb.Common
{
    abstract class CreditAuthEmv : CreditAuth, IEmvTransaction
    {
        public EmvDataElements EmvData { get; set; }

        protected CreditAuthEmv(IProcessor processor) : base(processor)
        {
            EmvData = new EmvDataElements();
            SendFollowupTransaction = true;
        }
        
        internal override string GetRequest()
        {
            var builder = new StringBuilder();
            builder.Append(base.GetRequest());
            // A null EmvData is skipped here but fails ValidateRequest, so a request that passed
            // validation includes the EMV elements.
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
