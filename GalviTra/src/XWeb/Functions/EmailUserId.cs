namespace GalviTra.XWeb.Functions
{
    using System.Text;
    using GalviTra.Helper;

    /// <summary>
    /// Class for finding user id by email.
    /// </summary>
    public class EmailUserId : FunctionBase
    {
        /// <summary>
        /// The email address
        /// </summary>
        public string EmailAddress;

        /// <summary>
        /// Initializes a new instance of the <see cref="EmailUserId"/> class.
        /// </summary>
        public EmailUserId()
        {
            FunctionType = XWebFunctionType.EmailUserId;
        }

        /// <summary>
        /// Get XML-based request message
        /// </summary>
        /// <returns>XML-based reqquest message</returns>
        internal override string GetRequest()
        {
            var request = new StringBuilder();
            // The function header does not include credentials or UserID, so this request carries
            // only the function type and the email address.
            request.Append(GetHeader(XWebHeaderType.Function));
            request.Append(TransactionHelper.GetParamValue(XWebRequestFields.EmailAddress, EmailAddress));
            return request.ToString();
        }
    }
}
