/*
 * Converts between the program's types and the RBA message text. It picks form file names and
 * six-digit variable ids for form values, splits FS-separated tag responses into an EMV tag
 * dictionary and a custom tag dictionary, and builds the reverse tag string. It also maps error
 * codes and entry-method letters to result enums, and reflows simple HTML-style markup into
 * fixed-width display lines. The methods are static and keep no shared state; the caller owns both
 * dictionaries, which the parser fills in place.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Common.Utilities;
using Common.Utilities.Logging;
using Common.Utilities.Security.Data;
using Common.Utilities.Utilities;

namespace VelraLio.Hardware.PinPad.Devices.Serial.Ingenico.Rba {
	class RbaUtility {

		/// <summary>
		/// Formats the enum's integer value as six zero-padded digits, so a value of 42 becomes
		/// "000042".
		/// </summary>
		public static string GetRbaVariableString(RbaVariable input) {
			return ((Int32)input).ToString("D6");
		}

		/// <summary>
		/// Gives the variable id that holds a form's header text; YesNoLong and TipPrompt reuse the
		/// YesNo header variable, and unmatched values give an empty string.
		/// </summary>
		public static string GetRbaVariableStringForForm(RbaForms form) {
			switch(form) {
				case RbaForms.CustomLogo:
					return GetRbaVariableString(RbaVariable.CustomLogoHeaderText);
				case RbaForms.YesNo:
					return GetRbaVariableString(RbaVariable.YesNoHeaderText);
				case RbaForms.YesNoLong:
					return GetRbaVariableString(RbaVariable.YesNoHeaderText);
				case RbaForms.CustomMessage:
					return GetRbaVariableString(RbaVariable.CustomMessageHeaderText);
				case RbaForms.CustomMessageSmall:
					return GetRbaVariableString(RbaVariable.CustomMessageSmallHeaderText);
				case RbaForms.CreditOrDebit:
					throw new NotImplementedException();
				case RbaForms.PinEntry:
					throw new NotImplementedException();
				case RbaForms.TipPrompt:
					return GetRbaVariableString(RbaVariable.YesNoHeaderText);
				default: return "";
			}
		}

		/// <summary>
		/// Unmatched values give an empty string rather than throwing, so callers get no form name
		/// for them.
		/// </summary>
		public static string GetRbaFormName(RbaForms form) {
			switch(form) {
				case RbaForms.CustomLogo:
					return RbaFormStrings.CustomLogoForm;
				case RbaForms.YesNo:
					return RbaFormStrings.YesNoForm;
				case RbaForms.YesNoLong:
					return RbaFormStrings.YesNoLongForm;
				case RbaForms.CustomMessage:
					return RbaFormStrings.CustomMessageForm;
				case RbaForms.CustomMessageSmall:
					return RbaFormStrings.CustomMessageSmallForm;
				case RbaForms.CreditOrDebit:
					return RbaFormStrings.CreditOrDebitForm;
				case RbaForms.PinEntry:
					return RbaFormStrings.PinEntry;
				case RbaForms.TipPrompt:
					return RbaFormStrings.TipPrompt;
				default: return "";
			}
		}

		        /// <summary>
		        /// Returns false only for null or empty data and true otherwise. Earlier entries in
		        /// either dictionary are overwritten when a tag repeats, and entries for tags not
		        /// in this response are left as they were.
		        /// </summary>
		        public static bool ParseDataForTagsAndValues(SensitiveString data, Dictionary<EmvTags, byte[]> outPutDictionary, Dictionary<RbaEmvCustomTags, byte[]> outputRbaTagDictionary) {

			//Return false if no data.
			if(data == null || data.Length == 0) { return false; }

			// Responses with these prefixes are accepted as-is and add nothing to either
			// dictionary.
			if(data.StartsWith("29.") || data.StartsWith("50.") || data.StartsWith("09.") || data.StartsWith("23.") || data.StartsWith("33.01") || data.StartsWith("33.10")) { return true; }

			List<string> splitUpElements = data.ToString().Split(new char[] { Convert.ToChar(0x1c) }).ToList();
 			
			foreach(string element in splitUpElements) {

				// Skips segments starting with '3' and the empty piece left by a trailing FS.
				if (element.StartsWith("3") || string.IsNullOrEmpty(element)) {
					continue;
				}

				// A limit of three parts keeps any colons inside the value; the middle part (the
				// length) is read but never used.
				string[] parsedValues = element.Split(new char[] { ':' }, 3);
				string nameString = parsedValues[0].Substring(1);
				string value = parsedValues[2].Substring(1);
				// The first character of the third part marks the encoding. For
				// "T9F02:0006:h000000001000" this gives name "9F02", marker "h" and value
				// "000000001000".
				string hexOrAsciiString = parsedValues[2].Substring(0, 1);

				//Binary:
				byte[] byteValues = null;
				// Markers other than "h" or "a" leave byteValues null, and null is still stored
				// under the tag.
				if(hexOrAsciiString == "h") { byteValues = StringUtilities.GetBytesFromHexString(value); }

				//ASCII:
				if (hexOrAsciiString == "a") { byteValues = StringUtilities.GetRawBytesFromString(value); }

				//Return tags:
				if(element.StartsWith("T")) {
					// Removing before Add matters because Dictionary.Add throws on a key that is
					// already present.
					EmvTags tag = EmvUtilities.GetTagFromName(nameString);

					//Remove existing if already in dictionary.
					if (outPutDictionary.ContainsKey(tag)) {
						outPutDictionary.Remove(tag);
					}

					outPutDictionary.Add(tag, byteValues);

					// Only the CardPreferredLanguage tag is copied into the custom dictionary from
					// a T segment.
					RbaEmvCustomTags rbaTag = RbaUtility.GetRbaTagFromName(nameString);
					if (rbaTag == RbaEmvCustomTags.CardPreferredLanguage) {
						//Remove existing if already in dictionary.
						if (outputRbaTagDictionary.ContainsKey(rbaTag)) {
							outputRbaTagDictionary.Remove(rbaTag);
						}

						outputRbaTagDictionary.Add(rbaTag, byteValues);
					}
				}

				//Device Output (Mostly):
				if (element.StartsWith("D") || element.StartsWith("d")) {
					RbaEmvCustomTags rbaTag = RbaUtility.GetRbaTagFromName(nameString);

					// Custom tags above 0xFF00 are stored under the EMV tag too, so a name "FF1D"
					// (0xFF1D) lands in both dictionaries. Every D or d segment lands in the
					// custom one.
					if ((Int32)rbaTag > 0xFF00) {
						EmvTags tag = EmvUtilities.GetTagFromName(nameString);

						//Remove existing if already in dictionary.
						if (outPutDictionary.ContainsKey(tag)) {
							outPutDictionary.Remove(tag);
						}

						outPutDictionary.Add(tag, byteValues);
					}

					//Remove existing if already in dictionary.
					if (outputRbaTagDictionary.ContainsKey(rbaTag)) {
						outputRbaTagDictionary.Remove(rbaTag);
					}

					outputRbaTagDictionary.Add(rbaTag, byteValues);
				}
			}

			return true;
		}

		/// <summary>
		/// Reads the name as hex, so "9F02" becomes 0x9F02. Any number is cast, even one with no
		/// enum member, and non-hex text makes Int32.Parse throw.
		/// </summary>
		public static RbaEmvCustomTags GetRbaTagFromName(string name) {
			return (RbaEmvCustomTags)Int32.Parse(name,System.Globalization.NumberStyles.HexNumber);
		}

		/// <summary>
		/// Builds the inverse of the parser's T segments. A two-byte value AB CD under tag 9F02
		/// gives "T9F02:0002:h" followed by the hex of the bytes and FS, with the length in four
		/// lowercase hex digits. Null values are skipped and an empty dictionary gives "".
		/// </summary>
		public static string GenerateRbaTagLengthValueString(Dictionary<EmvTags, byte[]> tagValues) {
			string rbaTagLengthValue = "";
			foreach (KeyValuePair<EmvTags, byte[]> tagValue in tagValues) {
				if(tagValue.Value == null) { continue; }

				rbaTagLengthValue += "T";
				rbaTagLengthValue += EmvUtilities.GetNameFromTag(tagValue.Key);
				rbaTagLengthValue += ":";
				rbaTagLengthValue += tagValue.Value.Length.ToString("x4");
				rbaTagLengthValue += ":";
				rbaTagLengthValue += "h" + StringUtilities.GetHexString(tagValue.Value);
				rbaTagLengthValue += Convert.ToChar(0x1c); //Append FS.
			}
			return rbaTagLengthValue;
		}

		/// <summary>
		/// Unknown codes, and a null string, fall to default and map to Failure.
		/// </summary>
		public static ResponseCodes ParseErrorCode(string error) {

			switch(error) {
				case "ARSF": return ResponseCodes.Failure;
				case "ARRT": return ResponseCodes.Failure;
				case "CRSF": return ResponseCodes.Failure;
				case "CAN": return ResponseCodes.Cancelled;
				case "CDIV": return ResponseCodes.ErrorReadingChip;
				case "CDIVN": return ResponseCodes.ErrorReadingChip;
				case "CABLK": return ResponseCodes.CardBlocked;
				case "T2CF": return ResponseCodes.Decline;
				case "FATAL": return ResponseCodes.Failure;
				case "UITMO": return ResponseCodes.TimeOut;
				case "CRPRE": return ResponseCodes.Cancelled;
				case "CNSUP": return ResponseCodes.ErrorReadingChip;
				case "TPSF": return ResponseCodes.Failure;
				case "CBERR": return ResponseCodes.CashBackError;
				default: return ResponseCodes.Failure;
			}
		}

		 public static CardEntryMethods GetCardEntryMethodFromDeviceResponse(SensitiveString deviceResponse) {

			if (deviceResponse.StartsWith("23.0") == false) {
				return CardEntryMethods.Unknown;
			}

			// Takes the fifth character, the one right after "23.0", so "23.0M" yields "M".
			string responseLineWithoutSeconds = deviceResponse.Substring(0, 5).ToString().Substring(4);

			switch (responseLineWithoutSeconds) {
				case "M": return CardEntryMethods.Swiped;
				case "C": return CardEntryMethods.ProximityReaderMsd;
				case "H": return CardEntryMethods.ManuallyEntered;
				case "E": return CardEntryMethods.ManuallyEntered;
				default: return CardEntryMethods.Unknown;
			}
		}

		/// <summary>
		/// Turns markup into display lines. Breaks, divs, rules and closing centers become
		/// "&lt;BR&gt;" markers and colour tags are removed. The text is then split on the markers,
		/// and each piece is aligned and word-wrapped to the column width.
		/// </summary>
		public static List<string> ParseDisplayText(string text, Int32 DisplayTextCollumnWidth) {

			//Get rid of new line chars.
			string parsedText = text.Replace(Environment.NewLine, " ");
			// Catches lone carriage returns or line feeds that do not match Environment.NewLine.
			parsedText = parsedText.Replace("\r", " ");
			parsedText = parsedText.Replace("\n", " ");
			string spacer = string.Empty;

			// The spacer is one dash per column, so a width of 4 gives "----".
			for(int i = 0;i<DisplayTextCollumnWidth;i++) {
				spacer += "-";
			}

			//Convert HR to spacer.
			parsedText = Regex.Replace(parsedText, "<HR>", spacer+"<BR>", RegexOptions.IgnoreCase);
			parsedText = Regex.Replace(parsedText, "<HR />", spacer + "<BR>", RegexOptions.IgnoreCase);

			//Convert end DIV to break.
			parsedText = Regex.Replace(parsedText, "</DIV>", "<BR>", RegexOptions.IgnoreCase);

			//Convert start DIV to break.
			parsedText = Regex.Replace(parsedText, "<DIV>", "<BR>", RegexOptions.IgnoreCase);
			
			//remove centers. (We have to parse future centers after breaking up the text).
			parsedText = Regex.Replace(parsedText, "</CENTER>", "<BR>", RegexOptions.IgnoreCase);
			// Rewriting "<BR>" case-insensitively normalises "<br>" to upper case, which the
			// case-sensitive Split below relies on.
			parsedText = Regex.Replace(parsedText, "<BR>", "<BR>", RegexOptions.IgnoreCase);
			parsedText = Regex.Replace(parsedText, "<BR />", "<BR>", RegexOptions.IgnoreCase);

			//Remove colors.
			Regex foreRegex = new Regex("<FONT COLOR=\"(.*?)\">",RegexOptions.IgnoreCase);
			Match foreMatch = foreRegex.Match(parsedText);

			while(foreMatch.Success) {
				parsedText = parsedText.Replace(foreMatch.ToString(), "");
				foreMatch = foreRegex.Match(parsedText);
			}

			parsedText = Regex.Replace(parsedText, "</FONT>", "", RegexOptions.IgnoreCase);

			
			//Break into lines.
			string[] splitText = parsedText.Split(new string[] { "<BR>" }, StringSplitOptions.RemoveEmptyEntries);

			//Remove leading spaces, align and wrap lines wider than the display.
			List<string> lines = new List<string>();
			// Opening "<CENTER>" and DIV ALIGN tags survive the earlier replacements, so each line
			// is checked for them here. RemoveEmptyEntries has already dropped blank lines from
			// consecutive breaks.
			foreach (string textItem in splitText) {
				string parsedTextItem = textItem;

				//Remove leading spaces.
				while(parsedTextItem.StartsWith(" ")) {
					parsedTextItem = parsedTextItem.Substring(1);
				}

				if(textItem.ToUpper().Contains("<CENTER>")) {
					parsedTextItem = Regex.Replace(parsedTextItem, "<CENTER>", "", RegexOptions.IgnoreCase);

					int textLength = parsedTextItem.Length;
					// Pads both sides by one space per pass, and only the right side when a
					// single column remains, so the line ends at the display width.
					while(textLength < DisplayTextCollumnWidth) {
						// With width 10 and "ABC", the length goes 3, 5, 7, 9, then a single right
						// space brings it to 10.
						parsedTextItem = (textLength < DisplayTextCollumnWidth - 1) ? " " + parsedTextItem + " " : parsedTextItem + " ";
						textLength = parsedTextItem.Length;
					}
				}

				if (textItem.ToUpper().Contains("<DIV ALIGN=\"RIGHT\">")) {
					parsedTextItem = Regex.Replace(parsedTextItem, "<DIV ALIGN=\"RIGHT\">", "", RegexOptions.IgnoreCase);
					int textLength = parsedTextItem.Length;
					// Right alignment pads only on the left; "ABC" at width 6 becomes "   ABC".
					while (textLength < DisplayTextCollumnWidth) {
						parsedTextItem = " " + parsedTextItem;
						textLength = parsedTextItem.Length;
					}
				}

				// Left alignment only strips the tag, because lines are already left-aligned.
				if (textItem.ToUpper().Contains("<DIV ALIGN=\"LEFT\">")) {
					parsedTextItem = Regex.Replace(parsedTextItem, "<DIV ALIGN=\"LEFT\">", "", RegexOptions.IgnoreCase);
				}

				// Words are packed while they fit, each followed by a space. At width 10, "hello
				// big world" gives "hello big " and "world ". A word longer than the width stays
				// whole on its own line.
				if (parsedTextItem.Length > DisplayTextCollumnWidth) {
					string[] wordsArray = parsedTextItem.Split();
					StringBuilder currentLine = new StringBuilder();

					foreach(string word in wordsArray) {
						if((currentLine.Length + word.Length) > DisplayTextCollumnWidth) {
							lines.Add(currentLine.ToString());
							currentLine.Clear();
						}

						currentLine.Append(word + " ");
					}
					lines.Add(currentLine.ToString());
				} else {
					lines.Add(parsedTextItem);
				}
			}

			return lines;
		}
	}
}
