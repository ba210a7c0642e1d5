/*
 * Builds a US EMV debit sale correction, sent with the debit void type and with follow-up turned
 * on. GetRequest writes this class's device-encrypted data, encrypted data, bank account type, MAC
 * and POS sequence number first. The inherited void request follows, then the EMV data.
 * ValidateRequest applies the base void rules and the EMV chip-field check.
 */
using System.Text;
using GalviTra.Helper;
using GalviTra.XWeb.Common;

namespace GalviTra.XWeb.US
{
    public class DebitSaleCorrectionEmvUs : DebitVoid, IEmvTransaction
    {
        #region fields
        /// <summary>
        /// When the request is built, XWebTypeStrings.GetXWebTypeString turns this into its XWeb
        /// string.
        /// </summary>
        public XWebDebitAccountType BankAccountType;
        public string DeviceEncryptedData = string.Empty;
        public string XWebRsaEncryptedData = string.Empty;
        public string MessageAuthenticationCode = string.Empty;
        public string PosSequenceNumber = string.Empty;
        #endregion

        public DebitSaleCorrectionEmvUs()
            : base()
        {
            // The void type is set explicitly and SendFollowupTransaction is turned on, unlike the
            // US debit sale and return classes, which set it to false.
            TranType = XWebTranType.DebitVoidTransaction;
            EmvData = new EmvDataElements();

            // Set Currency and Country
            Country = Countries.Us;
            Currency = Currencies.USD;

            // FollowupTransaction for this transaction
            SendFollowupTransaction = true;
        }

        #region IEmvTransaction
        public EmvDataElements EmvData
        { get; set; }
        #endregion

        #region request
        internal override string GetRequest()
        {
            // The order shows in the output: these five fields are appended before
            // base.GetRequest, so they come before everything the inherited void request adds. The
            // five fields are sent as given, with no checks here.
            var sb = new StringBuilder();

            // DeviceEncryptedData
            sb.Append(TransactionHelper.GetParamValue(XWebRequestFields.DeviceEncryptedData, DeviceEncryptedData));

            // EncryptedPinData
            sb.Append(TransactionHelper.GetParamValue(XWebRequestFields.EncryptedData, XWebRsaEncryptedData));

            // BankAccountType (Checking, Savings, Unknown)
            sb.Append(TransactionHelper.GetParamValue(XWebRequestFields.BankAccountType, XWebTypeStrings.GetXWebTypeString(BankAccountType)));

            // MessageAuthenticationCode
            sb.Append(TransactionHelper.GetParamValue(XWebRequestFields.MessageAuthenticationCode, MessageAuthenticationCode));

            // PosSequenceNumber
            sb.Append(TransactionHelper.GetParamValue(XWebRequestFields.POSSequenceNumber, PosSequenceNumber));

            // Request
            sb.Append(base.GetRequest());

            // Add EMV Data
            if (EmvData != null)
            {
                sb.Append(EmvData.GetFullRequest());
            }

            return sb.ToString();
        }

        internal override bool ValidateRequest(out string errorMsg)
        {
            if (!base.ValidateRequest(out errorMsg))
            {
                return false;
            }
            else
            {
                if (EmvData == null || !EmvData.ValidateChipTransactionFields())
                {
                    // This overwrites any message from the base check; a null EmvData and failing
                    // chip fields give the same text.
                    errorMsg = "Missing EMV data";
                    return false;
                }
            }

            return true;
        }
        #endregion
    }
}
