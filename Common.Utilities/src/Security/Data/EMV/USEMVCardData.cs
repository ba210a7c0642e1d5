/*
 * Extends EMV card data with a PinEntrySuccessful flag and its own SignatureRequired field, which
 * hides the base field of the same name. It also gives the subtype its own Clone and Copy. Copy
 * repeats the base copy steps against the derived type, duplicating each tag's bytes, and adds the
 * new flag.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Common.Utilities.Security.Data.EMV
{
    [DataContract]
    internal class UsEmvCardData : EmvCardData, ICloneable
    {
        /// <summary>
        /// Hides EmvCardData.SignatureRequired. Code holding an EmvCardData reference reads the
        /// base field, while a UsEmvCardData reference reads this one.
        /// </summary>
        [DataMember]
        public bool SignatureRequired = false;

        [DataMember]
        public bool PinEntrySuccessful;

        public UsEmvCardData(string key) : base(key)
        {
        }

        #region ICloneable Members

        /// <summary>
        /// Hides the base Clone, so the static type of the reference decides which runs. Through an
        /// EmvCardData reference, the base version returns a plain EmvCardData.
        /// </summary>
        public UsEmvCardData Clone()
        {
            var clone = new UsEmvCardData(this.Modulus);
            Copy(this, clone);
            return clone;
        }

        /// <summary>
        /// Sets only the derived SignatureRequired, so the clone's base SignatureRequired keeps its
        /// default of false.
        /// </summary>
        internal static void Copy(UsEmvCardData source, UsEmvCardData destination)
        {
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

                // Destination tags were cleared just above, so Add cannot meet an existing key
                // here.
                destination.Tags.Add(kvp.Key, copy);
            }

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
            destination.ClessMobileCVMPerformed = source.ClessMobileCVMPerformed;
            destination.ClessOnlinePinCvmFlag = source.ClessOnlinePinCvmFlag;
            destination.SignatureRequired = source.SignatureRequired;
            destination.BankAccountType = source.BankAccountType;
            // This flag is copied only by this overload; the base Copy has no knowledge of it.
            destination.PinEntrySuccessful = source.PinEntrySuccessful;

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

        public bool IsUsEmvDebit()
        {
            return false;
        }

    }
}
