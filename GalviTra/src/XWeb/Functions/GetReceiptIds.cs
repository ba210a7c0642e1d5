namespace GalviTra.XWeb.Functions
{
    using System.Text;
    using GalviTra.Helper;

    /// <summary>
    /// Class for getting receipt IDs.
    /// </summary>
    public class GetReceiptIds : FunctionBase
    {
        /// <summary>
        /// The transaction ID.
        /// </summary>
        public string TransactionId;

        /// <summary>
        /// Initializes a new instance of the <see cref="GetReceiptIds"/> class.
        /// </summary>
        public GetReceiptIds()
        {
            FunctionType = XWebFunctionType.GetReceiptIds;
        }

        /// <summary>
        /// Get XML-based reqwuest message.
        /// </summary>
        /// <returns>XML-based request message.</returns>
        internal override string GetRequest()
        {
            var request = new StringBuilder();
            request.Append(GetHeader(XWebHeaderType.Function));
            // The function header has no credentials, so they are added explicitly. OTK is not
            // among them.
            request.Append(TransactionHelper.GetParamValue(XWebRequestFields.XWebID, XWebId));
            request.Append(TransactionHelper.GetParamValue(XWebRequestFields.TerminalID, TerminalId));
            request.Append(TransactionHelper.GetParamValue(XWebRequestFields.AuthKey, AuthKey));
            request.Append(TransactionHelper.GetParamValue(XWebRequestFields.UserID, UserId));
            request.Append(TransactionHelper.GetParamValue(XWebRequestFields.Password, Password));
            // TransactionId is not validated, so a null or empty ID is still sent.
            request.Append(TransactionHelper.GetParamValue(XWebRequestFields.TransactionID, TransactionId));

            return request.ToString();
        }
    }
}
