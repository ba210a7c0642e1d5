namespace GalviTra.XWeb.Functions
{
    using System.Text;
    using GalviTra.Helper;

    /// <summary>
    /// Class for getting security questions.
    /// </summary>
    public class GetSecurityQuestions : FunctionBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="GetSecurityQuestions"/> class.
        /// </summary>
        public GetSecurityQuestions()
        {
            FunctionType = XWebFunctionType.GetSecurityQuestions;
        }

        /// <summary>
        /// Get XML-based request message.
        /// </summary>
        /// <returns>XML-based request message.</returns>
        internal override string GetRequest()
        {
            var request = new StringBuilder();
            request.Append(GetHeader(XWebHeaderType.Function));
            // UserID is the only field this function sends beyond the function header.
            request.Append(TransactionHelper.GetParamValue(XWebRequestFields.UserID, UserId));
            return request.ToString();
        }
    }
}
