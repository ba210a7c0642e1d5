using System;
using System.Collections.Generic;
using System.Text;
using System.Globalization;
using System.IO;
using System.Xml;

namespace VelraLio.XpressLink2.Helper
{
    internal static class Utility
    {
        /// <summary>
        /// Returns everything before the first occurrence of the search string
        /// </summary>
        /// <param name="value">The string to split</param>
        /// <param name="a">The string to search for</param>
        /// <returns></returns>
        public static string Before(this string value, string a)
        {
            if (value == null)
            {
                return null;
            }

            if (a == null)
            {
                return value;
            }

            // The search is ordinal, so matching is exact and case-sensitive. If the separator is
            // absent, the whole string is returned, unlike After, which returns empty.
            int posA = value.IndexOf(a, StringComparison.Ordinal);
            if (posA == -1)
            {
                return value;
            }
            return value.Substring(0, posA);
        }

        /// <summary>
        /// returns everything after the first occurrence of the search string
        /// </summary>
        /// <param name="value">The string to split</param>
        /// <param name="a">The string to search for</param>
        /// <returns></returns>
        public static string After(this string value, string a)
        {
            if (value == null)
            {
                return null;
            }

            if (a == null)
            {
                return value;
            }

            int posA = value.IndexOf(a, StringComparison.Ordinal);
            if (posA == -1)
            {
                return string.Empty;
            }
            int adjustedPosA = posA + a.Length;
            // If the separator ends the string, the result is empty; for "a:" with ":" the result
            // is "".
            if (adjustedPosA >= value.Length)
            {
                return string.Empty;
            }
            return value.Substring(adjustedPosA);
        }

        /// <summary>
        /// Provide .NET 3.5 functionality for this method so we can keep .NET 2.0 compatability
        /// </summary>
        /// <param name="value">The string to check</param>
        /// <returns></returns>
        public static bool IsNullOrWhitespace(string value)
        {
            // Null, empty and all-whitespace input all count as blank.
            if (string.IsNullOrEmpty(value) || value.Trim() == string.Empty)
            {
                return true;
            }
            return false;
        }

        ///<summary>
        ///            Formats the Xml string input with best possible indenting. Return null, if there is an exception.
        ///</summary>
        ///<param name="inputXml"></param>
        ///<returns></returns>
        public static string FormatXml(string inputXml)
        {
            string xmlString;
            
            try
            {
                var xDoc = new XmlDocument();
                // Any parse or write failure yields null, so callers logging the result may log
                // nothing for non-XML text.
                xDoc.Load(new StringReader(inputXml));
                var stringBuilder = new StringBuilder();

                using (var xmlTextWriter = new XmlTextWriter(new StringWriter(stringBuilder)))
                {
                    xmlTextWriter.Formatting = Formatting.Indented;
                    xDoc.Save(xmlTextWriter);
                    xmlString = stringBuilder.ToString();
                }
            }
            catch
            {
                xmlString = null;
            }

            return xmlString;
        }

        /// <summary>
        /// This splits a string on space. It will ignore spaces within quotes. Quotes can be escaped with a \
        /// </summary>
        /// <param name="line"></param>
        /// <returns></returns>
        public static List<string> SplitOnSpace(string line)
        {
            // A quote toggles quoting unless it directly follows a backslash. The backslash itself
            // is dropped and only an escaped quote is copied into a token. For example, a:"b
            // c" d gives two tokens, a:b c and d.
            var lineArray = line.ToCharArray();

            var returnList = new List<string>();
            var insideQuotes = false;
            var escapeBit = false;
            var workingStr = string.Empty;
            foreach (var t in lineArray)
            {
                // An escaped quote does not close quotes or open them; it is kept as text.
                if (t == '\"' && insideQuotes && !escapeBit)
                {       // quotes are closing
                    insideQuotes = false;
                }
                else if (t == '\"' && !escapeBit)
                {
                    insideQuotes = true;
                }
                else if (t == '\\' && !escapeBit)
                {
                    escapeBit = true;
                } 
                else
                {
                    escapeBit = false;
                    //if not in a quote, look for spaces, tabs, and linbe feeds. 
                    if (t == ' ' || t == '\t' || t == '\n' || t == '\r')
                    {
                        if (!insideQuotes)
                        {
                            // Runs of whitespace outside quotes produce no empty tokens, and each
                            // token is trimmed.
                            if (!IsNullOrWhitespace(workingStr))
                            {
                                returnList.Add(workingStr.Trim());
                            }
                            workingStr = string.Empty;
                            continue;
                        }
                    }
                    workingStr += t;
                }
            }
            if (!IsNullOrWhitespace(workingStr))
            {
                returnList.Add(workingStr.Trim());
            }
            return returnList;
        }

        /// <summary>
        /// Converts a string into a bool. Currently, there are no exceptions or formatting messages. Logical Y, T, Yes, True, or 1
        /// </summary>
        /// <param name="value">A string containing the bool to convert</param>
        /// <returns></returns>
        public static bool StringToBool(string value)
        {
            if (value == null)
            {
                return false;
            }
            // The comparison is culture-sensitive through ToUpper; any other text, including
            // empty, gives false.
            if (value.ToUpper() == "T" || value.ToUpper() == "TRUE" || value.ToUpper() == "Y" || value.ToUpper() == "YES" || value.ToUpper() == "1")
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Converts a bool into a string. Currently, there are no exceptions or formatting messages
        /// </summary>
        /// <param name="value">bool to convert</param>
        /// <returns></returns>
        public static string BoolToString(bool value)
        {
            return (value ? "True" : "False");
        }

        /// <summary>
        /// Converts an array of bytes into a string representing the value of each integer casted byte. Null, or empty sets will return an empty string.
        /// </summary>
        /// <param name="bytes">The set of bytes to convert</param>
        /// <param name="numchars">The number of output bytes</param>
        /// <returns></returns>
        public static string GetValue(byte[] bytes, int numchars)
        {
            if (bytes == null || bytes.Length == 0)
            {
                return String.Empty;
            }
            StringBuilder sb = new StringBuilder();
            // numchars is not used; every byte is written as its decimal value with no separator,
            // so {1, 23} gives "123".
            for (int i = 0; i < bytes.Length; i++)
            {
                sb.Append(bytes[i].ToString(CultureInfo.InvariantCulture));
            }
            return sb.ToString();
        }

        /// <summary>
        /// Adds an amount given in cents to a string amount, and returns the results as a string
        /// </summary>
        /// <param name="amount"></param>
        /// <param name="nAmount"></param>
        /// <returns></returns>
        public static string AddAmounts(string amount, int nAmount)
        {
            double add2 = nAmount;

            try
            {
                // nAmount is in cents, so "10.00" plus 250 gives "12.50". Parsing uses the current
                // culture, and on a parse failure the input string comes back unchanged.
                amount = Convert.ToString(Convert.ToDouble(amount) + (add2 / 100));
                double dAmount = Convert.ToDouble(amount);
                return dAmount.ToString("F");
            }
            catch (Exception)
            {
                return amount;
            }

        }

        /// <summary>
        /// Adds two string values as a decimal, and returns the results as a string
        /// </summary>
        /// <param name="amount1">First Amount</param>
        /// <param name="amount2">Second Amount</param>
        /// <returns></returns>
        public static string AddAmounts(string amount1, string amount2)
        {
            try
            {
                if (String.IsNullOrEmpty(amount1))
                {
                    amount1 = "0.00";
                }
                if (String.IsNullOrEmpty(amount2))
                {
                    amount2 = "0.00";
                }
                // Empty inputs count as zero, so "" plus "1.5" gives "1.50". On failure, amount1
                // is returned, already replaced by "0.00" if it was empty.
                string result = Convert.ToString(Convert.ToDouble(amount1) + Convert.ToDouble(amount2));
                double dAmount = Convert.ToDouble(result);
                return dAmount.ToString("F");
            }
            catch (Exception)
            {
                return amount1;
            }

        }
    }
}
