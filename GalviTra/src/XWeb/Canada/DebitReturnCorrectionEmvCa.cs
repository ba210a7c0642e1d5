/*
 * Builds and checks the request for a Canadian chip debit return correction, sent in CAD under the
 * debit void transaction type. GetRequest starts with the inherited DebitVoid request. It then
 * adds the EMV elements and the extra fields: encrypted card data, account type, message
 * authentication code and POS sequence number. ValidateRequest runs the inherited checks first and
 * stops at the first failure. Only then does it require EMV data that passes its chip-field check.
 */
using System.Text;
using Common.Utilities.Utilities;
using GalviTra.Helper;
using GalviTra.XWeb.Common;

namespace GalviTra.XWeb.Canada
{
    public class DebitReturnCorrectionEmvCa: DebitVoid, IEmvTransaction
    {
        public XWebDebitAccountType BankAccountType;
        public string DeviceEncryptedData = string.Empty;
        public string XWebRsaEncryptedData = string.Empty;
        public EmvDataElements EmvData { get; set; }

        public string MessageAuthenticationCode = string.Empty;
        public string PosSequenceNumber = string.Empty;

        public DebitReturnCorrectionEmvCa()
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
            sb.Append(base.GetRequest());
            if (EmvData != null)
            {
                sb.Append(EmvData.GetFullRequest());
            }

            sb.Append(TransactionHelper.GetParamValue(XWebRequestFields.DeviceEncryptedData, DeviceEncryptedData));
            sb.Append(TransactionHelper.GetParamValue(XWebRequestFields.EncryptedData, XWebRsaEncryptedData));
            // Nothing here assigns BankAccountType, so if the caller leaves it unset, the enum's
            // default value is converted and sent.
            sb.Append(TransactionHelper.GetParamValue(XWebRequestFields.BankAccountType, XWebTypeStrings.GetXWebTypeString(BankAccountType)));
            sb.Append(TransactionHelper.GetParamValue(XWebRequestFields.MessageAuthenticationCode, MessageAuthenticationCode));
            sb.Append(TransactionHelper.GetParamValue(XWebRequestFields.POSSequenceNumber, PosSequenceNumber));

            return sb.ToString();
        }

        internal override bool ValidateRequest(out string errorMsg)
        {
            // The base check fills errorMsg on failure, and that message is returned unchanged.
            if (!base.ValidateRequest(out errorMsg))
            {
                return false;
            }
            // GetRequest skips a null EmvData, but validation rejects it with "Missing EMV data".
            if (EmvData == null || !EmvData.ValidateChipTransactionFields())
            {
                errorMsg = "Missing EMV data";
                return false;
            }

            return true;
        }
    }
}
