/*
 * Holds a list of tags without values. Add stores each tag's byte encoding, and ToByteArray
 * concatenates those encodings in the dictionary's enumeration order. ParseDataForValues reads a
 * reply that echoes these tags in that same order, each followed by a one-byte length and the
 * value. The static ParseDataForTagsAndValues instead reads a stream that describes itself, with
 * two-byte tags and two-byte lengths.
 */
using System;
using System.Collections.Generic;
using Common.Utilities.Security.Data;
using VelraLio.Hardware.PinPad.Helper;
using static VelraLio.Hardware.PinPad.Helper.Utility;

namespace VelraLio.Hardware.PinPad.Devices.Serial
{
    using EmvTags = Common.Utilities.Security.Data.EmvTags;

    internal class TagList : TlvList
    {
        public TagList(string prefixAsHexString = null)
            : base(prefixAsHexString)
        { }

        public override byte[] ToByteArray()
        {
            var byteArray = new List<byte>();
            foreach (byte[] value in Tags.Values)
            {
                byteArray.AddRange(value);
            }
            return byteArray.ToArray();
        }

        /// <summary>
        /// Rejects tag 0 and a tag already present, returning false and leaving the list unchanged.
        /// </summary>
        public bool Add(EmvTags tag)
        {
            if (tag == 0 || Tags.ContainsKey(tag))
            {
                return false;
            }
            Tags.Add(tag, Common.Utilities.Utilities.EmvUtilities.GetBytesFromTag(tag));
            return true;
        }

        /// <summary>
        /// Each entry is two tag bytes (a leading 00 means a one-byte tag in the second byte), a
        /// big-endian two-byte length, then the value. Example: 9F 02 00 06 plus six bytes gives
        /// tag {9F 02} and advances index by 10. A totalBytes of -1 means everything from offset to
        /// the end.
        /// </summary>
        public static bool ParseDataForTagsAndValues(int offset, byte[] data, Dictionary<EmvTags, byte[]> outTagsWithValues, out int lastByteRead, bool preventDuplicates = false, int totalBytes = -1) // assume whole buffer
        {
            lastByteRead = -1;
            if (data == null || outTagsWithValues == null)
            {
                return false;
            }
            if (data.Length < 4 || (totalBytes > -1 && data.Length < totalBytes + offset))
            {
                return false;
            }
            try
            {
                if (totalBytes == -1)
                {
                    totalBytes = data.Length - offset;
                }
                int index = offset;
                while (index < offset + totalBytes)
                {
                    EmvTags tag;
                    if (data[index] == 0)
                    {
                        tag = Common.Utilities.Utilities.EmvUtilities.GetTagFromBytes(new[] {data[index + 1]});
                    }
                    else
                    {
                        tag = Common.Utilities.Utilities.EmvUtilities.GetTagFromBytes(new[] {data[index], data[index + 1]});
                    }
                    index += 2;
                    // A tag already in the dictionary counts as a duplicate, whether it came from
                    // this call or was there before.
                    if (outTagsWithValues.ContainsKey(tag))
                    {
                        if (preventDuplicates)
                        {
                            return false;
                        }
                    }
                    int valueLength = (data[index] << 8) + data[index + 1];
                    index += 2;
                    var value = new byte[valueLength];
                    for (int i = 0; i < value.Length; i++)
                    {
                        value[i] = data[index + i];
                    }
                    index += valueLength;

                    if (outTagsWithValues.ContainsKey(tag))
                    {
                        outTagsWithValues[tag] = value;
                    }
                    else
                    {
                        outTagsWithValues.Add(tag, value);
                    }
                }
                // lastByteRead is the position of the last byte consumed. If the data ends
                // mid-entry, the exception path returns false, and entries already added stay in
                // the dictionary.
                lastByteRead = index - 1;
                return true;
            }
            catch (Exception e)
            {
                Log.LogException(e, false);
                return false;
            }
        }

        /// <summary>
        /// Walks Tags in order: the text at index must hold the tag bytes, followed by a one-byte
        /// length and that many characters, each narrowed to a byte. A length of 0 stores null. A
        /// mismatch returns false and keeps the tags already added. Running past the end throws,
        /// and the catch returns false without logging.
        /// </summary>
        public bool ParseDataForValues(int offset, SensitiveString data, Dictionary<EmvTags, byte[]> outTagsWithValues, out int lastByteRead, bool preventDuplicates = false)
        {
            lastByteRead = -1;

            if (data == null || outTagsWithValues == null)
            {
                return false;
            }

            try
            {
                int index = offset;
                foreach (var tag in Tags)
                {
                    string tagString = (data.Substring(index, tag.Value.Length)).ToString();
                    if (!VerifyTagsMatch(tag.Value, tagString))
                    {
                        return false;
                    }
                    index += tag.Value.Length;

                    int valueLength = data[index++];
                    byte[] value;
                    if (valueLength == 0)
                    {
                        value = null;
                    }
                    else
                    {
                        value = new byte[valueLength];
                        for (int i = 0; i < value.Length; i++)
                        {
                            value[i] = (byte)data[index++];
                        }
                    }
                    if (!outTagsWithValues.ContainsKey(tag.Key))
                    {
                        outTagsWithValues.Add(tag.Key, value);
                    }
                    else
                    {
                        if (!preventDuplicates)
                        {
                            outTagsWithValues[tag.Key] = value;
                        }
                        else
                        {
                            return false;
                        }
                    }
                }
                lastByteRead = index - 1;
                return true;
            }
            catch
            {
                return false;
            }
        }
    }
}
