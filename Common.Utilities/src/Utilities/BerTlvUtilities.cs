using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Common.Utilities.Security.Data;
using Common.Utilities.Security.Data.EMV;

namespace Common.Utilities.Utilities
{
    internal static class BerTlvUtilities
    {
        /// <summary>
        /// This joins the string form of each object in enumeration order. An empty sequence gives
        /// an empty string.
        /// </summary>
        public static string GetCompleteTlvString(IEnumerable<BerTlvObject> listTlvObjects)
        {
            return listTlvObjects.Aggregate(string.Empty,
                                            (current, tlvObject) => current + tlvObject.ToString());
        }
        /// <summary>
        ///     Adds each known tag and tag value pair to the dictionary
        /// </summary>
        /// <param name="data"></param>
        /// <param name="outPutDictionary"></param>
        /// <returns></returns>
        public static bool ParseDataForTagsAndValues(byte[] data, Dictionary<EmvTags, byte[]> outPutDictionary)
        {
            // A null dictionary is replaced by a local one, so the caller never sees the parsed
            // results; only the return value is useful.
            if (outPutDictionary == null) outPutDictionary = new Dictionary<EmvTags, byte[]>();

            var ret = false;

            var listTlvObjects = ParseDataForTagsAndValues(data);

            var unknownTag = false;

            // Add throws if the same known tag appears twice in the data.
            foreach (var tlvObject in listTlvObjects)
            {
                if (tlvObject.EmvTag != EmvTags.Unknown)
                {
                    outPutDictionary.Add(tlvObject.EmvTag, tlvObject.ValueBytes);
                }
                else
                    unknownTag = true;
            }

            // The result is true only when every parsed tag is known. Known tags are still added
            // even when the result is false.
            if (unknownTag)
                ret = false;
            else
                ret = true;
            return ret;
        }

        /// <summary>
        ///     Returns a list of TLV objects, one for each tag/value pair.
        ///     See Wikipedia: http://en.wikipedia.org/wiki/Type-Length-Value
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public static List<BerTlvObject> ParseDataForTagsAndValues(byte[] data)
        {
            var listTlv = new List<BerTlvObject>(); // to output

            if (data == null) return listTlv; 

            var iLen = data.Length;
            if (iLen < 2) return listTlv;
              
            var pointer = 0;
            while (pointer < iLen)
            {
                // Zero bytes between objects are treated as padding and skipped.
                if (data[pointer] == 0x00)
                {
                    pointer++;
                    continue; //a valid TLV object cannot start with 0x0000.
                }

                // Low five bits all set (0x1F) mean the tag continues into more bytes. Each
                // following byte with bit 0x80 set adds another byte, and the first byte with that
                // bit clear ends the tag. For example, 9F 02 is a two-byte tag.
                var iTagClass = data[pointer] & 0x1F;
                var strId = string.Empty;
                if (iTagClass == 0x1F)
                {
                    strId += data[pointer].ToString("X2");
                    pointer++;
                    if (pointer >= iLen) break;
                    iTagClass = data[pointer] & 0x80;
                    while (iTagClass == 0x80)
                    {
                        strId += data[pointer].ToString("X2");
                        pointer++;
                        if (pointer >= iLen) break;
                        iTagClass = data[pointer] & 0x80;
                    }
                    if (pointer >= iLen) break;
                }

                strId += data[pointer].ToString("X2"); //last byte of the tag id.
                pointer++;
                if (pointer >= iLen) break;

                var tag = StringUtilities.GetBytesFromHexString(strId);

                // Short form is a length byte below 0x80 that holds the length itself. Long form
                // is 0x8n followed by n length bytes, for example 81 C8 meaning 200.
                iTagClass = data[pointer] & 0x80;

                byte[] lengthBytes;
                if (iTagClass == 0x80)
                {
                    //multi-byte lenth
                    var iLengthOfLength = data[pointer] & 0x7F;
                    // Only one to four length bytes are accepted. The check also makes sure all of
                    // them fit in the buffer.
                    if (iLengthOfLength < 1 || iLengthOfLength > 4 || pointer + iLengthOfLength >= iLen) break;
                    var strLengthBytes = data[pointer].ToString("X2");
                    pointer++;
                    for (var i = 0; i < iLengthOfLength; i++)
                    {
                        strLengthBytes += data[pointer].ToString("X2");
                        pointer++;
                    }
                    lengthBytes = StringUtilities.GetBytesFromHexString(strLengthBytes);
                }
                else
                {
                    lengthBytes = new[] { data[pointer] };
                    pointer++;
                }

                //the data after the length bytes is the tag value.
                var valueLength = GetLengthFromBytes(lengthBytes);
                // This rejects a value that would run past the end of the data. A negative length
                // can come from four length bytes with the top bit set.
                if (valueLength < 0 || valueLength > iLen - pointer) break;

                var value = new byte[valueLength];
                for (var i = 0; i < value.Length; i++)
                {
                    value[i] = data[pointer + i];
                }

                pointer += valueLength;

                listTlv.Add(new BerTlvObject(tag, lengthBytes, value));
            }
            return listTlv;
        }

        public static bool IsValidTag(string tag)
        {
            try
            {
                // A tag is accepted if its tag bytes can be walked without running off the array.
                // Bad hex or a truncated multi-byte tag lands in the catch and gives false.
                var dataBytes = StringUtilities.GetBytesFromHexString(tag);
                var pointer = 0;

                if (dataBytes[pointer] == 0x00)
                {
                    return false; //this is indicating a null string but should have been caught earlier.
                }

                var iTagClass = dataBytes[pointer] & 0x1F;
                var strId = string.Empty;
                if (iTagClass == 0x1F)
                {
                    strId += dataBytes[pointer].ToString("X2");
                    pointer++;
                    iTagClass = dataBytes[pointer] & 0x80;
                    while (iTagClass == 0x80)
                    {
                        strId += dataBytes[pointer].ToString("X2");
                        pointer++;
                        iTagClass = dataBytes[pointer] & 0x80;
                    }
                }                 
            }
            catch  { return false; }
            return true;
        }
        /// <summary>
        /// Returns a BER length as hex. For example, 100 gives "64", 200 gives "81C8" and 300 gives
        /// "82012C".
        /// </summary>
        public static string GetLengthStringFromInt(int length)
        {
            //single byte types are 0 - 127 if high bit is clear then this character says the length
            if (length <= 0x7F)
            {
                return length.ToString("X2");
            }
            //multi-byte types are 128-255 if high bit is set then this character says how many bytes the length takes.
            //the max length of a TLV value is 2 bytes (an int) because the int is < 255 so it takes up to 3 bytes.

            //length bytes have an odd length.
            var data = length.ToString("X2");

            if (data.Length % 2 != 0)
                data = "0" + data;

            if (data.Length > 18)
                return "ERR"; //we have too much data.

            var numberOfLengthBytes = data.Length / 2;

            return "8" + numberOfLengthBytes + data;
        }

        /// <summary>
        ///     Will return length based one, two or three bytes.
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public static int GetLengthFromBytes(byte[] data)
        {
            var pointer = 0;
            int length;
            if ((data[0] & 0x80) == 0x80)
            {
                //multi-byte types are 128-255 if high bit is set then this character says how many bytes the length takes.
                var numLenBytes = data[0] & 0x7F;
                pointer++;
                var strLength = string.Empty;
                for (var i = 0; i < numLenBytes; i++)
                {
                    strLength += data[pointer].ToString("X2");
                    pointer++;
                }
                length = int.Parse(strLength, NumberStyles.HexNumber);
            }
            else
            {
                //single byte types are 0 - 127 if high bit is clear then this character says the length
                length = data[pointer] & 0x7F;
            }
            return length;
        }
    }
}
