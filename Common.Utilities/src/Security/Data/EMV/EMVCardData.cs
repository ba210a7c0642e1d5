/*
 * Carries EMV card data for DataContract serialization, adding a tag-to-bytes dictionary and
 * terminal action code strings to the base secure card data. Copy copies field by field; each
 * tag's byte array is duplicated while other fields are assigned directly. Clone builds a new
 * instance from the modulus and then runs Copy. Two parsers set base-class fields from stored
 * tags: one sets the preferred language from the language preference tag, and the other sets the
 * contactless device type from the form factor indicator when the outcome tag allows it. Both rely
 * on the tags being filled before they run.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Common.Utilities.Security.Data.EMV
{

    /// <summary>
    /// The KnownType attributes let a DataContractSerializer handle the two derived types where an
    /// EmvCardData is declared.
    /// </summary>
    [DataContract]

    [KnownType(typeof(UsEmvCardData))]
    [KnownType(typeof(CaEmvCardData))]
    public class EmvCardData : SecureCardData, ICloneable
    {
        [DataMember]
        public bool RanAsQuickChip { get; set; }

        [DataMember]
        public EmvCertifiedDevices EmvCertifiedDevice;

        [DataMember]
        public Dictionary<EmvTags, byte[]> Tags = new Dictionary<EmvTags, byte[]>();

        [DataMember]
        public string TerminalTacOnline;

        [DataMember]
        public string TerminalTacDenial;

        [DataMember]
        public string TerminalTacDefault;

        [DataMember]
        public bool SignatureRequired = false;

        [DataMember]
        public BankAccountTypes BankAccountType = BankAccountTypes.Unknown;

        public EmvCardData(string key) : base(key)
        {
        }

        #region ICloneable Members

        /// <summary>
        /// Always returns a plain EmvCardData, so fields declared only by a derived type are not
        /// carried by this method.
        /// </summary>
        public EmvCardData Clone()
        {
            var clone = new EmvCardData(this.Modulus);
            Copy(this, clone);
            return clone;
        }
        /// <summary>
        /// Destination tags are cleared first so that keys already present do not make Add throw.
        /// Each byte array is copied element by element, so later edits to one instance's tag bytes
        /// do not reach the other.
        /// </summary>
        internal static void Copy(EmvCardData source, EmvCardData destination)
        {
            // General EMV Data Copy
            destination.Modulus = source.Modulus;
            destination.Tags.Clear();
            foreach (KeyValuePair<EmvTags, byte[]> kvp in source.Tags)
            {
                byte[] copy;
                if (kvp.Value != null)
                {
                    copy = new byte[kvp.Value.Length];
                    for (int i = 0; i < kvp.Value.Length; i++)
                        copy[i] = kvp.Value[i];
                }
                else
                {
                    copy = null;
                }

                destination.Tags.Add(kvp.Key, copy);
            }
            // CardData copy (From Base Class)
            destination.CardEntryMethod = source.CardEntryMethod;
            destination.ContactlessDeviceType = source.ContactlessDeviceType;
            destination.CcNum = source.CcNum;
            destination.ErrorString = source.ErrorString;
            destination.ExpMonth = source.ExpMonth;
            destination.ExpYear = source.ExpYear;
            destination.Name = source.Name;
            destination.PreferredLanguage = source.PreferredLanguage;
            destination.SecurityMethod = source.SecurityMethod;
            destination.TipAmount = source.TipAmount;
            destination.Track1 = source.Track1;
            destination.Track2 = source.Track2;
            destination.Track3 = source.Track3;
            destination.TrackData = source.TrackData;
            destination.EncryptedCardData = source.EncryptedCardData;
            destination.PinBlock = source.PinBlock;
            // Other fields
            destination.ClessMobileCVMPerformed = source.ClessMobileCVMPerformed;
            destination.ClessOnlinePinCvmFlag = source.ClessOnlinePinCvmFlag;
            destination.TipAmount = source.TipAmount;
            destination.SignatureRequired = source.SignatureRequired;
            destination.BankAccountType = source.BankAccountType;

            //Shared EMV Data
            destination.TerminalTacDefault = source.TerminalTacDefault;
            destination.TerminalTacDenial = source.TerminalTacDenial;
            destination.TerminalTacOnline = source.TerminalTacOnline;
            destination.EmvCertifiedDevice = source.EmvCertifiedDevice;
            destination.PhysicalCardPresent = source.PhysicalCardPresent;
            destination.FormFactorIndicator = source.FormFactorIndicator;
            destination.RanAsQuickChip = source.RanAsQuickChip;
        }
        #endregion

        /// <summary>
        /// Compares the first two bytes of the language tag with 0x66 and 0x72: a match selects
        /// French, and anything else selects English. A missing or null tag leaves
        /// PreferredLanguage unchanged, and the tag must hold at least two bytes.
        /// </summary>
        public void ParseLanguageCode()
        {
            if (!Tags.ContainsKey(EmvTags.LanguagePreference))
                return;
            if (Tags[EmvTags.LanguagePreference] == null)
                return;
            if (Tags[EmvTags.LanguagePreference][0] == 0x66 && Tags[EmvTags.LanguagePreference][1] == 0x72)
                PreferredLanguage = Languages.French;
            else
                PreferredLanguage = Languages.English;
        }

        /// <summary>
        /// Returns without change when the outcome tag is missing or has neither bit of mask 0x18
        /// set in its first byte. It also returns when the form factor tag is missing or has bit
        /// 0x80 set in its third byte. Both tags must be non-null, and the form factor tag must
        /// hold at least six bytes.
        /// </summary>
        public void ParseMasterCardFormFactor()
        {
            if (!Tags.ContainsKey(EmvTags.CpxContactlessTransactionOutcome1))
                return;
            if ((Tags[EmvTags.CpxContactlessTransactionOutcome1][0] & 0x18) == 0)
                return;

            if (!Tags.ContainsKey(EmvTags.FormFactorIndicator))
                return;
            if ((Tags[EmvTags.FormFactorIndicator][2] & 0x80) != 0)
                return;

            // Each byte is cast directly to a char, so the bytes must be character codes. Bytes
            // 0x30 0x32 give "02" and select KeyFob, while bytes 0x00 0x02 match no case.
            string data = ((char)(Tags[EmvTags.FormFactorIndicator][4])).ToString() + ((char)(Tags[EmvTags.FormFactorIndicator][5])).ToString();

            switch (data) //Byte 4-5 / 2 Hex Characters Representing the device type.
            {
                case "00": // 00 Payment Card (not a mobile device transaction)
                    ContactlessDeviceType = ContactlessDeviceTypes.Card;
                    break;
                case "01": // 01 Mobile Phone with Removable Secure Element controlled by MNO
                    ContactlessDeviceType = ContactlessDeviceTypes.MobilePhoneWithRemovableSecureElementControlledByMno;
                    break;
                case "02": // 02 Key Fob
                    ContactlessDeviceType = ContactlessDeviceTypes.KeyFob;
                    break;
                case "03": // 03 Watch
                    ContactlessDeviceType = ContactlessDeviceTypes.Watch;
                    break;
                case "04": // 04 Mobile Tag
                    ContactlessDeviceType = ContactlessDeviceTypes.MobileTag;
                    break;
                case "05": // 05 Wrist Band
                    ContactlessDeviceType = ContactlessDeviceTypes.WristBand;
                    break;
                case "06": // 06 Mobile Phone Case
                    ContactlessDeviceType = ContactlessDeviceTypes.MobilePhoneCase;
                    break;
                case "07": // 07 Mobile Phone with Fixed Secure Element controlled by MNO
                    ContactlessDeviceType = ContactlessDeviceTypes.MobilePhoneWithFixedSecureElementControlledByMno;
                    break;
                case "08": // 08 Mobile Phone with Removable Secure Element not controlled by MNO
                    ContactlessDeviceType = ContactlessDeviceTypes.MobilePhoneWithRemovableSecureElementNotControlledByMno;
                    break;
                case "09": // 09 Mobile Phone with Fixed Secure Element not controlled by MNO
                    ContactlessDeviceType = ContactlessDeviceTypes.MobilePhoneWithFixedSecureElementNotControlledByMno;
                    break;
                case "10": // 10 Tablet with Removable Secure Element controlled by MNO
                    ContactlessDeviceType = ContactlessDeviceTypes.TabletWithRemovableSecureElementControlledByMno;
                    break;
                case "11": // 11 Tablet with Fixed Secure Element controlled by MNO
                    ContactlessDeviceType = ContactlessDeviceTypes.TabletWithFixedSecureElementControlledByMno;
                    break;
                case "12": // 12 Tablet with Removable Secure Element not controlled by MNO
                    ContactlessDeviceType = ContactlessDeviceTypes.TabletWithRemovableSecureElementNotControlledByMno;
                    break;
                case "13": // 13 Tablet with Fixed Secure Element not controlled by MNO
                    ContactlessDeviceType = ContactlessDeviceTypes.TabletWithFixedSecureElementNotControlledByMno;
                    break;
                // Unlisted codes such as "14" leave the previous ContactlessDeviceType in place.
                default:
                    break;
            }
        }
    }
}
