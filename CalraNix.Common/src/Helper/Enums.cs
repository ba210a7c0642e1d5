/*
 * Defines enums for file operation kinds, directory-or-file targets, phone-home callers,
 * phone-home response states and SQL command kinds. When serialized by XmlSerializer,
 * PhoneHomeResponseStatus members are written as the single-letter codes in their XmlEnum
 * attributes rather than as their names.
 */
using System.Xml.Serialization;

namespace CalraNix.Common.Helper
{
    public enum OperationType
    {
        Copy,
        Delete,
        Execute,
        Include,
        Move,
        RegisterCom,
        Terminate,
    }

    public enum IoType
    {
        Directory,
        File
    }

    /// <summary>
    /// Every member has an explicit value, so the stored or transmitted numbers stay fixed even if
    /// members are reordered. The values 3 and 6 have no member.
    /// </summary>
    public enum WhatsPhoningPhone
    {
        VelraLioGlobal = 1,
        VelraLioConcord = 2,
        VelraLioXWeb = 4,
        VelraLioXGift = 5,
        VelraLioXGiftThroughXWeb = 7,
        // 6 is depricated and should never be used again.
        XpressLinkCloud = 8,
        XpressLink2 = 9,
    }

    public enum PhoneHomeResponseStatus
    {
        [XmlEnum("N")]
        No,
        [XmlEnum("C")]
        CritialUpgrade,
        [XmlEnum("W")]
        GatewayConversion,
        [XmlEnum("M")]
        Message,
        [XmlEnum("T")]
        TidSwap,
        [XmlEnum("N")] 
        XGiftSwitch
    }

    public enum SqlCommandType
    {
        Delete,
        Insert,
        Select,
        Update,
    }
}
