/*
 * Builds a command whose data elements are length-prefixed fields, each optionally preceded by a
 * one-byte delimiter. The command always carries the two-byte length header. Every Add overload
 * converts its value to bytes and goes through AddWithDelimiter. A TLV list uses its own Prefix as
 * the delimiter rather than the command's.
 */
using System.Globalization;

namespace VelraLio.Hardware.PinPad.Devices.Serial
{
    internal class GenericCommand : BaseCommand
    {
        private readonly byte _delimiter;

        /// <summary>
        /// The delimiter is parsed as hex, so "1C" gives 0x1C; null or blank gives 0, which means
        /// no delimiter byte. byte.Parse throws for text that is not hex or is above FF.
        /// </summary>
        public GenericCommand(string name, string delimiterAsHexString = null)
        {
            Command = name;
            SpecifiesLength = true;
            if (string.IsNullOrWhiteSpace(delimiterAsHexString))
            {
                _delimiter = 0;
                return;
            }
            _delimiter = byte.Parse(delimiterAsHexString, NumberStyles.HexNumber);
        }

        public void Add(TlvList list)
        {
            AddWithDelimiter(list.ToByteArray(), list.Prefix);
        }

        /// <summary>
        /// Example: value {41 42} with delimiter 1C gives {1C 02 41 42}, and with delimiter 0 gives
        /// {02 41 42}. The length is cast to byte, so values longer than 255 bytes get a wrong
        /// length.
        /// </summary>
        private void AddWithDelimiter(byte[] value, byte delimiter)
        {
            byte[] newValue;
            int lengthIndex;
            if (delimiter != 0)
            {
                lengthIndex = 2;
                newValue = new byte[value.Length + lengthIndex];
                newValue[0] = delimiter;
                newValue[1] = (byte) value.Length;
            }
            else
            {
                lengthIndex = 1;
                newValue = new byte[value.Length + lengthIndex];
                newValue[0] = (byte)value.Length;
            }

            for (int j = lengthIndex; j < value.Length + lengthIndex; j++)
            {
                newValue[j] = value[j - lengthIndex];
            }
            DataElements.Add(newValue);
        }

        public void Add(byte[] value)
        {
            AddWithDelimiter(value, _delimiter);
        }

        /// <summary>
        /// Unlike AddWithDelimiter, this always writes the delimiter byte, even when it is 0,
        /// giving {00 00}.
        /// </summary>
        public void AddEmpty()
        {
            var field = new byte[2];
            field[0] = _delimiter;
            field[1] = 0;  // length indicator
            DataElements.Add(field);
        }

        public void Add(byte value)
        {
            Add(new[] { value });
        }

        /// <summary>
        /// Each character keeps only its low 8 bits. An empty string gives a zero-length field,
        /// while GetBuffer throws on an empty element.
        /// </summary>
        public void Add(string value)
        {
            var field = new byte[value.Length];
            for (int length = 0; length < value.Length; ++length)
            {
                field[length] = (byte)value[length];
            }
            AddWithDelimiter(field, _delimiter);
        }

        public void Add(char value)
        {
            Add(new[] { (byte) value });
        }

        /// <summary>
        /// Writes the value big-endian in the fewest bytes. Example: 300 = 0x012C; value &gt;&gt; 8
        /// is 1, so {01 2C} is added. Zero gives {00}. A negative value fails every &gt; 0 test and
        /// keeps only its low byte, so -1 gives {FF}.
        /// </summary>
        public void Add(int value)
        {
            byte[] valueAsByteArray;
            if (value >> 24 > 0)
            {
                valueAsByteArray = new byte[4];
                valueAsByteArray[0] = (byte)(value >> 24);
                valueAsByteArray[1] = (byte)(value >> 16);
                valueAsByteArray[2] = (byte)(value >> 8);
                valueAsByteArray[3] = (byte)(value);
            }
            else if (value >> 16 > 0)
            {
                valueAsByteArray = new byte[3];
                valueAsByteArray[0] = (byte)(value >> 16);
                valueAsByteArray[1] = (byte)(value >> 8);
                valueAsByteArray[2] = (byte)(value);
            }
            else if (value >> 8 > 0)
            {
                valueAsByteArray = new byte[2];
                valueAsByteArray[0] = (byte)(value >> 8);
                valueAsByteArray[1] = (byte)(value);
            }
            else
            {
                valueAsByteArray = new byte[1];
                valueAsByteArray[0] = (byte)(value);
            }
            Add(valueAsByteArray);
        }
    }
}
