/*
 * Declares the COM-visible contract a pin pad device exposes, along with the delegate and enums
 * its members use. Operations return a ResponseCodes status and hand data back through out or ref
 * parameters, with SetCancel and GetResultMessage as the exceptions. Properties carry settings
 * such as prompt suppression, manual entry, contactless mode and current language. The enums fix
 * integer values, explicit or implicit, for device, feature, card, fleet and contactless choices;
 * these numbers, not the names, are what callers across COM exchange.
 */
using System;
using System.Runtime.InteropServices;
using Common.Utilities.Security.Data;
using Common.Utilities.Security.Data.EMV;
using Common.Utilities.TransactionSessions;
using VelraLio.Hardware.PinPad.Devices;
using VelraLio.Hardware.PinPad.Emv;
using VelraLio.Hardware.PinPad.Helper;

#region Delegates & Interfaces & Enums

namespace VelraLio.Hardware.PinPad
{
    /// <summary>
    /// InterfaceIsDual lets COM clients call members through IDispatch late binding or through the
    /// vtable, so member order and signatures matter to early-bound callers.
    /// </summary>
    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface IPinPadDevice2
    {
        /// <summary>
        /// params lets callers pass any number of filters; calling with no arguments delivers an
        /// empty array.
        /// </summary>
        ResponseCodes EditSetup(params Features[] filters);

        ResponseCodes Init();

        ResponseCodes SilentInit();

        /// <summary>
        /// COM has no overloading, so type library export gives the second overload a decorated
        /// name such as SilentInit_2; ShowMessage's overloads are treated the same way.
        /// </summary>
        ResponseCodes SilentInit(Languages language);

        ResponseCodes Close();

        ResponseCodes CloseComPort();

        ResponseCodes Reset();

        ResponseCodes GetConfiguredDevice(out DeviceTypes device);

        ResponseCodes CheckForDeviceUpdate(out bool updateIsAvailable, out bool updateIsRequired);

        /// <summary>
        /// Every implementation must assign all out parameters before a normal return, even when it
        /// returns a failure code.
        /// </summary>
        ResponseCodes PromptCardSwipe(out string trackData, out string track1, out string track2, out string track3,
            out string CcNum, out string expMonth, out string expYear, out string name);

        ResponseCodes PromptManualCardData(int promptOption, out string trackData, out string track1, out string track2,
            out string track3, out string CcNum, out string expMonth, out string expYear, out string name);

        ResponseCodes PromptSecureManualCardData(int promptOption, SecureCardData cardData);

        ResponseCodes PromptBatteryStatus(out string batteryStatus, out bool chargingStatus);

        ResponseCodes PromptSecureCardSwipeWithAmount(SecureCardData cardDetails, out SecureCardData cardDataOutput,
            int amount, bool isRefundType, TransactionTypes transactionType);

        ResponseCodes PromptSecureCardSwipe(SecureCardData cardDetails, out SecureCardData cardDataOutput);

        ResponseCodes PromptCardSwipeExtended2(string publicKey, out string trackData, out string track1,
            out string track2, out string track3, out string creditCard, out string expMonth, out string expYear,
            out string name, out string cardEntryMethod, out string additionalDetails, int amount, bool isRefundType,
            TransactionTypes transactionType);

        ResponseCodes PromptCardSwipeExtended(string publicKey, out string trackData, out string track1,
            out string track2, out string track3, out string creditCard, out string expMonth, out string expYear,
            out string name, out string cardEntryMethod, out string additionalDetails);

        ResponseCodes EmvStartTransaction(EmvParameters parameters, out EmvCardData results);

        ResponseCodes EmvFinishTransaction(EmvProcessorResponse processorResponse, out EmvCardResponse cardResponse);

        ResponseCodes EmvConfigureDevice();

        ResponseCodes EmvGetCapkFileVersion(out string version);

        ResponseCodes PromptDebitOrCredit(out CardTypes cardType);

        ResponseCodes PromptDebitPin(string CcNum, string amount, out string pinBlock, out string pinKey);

        ResponseCodes PromptSignature(string title, out string fileName);

        ResponseCodes TestDevice();

        /// <summary>
        /// pinKey is ref, unlike the other outputs, so the caller must pass an initialized value
        /// that the implementation may read and replace.
        /// </summary>
        ResponseCodes PromptAll(string amount, bool promptCardSwipe, bool promptDebitOrCredit, bool promptSignature,
            out string trackData, out string track1, out string track2, out string track3
            , out string CcNum, out string expMonth, out string expYear, out string name, out int cardType
            , out string pinBlock, ref string pinKey, string sigTitle, out string sigFileName, out bool sigAvailable);

        string GetResultMessage(ResponseCodes resultCode);

        ResponseCodes SupportsFeature(Features feature, out bool supported);

        ResponseCodes GetDeviceName(out string deviceName);

        ResponseCodes PromptYesNo(string text, out bool yesNo);

        ResponseCodes PromptYesNoEx(string text, string title, out bool yesNo);

        ResponseCodes PromptSignatureEx(string title, bool displayCapturedSignature,
            SignatureFileFormat sigFileFormat,
            ReturnSignatureFormat retSignatureFormat, out string fileName, out string imageBase64);

        /// <summary>
        /// fileName is ref here, while PromptSignatureEx takes it as out, so this variant can
        /// receive a name from the caller.
        /// </summary>
        ResponseCodes PromptSignatureEx2(string title, string displayText, bool displayCapturedSignature,
            SignatureFileFormat sigFileFormat, ReturnSignatureFormat retSignatureFormat,
            ref string fileName, out string imageBase64);

        ResponseCodes DisplayText(string text);

        ResponseCodes DisplayScrollingText(string text);

        ResponseCodes ShowLogo();

        ResponseCodes UpdateLogo();

        ResponseCodes SlideShowSetup();

        ResponseCodes LoadSlides();

        ResponseCodes CheckForUpdatedFormsForDevice(out bool newFormsAvailable);

        ResponseCodes GetFormVersionFromDevice(out string version);

        ResponseCodes GetFormVersionFromInstallation(out string version);

        ResponseCodes PromptDebitPinEx(string title, string CcNum, string amount, out string pinBlock, out string pinKey);

        ResponseCodes PromptSecureDebitPin(string title, SecureCardData cardDataDetails, out SecureCardData cardDataOutput,
            string amount);

        ResponseCodes CanadianDebitOperation(CanadianDebitOperations operation, Languages language, string value1,
            string value2);

        ResponseCodes PromptSecureCanadianDebitPin(SecureCardData cardData, string amount,
            Languages language, TransactionTypes transactionType, int tipSupport, out string pinBlock,
            out BankAccountTypes bankAccountType, out string serialNo, out int tipAmount);

        /// <summary>
        /// Defaults of optional parameters are compiled into each calling site, so changing a
        /// default here reaches callers only after they are rebuilt.
        /// </summary>
        ResponseCodes GetCanadianDebitResponseValidation(Languages language, string macBlock, string balanceEncryption,
            string fieldKey, string pinKey,
            string macKey, string isoResponseCode, string bankResponseCode, string balance,
            string mid, string tranDate, string tranTime, TransactionTypes transactionType,
            string approvalCode, string posSequenceNo,
            out MacValidationResults macResult, bool newFieldKey = false, bool newPinKey = false,
            bool newMacKey = false);

        /// <summary>
        /// useSavedCardData follows the same rule: its false default is baked into callers at
        /// compile time.
        /// </summary>
        ResponseCodes GetSecureCanadianDebitMacData(string mid, TransactionTypes transactionType, string amount,
            BankAccountTypes accountType, string posSequenceNo, SecureCardData cardData,
            out string macData, bool useSavedCardData = false);

        ResponseCodes GetCanadianDebitSerialNo(out string serialNo);

        ResponseCodes GetDeviceSerialNo(out string serialNumber);

        ResponseCodes DebugGetRBAVersion(out string RBAVersionNumber);

        ResponseCodes GetDeviceMid(out string mid);

        ResponseCodes GetDeviceCreditMid(out string mid);

        ResponseCodes PromptTip(out int tipAmount);

        ResponseCodes PromptTipEx(Languages language, string amount, out int tipAmount);

        ResponseCodes ConfirmAmount(Languages language, TransactionTypes transactionType, int amount, out bool yesOrNo);

        ResponseCodes ShowMessage(MessageUtilities.Messages message);

        ResponseCodes ShowMessage(MessageUtilities.Messages message, Languages language);

        ResponseCodes PromptCashback(Languages language, EmvParameters emvParameters, out int cashBackAmount);

        ResponseCodes QuickChipFinishTransaction(MessageUtilities.Messages message);

        ResponseCodes PromptFleet(FleetPrompts prompt, out string value);

        bool SuppressEmvTransactions { get; set; }

        bool SuppressIdlePrompt { get; set; }

        /// <summary>
        /// Write-only, as is SuppressUiPrompts below: callers can set it but cannot read it back,
        /// and COM sees only a put accessor.
        /// </summary>
        bool SuppressStatusUi { set; }

        bool SuppressUiPrompts { set; }

        bool DisableManualEntry { get; set; }

        ContactlessMode ContactlessMode { get; set; }

        Languages CurrentLanguage { get; set; }

        /// <summary>
        /// Read-only to callers; only an implementation decides its value.
        /// </summary>
        bool BatteryNotificationsEnabled { get; }

        /// <summary>
        /// Returns a bool rather than a ResponseCodes status.
        /// </summary>
        bool SetCancel();

        ResponseCodes ClearDeviceName(out string deviceName);

        ResponseCodes PromptMultipleChoiceQuestion(string question, out int response);

        ResponseCodes PromptMultipleChoiceSurvey(string survey, out string surveyResponse);

        ResponseCodes ApplyDeviceConfiguration(string configurationData);

        ResponseCodes ApplyAnyAvailableUpdates(bool suppressUi);

        ResponseCodes RebootDevice();

        /// <summary>
        /// For COM callers DateTime is marshalled as the COM DATE type.
        /// </summary>
        ResponseCodes GetScheduledUpdateTimeWindow(out DateTime startTime);

        ResponseCodes SetScheduledUpdateTimeWindow(DateTime startTime);

        /// <summary>
        /// Lets a caller assign a TransactionStateUpdate callback, through which an implementation
        /// can pass TransactionSessionStates values.
        /// </summary>
        TransactionStateUpdate TransactionStateUpdate { get; set; }
    }

    public delegate void TransactionStateUpdate(TransactionSessionStates state);
}

namespace VelraLio.Hardware.PinPad.Devices
{
    /// <summary>
    /// NoManualEntry is -1 and the next four are explicit 0 to 3; the implicit members continue
    /// from Account, so Default is 4, SkipAvs 5, SkipExpiry 6 and UseOption 7.
    /// </summary>
    public enum ManualCardEntryOptions
    {
        NoManualEntry = -1,
        AccountExpirationCVV = 0,
        AccountExpiration = 1,
        AccountCVV = 2,
        Account = 3,
		Default,
		SkipAvs,
		SkipExpiry,
		UseOption,
    }

    /// <summary>
    /// Members from -4 to -1 sit below NoDevice, which as 0 is also default(DeviceTypes); the rest
    /// run without gaps from 1 to 32.
    /// </summary>
    public enum DeviceTypes
    {
        BackOfficeCa = -4,
        BackOfficeUs = -3,
        VirtualDevice = -2,
        UnitTestDevice = -1,
        NoDevice = 0,
        PinPad1000 = 1,
        Hhp3100 = 2,
        Hhp1500 = 3,
        Hhp8810 = 4,

        Sc5000 = 5,
        Hhp8500 = 6,
        Hhp8501 = 7,
        Ing6780 = 8,
        Ing6550 = 9,
        Ing3070 = 10,
        Vx810Ca = 11,
        Sc5000New = 12,
        Mx850 = 13,
        Mx870 = 14,
        Mx830 = 15,
        Mx880 = 16,
        Mx860 = 17,
        MagtekIpadSc = 18,
        Vx820Ca = 19,
        Vx820Emv = 20,
        Vx810Emv = 21,
        Ipp320 = 22,
        MagtekDynapro = 23,
        RbaIsc250 = 24,
        RbaIpp320 = 25,
        RbaIpp320UsEmv = 26,
        RbaIsc250UsEmv = 27,
        RbaIsc480 = 28,
        RbaIsc480UsEmv = 29,
        ICMP122UsEmv = 30,
        RbaIpp320CaEmv = 31,
        RbaIuc285UsEmv = 32
    }

    /// <summary>
    /// Value 42 is not assigned. Values from 1000 up form a separate range from the single
    /// features. The implicit members continue from LoadScript at 2002, so Countdown is 2003, DCC
    /// 2004 and so on to PP_F_SCA_SUPPRESS_UI at 2016.
    /// </summary>
    public enum Features
    {
        SlideShow = 0,
        ShowLogo = 1,
        LoadForms = 2,
        CommMethodTcpIp = 3,
        CommMethodUsb = 4,
        CommMethodSerial = 5,
        DefaultMessage = 6,
        DeviceMid = 7,
        DebitPin = 8,
        Swipe = 9,
        Signature = 10,
        PromptDebitCredit = 11,
        PromptYesNo = 12,
        DisplayText = 13,
        CanadianDebit = 14,
        CanadianDebitPin = 15,
        PromptTip = 16,
        AdvisePrinterDown = 17,
        MacData = 18,
        DisplayResponse = 19,
        InitIdlePrompt = 20,
        ResponseValidation = 21,
        Fleet = 22,
        Init = 23,
        Close = 24,
        PromptTipEx = 25,
        DeviceSerialNumber = 26,
        EmvStartTransaction = 27,
        EmvConfigureDevice = 28,
        EmvCompleteTransaction = 29,
        CountryCanada = 30,
        CountryUs = 31,
        Emv = 32,
        DeviceCreditMid = 33,
        TestDevice = 34,
        PromptManualCardData = 35,
        AutomatedSlideShow = 36,
        ManualSlideShow = 37,
        ConfirmAmount = 38,
        ContactlessSupported = 39,
        ContactlessEnabled = 40,
        SecureDebitPin = 41,
        DeviceUpdate = 43,
        DeviceVerification = 44,
        DeviceEncryption = 45,
        ShowMessage = 46,
        DisplayScrollingText = 47,
        SignatureEx2 = 48,
        CapkFileVersion = 49,
        MultipleChoiceQuestion = 50,
        MultipleChoiceSurvey = 51,
        SwipeWithAmount = 52,
        FormVersioning = 53,
        IcmpDeviceSerialNumber = 54,
        BatteryStatus = 55,
        ScheduledUpdates = 56,
        RBAVersion = 57,
        BackOffice = 58,
        LanguageSelection = 59,
        ShowMessageWithLanguage = 60,
        QuickChip = 61,
        PromptCashBack = 62,
        AllDevices = 1000,
        LegacyDevices = 1001,
        EmvDevices = 1002,
        RcmDevices = 1003,
        VelraLioNonEmv = 1004,
        IcmpDevices = 1005,
        BluetoothDevices = 1006,
        UnattendedDevices = 1007,
        VelraLioEmv = 1008,
        RbaDevices = 1009,
        PinPad1Devices = 1101,
        PinPad2Devices = 1102,
        LogoTemplate = 2001,
        LoadScript = 2002,
		Countdown,
		DCC,
		DevicePrompts,
		EMV_KERNEL_4,
		EmbeddedAmount,
		EmvFallbacks,
		EmvSettings,
		MessageControl,
		MsrPinPadRead,
		MsrPinPadReadNoMac,
		WirelessDataProtociolType2,
		WirelessDataProtociolType6,
		WorldTerminalBase,
		PP_F_SCA_SUPPRESS_UI,
    }

    /// <summary>
    /// Implicit numbering gives Approved 0, Declined 1, FailedToConnect 2 and Unknown 3.
    /// </summary>
    public enum HostDecision
    {
        Approved = 0,
        Declined,
        FailedToConnect,
		Unknown,
    }

    /// <summary>
    /// Numbering starts at 1 (IdlePrompt 1 through DisplayMessage 4), so
    /// default(CanadianDebitOperations), which is 0, names no member.
    /// </summary>
    public enum CanadianDebitOperations
    {
        IdlePrompt = 1,
        DisplayBankResponse,
        PrinterDown,
        DisplayMessage
    }

    /// <summary>
    /// Undefined is -1, Debit 0 and Credit 1, so default(CardTypes) is Debit, not Undefined.
    /// </summary>
    public enum CardTypes
    {
        Undefined = -1,
        Debit,
        Credit
    }

    /// <summary>
    /// DriverId through Id are 0 to 3, and the four combined display/prompt members continue at 4
    /// to 7.
    /// </summary>
    public enum FleetPrompts
    {
        DriverId = 0,
        Odometer,
        VehicleId,
        Id,
		DisplayVehicleNumberDriverIDDisplayFuelOdometer,
		DisplayVehicleNumberDriverIDPromptFuelOdometer,
		DisplayVehicleNumberPromptDriverIdPromptFuelOdometer,
		PromptVehicleNumberDriverIDDisplayFuelOdometer,
    }

    /// <summary>
    /// The implicit members continue from EMVContactless at 9, so Enabled is 10 and FastMode 11;
    /// values 2 to 8 name no member.
    /// </summary>
    public enum ContactlessMode
    {
        Disable = 0,
        MSRContactless = 1,
        EMVContactless = 9,
		Enabled,
		FastMode,
    }

    /// <summary>
    /// This enum and the two below are internal, so they are not part of the COM type library.
    /// </summary>
    internal enum ConnectionTypes
    {
        Serial = 0,
        Usb,
        Ip
    }

    /// <summary>
    /// Success is 0 and therefore the default value of this enum.
    /// </summary>
    internal enum InternalTransactionResult
    {
        Success,
        Failure,
        Retry
    }

    /// <summary>
    /// Success is 0 and therefore the default; the other three run 1 to 3.
    /// </summary>
    internal enum DeviceStorageResponse
    {
        Success,
        Failure,
        InvalidPath,
        InvalidValue
    }
}

#endregion
