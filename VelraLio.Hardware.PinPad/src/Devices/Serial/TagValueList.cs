/*
 * Holds tag-value pairs and serialises them in two layouts. ToByteArray writes the tag bytes, a
 * one-byte length and the value. ToFixedLenghtByteArray writes GetFixedBytesFromTag's bytes and a
 * two-byte length whose high byte is always 0. A null value is written as a zero length with no
 * value bytes.
 */
using System.Collections.Generic;
using Common.Utilities.Security.Data;

namespace VelraLio.Hardware.PinPad.Devices.Serial
{
    using EmvTags = Common.Utilities.Security.Data.EmvTags;
    using EmvUtilities = Common.Utilities.Utilities.EmvUtilities;

    internal class TagValueList : TlvList
    {
        public TagValueList(string prefixAsHexString = null)
            : base(prefixAsHexString)
        { }

        public override byte[] ToByteArray()
        {
            var byteArray = new List<byte>();
            foreach (var kv in Tags)
            {
                var tag = EmvUtilities.GetBytesFromTag(kv.Key);
                byteArray.AddRange(tag);

                if (kv.Value == null)
                {
                    byteArray.Add(0);
                }
                else
                {
                    // Cast to byte, so a 3-byte value writes 03, and any value longer than 255
                    // bytes gets a wrong length.
                    byte valueSize = (byte) kv.Value.Length;
                    byteArray.Add(valueSize);
                    byteArray.AddRange(kv.Value);
                }
            }
            return byteArray.ToArray();
        }

        public byte[] ToFixedLenghtByteArray()
        {
            var byteArray = new List<byte>();
            foreach(var kv in Tags)
            {
                var tag = EmvUtilities.GetFixedBytesFromTag(kv.Key);
                byteArray.AddRange(tag);

                if(kv.Value == null)
                {
                    byteArray.Add(0);
                    byteArray.Add(0);
                }
                else
                {
                    byte valueSize = (byte)kv.Value.Length;
                    // The high length byte is always 0, so this layout holds the same range of
                    // lengths as ToByteArray.
                    byteArray.Add(0);
                    byteArray.Add(valueSize);
                    byteArray.AddRange(kv.Value);
                }
            }

            return byteArray.ToArray();
        }

        /// <summary>
        /// Returns false for tag 0 or a tag already present, keeping the first value; a null value
        /// is accepted and written as zero length.
        /// </summary>
        public bool Add(EmvTags tag, byte[] value)
        {
            if (tag == 0)
            {
                return false;
            }
            if (Tags.ContainsKey(tag))
            {
                return false;
            }
            Tags.Add(tag, value);
            return true;
        }
    }
}
