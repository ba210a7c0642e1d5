/*
 * Enumerates phone-home response statuses, each serialized to XML as a single-letter code through
 * its XmlEnum attribute.
 */
using System.Xml.Serialization;

namespace CalraNix.Common.Helper
{
    public enum PhoneHomeResponseStatus
    {
        [XmlEnum("N")] No,
        [XmlEnum("C")] CritialUpgrade,
        [XmlEnum("W")] GatewayConversion,
        [XmlEnum("M")] Message,
        [XmlEnum("T")] TidSwap,
        [XmlEnum("N")] XGiftSwitch
    }
}
