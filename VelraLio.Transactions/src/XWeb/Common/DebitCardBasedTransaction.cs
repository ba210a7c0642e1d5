/*
 * Builds a debit card request from the card-based body followed by the PIN data block. Validation
 * forbids a REFERENCEORDERID on debit returns.
 */
#region

using Common.Utilities.CommonInterfaces;
using VelraLio.Transactions.Helper;

#endregion

namespace VelraLio.Transactions.XWeb.Common
{
    internal class DebitCardBasedTransaction : CardBasedTransaction
    {
        public string PinDataBlock = "";


        public DebitCardBasedTransaction(IProcessor processor) : base(processor)
        {
        }

        internal override string GetRequest()
        {
            // PinDataBlock is appended last, after the EMV and form factor fields.
            return base.GetRequest() + TransactionHelper.GetParamValue(XWebRequestFields.PinDataBlock, PinDataBlock);
        }
        
        internal override bool ValidateRequest(out string errorMsg)
        {
            if (!base.ValidateRequest(out errorMsg)) return false;
            // A whitespace-only ReferenceOrderID counts as absent here, so only a real value
            // blocks a debit return.
            if (TranType == XWebTranType.DebitReturnTransaction &&
                !string.IsNullOrWhiteSpace(ReferenceOrderID))
            {
                errorMsg = "REFERENCEORDERID cannot be sent with Debit Return transaction.";
                return false;
            }
            return true;
        }

    }
}
