namespace GalviTra.XWeb.Functions
{
    using System.Text;
    using GalviTra.Helper;

    /// <summary>
    /// Class for generating an offline agreement.
    /// </summary>
    public class OfflineProcessignAgreement : FunctionBase
    {
        /// <summary>
        /// Is agreement accepted?
        /// </summary>
        public bool AgreementAccepted;

        /// <summary>
        /// The name of the employee issuing the agreement for the merchant.
        /// </summary>
        public string EmployeeName = string.Empty;

        /// <summary>
        /// The title of the employee issuing the agreement on behalf of the merchant.
        /// </summary>
        public string EmployeeTitle = string.Empty;

        /// <summary>
        /// Initializes a new instance of the <see cref="OfflineProcessignAgreement"/> class.
        /// </summary>
        public OfflineProcessignAgreement()
        {
            FunctionType = XWebFunctionType.OfflineProcessingAgreement;
        }

        /// <summary>
        /// Get XML-based reqwuest message.
        /// </summary>
        /// <returns>XML-based request message.</returns>
        internal override string GetRequest()
        {
            var request = new StringBuilder();
            // OfflineProcessingAgreement is the one function whose header still includes XWebID,
            // the credential and TerminalID.
            request.Append(GetHeader(XWebHeaderType.Function));
            // Acceptance is always sent, so a false value is sent as well.
            request.Append(TransactionHelper.GetParamValue(XWebRequestFields.AgreementAccepted, TransactionUtility.BoolToXWebStr(AgreementAccepted)));
            request.Append(TransactionHelper.GetParamValue(XWebRequestFields.EmployeeName, EmployeeName));
            request.Append(TransactionHelper.GetParamValue(XWebRequestFields.EmployeeTitle, EmployeeTitle));
            request.Append(TransactionHelper.GetParamValue(XWebRequestFields.UserID, UserId));

            return request.ToString();
        }
    }
}
