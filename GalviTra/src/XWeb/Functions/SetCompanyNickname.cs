/*
 * Builds the request for the function that sets a company nickname. The constructor sets the
 * function type, and GetRequest appends a function header, then the user ID, password and
 * nickname, each formatted by TransactionHelper.GetParamValue.
 */
using System.Text;

using GalviTra.Helper;

namespace GalviTra.XWeb.Functions
{
    public class SetCompanyNickname : FunctionBase
    {
        #region fields
        /// <summary>
        /// The caller sets this before GetRequest; it is sent as given and is not checked here.
        /// </summary>
        public string CompanyNickname;
        #endregion

        public SetCompanyNickname()
        {
            FunctionType = XWebFunctionType.SetCompanyNickname;
        }

        #region request
        internal override string GetRequest()
        {
            var sb = new StringBuilder();

            // Header
            sb.Append(GetHeader(XWebHeaderType.Function));

            // Common fields
            sb.Append(TransactionHelper.GetParamValue(XWebRequestFields.UserID, UserId));
            sb.Append(TransactionHelper.GetParamValue(XWebRequestFields.Password, Password));
            sb.Append(TransactionHelper.GetParamValue(XWebRequestFields.CompanyNickname, CompanyNickname));

            return sb.ToString();
        }
        #endregion
    }
}
