/*
 * Holds the state shared between a device operation and its UI for one interaction. This covers
 * input values such as amount, transaction type, keys and Canadian debit settings, Ret-prefixed
 * fields for values the device returns, and Show flags that pick the controls a window displays.
 * Three reset methods each clear a separate group, so a caller can reset display flags, run
 * outcome and returned data on their own. The constructor sets WindowCloseStopModal and KeepOpen
 * to true, and every other member starts at its type default.
 */
using VelraLio.Hardware.PinPad.Emv;
using VelraLio.Hardware.PinPad.UI;

namespace VelraLio.Hardware.PinPad.Models
{
    using Common.Utilities.Security.Data;
    using Common.Utilities.Security.Data.EMV;
    using Devices;
    using Helper;

    internal class ModelDeviceInteraction
    {
        // Properties
        // Properties - Internal
        internal MacValidationResults RetMacResult;
        internal string RetMacValue;
        internal BankAccountTypes RetBankAccountType;
        internal int RetTipAmount;
        internal string RetFleetValue;
        internal CardTypes RetCardType;
        internal bool RetYesNo;
        internal string RetFileName;
        internal string RetSerialNo;
        internal string CapkFileVersion;
        internal string RetMid;
        internal string RetPinBlock;
        internal string RetKey;
        internal EmvCardData RetEmvResultData;
        internal EmvCardResponse RetCardResponse;
        internal string BatteryStatus;
        internal bool ChargingStatus;
        public string FormVersion;
        public string RBAVersion;
        public PinPadDeviceSurvey Survey;
        public PinPadDeviceSurveyQuestion Question;

        // Properties
        internal bool WindowCloseStopModal { get; set; }
        internal bool CancelAcknowledged { get; set; }
        internal bool Cancelled { get; set; }
        public bool KeepOpen { get; set; }
        internal bool WindowWasClosed { get; set; }

        internal PcResponse FormResponse { get; set; }
        internal ResponseCodes Response { get; set; }
        internal string Text { get; set; }
        internal string PinKey { get; set; }
        internal string MacKey { get; set; }
        internal string IsoResponseCode { get; set; }
        internal int CashBackAmount;
        internal bool DisplaySignature { get; set; }
        internal string TransactionDate { get; set; }
        internal string TransactionTime { get; set; }
        internal string BankResponseCode { get; set; }
        internal string Balance { get; set; }
        internal string ApprovalCode { get; set; }
        internal int TipSupport { get; set; }
        internal CanadianDebitOperations CanadianDebitOperation { get; set; }
        internal string CanadianDebitOperationValue1 { get; set; }
        internal string CanadianDebitOperationValue2 { get; set; }
        internal string MacBlock { get; set; }
        internal string FieldKey { get; set; }
        internal FleetPrompts FleetPrompt { get; set; }
        internal CardTypes LocalRetCardType { get; set; }
        internal string Title { get; set; }
        internal string Cc { get; set; }
        internal string Amount { get; set; }
        internal int AmountInteger { get; set; }
        internal Languages Language { get; set; }
        internal TransactionTypes TransactionType { get; set; }
        internal string DeviceMid { get; set; }
        internal string PosSequenceNo { get; set; }
        internal BankAccountTypes AccountType { get; set; }
        internal Features Operation { get; set; }
        internal EmvProcessorResponse EmvProcessorResponse { get; set; }
        internal EmvParameters EmvParameters { get; set; }
        internal string BalanceEncryption { get; set; }
        internal bool NewFieldKey { get; set; }
        internal bool NewPinKey { get; set; }
        internal bool NewMacKey { get; set; }
        internal SecureCardData CardData { get; set; }
        internal ManualCardEntryOptions ManualCardEntryOption { get; set; }

        internal MessageUtilities.Messages GeneralMessage { get; set; }
        internal bool IsRefundType { get; set; }
        internal bool PreventDeviceOffline { get; set; }

        internal bool ShowCancel { get; set; }
        internal bool ShowYesNo { get; set; }
        internal bool ShowDebitCredit { get; set; }
        internal string DeviceName { get; set; }
        internal bool ShowLongMessage { get; set; }
        internal string StatusMessage { get; set; }
        internal string UiText { get; set; }
        internal bool ShowImage { get; set; }
        internal string ShowImagePath { get; set; }
        public bool UiResponse { get; set; }


        internal ModelDeviceInteraction()
        {
            WindowCloseStopModal = true;
            KeepOpen = true;
        }

        /// <summary>
        /// Clears only the Show flags. Text values such as UiText, StatusMessage and ShowImagePath
        /// keep their last contents.
        /// </summary>
        internal void ResetUiProperties()
        {
            ShowCancel = false;
            ShowYesNo = false;
            ShowDebitCredit = false;
            ShowLongMessage = false;
            ShowImage = false;
        }

        /// <summary>
        /// Resets the outcome so that a run which never sets Response reports Failure, with
        /// FormResponse None and the closed and cancelled flags false.
        /// </summary>
        internal void ResetRuntimeProperties()
        {
            WindowWasClosed = false;
            Cancelled = false;
            Response = ResponseCodes.Failure;
            FormResponse = PcResponse.None;
        }

        /// <summary>
        /// RetBankAccountType is set to the cast value -1 rather than a named member.
        /// RetCardResponse is replaced with a new object, not null.
        /// </summary>
        internal void ClearReturnData()
        {
            RetBankAccountType = (BankAccountTypes)(-1);
            RetCardResponse = new EmvCardResponse();
            RetCardType = CardTypes.Undefined;

            // Existing EMV card data is cleared in place through a SecureCardData cast. The null
            // check skips this when no data was ever returned.
            if (RetEmvResultData != null)
            {
                ((SecureCardData)RetEmvResultData).Clear();
            }

            // String results become empty strings, not null. CapkFileVersion is also reset here,
            // while BatteryStatus, ChargingStatus, FormVersion, RBAVersion, Survey and Question
            // keep their values.
            RetFileName = string.Empty;
            RetFleetValue = string.Empty;
            RetKey = string.Empty;
            RetMacResult = MacValidationResults.NotValidated;
            RetMacValue = string.Empty;
            RetMid = string.Empty;
            RetPinBlock = string.Empty;
            RetSerialNo = string.Empty;
            RetTipAmount = 0;
            RetYesNo = false;
            CapkFileVersion = string.Empty;
        }
    }
}
