/*
 * Extends the Canadian debit void with chip data. GetRequest takes the void request, appends the
 * EMV elements and then sends the EMV flag set to true. ValidateRequest adds a chip-field check
 * after the void checks for reason code and transaction ID.
 */
using System.Text;
using GalviTra.Helper;
using GalviTra.XWeb.Common;

namespace GalviTra.XWeb.Canada
{
    public class DebitVoidEmvCa : DebitVoidCa, IEmvTransaction
    {
        public string EMVIssuerScriptResults = string.Empty;
        public string EMVIssuerApplicationData = string.Empty;
        public string EMVApplicationCryptogram = string.Empty;
        public string EMVCryptogramInformationData = string.Empty;
        public string EMVTerminalVerificationResults = string.Empty;
        public string EMVTransactionStastusInformation = string.Empty;

        /// <summary>
        /// Set in the constructor but publicly settable, so it can become null before GetRequest
        /// runs.
        /// </summary>
        public EmvDataElements EmvData { get; set; }

        public DebitVoidEmvCa()
        {
            EmvData = new EmvDataElements();
			Country = Countries.Canada;
			Currency = Currencies.CAD;
        }

        internal override string GetRequest()
        {
            var sb = new StringBuilder();
            sb.Append(base.GetRequest());
            if (EmvData != null)
            {
                sb.Append(EmvData.GetFullRequest());
            }
            // The void request does not send the EMV flag itself. Setting it to true here marks
            // every request from this class as EMV, and the flag persists on the object after the
            // call.
            EMVTransaction = true;
            sb.Append(TransactionHelper.GetParamValue(XWebRequestFields.EMV, TransactionUtility.BoolToXWebStr(EMVTransaction)));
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
