using System;

namespace GalviTra.Helper
{
    /// <summary>
    /// Helpers that shorten or reorder field text before it goes into a request. A null argument
    /// gives an empty string, not an exception.
    /// </summary>
    public static class TransactionFormat
    {
        #region Formating Functions

        /// <summary>
        /// Formats the amount.
        /// </summary>
        /// <param name="amount">The amount.</param>
        /// <returns>String.</returns>
        public static string FormatAmount(string amount)
        {
            // Parsing and the "F" format both follow the current culture, which sets the decimal
            // separator and the digit count. Under en-US, "12.5" becomes "12.50" and "3.456"
            // becomes "3.46". Unparsable input gives an empty string.
            double _amount;

            if (double.TryParse(amount, out _amount))
            {
                return _amount.ToString("F");
            }

            return string.Empty;
        }

        /// <summary>
        /// Formats the shipping date.
        /// </summary>
        /// <param name="text">The text.</param>
        /// <returns>String.</returns>
        public static string FormatShippingDate(string text)
        {
            if (text == null)
            {
                return string.Empty;
            }

            // YYMMDD date, YYMM date is required to be accepted as without the day, so no formatting here
            if (text.Length > 6)
            {
                // Longer text is cut to its first six characters without checking that they form a
                // date.
                return text.Substring(0, 6);
            }

            return text;
        }

        /// <summary>
        /// Formats the invoice number.
        /// </summary>
        /// <param name="text">The text.</param>
        /// <returns>String.</returns>
        public static string FormatInvoiceNumber(string text)
        {
            if (text == null)
            {
                return string.Empty;
            }

            // Cut to 25 characters; shorter text is returned unchanged.
            if (text.Length > 25)
            {
                return text.Substring(0, 25);
            }

            return text;
        }

        /// <summary>
        /// Formats the po number.
        /// </summary>
        /// <param name="text">The text.</param>
        /// <returns>String.</returns>
        public static string FormatPoNumber(string text)
        {
            if (text == null)
            {
                return string.Empty;
            }

            // Cut to 17 characters; shorter text is returned unchanged.
            if (text.Length > 17)
            {
                return text.Substring(0, 17);
            }

            return text;
        }

        /// <summary>
        /// Converts YYMM to MMYY.
        /// </summary>
        /// <param name="text">The text.</param>
        /// <returns>String.</returns>
        public static string YYMMToMMYY(string text)
        {
            if (text == null)
            {
                return string.Empty;
            }

            // Swaps the first two character pairs, so "2512" becomes "1225". Characters after the
            // fourth are dropped, so "251231" also gives "1225". Shorter text is returned
            // unchanged.
            if (text.Length >= 4)
            {
                string _tempString;

                _tempString = text.Substring(0, 2);
                string _returnString = text.Substring(2, 2);
                _returnString += _tempString;
                return _returnString;
            }

            return text;
        }

        /// <summary>
        /// Formats the address.
        /// </summary>
        /// <param name="text">The text.</param>
        /// <returns>String.</returns>
        public static string FormatAddress(string text)
        {
            if (text == null)
            {
                return string.Empty;
            }

            // Cut to 50 characters; shorter text is returned unchanged.
            if (text.Length > 50)
            {
                return text.Substring(0, 50);
            }

            return text;
        }
        #endregion

    }
}
