/*
 * Builds a SetCompanyNickname function request from the function header, UserID, Password and
 * CompanyNickname. The values are read from fields at call time.
 */
using VelraLio.Transactions.Helper;
using VelraLio.Transactions.XWeb.Common;

namespace VelraLio.Transactions.XWeb.Functions
{
    internal class SetCompanyNickname : FunctionBase
    {
        public string CompanyNickname;

        public SetCompanyNickname(global::Common.Utilities.CommonInterfaces.IProcessor processor) : base(processor)
        {
            FunctionType = XWebFunctionType.SetCompanyNickname;
        }

        /// <summary>
        /// Credentials come before the nickname. The credentials come from inherited fields: UserId
        /// from the transaction base and Password from FunctionBase.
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
                XWebRequestFields.CompanyNickname, CompanyNickname));

            return requestContent.ToString();
        }
    }
}
