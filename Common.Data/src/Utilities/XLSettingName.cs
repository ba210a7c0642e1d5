using System;
using Common.Data.Models;
using System.Xml.Serialization;
using System.IO;
using Common.Data.Utilities.DeviceUpdateRequest;
using Common.Data.Virtualization;

namespace Common.Data.Utilities
{
    /// <summary>
    /// Holds the Known Setting Names Stored in the XL_SETTINGS Table
    /// </summary>
    internal static class XLSettingName
    {
        /// <summary>
        /// Use Keyed Entry if the PIN Pad Fallsback. If False the
        /// Transaction will be halted if the device doesn't respond
        /// </summary>
        public const string AllowKeyedFallback = "KeyedFallback";

        /// <summary>
        /// Combination of MEU Token and Amount Entered to compare
        /// with that of DFT Device
        /// </summary>
        public const string AutoKeyChangeToken = "AutoKeyChangeToken";

        /// <summary>
        /// Settings the last KeyChangeToken for Devices of RSA_45 Variant - Rambo
        /// </summary>
        public const string RsaKeyChangeToken = "RsaKeyChangeToken";

        /// <summary>
        /// Setting Indicates whether POS Must Cause the KeyCaFile Refresh - Canadian Debit Payment Method Only
        /// </summary>
        public const string CaKeyFileLoadRequired = "CAKeyFileLoadRequired";

        /// <summary>
        /// For Keeping track how often a user is prompted for key update. 
        /// This is used when key download fails repeatedly, then the POS is asked to stop processing 
        /// Canadian Debit all together.
        /// </summary>
        public const string LastCaKeyFileLoadPrompt = "LastCaKeyFileLoadPrompt";

        /// <summary>
        /// For Keeping track of the last attempt for Ca Key Download Attempt
        /// </summary>
        public const string CaKeyFileLoadTime = "CaKeyFileLoadTime";

        /// <summary>
        /// If True, Force Key Update during the transaction
        /// </summary>
        public const string ForceCaKeyUpdateDuringTransaction = "ForceCaKeyUpdateDuringTransaction";

        /// <summary>
        /// This will restrict the maximum number of times a user will be prompted to update the ca keys
        /// </summary>
        public const string CaKeyFileLoadPostponeCount = "CaKeyFileLoadPostponeCount";

        /// <summary>
        /// Each Device will have a different Ca File version. This will be retrieved via echo_host response.
        /// </summary>
        public const string CaKeyFileVersionOnDevice = "CaKeyFileVersionOnDevice";

        /// <summary>
        /// CA Key File Version Currently Being Used (Database Storage Mechanism)
        /// </summary>
        public const string CaKeyFileVersionCurrent = "CaKeyFileVersionCurrent";

        /// <summary>
        /// Holds the Trasaction Sequence Counter i.e MerchtTranSeqCounter
        /// </summary>
        public const string TransactionSequenceCounter = "TransactionSequenceCounter";

        /// <summary>
        /// Indicates whether the Merchant Operates in Quick Chip Mode or not.
        /// The two values are either QUICK_CHIP or EMV.
        /// </summary>
        public const string MerchantTypeIndicator = "MerchantTypeIndicator";

        /// <summary>
        /// As a stored setting name, changing this string makes values saved under the old name
        /// unreadable.
        /// </summary>
        public const string PreviousMaskedCard = "PreviousMaskedCard";
    }
}
