/*
 * Builds the "/Field:value " tokens that make up a request string. A null or whitespace value or
 * field name yields an empty string, so optional fields drop out of the request.
 */
using Common.Utilities.Utilities;

namespace VelraLio.Transactions.Helper
{
    internal class TransactionHelper
    {
        public static string GetParamValue(string field, string value)
        {
            if (string.IsNullOrWhiteSpace(value) || string.IsNullOrWhiteSpace(field))
                return "";
            return "/" + field.Trim() + ":" + StringUtilities.ConvertStringCharactersToCustomEscapeEncapsulate(value) + " ";
        }

        public static string GetParamValue(XWebRequestFields field, string value)
        {
            return GetParamValue(field.ToString(), value);
        }

        public static string GetParamValue(XWebRequestFields field, bool? value)
        {
            if (value.HasValue == false)
                return "";
            // A null flag omits the field; otherwise the field is written as TRUE or FALSE.
            return GetParamValue(field.ToString(), TransactionUtility.BoolToXWebStr(value.Value));
        }
    }
}
