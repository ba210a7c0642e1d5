/*
 * Debit void that carries EMV chip data. The constructor sets chip track capability and creates
 * the EMV elements. GetRequest appends the full EMV string, using the overload without a
 * transaction type, after the void request. ValidateRequest rejects a null EmvData or missing chip
 * fields with "Missing EMV data" after the void checks pass.
 */
using System.Text;
using VelraLio.Transactions.Helper;
using VelraLio.Transactions.XWeb.Common;
using Common.Utilities.CommonInterfaces;

namespace VelraLio.Transactions.XWeb.Common
{
    abstract class DebitVoidEmv : DebitVoid, IEmvTransaction
    {
        public EmvDataElements EmvData { get; set; }

        public string EMVIssuerScriptResults = "";
        public string EMVIssuerApplicationData = "";
        public string EMVApplicationCryptogram = "";
        public string EMVCryptogramInformationData = "";
        public string EMVTerminalVerificationResults = "";
        public string EMVTransactionStastusInformation = "";

        protected DebitVoidEmv(IProcessor processor) : base(processor)
        {
            TrackCapabilities = XWebTrackCapabilities.CHIP;
            EmvData = new EmvDataElements();
        }

        internal override string GetRequest()
        {
            var builder = new StringBuilder();
            builder.Append(base.GetRequest());
            if(EmvData != null)
            {
                builder.Append(EmvData.GetFullRequest());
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
