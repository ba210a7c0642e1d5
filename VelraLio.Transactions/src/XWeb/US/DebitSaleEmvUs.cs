/*
 * EMV form of the US debit sale. The request is the DebitSaleUs request, with its US debit block
 * and amount fields, followed by the EMV data including PIN data.
 */
namespace VelraLio.Transactions.XWeb.US
{
    using System.Text;
    using VelraLio.Transactions.Helper;
    using VelraLio.Transactions.XWeb.Common;
    using global::Common.Utilities.CommonInterfaces;
    using global::Common.Utilities.Utilities;

    internal class DebitSaleEmvUs : DebitSaleUs, IEmvTransaction
    {
        public EmvDataElements EmvData { get; set; }

        public DebitSaleEmvUs(IProcessor processor) : base(processor)
        {
            // An EmvDataElements instance is created here, so EmvData is only null if a caller
            // clears it.
            SendFollowupTransaction = true;
            EmvData = new EmvDataElements();
            Country = Countries.Us;
            Currency = Currencies.USD;
        }

        internal override string GetRequest()
        {
            var request = new StringBuilder();
            request.Append(base.GetRequest());

            if (EmvData != null)
            {
                request.Append(EmvData.GetFullRequestWithPinData());
            }

            return request.ToString();
        }

        internal override bool ValidateRequest(out string errorMsg)
        {
            // The AID check runs before the base checks, so an unsupported card is reported even
            // when other fields are also invalid. An empty CardAid skips it.
            if (!string.IsNullOrEmpty(CardAid) && !CardDataUtilities.IsAidAllowedforDebitSale(CardAid))
            {
                errorMsg = "Card Not Supported for Debit Transactions.";
                return false;
            }

            if (!base.ValidateRequest(out errorMsg))
            {
                return false;
            }

            // A null EmvData and incomplete chip fields both give the same message, and both are
            // checked after every inherited debit sale check.
            if (EmvData == null || !EmvData.ValidateChipTransactionFields())
            {
                errorMsg = "Missing EMV data";
                return false;
            }

            return true;
        }
    }
}
