/*
 * Builds a SetTerminalNickname function request from the function header, UserID, Password,
 * TerminalID and TerminalNickname, in that order.
 */
using VelraLio.Transactions.Helper;
using VelraLio.Transactions.XWeb.Common;

namespace VelraLio.Transactions.XWeb.Functions
{
    internal class SetTerminalNickname : FunctionBase
    {
        public string TerminalNickname;

        public SetTerminalNickname(global::Common.Utilities.CommonInterfaces.IProcessor processor) : base(processor)
        {
            FunctionType = XWebFunctionType.SetTerminalNickname;
        }

        /// <summary>
        /// TerminalId is inherited and sent next to the new nickname. Only TerminalNickname belongs
        /// to this class.
        /// </summary>
        internal override string GetRequest()
        {
            var requestContent = new System.Text.StringBuilder();
            requestContent.Append(GetHeader(global::VelraLio.Transactions.Helper.XWebHeaderType.Function));

            requestContent.Append(TransactionHelper.GetParamValue(
                XWebRequestFields.UserID, UserId));
            requestContent.Append(TransactionHelper.GetParamValue(
                XWebRequestFields.Password, Password));
            requestContent.Append(TransactionHelper.GetParamValue(
                XWebRequestFields.TerminalID, TerminalId));
            requestContent.Append(TransactionHelper.GetParamValue(
                XWebRequestFields.TerminalNickname, TerminalNickname));


            return requestContent.ToString();
        }
    }
}
