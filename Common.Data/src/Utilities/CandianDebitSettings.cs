using System;
using System.Linq;

namespace Common.Data.Utilities
{
    /// <summary>
    /// Enum that represents the Canadian Debit Settings stored in XL_SETTINGS
    /// </summary>
    internal enum CandianDebitSettings
    {
        /// <summary>
        /// Enum member names act as setting keys, so renaming a member changes the stored key and
        /// orphans any existing value.
        /// </summary>
        PosSequenceNumber,
        PinKey, 
        FieldKey, 
        MacKey
    }

    /// <summary>
    /// A class that encapsulates Canadian Debit Values comming from 
    /// DFT Device
    /// </summary>
    internal struct CanadianDebitValues
    {
        /// <summary>
        /// Fields mirror the enum members one to one; as a struct this is copied on assignment, and
        /// every field starts as null.
        /// </summary>
        public string PosSequenceNumber;
        public string PinKey;
        public string FieldKey;
        public string MacKey;
    }
}
