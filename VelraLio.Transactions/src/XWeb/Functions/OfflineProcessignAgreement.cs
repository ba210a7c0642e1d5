/*
 * Builds the offline processing agreement function request. It holds the function header, the
 * acceptance flag, the employee name and title, and UserID.
 */
using VelraLio.Transactions.Helper;
using VelraLio.Transactions.XWeb.Common;

namespace VelraLio.Transactions.XWeb.Functions
{
    internal class OfflineProcessignAgreement : FunctionBase
    {
        /// <summary>
        /// Sent through TransactionUtility.BoolToXWebStr rather than as a .NET bool string. It
        /// defaults to false until set.
        /// </summary>
        public bool AgreementAccepted;
        /// <summary>
        /// Both start as empty strings rather than null, so an unset name or title reaches
        /// GetParamValue as "".
        /// </summary>
        public string EmployeeName = "";
        public string EmployeeTitle = "";

        public OfflineProcessignAgreement(global::Common.Utilities.CommonInterfaces.IProcessor processor) : base(processor)
        {
            FunctionType = XWebFunctionType.OfflineProcessingAgreement;
        }

        internal override string GetRequest()
        {
            var requestContent = new System.Text.StringBuilder();
            requestContent.Append(GetHeader(global::VelraLio.Transactions.Helper.XWebHeaderType.Function));

            // Add the Agreement fields

            requestContent.Append(TransactionHelper.GetParamValue(
                XWebRequestFields.AgreementAccepted, TransactionUtility.BoolToXWebStr(AgreementAccepted)));

            requestContent.Append(TransactionHelper.GetParamValue(
                XWebRequestFields.EmployeeName, EmployeeName));

            requestContent.Append(TransactionHelper.GetParamValue(
                XWebRequestFields.EmployeeTitle, EmployeeTitle));

            requestContent.Append(TransactionHelper.GetParamValue(
                XWebRequestFields.UserID, UserId));

            return requestContent.ToString();
        }
    }
}
