/*
 * Base for the tag lists: a dictionary keyed by EmvTags plus an optional one-byte Prefix that
 * GenericCommand.Add(TlvList) writes as the field delimiter, with 0 meaning none.
 */
using System.Collections.Generic;
using System.Globalization;
using Common.Utilities.Security.Data;

namespace VelraLio.Hardware.PinPad.Devices.Serial
{
    using EmvTags = Common.Utilities.Security.Data.EmvTags;

    internal abstract class TlvList
    {
        protected Dictionary<EmvTags, byte[]> Tags;
        public byte Prefix { get; private set; }

        public abstract byte[] ToByteArray();

        protected TlvList(string prefixAsHexString)
        {
            Tags = new Dictionary<EmvTags, byte[]>();
            if (prefixAsHexString == null)
            {
                Prefix = 0;
                return;
            }
            // Only null maps to 0; an empty or non-hex string makes byte.Parse throw.
            Prefix = byte.Parse(prefixAsHexString, NumberStyles.HexNumber);
        }

        /// <summary>
        /// Compares position by position the byte tag with the low 8 bits of each character; a null
        /// argument or a length difference returns false.
        /// </summary>
        protected static bool VerifyTagsMatch(byte[] byteTag, string stringTag)
        {
            if (byteTag == null || stringTag == null)
            {
                return false;
            }
            if (byteTag.Length != stringTag.Length)
            {
                return false;
            }
            for (int i = 0; i < byteTag.Length; i++)
            {
                if (byteTag[i] != (byte)stringTag[i])
                {
                    return false;
                }
            }
            return true;
        }
    }
}
