/*
 * Static helpers that share no state and compute each result from their arguments alone. They
 * cover string slicing, XML pretty-printing, splitting slash-parameter text, reading truth
 * strings, and adding money amounts held as strings.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Xml;

namespace VelraLio.XpressLink2.Helper
{
    internal static class Utility
    {
        #region String Helpers

        /// <summary>
        /// Returns the part of value before the first ordinal match of a. A null a, or an a that is
        /// absent, gives value unchanged. Example: "key=val".Before("=") gives "key".
        /// </summary>
        public static string Before(this string value, string a)
        {
            if (value == null) return null;
            if (a == null) return value;
            var posA = value.IndexOf(a, StringComparison.Ordinal);
            if (posA == -1) return value;
            return value.Substring(0, posA);
        }

        /// <summary>
        /// Returns the text after the first ordinal match of a. Unlike Before, an a that is absent
        /// gives "" rather than value, and so does a match that ends the string. Example:
        /// "key=val".After("=") gives "val".
        /// </summary>
        public static string After(this string value, string a)
        {
            if (value == null) return null;
            if (a == null) return value;
            var posA = value.IndexOf(a, StringComparison.Ordinal);
            if (posA == -1) return "";
            var adjustedPosA = posA + a.Length;
            if (adjustedPosA >= value.Length)
                return "";
            return value.Substring(adjustedPosA);
        }

        public static bool IsNullOrWhitespace(string value)
        {
            if (string.IsNullOrEmpty(value) || value.Trim() == "")
                return true;
            return false;
        }

        #endregion;

        #region XML Helpers

        /// <summary>
        /// Re-serializes the XML with indentation through an XmlTextWriter. Any parse or write
        /// failure returns null, and so does null input, since StringReader rejects it inside the
        /// try.
        /// </summary>
        public static string FormatXml(string inputXml)
        {
            string formattedXml;
            try
            {
                var document = new XmlDocument();
                // With a null resolver, loading does not fetch external DTDs or entities.
                document.XmlResolver = null;
                document.Load(new StringReader(inputXml));

                var sb = new StringBuilder();
                using (var writer = new XmlTextWriter(new StringWriter(sb)))
                {
                    writer.Formatting = Formatting.Indented;
                    document.Save(writer);
                    formattedXml = sb.ToString();
                }
            }
            catch
            {
                // Invalid XML
                formattedXml = null;
            }

            return formattedXml;
        }

        #endregion;

        #region XPIL Helpers

        /// <summary>
        /// Splits on spaces, tabs and line breaks outside double quotes, and drops the quote
        /// characters. Example: a "b c" d gives a, b c and d. A backslash is not copied, and a quote
        /// right after it is kept as text. line must not be null.
        /// </summary>
        public static List<string> SplitOnSpace(string line)
        {
            var chars = line.ToCharArray();
            var res = new List<string>();

            var inQuotes = false;
            var inQuoteChar = false;
            var val = "";
            foreach (var chr in chars)
            {
                // The closing test must come before the opening test. An unescaped quote inside a
                // group closes it; any other unescaped quote opens one.
                if (chr == '"' & inQuotes & !inQuoteChar)
                {
                    inQuotes = false;
                    continue;
                }

                if (chr == '"' & !inQuoteChar)
                {
                    inQuotes = true;
                    continue;
                }

                if (chr == '\\' & !inQuoteChar)
                {
                    inQuoteChar = true;
                    continue;
                }

                // Any character after a backslash clears the escape, so only that one character is
                // shielded.
                inQuoteChar = false;
                if (chr == ' ' || chr == '\t' || chr == '\n' || chr == '\r')
                {
                    // Whitespace inside quotes falls through to the append below, so it stays in
                    // the value.
                    if (!inQuotes)
                    {
                        if (!string.IsNullOrWhiteSpace(val))
                            res.Add(val.Trim());
                        val = "";
                        continue;
                    }
                }

                val += chr;
            }

            if (!string.IsNullOrWhiteSpace(val))
                res.Add(val.Trim());

            return res;
        }

        /// <summary>
        /// "T", "TRUE", "Y" and "YES" in any case, or exactly "1", give true. Null and every other
        /// string, such as "0" or "no", give false.
        /// </summary>
        public static bool StringToBool(string value)
        {
            if (value == null)
                return false;

            if (value.ToUpper() == "T" || value.ToUpper() == "TRUE" || 
                value.ToUpper() == "Y" || value.ToUpper() == "YES" || 
                value == "1")
                return true;

            return false;
        }
        public static string BoolToString(bool value)
        {
            if (value)
                return "True";
            return "False";
        }

        #endregion;

        /// <summary>
        /// Concatenates each byte's decimal value with no separator. Example: bytes 1, 23, 4 give
        /// "1234". Null or empty input gives "".
        /// </summary>
        public static string GetValue(byte[] bytes, int numchars)
        {
            if (bytes == null || bytes.Length == 0)
                return "";

            var result = new StringBuilder();
            for (var i = 0; i < bytes.Length; ++i)
            {
                result.Append(bytes[i].ToString(CultureInfo.InvariantCulture));
            }

            return result.ToString();
        }

        #region Money Helpers

        /// <summary>
        /// Adds nAmount as hundredths to a decimal amount string and formats the result with two
        /// decimals under the current culture. Example: "10.50" with 125 gives 10.5 + 1.25, which
        /// is "11.75". If amount does not parse, it is returned unchanged.
        /// </summary>
        public static string AddAmounts(string amount, int nAmount)
        {
            var tip = nAmount;
            try
            {
                amount = Convert.ToString(Convert.ToDouble(amount) + ((double)tip / 100));
                var formattedAmount = Convert.ToDouble(amount);
                return formattedAmount.ToString("F");
            }
            catch (Exception)
            {
                return amount;
            }
        }

        /// <summary>
        /// A null or empty amount counts as "0.00". Example: "2.5" and "" give "2.50". On a parse
        /// failure the first amount is returned after that substitution, so an empty amount1 with a
        /// bad amount2 gives "0.00".
        /// </summary>
        public static string AddAmounts(string amount1, string amount2)
        {
            try
            {
                if (string.IsNullOrEmpty(amount1))
                    amount1 = "0.00";
                if (string.IsNullOrEmpty(amount2))
                    amount2 = "0.00";
                var formattedAmount = Convert.ToDouble(Convert.ToString(Convert.ToDouble(amount1) + Convert.ToDouble(amount2)));
                return formattedAmount.ToString("F");
            }
            catch (Exception)
            {
                return amount1;
            }
        }

        #endregion;
    }
}
