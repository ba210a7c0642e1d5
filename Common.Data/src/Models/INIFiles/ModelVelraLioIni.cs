/*
 * Holds a large set of typed settings. Each one lives in a private field and is exposed through a
 * public property whose setter stores the value and then calls the inherited Notify with that
 * property's name. The class derives from IniFileUtilities and hands the file path to the base
 * constructor, but no code here reads or writes the file, so every setting keeps its type default
 * (null, false or 0) until something assigns it. Most setters store and notify unconditionally;
 * four compare first and skip unchanged values. Clearing FrankCheck also clears
 * FrankEndorseAfterSuccessCheck, and two readonly fields set at construction record the processor
 * type and the executing application.
 */
using Common.Utilities.Utilities;

namespace Common.Data.Models.INIFiles
{
    /// <summary>
    /// Every backing field is private and is written only by its own property setter, so each
    /// change to a setting passes through Notify. A subclass can change a value only through the
    /// property, never through the field.
    /// </summary>
    public class ModelVelraLioIni : IniFileUtilities
    {
        #region Variables

        /// <summary>
        /// Receipt printer identifier, kept as a plain string. Nothing here checks that it names an
        /// existing printer, and it stays null until assigned.
        /// </summary>
        private string _receiptPrinter;
        /// <summary>
        /// Receipt count, default 0. The setter accepts any int, so 0 or a negative number is
        /// stored as given.
        /// </summary>
        private int _numReceipts;

        /// <summary>
        /// The store name and address strings below are held exactly as assigned; this class does
        /// no trimming, length limiting or validation.
        /// </summary>
        private string _rcptStoreName;
        private string _rcptAddress1;
        private string _rcptAddress2;
        private string _rcptCity;
        private string _rcptState;
        private string _rcptZip;
        private string _rcptPhone;
        /// <summary>
        /// Four separate policy strings rather than a list, so adding a fifth means a new field, a
        /// new property and a new Notify name.
        /// </summary>
        private string _rcptPolicy;
        private string _rcptPolicy1;
        private string _rcptPolicy2;
        private string _rcptPolicy3;
        /// <summary>
        /// The check fee is a string, not a number, so text such as "2.50", an empty string or null
        /// is kept exactly as set and is never parsed here.
        /// </summary>
        private string _rcptCheckFee;
        private string _rcptCheckPhone;
        /// <summary>
        /// Receipt behaviour flags. They all start false, so a freshly built instance has every one
        /// of them switched off until values are assigned.
        /// </summary>
        private bool _rcptPrintTipLine;
        private bool _rcptPromptBeforePrintSecond;
        /// <summary>
        /// Feed line counts before and after the text. Like the other ints, they accept zero and
        /// negative values without a check.
        /// </summary>
        private int _rcptNumFeedLinesAfterText;
        private int _rcptNumFeedLinesBeforeText;
        private bool _rcptLineFeedAfterEachLine;
        private bool _rcptPageFeedAtEndofRcpt;
        private bool _rcptPromptBeforePrintingReceipt;
        /// <summary>
        /// The two printing-mode flags are independent bools. Nothing here keeps them exclusive, so
        /// both or neither can be true, and the code that reads them decides which one wins.
        /// </summary>
        private bool _rcptPrintWithWindows;
        private bool _rcptPrintWithRaw;
        /// <summary>
        /// Font size and bold are plain values. A size of 0, the default, is stored and returned
        /// unchanged.
        /// </summary>
        private int _rcptWindowsFontSize;
        private bool _rcptWindowsFontBold;
        /// <summary>
        /// Command strings are kept verbatim. This class does no escaping or decoding, so the
        /// getter returns exactly the text that was assigned.
        /// </summary>
        private string _rcptPreceedingCmnds;
        private string _rcptTerminatingCmnds;
        private string _rcptLanguage;

        /// <summary>
        /// Transaction connection settings. The port is a string rather than an int, so a
        /// non-numeric value is stored without error.
        /// </summary>
        private string _transactionCommType;
        /// <summary>
        /// Timeout is an int with no unit or range enforced here; it defaults to 0.
        /// </summary>
        private int _transactionTimeOut;
        private string _transactionDir;
        private string _transactionIpAddress;
        private string _transactionIpPort;

        /// <summary>
        /// A port string separate from the transaction port; setting one never changes the other.
        /// </summary>
        private string _loggingIpPort;

        private bool _useLocalModem;
        
        /// <summary>
        /// Check verification settings: an on/off flag, an int type code and a string id. Each is
        /// set independently, with no cross-checks between them.
        /// </summary>
        private bool _useCheckVerification;
        private int _checkVerificationType;
        private string _checkMid;
        private bool _enableKeyboardCheckScanner;
        /// <summary>
        /// Three franking and endorsement flags, which are the only bool fields whose setters
        /// compare before notifying. This one is also changed by the FrankCheck setter.
        /// </summary>
        private bool _frankEndorseAfterSuccessCheck;
        private bool _frankCheck;
        private bool _endorseCheck;
        /// <summary>
        /// The endorsement text is compared with string inequality before it is stored.
        /// </summary>
        private string _endorseCheckText;

        /// <summary>
        /// Backs the DuplicateCardPrompt property. The field name differs from the property name,
        /// so a search by the property's name will not find this field.
        /// </summary>
        private bool _dupliteCardPrompt;
        /// <summary>
        /// Required-input flags. Each is its own bool, and none of them depends on another.
        /// </summary>
        private bool _requireZip;
        private bool _requireAddress;
        private bool _requireCvv2;
        private bool _requireReceiptNo;
        private bool _requireClerkId;
        private bool _requireCheckingAccountName;
        /// <summary>
        /// Delay as an int with no unit enforced here; it defaults to 0.
        /// </summary>
        private int _creditCardDelay;

        /// <summary>
        /// Debit and USB HID device settings. Turning UseDebit off does not reset the pin pad type,
        /// interface type or port values, which keep whatever was last assigned.
        /// </summary>
        private bool _useDebit;
        private int _debitPinPadType;
        private int _usbhidInterfaceType;
        private int _usbhidComPort;
        private bool _usbhidStxetx;
        private int _secureMsrDevice;

        /// <summary>
        /// Five colour groups follow the same shape: start, end and text colours as strings, plus a
        /// bool switch. The strings are not parsed here, so any text, including a value that is not
        /// a valid colour, is stored and returned unchanged.
        /// </summary>
        private string _ccStartColor;
        private string _ccEndColor;
        private string _ccTextColor;
        private bool _colorCcSelection;
        
        private string _gfStartColor;
        private string _gfEndColor;
        private string _gfTextColor;
        private bool _colorGfSelection;

        private string _ebtStartColor;
        private string _ebtEndColor;
        private string _ebtTextColor;
        private bool _colorEbtSelection;

        private string _checkStartColor;
        private string _checkEndColor;
        private string _checkTextColor;
        private bool _colorCheckSelection;

        private string _fleetStartColor;
        private string _fleetEndColor;
        private string _fleetTextColor;
        private bool _colorFleetSelection;

        /// <summary>
        /// The report format flags and the gift flags are independent bools. The gift pair is
        /// separate from the card-level RequireClerkId and RequireReceiptNo, so setting one pair
        /// leaves the other as it was.
        /// </summary>
        private bool _report40ColumnFormat;
        private bool _printStandardWindowsReport;
        private bool _giftRequireClerkId;
        private bool _giftRequireReceiptNo;

        private bool _shutDownServerWithClient;

        /// <summary>
        /// The sequence number is stored exactly as given. Nothing in this class increments it, so
        /// any advance has to come from a caller assigning the next value.
        /// </summary>
        private int _canadianDebitSequenceNo;
        private bool _canadianDebitTipSupport;
        private int _canadianDebitTippingType;

        /// <summary>
        /// The logout flag and the logout time are separate values. The time keeps its value while
        /// the flag is false.
        /// </summary>
        private bool _autoLogout;
        private int _autoLogoutTime;

        private bool _virtualKeyboard;
        private bool _promptForCcmidAtStartup;
        private bool _promptForCcmidBeforeTransaction;

        /// <summary>
        /// Tipping flags for two device kinds and a general tip field flag. None of them is derived
        /// from another, and none is tied to the Canadian debit tip settings above.
        /// </summary>
        private bool _debitDeviceTippingSupport;
        private bool _purchaseDeviceTippingSupport;

        private bool _tipFieldSupport;

        private bool _lockFieldsEncryptedReader;

        private bool _promptSaveSignature;
        private bool _displaySignature;

        private bool _checkImageDebug;

        /// <summary>
        /// Separate from _debitPinPadType. The two ints are stored independently and may hold
        /// different values.
        /// </summary>
        private int _pinPadDeviceType;

        private bool _disableManualEntry;

        #endregion

        #region Properties

        /// <summary>
        /// Template for the unguarded setters: store the value, then call Notify with the
        /// property's own name. Notify runs even when the new value equals the old one, so
        /// assigning the same value twice produces two Notify calls.
        /// </summary>
        public string ReceiptPrinter
        {
            get { return _receiptPrinter; }
            set
            {
                _receiptPrinter = value;
                // The name is a string literal, not derived from the property. If the property is
                // renamed, this text must change too, or Notify receives the old name.
                Notify("ReceiptPrinter");
            }
        }
        /// <summary>
        /// There is no range check here. For example, NumReceipts = -1 stores -1 and notifies.
        /// </summary>
        public int NumReceipts
        {
            get { return _numReceipts; }
            set
            {
                _numReceipts = value;
                Notify("NumReceipts");
            }
        }
        /// <summary>
        /// The receipt string properties accept null as well as empty text. Both are stored and
        /// notified like any other value.
        /// </summary>
        public string RcptStoreName
        {
            get { return _rcptStoreName; }
            set
            {
                _rcptStoreName = value;
                Notify("RcptStoreName");
            }
        }
        public string RcptAddress1
        {
            get { return _rcptAddress1; }
            set
            {
                _rcptAddress1 = value;
                Notify("RcptAddress1");
            }
        }
        public string RcptAddress2
        {
            get { return _rcptAddress2; }
            set
            {
                _rcptAddress2 = value;
                Notify("RcptAddress2");
            }
        }
        public string RcptCity
        {
            get { return _rcptCity; }
            set
            {
                _rcptCity = value;
                Notify("RcptCity");
            }
        }
        public string RcptState
        {
            get { return _rcptState; }
            set
            {
                _rcptState = value;
                Notify("RcptState");
            }
        }
        public string RcptZip
        {
            get { return _rcptZip; }
            set
            {
                _rcptZip = value;
                Notify("RcptZip");
            }
        }
        public string RcptPhone
        {
            get { return _rcptPhone; }
            set
            {
                _rcptPhone = value;
                Notify("RcptPhone");
            }
        }
        /// <summary>
        /// RcptPolicy and its numbered siblings each notify only under their own name; changing
        /// RcptPolicy2 does not produce a Notify for RcptPolicy.
        /// </summary>
        public string RcptPolicy
        {
            get { return _rcptPolicy; }
            set
            {
                _rcptPolicy = value;
                Notify("RcptPolicy");
            }
        }
        public string RcptPolicy1
        {
            get { return _rcptPolicy1; }
            set
            {
                _rcptPolicy1 = value;
                Notify("RcptPolicy1");
            }
        }
        public string RcptPolicy2
        {
            get { return _rcptPolicy2; }
            set
            {
                _rcptPolicy2 = value;
                Notify("RcptPolicy2");
            }
        }
        public string RcptPolicy3
        {
            get { return _rcptPolicy3; }
            set
            {
                _rcptPolicy3 = value;
                Notify("RcptPolicy3");
            }
        }
        public string RcptCheckFee
        {
            get { return _rcptCheckFee; }
            set
            {
                _rcptCheckFee = value;
                Notify("RcptCheckFee");
            }
        }
        public string RcptCheckPhone
        {
            get { return _rcptCheckPhone; }
            set
            {
                _rcptCheckPhone = value;
                Notify("RcptCheckPhone");
            }
        }
        public bool RcptPrintTipLine
        {
            get { return _rcptPrintTipLine; }
            set
            {
                _rcptPrintTipLine = value;
                Notify("RcptPrintTipLine");
            }
        }
        public bool RcptPromptBeforePrintSecond
        {
            get { return _rcptPromptBeforePrintSecond; }
            set
            {
                _rcptPromptBeforePrintSecond = value;
                Notify("RcptPromptBeforePrintSecond");
            }
        }
        /// <summary>
        /// This setter is unguarded. For example, setting 3 and then 3 again stores the same value
        /// twice and calls Notify both times.
        /// </summary>
        public int RcptNumFeedLinesAfterText
        {
            get { return _rcptNumFeedLinesAfterText; }
            set
            {
                _rcptNumFeedLinesAfterText = value;
                Notify("RcptNumFeedLinesAfterText");
            }
        }
        public int RcptNumFeedLinesBeforeText
        {
            get { return _rcptNumFeedLinesBeforeText; }
            set
            {
                _rcptNumFeedLinesBeforeText = value;
                Notify("RcptNumFeedLinesBeforeText");
            }
        }
        public bool RcptLineFeedAfterEachLine
        {
            get { return _rcptLineFeedAfterEachLine; }
            set
            {
                _rcptLineFeedAfterEachLine = value;
                Notify("RcptLineFeedAfterEachLine");
            }
        }
        public bool RcptPageFeedAtEndofRcpt
        {
            get { return _rcptPageFeedAtEndofRcpt; }
            set
            {
                _rcptPageFeedAtEndofRcpt = value;
                Notify("RcptPageFeedAtEndofRcpt");
            }
        }
        public bool RcptPromptBeforePrintingReceipt
        {
            get { return _rcptPromptBeforePrintingReceipt; }
            set
            {
                _rcptPromptBeforePrintingReceipt = value;
                Notify("RcptPromptBeforePrintingReceipt");
            }
        }

        /// <summary>
        /// Setting this to true leaves RcptPrintWithRaw untouched, so both modes can read as true
        /// at once.
        /// </summary>
        public bool RcptPrintWithWindows
        {
            get { return _rcptPrintWithWindows; }
            set
            {
                _rcptPrintWithWindows = value;
                Notify("RcptPrintWithWindows");
            }
        }
        public bool RcptPrintWithRaw
        {
            get { return _rcptPrintWithRaw; }
            set
            {
                _rcptPrintWithRaw = value;
                Notify("RcptPrintWithRaw");
            }
        }
        public int RcptWindowsFontSize
        {
            get { return _rcptWindowsFontSize; }
            set
            {
                _rcptWindowsFontSize = value;
                Notify("RcptWindowsFontSize");
            }
        }
        public bool RcptWindowsFontBold
        {
            get { return _rcptWindowsFontBold; }
            set
            {
                _rcptWindowsFontBold = value;
                Notify("RcptWindowsFontBold");
            }
        }
        public string RcptPreceedingCmnds
        {
            get { return _rcptPreceedingCmnds; }
            set
            {
                _rcptPreceedingCmnds = value;
                Notify("RcptPreceedingCmnds");
            }
        }
        public string RcptTerminatingCmnds
        {
            get { return _rcptTerminatingCmnds; }
            set
            {
                _rcptTerminatingCmnds = value;
                Notify("RcptTerminatingCmnds");
            }
        }
        public string RcptLanguage
        {
            get { return _rcptLanguage; }
            set
            {
                _rcptLanguage = value;
                Notify("RcptLanguage");
            }
        }

        /// <summary>
        /// The communication type is held as free text. No set of allowed values is checked here.
        /// </summary>
        public string TransactionCommType
        {
            get { return _transactionCommType; }
            set
            {
                _transactionCommType = value;
                Notify("TransactionCommType");
            }
        }
        public int TransactionTimeOut
        {
            get { return _transactionTimeOut; }
            set
            {
                _transactionTimeOut = value;
                Notify("TransactionTimeOut");
            }
        }
        public string TransactionDir
        {
            get { return _transactionDir; }
            set
            {
                _transactionDir = value;
                Notify("TransactionDir");
            }
        }
        public string TransactionIpAddress
        {
            get { return _transactionIpAddress; }
            set
            {
                _transactionIpAddress = value;
                Notify("TransactionIpAddress");
            }
        }
        /// <summary>
        /// A string port. A value such as "abc" is accepted; any conversion to a number happens
        /// outside this class.
        /// </summary>
        public string TransactionIpPort
        {
            get { return _transactionIpPort; }
            set
            {
                _transactionIpPort = value;
                Notify("TransactionIpPort");
            }
        }

        public string LoggingIpPort
        {
            get { return _loggingIpPort; }
            set
            {
                _loggingIpPort = value;
                Notify("LoggingIpPort");
            }
        }

        public bool UseLocalModem
        {
            get { return _useLocalModem; }
            set
            {
                _useLocalModem = value;
                Notify("UseLocalModem");
            }
        }
        
        public bool UseCheckVerification
        {
            get { return _useCheckVerification; }
            set
            {
                _useCheckVerification = value;
                Notify("UseCheckVerification");
            }
        }
        /// <summary>
        /// An int code with no mapping to named values in this class. Any int, including 0, is
        /// accepted.
        /// </summary>
        public int CheckVerificationType
        {
            get { return _checkVerificationType; }
            set
            {
                _checkVerificationType = value;
                Notify("CheckVerificationType");
            }
        }
        public string CheckMid
        {
            get { return _checkMid; }
            set
            {
                _checkMid = value;
                Notify("CheckMid");
            }
        }
        public bool EnableKeyboardCheckScanner
        {
            get { return _enableKeyboardCheckScanner; }
            set
            {
                _enableKeyboardCheckScanner = value;
                Notify("EnableKeyboardCheckScanner");
            }
        }
        /// <summary>
        /// Guarded setter: Notify fires only on an actual change, so setting false when the value
        /// is already false does nothing. FrankCheck relies on this, because it calls this setter
        /// every time it turns off.
        /// </summary>
        public bool FrankEndorseAfterSuccessCheck
        {
            get { return _frankEndorseAfterSuccessCheck; }
            set
            {
                if (_frankEndorseAfterSuccessCheck != value)
                {
                    _frankEndorseAfterSuccessCheck = value;
                    Notify("FrankEndorseAfterSuccessCheck");
                }
            }
        }
        /// <summary>
        /// Turning FrankCheck off also turns FrankEndorseAfterSuccessCheck off. Turning it on
        /// leaves FrankEndorseAfterSuccessCheck as it is. Setting FrankEndorseAfterSuccessCheck to
        /// true directly is not checked against FrankCheck.
        /// </summary>
        public bool FrankCheck
        {
            get { return _frankCheck; }
            set
            {
                // Returning early on an equal value means the cascade below runs only on a
                // true-to-false change, never on a repeated false.
                if (_frankCheck != value)
                {
                    _frankCheck = value;
                    // Notify for FrankCheck runs before the dependent change. While this call
                    // runs, FrankEndorseAfterSuccessCheck has not yet been cleared.
                    Notify("FrankCheck");
                    if (!value)
                    {
                        // This uses the property rather than the field, so the dependent setter's
                        // own comparison and Notify run. Worked example: with both true, setting
                        // FrankCheck to false notifies FrankCheck, then changes
                        // FrankEndorseAfterSuccessCheck from true to false and notifies it. If
                        // that flag was already false, only FrankCheck notifies.
                        FrankEndorseAfterSuccessCheck = false;
                    }
                }
            }
        }
        /// <summary>
        /// Guarded like FrankCheck but with no cascade. Turning EndorseCheck off leaves
        /// EndorseCheckText unchanged.
        /// </summary>
        public bool EndorseCheck
        {
            get { return _endorseCheck; }
            set
            {
                if (_endorseCheck != value)
                {
                    _endorseCheck = value;
                    Notify("EndorseCheck");
                }
            }
        }

        public string EndorseCheckText
        {
            get { return _endorseCheckText; }
            set
            {
                // C# string != compares contents, so reassigning equal text skips Notify. Null and
                // "" still count as different, so changing null to "" does notify.
                if (_endorseCheckText != value)
                {
                    _endorseCheckText = value;
                    Notify("EndorseCheckText");
                }
            }
        }

        /// <summary>
        /// Reads and writes _dupliteCardPrompt. The Notify name matches the property, not the
        /// field.
        /// </summary>
        public bool DuplicateCardPrompt
        {
            get { return _dupliteCardPrompt; }
            set
            {
                _dupliteCardPrompt = value;
                Notify("DuplicateCardPrompt");
            }
        }
        public bool RequireZip
        {
            get { return _requireZip; }
            set
            {
                _requireZip = value;
                Notify("RequireZip");
            }
        }
        public bool RequireAddress
        {
            get { return _requireAddress; }
            set
            {
                _requireAddress = value;
                Notify("RequireAddress");
            }
        }
        public bool RequireCvv2
        {
            get { return _requireCvv2; }
            set
            {
                _requireCvv2 = value;
                Notify("RequireCvv2");
            }
        }
        public bool RequireReceiptNo
        {
            get { return _requireReceiptNo; }
            set
            {
                _requireReceiptNo = value;
                Notify("RequireReceiptNo");
            }
        }
        public bool RequireClerkId
        {
            get { return _requireClerkId; }
            set
            {
                _requireClerkId = value;
                Notify("RequireClerkId");
            }
        }
        public bool RequireCheckingAccountName
        {
            get { return _requireCheckingAccountName; }
            set
            {
                _requireCheckingAccountName = value;
                Notify("RequireCheckingAccountName");
            }
        }
        /// <summary>
        /// The delay is stored as any int, with no unit or lower bound enforced in this setter.
        /// </summary>
        public int CreditCardDelay
        {
            get { return _creditCardDelay; }
            set
            {
                _creditCardDelay = value;
                Notify("CreditCardDelay");
            }
        }

        public bool UseDebit
        {
            get { return _useDebit; }
            set
            {
                _useDebit = value;
                Notify("UseDebit");
            }
        }
        /// <summary>
        /// DebitPinPadType and PinPadDeviceType are separate properties. Setting one neither
        /// changes nor notifies the other.
        /// </summary>
        public int DebitPinPadType
        {
            get { return _debitPinPadType; }
            set
            {
                _debitPinPadType = value;
                Notify("DebitPinPadType");
            }
        }
        public int UsbhidInterfaceType
        {
            get { return _usbhidInterfaceType; }
            set
            {
                _usbhidInterfaceType = value;
                Notify("UsbhidInterfaceType");
            }
        }
        public int UsbhidComPort
        {
            get { return _usbhidComPort; }
            set
            {
                _usbhidComPort = value;
                Notify("UsbhidComPort");
            }
        }
        public bool UsbhidStxetx
        {
            get { return _usbhidStxetx; }
            set
            {
                _usbhidStxetx = value;
                Notify("UsbhidStxetx");
            }
        }
        /// <summary>
        /// The device code is stored as given, with no check against a list of known values.
        /// </summary>
        public int SecureMsrDevice
        {
            get { return _secureMsrDevice; }
            set
            {
                _secureMsrDevice = value;
                Notify("SecureMsrDevice");
            }
        }

        /// <summary>
        /// Each colour property notifies only under its own name. Changing CcStartColor does not
        /// notify ColorCcSelection, so anything that depends on both has to listen for each one.
        /// </summary>
        public string CcStartColor
        {
            get { return _ccStartColor; }
            set
            {
                _ccStartColor = value;
                Notify("CcStartColor");
            }
        }
        public string CcEndColor
        {
            get { return _ccEndColor; }
            set
            {
                _ccEndColor = value;
                Notify("CcEndColor");
            }
        }
        public string CcTextColor
        {
            get { return _ccTextColor; }
            set
            {
                _ccTextColor = value;
                Notify("CcTextColor");
            }
        }
        /// <summary>
        /// The switch and the colours are independent. Turning ColorCcSelection off keeps the three
        /// colour strings as they were.
        /// </summary>
        public bool ColorCcSelection
        {
            get { return _colorCcSelection; }
            set
            {
                _colorCcSelection = value;
                Notify("ColorCcSelection");
            }
        }
        
        /// <summary>
        /// The Gf, Ebt, Check and Fleet groups repeat the Cc pattern exactly, so a change to that
        /// pattern has to be made in all five groups.
        /// </summary>
        public string GfStartColor
        {
            get { return _gfStartColor; }
            set
            {
                _gfStartColor = value;
                Notify("GfStartColor");
            }
        }
        public string GfEndColor
        {
            get { return _gfEndColor; }
            set
            {
                _gfEndColor = value;
                Notify("GfEndColor");
            }
        }
        public string GfTextColor
        {
            get { return _gfTextColor; }
            set
            {
                _gfTextColor = value;
                Notify("GfTextColor");
            }
        }
        public bool ColorGfSelection
        {
            get { return _colorGfSelection; }
            set
            {
                _colorGfSelection = value;
                Notify("ColorGfSelection");
            }
        }

        public string EbtStartColor
        {
            get { return _ebtStartColor; }
            set
            {
                _ebtStartColor = value;
                Notify("EbtStartColor");
            }
        }
        public string EbtEndColor
        {
            get { return _ebtEndColor; }
            set
            {
                _ebtEndColor = value;
                Notify("EbtEndColor");
            }
        }
        public string EbtTextColor
        {
            get { return _ebtTextColor; }
            set
            {
                _ebtTextColor = value;
                Notify("EbtTextColor");
            }
        }
        public bool ColorEbtSelection
        {
            get { return _colorEbtSelection; }
            set
            {
                _colorEbtSelection = value;
                Notify("ColorEbtSelection");
            }
        }

        public string CheckStartColor
        {
            get { return _checkStartColor; }
            set
            {
                _checkStartColor = value;
                Notify("CheckStartColor");
            }
        }
        public string CheckEndColor
        {
            get { return _checkEndColor; }
            set
            {
                _checkEndColor = value;
                Notify("CheckEndColor");
            }
        }
        public string CheckTextColor
        {
            get { return _checkTextColor; }
            set
            {
                _checkTextColor = value;
                Notify("CheckTextColor");
            }
        }
        public bool ColorCheckSelection
        {
            get { return _colorCheckSelection; }
            set
            {
                _colorCheckSelection = value;
                Notify("ColorCheckSelection");
            }
        }

        public string FleetStartColor
        {
            get { return _fleetStartColor; }
            set
            {
                _fleetStartColor = value;
                Notify("FleetStartColor");
            }
        }
        public string FleetEndColor
        {
            get { return _fleetEndColor; }
            set
            {
                _fleetEndColor = value;
                Notify("FleetEndColor");
            }
        }
        public string FleetTextColor
        {
            get { return _fleetTextColor; }
            set
            {
                _fleetTextColor = value;
                Notify("FleetTextColor");
            }
        }
        public bool ColorFleetSelection
        {
            get { return _colorFleetSelection; }
            set
            {
                _colorFleetSelection = value;
                Notify("ColorFleetSelection");
            }
        }

        /// <summary>
        /// Report40ColumnFormat and PrintStandardWindowsReport are independent bools, and both may
        /// be true at the same time.
        /// </summary>
        public bool Report40ColumnFormat
        {
            get { return _report40ColumnFormat; }
            set
            {
                _report40ColumnFormat = value;
                Notify("Report40ColumnFormat");
            }
        }

        public bool PrintStandardWindowsReport
        {
            get { return _printStandardWindowsReport; }
            set
            {
                _printStandardWindowsReport = value;
                Notify("PrintStandardWindowsReport");
            }
        }

        /// <summary>
        /// The gift flags notify under their own names, separately from RequireClerkId and
        /// RequireReceiptNo.
        /// </summary>
        public bool GiftRequireClerkId
        {
            get { return _giftRequireClerkId; }
            set
            {
                _giftRequireClerkId = value;
                Notify("GiftRequireClerkId");
            }
        }
        public bool GiftRequireReceiptNo
        {
            get { return _giftRequireReceiptNo; }
            set
            {
                _giftRequireReceiptNo = value;
                Notify("GiftRequireReceiptNo");
            }
        }

        public bool ShutDownServerWithClient
        {
            get { return _shutDownServerWithClient; }
            set
            {
                _shutDownServerWithClient = value;
                Notify("ShutDownServerWithClient");
            }
        }

        /// <summary>
        /// The sequence number accepts any int. No wraparound or overflow handling happens here;
        /// the caller supplies each value.
        /// </summary>
        public int CanadianDebitSequenceNo
        {
            get { return _canadianDebitSequenceNo; }
            set
            {
                _canadianDebitSequenceNo = value;
                Notify("CanadianDebitSequenceNo");
            }
        }
        public bool CanadianDebitTipSupport
        {
            get { return _canadianDebitTipSupport; }
            set
            {
                _canadianDebitTipSupport = value;
                Notify("CanadianDebitTipSupport");
            }
        }
        public int CanadianDebitTippingType
        {
            get { return _canadianDebitTippingType; }
            set
            {
                _canadianDebitTippingType = value;
                Notify("CanadianDebitTippingType");
            }
        }

        public bool AutoLogout
        {
            get { return _autoLogout; }
            set
            {
                _autoLogout = value;
                Notify("AutoLogout");
            }
        }
        /// <summary>
        /// AutoLogoutTime defaults to 0 and keeps its value whether or not AutoLogout is on.
        /// </summary>
        public int AutoLogoutTime
        {
            get { return _autoLogoutTime; }
            set
            {
                _autoLogoutTime = value;
                Notify("AutoLogoutTime");
            }
        }

        public bool VirtualKeyboard
        {
            get { return _virtualKeyboard; }
            set
            {
                _virtualKeyboard = value;
                Notify("VirtualKeyboard");
            }
        }
        /// <summary>
        /// Two independent prompt flags. Both can be true at once, and neither setter checks the
        /// other.
        /// </summary>
        public bool PromptForCcmidAtStartup
        {
            get { return _promptForCcmidAtStartup; }
            set
            {
                _promptForCcmidAtStartup = value;
                Notify("PromptForCcmidAtStartup");
            }
        }
        public bool PromptForCcmidBeforeTransaction
        {
            get { return _promptForCcmidBeforeTransaction; }
            set
            {
                _promptForCcmidBeforeTransaction = value;
                Notify("PromptForCcmidBeforeTransaction");
            }
        }
        public bool DebitDeviceTippingSupport
        {
            get { return _debitDeviceTippingSupport; }
            set
            {
                _debitDeviceTippingSupport = value;
                Notify("DebitDeviceTippingSupport");
            }
        }
        public bool PurchaseDeviceTippingSupport
        {
            get { return _purchaseDeviceTippingSupport; }
            set
            {
                _purchaseDeviceTippingSupport = value;
                Notify("PurchaseDeviceTippingSupport");
            }
        }
        public bool TipFieldSupport
        {
            get { return _tipFieldSupport; }
            set
            {
                _tipFieldSupport = value;
                Notify("TipFieldSupport");
            }
        }

        public bool LockFieldsEncryptedReader
        {
            get { return _lockFieldsEncryptedReader; }
            set
            {
                _lockFieldsEncryptedReader = value;
                Notify("LockFieldsEncryptedReader");
            }
        }

        /// <summary>
        /// PromptSaveSignature and DisplaySignature are set separately. Neither one implies the
        /// other in this class.
        /// </summary>
        public bool PromptSaveSignature
        {
            get { return _promptSaveSignature; }
            set
            {
                _promptSaveSignature = value;
                Notify("PromptSaveSignature");
            }
        }
        public bool DisplaySignature
        {
            get { return _displaySignature; }
            set
            {
                _displaySignature = value;
                Notify("DisplaySignature");
            }
        }

        public bool CheckImageDebug
        {
            get { return _checkImageDebug; }
            set
            {
                _checkImageDebug = value;
                Notify("CheckImageDebug");
            }
        }

        public int PinPadDeviceType
        {
            get { return _pinPadDeviceType; }
            set
            {
                _pinPadDeviceType = value;
                Notify("PinPadDeviceType");
            }
        }

        /// <summary>
        /// The last setting follows the same unguarded store-then-notify pattern as most of the
        /// others.
        /// </summary>
        public bool DisableManualEntry
        {
            get { return _disableManualEntry; }
            set
            {
                _disableManualEntry = value;
                Notify("DisableManualEntry");
            }
        }
        #endregion

        #region Fields

        /// <summary>
        /// Readonly, so it is assigned only in the constructor. A subclass can read it but cannot
        /// change it after construction.
        /// </summary>
        protected readonly Enums.CreditCardProcessorType CreditCardProcessorType;

        /// <summary>
        /// The same rule applies to the executing application value. Neither field calls Notify,
        /// because neither can change after construction.
        /// </summary>
        protected readonly Enums.VelraLioExecutingApplication VelraLioExecutingApplication;

        #endregion

        #region Constructors

        /// <summary>
        /// Passes the path straight to the base constructor, which runs before the two assignments
        /// below. No setting is loaded here, so every property holds its type default when
        /// construction ends.
        /// </summary>
        public ModelVelraLioIni(string iniFilePath, Enums.CreditCardProcessorType creditCardProcessorType, Enums.VelraLioExecutingApplication executingApplication)
            : base(iniFilePath)
        {
            // Stored as given, with no check of the enum value. An undefined numeric value cast to
            // the enum type is kept as it is.
            CreditCardProcessorType = creditCardProcessorType;
            VelraLioExecutingApplication = executingApplication;
        }

        #endregion
    }
}
