namespace GalviTra.XWeb.Functions
{
    using System.Text;
    using GalviTra.Helper;

    /// <summary>
    /// Class for querying a user.
    /// </summary>
    public class QueryUser : FunctionBase
    {
        /// <summary>
        /// Application name registered with the XWeb gateway.
        /// </summary>
        public string ApplicationName;

        /// <summary>
        /// The application version.
        /// </summary>
        public string ApplicationVersion;

        /// <summary>
        /// Requires that the calling application be authorized by the XWeb gateway with this password.
        /// </summary>
        public string ApplicationPassword;

        /// <summary>
        /// When set to TRUE, the XWeb gateway will include the AuthKeys in the QueryUser response.
        /// </summary>
        public string ReturnAuthKeys;

        /// <summary>
        /// Initializes a new instance of the <see cref="QueryUser"/> class.
        /// </summary>
        public QueryUser()
        {
            FunctionType = XWebFunctionType.QueryUser;
        }

        /// <summary>
        /// Get XML-based reqwuest message.
        /// </summary>
        /// <returns>XML-based request message.</returns>
        internal override string GetRequest()
        {
            var request = new StringBuilder();
            // The function header has no credentials. XWebID is added at the end, after the
            // application fields.
            request.Append(GetHeader(XWebHeaderType.Function));
            request.Append(TransactionHelper.GetParamValue(XWebRequestFields.UserID, UserId));
            request.Append(TransactionHelper.GetParamValue(XWebRequestFields.Password, Password));
            request.Append(TransactionHelper.GetParamValue(XWebRequestFields.ApplicationName, ApplicationName));
            request.Append(TransactionHelper.GetParamValue(XWebRequestFields.ApplicationVersion, ApplicationVersion));
            request.Append(TransactionHelper.GetParamValue(XWebRequestFields.ApplicationPassword, ApplicationPassword));
            // ReturnAuthKeys is a string passed through as is. No TRUE or FALSE format is
            // enforced.
            request.Append(TransactionHelper.GetParamValue(XWebRequestFields.ReturnAuthKeys, ReturnAuthKeys));
            request.Append(TransactionHelper.GetParamValue(XWebRequestFields.XWebID, XWebId));

            return request.ToString();
        }
    }
}
