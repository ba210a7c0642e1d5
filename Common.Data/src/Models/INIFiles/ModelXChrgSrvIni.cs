/*
 * Keeps the settings of one charge-server INI file as in-memory values that observers can watch,
 * built on IniFileUtilities, which is given the file path. The constructor passes the path to the
 * base and stores three read-only values for derived classes: the common application directory,
 * the install directory and the card processor type. Each public property wraps a private backing
 * field, and its setter stores the value and then calls Notify with the property's name. No member
 * here reads or writes the file, so a value changes only when a setter is called. Until a setter
 * runs, each field holds its type's default: false, 0, null or DateTime.MinValue.
 */
using System;
using Common.Utilities.Utilities;

namespace Common.Data.Models.INIFiles
{
    public class ModelXChrgSrvIni : IniFileUtilities
    {
        /// <summary>
        /// Read-only and protected, so derived classes can read it but only the constructor can set
        /// it; it stays fixed for the life of the instance.
        /// </summary>
        protected readonly Enums.CreditCardProcessorType CardProcessorType;
        /// <summary>
        /// Stored exactly as given, with no null check and no path normalisation, so a trailing
        /// separator or a relative path passes through to any code that joins paths with it.
        /// </summary>
        protected readonly string CommonApplicationDirectory;
        protected readonly string InstallDirectory;
        readonly EncryptionUtilities _encryption = new EncryptionUtilities();
        /// <summary>
        /// A public const is a build-time constant, so callers in other assemblies copy its value
        /// when they build. If it changes, those callers must be rebuilt before they see the new
        /// value.
        /// </summary>
        public const int Maxmultimerchcount = 5;

        /// <summary>
        /// The base constructor runs with the file path before the three fields below are assigned.
        /// No argument is checked, so null directories are kept as null.
        /// </summary>
        public ModelXChrgSrvIni(string iniFilePath, string commonApplicationDirectory, string installDirectory, Enums.CreditCardProcessorType cardProcessorType)
            : base(iniFilePath)
        {
            CommonApplicationDirectory = commonApplicationDirectory;
            InstallDirectory = installDirectory;
            CardProcessorType = cardProcessorType;            
        }

        #region Backing Fields

        /*----------------------------------------------
        *   Common
        *----------------------------------------------*/
        private bool _runAtStartup;
        /// <summary>
        /// Like every flag in this region, this one has no initializer and starts false, so a
        /// setting not yet assigned reads as off.
        /// </summary>
        private bool _trainingMode;
        private bool _logDetailToFile;
        private bool _checkDuplicates;
        private bool _acceptDuplicates;
        /// <summary>
        /// Held as an int rather than a bool, so it can carry more than two states; the setter
        /// accepts any int, and the meaning of each value is left to the code that reads it.
        /// </summary>
        private int _avscvv2Support;
        private bool _hideOfflineMode;
        private bool _offlineGiftCardTransactions;

        /*----------------------------------------------
         * Off Line
         *----------------------------------------------*/
        private int _detailLevel;

        /*----------------------------------------------
        *   Check Verification
        *----------------------------------------------    */
        private int _checkVerType;
        /// <summary>
        /// Starts as null, not as an empty string, so callers that concatenate or compare it must
        /// allow for null until it is assigned.
        /// </summary>
        private string _rmrsLocationId;

        /*----------------------------------------------
        *   Transaction Data
        *----------------------------------------------    */
        private string _transactionDir;
        private bool _enableFileBasedRequestFiles;

        /*----------------------------------------------
        *   Log Settings
        *----------------------------------------------    */
        private string _logFileName;

        /*----------------------------------------------
        *   LRC Calculation
        *----------------------------------------------    */
        private string _track1Sentinal;
        /// <summary>
        /// Both track fields sit under the LRC Calculation heading and are strings, not chars, so
        /// nothing here limits them to one character.
        /// </summary>
        private string _track2Sentinal;

        /*----------------------------------------------
         *   Gift Card
         *----------------------------------------------   */
        private bool _enableHoldLine;
        private int _maxHoldLineTime;
        private int _giftBatchNo;
        /// <summary>
        /// The batch number and the batch reference number are independent ints; nothing here
        /// increments them or keeps them in step.
        /// </summary>
        private int _giftBatchRefNo;

        /*----------------------------------------------
        *   Auto Backup
        *----------------------------------------------    */
        private int _autoBackupTransactionCount;        

        private int _mavelraLioValue;
        private int _maxGiftValue;

        private string _defaultZip;
        private int _ccAnswerFileFormat;
        private bool _parseRegisterFromReceiptField;
        private int _defaultTrack;
        private bool _pccCompatibility;
        private bool _multiThreadTransactions;
        /// <summary>
        /// Defaults to DateTime.MinValue until assigned, which matters for the equality check in
        /// AutoCheckForUpdatesTime's setter.
        /// </summary>
        private DateTime _autoCheckForUpdatesTime;

        private bool _backupEnabled;
        private DateTime _backupStartTime;
        private string _backupFolder;
        private bool _backupAppendDateTimeToFileName;
        private bool _copyIniFilesToTranFolders;
        /// <summary>
        /// The unit of this delay is not set here; the value is stored as given.
        /// </summary>
        private int _offlineModeHeartbeatDelay;

        private string _contactName;
        private string _contactAddress1;
        private string _contactAddress2;
        private string _contactCity;
        private string _contactState;
        private string _contactZip;
        private string _contactCountry;
        private string _contactPhone1;
        /// <summary>
        /// The contact fields are plain strings and start null; none of them is checked for format
        /// or length.
        /// </summary>
        private string _contactPhone2;

        // Report Scheduling Options
        private bool _rptScheduleEnabled;
        /// <summary>
        /// A full DateTime, although the report schedule may only need a time of day; every setter
        /// here stores the whole value unchanged.
        /// </summary>
        private DateTime _rptScheduleStartTime;
        /// <summary>
        /// Each scheduled report has an int selector plus a matching Copies int. The two are
        /// independent, so a copy count of 0 or -1 can sit next to an active selector.
        /// </summary>
        private int _rptScheduleCcDetail;
        private int _rptScheduleCcDetailCopies;
        private int _rptScheduleCcTotals;
        private int _rptScheduleCcTotalsCopies;
        private int _rptScheduleCcTotalsByDay;
        private int _rptScheduleCcTotalsByDayCopies;
        private int _rptScheduleCcTotalsByMid;
        private int _rptScheduleCcTotalsByMidCopies;
        private int _rptScheduleCcTranTotals;
        private int _rptScheduleCcTranTotalsCopies;
        private int _rptScheduleGcDetail;
        private int _rptScheduleGcDetailCopies;
        private int _rptScheduleGcActivity;
        private int _rptScheduleGcActivityCopies;
        private int _rptScheduleGcTotalsByDay;
        private int _rptScheduleGcTotalsByDayCopies;
        private string _rptSchedulePrinter;
        private bool _rptScheduleMon;
        private bool _rptScheduleTue;
        private bool _rptScheduleWed;
        private bool _rptScheduleThu;
        private bool _rptScheduleFri;
        private bool _rptScheduleSat;
        private bool _rptScheduleSun;

        /// <summary>
        /// This flag and Maxmultimerchcount are separate members, and nothing here links the two.
        /// </summary>
        private bool _multiMerchantXcStandaloneClients;

        private string _ipAddress;
        private string _ipPort;

        #endregion

        #region Public Properties

        /// <summary>
        /// All setters in this region follow the same pattern: store first, then Notify. Notify
        /// therefore sees the new value, and it fires even when the same value is assigned again
        /// (AutoCheckForUpdatesTime is the only exception).
        /// </summary>
        public bool RunAtStartup
        {
            get { return _runAtStartup; }
            set
            {
                _runAtStartup = value;
                // The name passed to Notify is a string literal. If the property is renamed, this
                // string must be changed by hand to match, or observers will get a name that no
                // longer exists.
                Notify("RunAtStartup");
            }
        }

        public bool TrainingMode
        {
            get { return _trainingMode; }
            set
            {
                _trainingMode = value;
                Notify("TrainingMode");
            }
        }

        public bool LogDetailToFile
        {
            get { return _logDetailToFile; }
            set
            {
                _logDetailToFile = value;
                Notify("LogDetailToFile");
            }
        }

        public bool CheckDuplicates
        {
            get { return _checkDuplicates; }
            set
            {
                _checkDuplicates = value;
                Notify("CheckDuplicates");
            }
        }

        public bool AcceptDuplicates
        {
            get { return _acceptDuplicates; }
            set
            {
                _acceptDuplicates = value;
                Notify("AcceptDuplicates");
            }
        }

        /// <summary>
        /// Any int, negative ones included, is stored and reported; the allowed range is left to
        /// the reader of this setting.
        /// </summary>
        public int Avscvv2Support
        {
            get { return _avscvv2Support; }
            set
            {
                _avscvv2Support = value;
                Notify("Avscvv2Support");
            }
        }

        public bool HideOfflineMode
        {
            get { return _hideOfflineMode; }
            set
            {
                _hideOfflineMode = value;
                Notify("HideOfflineMode");
            }
        }

        public bool OfflineGiftCardTransactions
        {
            get { return _offlineGiftCardTransactions; }
            set
            {
                _offlineGiftCardTransactions = value;
                Notify("OfflineGiftCardTransactions");
            }
        }

        public int DetailLevel
        {
            get { return _detailLevel; }
            set
            {
                _detailLevel = value;
                Notify("DetailLevel");
            }
        }

        public int CheckVerType
        {
            get { return _checkVerType; }
            set
            {
                _checkVerType = value;
                Notify("CheckVerType");
            }
        }

        public string RmrsLocationId
        {
            get { return _rmrsLocationId; }
            set
            {
                _rmrsLocationId = value;
                Notify("RmrsLocationId");
            }
        }

        /// <summary>
        /// The path is stored without checking that it exists, so a missing directory shows up only
        /// where the path is used.
        /// </summary>
        public string TransactionDir
        {
            get { return _transactionDir; }
            set
            {
                _transactionDir = value;
                Notify("TransactionDir");
            }
        }

        public bool EnableFileBasedRequestFiles
        {
            get { return _enableFileBasedRequestFiles; }
            set
            {
                _enableFileBasedRequestFiles = value;
                Notify("EnableFileBasedRequestFiles");
            }
        }

        public string LogFileName
        {
            get { return _logFileName; }
            set
            {
                _logFileName = value;
                Notify("LogFileName");
            }
        }

        /// <summary>
        /// Accepts null, an empty string or a string of any length; only the reader of this setting
        /// decides what is valid.
        /// </summary>
        public string Track1Sentinal
        {
            get { return _track1Sentinal; }
            set
            {
                _track1Sentinal = value;
                Notify("Track1Sentinal");
            }
        }

        public string Track2Sentinal
        {
            get { return _track2Sentinal; }
            set
            {
                _track2Sentinal = value;
                Notify("Track2Sentinal");
            }
        }

        public bool EnableHoldLine
        {
            get { return _enableHoldLine; }
            set
            {
                _enableHoldLine = value;
                Notify("EnableHoldLine");
            }
        }

        public int MaxHoldLineTime
        {
            get { return _maxHoldLineTime; }
            set
            {
                _maxHoldLineTime = value;
                Notify("MaxHoldLineTime");
            }
        }

        /// <summary>
        /// Assigning the current value again still calls Notify, so a caller that resets this
        /// number on every batch notifies observers each time.
        /// </summary>
        public int GiftBatchNo
        {
            get { return _giftBatchNo; }
            set
            {
                _giftBatchNo = value;
                Notify("GiftBatchNo");
            }
        }

        public int GiftBatchRefNo
        {
            get { return _giftBatchRefNo; }
            set
            {
                _giftBatchRefNo = value;
                Notify("GiftBatchRefNo");
            }
        }

        public int AutoBackupTransactionCount
        {
            get { return _autoBackupTransactionCount; }
            set
            {
                _autoBackupTransactionCount = value;
                Notify("AutoBackupTransactionCount");
            }
        }

        public int MavelraLioValue
        {
            get { return _mavelraLioValue; }
            set
            {
                _mavelraLioValue = value;
                Notify("MavelraLioValue");
            }
        }

        public int MaxGiftValue
        {
            get { return _maxGiftValue; }
            set
            {
                _maxGiftValue = value;
                Notify("MaxGiftValue");
            }
        }

        public string DefaultZip
        {
            get { return _defaultZip; }
            set
            {
                _defaultZip = value;
                Notify("DefaultZip");
            }
        }

        public int CcAnswerFileFormat
        {
            get { return _ccAnswerFileFormat; }
            set
            {
                _ccAnswerFileFormat = value;
                Notify("CcAnswerFileFormat");
            }
        }

        public bool ParseRegisterFromReceiptField
        {
            get { return _parseRegisterFromReceiptField; }
            set
            {
                _parseRegisterFromReceiptField = value;
                Notify("ParseRegisterFromReceiptField");
            }
        }

        public bool MultiMerchantXcStandaloneClients
        {
            get { return _multiMerchantXcStandaloneClients; }
            set
            {
                _multiMerchantXcStandaloneClients = value;
                Notify("MultiMerchantXcStandaloneClients");
            }
        }

        /// <summary>
        /// The setter is protected, so only this class and its subclasses can change IpAddress,
        /// whereas IpPort can be set by anyone. Outside code that wants to change the address has
        /// to go through a derived class.
        /// </summary>
        public string IpAddress
        {
            get { return _ipAddress; }
            protected set
            {
                _ipAddress = value;
                Notify("IpAddress");
            }
        }

        /// <summary>
        /// The port is kept as a string, with no numeric parse or range check, so "abc" or "70000"
        /// is stored as given.
        /// </summary>
        public string IpPort
        {
            get { return _ipPort; }
            set
            {
                _ipPort = value;
                Notify("IpPort");
            }
        }

        /// <summary>
        /// An int with no range check. Values outside the set the reader expects are accepted here
        /// and must be handled where the setting is used.
        /// </summary>
        public int DefaultTrack
        {
            get { return _defaultTrack; }
            set
            {
                _defaultTrack = value;
                Notify("DefaultTrack");
            }
        }

        public bool PccCompatibility
        {
            get { return _pccCompatibility; }
            set
            {
                _pccCompatibility = value;
                Notify("PccCompatibility");
            }
        }

        public bool MultiThreadTransactions
        {
            get { return _multiThreadTransactions; }
            set
            {
                _multiThreadTransactions = value;
                Notify("MultiThreadTransactions");
            }
        }

        /// <summary>
        /// This is the only setter here that compares before storing, so assigning the current
        /// value again stores nothing and calls Notify zero times.
        /// </summary>
        public DateTime AutoCheckForUpdatesTime
        {
            get { return _autoCheckForUpdatesTime; }
            set
            {
                // DateTime equality compares ticks only, not Kind, so a value with the same tick
                // count but a different Kind counts as unchanged. Its Kind is then not stored, and
                // Notify is not called.
                if (_autoCheckForUpdatesTime != value)
                {
                    _autoCheckForUpdatesTime = value;
                    Notify("AutoCheckForUpdatesTime");
                }
            }
        }

        public bool BackupEnabled
        {
            get { return _backupEnabled; }
            set
            {
                _backupEnabled = value;
                Notify("BackupEnabled");
            }
        }

        /// <summary>
        /// Unlike AutoCheckForUpdatesTime, this setter notifies even when the time is unchanged.
        /// </summary>
        public DateTime BackupStartTime
        {
            get { return _backupStartTime; }
            set
            {
                _backupStartTime = value;
                Notify("BackupStartTime");
            }
        }

        /// <summary>
        /// The folder is stored as given; nothing here creates it or checks that it exists.
        /// </summary>
        public string BackupFolder
        {
            get { return _backupFolder; }
            set
            {
                _backupFolder = value;
                Notify("BackupFolder");
            }
        }

        public bool BackupAppendDateTimeToFileName
        {
            get { return _backupAppendDateTimeToFileName; }
            set
            {
                _backupAppendDateTimeToFileName = value;
                Notify("BackupAppendDateTimeToFileName");
            }
        }

        /// <summary>
        /// A plain flag; nothing here copies any file when it changes.
        /// </summary>
        public bool CopyIniFilesToTranFolders
        {
            get { return _copyIniFilesToTranFolders; }
            set
            {
                _copyIniFilesToTranFolders = value;
                Notify("CopyIniFilesToTranFolders");
            }
        }

        public int OfflineModeHeartbeatDelay
        {
            get { return _offlineModeHeartbeatDelay; }
            set
            {
                _offlineModeHeartbeatDelay = value;
                Notify("OfflineModeHeartbeatDelay");
            }
        }

        public string ContactName
        {
            get { return _contactName; }
            set
            {
                _contactName = value;
                Notify("ContactName");
            }
        }

        public string ContactAddress1
        {
            get { return _contactAddress1; }
            set
            {
                _contactAddress1 = value;
                Notify("ContactAddress1");
            }
        }

        public string ContactAddress2
        {
            get { return _contactAddress2; }
            set
            {
                _contactAddress2 = value;
                Notify("ContactAddress2");
            }
        }

        public string ContactCity
        {
            get { return _contactCity; }
            set
            {
                _contactCity = value;
                Notify("ContactCity");
            }
        }

        public string ContactState
        {
            get { return _contactState; }
            set
            {
                _contactState = value;
                Notify("ContactState");
            }
        }

        public string ContactZip
        {
            get { return _contactZip; }
            set
            {
                _contactZip = value;
                Notify("ContactZip");
            }
        }

        public string ContactCountry
        {
            get { return _contactCountry; }
            set
            {
                _contactCountry = value;
                Notify("ContactCountry");
            }
        }

        public string ContactPhone1
        {
            get { return _contactPhone1; }
            set
            {
                _contactPhone1 = value;
                Notify("ContactPhone1");
            }
        }

        public string ContactPhone2
        {
            get { return _contactPhone2; }
            set
            {
                _contactPhone2 = value;
                Notify("ContactPhone2");
            }
        }

        /// <summary>
        /// The schedule settings are independent of one another. Enabled can be true while every
        /// day flag is false or every report selector is 0, and nothing here rejects that
        /// combination.
        /// </summary>
        public bool RptScheduleEnabled
        {
            get { return _rptScheduleEnabled; }
            set
            {
                _rptScheduleEnabled = value;
                Notify("RptScheduleEnabled");
            }
        }

        public DateTime RptScheduleStartTime
        {
            get { return _rptScheduleStartTime; }
            set
            {
                _rptScheduleStartTime = value;
                Notify("RptScheduleStartTime");
            }
        }

        public int RptScheduleCcDetail
        {
            get { return _rptScheduleCcDetail; }
            set
            {
                _rptScheduleCcDetail = value;
                Notify("RptScheduleCcDetail");
            }
        }

        /// <summary>
        /// Each Copies property is separate from its report selector, so changing one does not
        /// reset the other.
        /// </summary>
        public int RptScheduleCcDetailCopies
        {
            get { return _rptScheduleCcDetailCopies; }
            set
            {
                _rptScheduleCcDetailCopies = value;
                Notify("RptScheduleCcDetailCopies");
            }
        }

        public int RptScheduleCcTotals
        {
            get { return _rptScheduleCcTotals; }
            set
            {
                _rptScheduleCcTotals = value;
                Notify("RptScheduleCcTotals");
            }
        }

        public int RptScheduleCcTotalsCopies
        {
            get { return _rptScheduleCcTotalsCopies; }
            set
            {
                _rptScheduleCcTotalsCopies = value;
                Notify("RptScheduleCcTotalsCopies");
            }
        }

        public int RptScheduleCcTotalsByDay
        {
            get { return _rptScheduleCcTotalsByDay; }
            set
            {
                _rptScheduleCcTotalsByDay = value;
                Notify("RptScheduleCcTotalsByDay");
            }
        }

        public int RptScheduleCcTotalsByDayCopies
        {
            get { return _rptScheduleCcTotalsByDayCopies; }
            set
            {
                _rptScheduleCcTotalsByDayCopies = value;
                Notify("RptScheduleCcTotalsByDayCopies");
            }
        }

        public int RptScheduleCcTotalsByMid
        {
            get { return _rptScheduleCcTotalsByMid; }
            set
            {
                _rptScheduleCcTotalsByMid = value;
                Notify("RptScheduleCcTotalsByMid");
            }
        }

        public int RptScheduleCcTotalsByMidCopies
        {
            get { return _rptScheduleCcTotalsByMidCopies; }
            set
            {
                _rptScheduleCcTotalsByMidCopies = value;
                Notify("RptScheduleCcTotalsByMidCopies");
            }
        }

        public int RptScheduleCcTranTotals
        {
            get { return _rptScheduleCcTranTotals; }
            set
            {
                _rptScheduleCcTranTotals = value;
                Notify("RptScheduleCcTranTotals");
            }
        }

        public int RptScheduleCcTranTotalsCopies
        {
            get { return _rptScheduleCcTranTotalsCopies; }
            set
            {
                _rptScheduleCcTranTotalsCopies = value;
                Notify("RptScheduleCcTranTotalsCopies");
            }
        }

        public int RptScheduleGcDetail
        {
            get { return _rptScheduleGcDetail; }
            set
            {
                _rptScheduleGcDetail = value;
                Notify("RptScheduleGcDetail");
            }
        }

        public int RptScheduleGcDetailCopies
        {
            get { return _rptScheduleGcDetailCopies; }
            set
            {
                _rptScheduleGcDetailCopies = value;
                Notify("RptScheduleGcDetailCopies");
            }
        }

        public int RptScheduleGcActivity
        {
            get { return _rptScheduleGcActivity; }
            set
            {
                _rptScheduleGcActivity = value;
                Notify("RptScheduleGcActivity");
            }
        }

        public int RptScheduleGcActivityCopies
        {
            get { return _rptScheduleGcActivityCopies; }
            set
            {
                _rptScheduleGcActivityCopies = value;
                Notify("RptScheduleGcActivityCopies");
            }
        }

        public int RptScheduleGcTotalsByDay
        {
            get { return _rptScheduleGcTotalsByDay; }
            set
            {
                _rptScheduleGcTotalsByDay = value;
                Notify("RptScheduleGcTotalsByDay");
            }
        }

        public int RptScheduleGcTotalsByDayCopies
        {
            get { return _rptScheduleGcTotalsByDayCopies; }
            set
            {
                _rptScheduleGcTotalsByDayCopies = value;
                Notify("RptScheduleGcTotalsByDayCopies");
            }
        }

        /// <summary>
        /// Null until assigned. The printer name is not checked against installed printers here.
        /// </summary>
        public string RptSchedulePrinter
        {
            get { return _rptSchedulePrinter; }
            set
            {
                _rptSchedulePrinter = value;
                Notify("RptSchedulePrinter");
            }
        }

        /// <summary>
        /// The seven day flags are separate bools rather than one combined value, so each change
        /// sends its own Notify. Setting all seven days takes seven calls and raises seven
        /// notifications.
        /// </summary>
        public bool RptScheduleMon
        {
            get { return _rptScheduleMon; }
            set
            {
                _rptScheduleMon = value;
                Notify("RptScheduleMon");
            }
        }

        public bool RptScheduleTue
        {
            get { return _rptScheduleTue; }
            set
            {
                _rptScheduleTue = value;
                Notify("RptScheduleTue");
            }
        }

        public bool RptScheduleWed
        {
            get { return _rptScheduleWed; }
            set
            {
                _rptScheduleWed = value;
                Notify("RptScheduleWed");
            }
        }

        public bool RptScheduleThu
        {
            get { return _rptScheduleThu; }
            set
            {
                _rptScheduleThu = value;
                Notify("RptScheduleThu");
            }
        }

        public bool RptScheduleFri
        {
            get { return _rptScheduleFri; }
            set
            {
                _rptScheduleFri = value;
                Notify("RptScheduleFri");
            }
        }

        public bool RptScheduleSat
        {
            get { return _rptScheduleSat; }
            set
            {
                _rptScheduleSat = value;
                Notify("RptScheduleSat");
            }
        }

        public bool RptScheduleSun
        {
            get { return _rptScheduleSun; }
            set
            {
                _rptScheduleSun = value;
                Notify("RptScheduleSun");
            }
        }

        #endregion
    }
}
