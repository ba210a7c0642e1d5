using Common.Utilities.Utilities;

namespace Common.Utilities.Security.Data.EMV
{
    /// <summary>
    /// One BER-TLV data object as it was read: the tag bytes, the length bytes exactly as encoded
    /// (short form, or 0x8n followed by n bytes) and the value. A constructed tag keeps its nested
    /// objects encoded in the value.
    /// </summary>
    internal class BerTlvObject
    {
        private readonly byte[] _tagBytes;
        private readonly byte[] _lengthBytes;

        public BerTlvObject(byte[] tagBytes, byte[] lengthBytes, byte[] valueBytes)
        {
            _tagBytes = tagBytes;
            _lengthBytes = lengthBytes;
            ValueBytes = valueBytes;
            EmvTag = EmvUtilities.GetTagFromBytes(tagBytes);
        }

        /// <summary>
        /// EmvTags.Unknown when the tag is not in the EMV tag table.
        /// </summary>
        public EmvTags EmvTag { get; private set; }

        public byte[] ValueBytes { get; private set; }

        /// <summary>
        /// The object encoded again as uppercase hex, tag then length then value, so joining the
        /// objects of a parse gives back the parsed data without its padding.
        /// </summary>
        public override string ToString()
        {
            return StringUtilities.GetHexString(_tagBytes) + StringUtilities.GetHexString(_lengthBytes) +
                   StringUtilities.GetHexString(ValueBytes);
        }
    }
}
