/*
 * Debit update that carries EMV chip data. GetRequest appends the full EMV string, built for the
 * debit update type, after the update request. ValidateRequest adds a chip-field check after the
 * base update checks pass.
 */
using VelraLio.Transactions.Helper;
using VelraLio.Transactions.XWeb.Common;
using Common.Utilities.CommonInterfaces;

namespace VelraLio.Transactions.XWeb.Common
{
    abstract class DebitUpdateEmv : DebitUpdate, IEmvTransaction
    {
        public EmvDataElements EmvData { get; set; }

        protected DebitUpdateEmv(IProcessor processor) : base(processor)
        {
            EmvData = new EmvDataElements();
        }

        internal override string GetRequest()
        {
            var requestString = "";
            requestString += base.GetRequest();

            if(EmvData != null)
            {
                // Passes the debit update type, where the credit update passes its own type, so
                // the EMV string is built for this transaction.
                requestString += EmvData.GetFullRequest(XWebTranType.DebitUpdateTransaction);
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
