/*
 * Builds and checks the request for a Canadian chip debit sale correction, sent in CAD under the
 * debit void transaction type. GetRequest first writes its own fields: encrypted card data,
 * account type, message authentication code and POS sequence number. The inherited DebitVoid
 * request and the EMV elements follow. ValidateRequest runs the inherited checks and then requires
 * chip data that passes its field check.
 */
using System.Text;
using Common.Utilities.Utilities;
using GalviTra.Helper;
using GalviTra.XWeb.Common;

namespace GalviTra.XWeb.Canada
{
    public class DebitSaleCorrectionEmvCa: DebitVoid, IEmvTransaction
    {
        public XWebDebitAccountType BankAccountType;
        public string DeviceEncryptedData = string.Empty;
        public string XWebRsaEncryptedData = string.Empty;
        public EmvDataElements EmvData { get; set; }

        public string MessageAuthenticationCode = string.Empty;
        public string PosSequenceNumber = string.Empty;

        public DebitSaleCorrectionEmvCa()
        {
            TranType = XWebTranType.DebitVoidTransaction;
            EmvData = new EmvDataElements();
            Country = Countries.Canada;
            Currency = Currencies.CAD;
            SendFollowupTransaction = true;
        }

        internal override string GetRequest()
        {
            var sb = new StringBuilder();
            // These fields are placed ahead of base.GetRequest(), so the header and void fields
            // come after them in the string.
            sb.Append(TransactionHelper.GetParamValue(XWebRequestFields.DeviceEncryptedData, DeviceEncryptedData));
            sb.Append(TransactionHelper.GetParamValue(XWebRequestFields.EncryptedData, XWebRsaEncryptedData));
            sb.Append(TransactionHelper.GetParamValue(XWebRequestFields.BankAccountType, XWebTypeStrings.GetXWebTypeString(BankAccountType)));
            sb.Append(TransactionHelper.GetParamValue(XWebRequestFields.MessageAuthenticationCode, MessageAuthenticationCode));
            sb.Append(TransactionHelper.GetParamValue(XWebRequestFields.POSSequenceNumber, PosSequenceNumber));
            sb.Append(base.GetRequest());
            if (EmvData != null)
            {
                sb.Append(EmvData.GetFullRequest());
            }


            return sb.ToString();
        }

        /// <summary>
        /// Validation fails at the first problem: base fields first, then EMV data.
        /// </summary>
        internal override bool ValidateRequest(out string errorMsg)
        {
            if (!base.ValidateRequest(out errorMsg))
            {
                return false;
            }
            // A null EmvData is left out of GetRequest but fails validation here.
            if (EmvData == null || !EmvData.ValidateChipTransactionFields())
            {
                errorMsg = "Missing EMV data";
                return false;
            }

            return true;
        }
    }
}
