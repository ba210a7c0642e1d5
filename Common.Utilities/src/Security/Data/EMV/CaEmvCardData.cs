/*
 * Holds EMV card data plus a MAC value, MAC result and serial number. It can make an independent
 * copy of itself and check whether the card's dedicated file name starts with a fixed debit
 * prefix. Clone creates a new instance and passes it to Copy, which fills every field from the
 * source. IsCaEmvDebit reads only the Tags dictionary.
 */
using System;

using System.Runtime.Serialization;

namespace Common.Utilities.Security.Data.EMV
{
    [DataContract]
    class CaEmvCardData : EmvCardData, ICloneable
    {
        /// <summary>
        /// Matched as a prefix against the printable dedicated file name, so a longer value that
        /// begins with these 14 characters still counts as a match.
        /// </summary>
        private const string EmvCaDebitDfName = "A0000002771010";

        #region Data Members

        [DataMember]
        public string MacValue;

        [DataMember]
        public string SerialNo;

        [DataMember]
        public MacValidationResults MacResult;

        #endregion Data Members

        #region Constructors

        public CaEmvCardData(string key)
            : base(key)
        {
        }

        #endregion Constructors

        #region ICloneable Members

        public CaEmvCardData Clone()
        {
            // Copy assigns Modulus again after construction, along with every other field.
            var cardData = new CaEmvCardData(Modulus);
            Copy(this, cardData);
            return cardData;
        }
        internal static void Copy(CaEmvCardData source, CaEmvCardData destination)
        {
            destination.Modulus = source.Modulus;
            // Clearing first means any tags already in the destination are replaced rather than
            // merged, and Add below can't fail on a key that was already there.
            destination.Tags.Clear();
            foreach (var kvp in source.Tags)
            {
                // Each tag value gets its own byte array, so later edits to the clone's bytes
                // don't reach the source. A null value stays null.
                byte[] tempBytes = kvp.Value == null ? null : new byte[kvp.Value.Length];
                if (tempBytes != null)
                    for (int i = 0; i < kvp.Value.Length; i++)
                        tempBytes[i] = kvp.Value[i];
                destination.Tags.Add(kvp.Key, tempBytes);
            }

            // These fields are assigned directly, so any reference-typed value ends up referenced
            // by both source and destination.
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


            destination.MacValue = source.MacValue;
            destination.MacResult = source.MacResult;
            destination.BankAccountType = source.BankAccountType;
            destination.SerialNo = source.SerialNo;
            destination.TipAmount = source.TipAmount;

            destination.SignatureRequired = source.SignatureRequired;
            destination.TerminalTacDefault = source.TerminalTacDefault;
            destination.TerminalTacDenial = source.TerminalTacDenial;
            destination.TerminalTacOnline = source.TerminalTacOnline;

            destination.EmvCertifiedDevice = source.EmvCertifiedDevice;
            destination.PhysicalCardPresent = source.PhysicalCardPresent;
            destination.FormFactorIndicator = source.FormFactorIndicator;
            destination.RanAsQuickChip = source.RanAsQuickChip;
        }

        #endregion ICloneable Members

        public bool IsCaEmvDebit()
        {
            // If the dedicated file name tag is missing, the card is treated as not debit.
            if (!Tags.ContainsKey(EmvTags.DedicatedFileName))
            {
                return false;
            }

            string dfName = Common.Utilities.Utilities.EmvUtilities.GetPrintableValue(EmvTags.DedicatedFileName, Tags[EmvTags.DedicatedFileName]);

            // The length check keeps Substring from throwing. For example, a 10-character name is
            // rejected here rather than having 14 characters read from it.
            if (dfName == null || dfName.Length < EmvCaDebitDfName.Length)
                return false;

            // Uses string equality, which is ordinal and case-sensitive.
            return dfName.Substring(0, EmvCaDebitDfName.Length) == EmvCaDebitDfName;
        }
    }
}
