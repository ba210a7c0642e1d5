/*
 * Static helpers for the pin-pad layer: a shared logger, an XOR checksum, a 6-bits-per-byte
 * encoding and its inverse that keep a chosen prefix and suffix unchanged, a Luhn card-number
 * check, a tag-aware text length, a repeating-key XOR decoder, buffer writers for strings and
 * integers in either byte order, and CRC-32. The only shared state is the cached logger, so the
 * methods need no call order.
 */
using System;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Common.Utilities.Utilities;
using CU = Common.Utilities.Utilities.CrossPlatformUtilities;
using Common.Utilities.Security.Data;

namespace VelraLio.Hardware.PinPad.Helper
{
	internal class Utility
	{
		private const string BasicEncryptKey = "REPLACE_WITH_BASIC_ENCRYPT_KEY";

		private static PinPadDeviceLogger _log;
		/// <summary>
		/// Created on first access and reused for every later call.
		/// </summary>
		public static PinPadDeviceLogger Log { get { return _log ?? (_log = new PinPadDeviceLogger()); } }

		/// <summary>
		/// XORs the low byte of every character after the first; STX then 'A' (0x41) and 'B' (0x42)
		/// gives 0x03, and a one-character input gives 0.
		/// </summary>
		static public char ComputeLrc(SensitiveString input)
		{
			if (input == null) return '\0';

			byte lrc = 0;
			for (var i = 1; i < input.Length; i++)  //start at 1 skipping STX.
			{
				lrc ^= (byte)input[i];
			}

			return (char)lrc;
		}

		/// <summary>
		/// Runs the byte overload on each character's low byte, rebuilds a string from the result
		/// and zeroes the temporary byte copy.
		/// </summary>
		static public SensitiveString P16DecodeData(SensitiveString input, int startIndex, int skipLastXChars)
		{
			if (input == null || input.Length == 0 || startIndex < 0 || skipLastXChars < 0 || startIndex > input.Length || skipLastXChars > input.Length)
			{
				return null;
			}

			var bytes = new byte[input.Length];

			for (var i = 0; i < input.Length; i++)
			{
				bytes[i] = (byte)input[i];
			}

			var outputByteArray = P16DecodeData(bytes, startIndex, skipLastXChars);

			var output = new SensitiveString();
			foreach (var b in outputByteArray)
			{
				output.Append((char)b);
			}

			SensitiveString.Cleanse(bytes);

			return output;
		}

		/// <summary>
		/// Inverse of P16EncodeData: from each byte between the prefix and suffix only the low 6
		/// bits are kept, then the joined bits are repacked 8 to a byte and leftover bits are
		/// dropped. Four encoded bytes give 24 bits, so three bytes.
		/// </summary>
		static public byte[] P16DecodeData(byte[] input, int startIndex, int skipLastXChars)
		{
			if (input == null || input.Length == 0 || startIndex < 0 || skipLastXChars < 0 || startIndex > input.Length || skipLastXChars > input.Length)
			{
				return null;
			}

			var curByteTo13Bit = new SensitiveString();
			for (var i = startIndex; i < input.Length - skipLastXChars; i++)
			{
				curByteTo13Bit.Append(SensitiveString.GetBinaryStringFromByte(input[i]));
			}

			var all6Bits = new SensitiveString();
			for (var i = 0; i < curByteTo13Bit.Length; i += 8)
			{
				all6Bits.Append(curByteTo13Bit.Substring(i + 2, 6));
			}

			var outputByteArray = new byte[all6Bits.Length / 8 + startIndex + skipLastXChars];

			for (var i = 0; i < startIndex; i++)
			{
				outputByteArray[i] = input[i];
			}

			for (var i = 0; i < outputByteArray.Length - startIndex - skipLastXChars; i++)
			{
				outputByteArray[i + startIndex] = all6Bits.GetByteFromBinaryString(i * 8);
			}

			for (var i = 0; i < skipLastXChars; i++)
			{
				outputByteArray[outputByteArray.Length - i - 1] = input[input.Length - i - 1];
			}

			return outputByteArray;
		}

		/// <summary>
		/// Splits the middle bytes into 6-bit groups, each written as a byte with high bits 01, so
		/// encoded bytes lie in 0x40 to 0x7F. Example: 0xFF gives groups 111111 and 11 padded to
		/// 110000, so 0x7F 0x70, which decode back to 0xFF.
		/// </summary>
		static public byte[] P16EncodeData(byte[] input, int startIndex, int skipLastXChars)
		{
			if (input == null || input.Length == 0 || startIndex < 0 || skipLastXChars < 0 || startIndex > input.Length || skipLastXChars > input.Length)
			{
				return null;
			}

			var strByteInputToTranslate = new StringBuilder();

			for (var i = startIndex; i < input.Length - skipLastXChars; i++)
			{
				strByteInputToTranslate.Append(Convert.ToString(input[i], 2).PadLeft(8, '0'));
			}

			var translateString = strByteInputToTranslate.ToString();
			var strEncoded = new StringBuilder();

			for (var i = 0; i < translateString.Length; i += 6)
			{
				if (i + 6 < translateString.Length)
				{
					strEncoded.Append("01" + translateString.Substring(i, 6));
				}
				else
				{
					strEncoded.Append("01" + translateString.Substring(i, translateString.Length - i).PadRight(6, '0'));
				}
			}

			var encodedString = strEncoded.ToString();
			var outputToByte = encodedString.Length / 8;
			if (outputToByte * 8 < encodedString.Length)
			{
				outputToByte++;
			}

			var outputByteArray = new byte[outputToByte + startIndex + skipLastXChars];

			for (var i = 0; i < startIndex; i++)
			{
				outputByteArray[i] = input[i];
			}
			for (var i = 0; i < outputByteArray.Length - startIndex - skipLastXChars; i++)
			{
				outputByteArray[i + startIndex] = Convert.ToByte(encodedString.Substring(i * 8, 8), 2);
			}
			for (var i = 0; i < skipLastXChars; i++)
			{
				outputByteArray[outputByteArray.Length - i - 1] = input[input.Length - i - 1];
			}

			return outputByteArray;
		}

		public static void WriteEMVLog(string message)
		{
		}

		public static void WriteDebugLog(string message)
		{
		}
		/// <summary>
		/// Doubles a digit and sums the decimal digits of the result: 7 gives 14, so 5. The bound
		/// keeps input * 2 within int range; values outside it return 0.
		/// </summary>
		private static int DoubleAndAddDigits(int input)
		{
			if (input < 0 || input > 1073741823)
			{
				return 0;
			}

			var howManyAreWeUndoubling = Convert.ToString(input * 2);
			var valueToReturn = howManyAreWeUndoubling.Aggregate(0, (current, curChar) => current + Convert.ToInt32(Convert.ToString(curChar)));

			return valueToReturn;
		}

		/// <summary>
		/// Luhn check after removing spaces: null, non-digits or fewer than 13 digits fail, and
		/// every second digit from the right is doubled. 4111111111111111 gives 8 + 2 × 7 + 8 = 30,
		/// so it passes.
		/// </summary>
		public static bool ValidateAccountNumber(string account)
		{
			if (account == null)
				return false;

			var total = 0;

			account = account.Replace(" ", "");

			if (!Regex.IsMatch(account, @"^[0-9]+$"))
				return false;
			if (account.Length < 13)
				return false;

			// The parity of the length picks which positions are doubled, so the last digit is
			// never doubled.
			var blnEven = account.Length % 2 == 0;
			for (var i = 0; i < account.Length; i++)
			{
				var curDigit = Convert.ToInt32(Convert.ToString(account[i]));
				if ((i + 1) % 2 == 0)
				{
					if (blnEven)
					{
						total += curDigit;
					}
					else
					{
						total += DoubleAndAddDigits(curDigit);
					}
				}
				else
				{
					if (blnEven)
					{
						total += DoubleAndAddDigits(curDigit);
					}
					else
					{
						total += curDigit;
					}
				}
			}

			if ((total % 10) == 0)
				return true;

			return false;
		}


		/// <summary>
		/// Counts characters outside &lt;...&gt; tags, so "a&lt;b&gt;c" gives 2; a '&lt;' inside an
		/// open tag or an unclosed tag returns -1, and a '&gt;' outside a tag counts as text.
		/// </summary>
		public static int TextLength(string text)
		{
			if (null == text)
			{
				return 0;
			}

			var inTag = false;
			var count = 0;

			for (var i = 0; i <= text.Length - 1; i++)
			{
				if (inTag == false && text[i] == '<')
				{
					inTag = true;
					continue;
				}
				if (inTag == true && text[i] == '<')
				{
					return (-1);
				}

				if (inTag && text[i] == '>')
				{
					inTag = false;
				}
				else if (!inTag)
				{
					count++;
				}
			}

			if (inTag)
			{
				return -1;
			}

			return count;
		}

		public static string CommonXcAppDataDir()
		{
			return CU.GetCommonApplicationFolder() + "\\XpressLink2\\";
		}

		/// <summary>
		/// Parses hex pairs, XORs each byte with the next key character, cycling back to the key's
		/// start, then reverses the result. If a pair fails to parse, the error is logged and the
		/// characters decoded so far are returned unreversed.
		/// </summary>
		internal static SensitiveString BasicXOrDecrypt(SensitiveString cipherText)
		{
			if (cipherText == null) return null;

			var j = -1;
			int iCipherInt;
			var userPinBlockRevString = new SensitiveString();
			var userPinBlockString = new SensitiveString();
			try
			{
				for (var i = 0; i < cipherText.Length; i = i + 2)
				{
					j++;

					if (j >= BasicEncryptKey.Length)
					{
						j = 0;
					}

					iCipherInt = int.Parse(cipherText.Substring(i, 2).ToString(), System.Globalization.NumberStyles.HexNumber);
					userPinBlockRevString.Append((char)(iCipherInt ^ BasicEncryptKey[j]));
				}

				for (var n = userPinBlockRevString.Length - 1; n >= 0; n = n - 1)
				{
					userPinBlockString.Append(userPinBlockRevString[n]);
				}
				userPinBlockRevString = userPinBlockString;
			}
			catch (Exception ex)
			{
				Utility.Log.LogStatus(ex.Message);
			}

			return userPinBlockRevString;
		}

		internal static void ClearByteArray(byte[] value)
		{
			if (value == null) return;

			for (var i = 0; i < value.Length; i++)
			{
				value[i] = 0;
			}
		}

		/// <summary>
		/// Truncates or zero-fills to the buffer length: "AB" into four bytes gives 41 42 00 00.
		/// </summary>
		internal static void SetStringValue(string inputString, byte[] destBuffer)
		{
			if (destBuffer == null) return;

			for (var i = 0; i < destBuffer.Length; i++)
			{
				if (inputString != null && i < inputString.Length)
				{
					destBuffer[i] = (byte)inputString[i];
				}
				else
				{
					destBuffer[i] = 0;
				}
			}
		}

		/// <summary>
		/// Writes the hex bytes right-aligned and big-endian: 0x1234 into four bytes sets the last
		/// two to 12 34 and leaves the first two as they were; high bytes that do not fit are
		/// dropped.
		/// </summary>
		internal static void SetNumberHexValue(int inputInt, byte[] destBuffer)
		{
			if (destBuffer == null) return;

			var inputIntHex = inputInt.ToString("x");
			// An even digit count lets the loop take whole byte pairs: ABC becomes 0ABC.
			if (inputIntHex.Length % 2 != 0)
			{
				inputIntHex = "0" + inputIntHex;
			}

			for (int i = 0, j = inputIntHex.Length - 2; j >= 0 && destBuffer.Length - 1 - i >= 0; j -= 2, i++)
			{
				destBuffer[destBuffer.Length - 1 - i] = byte.Parse(inputIntHex.Substring(j, 2), System.Globalization.NumberStyles.HexNumber);
			}
		}

		//Convert a number into little endian format.
		internal static bool SetIntLittleEndian(int inputInt, byte[] destBuffer)
		{
			// Null or under four bytes returns false without writing; otherwise 0x01020304 becomes
			// 04 03 02 01.
			if (destBuffer == null || destBuffer.Length < 4) return false;

			destBuffer[0] = (byte)inputInt;
			destBuffer[1] = (byte)(inputInt >> 8);
			destBuffer[2] = (byte)(inputInt >> 16);
			destBuffer[3] = (byte)(inputInt >> 24);

			return true;
		}

		internal static bool SetShortLittleEndian(short inputShort, byte[] destBuffer)
		{
			if (destBuffer == null || destBuffer.Length < 2) return false;

			destBuffer[0] = (byte)inputShort;
			destBuffer[1] = (byte)(inputShort >> 8);

			return true;
		}

		/// <summary>
		/// Adds 256 to negatives before truncating, so -1 gives 255.
		/// </summary>
		internal static byte GetByteFromInt(int i)
		{
			if (i < 0)
			{
				return (byte)(i + 256);
			}

			return (byte)i;
		}

		//Convert a short to a big endian format.
		internal static bool SetShort(short inputShort, byte[] destBuffer)
		{
			// Big-endian: 0x1234 becomes 12 34.
			if (destBuffer == null || destBuffer.Length < 2) return false;

			destBuffer[0] = (byte)(inputShort >> 8);
			destBuffer[1] = (byte)inputShort;

			return true;
		}

		/// <summary>
		/// Reflected CRC-32 with polynomial 0xEDB88320, start value 0xFFFFFFFF and a final
		/// complement; "123456789" gives 0xCBF43926. Null or empty input returns 0.
		/// </summary>
		public static uint ComputeCrc32(byte[] buffer)
		{
			if (buffer == null || buffer.Length == 0) return 0;

			//lookup table
			//table[0] = 0 x 8 iterations of the crc algorithm
			//table[1] = 1 x 8 iterations of the crc algorithm
			//table[255] = 255 x 8 iterations of the crc algorithm
			uint[] table = new uint[256];
			// The table is rebuilt on each call; entry i is byte i after eight shift steps.
			for (uint i = 0; i < 256; i++)
			{
				uint curVal = i;
				for (int j = 0; j < 8; j++)
				{
					if ((curVal & 0x00000001) == 0x00000001)
					{
						curVal = ((curVal >> 1) ^ 0xEDB88320);
					}
					else
					{
						curVal >>= 1;
					}
				}
				table[i] = curVal;
			}
			// The running value's low byte XOR the next byte picks the table entry, which is XORed
			// with the value shifted right by eight.
			return ~buffer.Aggregate(0xFFFFFFFF, (current, b) => (current >> 8) ^ table[b ^ ((int)current & 0xff)]);
		}
	}
}
