using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using System.Text;
using Common.Utilities.Utilities;

namespace Common.Utilities.Security.Data
{
	/// <summary>
	/// Mutable text for card data, worked on like a StringBuilder: Append, Prepend, Assign, Replace,
	/// Remove, Trim, TrimStart and PadLeft change this instance and return it, while Substring,
	/// Between, Mid, Split, Clone and + give new instances. Clear and Dispose overwrite the characters
	/// before dropping them, so the value does not linger in memory. ToString gives the plain value.
	/// </summary>
	[ComVisible(false)]
	[DataContract]
	public class SensitiveString : ICloneable, IDisposable
	{
		private StringBuilder _value;

		public SensitiveString()
		{
			_value = new StringBuilder();
		}

		public SensitiveString(string value)
		{
			_value = new StringBuilder(value ?? string.Empty);
		}

		/// <summary>
		/// Each byte becomes one character, the reverse of GetBytes.
		/// </summary>
		public SensitiveString(byte[] value) : this()
		{
			foreach (byte b in value)
			{
				_value.Append((char)b);
			}
		}

		/// <summary>
		/// A new empty instance on every read, since instances change.
		/// </summary>
		public static SensitiveString Empty
		{
			get { return new SensitiveString(); }
		}

		public int Length
		{
			get { return _value.Length; }
		}

		public char this[int index]
		{
			get { return _value[index]; }
		}

		/// <summary>
		/// The value as data contracts carry it.
		/// </summary>
		[DataMember(Name = "Value")]
		private string Value
		{
			get { return _value.ToString(); }
			set { _value = new StringBuilder(value ?? string.Empty); }
		}

		#region Static Methods

		public static bool IsNullOrEmpty(SensitiveString value)
		{
			return value == null || value.Length == 0;
		}

		public static bool IsNullOrWhitespace(SensitiveString value)
		{
			return value == null || string.IsNullOrWhiteSpace(value.ToString());
		}

		/// <summary>
		/// Two uppercase hex digits per byte; null or no bytes give an empty value.
		/// </summary>
		public static SensitiveString GetHexString(byte[] bytes)
		{
			return new SensitiveString(StringUtilities.GetHexString(bytes));
		}

		/// <summary>
		/// Eight '0'/'1' characters, most significant bit first.
		/// </summary>
		public static string GetBinaryStringFromByte(byte value)
		{
			return Convert.ToString(value, 2).PadLeft(8, '0');
		}

		/// <summary>
		/// Overwrites a buffer that held sensitive data with zeros.
		/// </summary>
		public static void Cleanse(byte[] bytes)
		{
			if (bytes != null)
			{
				Array.Clear(bytes, 0, bytes.Length);
			}
		}

		#endregion Static Methods

		#region Changing this instance

		public SensitiveString Append(string value)
		{
			_value.Append(value);
			return this;
		}

		public SensitiveString Append(char value)
		{
			_value.Append(value);
			return this;
		}

		public SensitiveString Append(SensitiveString value)
		{
			if (value != null)
			{
				_value.Append(value._value);
			}
			return this;
		}

		public SensitiveString Prepend(string value)
		{
			_value.Insert(0, value);
			return this;
		}

		/// <summary>
		/// Replaces the whole value, overwriting the old one first.
		/// </summary>
		public void Assign(string value)
		{
			Clear();
			_value.Append(value);
		}

		public SensitiveString Replace(string oldValue, string newValue)
		{
			_value.Replace(oldValue, newValue);
			return this;
		}

		/// <summary>
		/// Drops everything from startIndex to the end.
		/// </summary>
		public SensitiveString Remove(int startIndex)
		{
			_value.Remove(startIndex, _value.Length - startIndex);
			return this;
		}

		public SensitiveString Trim()
		{
			Assign(ToString().Trim());
			return this;
		}

		public SensitiveString Trim(params char[] trimChars)
		{
			Assign(ToString().Trim(trimChars));
			return this;
		}

		public SensitiveString TrimStart(params char[] trimChars)
		{
			Assign(ToString().TrimStart(trimChars));
			return this;
		}

		/// <summary>
		/// Pads on the left with paddingChar up to totalWidth characters.
		/// </summary>
		public SensitiveString PadLeft(int totalWidth, char paddingChar)
		{
			if (totalWidth > _value.Length)
			{
				_value.Insert(0, new string(paddingChar, totalWidth - _value.Length));
			}
			return this;
		}

		/// <summary>
		/// Overwrites every character before emptying the value.
		/// </summary>
		public void Clear()
		{
			for (int i = 0; i < _value.Length; i++)
			{
				_value[i] = '\0';
			}
			_value.Length = 0;
		}

		public void Dispose()
		{
			Clear();
		}

		#endregion Changing this instance

		#region Reading

		public SensitiveString Substring(int startIndex)
		{
			return new SensitiveString(_value.ToString(startIndex, _value.Length - startIndex));
		}

		public SensitiveString Substring(int startIndex, int length)
		{
			return new SensitiveString(_value.ToString(startIndex, length));
		}

		public int IndexOf(char value)
		{
			return ToString().IndexOf(value);
		}

		public int IndexOf(string value)
		{
			return ToString().IndexOf(value, StringComparison.Ordinal);
		}

		public int LastIndexOf(char value)
		{
			return ToString().LastIndexOf(value);
		}

		public bool StartsWith(string value)
		{
			return ToString().StartsWith(value, StringComparison.Ordinal);
		}

		public bool EndsWith(string value)
		{
			return ToString().EndsWith(value, StringComparison.Ordinal);
		}

		public bool Contains(string value)
		{
			return ToString().Contains(value);
		}

		public int CharCount(char value)
		{
			return StringUtilities.CharCount(ToString(), value);
		}

		/// <summary>
		/// The text between the first startChar and the next endChar, without them.
		/// </summary>
		public SensitiveString Between(char startChar, char endChar)
		{
			return new SensitiveString(StringUtilities.Between(ToString(), startChar, endChar));
		}

		/// <summary>
		/// As Between, but with startChar and endChar kept.
		/// </summary>
		public SensitiveString Mid(char startChar, char endChar)
		{
			return new SensitiveString(StringUtilities.Mid(ToString(), startChar, endChar));
		}

		public SensitiveString[] Split(SensitiveString separator)
		{
			string[] parts = ToString().Split(new[] { separator.ToString() }, StringSplitOptions.None);
			return Array.ConvertAll(parts, part => new SensitiveString(part));
		}

		public bool TryParseInt32(out int value)
		{
			return int.TryParse(ToString(), out value);
		}

		/// <summary>
		/// Each character's low byte, the reverse of the byte[] constructor.
		/// </summary>
		public byte[] GetBytes()
		{
			byte[] bytes = new byte[_value.Length];
			for (int i = 0; i < bytes.Length; i++)
			{
				bytes[i] = (byte)_value[i];
			}
			return bytes;
		}

		/// <summary>
		/// The byte written as eight '0'/'1' characters from startIndex, as GetBinaryStringFromByte gives.
		/// </summary>
		public byte GetByteFromBinaryString(int startIndex)
		{
			return Convert.ToByte(_value.ToString(startIndex, 8), 2);
		}

		public IEnumerator<char> GetEnumerator()
		{
			for (int i = 0; i < _value.Length; i++)
			{
				yield return _value[i];
			}
		}

		public object Clone()
		{
			return new SensitiveString(ToString());
		}

		#endregion Reading

		#region Comparison and Conversion

		/// <summary>
		/// Equal to a SensitiveString or a string holding the same characters.
		/// </summary>
		public override bool Equals(object obj)
		{
			if (obj is SensitiveString || obj is string)
			{
				return ToString() == obj.ToString();
			}
			return false;
		}

		public override int GetHashCode()
		{
			return ToString().GetHashCode();
		}

		public override string ToString()
		{
			return _value.ToString();
		}

		public static bool operator ==(SensitiveString left, SensitiveString right)
		{
			return ReferenceEquals(left, right) || (!ReferenceEquals(left, null) && left.Equals(right));
		}

		public static bool operator !=(SensitiveString left, SensitiveString right)
		{
			return !(left == right);
		}

		/// <summary>
		/// A new instance; neither operand changes.
		/// </summary>
		public static SensitiveString operator +(SensitiveString left, SensitiveString right)
		{
			return new SensitiveString(left?.ToString() + right?.ToString());
		}

		public static SensitiveString operator +(SensitiveString left, string right)
		{
			return new SensitiveString(left?.ToString() + right);
		}

		public static explicit operator SensitiveString(string value)
		{
			return new SensitiveString(value);
		}

		#endregion Comparison and Conversion
	}
}
