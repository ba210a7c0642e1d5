/*
 * Holds the program's shared values in one static class with no methods: version and build flags,
 * numeric transaction-type codes, connection-type names, error codes, and market and check-option
 * codes with their captions. It also holds pinpad and MSR device codes, listener transaction names
 * and slash-prefixed variable names, and X-Web endpoint and spec-version strings. Most members are
 * const, so their values are copied into any assembly that uses them at compile time, and a change
 * only reaches those assemblies after they are rebuilt. The few static fields near the top are
 * read at run time and can be reassigned while the program runs.
 */
namespace Common.LanteVio
{
    /// <summary>
    /// Being static, the class cannot be instantiated, so every member is read as
    /// EdgeConstants.Name.
    /// </summary>
    public static class EdgeConstants
    {
        /// <summary>
        /// Held as a const string like most members here; nothing in this class builds or checks
        /// the address.
        /// </summary>
        public const string DotNetInstallationUrl = "http://www.microsoft.com/downloads/en/details.aspx?FamilyID=0856eacb-4362-4b0d-8edd-aab15c5e04f5&displaylang=en";
        /// <summary>
        /// Has no initializer, so it holds 0 until some code assigns it.
        /// </summary>
        public static int XcPatch;
        /// <summary>
        /// These three build flags are plain static fields, not const, so code reads their current
        /// value at run time and may change them; each starts false.
        /// </summary>
        public static bool Alpha = false;
        public static bool PreRelease = false;
        public static bool DebugBuild = false;

        /// <summary>
        /// XcVersion and XcShortVersion are separate literals and nothing here derives one from the
        /// other, so a version bump must update both: moving to 8.2.0 would make the short form
        /// 8.2.
        /// </summary>
        public static string XcVersion = "8.1.1";
        public static string XcShortVersion = "8.1"; // Exclude after the second dot. So 5.28.2 would be 5.28
        /// <summary>
        /// Unlike the version strings it is an int, so it compares numerically: 4 ranks below 10,
        /// whereas the string "4" would sort after "10".
        /// </summary>
        public static int XcServicePack = 4; // Extra element in the updater version for comparing to get around the X.Y.Z issue.

        /// <summary>
        /// A static int read at run time and independent of the version strings above, so changing
        /// one leaves the others as they were.
        /// </summary>
        public static int BuildVersion = 17;

        // X-Web Transaction Access Only
        //
        public static bool XcSecureSourceOnly = true;

        // Transaction types
        //
        public const int TrantypeSale = 0;
        /// <summary>
        /// Numeric transaction codes, with sale as 0 declared just above; values climb by one
        /// through 32, and no two constants in this group share a value.
        /// </summary>
        public const int TrantypeVoidSale = 1;
        public const int TrantypeReturn = 2;
        public const int TrantypeVoidreturn = 3;
        public const int TrantypeForce = 4;
        public const int TrantypePreauth = 5;
        public const int TrantypeCheck = 6;
        public const int TrantypeMicr = 7;
        public const int TrantypeDebitsale = 8;
        public const int TrantypeDebitreturn = 9;
        public const int TrantypeDebitvoid = 10;
        public const int TrantypeAdjust = 11;
        public const int TrantypeBalance = 12;
        public const int TrantypeForcebalance = 13;
        public const int TrantypeTotalsreview = 14;
        public const int TrantypeReport = 15;
        public const int TrantypeTranhistory = 16;
        public const int TrantypeVersioninfo = 17;
        public const int TrantypeGiftIssue = 18;
        public const int TrantypeGiftActivate = 19;
        public const int TrantypeGiftPurchase = 20;
        public const int TrantypeGiftAdjust = 21;
        public const int TrantypeGiftVoid = 22;
        public const int TrantypeGiftReturn = 23;
        public const int TrantypeGiftBalance = 24;
        public const int TrantypeGiftReplace = 25;
        public const int TrantypeGiftCombine = 26;
        public const int TrantypeGiftMultiissue = 27;
        public const int TrantypeGiftBatchclose = 28;
        public const int TrantypeGiftXcvoid = 29;
        public const int TrantypeReportdetail = 30;
        public const int TrantypeGetclientinfo = 31;
        public const int TrantypeGiftreportdetail = 32;
        /// <summary>
        /// The sequence jumps from 32 to 37; no constant in this class uses 33 to 36.
        /// </summary>
        public const int TrantypeCanadiandebitPurchase = 37;
        public const int TrantypeCanadiandebitReturn = 38;
        public const int TrantypeCanadiandebitReversal = 39;
        public const int TrantypeCanadiandebitKeychange = 40;
        public const int TrantypeAchdebit = 41;
        public const int TrantypeAchverifydebit = 42;
        public const int TrantypeAchcredit = 43;
        public const int TrantypeAchverifycredit = 44;
        public const int TrantypeXcCcarchiveAdd = 45;
        public const int TrantypeXcCcarchiveUpdate = 46;
        public const int TrantypeXcCcarchiveDelete = 47;
        public const int TrantypeXcCcarchiveQuery = 48;
        public const int TrantypeXcPrintreport = 49;
        public const int TrantypePccGratuity = 50;
        public const int TrantypeReversal = 51;
        public const int TrantypeXcgetsetupinfo = 52;
        public const int TrantypeXcChangepw = 53;
        public const int TrantypeXcLockaccount = 54;
        public const int TrantypeXcRequestxwebpublickey = 55;
        public const int TrantypeGpngatewayenrollment = 56;
        public const int TrantypeEbtsale = 57;
        public const int TrantypeEbtreturn = 58;
        public const int TrantypeEbtforcevoucher = 59;
        public const int TrantypeEbtcashbenefit = 60;
        public const int TrantypeEbtinquiry = 61;
        public const int TrantypeChecksale = 62;
        public const int TrantypeCheckcredit = 63;
        public const int TrantypeCheckverify = 64;
        public const int TrantypeCheckaliasAdd = 65;
        public const int TrantypeCheckaliasDelete = 66;
        public const int TrantypeCheckaliasQuery = 67;
        public const int TrantypeCheckstatusquery = 68;
        public const int TrantypeCheckreturnsreport = 69;
        public const int TrantypeFleetpurchase = 70;
        public const int TrantypeFleetpreauth = 71;
        public const int TrantypeFleetforce = 72;
        public const int TrantypeBinlookup = 73;
        public const int TrantypeOutagereport = 74;
        public const int TrantypeOfflineagreement = 75;
        public const int TrantypeSignatureimagesave = 76;
        /// <summary>
        /// 77, for signature image load, is the highest transaction code declared here.
        /// </summary>
        public const int TrantypeSignatureimageload = 77;

        // Security Stuff
        internal const string BasicEncryptKey = "BASIC_ENCRYPT_KEY_PLACEHOLDER";
        /// <summary>
        /// Internal rather than public, so only code in this assembly can name these three phrases;
        /// being const, each is stored as a literal wherever it is used.
        /// </summary>
        internal const string SecurityFilePassPhrase = "SECURITY_FILE_PASSPHRASE_PLACEHOLDER";
        internal const string FpEncryptionPassPhrase = "FP_ENCRYPTION_PASSPHRASE_PLACEHOLDER";

        //CommType
        public const string CommTypeModem = "MODEM";
        /// <summary>
        /// Comm types are short upper-case codes; the two IpCommType values that follow name VPN
        /// and SSL variants of the IP type.
        /// </summary>
        public const string CommTypeIp = "IP";
        public const string IpCommTypeIpVpn = "IPVPN";
        public const string IpCommTypeIpSsl = "IPSSL";

        // IP Specific
        //
        public const string IpSslIpDefaultPrimary = "igusproda.globalpay.com";
        /// <summary>
        /// The SSL defaults come as primary, secondary and cert host names, while the VPN default
        /// is a bare address whose port is held as a string, not an int, so it must be parsed
        /// before use as a number.
        /// </summary>
        public const string IpSslIpDefaultSecondary = "igusprodb.globalpay.com";
        public const string IpSslIpDefaultCert = "iguscert.globalpay.com";
        public const string IpVpnIpDefault = "64.69.204.195";
        public const string IpVpnPortDefault = "18128";

        //GPN CommTypes
        public const string GpnCommTypeIpVpnOnly = "IP/VPN";
        /// <summary>
        /// These are display texts with spaces and slashes, kept apart from the codes above:
        /// "IP/VPN" here against "IPVPN" for the IP VPN code, so a value from one set never equals
        /// one from the other.
        /// </summary>
        public const string GpnCommTypeIpVpnWithModem = "IP/VPN with Modem Backup";
        public const string GpnCommTypeIpGatewayOnly = "IP Gateway";
        public const string GpnCommTypeIpGatewayWithModem = "IP Gateway with Modem Backup";
        public const string GpnCommTypeIpModemOnly = "Modem";

        //XComm Errors
        public const int ESuccess = 0;
        /// <summary>
        /// The error codes form one sequence from 0 to 35 across the XComm, modem, VPN, IP and
        /// config groups, so a value alone tells its group: 6 to 19 are modem, 20 to 27 VPN, 28 to
        /// 34 IP and 35 config. The next unused number in this class is 36.
        /// </summary>
        public const int ENotImpl = 1;
        public const int EAllRoutesBad = 2;
        public const int EResetFailed = 3;
        public const int ENotOpen = 4;
        public const int EAlreadyOpen	= 5;

        //Modem
        public const int EBadNumber = 6;
        public const int EBusyWait = 7;
        public const int ENoDialTone = 8;
        public const int ENoEnq = 9;
        public const int EEotForEnq = 10;
        public const int ETimeUp = 11;
        public const int ENoModem = 12;
        public const int EDialFailed = 13;
        public const int ELostCarrier = 14;
        public const int ENoAnswer = 15;
        public const int EBusy = 16;
        public const int ENoCarrier = 17;
        public const int EModemError = 18;
        public const int ENoConnect = 19;

        //VPN
        public const int EVpnConnectFailed = 20;
        public const int EVpnNoProfile = 21;
        public const int EVpnInvalidPassword = 22;
        public const int EVpnguiRunning = 23;
        public const int EVpnTimeout = 24;
        public const int EVpnBadParameters = 25;
        public const int EVpnNotConnected = 26;
        public const int EVpnError = 27;

        //IP
        public const int EConnectionRefused = 28;
        public const int EConnectionTimout = 29;
        public const int EConnectionDropped = 30;
        public const int EInvalidPacket = 31;
        public const int ENoWinsock = 32;
        public const int ESendDataFailed = 33;
        public const int EReceiveDataFailed = 34;

        //Config
        public const int EMissingIpConfig = 35;

        // Market Types
        //
        public const string MarketTypeRetail = "R";
        /// <summary>
        /// Market types are single upper-case letters, each distinct; restaurant uses "S" and
        /// checks "C", so a letter is not always the initial of its word.
        /// </summary>
        public const string MarketTypeMoto = "M";
        public const string MarketTypeEcom = "E";
        public const string MarketTypeRestaurant = "S";
        public const string MarketTypeChecks = "C";
        public const string MarketTypePetroleum = "P";

        // Checks
        //
        public const string Checktxtnone = "None";
        /// <summary>
        /// Check options come as caption and code pairs, codes 0 to 14 in order, with 0 meaning
        /// none; only naming and placement link a caption to its code, so a new option needs both
        /// constants.
        /// </summary>
        public const int Checknone = 0;
        public const string Checktxtscanfull = "Scan Full MICR";
        public const int Checkscanfull = 1;
        public const string Checktxtscandl = "Scan Drivers License";
        public const int Checkscandl = 2;
        public const string Checktxtscanpart = "Scan Partial MICR";
        public const int Checkscanpart = 3;
        public const string Checktxttelecredit = "TeleCredit";
        public const int Checktelecredit = 4;
        public const string Checktxttelecheck = "TeleCheck";
        public const int Checktelecheck = 5;
        public const string Checktxtworldcheck = "Worldcheck";
        public const int Checkworldcheck = 6;
        public const string Checktxtjbs = "JBS";
        public const int Checkjbs = 7;
        public const string Checktxtndccheckdl = "Global Payments Check DL";
        public const int Checkndccheckdl = 8;
        public const string Checktxtndccheckmicr = "Global Payments Check MICR";
        public const int Checkndccheckmicr = 9;
        public const string Checktxtrmrs = "Global Payments eCheck";
        /// <summary>
        /// Its caption constant is Checktxtrmrs, so here the pair shares only its placement, not a
        /// common name stem.
        /// </summary>
        public const int Checkndcheckrmrs = 10;
        public const string Checktxttranfirstachdebit = "TransFirst ACH Debit";
        public const int Checktransfirstachdebit = 11;
        public const string Checktxttransfirstachverifydebit = "Transaction Central ACH Verify Debit";
        public const int Checktransfirstachverifydebit = 12;
        public const string Checktxttransfirstachcredit = "Transaction Central ACH Credit";
        public const int Checktransfirstachcredit = 13;
        public const string Checktxttransfirstachverifycredit = "Transaction Central ACH Verify Credit";
        public const int Checktransfirstachverifycredit = 14;

        // PinPad Types
        //
        public const int PinPadTypeEmv = 0;
        /// <summary>
        /// Pinpad types pair a code with its caption: 0 is the EMV device and 1 the non-EMV device.
        /// </summary>
        public const string PinPadTypeEmvCaption = "EMV Device";
        public const int PinPadTypeLegacy = 1;
        public const string PinPadTypeLegacyCaption = "Non-EMV Device";

        // Cam BINS
        //
        public const string CamBankId1 = "213500";
        /// <summary>
        /// The bank ids are six-digit strings so that leading zeros survive: "025600" stored as an
        /// int would become 25600 and no longer have six digits.
        /// </summary>
        public const string CamBankId2 = "025600";
        public const string CamBankId3 = "095000";
        public const string CamBankId4 = "088600";
        public const string CamBankId5 = "064000";
        public const string CamBankId6 = "073000";
        public const string CamBankId7 = "083000";
        public const string CamBankId8 = "098200";
        public const string CamBankId9 = "099700";
        public const string CamBankId10 = "276500";
        public const string CamBankId11 = "096600";
        public const string CamBankId12 = "020400";
        public const string CamBankId13 = "000000";
        public const string CamBankId14 = "032700";

        // TransFirst Test MIDs
        //
        public const string TransFirstTestMid1 = "34701";
        /// <summary>
        /// The test MIDs are kept as five-character strings, not numbers.
        /// </summary>
        public const string TransFirstTestMid2 = "10479";
        public const string TransFirstTestMid3 = "23923";

        // Offline Liabilities
        //
        public const string OfflineLiabilityNorneza = "NORNEZA";
        /// <summary>
        /// Two upper-case liability values; the first equals the NORNEZA namespace name.
        /// </summary>
        public const string OfflineLiabilityMerchant = "MERCHANT";

        // Debit Pinpads
        //
        public const string DebitpinpadtxtNone = "None";
        /// <summary>
        /// Debit pinpad caption and code pairs: 0 is none and 1 is the one model listed.
        /// </summary>
        public const int DebitpinpadNone = 0;
        public const string DebitpinpadtxtVf1000 = "VeriFone PINpad 1000";
        public const int DebitpinpadVf1000 = 1;


        // Pinpad Device Errors
        public const int PinpadDeviceSuccess = 0;
        /// <summary>
        /// Pinpad device results use their own numbering from 0 to 11, separate from the XComm
        /// error codes: 2 here means a comm error, while 2 in the XComm set is EAllRoutesBad, so a
        /// value can only be read once its family is known.
        /// </summary>
        public const int PinpadDeviceNotSupportedbyDevice = 1;
        public const int PinpadDeviceCommError = 2;
        public const int PinpadDeviceCanceled = 3;
        public const int PinpadDeviceFail = 4;
        public const int PinpadDeviceNoDeviceConfigured = 5;
        public const int PinpadDeviceDeviceNotConfigured = 6;
        public const int PinpadDeviceDeviceInitError = 7;
        public const int PinpadDeviceInvalidCardtype = 8;
        public const int PinpadDeviceInvalidCcNumber = 9;
        public const int PinpadDeviceInvalidAmount = 10;
        public const int PinpadDeviceInvalidTrack2 = 11;

        #region XcListener Constants

        // Tran Types
        public const string XlTrantypePurchase = "PURCHASE";
        /// <summary>
        /// Listener transaction names are upper-case words with no leading slash, unlike the
        /// transaction variables below.
        /// </summary>
        public const string XlTrantypeReturn = "RETURN";
        public const string XlTrantypeDebitpurchase = "DEBITPURCHASE";
        public const string XlTrantypeDebitreturn = "DEBITRETURN";
        public const string XlTrantypeForce = "FORCE";
        public const string XlTrantypePreauth = "PREAUTH";
        public const string XlTrantypeCheckverify = "CHECKVERIFY";
        public const string XlTrantypeVoid = "VOID";
        public const string XlTrantypeReversal = "REVERSAL";
        public const string XlTrantypeAdjustment = "ADJUSTMENT";
        public const string XlTrantypeGiftissue = "GIFTISSUE";
        public const string XlTrantypeGiftredeem = "GIFTREDEEM";
        public const string XlTrantypeGiftreturn = "GIFTRETURN";
        public const string XlTrantypeGiftbalanceinquiry = "GIFTBALANCEINQUIRY";
        public const string XlTrantypeGiftvoid = "GIFTVOID";
        public const string XlTrantypeArchivevaultadd = "ARCHIVEVAULTADD";
        public const string XlTrantypeArchivevaultupdate = "ARCHIVEVAULTUPDATE";
        public const string XlTrantypeArchivevaultdelete = "ARCHIVEVAULTDELETE";
        public const string XlTrantypeArchivevaultquery = "ARCHIVEVAULTQUERY";
        public const string XlTrantypeEbtSale = "EBTSALE";
        public const string XlTrantypeEbtCashbenefit = "EBTCASHBENEFIT";
        public const string XlTrantypeEbtReturn = "EBTRETURN";
        public const string XlTrantypeEbtInquire = "EBTINQUIRE";
        public const string XlTrantypeEbtForce = "EBTFORCE";
        public const string XlTrantypeCheckSale = "CHECKSALE";
        public const string XlTrantypeCheckCredit = "CHECKCREDIT";
        /// <summary>
        /// This is not the same constant as XlTrantypeCheckverify above: C# names are
        /// case-sensitive, so both can exist, and their values differ, "CHECKVERIFY" against
        /// "CHECKVERIFICATION".
        /// </summary>
        public const string XlTrantypeCheckVerify = "CHECKVERIFICATION";
        public const string XlTrantypeArchivecheckvaultadd = "ARCHIVECHECKVAULTADD";
        public const string XlTrantypeArchivecheckvaultdelete = "ARCHIVECHECKVAULTDELETE";
        public const string XlTrantypeArchivecheckvaultquery = "ARCHIVECHECKVAULTQUERY";
        public const string XlTrantypeFleetpurchase = "FLEETPURCHASE";
        public const string XlTrantypeFleetpreauth = "FLEETPREAUTH";
        public const string XlTrantypeFleetforce = "FLEETFORCE";
        public const string XlTrantypeDebitorcreditpurchase = "DEBITORCREDITPURCHASE";
        public const string XlTrantypeDebitorcreditreturn = "DEBITORCREDITRETURN";

        // Transaction Variables
        public const string XlAccount = "/ACCOUNT";
        /// <summary>
        /// Variable names all start with "/", and many form families around one field, for example
        /// "/ZIP" with "/LOCKZIP", "/REQUIREZIP" and "/HIDEZIPFIELD". CloudLogger's posted-format
        /// masking searches for "/NAME:" text without regard to case, which matches names here such
        /// as "/TRACK" and "/PASSWORD" when a colon follows them.
        /// </summary>
        public const string XlAddress = "/ADDRESS";
        public const string XlAllowduplicates = "/ALLOWDUPLICATES";
        public const string XlAmount = "/AMOUNT";
        public const string XlApprovalcode = "/APPROVALCODE";
        public const string XlArchiveaddoption1 = "/ARCHIVEADDOPTION1";
        public const string XlArchiveaddoption2 = "/ARCHIVEADDOPTION2";
        public const string XlArchiveaddoption3 = "/ARCHIVEADDOPTION3";
        public const string XlArchiveduplicates = "/ARCHIVEDUPLICATES";
        public const string XlArchivelocationid = "/ARCHIVELOCATIONID";
        public const string XlArchivepurgedate = "/ARCHIVEPURGEDATE";
        public const string XlAutoclose = "/AUTOCLOSE";
        public const string XlAfdpreauthtransaction = "/AFDPREAUTHTRANSACTION";
        public const string XlAutoprocess = "/AUTOPROCESS";
        public const string XlCanadiandebittipping = "/CANADIANDEBITTIPPING";
        public const string XlCardholdername = "/CARDHOLDERNAME";
        public const string XlPromptcardholdername = "/PROMPTCARDHOLDERNAME";
        public const string XlCashback = "/CASHBACK";
        public const string XlCheckmicr = "/CHECKMICR";
        public const string XlCheckaccount = "/CHECKACCOUNT";
        public const string XlCheckentrycode = "/CHECKENTRYCODE";
        public const string XlCheckrouting = "/CHECKROUTING";
        public const string XlCheckno = "/CHECKNO";
        public const string XlCheckfrontimagefile = "/CHECKFRONTIMAGEFILE";
        public const string XlCheckbackimagefile = "/CHECKBACKIMAGEFILE";
        public const string XlChecknameonaccount = "/CHECKNAMEONACCOUNT";
        public const string XlRequirechecknameonaccount = "/REQUIRECHECKNAMEONACCOUNT";
        public const string XlChecktype = "/CHECKTYPE";
        public const string XlClerk = "/CLERK";
        public const string XlCv = "/CV";
        public const string XlDateofbirth = "/DATEOFBIRTH";
        public const string XlDebugcorruptmacresponse = "/DEBUGCORRUPTMACRESPONSE";
        public const string XlDebugcorruptmacrequest = "/DEBUGCORRUPTMACREQUEST";
        public const string XlDebugcorruptissuerscript = "/DEBUGCORRUPTISSUERSCRIPT";
        public const string XlDebugfailgatewaycommafter1Stgenac = "/DEBUGFAILGATEWAYCOMMAFTER1STGENAC";
        public const string XlDebugfailgatewaycommafter2Ndgenac = "/DEBUGFAILGATEWAYCOMMAFTER2NDGENAC";
        public const string XlDebugincorrectpossequenceno = "/DEBUGINCORRECTPOSSEQUENCENO";
        public const string XlDebugcorruptissuerauthdata = "/DEBUGCORRUPTISSUERAUTHDATA";
        public const string XlDebugtriggerhostrequestfailures = "/DEBUGTRIGGERHOSTREQUESTFAILURES";
        public const string XlDebugtriggerhostresponsefailures = "/DEBUGTRIGGERHOSTRESPONSEFAILURES";
        public const string XlDebugtriggerdatabasefailurebeforeupdate = "/DEBUGTRIGGERDATABASEFAILUREBEFOREUPDATE";
        public const string XlDebugsavedfileprefix = "/DEBUGSAVEDFILEPREFIX";
        public const string XlDebugwritesavedresponse = "/DEBUGWRITESAVEDRESPONSE";
        public const string XlDebugusesavedresponse = "/DEBUGUSESAVEDRESPONSE";
        public const string XlDebugwritesavedcarddata = "/DEBUGWRITESAVEDCARDDATA";
        public const string XlDebugusesavedcarddata = "/DEBUGUSESAVEDCARDDATA";
        public const string XlDestinationzip = "/DESTINATIONZIP";
        public const string XlDisplaysignature = "/DISPLAYSIGNATURE";
        public const string XlDriverslicenseno = "/DRIVERSLICENSENO";
        public const string XlEndcolor = "/ENDCOLOR";
        public const string XlExitwithescapekey = "/EXITWITHESCAPEKEY";
        public const string XlExp = "/EXP";
        public const string XlGetxcaccountid = "/GETXCACCOUNTID";
        public const string XlHidemainmenu = "/HIDEMAINMENU";
        public const string XlHidemainwindow = "/HIDEMAINWINDOW";
        public const string XlHideheaderbar = "/HIDEHEADERBAR";
        public const string XlHidetoolbar = "/HIDETOOLBAR";
        public const string XlHidewindowborder = "/HIDEWINDOWBORDER";
        public const string XlHidezipfield = "/HIDEZIPFIELD";
        public const string XlHidecvfield = "/HIDECVFIELD";
        public const string XlHideaddressfield = "/HIDEADDRESSFIELD";
        public const string XlHideclerkfield = "/HIDECLERKFIELD";
        public const string XlHidereceiptfield = "/HIDERECEIPTFIELD";
        public const string XlIiasauthorizedamount = "/IIASAUTHORIZEDAMOUNT";
        public const string XlIiasrxamount = "/IIASRXAMOUNT";
        public const string XlIiastransaction = "/IIASTRANSACTION";
        public const string XlLargeprocessbutton = "/LARGEPROCESSBUTTON";
        public const string XlLockaccount = "/LOCKACCOUNT";
        public const string XlEncryptedinputonly = "/ENCRYPTEDINPUTONLY";
        public const string XlLockaddress = "/LOCKADDRESS";
        public const string XlLockamount = "/LOCKAMOUNT";
        public const string XlLockapprovalcode = "/LOCKAPPROVALCODE";
        public const string XlLockapprovalcodesearch = "/LOCKAPPROVALCODESEARCH";
        public const string XlLockcashback = "/LOCKCASHBACK";
        public const string XlLockcheckentrycode = "/LOCKCHECKENTRYCODE";
        public const string XlLockcheckno = "/LOCKCHECKNO";
        public const string XlLockchecktype = "/LOCKCHECKTYPE";
        public const string XlLockcheckaccount = "/LOCKCHECKACCOUNT";
        public const string XlLockcheckmicr = "/LOCKCHECKMICR";
        public const string XlLockcheckrouting = "/LOCKCHECKROUTING";
        public const string XlLockcheckimage = "/LOCKECHECKIMAGE";
        public const string XlLockchecknameonaccount = "/LOCKCHECKNAMEONACCOUNT";
        public const string XlLockclerk = "/LOCKCLERK";
        public const string XlLockcv = "/LOCKCV";
        public const string XlLockdateofbirth = "/LOCKDATEOFBIRTH";
        public const string XlLockdriverslicenseno = "/LOCKDRIVERSLICENSENO";
        public const string XlLockduplicates = "/LOCKDUPLICATES";
        public const string XlLockexp = "/LOCKEXP";
        public const string XlLockmid = "/LOCKMID";
        public const string XlLockpurgedate = "/LOCKPURGEDATE";
        public const string XlLockreceipt = "/LOCKRECEIPT";
        public const string XlLockstate = "/LOCKSTATE";
        public const string XlLocktip = "/LOCKTIP";
        public const string XlLocktrantype = "/LOCKTRANTYPE";
        public const string XlLocktrantypegroup = "/LOCKTRANTYPEGROUP";
        public const string XlLockvoucherserialno = "/LOCKVOUCHERSERIALNO";
        public const string XlLockxcaccountid = "/LOCKXCACCOUNTID";
        public const string XlLockxctransactionid = "/LOCKXCTRANSACTIONID";
        public const string XlLockzip = "/LOCKZIP";
        public const string XlMarkettype = "/MARKETTYPE";
        public const string XlMid = "/MID";
        public const string XlNoresultdialog = "/NORESULTDIALOG";
        public const string XlOfflineStatus = "/OFFLINESTATUS";
        public const string XlParamfile = "/PARAMFILE";
        public const string XlPartialapprovalsupport = "/PARTIALAPPROVALSUPPORT";
        public const string XlPassword = "/PASSWORD";
        public const string XlPonumber = "/PONUMBER";
        public const string XlPrintreceipt = "/PRINTRECEIPT";
        public const string XlPromptformidatstartup = "/PROMPTFORMIDATSTARTUP";
        public const string XlPromptformidbeforeprocesstrans = "/PROMPTFORMIDBEFOREPROCESSTRANS";
        public const string XlPromptsignature = "/PROMPTSIGNATURE";
        public const string XlPromptsignaturetitle = "/PROMPTSIGNATURETITLE";
        public const string XlPurchasecard = "/PURCHASECARD";
        public const string XlReceipt = "/RECEIPT";
        public const string XlReceiptinresult = "/RECEIPTINRESULT";
        public const string XlRecurring = "/RECURRING";
        public const string XlRequireaddress = "/REQUIREADDRESS";
        public const string XlRequireclerk = "/REQUIRECLERK";
        public const string XlRequirecv = "/REQUIRECV";
        public const string XlRequirereceiptno = "/REQUIRERECEIPTNO";
        public const string XlRequirezip = "/REQUIREZIP";
        public const string XlResultfile = "/RESULTFILE";
        public const string XlReturntraninfobeforeprocessing = "/RETURNTRANINFOBEFOREPROCESSING";
        public const string XlSavesignature = "/SAVESIGNATURE";
        public const string XlSmallwindow = "/SMALLWINDOW";
        public const string XlSmallwindownocolors = "/SMALLWINDOWNOCOLORS";
        public const string XlSmartautoprocess = "/SMARTAUTOPROCESS";
        public const string XlShowtipfield = "/SHOWTIPFIELD";
        public const string XlStartcolor = "/STARTCOLOR";
        public const string XlState = "/STATE";
        public const string XlStayontop = "/STAYONTOP";
        public const string XlTaxamount = "/TAXAMOUNT";
        public const string XlTextcolor = "/TEXTCOLOR";
        public const string XlTip = "/TIP";
        public const string XlTitle = "/TITLE";
        public const string XlToolbarexitbutton = "/TOOLBAREXITBUTTON";
        public const string XlTrack = "/TRACK";
        public const string XlTrainingmode = "/T";
        public const string XlTransactiontype = "/TRANSACTIONTYPE";
        public const string XlUserid = "/USERID";
        public const string XlValidatearchivevaultaccount = "/VALIDATEARCHIVEVAULTACCOUNT";
        public const string XlVerifycheck = "/VERIFYCHECK";
        public const string XlVoucherserialno = "/VOUCHERSERIALNO";
        public const string XlWindowleftposition = "/WINDOWLEFTPOSITION";
        public const string XlWindowtopposition = "/WINDOWTOPPOSITION";
        public const string XlXcaccountid = "/XCACCOUNTID";
        public const string XlXctransactionid = "/XCTRANSACTIONID";
        public const string XlXmlresultfile = "/XMLRESULTFILE";
        public const string XlZip = "/ZIP";
        public const string XlFleetdriverno = "/FLEETDRIVERID";
        public const string XlFleetvehicleno = "/FLEETVEHICLENO";
        public const string XlFleetodometer = "/FLEETODOMETER";
        /// <summary>
        /// Fleet product code, quantity and amount each have their own name, and the single
        /// "/LOCKFLEETPRODUCT" name sits beside all three.
        /// </summary>
        public const string XlFleetproductProductcode = "/FLEETPRODUCTCODE";
        public const string XlFleetproductQty = "/FLEETPRODUCTQTY";
        public const string XlFleetproductAmount = "/FLEETPRODUCTAMOUNT";
        public const string XlLockfleetdriverid = "/LOCKFLEETDRIVERID";
        public const string XlLockfleetvehicleno = "/LOCKFLEETVEHICLENO";
        public const string XlLockfleetodometer = "/LOCKFLEETODOMETER";
        public const string XlLockfleetidno = "/LOCKFLEETIDNO";
        public const string XlLockfleetproduct = "/LOCKFLEETPRODUCT";

        #endregion

        // AllRights Used for XCheckupdater.xml FileType etc.
        public const string AllRightsUser = "~ALL~RIGHTS~USER~";

        // X-Web Servers on Secure Gateway
        public const string XWebServer = "https://gw.xweb-gateway.example/x-chargeweb.dll";
        /// <summary>
        /// All four endpoints share the same dll path. Test, dev and cert use one host, and dev and
        /// cert differ from test only by an explicit port, while production and test rely on the
        /// https default port.
        /// </summary>
        public const string XWebTestServer = "https://test.xweb-gateway.example/x-chargeweb.dll";
        public const string XWebDevServer = "https://test.xweb-gateway.example:27706/x-chargeweb.dll";
        public const string XWebCertServer = "https://test.xweb-gateway.example:25706/x-chargeweb.dll";
        /// <summary>
        /// CloudLogger masks values in tags or posted fields named ApplicationName,
        /// ApplicationVersion and ApplicationPassword, the same names these three constants carry.
        /// </summary>
        public const string ApplicationName = "APPLICATION_NAME_PLACEHOLDER";
        public const string ApplicationVersion = "APPLICATION_VERSION_PLACEHOLDER";
        public const string ApplicationPassword = "APPLICATION_PASSWORD_PLACEHOLDER";
        /// <summary>
        /// The default is "XWeb3.5", while the US, US EMV, Canada EMV and Canada contactless
        /// constants all hold "XWeb3.6"; keeping them as separate constants lets one region's value
        /// change without touching the others.
        /// </summary>
        public const string DefaultSpecVersion = "XWeb3.5";
        public const string SpecVersionUs = "XWeb3.6";
        public const string SpecVersionUsEmv = "XWeb3.6";
        public const string SpecVersionCanadaEmv = "XWeb3.6";
        public const string SpecVersionCanadaEmvContactless = "XWeb3.6";

        //Constants
        public const string DefaultClientTitle = "VelraLio Processing...";

        //X-WebTids
        public const int XWebEmvTidTypeNone = 0;
        /// <summary>
        /// X-Web EMV tid types: 0 for none, 1 for credit and 2 for debit.
        /// </summary>
        public const int XWebEmvTidTypeCredit = 1;
        public const int XWebEmvTidTypeDebit = 2;

        #region MSR Device Types
        
        /// <summary>
        /// The caption used when no MSR device is set; it is a string, whereas the device codes
        /// below use 0 for none.
        /// </summary>
        public const string MsrNone = "No Device Configured";
        
        // MagTek
        public const int UsbHidMsrIntfaceTypeNone = 0;
        /// <summary>
        /// USB interface codes run 0 to 2, and captions exist here only for the HID and virtual COM
        /// modes, not for none.
        /// </summary>
        public const int UsbHidMsrIntfaceTypeHid = 1;
        public const int UsbHidMsrIntfaceTypeCom = 2;
        public const string MsrMagTekUsbHid = "MagTek USB HID";
        public const string MsrMagTekCom = "MagTek USB Virtual COM";

        // Secure MSR Devices
        public const int SecureMsrDeviceNone = 0;
        /// <summary>
        /// Codes 1 to 6 cover three reader lines, each in keyboard-emulation and USB HID modes. For
        /// the first two lines keyboard emulation comes first (1 and 3), but for the last line HID
        /// is 5 and keyboard emulation 6.
        /// </summary>
        public const int SecureMsrDeviceIdtechSecureMagKeyboardEmulation = 1;
        public const int SecureMsrDeviceIdtechSecureMagUsbHid = 2;
        public const int SecureMsrDeviceMagtekDynamagKeyboardEmulation = 3;
        public const int SecureMsrDeviceMagtekDynamagUsbHid = 4;
        public const int SecureMsrDeviceMagtekIpadUsbHid = 5;
        public const int SecureMsrDeviceMagtekIpadKeyboardEmulation = 6;

        // Secure Device Names
        public const string MsrIdTechKbe = "IDTech SecureMag Keyboard Emulation";
        /// <summary>
        /// No member of this class ties these captions to the numeric device codes above.
        /// </summary>
        public const string MsrIdTechHid = "IDTech SecureMag USB HID";
        public const string MsrDynaMagKbe = "Magtek Dynamag Keyboard Emulation";
        public const string MsrDynaMagHid = "Magtek Dynamag USB HID";
        public const string MsrIpadHid = "MagTek IPAD USB HID";
        public const string MsrIpadKbe = "MagTek IPAD Keyboard Emulation";

        #endregion MSR Device Types

        // Canadian Debit TipTypes
        public const int CanadianDebitTipTypeAmount = 0;
        /// <summary>
        /// Canadian debit tip types: 0 for an amount and 1 for a percent.
        /// </summary>
        public const int CanadianDebitTipTypePercent = 1;
    }
}
