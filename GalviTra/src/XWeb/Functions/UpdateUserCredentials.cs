/*
 * Builds the request for the function that updates a user's password and security question.
 * GetRequest appends a function header, then the current user ID and password, then the new
 * password, question ID and answer.
 */
using System.Text;

using GalviTra.Helper;

namespace GalviTra.XWeb.Functions
{
    public class UpdateUserCredentials : FunctionBase
    {
        #region fields
        public string NewPassword;
        public string NewSecurityQuestionId;
        public string NewSecurityAnswer;
        #endregion

        public UpdateUserCredentials()
        {
            FunctionType = XWebFunctionType.UpdateUserCredentials;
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
            // The three new values follow the current credentials in this order and are not
            // validated here.
            sb.Append(TransactionHelper.GetParamValue(XWebRequestFields.NewPassword, NewPassword));
            sb.Append(TransactionHelper.GetParamValue(XWebRequestFields.NewSecurityQuestionID, NewSecurityQuestionId));
            sb.Append(TransactionHelper.GetParamValue(XWebRequestFields.NewSecurityAnswer, NewSecurityAnswer));

            return sb.ToString();
        }
        #endregion
    }
}
