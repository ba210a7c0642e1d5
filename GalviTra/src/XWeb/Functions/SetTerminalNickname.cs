/*
 * Builds the request for the function that sets a terminal nickname. GetRequest appends a function
 * header, then user ID, password, terminal ID and nickname, each formatted by
 * TransactionHelper.GetParamValue.
 */
using System.Text;

using GalviTra.Helper;

namespace GalviTra.XWeb.Functions
{
    public class SetTerminalNickname : FunctionBase
    {
        #region fields
        public string TerminalNickname;
        #endregion

        public SetTerminalNickname()
        {
            FunctionType = XWebFunctionType.SetTerminalNickname;
        }

        #region request
        internal override string GetRequest()
        {
            var sb = new StringBuilder();

            // Header
            sb.Append(GetHeader(XWebHeaderType.Function));

            // Common fields
            sb.Append(TransactionHelper.GetParamValue(XWebRequestFields.UserID, UserId));
            sb.Append(TransactionHelper.GetParamValue(XWebRequestFields.Password, Password));
            // The terminal ID from the base class goes ahead of the nickname; it is the only field
            // this request has that the company nickname request lacks.
            sb.Append(TransactionHelper.GetParamValue(XWebRequestFields.TerminalID, TerminalId));
            sb.Append(TransactionHelper.GetParamValue(XWebRequestFields.TerminalNickname, TerminalNickname));

            return sb.ToString();
        }
        #endregion
    }
}
