using Common.Utilities.Utilities;
using System;
using GalviTra.Properties;

namespace GalviTra.Helper
{
    internal class TransactionHelper
    {
        #region Friend Functions

        /// <summary>
        /// Gets the parameter value.
        /// </summary>
        /// <param name="field">The field.</param>
        /// <param name="value">The value.</param>
        /// <returns>String.</returns>
        public static string GetParamValue(string field, string value)
        {
            // An empty value or field name makes the parameter disappear. Whitespace-only values
            // are still sent.
            if (string.IsNullOrEmpty(value) || string.IsNullOrEmpty(field))
            {
                return string.Empty;
            }

            // Each parameter has the form "/Field:value " with a trailing space. The value is
            // escaped by StringUtilities, while the field name is only trimmed.
            return "/" + field.Trim() + ":" + StringUtilities.ConvertStringCharactersToCustomEscapeEncapsulate(value) + " ";
        }

        /// <summary>
        /// Gets the parameter value.
        /// </summary>
        /// <param name="field">The field.</param>
        /// <param name="value">The value.</param>
        /// <returns>String.</returns>
        public static string GetParamValue(XWebRequestFields field, string value)
        {
            // The enum member name becomes the wire name, so renaming a member changes the
            // request.
            return GetParamValue(field.ToString(), value);
        }

        /// <summary>
        /// Gets the parameter value.
        /// </summary>
        /// <param name="field">The field.</param>
        /// <param name="value">The value.</param>
        /// <returns>String.</returns>
        public static string GetParamValue(XWebRequestFields field, bool? value)
        {
            // A null value omits the parameter, while false is sent as FALSE.
            if (!value.HasValue)
            {
                return string.Empty;
            }

            return GetParamValue(field.ToString(), TransactionUtility.BoolToXWebStr(value.Value));
        }

        #endregion
    }

}
