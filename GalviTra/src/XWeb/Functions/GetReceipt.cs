namespace GalviTra.XWeb.Functions
{
    using System.Text;
    using GalviTra.Helper;
    using GalviTra.XWeb.Common;

    /// <summary>
    /// Class for getting receipts.
    /// </summary>
    public class GetReceipt : FunctionBase
    {
        /// <summary>
        /// The transaction ID.
        /// </summary>
        public string TransactionId;

        /// <summary>
        /// The receiptID (otherwise defaults to 1)
        /// </summary>
        public string ReceiptId;

        /// <summary>
        /// The receiptFormat (TEXT if empty)
        /// </summary>
        public string ReceiptFormat;

        /// <summary>
        /// The receiptSignatureLine (optional)
        /// </summary>
        public string ReceiptSignatureLine;

        /// <summary>
        /// The receiptCopyLabel (optional)
        /// </summary>
        public string ReceiptCopyLabel;

        /// <summary>
        /// The receiptDuplicate (optional)
        /// </summary>
        public string ReceiptDuplicate;

        /// <summary>
        /// Initializes a new instance of the <see cref="GetReceipt"/> class.
        /// </summary>
        public GetReceipt()
        {
            FunctionType = XWebFunctionType.GetReceipt;
        }

        /// <summary>
        /// Returns the XML-based request format to be sent to the host for receipt capture.
        /// </summary>
        /// <returns>XML based request message.</returns>
        internal override string GetRequest()
        {
            var request = new StringBuilder();
            // The function header leaves out the credentials, so XWebID, TerminalID and AuthKey
            // are appended here.
            request.Append(GetHeader(XWebHeaderType.Function));
            request.Append(TransactionHelper.GetParamValue(XWebRequestFields.XWebID, XWebId));
            request.Append(TransactionHelper.GetParamValue(XWebRequestFields.TerminalID, TerminalId));
            // AuthKey is sent even when it is empty. OTK is never sent for this function, unlike
            // in transaction headers.
            request.Append(TransactionHelper.GetParamValue(XWebRequestFields.AuthKey, AuthKey));
            request.Append(TransactionHelper.GetParamValue(XWebRequestFields.UserID, UserId));
            request.Append(TransactionHelper.GetParamValue(XWebRequestFields.Password, Password));
            request.Append(TransactionHelper.GetParamValue(XWebRequestFields.TransactionID, TransactionId));
            request.Append(TransactionHelper.GetParamValue(XWebRequestFields.ReceiptID, ReceiptId));
            // Here the format is a plain string, not an enum, so null or empty becomes TEXT from
            // spec 3.4 on.
            request.Append(TransactionHelper.GetParamValue(XWebRequestFields.ReceiptFormat, GetReceiptFormatForSpec(ReceiptFormat, SpecVersion)));
            request.Append(TransactionHelper.GetParamValue(XWebRequestFields.ReceiptSignatureLine, ReceiptSignatureLine));
            request.Append(TransactionHelper.GetParamValue(XWebRequestFields.ReceiptCopyLabel, ReceiptCopyLabel));
            request.Append(TransactionHelper.GetParamValue(XWebRequestFields.ReceiptDuplicate, ReceiptDuplicate));

            return request.ToString();
        }
    }
}
