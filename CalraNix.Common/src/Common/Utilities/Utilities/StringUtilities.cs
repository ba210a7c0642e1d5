/*
 * Static string helpers: substring and token search, a delimiter and qualifier aware tokenizer,
 * hex and raw byte conversions, format checks with regular expressions, text wrapping and
 * centering, and money amounts converted between text and pennies. Wrap and BreakLine feed Center,
 * SplitOnSpace is a one-row call into Split, and GetBytesFromHexString checks its input through
 * ValidateFormat with FormatConstants.Hex. The custom escape helpers pair with each other and with
 * SplitOnSpace, and BoolToStr pairs with StrToBool.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;

namespace Common.Utilities.Utilities
{
	[ComVisible(false)]
	public static class StringUtilities
	{
		/// <summary>
		/// Patterns for ValidateFormat; each is anchored with ^ and $, so the whole value must
		/// match.
		/// </summary>
		public class FormatConstants
		{
			public const string Hex = "^[0-9|A-F]+$";
			/// <summary>
			/// Six digits: day 01 to 31, month 01 to 12, then any two digits; days per month are
			/// not checked.
			/// </summary>
			public const string DdMmYy = @"^(0[1-9]|[12][0-9]|3[01])(0[1-9]|1[012])\d\d$";
			/// <summary>
			/// Accepts 0, the empty string and numbers without leading zeros, so 120 passes and 012
			/// fails; NumericLeftPadZero accepts the leading zeros.
			/// </summary>
			public const string Numeric = "^(([1-9]+[0-9]*)|0?)$";
			public const string NumericLeftPadZero = "^[0-9]+$";
			public const string Alpha = "^[A-Z|a-z]+$";
			public const string AlphaLeftPadSpace = @"^ *[A-Z|a-z]+$";
			public const string AlphaRightPadSpace = @"^[A-Z|a-z]+ *$";
			public const string AlphaRightNull = @"^[A-Z|a-z]+\0*$";
			public const string AlphaNumeric = "^[A-Z|a-z|0-9]+$";
		}

		public static int CharCount(string stringValue, char charValue)
		{
			var nTempCount = 0;
			foreach (var chr in stringValue)
			{
				if (chr == charValue)
					nTempCount++;
			}
			return nTempCount;
		}

		public static string Left(string str, int len)
		{
			// A len longer than str makes Substring throw, unlike Right, which returns the whole
			// string in that case.
			return (len < 0) ? String.Empty : str.Substring(0, len);
		}

		public static string Right(string str, int len)
		{
			return (len <= 0) ? String.Empty : str.Length >= len ? str.Substring(str.Length - len) : str;
		}

		/// <summary>
		/// Returns the index of the nCount-th occurrence of sToken, or -1. Example: "a,b,c" with
		/// "," and 2 finds 1, then 3, and returns 3. Because the search resumes one character on,
		/// overlapping matches count: "aaa" with "aa" and 2 gives 1. An nCount of 0 or less skips
		/// the loop and returns -1.
		/// </summary>
		public static int GetPos(string searchStr, string sToken, int nCount)
		{
			var pos = 0;
			for (var i = 0; i < nCount; i++)
			{
				// Adding 1 moves the search past the last match; a miss ends the search with -1.
				var found = searchStr.IndexOf(sToken, pos, StringComparison.Ordinal);
				if (found == -1)
					return -1;
				pos = found + 1;
			}
			return pos - 1;
		}

		/// <summary>
		/// Text strictly between the first startChar and the next endChar after it; empty when
		/// either is missing or nothing lies between. Example: "x[ab]y" with '[' and ']' gives
		/// "ab", and "x[]y" gives "".
		/// </summary>
		public static string Between(string searchStr, char startChar, char endChar)
		{
			var startPos = searchStr.IndexOf(startChar);
			if (startPos == -1)
				return String.Empty;

			var finalPos = searchStr.IndexOf(endChar, startPos + 1);
			if (startPos == -1 || finalPos == -1 || (startPos + 1 >= finalPos))
				return String.Empty;

			return searchStr.Substring(startPos + 1, finalPos - startPos - 1);
		}

		/// <summary>
		/// Like Between but keeps the delimiters: "x[ab]y" gives "[ab]", and an empty middle gives
		/// just the two delimiters, such as "[]".
		/// </summary>
		public static string Mid(string searchStr, char startChar, char endChar)
		{
			if (searchStr.IndexOf(startChar) < 0 || searchStr.IndexOf(endChar) < 0)
				return String.Empty;

			// When both delimiters are the same character it must occur at least twice; without
			// this check a lone delimiter would come back as a doubled pair.
			if (startChar == endChar && searchStr.IndexOf(startChar) == searchStr.LastIndexOf(endChar))
				return String.Empty;

			return startChar + Between(searchStr, startChar, endChar) + endChar;
		}

		/// <summary>
		/// Returns null, not an empty string, when there is no match; a match at index 0 gives an
		/// empty string.
		/// </summary>
		public static string Before(this string value, string matchString)
		{
			if (value == null) return null;
			if (matchString == null) return null;
			var index = value.IndexOf(matchString, StringComparison.Ordinal);
			return index == -1 ? null : value.Substring(0, index);
		}

		public static string After(this string value, string matchString)
		{
			if (value == null) return null;
			if (matchString == null) return null;
			var index = value.IndexOf(matchString, StringComparison.Ordinal);
			if (index == -1) return null;
			var startPos = index + matchString.Length;
			// A match that ends the string yields null rather than an empty string: "key=" after
			// "=" gives null.
			return startPos >= value.Length ? null : value.Substring(startPos);
		}

		/// <summary>
		/// The ToInternalString overloads format with the invariant culture, so the text does not
		/// change with the machine's regional settings.
		/// </summary>
		public static string ToInternalString(this char value)
		{
			return value.ToString(CultureInfo.InvariantCulture);
		}

		public static string ToInternalString(this Int32 value)
		{
			return value.ToString(CultureInfo.InvariantCulture);
		}

		public static string ToInternalString(this DateTime value)
		{
			return value.ToString(CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// Trim removes all leading and trailing whitespace, so a value of only tabs or line breaks
		/// also counts as blank.
		/// </summary>
		public static bool IsNullOrWhitespace(string value)
		{
			if (string.IsNullOrEmpty(value) || (value.Trim() == ""))
				return true;
			return false;
		}

		/// <summary>
		/// Splits on spaces, tabs and line breaks, keeping a double-quoted run as one token without
		/// its quotes: a "b c" d gives a, b c and d. Line breaks are column separators here and no
		/// row separators are passed, so Split returns at most one row.
		/// </summary>
		public static List<string>SplitOnSpace(string line)
		{
			if (string.IsNullOrEmpty(line))
				return new List<string>();

			var lines = Split(line, new[] {' ', '\t', '\n', '\r' }, null, '"', true, true);
			if (lines.Count == 0)
				return new List<string>();

			return lines[0];
		}

		/// <summary>
		/// Tokenizes text into rows and columns in one pass. The row and column delimiter sets must
		/// not share a character and neither may contain the qualifier, or an ArgumentException is
		/// thrown. Example with ',' and '\n': "a,b\nc" gives [[a, b], [c]]. Empty tokens are
		/// dropped by default, but each row delimiter adds its row even when it holds no tokens, so
		/// "a\n\nb" gives [[a], [], [b]].
		/// </summary>
		public static List<List<string>> Split(string text, char[] separator, char[] lineDelimiter, char textQualifier = '\0', bool trimTokens = true, bool excludeEmptyTokens = true)
		{
			if (String.IsNullOrEmpty(text))
			{
				return new List<List<string>>();
			}

			var columnSeps = new List<char>();
			var rowSeps = new List<char>();

			if (separator != null)
			{
				foreach (var chr in separator)
				{
					if (!columnSeps.Contains(chr))
					{
						columnSeps.Add(chr);
					}
				}
			}
			if (lineDelimiter != null)
			{
				foreach (var chr in lineDelimiter)
				{
					if (columnSeps.Contains(chr))
					{
						throw new ArgumentException("Cannot specify the same delimiter for lines and tokens within a line.");
					}

					if (!rowSeps.Contains(chr))
					{
						rowSeps.Add(chr);
					}
				}
			}

			if (columnSeps.Contains(textQualifier) || rowSeps.Contains(textQualifier))
			{
				throw new ArgumentException("Text qualifier cannot overlap with delimiters");
			}

			var chrArray = text.ToCharArray();
			var retList = new List<List<string>>();
			var tokens = new List<string>();

			var isQualified = false;
			var isEscaped = false;

			var tokenBuilder = new StringBuilder();
			foreach (var chr in chrArray)
			{
				// A qualifier toggles quoted mode and is never copied into a token; while quoted,
				// delimiters are kept as text.
				if (chr.Equals(textQualifier) && isQualified.Equals(true) && !isEscaped)
				{
					isQualified = false;
				}
				else if (chr.Equals(textQualifier) && !isEscaped)
				{
					isQualified = true;
				}
				else if (chr.Equals('\\') && !isEscaped)
				{
					// The backslash itself is dropped and makes a following qualifier or backslash
					// literal; before a column delimiter or an ordinary character it has no
					// further effect.
					isEscaped = true;
				}
				else if (rowSeps.Contains(chr) && !isQualified)
				{
					if (!IsNullOrWhitespace(tokenBuilder.ToString()) || !excludeEmptyTokens)
					{
						if (trimTokens)
							tokens.Add(tokenBuilder.ToString().Trim());
						else
							tokens.Add(tokenBuilder.ToString());
					}
					tokenBuilder = new StringBuilder();
					retList.Add(tokens);
					tokens = new List<string>();
				}
				else
				{
					// Every character that falls through to here, including an escaped qualifier
					// or backslash, clears the escape flag.
					isEscaped = false;

					if (columnSeps.Contains(chr) && !isQualified)
					{
						if (!IsNullOrWhitespace(tokenBuilder.ToString()) || !excludeEmptyTokens)
						{
							if (trimTokens)
								tokens.Add(tokenBuilder.ToString().Trim());
							else
								tokens.Add(tokenBuilder.ToString());
						}
						tokenBuilder = new StringBuilder();
					}
					else
					{
						tokenBuilder.Append(chr);
					}
				}
			}

			// Flushes the last token and row when the text does not end with a row delimiter;
			// after a trailing delimiter nothing is left, so no extra row is added unless empty
			// tokens are kept.
			if (!IsNullOrWhitespace(tokenBuilder.ToString()) || !excludeEmptyTokens)
			{
				if (trimTokens)
					tokens.Add(tokenBuilder.ToString().Trim());
				else
					tokens.Add(tokenBuilder.ToString());

				retList.Add(tokens);
			} else if (tokens.Count > 0)
			{
				retList.Add(tokens);
			}

			return retList;
		}

		/// <summary>
		/// The value with every character but the last (or, with fromEnd false, the first)
		/// visibleCount replaced by maskChar; null gives an empty string.
		/// </summary>
		public static string Mask(Common.Utilities.Security.Data.SensitiveString value, int visibleCount, bool fromEnd, char maskChar)
		{
			// Example: "123456" with 4, fromEnd true and '*' gives "**3456"; a visibleCount above
			// the length shows everything and a negative one masks everything.
			var text = value?.ToString() ?? "";
			var shown = Math.Min(Math.Max(visibleCount, 0), text.Length);
			return fromEnd
				? new string(maskChar, text.Length - shown) + text.Substring(text.Length - shown)
				: text.Substring(0, shown) + new string(maskChar, text.Length - shown);
		}

		public static bool StringToBool(string value)
		{
			if (value == null) {return false;}
			// Upper-cased before comparing, so "yes", "y" and "true" all count; any other text,
			// including "0", gives false.
			if (value.ToUpper() == "T" || value.ToUpper() == "TRUE" || value.ToUpper() == "Y" || value.ToUpper() == "YES" || value.ToUpper() == "1") { return true; }
			return false;
		}

		public static string CleanseNonHex(string input)
		{
			var concatenate = string.Empty;
			// Upper-cases first, then keeps only 0-9 and A-F: "0x1f-g" gives "01F".
			var charInput = input.ToUpper().ToCharArray();
			var output =
				charInput.Where(
					c =>
						('A' <= c && c <= 'F') ||
						('0' <= c && c <= '9'))
					.Aggregate(concatenate, (current, c) => current + c);

			return output;
		}

		public static string GetString(byte[] bytes)
		{
			// Two upper-case hex digits per byte with no separator: {0x0A, 0xFF} gives "0AFF".
			// Unlike GetHexString, a null array throws instead of giving an empty string.
			var hex = bytes.Aggregate(string.Empty, (current, t) => current + t.ToString("X2"));
			return hex;
		}

		public static string GetHexString(byte[] bytes)
		{
			if (bytes == null || bytes.Length == 0)
				return "";

			var sb = new StringBuilder();
			for (var i = 0; i < bytes.Length; i++)
			{
				// PadLeft keeps single-digit values two characters wide, so 0x0A becomes "0A".
				sb.Append(bytes[i].ToString("X").PadLeft(2, '0'));
			}

			return sb.ToString();
		}

		public static byte[] GetBytesFromHexString(string value)
		{
			// The Hex pattern is upper-case only and needs at least one character, so lower-case
			// or empty input gives null.
			if (value == null || !ValidateFormat(value, true, FormatConstants.Hex))
				return null;

			// An odd length gets a leading zero so the digits pair up from the right: "ABC"
			// becomes "0ABC" and gives {0x0A, 0xBC}.
			if (value.Length%2 != 0)
				value = "0" + value;

			var bytes = new byte[value.Length/2];
			for (var i = 0; i < bytes.Length; i++)
			{
				bytes[i] = byte.Parse(value.Substring(i*2, 2), NumberStyles.AllowHexSpecifier);
			}

			return bytes;
		}

		/// <summary>
		/// Keeps only the low byte of each character, so it round-trips with GetBytesAsCharString
		/// only for characters up to 0xFF.
		/// </summary>
		public static byte[] GetRawBytesFromString(string value)
		{
			if (string.IsNullOrEmpty(value))
				return null;

			var bytes = new byte[value.Length];
			for (var idx = 0; idx < value.Length; idx++)
			{
				bytes[idx] = (byte)value[idx];
			}

			return bytes;
		}

		public static string GetBytesAsCharString(byte[] buffer)
		{
			if (buffer == null)
				return "";

			var data = new char[buffer.Length];
			for (var idx = 0; idx < buffer.Length; idx++)
			{
				data[idx] = (char)buffer[idx];
			}

			return new string(data);
		}

		/// <summary>
		/// Only null with required set fails; any non-null value, even an empty one, passes.
		/// </summary>
		public static bool ValidateFormat(string value, bool required)
		{
			if (value == null)
			{
				if (required)
				{ return false;}
			}
			return true;
		}

		/// <summary>
		/// A null value passes when not required; the pattern is applied only to non-null values,
		/// and a null pattern skips the check.
		/// </summary>
		public static bool ValidateFormat(string value, bool required, string expectedFormat)
		{
			if (value == null)
			{
				if (required)
					return false;
			}

			if (value != null && expectedFormat != null && !Regex.IsMatch(value, expectedFormat))
				return false;

			return true;
		}

		/// <summary>
		/// Exact-length check, with requiredLength as both minimum and maximum: "1234" with
		/// NumericLeftPadZero and 4 passes, "123" fails.
		/// </summary>
		public static bool ValidateFormat(string value, bool required, string expectedFormat, int requiredLength)
		{
			return ValidateFormat(value, required, expectedFormat, requiredLength, requiredLength);
		}

		/// <summary>
		/// Unlike the three-argument overload, an empty string is treated like null: it fails when
		/// required and passes otherwise. Both length bounds are inclusive.
		/// </summary>
		public static bool ValidateFormat(string value, bool required, string expectedFormat, int minLen, int maxLen)
		{
			if (required && string.IsNullOrEmpty(value))
				return false;

			if (!required && string.IsNullOrEmpty(value))
				return true;

			if (expectedFormat != null && !Regex.IsMatch(value, expectedFormat))
				return false;

			if (value.Length < minLen || value.Length > maxLen)
				return false;

			return true;
		}

		/// <summary>
		/// Each input line is wrapped to totalLength and every wrapped piece gets (totalLength -
		/// length) / 2 spaces on each side. Example: "abc" with 8 gives two spaces, abc and two
		/// spaces, seven characters in all, because the odd remainder is dropped. Empty lines
		/// vanish in the split, and the final line break is trimmed.
		/// </summary>
		public static string Center(this string stringToCenter, int totalLength)
		{
			if (totalLength <= 0)
				throw new ArgumentOutOfRangeException("totalLength", "Value cannot be less than 1");

			var ret = string.Empty;
			foreach (var line in stringToCenter.Split(new[] { "\n", Environment.NewLine, "\r\n" }, StringSplitOptions.RemoveEmptyEntries))
			{
				var splitLines = Wrap(line, totalLength).Split(new[] { "\n", Environment.NewLine, "\r\n" },
				                                               StringSplitOptions.RemoveEmptyEntries);
				ret = splitLines.Aggregate(ret,
				                           (current, s1) =>
				                           current +
				                           (GetPadding((totalLength - s1.Length)/2) + s1 +
				                            GetPadding((totalLength - s1.Length)/2) + Environment.NewLine));
			}

			return ret.TrimEnd("\n\r".ToCharArray());
		}

		public static string GetPadding(int count)
		{
			var temp = "";
			return temp.PadLeft(count > 0 ? count : 0);
		}

		/// <summary>
		/// Breaks each Environment.NewLine-separated line into pieces of at most width characters,
		/// breaking at the last whitespace in reach and dropping whitespace at the start of the
		/// next piece. Example: "hello world" with width 7 gives "hello" and "world" on two lines.
		/// A width below 1 returns the text unchanged, empty lines are kept, and trailing line
		/// breaks are trimmed.
		/// </summary>
		public static string Wrap(this string text, int width)
		{
			if (width < 1)
				return text;

			var sb = new StringBuilder();
			int pos;
			int next;
			for (pos = 0; pos < text.Length; pos = next)
			{
				var eol = text.IndexOf(Environment.NewLine, pos, StringComparison.Ordinal);
				if (eol == -1)
					next = eol = text.Length;
				else
					next = eol + Environment.NewLine.Length;

				if (eol > pos)
				{
					do
					{
						var len = eol - pos;
						if (len > width)
							len = BreakLine(text, pos, width);

						sb.Append(text, pos, len);
						sb.Append(Environment.NewLine);
						pos += len;

						while (pos < eol && Char.IsWhiteSpace(text[pos]))
							pos++;
					} while (eol > pos);
				}
				else sb.Append(Environment.NewLine);
			}
			return sb.ToString().TrimEnd("\n\r".ToCharArray());
		}

		/// <summary>
		/// Searches back from the character just past max, so a break right after a word that
		/// exactly fills the width is still found, then steps back over the whitespace run so the
		/// piece ends at the last visible character. In "hello world" with max 7 it stops at the
		/// space at 5 and returns 5. With no whitespace at all, the piece is cut at max.
		/// </summary>
		private static int BreakLine(string text, int pos, int max)
		{
			var i = max;
			while (i >= 0 && !Char.IsWhiteSpace(text[pos + i]))
				i--;

			if (i < 0)
				return max;

			while (i >= 0 && Char.IsWhiteSpace(text[pos + i]))
				i--;

			return i + 1;
		}

		public static byte[] GetBytes(string str)
		{
			// Copies the UTF-16 code units as they lie in memory, two bytes per character in the
			// machine's byte order; on a little-endian machine "AB" gives {0x41, 0, 0x42, 0}.
			var bytes = new byte[str.Length*sizeof (char)];
			Buffer.BlockCopy(str.ToCharArray(), 0, bytes, 0, bytes.Length);
			return bytes;
		}

		public static string ReverseString(string text)
		{
			var temp = string.Empty;
			for (var i = text.Length - 1; i >= 0; i--)
			{
				temp = temp + text[i];
			}
			return temp;
		}

		/// <summary>
		/// Convert.ToDecimal parses with the current culture, so the decimal separator depends on
		/// the machine; null or any parse failure gives the default, converted from double.
		/// </summary>
		public static decimal ConvertStringToDecimalWithDefault(string value, double defaultValue)
		{
			if (value == null)
				return Convert.ToDecimal(defaultValue);

			try
			{
				return Convert.ToDecimal(value);
			}
			catch (Exception)
			{
				return Convert.ToDecimal(defaultValue);
			}
		}

		/// <summary>
		/// Replaces quotes and backslashes with brace tokens, then wraps the result in double
		/// quotes when it contains a space. With no inner quote or backslash left, SplitOnSpace
		/// keeps the value as one token and strips the outer quotes, and
		/// ConvertStringCharactersFromCustomEscape then restores the characters.
		/// </summary>
		public static string ConvertStringCharactersToCustomEscapeEncapsulate(string originalString)
		{
			var newString = originalString.Replace("\"", "{DOUBLEQUOTE}")
				.Replace("'", "{SINGLEQUOTE}")
				.Replace("\\", "{BACKSLASH}");
			if (newString.Contains(" "))
				newString = "\"" + newString + "\"";

			return newString;
		}

		public static string ConvertStringCharactersFromCustomEscape(string originalString)
		{
			return originalString.Replace("{DOUBLEQUOTE}", "\"")
				.Replace("{SINGLEQUOTE}", "'")
				.Replace("{BACKSLASH}", "\\");
		}

		public static string ConvertStringToHexString(string toConvert)
		{
			try
			{
				if (string.IsNullOrWhiteSpace(toConvert))
					return null;

				// Encoding.Default differs between platforms and runtimes, so the hex for
				// non-ASCII text can differ between machines; "AB" gives "4142".
				return BitConverter.ToString(Encoding.Default.GetBytes(toConvert)).Replace("-", "");
			}
			catch (Exception)
			{
				return null;
			}
		}

		public static string BoolToStr(bool value)
		{
			// Writes the single-letter form that StrToBool reads back.
			return value ? "T" : "F";
		}

		public static bool StrToBool(string value)
		{
			if (value == null)
				return false;

			var temp = value.ToUpper();
			if (temp == "T" || temp == "TRUE" || temp == "1" || temp == "Y" || temp == "YES")
				return true;

			return false;
		}

		/// <summary>
		/// Convert.ToInt32 takes only whole numbers in the current culture, so "12.5" or
		/// out-of-range text returns defaultValue.
		/// </summary>
		public static int StrToIntWithDefault(string value, int defaultValue)
		{
			if (value == null)
				return defaultValue;

			try
			{
				return Convert.ToInt32(value);
			}
			catch
			{
				return defaultValue;
			}
		}

		/// <summary>
		/// Examples: "12.5" formats as "12.50" and becomes 1250; "5" becomes 500; an empty amount
		/// gives 0. The "##0.00" format always gives two decimals, so removing the dot multiplies
		/// by 100. A result beyond the Int32 range fails TryParse and leaves 0.
		/// </summary>
		public static int StringAmountToPennies(string amount)
		{
			try
			{
				if (string.IsNullOrEmpty(amount))
					amount = "0";

				// Parsed as double with the invariant culture, so the decimal separator is a dot.
				var temp = Convert.ToDouble(amount, CultureInfo.InvariantCulture);
				var str = temp.ToString("##0.00", CultureInfo.InvariantCulture);
				// The text is formatted with the invariant culture, so the separator is always a dot.
				str = str.Replace(".", string.Empty);

				int result;
				Int32.TryParse(str, NumberStyles.Integer, CultureInfo.InvariantCulture, out result);
				return result;
			}
			catch (Exception)
			{
				return 0;
			}
		}

		public static string PenniesToAmountString(int amount)
		{
			try
			{
				// Divides as double and formats with the current culture, so 1250 gives "12.50"
				// with a dot or a comma depending on the machine.
				var temp = Convert.ToDouble(amount);
				temp = temp/100;

				var str = temp.ToString("##0.00");
				return str;
			}
			catch (Exception)
			{
				return "0.00";
			}
		}

		/// <summary>
		/// The amount in pennies as a decimal amount written with the given .NET format ("C2",
		/// "F2", ...) in the given culture; a null culture means the current one.
		/// </summary>
		public static string PenniesToAmountString(int amount, IFormatProvider culture, string format)
		{
			// Dividing by 100m keeps the value exact in decimal: 1250 becomes 12.50 before
			// formatting.
			return (amount / 100m).ToString(format, culture);
		}

		/// <summary>
		/// True when both lists hold the same strings in the same order, or both are null.
		/// </summary>
		public static bool StringListsAreQuivalent(IList<string> first, IList<string> second)
		{
			if (first == null || second == null)
			{
				return first == second;
			}
			return first.SequenceEqual(second);
		}
	}
}
