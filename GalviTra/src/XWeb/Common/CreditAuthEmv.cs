/*
 * Adds chip data to credit authorisation and flags a follow-up transaction. GetRequest appends the
 * EMV elements together with their PIN data after the auth request. ValidateRequest adds a
 * chip-field check after the auth checks.
 */
using System.Text;
using GalviTra.Helper;

namespace GalviTra.XWeb.Common
{
    public abstract class CreditAuthEmv : CreditAuth, IEmvTransaction
    {

        protected CreditAuthEmv()
        {
            EmvData = new EmvDataElements();
            SendFollowupTransaction = true;
        }

        public EmvDataElements EmvData { get; set; }

        internal override string GetRequest()
        {
            var sb = new StringBuilder();
            sb.Append(base.GetRequest());
            if (EmvData != null)
            {
                // Uses GetFullRequestWithPinData where the debit EMV classes call GetFullRequest.
                sb.Append(EmvData.GetFullRequestWithPinData());
            }

            return sb.ToString();
        }

        internal override bool ValidateRequest(out string errorMsg)
        {
            if (!base.ValidateRequest(out errorMsg))
            {
                return false;
            }
            if (EmvData == null || !EmvData.ValidateChipTransactionFields())
            {
                errorMsg = "Missing EMV data";
                return false;
            }
            return true;
        }
    }
}
