/*
 * Models one application user for editing and binding: login name, password hash and salt, four
 * earlier password hashes, lockout and password-change dates, and many boolean rights covering
 * transaction types, server tasks and screens. Each property writes its private field and then
 * raises PropertyChanged with its own name. ForcePwChangeNumDays and AllowUserToChangePw also
 * raise NumberOfDaysRemainingTillChange, which is computed from them. Clone makes a shallow copy,
 * so the copy shares the AvailableMids list with the original.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;

namespace Common.Data.Models.Security
{
    /// <summary>
    /// Public and cloneable. All rights default to false and the numeric settings to zero, so a
    /// fresh instance grants nothing until its flags are set.
    /// </summary>
    public class ModelUser : INotifyPropertyChanged, ICloneable
    {
        /// <summary>
        /// MemberwiseClone copies every field as is. Value fields such as the flags and dates
        /// become independent, but the clone shares the same List instance for AvailableMids, so
        /// adding an entry through either object shows in both. The event's backing delegate is
        /// copied too, so handlers subscribed to the original before cloning also receive the
        /// clone's notifications.
        /// </summary>
        public object Clone()
        {
            return MemberwiseClone();
        }

        #region Private Data
        private bool _isNewUser;
        private bool _enableuser;
        private string _username;
        /// <summary>
        /// Starts as an empty list rather than null, so a new user can be added to without a null
        /// check. The AvailableMids setter can still replace it with null.
        /// </summary>
        private List<string> _availableMids = new List<string>();
        /// <summary>
        /// Both settings default to zero and are not range-checked. With ForcePwChangeNumDays at
        /// zero, NumberOfDaysRemainingTillChange reports the whole days already elapsed since the
        /// last change, negated; for example, 3.4 days elapsed gives -3.
        /// </summary>
        private int _forcepwchangenumdays;
        private int _autologoutminutes;
        /// <summary>
        /// The current local time is formatted with the invariant culture, whose general pattern
        /// has no fractional seconds, and then parsed back. The default is therefore the current
        /// time truncated to whole seconds, with an unspecified DateTimeKind; for example,
        /// 14:05:09.731 becomes 14:05:09.
        /// </summary>
        private DateTime _lastpwchangedate = DateTime.Parse(DateTime.Now.ToString(CultureInfo.InvariantCulture), CultureInfo.InvariantCulture);
        /// <summary>
        /// The same format-and-parse round trip applied to DateTime.MinValue gives back
        /// DateTime.MinValue unchanged, so a new user's lock start lies at the earliest
        /// representable moment.
        /// </summary>
        private DateTime _lockstartdatetime = DateTime.Parse(DateTime.MinValue.ToString(CultureInfo.InvariantCulture), CultureInfo.InvariantCulture);

        /// <summary>
        /// Four previous password hashes sit in separate fields. No code in this class moves them
        /// along when PasswordHash changes, so any shifting between them is left to the caller.
        /// </summary>
        private string _oldpassword4Hash;
        private string _oldpassword3Hash;
        private string _oldpassword2Hash;
        private string _oldpassword1Hash;
        /// <summary>
        /// Rights for individual transaction types. Like every bool here they default to false, so
        /// each must be granted explicitly.
        /// </summary>
        private bool _transfleetforce;
        private bool _transfleetpreauth;
        private bool _transfleetpurchase;
        private bool _transcheckverify;
        private bool _transcheckcredit;
        private bool _transchecksale;
        private bool _transebtcashbenefit;
        private bool _transebtforce;
        private bool _transebtreturn;
        private bool _transebtsale;
        private bool _transgiftreplaceaccount;
        private bool _transgiftcombineaccounts;
        private bool _transgiftbalance;
        private bool _transgiftvoid;
        private bool _transgiftadjustment;
        private bool _transgiftreturn;
        private bool _transdebitpurchase;
        private bool _transdebitreturn;
        private bool _transadjustment;
        private bool _transcheck;
        private bool _transvoid;
        private bool _transpreauth;
        private bool _transforce;
        private bool _transreturn;

        private bool _transpurchase;
        private bool _voiceAuthInfo;
        private bool _allmids;
        private bool _checkforupdates;
        private bool _processor;
        private bool _setup;
        private bool _transactionlookup;
        private bool _settlement;
        private bool _reports;
        /// <summary>
        /// Rights for server-side tasks, kept apart from the transaction rights above.
        /// Administrator is one more independent flag and does not switch any of the others on.
        /// </summary>
        private bool _serverExportAliasMap;
        private bool _serverConvertToXWeb;
        private bool _serverImportDb;
        private bool _serverRestore;
        private bool _serverBackup;
        private bool _serverenckey;
        private bool _serverpurge;
        private bool _serversetup;
        private bool _serverprocessofflinefiles;
        private bool _serverofflineprocessing;
        private bool _administrator;
        /// <summary>
        /// Hash and salt are stored as plain strings; this class neither computes nor checks a
        /// hash.
        /// </summary>
        private string _passwordhash;
        private bool _transGiftActive;
        private bool _transGiftIssue;
        private bool _transGiftPurchase;
        /// <summary>
        /// Two per-user password policy flags. Only _allowUserToChangePw is read elsewhere in the
        /// class, by NumberOfDaysRemainingTillChange.
        /// </summary>
        private bool _forcePwComplexity;
        private bool _allowUserToChangePw;
        private bool _transGiftMultiIssue;
        private bool _transGiftMultiIssueValue;
        /// <summary>
        /// A plain flag with no effect on any other property here.
        /// </summary>
        private bool _accountStrongConverted;
        private string _salt;
        #endregion

        #region Properties
        #region Events
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Private, so a derived class cannot raise PropertyChanged through it. The null test skips
        /// the call when no handler is attached.
        /// </summary>
        private void Notify(string propName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
            }

        }
        #endregion
        /// <summary>
        /// Unlike the rest, FullLogin is an auto-property and raises no PropertyChanged, so a view
        /// bound to it is not refreshed when it changes.
        /// </summary>
        public bool FullLogin { get; set; }

        public bool IsNewUser
        {
            get { return _isNewUser; }
            set
            {
                _isNewUser = value;
                Notify("IsNewUser");
            }
        }

        public bool EnableUser
        {
            get { return _enableuser; }
            set
            {
                _enableuser = value;
                Notify("EnableUser");
            }
        }

        /// <summary>
        /// UserName also drives ToString, but setting it raises only the UserName notification.
        /// </summary>
        public string UserName
        {
            get { return _username; }
            set
            {
                _username = value;
                Notify("UserName");
            }
        }


        public string PasswordHash
        {
            get { return _passwordhash; }
            set
            {
                _passwordhash = value;
                Notify("PasswordHash");
            }
        }

        /// <summary>
        /// Setting Administrator raises only its own name; no other right is changed or announced.
        /// </summary>
        public bool Administrator
        {
            get { return _administrator; }
            set
            {
                _administrator = value;
                Notify("Administrator");
            }
        }

        public bool ServerOffLineProcessing
        {
            get { return _serverofflineprocessing; }
            set
            {
                _serverofflineprocessing = value;
                Notify("ServerOffLineProcessing");
            }
        }


        public bool ServerProcessOffLineFiles
        {
            get { return _serverprocessofflinefiles; }
            set
            {
                _serverprocessofflinefiles = value;
                Notify("ServerProcessOffLineFiles");
            }
        }

        public bool ServerSetup
        {
            get { return _serversetup; }
            set
            {
                _serversetup = value;
                Notify("ServerSetup");
            }
        }

        public bool ServerPurge
        {
            get { return _serverpurge; }
            set
            {
                _serverpurge = value;
                Notify("ServerPurge");
            }
        }

        public bool ServerEnckey
        {
            get { return _serverenckey; }
            set
            {
                _serverenckey = value;
                Notify("ServerEnckey");
            }
        }

        public bool ServerBackup
        {
            get { return _serverBackup; }
            set
            {
                _serverBackup = value;
                Notify("ServerBackup");
            }
        }

        public bool ServerRestore
        {
            get { return _serverRestore; }
            set
            {
                _serverRestore = value;
                Notify("ServerRestore");
            }
        }

        public bool ServerImportDb
        {
            get { return _serverImportDb; }
            set
            {
                _serverImportDb = value;
                Notify("ServerImportDb");
            }
        }

        public bool ServerConvertToXWeb
        {
            get { return _serverConvertToXWeb; }
            set
            {
                _serverConvertToXWeb = value;
                Notify("ServerConvertToXWeb");
            }
        }

        public bool ServerExportAliasMap
        {
            get { return _serverExportAliasMap; }
            set
            {
                _serverExportAliasMap = value;
                Notify("ServerExportAliasMap");
            }
        }

        public bool Reports
        {
            get { return _reports; }
            set
            {
                _reports = value;
                Notify("Reports");
            }
        }

        public bool Settlement
        {
            get { return _settlement; }
            set
            {
                _settlement = value;
                Notify("Settlement");
            }
        }

        public bool TransactionLookup
        {
            get { return _transactionlookup; }
            set
            {
                _transactionlookup = value;
                Notify("TransactionLookup");
            }
        }

        public bool Setup
        {
            get { return _setup; }
            set
            {
                _setup = value;
                Notify("Setup");
            }
        }

        public bool Processor
        {
            get { return _processor; }
            set
            {
                _processor = value;
                Notify("Processor");
            }
        }

        public bool CheckForUpdates
        {
            get { return _checkforupdates; }
            set
            {
                _checkforupdates = value;
                Notify("CheckForUpdates");
            }
        }

        public bool AllMids
        {
            get { return _allmids; }
            set
            {
                _allmids = value;
                Notify("AllMids");
            }
        }

        public bool VoiceAuthInfo
        {
            get { return _voiceAuthInfo; }
            set
            {
                _voiceAuthInfo = value;
                Notify("VoiceAuthInfo");
            }
        }

        /// <summary>
        /// The property name Transpurchase and its Notify string share the same casing, which
        /// differs from the TransX style of its neighbours. A binding must use the name exactly as
        /// spelled.
        /// </summary>
        public bool Transpurchase
        {
            get { return _transpurchase; }
            set
            {
                _transpurchase = value;
                Notify("Transpurchase");
            }
        }

        public bool TransReturn
        {
            get { return _transreturn; }
            set
            {
                _transreturn = value;
                Notify("TransReturn");
            }
        }

        public bool TransForce
        {
            get { return _transforce; }
            set
            {
                _transforce = value;
                Notify("TransForce");
            }
        }

        public bool TransPreauth
        {
            get { return _transpreauth; }
            set
            {
                _transpreauth = value;
                Notify("TransPreauth");
            }
        }

        public bool TransVoid
        {
            get { return _transvoid; }
            set
            {
                _transvoid = value;
                Notify("TransVoid");
            }
        }

        public bool TransCheck
        {
            get { return _transcheck; }
            set
            {
                _transcheck = value;
                Notify("TransCheck");
            }
        }

        public bool TransAdjustment
        {
            get { return _transadjustment; }
            set
            {
                _transadjustment = value;
                Notify("TransAdjustment");
            }
        }

        public bool TransDebitPurchase
        {
            get { return _transdebitpurchase; }
            set
            {
                _transdebitpurchase = value;
                Notify("TransDebitPurchase");
            }
        }

        public bool TransDebitReturn
        {
            get { return _transdebitreturn; }
            set
            {
                _transdebitreturn = value;
                Notify("TransDebitReturn");
            }
        }

        public bool TransGiftActive
        {
            get { return _transGiftActive; }
            set
            {
                _transGiftActive = value;
                Notify("TransGiftActive");
            }
        }

        public bool TransGiftIssue
        {
            get { return _transGiftIssue; }
            set
            {
                _transGiftIssue = value;
                Notify("TransGiftIssue");
            }
        }

        public bool TransGiftPurchase
        {
            get { return _transGiftPurchase; }
            set
            {
                _transGiftPurchase = value;
                Notify("TransGiftPurchase");
            }
        }

        public bool TransGiftReturn
        {
            get { return _transgiftreturn; }
            set
            {
                _transgiftreturn = value;
                Notify("TransGiftReturn");
            }
        }

        public bool TransGiftAdjustment
        {
            get { return _transgiftadjustment; }
            set
            {
                _transgiftadjustment = value;
                Notify("TransGiftAdjustment");
            }
        }

        public bool TransGiftVoid
        {
            get { return _transgiftvoid; }
            set
            {
                _transgiftvoid = value;
                Notify("TransGiftVoid");
            }
        }

        public bool TransGiftBalance
        {
            get { return _transgiftbalance; }
            set
            {
                _transgiftbalance = value;
                Notify("TransGiftBalance");
            }
        }

        public bool TransGiftCombineAccounts
        {
            get { return _transgiftcombineaccounts; }
            set
            {
                _transgiftcombineaccounts = value;
                Notify("TransGiftCombineAccounts");
            }
        }

        public bool TransGiftReplaceAccount
        {
            get { return _transgiftreplaceaccount; }
            set
            {
                _transgiftreplaceaccount = value;
                Notify("TransGiftReplaceAccount");
            }
        }

        public bool TransGiftMultiIssue
        {
            get { return _transGiftMultiIssue; }
            set
            {
                _transGiftMultiIssue = value;
                Notify("TransGiftMultiIssue");
            }
        }

        /// <summary>
        /// A second independent flag; setting TransGiftMultiIssue does not change it.
        /// </summary>
        public bool TransGiftMultiIssueValue
        {
            get { return _transGiftMultiIssueValue; }
            set
            {
                _transGiftMultiIssueValue = value;
                Notify("TransGiftMultiIssueValue");
            }
        }

        public bool TransEbtSale
        {
            get { return _transebtsale; }
            set
            {
                _transebtsale = value;
                Notify("TransEbtSale");
            }
        }

        public bool TransEbtReturn
        {
            get { return _transebtreturn; }
            set
            {
                _transebtreturn = value;
                Notify("TransEbtReturn");
            }
        }

        public bool TransEbtForce
        {
            get { return _transebtforce; }
            set
            {
                _transebtforce = value;
                Notify("TransEbtForce");
            }
        }

        public bool TransEbtCashBenefit
        {
            get { return _transebtcashbenefit; }
            set
            {
                _transebtcashbenefit = value;
                Notify("TransEbtCashBenefit");
            }
        }

        public bool TransCheckSale
        {
            get { return _transchecksale; }
            set
            {
                _transchecksale = value;
                Notify("TransCheckSale");
            }
        }

        public bool TransCheckCredit
        {
            get { return _transcheckcredit; }
            set
            {
                _transcheckcredit = value;
                Notify("TransCheckCredit");
            }
        }

        public bool TransCheckVerify
        {
            get { return _transcheckverify; }
            set
            {
                _transcheckverify = value;
                Notify("TransCheckVerify");
            }
        }

        public bool TransFleetPurchase
        {
            get { return _transfleetpurchase; }
            set
            {
                _transfleetpurchase = value;
                Notify("TransFleetPurchase");
            }
        }

        public bool TransFleetPreauth
        {
            get { return _transfleetpreauth; }
            set
            {
                _transfleetpreauth = value;
                Notify("TransFleetPreauth");
            }
        }

        public bool TransFleetForce
        {
            get { return _transfleetforce; }
            set
            {
                _transfleetforce = value;
                Notify("TransFleetForce");
            }
        }

        public string OldPassword1Hash
        {
            get { return _oldpassword1Hash; }
            set
            {
                _oldpassword1Hash = value;
                Notify("OldPassword1Hash");
            }
        }

        public string OldPassword2Hash
        {
            get { return _oldpassword2Hash; }
            set
            {
                _oldpassword2Hash = value;
                Notify("OldPassword2Hash");
            }
        }

        public string OldPassword3Hash
        {
            get { return _oldpassword3Hash; }
            set
            {
                _oldpassword3Hash = value;
                Notify("OldPassword3Hash");
            }
        }

        public string OldPassword4Hash
        {
            get { return _oldpassword4Hash; }
            set
            {
                _oldpassword4Hash = value;
                Notify("OldPassword4Hash");
            }
        }

        public bool AccountStrongConverted
        {
            get { return _accountStrongConverted; }
            set
            {
                _accountStrongConverted = value;
                Notify("AccountStrongConverted");
            }
        }

        public string Salt
        {
            get { return _salt; }
            set
            {
                _salt = value;
                Notify("Salt");
            }
        }

        /// <summary>
        /// No duration or expiry is attached here. Whether a lock is still active depends on how
        /// callers compare this value with the current time.
        /// </summary>
        public DateTime LockStartDateTime
        {
            get { return _lockstartdatetime; }
            set
            {
                _lockstartdatetime = value;
                Notify("LockStartDateTime");
            }
        }

        public DateTime LastPwChangeDate
        {
            get { return _lastpwchangedate; }
            set
            {
                _lastpwchangedate = value;
                Notify("LastPwChangeDate");
            }
        }

        /// <summary>
        /// A whole number of minutes with no lower bound; zero or negative values are stored as
        /// given.
        /// </summary>
        public int AutoLogoutMinutes
        {
            get { return _autologoutminutes; }
            set
            {
                _autologoutminutes = value;
                Notify("AutoLogoutMinutes");
            }
        }

        public int ForcePwChangeNumDays
        {
            get { return _forcepwchangenumdays; }
            set
            {
                _forcepwchangenumdays = value;
                // NumberOfDaysRemainingTillChange has no setter and is computed from this value,
                // so the setter announces it as well. It is raised before the property's own name,
                // so listeners see the derived value change first.
                Notify("NumberOfDaysRemainingTillChange");
                Notify("ForcePwChangeNumDays");
            }
        }

        /// <summary>
        /// Indicates number of days left before the user is forced to change the pw
        /// </summary>
        public int NumberOfDaysRemainingTillChange
        {
            get
            {
                TimeSpan diff;
                // When the user may not change the password, the countdown is reported as 0
                // whatever the dates say.
                if (!AllowUserToChangePw)
                {
                    return 0;
                }
                // The deadline is LastPwChangeDate plus ForcePwChangeNumDays, compared with the
                // current local time on every read. The result can therefore change between two
                // reads with no event raised. With a last change 10.25 days ago and a 30-day
                // limit, diff is 19.75 days.
                diff = LastPwChangeDate.AddDays(ForcePwChangeNumDays) - DateTime.Now;
                // The cast truncates toward zero: 19.75 becomes 19, an overdue -4.6 becomes -4,
                // and anything strictly between -1 and 1 day becomes 0. A result of 0 can
                // therefore mean either a few hours left or a few hours late.
                return (int)diff.TotalDays;
            }
        }

        public bool ForcePwComplexity
        {
            get { return _forcePwComplexity; }
            set
            {
                _forcePwComplexity = value;
                Notify("ForcePwComplexity");
            }
        }

        /// <summary>
        /// Also raises NumberOfDaysRemainingTillChange, because that getter returns 0 whenever this
        /// flag is false.
        /// </summary>
        public bool AllowUserToChangePw
        {
            get { return _allowUserToChangePw; }
            set
            {
                _allowUserToChangePw = value;
                Notify("AllowUserToChangePw");
                Notify("NumberOfDaysRemainingTillChange");
            }
        }

        /// <summary>
        /// Returns the list itself, not a copy, so callers can add or remove entries directly. Such
        /// in-place changes raise no PropertyChanged; only replacing the whole list does.
        /// </summary>
        public List<string> AvailableMids
        {
            get { return _availableMids; }
            set
            {
                _availableMids = value;
                Notify("AvailableMids");
            }
        }
        #endregion


        /// <summary>
        /// Returns UserName, so list controls and string formatting show the login name. For a user
        /// with no name set it returns null.
        /// </summary>
        public override string ToString()
        {
            return UserName;
        }
    }
}
