/*
 * Credit update that carries EMV chip data. GetRequest appends the full EMV string, built for the
 * credit update type, after the update request. ValidateRequest adds a chip-field check after the
 * base update checks.
 */
using VelraLio.Transactions.Helper;
using VelraLio.Transactions.XWeb.Common;
using Common.Utilities.CommonInterfaces;

namespace VelraLio.Transactions.XWeb.Common
{
    abstract class CreditUpdateEmv : CreditUpdate, IEmvTransaction
    {
        public EmvDataElements EmvData { get; set; }

        protected CreditUpdateEmv(IProcessor processor) : base(processor)
        {
            EmvData = new EmvDataElements();
        }

        internal override string GetRequest()
        {
            var requestString = "";
            requestString += base.GetRequest();

            if(EmvData != null)
            {
                // The type argument tells EmvDataElements which transaction the elements are built
                // for; the debit update passes its own type.
                requestString += EmvData.GetFullRequest(XWebTranType.CreditUpdateTransaction);
            }
            
            return requestString;
        }

        internal override bool ValidateRequest(out string errorMsg)
        {
            if(!base.ValidateRequest(out errorMsg))
                return false;

            if(EmvData == null || !EmvData.ValidateChipTransactionFields())
                return false;

            return true;
        }
    }
}
