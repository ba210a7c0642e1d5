/*
 * Holds the settings and UI state of one MID entry: selection and enable flags, identifiers and
 * five key strings, market type, a transaction folder, ACH values, offline settings and an EMV
 * type. Every settable property except NewOfflineCheck raises PropertyChanged with its own name
 * through Notify on every set. IpOnly also writes TransactionFolder, so folder and IP-only state
 * move together. OfflineEligible is computed on each read from MarketType and EmvMidType and
 * raises no event of its own. Clone returns a shallow copy, and ToString returns Name, so list
 * controls show the name.
 */
using System.ComponentModel;

namespace Common.Data.Models.Merchant
{
    public class ModelMid : INotifyPropertyChanged, System.ICloneable
    {
        /// <summary>
        /// Starts false; nothing here sets it, so callers decide when an entry counts as new.
        /// </summary>
        private bool _isNewMid;
        public bool IsNewMid
        {
            get { return _isNewMid; }
            set
            {
                _isNewMid = value;
                Notify("IsNewMid");
            }
        }

        /// <summary>
        /// Plain auto-property with no change event, so a view bound to it will not see later
        /// changes.
        /// </summary>
        public bool NewOfflineCheck { get; set; }


        private bool _selected;
        public bool Selected
        {
            get { return _selected; }
            set
            {
                _selected = value;
                Notify("Selected");
            }
        }

        /// <summary>
        /// Starts true, so a new entry is enabled unless a caller turns it off.
        /// </summary>
        private bool _enabled = true;
        public bool Enabled
        {
            get { return _enabled; }
            set
            {
                _enabled = value;
                Notify("Enabled");
            }
        }

        /// <summary>
        /// Also starts true. Unlike ImportSelected, which starts false, this flag has a default set
        /// here.
        /// </summary>
        private bool _importEnabled = true;
        public bool ImportEnabled
        {
            get { return _importEnabled; }
            set
            {
                _importEnabled = value;
                Notify("ImportEnabled");
            }
        }

        private bool _importSelected;
        public bool ImportSelected
        {
            get { return _importSelected; }
            set
            {
                _importSelected = value;
                Notify("ImportSelected");
            }
        }

        private string _name;
        public string Name
        {
            get { return _name; }
            set
            {

                _name = value;
                Notify("Name");
            }
        }
        private string _nickname;
        public string Nickname
        {
            get { return _nickname; }
            set
            {

                _nickname = value;
                Notify("Nickname");
            }
        }
        private string _terminalType;
        public string TerminalType
        {
            get { return _terminalType; }
            set
            {

                _terminalType = value;
                Notify("TerminalType");
            }
        }

        /// <summary>
        /// True only when MarketType is not "C" and EmvMidType is 0. For example, "R" with 0 gives
        /// true, "C" with 0 gives false, and "R" with 1 gives false. A null MarketType counts as
        /// not "C". No "OfflineEligible" event is raised when either input changes.
        /// </summary>
        public bool OfflineEligible
        {
            get { return MarketType != "C" && EmvMidType == 0; }
        }

        private int _processor;
        public int Processor
        {
            get { return _processor; }
            set
            {
                _processor = value;
                Notify("Processor");
            }
        }
        private string _mid;
        public string Mid
        {
            get { return _mid; }
            set
            {
                _mid = value;
                Notify("Mid");
            }
        }

        /// <summary>
        /// MidKey1 through MidKey5 are five independent strings that start null. No setter links,
        /// checks or clears another.
        /// </summary>
        private string _midKey1;
        public string MidKey1
        {
            get { return _midKey1; }
            set
            {
                _midKey1 = value;
                Notify("MidKey1");
            }
        }

        private string _midKey2;
        public string MidKey2
        {
            get { return _midKey2; }
            set
            {
                _midKey2 = value;
                Notify("MidKey2");
            }
        }

        private string _midKey3;
        public string MidKey3
        {
            get { return _midKey3; }
            set
            {
                _midKey3 = value;
                Notify("MidKey3");
            }
        }

        private string _midKey4;
        public string MidKey4
        {
            get { return _midKey4; }
            set
            {
                _midKey4 = value;
                Notify("MidKey4");
            }
        }

        private string _midKey5;
        public string MidKey5
        {
            get { return _midKey5; }
            set
            {
                _midKey5 = value;
                Notify("MidKey5");
            }
        }

        /// <summary>
        /// Feeds OfflineEligible. Its setter raises only "MarketType", so listeners that depend on
        /// eligibility must re-read it themselves.
        /// </summary>
        private string _marketType;
        public string MarketType
        {
            get { return _marketType; }
            set
            {
                _marketType = value;
                Notify("MarketType");
            }
        }

        /// <summary>
        /// Also written by the IpOnly setter. Setting a path here directly does not clear IpOnly,
        /// so IpOnly true with a real folder is possible.
        /// </summary>
        private string _transactionFolder;
        public string TransactionFolder
        {
            get { return _transactionFolder; }
            set
            {
                _transactionFolder = value;
                Notify("TransactionFolder");
            }
        }

        private bool _default;
        public bool Default
        {
            get { return _default; }
            set
            {
                _default = value;
                Notify("Default");
            }
        }

        private bool _ipOnly;
        public bool IpOnly
        {
            get { return _ipOnly; }
            set
            {
                _ipOnly = value;
                // Turning IP-only on replaces the folder with the "<IP Only>" marker. Turning it
                // off clears the folder only if it still holds that marker, so a real path set in
                // between is kept. For example, folder "C:\Tx" then IpOnly true gives "<IP Only>",
                // and then IpOnly false gives "", not "C:\Tx". The TransactionFolder setter raises
                // its own event before "IpOnly" is raised.
                TransactionFolder = value ? "<IP Only>" : TransactionFolder == "<IP Only>" ? "" : TransactionFolder;
                Notify("IpOnly");
            }
        }

        private string _achMerchantId;
        public string AchMerchantId
        {
            get { return _achMerchantId; }
            set
            {
                _achMerchantId = value;
                Notify("AchMerchantId");
            }
        }

        private string _achRegKey;
        public string AchRegKey
        {
            get { return _achRegKey; }
            set
            {
                _achRegKey = value;
                Notify("AchRegKey");
            }
        }


        private bool _offlineEnabled;
        public bool OfflineEnabled
        {
            get { return _offlineEnabled; }
            set
            {
                _offlineEnabled = value;
                Notify("OfflineEnabled");
            }
        }

        /// <summary>
        /// Starts as "MERCHANT" rather than null.
        /// </summary>
        private string _offlineLiability = "MERCHANT";
        public string OfflineLiability
        {
            get { return _offlineLiability; }
            set
            {
                _offlineLiability = value;
                Notify("OfflineLiability");
            }
        }

        /// <summary>
        /// A string limit kept beside the decimal OfflineApprovalLimit. Neither setter converts or
        /// updates the other.
        /// </summary>
        private string _offlineNornezaApprovalLimit;
        public string OfflineNornezaApprovalLimit
        {
            get { return _offlineNornezaApprovalLimit; }
            set
            {
                _offlineNornezaApprovalLimit = value;
                Notify("OfflineNornezaApprovalLimit");
            }
        }

        /// <summary>
        /// Decimal that defaults to 0. No range check is made, so negative values are stored.
        /// </summary>
        private decimal _offlineApprovalLimit;
        public decimal OfflineApprovalLimit
        {
            get { return _offlineApprovalLimit; }
            set
            {
                _offlineApprovalLimit = value;
                Notify("OfflineApprovalLimit");
            }
        }

        private string _offlineVoiceAuthPhoneNum;
        public string OfflineVoiceAuthPhoneNum
        {
            get { return _offlineVoiceAuthPhoneNum; }
            set
            {
                _offlineVoiceAuthPhoneNum = value;
                Notify("OfflineVoiceAuthPhoneNum");
            }
        }

        private string _offlineHealthIpAddress;
        public string OfflineHealthIpAddress
        {
            get { return _offlineHealthIpAddress; }
            set
            {
                _offlineHealthIpAddress = value;
                Notify("OfflineHealthIpAddress");
            }
        }

        /// <summary>
        /// Feeds OfflineEligible, where only 0 allows eligibility. Its setter raises only
        /// "EmvMidType".
        /// </summary>
        private int _emvMidType;

        public int EmvMidType
        {
            get { return _emvMidType; }
            set
            {
                _emvMidType = value;
                Notify("EmvMidType");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void Notify(string propName)
        {
            if (PropertyChanged != null) { PropertyChanged(this, new PropertyChangedEventArgs(propName)); }
        }

        /// <summary>
        /// MemberwiseClone copies every field one level deep, including the PropertyChanged
        /// delegate field. The copy therefore starts with the same subscribers as the original
        /// until they are removed. Strings are shared, but strings cannot be changed in place.
        /// </summary>
        public object Clone()
        {
            return MemberwiseClone();
        }

        /// <summary>
        /// Returns Name as is, so an entry with no name yields null.
        /// </summary>
        public override string ToString()
        {
            return Name;
        }
    }
}
