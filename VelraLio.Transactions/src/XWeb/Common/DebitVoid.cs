/*
 * Builds and validates a debit void. GetRequest builds the request directly from the full header
 * and this class's fields in a fixed order, adding a PNG signature format only when a signature
 * image is set. ValidateRequest runs the base checks, then requires a known reason code and a
 * non-blank transaction ID.
 */
using Common.Utilities.CommonInterfaces;
using VelraLio.Transactions.Helper;

namespace VelraLio.Transactions.XWeb.Common
{
    abstract class DebitVoid : TransactionBase
    {
        /// <summary>
        /// Nullable, so either flag can be left unset. The value goes to GetParamValue as it is,
        /// and that method decides how null is sent.
        /// </summary>
        public bool? ReceiptSignatureLine, ReceiptDuplicate;
        public string Amount = "";
        public string TransactionId = "";
        public string InvoiceNumber = "";
        public string UserDefined1 = "";
        public string UserDefined2 = "";
        public string UserDefined3 = "";
        public string DeviceId = "";
        /// <summary>
        /// Sent as given. When it is non-empty, the request declares its format as PNG.
        /// </summary>
        public string SignatureImage = "";
        public XWebReceiptFormat ReceiptFormat = XWebReceiptFormat.TEXT_AND_XML;
        public string ReceiptCopyLabel = "";
        /// <summary>
        /// Left at Unknown, this default makes ValidateRequest fail, so callers must set a reason.
        /// </summary>
        public XWebVoidReasonCode ReasonCode = XWebVoidReasonCode.Unknown;
        
        protected DebitVoid(IProcessor processor) : base(processor)
        {
            TranType = XWebTranType.DebitVoidTransaction;
        }

        internal override string GetRequest()
        {
            var requestString = "";
            requestString += GetHeader(XWebHeaderType.Full);
            requestString += TransactionHelper.GetParamValue(XWebRequestFields.TransactionID, TransactionId);
            requestString += TransactionHelper.GetParamValue(XWebRequestFields.InvoiceNumber, InvoiceNumber);
            requestString += TransactionHelper.GetParamValue(XWebRequestFields.UserDefined1, UserDefined1);
            requestString += TransactionHelper.GetParamValue(XWebRequestFields.UserDefined2, UserDefined2);
            requestString += TransactionHelper.GetParamValue(XWebRequestFields.UserDefined3, UserDefined3);
            requestString += TransactionHelper.GetParamValue(XWebRequestFields.DeviceID, DeviceId);

            // The image field is added even when empty; only the format field depends on it.
            requestString += TransactionHelper.GetParamValue(XWebRequestFields.SignatureImage, SignatureImage);
            if(!string.IsNullOrEmpty(SignatureImage))
            {
                requestString += TransactionHelper.GetParamValue(XWebRequestFields.SignatureFormat, "PNG");
            }

            // The receipt format enum name goes through GetReceiptFormatForSpec with SpecVersion,
            // which picks the string that is sent.
            requestString += TransactionHelper.GetParamValue(XWebRequestFields.ReceiptFormat, GetReceiptFormatForSpec(ReceiptFormat.ToString(), SpecVersion));
            requestString += TransactionHelper.GetParamValue(XWebRequestFields.ReceiptSignatureLine, ReceiptSignatureLine);
            requestString += TransactionHelper.GetParamValue(XWebRequestFields.ReceiptCopyLabel, ReceiptCopyLabel);
            requestString += TransactionHelper.GetParamValue(XWebRequestFields.ReceiptDuplicate, ReceiptDuplicate);
            requestString += TransactionHelper.GetParamValue(XWebRequestFields.ReasonCode, XWebTypeStrings.GetXWebTypeString(ReasonCode));

            return requestString;
        }

        internal override bool ValidateRequest(out string errorMsg)
        {
            if(!base.ValidateRequest(out errorMsg))
                return false;

            // Example: a void whose ReasonCode is still Unknown fails with "Invalid ReasonCode"
            // even when a TransactionId is set, because the reason check comes first.
            if(ReasonCode == XWebVoidReasonCode.Unknown)
            {
                errorMsg = "Invalid ReasonCode";
                return false;
            }

            // Unlike the credit void, a reference order ID cannot take the place of the
            // transaction ID here. Whitespace-only IDs are rejected.
            if(string.IsNullOrWhiteSpace(TransactionId))
            {
                errorMsg = "Invalid TransactionID";
                return false;
            }

            return true;
        }
    }
}
