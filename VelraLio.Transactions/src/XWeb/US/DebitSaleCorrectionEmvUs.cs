/*
 * Builds an EMV debit sale correction, sent as a debit void. The request starts with the encrypted
 * card data, bank account type, message authentication code and POS sequence number, then appends
 * the DebitVoid request and finally the full EMV data. Validation adds a chip-field check after
 * the DebitVoid checks.
 */
namespace VelraLio.Transactions.XWeb.US
{
    using System.Text;
    using VelraLio.Transactions.Helper;
    using VelraLio.Transactions.XWeb.Common;
    using global::Common.Utilities.CommonInterfaces;

    internal class DebitSaleCorrectionEmvUs : DebitVoid, IEmvTransaction
    {
        /// <summary>
        /// Converted to its request string through XWebTypeStrings when GetRequest runs.
        /// </summary>
        public XWebDebitAccountType BankAccountType;
        public EmvDataElements EmvData { get; set; }
        public string DeviceEncryptedData = "";
        public string XWebRsaEncryptedData = "";

        public string MessageAuthenticationCode = "";
        public string PosSequenceNumber = "";

        public DebitSaleCorrectionEmvUs(IProcessor processor) : base(processor)
        {
            TranType = XWebTranType.DebitVoidTransaction;
            EmvData = new EmvDataElements();
            Country = Countries.Us;
            Currency = Currencies.USD;
            SendFollowupTransaction = true;
        }

        internal override string GetRequest()
        {
            var request = new StringBuilder();
            // These five fields are written before base.GetRequest, so they come ahead of whatever
            // the DebitVoid request begins with. They are passed to GetParamValue without any
            // emptiness check.
            request.Append(TransactionHelper.GetParamValue(XWebRequestFields.DeviceEncryptedData, DeviceEncryptedData));
            request.Append(TransactionHelper.GetParamValue(XWebRequestFields.EncryptedData, XWebRsaEncryptedData));

            request.Append(TransactionHelper.GetParamValue(XWebRequestFields.BankAccountType, XWebTypeStrings.GetXWebTypeString(BankAccountType)));

            request.Append(TransactionHelper.GetParamValue(XWebRequestFields.MessageAuthenticationCode, MessageAuthenticationCode));

            request.Append(TransactionHelper.GetParamValue(XWebRequestFields.POSSequenceNumber, PosSequenceNumber));

            request.Append(base.GetRequest());

            if (EmvData != null)
            {
                // GetFullRequest is used here, unlike the EMV debit sale, which asks for the form
                // with PIN data.
                request.Append(EmvData.GetFullRequest());
            }

            return request.ToString();
        }

        internal override bool ValidateRequest(out string errorMsg)
        {
            if (!base.ValidateRequest(out errorMsg))
            {
                return false;
            }

            // A null EmvData and incomplete chip fields both give the same "Missing EMV data"
            // message.
            if (EmvData == null || !EmvData.ValidateChipTransactionFields())
            {
                errorMsg = "Missing EMV data";
                return false;
            }

            return true;
        }
    }
}
