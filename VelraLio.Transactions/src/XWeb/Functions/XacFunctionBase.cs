/*
 * FunctionBase is the shared base for XWeb function requests and adds a Password field to
 * TransactionBase. QueryUser is one such function. Its request holds the function header, user
 * credentials, application name, version and password, ReturnAuthKeys, and finally XWebID.
 */
using VelraLio.Transactions.Helper;
using VelraLio.Transactions.XWeb.Common;

namespace VelraLio.Transactions.XWeb.Functions
{
    internal abstract class FunctionBase : TransactionBase
    {
        /// <summary>
        /// Sent only by the subclasses that append it; GetSecurityQuestions and ResetPassword do
        /// not.
        /// </summary>
        public string Password;

        /// <summary>
        /// Sets no FunctionType; each subclass constructor sets its own.
        /// </summary>
        public FunctionBase(global::Common.Utilities.CommonInterfaces.IProcessor processor) : base(processor)
        {
        }
    }

    internal class QueryUser : FunctionBase
    {
        public string ApplicationName;
        public string ApplicationVersion;
        public string ApplicationPassword;
        /// <summary>
        /// Sent as a string; no bool conversion is applied here, unlike AgreementAccepted in
        /// OfflineProcessignAgreement.
        /// </summary>
        public string ReturnAuthKeys;

        public QueryUser(global::Common.Utilities.CommonInterfaces.IProcessor processor) : base(processor)
        {
            FunctionType = XWebFunctionType.QueryUser;
        }

        internal override string GetRequest()
        {
            var requestContent = new System.Text.StringBuilder();
            requestContent.Append(GetHeader(global::VelraLio.Transactions.Helper.XWebHeaderType.Function));

            requestContent.Append(TransactionHelper.GetParamValue(XWebRequestFields.UserID, UserId));
            requestContent.Append(TransactionHelper.GetParamValue(XWebRequestFields.Password, Password));

            requestContent.Append(TransactionHelper.GetParamValue(
                XWebRequestFields.ApplicationName, ApplicationName));
            requestContent.Append(TransactionHelper.GetParamValue(
                XWebRequestFields.ApplicationVersion, ApplicationVersion));
            requestContent.Append(TransactionHelper.GetParamValue(
                XWebRequestFields.ApplicationPassword, ApplicationPassword));
            requestContent.Append(TransactionHelper.GetParamValue(
                XWebRequestFields.ReturnAuthKeys, ReturnAuthKeys));

            // XWebID comes last, after the application fields.
            requestContent.Append(TransactionHelper.GetParamValue(XWebRequestFields.XWebID, XWebId));

            return requestContent.ToString();
        }
    }
}
