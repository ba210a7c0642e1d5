/*
 * Builds a GetReceipt function request. It holds the function header, then device identification
 * (XWebID, terminal, auth key), then user credentials. Next come the transaction and receipt
 * selectors and the receipt layout options, and OrderID ends it. Every value is read from a field
 * when GetRequest runs, so callers set the fields first.
 */
using System.Text;
using VelraLio.Transactions.Helper;
using VelraLio.Transactions.XWeb.Common;

namespace VelraLio.Transactions.XWeb.Functions
{
    internal class GetReceipt : FunctionBase
    {
        public string TransactionId;
        public string ReceiptId;
        public string ReceiptFormat;
        public string ReceiptSignatureLine;
        public string ReceiptCopyLabel;
        public string ReceiptDuplicate;

        public GetReceipt(global::Common.Utilities.CommonInterfaces.IProcessor processor) : base(processor)
        {
            FunctionType = XWebFunctionType.GetReceipt;
        }

        /// <summary>
        /// Parameters are appended in a fixed order, and each GetParamValue result is joined with
        /// no separator added here.
        /// </summary>
        internal override string GetRequest()
        {
            var requestContent = new StringBuilder();
            requestContent.Append(GetHeader(global::VelraLio.Transactions.Helper.XWebHeaderType.Function));

            // Device Identification Fields
            requestContent.Append(TransactionHelper.GetParamValue(XWebRequestFields.XWebID, XWebId));
            requestContent.Append(TransactionHelper.GetParamValue(XWebRequestFields.TerminalID, TerminalId));
            requestContent.Append(TransactionHelper.GetParamValue(XWebRequestFields.AuthKey, AuthKey));

            // Add the User Credential fields

            requestContent.Append(TransactionHelper.GetParamValue(XWebRequestFields.UserID, UserId));
            requestContent.Append(TransactionHelper.GetParamValue(XWebRequestFields.Password, Password));

            requestContent.Append(TransactionHelper.GetParamValue(
                XWebRequestFields.TransactionID, TransactionId));

            requestContent.Append(TransactionHelper.GetParamValue(
                XWebRequestFields.ReceiptID, ReceiptId));

            // The value sent is what GetReceiptFormatForSpec returns for ReceiptFormat and
            // SpecVersion, not the raw field.
            requestContent.Append(TransactionHelper.GetParamValue(
                XWebRequestFields.ReceiptFormat,
                XWeb.Common.TransactionBase.GetReceiptFormatForSpec(ReceiptFormat, SpecVersion)));

            requestContent.Append(TransactionHelper.GetParamValue(
                XWebRequestFields.ReceiptSignatureLine, ReceiptSignatureLine));
            requestContent.Append(TransactionHelper.GetParamValue(
                XWebRequestFields.ReceiptCopyLabel, ReceiptCopyLabel));
            requestContent.Append(TransactionHelper.GetParamValue(
                XWebRequestFields.ReceiptDuplicate, ReceiptDuplicate));
            // OrderID is inherited; it is not one of this class's own fields.
            requestContent.Append(TransactionHelper.GetParamValue(
                XWebRequestFields.OrderID, OrderID));

            return requestContent.ToString();
        }
    }
}
