/*
 * Contactless device kinds. Two negative markers, False and True, come first. The form-factor
 * codes run from 0x0 to 0xD, then 0x10 to 0x12 follow, and 0xE and 0xF are left unnamed.
 */
namespace Common.Utilities.Security.Data
{
    public enum ContactlessDeviceTypes
    {
        /// <summary>
        /// False and True are negative and so never overlap a form-factor code; Card, at 0, is
        /// therefore the default value.
        /// </summary>
        False = -2,
        True = -1,

        Card = 0x0,

        MobilePhoneWithRemovableSecureElementControlledByMno = 0x1,

        KeyFob = 0x2,

        Watch = 0x3,

        MobileTag = 0x4,

        WristBand = 0x5,

        MobilePhoneCase = 0x6,

        MobilePhoneWithFixedSecureElementControlledByMno = 0x7,

        MobilePhoneWithRemovableSecureElementNotControlledByMno = 0x8,

        MobilePhoneWithFixedSecureElementNotControlledByMno = 0x9,

        TabletWithRemovableSecureElementControlledByMno = 0xa,

        TabletWithFixedSecureElementControlledByMno = 0xb,

        TabletWithRemovableSecureElementNotControlledByMno = 0xc,

        TabletWithFixedSecureElementNotControlledByMno = 0xd,

        /// <summary>
        /// Device kinds XpressLink2 reports as a phone; no form-factor code is read into them.
        /// </summary>
        MobilePhone = 0x10,

        Tablet = 0x11,

        Watch2 = 0x12
    }
}
