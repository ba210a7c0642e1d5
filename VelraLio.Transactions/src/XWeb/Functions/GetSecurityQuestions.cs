/*
 * Builds a GetSecurityQuestions function request carrying only the function header and UserID. No
 * password or device fields are added here.
 */
using VelraLio.Transactions.Helper;
using VelraLio.Transactions.XWeb.Common;

namespace VelraLio.Transactions.XWeb.Functions
{
    internal class GetSecurityQuestions : FunctionBase
    {
        public GetSecurityQuestions(global::Common.Utilities.CommonInterfaces.IProcessor processor) : base(processor)
        {
            FunctionType = XWebFunctionType.GetSecurityQuestions;
        }

        internal override string GetRequest()
        {
            var requestContent = new System.Text.StringBuilder();
            requestContent.Append(GetHeader(global::VelraLio.Transactions.Helper.XWebHeaderType.Function));

            requestContent.Append(TransactionHelper.GetParamValue(XWebRequestFields.UserID, UserId));

            return requestContent.ToString();
        }
    }
}
