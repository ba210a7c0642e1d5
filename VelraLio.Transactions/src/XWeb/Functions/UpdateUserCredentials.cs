/*
 * Builds an UpdateUserCredentials function request. The current UserID and Password are followed
 * by the new password, security question ID and answer.
 */
using VelraLio.Transactions.Helper;
using VelraLio.Transactions.XWeb.Common;

namespace VelraLio.Transactions.XWeb.Functions
{
    internal class UpdateUserCredentials : FunctionBase
    {
        /// <summary>
        /// All three are strings sent as given. NewSecurityQuestionId is not converted to a number
        /// here.
        /// </summary>
        public string NewPassword;
        public string NewSecurityQuestionId;
        public string NewSecurityAnswer;

        public UpdateUserCredentials(global::Common.Utilities.CommonInterfaces.IProcessor processor) : base(processor)
        {
            FunctionType = XWebFunctionType.UpdateUserCredentials;
        }

        /// <summary>
        /// Current credentials come first and the new values after, each appended with
        /// GetParamValue in this fixed order.
        /// </summary>
        internal override string GetRequest()
        {
            var requestContent = new System.Text.StringBuilder();
            requestContent.Append(GetHeader(global::VelraLio.Transactions.Helper.XWebHeaderType.Function));

            // Add the User Credential fields
            requestContent.Append(TransactionHelper.GetParamValue(
                XWebRequestFields.UserID, UserId));
            requestContent.Append(TransactionHelper.GetParamValue(
                XWebRequestFields.Password, Password));
            requestContent.Append(TransactionHelper.GetParamValue(
                XWebRequestFields.NewPassword, NewPassword));
            requestContent.Append(TransactionHelper.GetParamValue(
                XWebRequestFields.NewSecurityQuestionID, NewSecurityQuestionId));
            requestContent.Append(TransactionHelper.GetParamValue(
                XWebRequestFields.NewSecurityAnswer, NewSecurityAnswer));

            return requestContent.ToString();
        }
    }
}
