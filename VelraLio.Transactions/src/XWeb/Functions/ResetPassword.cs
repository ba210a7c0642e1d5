/*
 * Builds a ResetPassword function request from UserID and SecurityAnswer after the function
 * header. The inherited Password field is not sent.
 */
using VelraLio.Transactions.Helper;
using VelraLio.Transactions.XWeb.Common;

namespace VelraLio.Transactions.XWeb.Functions
{
    internal class ResetPassword : FunctionBase
    {
        /// <summary>
        /// Passed as given, with no trimming or case change here.
        /// </summary>
        public string SecurityAnswer;

        public ResetPassword(global::Common.Utilities.CommonInterfaces.IProcessor processor) : base(processor)
        {
            FunctionType = XWebFunctionType.ResetPassword;
        }

        internal override string GetRequest()
        {
            var requestContent = new System.Text.StringBuilder();
            requestContent.Append(GetHeader(global::VelraLio.Transactions.Helper.XWebHeaderType.Function));

            requestContent.Append(TransactionHelper.GetParamValue(
                XWebRequestFields.UserID, UserId));
            requestContent.Append(TransactionHelper.GetParamValue(
                XWebRequestFields.SecurityAnswer, SecurityAnswer));

            return requestContent.ToString();
        }
    }
}
