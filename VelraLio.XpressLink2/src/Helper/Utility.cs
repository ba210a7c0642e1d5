/*
 * Static helpers with no shared state: ordinal substring extraction around a marker, a
 * blank-string test, XML pretty-printing, splitting a command line with quotes and backslash
 * escapes, string and boolean conversion, joining byte values as digits, and adding amounts held
 * as strings. Most report bad input through null, empty or fallback returns; SplitOnSpace throws
 * on a null line.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Xml;

namespace VelraLio.XpressLink2.Helper
{
    static class Utility
    {
        /// <summary>
        /// Returns the text before the first ordinal match of a, e.g. "key=val".Before("=") is
        /// "key"; no match or a null a returns the whole value, and an empty a yields "".
        /// </summary>
        public static string Before(this string value, string a)
        {
            if (value == null)
                return null;

            if (a == null)
                return value;

            int posA = value.IndexOf(a, StringComparison.Ordinal);

            if (posA == -1)
                return value;

            return value.Substring(0, posA);
        }

        /// <summary>
        /// Returns the text after the first ordinal match of a, e.g. "key=val".After("=") is "val";
        /// no match, or a match at the very end, yields "", and a null a returns value unchanged.
        /// </summary>
        public static string After(this string value, string a)
        {
            if (value == null)
                return null;

            if (a == null)
                return value;

            int posA = value.IndexOf(a, StringComparison.Ordinal);

            if (posA == -1)
                return "";

            int adjustedPosA = posA + a.Length;

            if (adjustedPosA >= value.Length)
                return "";

            return value.Substring(adjustedPosA);
        }

        /// <summary>
        /// True for null, empty, or text that Trim reduces to nothing.
        /// </summary>
        public static bool IsNullOrWhitespace(string value)
        {
            if (String.IsNullOrEmpty(value) || value.Trim() == "")
                return true;
            return false;
        }

        /// <summary>
        /// Formats a XML file to be pretty
        /// </summary>
        /// <param name="inputXml">Non-format XML string</param>
        /// <returns>Formated XML string</returns>
        public static string FormatXml(string inputXml)
        {
            string formattedXml;

            try
            {
                XmlDocument document = new XmlDocument();
                // A null resolver stops the loader from fetching external DTDs or entities.
                document.XmlResolver = null;
                document.Load(new StringReader(inputXml));

                StringBuilder builder = new StringBuilder();
                using (XmlTextWriter writer = new XmlTextWriter(new StringWriter(builder)))
                {
                    writer.Formatting = Formatting.Indented;
                    document.Save(writer);

                    formattedXml = builder.ToString();
                }
            }
            catch
            {
                // Any parse or write error, including a null input, yields null instead of an
                // exception.
                formattedXml = null;
            }

            return formattedXml;
        }

        /// <summary>
        /// Splits xpress command line
        /// </summary>
        public static List<string> SplitOnSpace(string line)
        {
            // Whitespace outside quotes ends a token; quote characters are dropped and toggle
            // quoting, and a backslash is dropped while making the next character literal. Inside
            // quotes, a backslashed quote becomes a literal quote: a "b c" "say \"hi\"" gives a, b
            // c and say "hi". Outside quotes, an escaped space still splits.
            char[] parmChars = line.ToCharArray();
            List<string> cmdArgs = new List<string>();

            bool inQuote = false;
            bool inEscape = false;

            string tmpStr = "";

            foreach (char ch in parmChars)
            {
                //handle the quotes
                if ((ch == '"') && inQuote && !inEscape)
                {
                    inQuote = false;
                    continue;
                }

                if (ch == '"' && !(inQuote && inEscape))
                {
                    inQuote = true;
                    continue;
                }

                //handle the escape
                if (ch == '\\' && !inEscape)
                {
                    inEscape = true;
                    continue;
                }

                // Any character other than a backslash ends the escape, so it covers one character
                // only.
                inEscape = false;

                //Split on white-space if not quoting
                if (((ch == ' ') || (ch == '\t') || (ch == '\n') || (ch == '\r')) && !inQuote)
                {
                    // Tokens are trimmed and blank ones dropped, so an empty quoted argument
                    // produces nothing and spaces at the ends of a quoted token are lost.
                    if (!string.IsNullOrWhiteSpace(tmpStr))
                        cmdArgs.Add(tmpStr.Trim());

                    tmpStr = "";

                    continue;
                }

                tmpStr += ch.ToString();
            }

            // Flushes the last token, which has no trailing whitespace to end it.
            if (!string.IsNullOrWhiteSpace(tmpStr))
                cmdArgs.Add(tmpStr.Trim());

            return cmdArgs;
        }

        /// <summary>
        /// Converts string to equivalent bool.
        /// Anything that is "weird", return false
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static bool StringToBool(string value)
        {
            // Accepts T, TRUE, Y, YES and 1 in any case; null, padded text such as " yes" and
            // anything else give false.
            if (value == null)
                return false;

            if (value.ToUpper() == "T" ||
                value.ToUpper() == "TRUE" ||
                value.ToUpper() == "Y" ||
                value.ToUpper() == "YES" ||
                value.ToUpper() == "1")
                return true;

            return false;
        }

        public static string BoolToString(bool value)
        {
            if (value)
                return "True";
            else
                return "False";
        }

        /// <summary>
        /// Concatenates each byte's decimal value with no separator, e.g. {1, 23, 0} gives "1230";
        /// null or empty input gives "".
        /// </summary>
        public static string GetValue(byte[] bytes, int numchars)
        {
            if (bytes == null || bytes.Length == 0) return "";

            StringBuilder sb = new StringBuilder ();

            for (int cnt = 0; cnt < bytes.Length; cnt++) sb.Append (bytes[cnt].ToString (CultureInfo.InvariantCulture));

            return sb.ToString ();
        }

        /// <summary>
        /// Adds bonus amount to existing amount, returns as string
        /// </summary>
        /// <param name="amount">existing amount</param>
        /// <param name="nAmount">bonus amount</param>
        /// <returns>amount</returns>
        public static String AddAmounts(String amount, int nAmount)
        {
            // nAmount is in hundredths: "10.00" plus 250 is 10 + 2.5, returned as "12.50". Parsing
            // uses the current culture, and on any conversion error the original amount string is
            // returned.
            var Amount = Convert.ToDouble(nAmount);

            //single bonus amount
            try
            {
                amount = Convert.ToString(Convert.ToDouble(amount) + Amount / 100.0);
                double newAmt = Convert.ToDouble(amount);
                return newAmt.ToString("F");
            }
            catch (Exception)
            {
                return amount;
            }
        }

        public static String AddAmounts(String amount1, String amount2)
        {
            try
            {
                // Empty inputs count as zero, e.g. ("", "2.05") gives "2.05"; on a parse error
                // amount1 is returned, already replaced by "0.00" if it was empty.
                if (string.IsNullOrEmpty(amount1))
                    amount1 = "0.00";

                if (string.IsNullOrEmpty(amount2))
                    amount2 = "0.00";

                //single bonus amount
                var newAmt = Convert.ToDouble(Convert.ToString(Convert.ToDouble(amount1) + Convert.ToDouble(amount2)));
                return newAmt.ToString("F");
            }
            catch (Exception)
            {
                return amount1; //default value
            }
        }
    }
}
