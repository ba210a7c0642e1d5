/*
 * Static helpers that prepare free-text transaction values for a request: they cut strings to
 * fixed maximum lengths, reformat amounts and dates, and turn null into an empty string so callers
 * can append the results without null checks.
 */
using System;

namespace VelraLio.Transactions.Helper
{
    internal static class TransactionFormat
    {
        public static string FormatAmount(string amount)
        {
            double value;
            // Parsing uses the current culture, so "12.5" becomes "12.50"; text that does not
            // parse yields an empty string.
            if (Double.TryParse(amount, out value))
                return value.ToString("F2");
            return "";
        }

        public static string FormatShippingDate(string text)
        {
            if (text == null)
                return "";
            // Text of six characters or fewer is returned unchanged; longer text is parsed as a
            // date and written as six digits in month, day, year order.
            if (text.Length > 6)
            {
                string formattedText;
                try
                {
                    var dt = DateTime.Parse(text);
                    formattedText = dt.ToString("MMddyy");
                }
                catch
                {
                    // When the text is not a date, its first six characters are kept as they
                    // stand.
                    formattedText = text.Substring(0, 6);
                }

                return formattedText;
            }
            else
            {
                return text;
            }
        }

        public static string FormatInvoiceNumber(string text)
        {
            return text == null ? "" : 
                (text.Length > 25) ? text.Substring(0, 25) : text;
        }

        public static string FormatPoNumber(string text)
        {
            return text == null ? "" : 
                (text.Length > 17) ? text.Substring(0, 17) : text;
        }

        /// <summary>
        /// Swaps the two halves of the first four characters, so "2712" becomes "1227"; characters
        /// after the fourth are dropped, and shorter text is returned unchanged.
        /// </summary>
        public static string YYMMToMMYY(string text)
        {
            if (text == null)
                return "";
            if (text.Length >= 4)
            {
                string year = text.Substring(0, 2);
                return text.Substring(2, 2) + year;
            }
            else
                return text;
        }

        public static string FormatAddress(string text)
        {
            return text == null ? "" : 
                (text.Length > 50) ? text.Substring(0, 50) : text;
        }
    }
}
