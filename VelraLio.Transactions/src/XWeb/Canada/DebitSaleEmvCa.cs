/*
 * Adds EMV chip data to the Canadian debit sale; validation runs the card's AID screen, then the
 * sale and Canadian debit checks, then the chip check, in that order.
 */
using System.Text;
using Common.Utilities.CommonInterfaces;
using VelraLio.Transactions.Helper;
using Common.Utilities.Utilities;

namespace VelraLio.Transactions.XWeb.Canada
{
    class DebitSaleEmvCa : DebitSaleCa, Common.IEmvTransaction
    {
        public EmvDataElements EmvData { get; set; }

        public DebitSaleEmvCa(IProcessor processor) : base(processor)
        {
            EmvData = new EmvDataElements();
            Country = Countries.Canada;
            Currency = Currencies.CAD;
        }

        internal override string GetRequest()
        {
            StringBuilder request = new StringBuilder();

            request.Append(base.GetRequest());
            
            // The chip tags follow the gratuity and cash-back fields written by DebitSaleCa.
            if (EmvData != null)
                request.Append(EmvData.GetFullRequest());

            return request.ToString();
        }

        internal override bool ValidateRequest(out string errorMsg)
        {
            // An empty CardAid skips this screen; otherwise a card whose AID is not allowed for
            // debit sale is refused before any other check.
            if (!string.IsNullOrEmpty(CardAid) && !CardDataUtilities.IsAidAllowedforDebitSale(CardAid))
            {
                errorMsg = "Card Not Supported for Debit Transactions.";
                return false;
            }

            if (!base.ValidateRequest(out errorMsg))
                return false;

            if (EmvData == null || !EmvData.ValidateChipTransactionFields())
            {
                errorMsg = "Missing EMV data";
                return false;
            }

            return true;
        }
    }
}
