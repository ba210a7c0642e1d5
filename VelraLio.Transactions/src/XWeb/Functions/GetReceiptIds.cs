/*
 * Builds a GetReceiptIds function request from the function header, device identification, user
 * credentials and TransactionId. The leading fields come in the same order as in GetReceipt,
 * without its receipt options or OrderID.
 */
using System.Text;
using VelraLio.Transactions.Helper;
using VelraLio.Transactions.XWeb.Common;

namespace VelraLio.Transactions.XWeb.Functions
{
    internal class GetReceiptIds : FunctionBase
    {
        public string TransactionId;


        public GetReceiptIds(global::Common.Utilities.CommonInterfaces.IProcessor processor) : base(processor)
        {
            FunctionType = XWebFunctionType.GetReceiptIds;
        }

        /// <summary>
        /// TransactionId is the only field of this class that gets sent. Device and credential
        /// values come from inherited fields, read when the request is built.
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

            return requestContent.ToString();
        }
    }
}
