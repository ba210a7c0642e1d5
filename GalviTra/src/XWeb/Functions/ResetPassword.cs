namespace GalviTra.XWeb.Functions
{
    using System.Text;
    using GalviTra.Helper;

    /// <summary>
    /// Class for resetting the password.
    /// </summary>
    public class ResetPassword : FunctionBase
    {
        /// <summary>
        /// In answer to the security question.
        /// </summary>
        public string SecurityAnswer;

        /// <summary>
        /// Initializes a new instance of the <see cref="ResetPassword"/> class.
        /// </summary>
        public ResetPassword()
        {
            FunctionType = XWebFunctionType.ResetPassword;
        }

        /// <summary>
        /// Returns the XML-based function request format.
        /// </summary>
        /// <returns>The request in XML format.</returns>
        internal override string GetRequest()
        {
            var request = new StringBuilder();
            // Only UserID and the answer are sent. No new password or credentials go with them.
            request.Append(GetHeader(XWebHeaderType.Function));
            request.Append(TransactionHelper.GetParamValue(XWebRequestFields.UserID, UserId));
            request.Append(TransactionHelper.GetParamValue(XWebRequestFields.SecurityAnswer, SecurityAnswer));

            return request.ToString();
        }
    }
}
