using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using System.Threading;
using Common.Utilities.Security.Data;
using Common.Utilities.Security.Data.EMV;
using Common.Utilities.Utilities;
using static Common.Utilities.Utilities.BerTlvUtilities;
using VelraLio.Hardware.PinPad.Devices.Serial.Ingenico.Cpx.CpxCommands;
using VelraLio.Hardware.PinPad.Devices.Serial.Ingenico.Cpx.CpxCommands.F0Commands;
using VelraLio.Hardware.PinPad.Devices.Serial.Ingenico.Cpx.CpxCommands.F1Commands;
using VelraLio.Hardware.PinPad.Emv;
using VelraLio.Hardware.PinPad.Emv.Canada;
using VelraLio.Hardware.PinPad.Helper;
using static VelraLio.Hardware.PinPad.Helper.Utility;
using System.Drawing;
using static Common.Utilities.Utilities.CrossPlatformUtilities;
using Common.Data.Utilities.CaKeyFileHelper;
using VelraLio.Hardware.PinPad.Devices.Virtual;
using Common.Utilities.Settings;
using Common.Data.Utilities;
using CaKeyFileHelper = Common.Data.Utilities.CaKeyFileHelper;

namespace VelraLio.Hardware.PinPad.Devices.Serial.Ingenico.Cpx
{
    internal abstract class CpxEmv : CpxDevice
    {
        /// <summary>
        /// Card being read in the current attempt. InternalEmvStartTransaction replaces it at the
        /// start of every attempt, the device-request handlers fill its tags and fields, and it is
        /// kept after the start returns so that EMVFinishTransaction can compare its encrypted data
        /// and clone it.
        /// </summary>
        private CaEmvCardData _card;
        /// <summary>
        /// Sequence number placed in each outbound EMV command. EmvOpenSession and ResetCommSession
        /// set it to 0, and SendF1Buffer advances it by one, wrapping at 0xFF, only when a type-5
        /// ACK comes back for the command.
        /// </summary>
        private byte _outboundSequenceNo;

        /// <summary>
        /// Sequence number the next device request (command type 4) must carry. OnMessageReceived
        /// drops requests with any other number, and it advances this value only after the ACK is
        /// sent. ResetCommSession puts it back to 128.
        /// </summary>
        private byte _inboundSequenceNo = 128;


        /// <summary>
        /// Parsed EMV messages waiting for a synchronous reader. It holds non-request replies,
        /// start, init and contactless replies that arrive outside waiting mode, and requests that
        /// a handler thread hands back. WaitForAsyncMessage and WaitForAnyMessage take from its
        /// head.
        /// </summary>
        private Queue<EmvFormattedMessage> _pendingMessages = new Queue<EmvFormattedMessage>();
        /// <summary>
        /// Requests that arrive outside waiting mode with a service code other than start, init or
        /// the two contactless ones. Only WaitForAnyMessage reads this queue, and only once
        /// _pendingMessages is empty.
        /// </summary>
        private Queue<EmvFormattedMessage> _discardedMessages = new Queue<EmvFormattedMessage>();

        /// <summary>
        /// Parameters of the current transaction, set by EmvStartTransaction. Several steps turn
        /// AllowContactless off on this object, and because the same object is used on every pass
        /// of the restart loop, that change stays in force for later passes.
        /// </summary>
        private CaEmvParameters _parameters;

        /// <summary>
        /// Held by ResponseToDeviceRequests and by SendStart, so that only one request handler, or
        /// the start exchange, talks to the device at a time.
        /// </summary>
        private object _messageLock = new object();

        /// <summary>
        /// Guards the inbound sequence check, the ACK send and the counter increment in
        /// OnMessageReceived, so that two packets cannot both be accepted under one number.
        /// </summary>
        private object _ackLock = new object();

        /// <summary>
        /// Worker threads started by OnMessageReceived, one for each device request taken in
        /// waiting mode. Stopped threads are removed each time a new one is added.
        /// </summary>
        private List<Thread> _threads = new List<Thread>();

        /// <summary>
        /// Type-5 ACKs and type-6 problem reports, keyed by the sequence id they carry.
        /// OnMessageReceived adds them, and WaitForAsyncAck removes the entry it returns.
        /// </summary>
        private Dictionary<int, EmvFormattedMessage> _acks = new Dictionary<int, EmvFormattedMessage>();

        /// <summary>
        /// Amount sent to the device in the EMV dialog and used for the debit MAC data. Once
        /// ConfirmAmountAndCollectTip has run, it is the base amount plus any tip. The contactless
        /// and signature rules compare it with 10000.
        /// </summary>
        private int _amount;

        /// <summary>
        /// Time limit in milliseconds for ACKs, EMV replies and session open and close replies. It
        /// is also used as the pause that lets a shown message be read.
        /// </summary>
        private const int MaxResponseTime = 2000;

        /// <summary>
        /// Contact-only configuration file. GetSettingsFileName chooses between this name and the
        /// contactless one, GetCurrentKeys rewrites the chosen file with current keys, and
        /// SendInitData sends it to the device.
        /// </summary>
        private const string SettingsFileNameIcc = "Global_CA0C.cfg";
        private const string SettingsFileNameContactless = "ClessGlobal_CA0C.cfg";

        /// <summary>
        /// Outcome of the current start attempt. Handler threads set it when they fail, when the
        /// device goes online or when it stops, and InternalEmvStartTransaction returns it. Its
        /// finally block also reads it to decide whether to release the card and which message to
        /// show.
        /// </summary>
        private ResponseCodes _finalResponse;
        /// <summary>
        /// Set when the reader reports an inserted chip card. Together with CardSwipeAttempted it
        /// decides whether a manual entry after fallback is labelled FallbackManuallyEntered.
        /// </summary>
        private bool _emvReadAttempted;

        /// <summary>
        /// While true, OnMessageReceived hands every device request to a new worker thread. While
        /// false, it only queues requests. It is set just before the chip dialog loop, and it is
        /// cleared by PrepareForNewEmvTransaction and by the finally block of
        /// InternalEmvStartTransaction once _done is set.
        /// </summary>
        private bool _waitingMode;

        /// <summary>
        /// Ends the wait loops in InternalEmvStartTransaction and CompleteTransaction. It is set by
        /// a stop request, by a failing handler, by EmvCancel and by an exception in
        /// OnMessageReceived.
        /// </summary>
        private bool _done;

        /// <summary>
        /// Reported through CancelingDevice, and true only while EmvCancel is sending its command.
        /// </summary>
        private bool _cancelingDevice;

        // Var is set true when device responds with that Go Online was fine. Cleared when transaction is done.
        private bool _goOnline;
        /// <summary>
        /// Set when the device asks the cardholder to confirm an application. The following
        /// callback request with reason EMV_OK then makes HandleCallBack send the confirmed
        /// application back before it replies.
        /// </summary>
        private bool _confirmApplication;
        /// <summary>
        /// Last stop-transaction request from the device. After the chip dialog its reason code
        /// decides between decline, fallback and approval, and its payload supplies the final tags.
        /// </summary>
        private EmvFormattedMessage _stopMessage;
        /// <summary>
        /// Set when the device reports the last allowed PIN try. PrepareForNewEmvTransaction clears
        /// it for each new transaction.
        /// </summary>
        private bool _lastPinTry;

        /// <summary>
        /// One candidate application taken from a select-application request: its label and AID
        /// text, and the raw label-newline-AID bytes that EmvAsyncSelectApplication sends back to
        /// the device.
        /// </summary>
        internal struct AidData
        {
            public string ApplicationLabel;
            public string Aid;
            public byte[] RawData;
        }

        /// <summary>
        /// The card's preferred language takes priority over the configured one. Undefined is
        /// returned only when neither is set.
        /// </summary>
        private Languages ChosenLanguage
        {
            get
            {
                if ((_card != null) && (_card.PreferredLanguage != Languages.Unknown))
                {
                    return _card.PreferredLanguage;
                }

                return (_parameters == null) ? Languages.Unknown : _parameters.Language;
            }
        }

        #region IAdvancedFeatures

        /// <summary>
        /// Each feature in the first case group is reported as supported. ContactlessEnabled
        /// depends on IsContactlessEnabledDevice, which returns false here, and any feature not
        /// listed also returns false.
        /// </summary>
        public override bool SupportsFeature(Features feature)
        {
            switch (feature)
            {
                case Features.CommMethodSerial:
                case Features.DeviceMid:
                case Features.Swipe:
                case Features.PromptDebitCredit:
                case Features.CanadianDebit:
                case Features.AdvisePrinterDown:
                case Features.MacData:
                case Features.DisplayResponse:
                case Features.InitIdlePrompt:
                case Features.ResponseValidation:
                case Features.Init:
                case Features.Close:
                case Features.PromptTipEx:
                case Features.DeviceSerialNumber:
                case Features.EmvStartTransaction:
                case Features.EmvConfigureDevice:
                case Features.EmvCompleteTransaction:
                case Features.CountryCanada:
                case Features.Emv:
                case Features.AllDevices:
                case Features.RcmDevices:
                case Features.VelraLioEmv:
                case Features.DeviceCreditMid:
                case Features.PinPad2Devices:
                case Features.TestDevice:
                case Features.PromptManualCardData:
                case Features.ConfirmAmount:
                    return true;

                case Features.ContactlessEnabled:
                    return IsContactlessEnabledDevice();
            }

            return false;
        }

        /// <summary>
        ///     Wait for insertion of card.
        ///     Wait for outcome from card.
        /// </summary>
        /// <param name="parameters"></param>
        /// <param name="cardData"></param>
        /// <returns></returns>
        public override ResponseCodes EmvStartTransaction(EmvParameters parameters, out EmvCardData cardData)
        {
            // The cast requires the Canadian parameter type. Any other EmvParameters object throws
            // InvalidCastException here, before anything is sent to the device.
            _parameters = (CaEmvParameters)parameters;
            // Clearing AmountConfirmed makes the first pass prompt for the amount and lets
            // PrepareForNewEmvTransaction reset _amount to 0. A later pass of the restart loop
            // keeps the amount and tip that were already confirmed.
            AmountConfirmed = false;

            var tempResult = ResponseCodes.Failure;
            bool restartCanceled = false;
            // Each pass reads a new card. The loop repeats only while a pass ends with
            // InvalidCardType, which includes a contactless fallback, and the cancel checks below
            // have not turned that result into Cancelled.
            do
            {
                tempResult = InternalEmvStartTransaction(out cardData);

                // An unacceptable card shows debit message "22"/"31", then waits for the card to
                // be removed. A cancel from the PC or at removal stops the retries and returns
                // Cancelled.
                if (tempResult == ResponseCodes.InvalidCardType)
                {
                    // Beeps and shows debit messages "22" and "31" in the card's preferred
                    // language. When Mode.isDebugSecure is set, the operation's result is also
                    // handed to the virtual device recorder, as it is after every debit operation
                    // in this class.
                    Beep();
                    ResponseCodes debitMessageResult = CanadianDebitOperation(CanadianDebitOperations.DisplayMessage, cardData.PreferredLanguage, "22", "31");
                    if (Mode.isDebugSecure) VirtualDeviceRecorder.Recorder.RecordCanadianDebitOperation(debitMessageResult);
                    // Leaves the message on screen for MaxResponseTime, 2000 ms, before the
                    // removal prompt replaces it.
                    Thread.Sleep(MaxResponseTime);

                    // The cancel state is checked both before and after RemoveCard, because a PC
                    // cancel can also arrive while the pad is waiting for the card to be removed.
                    // The pending PC response is cleared only in this first check.
                    if (PcCancelled())
                    {
                        ClearPcResponse();
                        tempResult = ResponseCodes.Cancelled;
                        restartCanceled = true;
                    }
                    // Waits for removal without returning the display to idle, because the loop
                    // may prompt for a new card right after.
                    if (RemoveCard(true, false) == ResponseCodes.Cancelled)
                    {
                        tempResult = ResponseCodes.Cancelled;
                        restartCanceled = true;
                    }
                    if (PcCancelled())
                    {
                        tempResult = ResponseCodes.Cancelled;
                        restartCanceled = true;
                    }
                }

                if (tempResult == ResponseCodes.FallBackFromContactless)
                {
                    // A contactless outcome that asks for contact entry beeps, prompts for
                    // insertion and pauses before the next pass.
                    Beep();
                    DisplayBilingualMessage(MessageUtilities.Messages.InsertCard);
                    Thread.Sleep(MaxResponseTime);
                    // Turning contactless off here stops the next pass from preparing the
                    // contactless reader again and looping on the same outcome.
                    _parameters.AllowContactless = false;
                    // InvalidCardType keeps the do-while running, so the next pass waits for a
                    // contact card.
                    tempResult = ResponseCodes.InvalidCardType;
                }
            } while (tempResult == ResponseCodes.InvalidCardType);

            // The idle prompt is restored only after a cancelled restart. Other outcomes leave the
            // display to the caller or to later steps.
            if (restartCanceled)
            {
                SetToIdlePrompt(true);
            }

            return tempResult;
        }

        /// <summary>
        /// Completes the transaction with the host's answer. The answer is accepted only when its
        /// encrypted card data matches the card read in EmvStartTransaction. Otherwise an error
        /// card is returned and nothing is sent to the device.
        /// </summary>
        public override ResponseCodes EMVFinishTransaction(EmvProcessorResponse processorResponse, out EmvCardResponse cardResponse)
        {
            // result is read by the finally block, so every exit below either assigns it or leaves
            // it as Success.
            var result = ResponseCodes.Success;
            cardResponse = new EmvCardResponse();
            try
            {
                // The host reply must carry the same encrypted card data that was generated for
                // _card in the start step. This ties the finish to the card read by this instance,
                // and a missing _card fails the same way.
                if ((_card != null) && (processorResponse.EncryptedCardData == _card.EncryptedCardData))
                {
                    // The response works on the value returned by Clone. CompleteTransaction later
                    // adds the chip's final tags to that value and not to _card.
                    cardResponse.FinalCardData = _card.Clone();
                }
                else
                {
                    cardResponse.FinalCardData = new CaEmvCardData(null)
                    {
                        ErrorString = "Missing or invalid Encrypted Card Data."
                    };

                    // The finally block still runs after this return. With result Failure, it
                    // closes the session and prompts for card removal.
                    return result = ResponseCodes.Failure;
                }

                // If the host could not be reached, nothing is sent to the card. The finally block
                // still closes the session and prompts for card removal.
                if (processorResponse.Decision == HostDecision.FailedToConnect)
                {
                    return result;
                }

                // Debit purchases and refunds must pass response validation before anything is
                // sent to the card.
                if ((processorResponse.TransactionType == TransactionTypes.DebitPurchase) || (processorResponse.TransactionType == TransactionTypes.DebitRefund))
                {
                    // The device checks the host's MAC value, balance encryption and new keys
                    // against the response fields. MacResult is written into the response card
                    // data, and null is passed for two fields.
                    result = GetCanadianDebitResponseValidation(cardResponse.FinalCardData.PreferredLanguage,
                        ((CaEmvProcessorResponse)processorResponse).MacValue,
                        ((CaEmvProcessorResponse)processorResponse).BalanceEncryption,
                        ((CaEmvProcessorResponse)processorResponse).FieldKey,
                        ((CaEmvProcessorResponse)processorResponse).PinKey,
                        ((CaEmvProcessorResponse)processorResponse).MacKey,
                        processorResponse.IsoResponseCode,
                        processorResponse.BankResponseCode,
                        null,
                        null,
                        processorResponse.TransactionDate,
                        processorResponse.TransactionTime,
                        processorResponse.TransactionType,
                        processorResponse.ApprovalCode,
                        ((CaEmvProcessorResponse)processorResponse).PosSequenceNo,
                        out (cardResponse.FinalCardData as CaEmvCardData).MacResult,
                        ((CaEmvProcessorResponse)processorResponse).NewFieldKey,
                        ((CaEmvProcessorResponse)processorResponse).NewPinKey,
                        ((CaEmvProcessorResponse)processorResponse).NewMacKey);
                    if (Mode.isDebugSecure) VirtualDeviceRecorder.Recorder.RecordGetCanadianDebitResponseValidation(result, (cardResponse.FinalCardData as CaEmvCardData).MacResult);
                    if (result != ResponseCodes.Success)
                    {
                        cardResponse.FinalCardData.ErrorString = "Failed Canadian Debit Response Validation";
                        return result;
                    }

                    // Contactless magnetic-stripe debit ends after MAC validation, because there
                    // is no chip to complete.
                    if ((cardResponse.FinalCardData.CardEntryMethod == CardEntryMethods.ProximityReaderMsd) || (cardResponse.FinalCardData.CardEntryMethod == CardEntryMethods.ContactlessMagSwipe))
                    {
                        return result;
                    }
                }

                // Only chip reads send the host's answer back to the card. Swiped and keyed cards
                // end after the validation above, with the current result.
                if (cardResponse.FinalCardData.CardEntryMethod == CardEntryMethods.ChipReader)
                {
                    if ((processorResponse.TransactionType == TransactionTypes.CreditPurchase) ||
                        (processorResponse.TransactionType == TransactionTypes.CreditAuth) ||
                        (processorResponse.TransactionType == TransactionTypes.DebitPurchase) ||
                        (processorResponse.TransactionType == TransactionTypes.DebitRefund))
                    {
                        // CompleteTransaction sends the host tags and decision to the chip and
                        // waits for its stop message. A timeout there returns CommunicationError,
                        // which the finally block uses to skip its cleanup.
                        result = CompleteTransaction(processorResponse, cardResponse);
                        // On success, the authorization response code sent back by the card
                        // becomes the result code string.
                        if ((result == ResponseCodes.Success) && (cardResponse.FinalCardData.Tags.ContainsKey(EmvTags.AuthorisationResponseCode)))
                        {
                            cardResponse.ResultCode = StringUtilities.GetBytesAsCharString(cardResponse.FinalCardData.Tags[EmvTags.AuthorisationResponseCode]);
                        }
                    }
                }

                return result;
            }
            catch (Exception e)
            {
                // The exception text goes into the response card data, and the result becomes
                // Failure, so the finally block still closes the session and prompts for removal.
                cardResponse.FinalCardData.ErrorString = "Exception: " + e.Message;
                return result = ResponseCodes.Failure;
            }
            finally
            {
                // Cleanup is skipped only after CommunicationError. Every other outcome closes the
                // EMV session, clears the async cancel flag and waits for card removal with a
                // message chosen from the host decision.
                if (result != ResponseCodes.CommunicationError)
                {
                    EmvCloseSession();
                    _asyncCancelled = false;
                    if (result != ResponseCodes.CommunicationError)
                    {
                        switch (processorResponse.Decision)
                        {
                            case HostDecision.Approved:
                                // The host approved, but a local decline, MAC failure or other
                                // failure still shows "Declined" when the card is removed.
                                RemoveCard(true, true, (result == ResponseCodes.Decline || result == ResponseCodes.MacFailure || result == ResponseCodes.Failure) ? MessageUtilities.Messages.Declined : MessageUtilities.Messages.Approved);
                                break;
                            case HostDecision.Declined:
                                RemoveCard(true, true, MessageUtilities.Messages.Declined);
                                break;
                            default:
                                RemoveCard(true, true);
                                break;
                        }
                    }
                }
            }
        }



        /// <summary>
        /// The order matters. Keys are merged into the configuration file first, then the file is
        /// sent inside an open EMV session. Auto-init is registered, and the stored key-file state
        /// is reset only after the device version has been updated. The session is closed before
        /// the prompts are registered, because RegisterPrompt is not an EMV-session command.
        /// </summary>
        public override ResponseCodes EmvConfigureDevice()
        {
            try
            {
                // GetCurrentKeys rewrites the configuration file with the keys from the key
                // database. A failure there returns before any device traffic.
                if (GetCurrentKeys() != ResponseCodes.Success)
                {
                    return ResponseCodes.Failure;
                }

                if (EmvOpenSession() != ResponseCodes.Success)
                {
                    return ResponseCodes.Failure;
                }

                // SendInitData resets the communication session in its finally block, so the
                // commands that follow it start again from outbound number 0.
                if (SendInitData() != ResponseCodes.Success)
                {
                    return ResponseCodes.Failure;
                }

                // Registers the device for auto-init and needs a successful EMV reply within
                // MaxResponseTime.
                if (SetupForAutoInit() != ResponseCodes.Success)
                {
                    return ResponseCodes.Failure;
                }

                CaKeyFileHelper.CaKeyFile deviceVersionSetter = new CaKeyFileHelper.CaKeyFile();
                // The four settings below are saved only after the device version has been
                // updated. A failed update returns Failure before the session close below.
                if (deviceVersionSetter.UpdateDeviceVersionToCurrent())
                {
                    // After a successful device version update, the load time, postpone count and
                    // required flags are reset. This keeps a CA key file load from being requested
                    // again.
                    deviceVersionSetter.SaveSetting("CaKeyFileLoadTime", DateTime.MinValue.ToString("G"));
                    deviceVersionSetter.SaveSetting("CaKeyFileLoadPostponeCount", 5.ToString());
                    deviceVersionSetter.SaveSetting("CAKeyFileLoadRequired", false.ToString());
                    deviceVersionSetter.SaveSetting("ForceCaKeyUpdateDuringTransaction", false.ToString());
                }
                else
                {
                    return ResponseCodes.Failure;
                }

                if (EmvCloseSession() != ResponseCodes.Success)
                {
                    return ResponseCodes.Failure;
                }

                // The prompt values differ between production and non-production devices.
                // IsProductionDevice tells them apart by trying to register the first prompt with
                // the production value.
                bool prod = IsProductionDevice();
                // Exactly one of the two sixteen-prompt sets is registered, according to the
                // result of IsProductionDevice.
                if (!prod)
                {

                    // The && chain stops at the first prompt that fails to register, and the
                    // method then returns Failure.
                    if ((RegisterPrompt("TIP AMOUNT                      ", "00", "59624BB4") == ResponseCodes.Success) && 
                        (RegisterPrompt("MONTANT POURBOIR                ", "01", "A620A701") == ResponseCodes.Success) && 
                        (RegisterPrompt("AMOUNT CASH BACK                ", "02", "7833FFA1") == ResponseCodes.Success) && 
                        (RegisterPrompt("MONTANT A RENDRE                ", "03", "27BBD19E") == ResponseCodes.Success) && 
                        (RegisterPrompt("ENTER TIP % & OK                ", "04", "B57F2308") == ResponseCodes.Success) && 
                        (RegisterPrompt("ENTR % POURB-OK                 ", "05", "B3B16136") == ResponseCodes.Success) &&
                        (RegisterPrompt("ENTER TIP $ & OK                ", "06", "A190CFE8") == ResponseCodes.Success) && 
                        (RegisterPrompt("POURBOIRE $ + OK                ", "07", "3AAB983E") == ResponseCodes.Success) && 
                        (RegisterPrompt(" ENTER CASHBACK                 ", "08", "37268F91") == ResponseCodes.Success) &&
                        (RegisterPrompt("INTR RETRAIT ESP                ", "09", "261A91CF") == ResponseCodes.Success) && 
                        (RegisterPrompt("ENTER TIP % & OK                ", "0A", "B57F2308") == ResponseCodes.Success) && 
                        (RegisterPrompt("POURBOIRE % + OK                ", "0B", "BF29EB3F") == ResponseCodes.Success) && 
                        (RegisterPrompt("CARD NO  & OK                   ", "0C", "69319691") == ResponseCodes.Success) && 
                        (RegisterPrompt("NO CARTE & OK                   ", "0D", "94D98D0B") == ResponseCodes.Success) && 
                        (RegisterPrompt("EXPIRY MMYY & OK                ", "0E", "3C3AB6FB") == ResponseCodes.Success) && 
                        (RegisterPrompt("EXPIRN MMAA & OK                ", "0F", "0EB6C949") == ResponseCodes.Success))
                    {
                        return ResponseCodes.Success;
                    }
                }
                else
                {
                    // The same sixteen labels and ids, 00 to 0F, as the branch above, with the
                    // value set used when IsProductionDevice succeeded. The "00" entry here must
                    // keep the value used by IsProductionDevice.
                    if ((RegisterPrompt("TIP AMOUNT                      ", "00", "8D427750") == ResponseCodes.Success) && 
                        (RegisterPrompt("MONTANT POURBOIR                ", "01", "BF67A659") == ResponseCodes.Success) && 
                        (RegisterPrompt("AMOUNT CASH BACK                ", "02", "18A81F9C") == ResponseCodes.Success) && 
                        (RegisterPrompt("MONTANT A RENDRE                ", "03", "D18928D7") == ResponseCodes.Success) && 
                        (RegisterPrompt("ENTER TIP % & OK                ", "04", "CCBC80DF") == ResponseCodes.Success) && 
                        (RegisterPrompt("ENTR % POURB-OK                 ", "05", "A3F4164A") == ResponseCodes.Success) &&
                        (RegisterPrompt("ENTER TIP $ & OK                ", "06", "157ECC1D") == ResponseCodes.Success) && 
                        (RegisterPrompt("POURBOIRE $ + OK                ", "07", "BC5A4856") == ResponseCodes.Success) && 
                        (RegisterPrompt(" ENTER CASHBACK                 ", "08", "43038EE7") == ResponseCodes.Success) &&
                        (RegisterPrompt("INTR RETRAIT ESP                ", "09", "FF281D17") == ResponseCodes.Success) && 
                        (RegisterPrompt("ENTER TIP % & OK                ", "0A", "CCBC80DF") == ResponseCodes.Success) && 
                        (RegisterPrompt("POURBOIRE % + OK                ", "0B", "613C0518") == ResponseCodes.Success) && 
                        (RegisterPrompt("CARD NO  & OK                   ", "0C", "B792CF25") == ResponseCodes.Success) && 
                        (RegisterPrompt("NO CARTE & OK                   ", "0D", "DE87D08F") == ResponseCodes.Success) && 
                        (RegisterPrompt("EXPIRY MMYY & OK                ", "0E", "8EDB2E1C") == ResponseCodes.Success) && 
                        (RegisterPrompt("EXPIRN MMAA & OK                ", "0F", "3CC0CE3D") == ResponseCodes.Success))
                    {
                        return ResponseCodes.Success;
                    }
                }

                // Reached when any prompt registration failed in either branch. Prompts registered
                // before the failing one stay registered.
                return ResponseCodes.Failure;
            }
            catch (Exception e)
            {
                Log.LogException(e, true);
                return ResponseCodes.Failure;

            }
        }
        #endregion

        /// <summary>
        /// Always returns false. SupportsFeature therefore reports no contactless support,
        /// GetSettingsFileName picks the contact-only file, and InternalEmvStartTransaction turns
        /// AllowContactless off.
        /// </summary>
        private bool IsContactlessEnabledDevice()
        {
            return false;
        }

        /// <summary>
        /// Only kernel version "0703" maps to a known certified device. An empty or any other
        /// version gives Unknown.
        /// </summary>
        private EmvCertifiedDevices GetCertifiedDeviceType()
        {
            string version = GetEmvKernelVersion();
            if (version == "0703")
            {
                return EmvCertifiedDevices.Emv70;
            }

            return EmvCertifiedDevices.Unknown;
        }

        /// <summary>
        /// Returns an empty string when the device is not initialized, when the version request is
        /// not acknowledged, or when the reply has no data. The reply is read with
        /// WaitForAnyMessage for up to 5000 ms, and whatever message comes first is parsed as the
        /// version.
        /// </summary>
        private string GetEmvKernelVersion()
        {
            if (!DeviceInitialized)
            {
                return string.Empty;
            }

            var version = new EmvVersion();
            version.Initialize();

            if (!SendF1Buffer(version))
            {
                return string.Empty;
            }

            var packet = WaitForAnyMessage(5000);
            var emvVersion = new EmvFormattedMessage();
            // The raw packet is parsed here, because WaitForAnyMessage can return the port's data
            // unparsed.
            emvVersion.Initialize(packet, true);

            if (SensitiveString.IsNullOrWhitespace(emvVersion.RawData))
            {
                return string.Empty;
            }

            return emvVersion.RawData.ToString();
        }

        /// <summary>
        /// This is a probe with a side effect. A success here has already registered prompt "00"
        /// with the production value, and the production branch registers it again.
        /// </summary>
        private bool IsProductionDevice()
        {
            // Registers prompt "00" with the production value. The value here and the first value
            // in the production branch must stay the same, because a success here already counts
            // as that registration.
            if (RegisterPrompt("TIP AMOUNT                      ", "00", "8D427750") == ResponseCodes.Success)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// The device lists the candidate applications as length-prefixed entries. Each entry is
        /// the label and the AID, separated by a newline. With one entry, that entry is chosen.
        /// With several, the first 20 labels are offered on screen.
        /// </summary>
        private ResponseCodes HandleSelectApplication(EmvFormattedMessage response)
        {
            StandardMethodEnter(MethodBase.GetCurrentMethod().Name);
            try
            {
                // Accepts only a select-application request with the undefined reason code and a
                // payload. Anything else fails before any prompt is shown.
                if (!response.ValidateServiceCode(VegaServiceCode.EMV_SELECT_APPLICATION) ||
                    !response.ValidateReasonCode(VegaReasonCode.EMV_UNDEF) ||
                    (response.Data == null))
                {
                    return ResponseCodes.Failure;
                }

                if (response.Data.DataError ||
                    (response.Data.DataLength == 0))
                {
                    return ResponseCodes.Failure;
                }

                var aids = new List<AidData>();
                int position = 0;
                // Each entry is one length byte followed by that many bytes. For example, a length
                // byte of 12 is followed by a 4-character label, a newline and a 7-character AID,
                // and the next entry starts 13 bytes after the length byte.
                while (position < response.Data.DataLength)
                {
                    int length = response.Data.Message[position++];

                    byte[] temp = new byte[length];
                    for (int i = 0; i < length; i++)
                    {
                        temp[i] = (byte)response.Data.Message[i + position];
                    }

                    var aid = new AidData();
                    var temp2 = StringUtilities.GetBytesAsCharString(temp);
                    // split[1] requires a newline in every entry. An entry without one throws
                    // IndexOutOfRangeException, and the catch returns Failure.
                    string[] split = temp2.Split('\n');
                    aid.RawData = temp;
                    aid.ApplicationLabel = split[0];
                    aid.Aid = split[1];

                    aids.Add(aid);

                    position += length;
                }

                if (aids.Count == 0)
                {
                    return ResponseCodes.Failure;
                }

                // With a single candidate no prompt is shown, and that entry is sent straight
                // back.
                AidData chosenAid = aids[0];

                if (aids.Count > 1)
                {
                    var sb = new StringBuilder();
                    for (int i = 0; ((i < aids.Count) && (i < 20)); i++)
                    {
                        // Each label is padded to 32 characters and ended with character 30, the
                        // field separator used in the "6C" display command.
                        sb.Append(aids[i].ApplicationLabel.PadRight(32, ' ') + ((char)30));
                    }

                    SensitiveString input;
                    while (true)
                    {
                        // The "6C" command shows the card-type title in ChosenLanguage, the
                        // navigation key labels and the padded list. The reply starts with "6C.",
                        // followed by a status digit and the two-digit choice.
                        SendNonSensitiveString("\x02" + "6C.0131" + "F1" + "01" +
                                               MessageUtilities.GetGenericMessage(MessageUtilities.Messages.CardType, ChosenLanguage).PadRight(16, ' ') +
                                               ((char)30) +
                                               "Next Prev".PadRight(16, ' ') + ((char)30) +
                                               "Prev".PadRight(16, ' ') + ((char)30) +
                                               "Next".PadRight(16, ' ') + ((char)30) +
                                               sb +
                                               "\x03", false);
                        // Waits up to 75000 ms for the cardholder's choice. No reply, or a reply
                        // that does not start with "6C.", fails the selection.
                        input = WaitForSinglePacket(75000);
                        if (SensitiveString.IsNullOrWhitespace(input))
                        {
                            return ResponseCodes.Failure;
                        }
                        if (input.StartsWith("6C.") == false)
                        {
                            return ResponseCodes.Failure;
                        }
                        // A status of "4" in the reply re-shows the list instead of cancelling it.
                        // Any status other than "0" or "4" fails.
                        if (input.Substring(3, 1).Equals("4"))
                        {
                            Beep();
                            continue;
                        }
                        break;
                    }
                    if (input.Substring(3, 1).Equals("0") == false)
                    {
                        return ResponseCodes.Failure;
                    }

                    // Characters 4–5 hold the one-based choice. For example, "6C.003" selects
                    // aids[2].
                    var value = int.Parse(input.ToString().Substring(4, 2)
                                              .TrimStart("0".ToCharArray()));
                    // A choice of "00" trims to an empty string, and int.Parse then throws. A
                    // choice above the list size is out of range. In both cases the catch returns
                    // Failure.
                    chosenAid = aids[value - 1];
                }

                // The chosen entry's raw bytes go back under the current outbound sequence number.
                // SendF1Buffer advances that number once the device ACKs.
                var selectApp = new EmvAsyncSelectApplication();

                if (!selectApp.Initialize(_outboundSequenceNo, chosenAid))
                {
                    return ResponseCodes.Failure;
                }

                if (!SendF1Buffer(selectApp))
                {
                    return ResponseCodes.Failure;
                }

                return ResponseCodes.Success;
            }
            catch (Exception e)
            {
                Log.LogException(e, true);
                return ResponseCodes.Failure;
            }
            finally
            {
                StandardMethodExit(MethodBase.GetCurrentMethod().Name);
            }
        }

        private ResponseCodes HandleConfirm(EmvFormattedMessage deviceRequest)
        {
            StandardMethodEnter(MethodBase.GetCurrentMethod().Name);
            try
            {
                // The reason code is not checked here. The branches below each handle one reason
                // code, and any other reason is accepted without a reply.
                if (!deviceRequest.ValidateServiceCode(VegaServiceCode.EMV_CONFIRM) || (deviceRequest.Data == null))
                {
                    return ResponseCodes.Failure;
                }

                if (deviceRequest.Data.DataError)
                {
                    return ResponseCodes.Failure;
                }

                // Reason 0xFF asks the cardholder to confirm the application. Declining returns
                // Cancelled, and no confirm is sent.
                if (deviceRequest.Data.ReasonCode == 0xFF)
                {
                    // Remembered so that the device's next EMV_OK callback makes HandleCallBack
                    // send the confirmed application back.
                    _confirmApplication = true;
                    bool confirmed;

                    // The request's payload text is shown as the question, with "OK?" as the
                    // prompt. A prompt error fails, and a "no" answer returns Cancelled.
                    ResponseCodes result = PromptYesNo(out confirmed, StringUtilities.GetBytesAsCharString(deviceRequest.Data.Message), "OK?");

                    if (result != ResponseCodes.Success)
                    {
                        return ResponseCodes.Failure;
                    }

                    if (!confirmed)
                    {
                        return ResponseCodes.Cancelled;
                    }

                    // Shown before the confirm is sent, because the chip dialog continues with the
                    // card still inserted.
                    DisplayMessage(MessageUtilities.GetGenericMessage(MessageUtilities.Messages.DoNot, ChosenLanguage),
                        MessageUtilities.GetGenericMessage(MessageUtilities.Messages.RemoveCard, ChosenLanguage));

                    var confirm = new EmvAsyncConfirm();
                    if (!confirm.Initialize(_outboundSequenceNo, confirmed) || !SendF1Buffer(confirm))
                    {
                        return ResponseCodes.Failure;
                    }
                }
                else if (deviceRequest.Data.ReasonCode == (int)VegaReasonCode.EMV_SMART_READER_ERROR ||
                         deviceRequest.Data.ReasonCode == (int)VegaReasonCode.EMV_INVALID_FALLBACK)
                {
                    // Smart-reader errors and invalid fallback beep, show "try again" for
                    // UserReadTime, and then confirm so that the device can continue its own
                    // dialog.
                    Beep();
                    DisplayMessage(MessageUtilities.GetGenericMessage(MessageUtilities.Messages.TryAgain, ChosenLanguage));

                    Thread.Sleep(UserReadTime);

                    var confirm = new EmvAsyncConfirm();
                    if (confirm.Initialize(_outboundSequenceNo, true) == false ||
                        SendF1Buffer(confirm) == false)
                    {
                        return ResponseCodes.Failure;
                    }

                }
                else if (deviceRequest.Data.ReasonCode == (int)VegaReasonCode.EMV_INCORRECT_PIN)
                {
                    // A wrong PIN is shown for UserReadTime, then confirmed so that the device
                    // asks for the PIN again.
                    Beep();
                    DisplayMessage(MessageUtilities.GetGenericMessage(MessageUtilities.Messages.InvalidPin, ChosenLanguage));

                    Thread.Sleep(UserReadTime);

                    var confirm = new EmvAsyncConfirm();
                    if (confirm.Initialize(_outboundSequenceNo, true) == false ||
                        SendF1Buffer(confirm) == false)
                    {
                        return ResponseCodes.Failure;
                    }

                }
                else if (deviceRequest.Data.ReasonCode == (int)VegaReasonCode.EMV_INCORRECT_DATA)
                {
                    // Incorrect data ends the dialog as Failure without answering the device.
                    // ResponseToDeviceRequests then sets _done and the final response.
                    return ResponseCodes.Failure;
                }
                else if (deviceRequest.Data.ReasonCode == (int)VegaReasonCode.EMV_INCORRECT_PIN_LAST_TRY)
                {
                    // Records the last PIN try, warns the cardholder and confirms so that the
                    // device gives the final attempt.
                    _lastPinTry = true;
                    Beep();
                    DisplayMessage(MessageUtilities.GetGenericMessage(MessageUtilities.Messages.LastPinAttempt, ChosenLanguage));

                    Thread.Sleep(UserReadTime);

                    var confirm = new EmvAsyncConfirm();
                    if (confirm.Initialize(_outboundSequenceNo, true) == false || 
                        SendF1Buffer(confirm) == false)
                    {
                        return ResponseCodes.Failure;
                    }

                }

                // Reason codes not listed above end here with Success and no reply to the device.
                return ResponseCodes.Success;
            }
            catch (Exception e)
            {
                Log.LogException(e, true);
                return ResponseCodes.Failure;
            }
            finally
            {
                StandardMethodExit(MethodBase.GetCurrentMethod().Name);
            }
        }

        private ResponseCodes HandleSelectLanguage(EmvFormattedMessage deviceRequest)
        {
            StandardMethodEnter(MethodBase.GetCurrentMethod().Name);

            try
            {
                // Accepts only a select-language request with the undefined reason code and a
                // payload.
                if (!deviceRequest.ValidateServiceCode(VegaServiceCode.EMV_SELECT_LANGUAGE) ||
                    !deviceRequest.ValidateReasonCode(VegaReasonCode.EMV_UNDEF) ||
                    (deviceRequest.Data == null))
                {
                    return ResponseCodes.Failure;
                }

                if (deviceRequest.Data.DataError)
                {
                    return ResponseCodes.Failure;
                }

                // A two-byte payload is the card's language code. "fr" selects French, and
                // anything else selects English. Without it, the cardholder is asked on screen.
                if (deviceRequest.Data.DataLength == 2)
                {
                    if ((deviceRequest.Data.Message[0] == 'f') &&
                        (deviceRequest.Data.Message[1] == 'r'))
                    {
                        _card.PreferredLanguage = Languages.French;
                    }
                    else
                    {
                        _card.PreferredLanguage = Languages.English;
                    }
                }
                else
                {
                    // Without a usable card language code, the cardholder chooses with function
                    // keys. The reply's characters 3–4 hold the key code.
                    var displayMessage = new DisplayMessageCommand();

                    String value;
                    do
                    {
                        if (!displayMessage.Initialize(DisplayMessageCommand.PromptMode.FunctionKey, "",
                                "", "", "ENGLISH  FRANCES".PadRight(16, ' ')))
                        {
                            return ResponseCodes.Failure;
                        }

                        if (!SendBufferAndPurge(displayMessage.GetBuffer()))
                        {
                            return ResponseCodes.Failure;
                        }

                        // No reply within UserPromptWaitTime counts as a cancel, and a reply
                        // shorter than five characters fails.
                        var input = WaitForSinglePacket(UserPromptWaitTime);
                        if (SensitiveString.IsNullOrWhitespace(input))
                        {
                            return ResponseCodes.Cancelled;
                        }

                        if (input.Length < 5)
                        {
                            return ResponseCodes.Failure;
                        }

                        value = input.Substring(3, 2).ToString();
                        // Key "0A" picks English and "0C" picks French. "0D" or "@A" cancels, and
                        // other keys re-show the prompt.
                        if (value == "0A")
                        {
                            _card.PreferredLanguage = Languages.English;
                            break;
                        }
                        else if (value == "0C")
                        {
                            _card.PreferredLanguage = Languages.French;
                            break;
                        }
                    } while ((value != "0D") && (value != "@A"));

                    // Reached after the loop ends on a cancel key. A chosen language leaves the
                    // loop with break, so it never reaches this check.
                    if ((value == "0D") || (value == "@A"))
                    {
                        return ResponseCodes.Cancelled;
                    }
                }

                //Set false so we are able to send buffers that do not replay.
                UseAlternateAcks = false;

                // The "do not remove card" message is shown in the language just chosen, because
                // ChosenLanguage now prefers the card's value.
                DisplayMessage(MessageUtilities.GetGenericMessage(MessageUtilities.Messages.DoNot, ChosenLanguage),
                            MessageUtilities.GetGenericMessage(MessageUtilities.Messages.RemoveCard, ChosenLanguage));

                // Alternate ACKs are restored before the EMV reply, since SendF1Buffer expects
                // them for type-4 commands.
                UseAlternateAcks = true;
                var selectLanguage = new EmvAsyncSelectLanguage();

                // The language sent to the device is ChosenLanguage, which now reflects the card
                // code or the cardholder's key press.
                if (!selectLanguage.Initialize(_outboundSequenceNo, ChosenLanguage))
                {
                    return ResponseCodes.Failure;
                }

                if (!SendF1Buffer(selectLanguage))
                {
                    return ResponseCodes.Failure;
                }
                return ResponseCodes.Success;
            }
            catch (Exception e)
            {
                Log.LogException(e, true);
                return ResponseCodes.Failure;
            }
            finally
            {
                StandardMethodExit(MethodBase.GetCurrentMethod().Name);
            }
        }

        private ResponseCodes HandleGetAmount(EmvFormattedMessage deviceRequest)
        {
            StandardMethodEnter(MethodBase.GetCurrentMethod().Name);
            try
            {
                // Accepts only a get-amount request with the undefined reason code and a payload.
                if (!deviceRequest.ValidateServiceCode(VegaServiceCode.EMV_GET_AMOUNT) ||
                    !deviceRequest.ValidateReasonCode(VegaReasonCode.EMV_UNDEF) ||
                    (deviceRequest.Data == null))
                {
                    return ResponseCodes.Failure;
                }

                if (deviceRequest.Data.DataError)
                {
                    return ResponseCodes.Failure;
                }

                // The amount is confirmed at most once per transaction. _amount then includes any
                // tip that was collected.
                if (!AmountConfirmed)
                {
                    ResponseCodes result = ConfirmAmountAndCollectTip();
                    if (result != ResponseCodes.Success)
                    {
                        return result;
                    }
                }

                // _amount is sent even when confirmation was skipped because AmountConfirmed was
                // already set. It then holds the value from the earlier confirmation, including
                // any tip, and 0 is passed as the third argument.
                var getAmount = new EmvAsyncGetAmount();

                if (!getAmount.Initialize(_outboundSequenceNo, _amount, 0))
                {
                    return ResponseCodes.Failure;
                }

                if (!SendF1Buffer(getAmount))
                {
                    return ResponseCodes.Failure;
                }

                return ResponseCodes.Success;
            }
            catch (Exception e)
            {
                Log.LogException(e, true);
                return ResponseCodes.Failure;
            }
            finally
            {
                StandardMethodExit(MethodBase.GetCurrentMethod().Name);
            }
        }

        private ResponseCodes HandleStopTransaction(EmvFormattedMessage deviceRequest)
        {
            StandardMethodEnter(MethodBase.GetCurrentMethod().Name);
            try
            {
                // Runs on the handler thread without _messageLock, as arranged in
                // ResponseToDeviceRequests. Only the service code is checked before the payload
                // test.
                if (!deviceRequest.ValidateServiceCode(VegaServiceCode.EMV_STOP_TRANSACTION) ||
                    (deviceRequest.Data == null))
                {
                    return ResponseCodes.Failure;
                }

                if (deviceRequest.Data.DataError)
                {
                    return ResponseCodes.Failure;
                }

                // Any stop other than a normal end of dialog is treated as a cancel from the
                // device side.
                if (!deviceRequest.ValidateReasonCode(VegaReasonCode.EMV_END_OF_EMV_DIALOG))
                {
                    _asyncCancelled = true;
                }

                // Kept for InternalEmvStartTransaction and CompleteTransaction, which read its
                // reason code and tags after this thread ends.
                _stopMessage = deviceRequest;

                // Failure and card-process-error stops return Failure, which
                // ResponseToDeviceRequests stores as the final response. The message is stored
                // first, so that InternalEmvStartTransaction can still send a card-process error
                // to fallback.
                if (deviceRequest.ValidateReasonCode(VegaReasonCode.EMV_FAIL) ||
                    deviceRequest.ValidateReasonCode(VegaReasonCode.EMV_CARD_PROCESS_ERROR))
                {
                    return ResponseCodes.Failure;
                }
                // A blocked card or application returns CardBlocked. InternalEmvStartTransaction
                // later shows the blocked message and reports Cancelled.
                if (deviceRequest.ValidateReasonCode(VegaReasonCode.EMV_CARD_OR_APP_BLOCKED))
                {
                    return ResponseCodes.CardBlocked;
                }

                // Reached for normal ends and for any other stop reason. The caller then decides
                // the outcome from _asyncCancelled and the transaction type.
                Log.LogDebug("Stop Message Null ? : " + (_stopMessage == null));
                Log.LogDebug(_stopMessage.ToString());
                return ResponseCodes.Success;
            }
            catch (Exception e)
            {
                Log.LogException(e, true);
                return ResponseCodes.Failure;
            }
            finally
            {
                StandardMethodExit(MethodBase.GetCurrentMethod().Name);
            }
        }

        private ResponseCodes HandlePassIccCvmList(EmvFormattedMessage deviceRequest)
        {
            StandardMethodEnter(MethodBase.GetCurrentMethod().Name);
            try
            {
                // Accepts only a CVM list request with the undefined reason code and a non-empty
                // payload.
                if (!deviceRequest.ValidateServiceCode(VegaServiceCode.EMV_PASS_ICC_CVM_LIST) ||
                    !deviceRequest.ValidateReasonCode(VegaReasonCode.EMV_UNDEF) ||
                    (deviceRequest.Data == null))
                {
                    return ResponseCodes.Failure;
                }

                if (deviceRequest.Data.DataError ||
                    (deviceRequest.Data.DataLength == 0))
                {
                    return ResponseCodes.Failure;
                }

                // The whole payload is copied as the CVM list, replacing any earlier value in
                // _card.Tags. No reply is sent to the device for this request.
                byte[] cvmList = new byte[deviceRequest.Data.DataLength];

                for (int i = 0; i < cvmList.Length; i++)
                {
                    cvmList[i] = deviceRequest.Data.Message[i];
                }

                if (!_card.Tags.ContainsKey(EmvTags.CardholderVerificationMethodCVMList))
                {
                    _card.Tags.Add(EmvTags.CardholderVerificationMethodCVMList, cvmList);
                }
                else
                {
                    _card.Tags[EmvTags.CardholderVerificationMethodCVMList] = cvmList;
                }

                return ResponseCodes.Success;
            }
            catch (Exception e)
            {
                Log.LogException(e, true);
                return ResponseCodes.Failure;
            }
            finally
            {
                StandardMethodExit(MethodBase.GetCurrentMethod().Name);
            }
        }

        private ResponseCodes HandleGetPreviousAmount(EmvFormattedMessage deviceRequest)
        {
            StandardMethodEnter(MethodBase.GetCurrentMethod().Name);
            try
            {
                // Accepts only a previous-amount request with the undefined reason code and a
                // non-empty payload.
                if (!deviceRequest.ValidateServiceCode(VegaServiceCode.EMV_GET_PREVIOUS_AMOUNT) ||
                    !deviceRequest.ValidateReasonCode(VegaReasonCode.EMV_UNDEF) ||
                    (deviceRequest.Data == null))
                {
                    return ResponseCodes.Failure;
                }

                if (deviceRequest.Data.DataError ||
                    (deviceRequest.Data.DataLength == 0))
                {
                    return ResponseCodes.Failure;
                }

                int dummy;
                // The payload's tags are merged into _card.Tags, limited to DataLength bytes,
                // before the track 2 is rebuilt from them.
                TagList.ParseDataForTagsAndValues(0, deviceRequest.Data.Message, _card.Tags, out dummy, false, deviceRequest.Data.DataLength);
                CpxParseCardData();

                var getPreviousAmount = new EmvAsyncGetPrevAmount();

                // The current _amount is sent back as the previous amount.
                if (!getPreviousAmount.Initialize(_outboundSequenceNo, _amount))
                {
                    return ResponseCodes.Failure;
                }

                if (!SendF1Buffer(getPreviousAmount))
                {
                    return ResponseCodes.Failure;
                }
                return ResponseCodes.Success;
            }
            catch (Exception e)
            {
                Log.LogException(e, true);
                return ResponseCodes.Failure;
            }
            finally
            {
                StandardMethodExit(MethodBase.GetCurrentMethod().Name);
            }
        }

        private ResponseCodes HandleCallBack(EmvFormattedMessage deviceRequest)
        {
            StandardMethodEnter(MethodBase.GetCurrentMethod().Name);
            try
            {
                // Any reason code is accepted here. ResponseToDeviceRequests routes reason 3 to
                // HandleTransactionPreparation and every other reason to this method.
                if (!deviceRequest.ValidateServiceCode(VegaServiceCode.EMV_CALL_BACK) ||
                    (deviceRequest.Data == null))
                {
                    return ResponseCodes.Failure;
                }

                if (deviceRequest.Data.DataError)
                {
                    return ResponseCodes.Failure;
                }

                // When the application is being confirmed, the chosen label and AID are sent back
                // as "label\nAID" before the callback reply. This is the same layout
                // HandleSelectApplication receives from the device.
                if (deviceRequest.ValidateReasonCode(VegaReasonCode.EMV_OK) && _confirmApplication)
                {
                    // The payload is parsed into a local dictionary, so these tags do not reach
                    // _card. The label and AID tags must both be present, or the dictionary
                    // indexer throws KeyNotFoundException and the catch returns Failure.
                    var tags = new Dictionary<EmvTags, byte[]>();
                    int dummy;

                    TagList.ParseDataForTagsAndValues(0, deviceRequest.Data.Message, tags, out dummy);

                    var aid = new AidData();

                    aid.ApplicationLabel = StringUtilities.GetBytesAsCharString(tags[EmvTags.ApplicationLabel]);
                    aid.Aid = StringUtilities.GetBytesAsCharString(tags[EmvTags.ApplicationIdentifierCard]);

                    // The buffer size is the label length plus the AID length plus one newline
                    // byte. For example, a 4-character label and a 14-character AID take 19 bytes.
                    aid.RawData = new byte[aid.ApplicationLabel.Length + aid.Aid.Length + 1];
                    for (int i = 0; i < aid.ApplicationLabel.Length; i++)
                    {
                        aid.RawData[i] = (byte)aid.ApplicationLabel[i];
                    }
                    // Byte 0x0A is the newline that separates the label from the AID in the raw
                    // entry.
                    aid.RawData[aid.ApplicationLabel.Length] = 0x0A;
                    for (int i = 0; i < aid.Aid.Length; i++)
                    {
                        aid.RawData[aid.ApplicationLabel.Length + 1 + i] = (byte)aid.Aid[i];
                    }

                    var selectApp = new EmvAsyncSelectApplication();

                    if (!selectApp.Initialize(_outboundSequenceNo, aid))
                    {
                        return ResponseCodes.Failure;
                    }

                    if (!SendF1Buffer(selectApp))
                    {
                        return ResponseCodes.Failure;
                    }
                }

                // The callback reply is sent in every case, after the application when one was
                // just confirmed.
                var callBack = new EmvAsyncCallBack();

                // The reply echoes the request's reason code together with the transaction type.
                if (!callBack.Initialize(_outboundSequenceNo, deviceRequest.Data.ReasonCode, _parameters.TransactionType))
                {
                    return ResponseCodes.Failure;
                }

                if (!SendF1Buffer(callBack))
                {
                    return ResponseCodes.Failure;
                }

                return ResponseCodes.Success;
            }
            catch (Exception e)
            {
                Log.LogException(e, true);
                return ResponseCodes.Failure;
            }
            finally
            {
                StandardMethodExit(MethodBase.GetCurrentMethod().Name);
            }
        }

        /// <summary>
        /// Rebuilds a magnetic-track style track 2, ";PAN=YYMM&lt;service
        /// code&gt;&lt;discretionary&gt;?", from the chip's hex track data. The data after 'D' is
        /// YYMM, then a three-digit service code, then the discretionary data. A trailing 'F' pad
        /// nibble is dropped. For example, "4500123456789012D25121010000F" gives year "25", month
        /// "12", service code "101" and discretionary data "0000".
        /// </summary>
        private void CpxParseCardData()
        {
            // Does nothing when the card has not supplied track 2 equivalent data, and leaves the
            // card number, expiry and Track2 as they were.
            if (!_card.Tags.ContainsKey(EmvTags.Track2EquivalentData))
            {
                return;
            }

            // The tag bytes are turned into hex text, so the digits and the 'D' separator can be
            // found by character position.
            var track2 = SensitiveString.GetHexString(_card.Tags[EmvTags.Track2EquivalentData]);
            int seperatorLocation = track2.IndexOf('D');

            _card.CcNum = track2.Substring(0, seperatorLocation);
            // The YYMM layout puts the month two places after the year. For example, with 'D' at
            // index 16, the year is at 17–18, the month at 19–20 and the service code at 21–23.
            _card.ExpMonth = track2.Substring(seperatorLocation + 3, 2);
            _card.ExpYear = track2.Substring(seperatorLocation + 1, 2);
            SensitiveString serviceCode = track2.Substring(seperatorLocation + 5, 3);

            SensitiveString discretionaryData;
            // Discretionary data is everything after the service code. A track that ends right
            // after the service code gives an empty value.
            if (track2.Length > seperatorLocation + 8)
            {
                discretionaryData = track2.Substring(seperatorLocation + 8, track2.Length - seperatorLocation - 8);
                if (discretionaryData.EndsWith("F"))
                {
                    discretionaryData = discretionaryData.Substring(0, discretionaryData.Length - 1);
                }
            }
            else
            {
                discretionaryData = new SensitiveString();
            }

            var temp = new SensitiveString();
            temp.Append(";");
            // The number and expiry are read back through SecureCardDataInternalValueUtility from
            // the fields just set on _card, so the rebuilt track uses the stored values.
            temp.Append(SecureCardDataInternalValueUtility.GetValue(InternalDataTypeToReturn.CcNumber, _card));
            temp.Append("=");
            temp.Append(SecureCardDataInternalValueUtility.GetValue(InternalDataTypeToReturn.ExpYear, _card));
            temp.Append(SecureCardDataInternalValueUtility.GetValue(InternalDataTypeToReturn.ExpMonth, _card));
            temp.Append(serviceCode);
            temp.Append(discretionaryData);
            temp.Append("?");

            _card.Track2 = (SensitiveString)temp.Clone();
        }

        private ResponseCodes HandleTransactionPreparation(EmvFormattedMessage deviceRequest)
        {
            StandardMethodEnter(MethodBase.GetCurrentMethod().Name);
            try
            {
                if (!deviceRequest.ValidateServiceCode(VegaServiceCode.EMV_CALL_BACK) ||
                    (deviceRequest.Data == null))
                {
                    return ResponseCodes.Failure;
                }

                // Reason 3 is the only one that ResponseToDeviceRequests routes here, and this
                // check enforces the same rule again.
                if ((deviceRequest.Data.DataError) || (deviceRequest.Data.ReasonCode != 3))
                {
                    return ResponseCodes.Failure;
                }

                int dummy;
                // Merges the payload's tags into _card.Tags, limited to DataLength bytes, and
                // rebuilds the track 2 from them.
                TagList.ParseDataForTagsAndValues(0, deviceRequest.Data.Message, _card.Tags, out dummy, false, deviceRequest.Data.DataLength);
                CpxParseCardData();

                // The PAN tag's ASCII bytes are stored in Name as they arrive.
                if (_card.Tags.ContainsKey(EmvTags.ApplicationPrimaryAccountNumber))
                {
                    _card.Name = new SensitiveString(Encoding.ASCII.GetString(_card.Tags[EmvTags.ApplicationPrimaryAccountNumber]));
                }

                // The card type is checked before the callback is answered. If it does not match
                // the transaction type, the dialog ends with InvalidCardType and the caller
                // restarts.
                if (!IsValidCanadianEmvCardType(_parameters.TransactionType, _card))
                {
                    return ResponseCodes.InvalidCardType;
                }

                var callBack = new EmvAsyncCallBack();

                // The callback reply is sent only after the card type check passes. An
                // unacceptable card therefore leaves the device request unanswered, and the caller
                // restarts.
                if (!callBack.Initialize(_outboundSequenceNo, deviceRequest.Data.ReasonCode, _parameters.TransactionType))
                {
                    return ResponseCodes.Failure;
                }

                if (!SendF1Buffer(callBack))
                {
                    return ResponseCodes.Failure;
                }

                return ResponseCodes.Success;
            }
            catch (Exception e)
            {
                Log.LogException(e, true);
                return ResponseCodes.Failure;
            }
            finally
            {
                StandardMethodExit(MethodBase.GetCurrentMethod().Name);
            }
        }

        private ResponseCodes HandleGoOnline(EmvFormattedMessage deviceRequest)
        {
            StandardMethodEnter(MethodBase.GetCurrentMethod().Name);
            try
            {
                // Accepts only a go-online request with the undefined reason code and a payload.
                if (!deviceRequest.ValidateServiceCode(VegaServiceCode.EMV_GO_ONLINE) ||
                    !deviceRequest.ValidateReasonCode(VegaReasonCode.EMV_UNDEF) ||
                    (deviceRequest.Data == null))
                {
                    return ResponseCodes.Failure;
                }

                if (deviceRequest.Data.DataError)
                {
                    return ResponseCodes.Failure;
                }

                int dummy;
                // Tags from the request are merged into _card.Tags. A parse failure returns
                // Failure and leaves _goOnline unchanged.
                if (TagList.ParseDataForTagsAndValues(0, deviceRequest.Data.Message, _card.Tags, out dummy, false, deviceRequest.Data.DataLength))
                {
                    // Printable forms of the three terminal action codes are copied to the card
                    // fields when present.
                    if (_card.Tags.ContainsKey(EmvTags.TerminalActionCodeDefault))
                    {
                        _card.TerminalTacDefault = EmvUtilities.GetPrintableValue(EmvTags.TerminalActionCodeDefault, _card.Tags[EmvTags.TerminalActionCodeDefault]);
                    }

                    if (_card.Tags.ContainsKey(EmvTags.TerminalActionCodeDenial))
                    {
                        _card.TerminalTacDenial = EmvUtilities.GetPrintableValue(EmvTags.TerminalActionCodeDenial, _card.Tags[EmvTags.TerminalActionCodeDenial]);
                    }

                    if (_card.Tags.ContainsKey(EmvTags.TerminalActionCodeOnline))
                    {
                        _card.TerminalTacOnline = EmvUtilities.GetPrintableValue(EmvTags.TerminalActionCodeOnline, _card.Tags[EmvTags.TerminalActionCodeOnline]);
                    }

                    // _goOnline ends the wait loop in InternalEmvStartTransaction. No reply is
                    // sent here. The answer goes to the device later, from CompleteTransaction,
                    // after the host decision.
                    _goOnline = true;
                    _finalResponse = ResponseCodes.Success;
                    return ResponseCodes.Success;
                }

                return ResponseCodes.Failure;
            }
            catch (Exception e)
            {
                Log.LogException(e, true);
                return ResponseCodes.Failure;
            }
            finally
            {
                StandardMethodExit(MethodBase.GetCurrentMethod().Name);
            }
        }

        private ResponseCodes HandleReleaseSsa(EmvFormattedMessage response)
        {
            StandardMethodEnter(MethodBase.GetCurrentMethod().Name);

            try
            {
                // Accepts only a release-SSA request with the undefined reason code and a payload.
                if (!response.ValidateServiceCode(VegaServiceCode.EMV_RELEASE_SSA) ||
                    !response.ValidateReasonCode(VegaReasonCode.EMV_UNDEF) ||
                    (response.Data == null))
                {
                    return ResponseCodes.Failure;
                }

                if (response.Data.DataError)
                {
                    return ResponseCodes.Failure;
                }

                if ((_parameters.TransactionType == TransactionTypes.DebitPurchase) ||
                    (_parameters.TransactionType == TransactionTypes.DebitPurchaseCorrection) ||
                    (_parameters.TransactionType == TransactionTypes.DebitRefund) ||
                    (_parameters.TransactionType == TransactionTypes.DebitRefundCorrection))
                {
                    // Debit needs a bank account type before the PIN stage. Once chosen, it is not
                    // asked for again.
                    if (_card.BankAccountType == BankAccountTypes.Unknown)
                    {
                        // SelectAccount writes the choice straight into _card.BankAccountType. A
                        // cancel or failure there is returned, and ResponseToDeviceRequests then
                        // ends the dialog with it.
                        ResponseCodes selectAccountResultCode = SelectAccount(ChosenLanguage, out _card.BankAccountType);
                        if (selectAccountResultCode != ResponseCodes.Success)
                        {
                            return selectAccountResultCode;
                        }
                    }
                }

                // Cancel is disabled from this point on in the chip dialog.
                DisableCancel();

                var releaseSsa = new EmvAsyncReleaseSsa();

                // The reply carries ChosenLanguage.
                if (!releaseSsa.Initialize(_outboundSequenceNo, ChosenLanguage))
                {
                    return ResponseCodes.Failure;
                }

                if (!SendF1Buffer(releaseSsa))
                {
                    return ResponseCodes.Failure;
                }
                return ResponseCodes.Success;
            }
            catch (Exception e)
            {
                Log.LogException(e, true);
                return ResponseCodes.Failure;
            }
            finally
            {
                StandardMethodExit(MethodBase.GetCurrentMethod().Name);
            }
        }

        /// <summary>
        /// Builds an EMV ACK for the given inbound sequence number and appends its LRC before
        /// sending.
        /// </summary>
        protected bool SendAlternateAck(int sequenceNo)
        {
            StandardMethodEnter(MethodBase.GetCurrentMethod().Name);
            try
            {
                var ack = new EmvAck();
                // The sequence number is cut to one byte before the ACK is built.
                if (!ack.Initialize((byte)sequenceNo))
                {
                    return false;
                }

                var tempBuffer = ack.GetBuffer();
                var buffer = new SensitiveString(tempBuffer);
                // The LRC is computed over the ACK buffer as built and appended to the end of the
                // copy that is sent.
                var lastBytes = Helper.Utility.ComputeLrc(new SensitiveString(tempBuffer));
                buffer.Append(lastBytes);
                Log.LogDebug("Sending Alternate ACK for Sequence No: " + sequenceNo);
                // Hands the framed buffer to the SensitiveString overload of SendAlternateAck for
                // sending.
                return SendAlternateAck(buffer);
            }
            catch (Exception e)
            {
                Log.LogException(e, true);
                return false;
            }
            finally
            {
                StandardMethodExit(MethodBase.GetCurrentMethod().Name);
            }
        }

        /// <summary>
        /// Sorts every packet that parses as an EMV message. Command types 5 and 6 are replies to
        /// our own type-4 commands and go into _acks by sequence id. Other non-4 types go straight
        /// into _pendingMessages. Type-4 requests from the device are acknowledged and then either
        /// handed to a worker thread or queued. Returning false puts a non-EMV packet back for the
        /// ordinary reader.
        /// </summary>
        protected override bool OnMessageReceived(SensitiveString packet)
        {
            StandardMethodEnter(MethodBase.GetCurrentMethod().Name);

            try
            {
                Log.LogDebug("OnMessageReceived - Step 1");
                var message = new EmvFormattedMessage();

                // Initialize with true parses the packet as an EMV message and returns false for
                // anything else.
                if (message.Initialize(packet, true))
                {
                    Log.LogDebug("OnMessageReceived - Step 2 - EmvMessageReceived");
                    if (message.CommandType == 5 || message.CommandType == 6)
                    {
                        // Dictionary.Add throws if an entry with this sequence id is still
                        // present. The catch below then sets _done and ends the transaction as
                        // Failure.
                        _acks.Add(message.SequenceId, message);
                        Log.LogDebug("Ack or extended ack received");
                        return true;
                    }

                    if (message.CommandType != 4)
                    {
                        Log.LogDebug("OnMessageReceived - Step 3 - EmvCommandReceived - placing in queue _pendingMessages");
                        // Replies other than ACKs and requests are queued without a sequence
                        // check, for WaitForAsyncMessage and WaitForAnyMessage.
                        _pendingMessages.Enqueue(message);
                        return true;
                    }

                    lock (_ackLock)
                    {
                        Log.LogDebug("OnMessageReceived - Step 4 - entering locked region");
                        Log.LogDebug("Expected inbound Seq No: " + _inboundSequenceNo);
                        Log.LogDebug("Actual inbound Seq No:" + message.SequenceId);
                        //Check if this is an error report
                        if (message.SequenceId != _inboundSequenceNo)
                        {
                            // An out-of-order request is dropped without an ACK and without
                            // advancing the expected number.
                            Log.LogDebug("Was expecting SequenceNo " + _inboundSequenceNo + ", but got sequenceNo " + message.SequenceId);
                            return true;
                        }

                        // The ACK is sent before the counter moves, so the device sees the request
                        // confirmed under the same id it used.
                        SendAlternateAck(message.SequenceId);
                        // _inboundSequenceNo is a byte, so 255 wraps to 0 under the default
                        // unchecked arithmetic.
                        _inboundSequenceNo++;
                    }
                }
                else
                {
                    Log.LogDebug("Non-Async packet, putting back into queue.");
                    // To put it back in
                    return false;
                }

                // Outside waiting mode no worker threads are started. Only start, init and
                // contactless replies are kept for the synchronous waits. Anything else goes to
                // _discardedMessages, where only WaitForAnyMessage picks it up.
                if (_waitingMode == false)
                {
                    Log.LogDebug("OnMessageReceived - Step 5 - Not Waiting");
                    if ((message.Data != null) &&
                        ((message.Data.ServiceCode == (int)VegaServiceCode.EMV_START) ||
                         (message.Data.ServiceCode == (int)VegaServiceCode.EMV_INIT) ||
                         (message.Data.ServiceCode == (int)VegaServiceCode.EMV_PREPARE_CONTACTLESS) ||
                         (message.Data.ServiceCode == (int)VegaServiceCode.EMV_START_CONTACTLESS)))
                    {
                        Log.LogDebug("OnMessageReceived - Step 6 - adding to pending queue");
                        // These replies are kept for SendStart, SendInitData and
                        // PrepareContactless, which read them with WaitForAsyncMessage.
                        _pendingMessages.Enqueue(message);
                    }
                    else
                    {
                        Log.LogDebug("OnMessageReceived - Step 6.5 - Discarding message");
                        _discardedMessages.Enqueue(message);
                    }

                    return true;
                }

                Log.LogDebug("OnMessageReceived - Step 7 - Cleaning Threads");
                // Removes finished threads so _threads does not grow by one entry for every
                // request over a long session.
                for (int i = 0; i < _threads.Count;)
                {
                    // Only threads in the Stopped state are removed. Running or waiting threads
                    // stay in the list.
                    if (_threads[i].ThreadState == ThreadState.Stopped)
                    {
                        _threads.RemoveAt(i);
                    }
                    else
                    {
                        i++;
                    }
                }

                Log.LogDebug("OnMessageReceived - Step 8 - Creating Thread");
                // Each request gets its own thread. ResponseToDeviceRequests serialises the
                // threads on _messageLock, except for stop requests.
                var thread = new Thread(ResponseToDeviceRequests);
                _threads.Add(thread);
                // The parsed message is passed as the thread's object argument.
                thread.Start(message);
                return true;
            }
            catch (Exception e)
            {
                // Any exception while routing a packet ends the transaction as a failure, because
                // _done releases the wait loop.
                _done = true;
                // Set together with _done, so the start loop returns Failure as its result.
                _finalResponse = ResponseCodes.Failure;
                Log.LogException(e, true);
                return false;
            }
            finally
            {
                StandardMethodExit(MethodBase.GetCurrentMethod().Name);
            }
        }

        /// <summary>
        /// A timeout of 0 waits without limit, and a negative timeout is treated as 0. A PC cancel
        /// ends the wait early, and the ACK is removed from _acks when it is returned.
        /// </summary>
        private EmvFormattedMessage WaitForAsyncAck(int timeout, int sequenceNo)
        {
            // A timeout of 0 means no limit. A negative timeout is set to 0 only after this flag
            // has been taken, so it gives a single check.
            bool infinite = timeout == 0;
            var startTime = DateTime.Now;

            // Lets pending UI events run once before polling starts.
            CrossPlatformUtilities.ApplicationDoEvents();
            if (timeout < 0)
            {
                timeout = 0;
            }

            // Polls every 100 ms. For example, a 2000 ms timeout gives about 20 checks before null
            // is returned.
            while (!_acks.ContainsKey(sequenceNo) && (infinite || (DateTime.Now.Subtract(startTime).TotalMilliseconds < timeout)) && !PcCancelled())
            {
                Log.LogDebug("Seq No: " + sequenceNo + "No ack yet");
                Thread.Sleep(100);
            }

            // Checked again after the loop, because the ACK may have arrived just as the time ran
            // out or a cancel was seen.
            if (_acks.ContainsKey(sequenceNo))
            {
                var temp = _acks[sequenceNo];
                _acks.Remove(sequenceNo);
                return temp;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Returns the first of these: a raw packet from the port, a pending EMV message, or a
        /// discarded one. The raw packet is returned as it arrives, so the caller must parse it.
        /// </summary>
        private SensitiveString WaitForAnyMessage(int timeout)
        {
            StandardMethodEnter(MethodBase.GetCurrentMethod().Name);
            try
            {

                // A timeout of 0 waits without limit. A negative timeout becomes 0, so the loop
                // does not run.
                bool infinite = timeout == 0;
                var startTime = DateTime.Now;

                CrossPlatformUtilities.ApplicationDoEvents();

                if (timeout < 0)
                {
                    timeout = 0;
                }

                while ((_pendingMessages.Count == 0) &&
                       (infinite || (DateTime.Now.Subtract(startTime).TotalMilliseconds < timeout)) &&
                       (!PcCancelled()) &&
                       (_discardedMessages.Count == 0))
                {
                    // Each pass reads the port for up to 100 ms, so the queues are checked again
                    // about ten times a second.
                    SensitiveString temp = WaitForRawPacket(100);
                    if (!SensitiveString.IsNullOrEmpty(temp))
                    {
                        return temp;
                    }
                }

                // A queued message is returned as its original packet text, so every caller parses
                // the result in the same way.
                if (_pendingMessages.Count > 0)
                {
                    return _pendingMessages.Dequeue().OriginalData;
                }
                if (_discardedMessages.Count > 0)
                {
                    return _discardedMessages.Dequeue().OriginalData;
                }


                return null;
            }
            catch (Exception e)
            {
                Log.LogException(e, true);
                return null;
            }
            finally
            {
                StandardMethodExit(MethodBase.GetCurrentMethod().Name);
            }
        }

        /// <summary>
        /// Only _pendingMessages is checked. The messages themselves are filled in by
        /// OnMessageReceived on the receiving side.
        /// </summary>
        private EmvFormattedMessage WaitForAsyncMessage(int timeout)
        {
            StandardMethodEnter(MethodBase.GetCurrentMethod().Name);
            try
            {

                bool infinite = timeout == 0;
                var startTime = DateTime.Now;

                CrossPlatformUtilities.ApplicationDoEvents();

                if (timeout < 0)
                {
                    timeout = 0;
                }

                // Only the pending queue counts here. Discarded messages and raw port data are
                // left for WaitForAnyMessage.
                while ((_pendingMessages.Count == 0) &&
                       (infinite || (DateTime.Now.Subtract(startTime).TotalMilliseconds < timeout)) &&
                       (!PcCancelled()))
                {
                    // Polls every 100 ms. null means the time ran out or the PC cancelled.
                    Thread.Sleep(100);
                }

                if (_pendingMessages.Count > 0)
                {
                    return _pendingMessages.Dequeue();
                }

                return null;
            }
            catch (Exception e)
            {
                Log.LogException(e, true);
                return null;
            }
            finally
            {
                StandardMethodExit(MethodBase.GetCurrentMethod().Name);
            }
        }

        /// <summary>
        /// Runs on its own thread for each device request taken while _waitingMode is set. A
        /// stop-transaction request is handled outside _messageLock, so it can end the wait loop in
        /// InternalEmvStartTransaction even while another handler holds the lock.
        /// </summary>
        private void ResponseToDeviceRequests(Object messageAsObj)
        {
            StandardMethodEnter(MethodBase.GetCurrentMethod().Name);
            var deviceRequest = (EmvFormattedMessage)messageAsObj;

            // Stop requests skip _messageLock, so a stop can end the dialog while another handler
            // is blocked waiting for the cardholder.
            if ((deviceRequest.Data != null) && (deviceRequest.Data.ServiceCode == (int)VegaServiceCode.EMV_STOP_TRANSACTION))
            {
                var result = HandleStopTransaction(deviceRequest);

                // A failing or blocked stop becomes the final response. Otherwise a device-side
                // cancel gives Cancelled.
                if (result != ResponseCodes.Success)
                {
                    _finalResponse = result;
                }
                else if (_asyncCancelled)
                {
                    _finalResponse = ResponseCodes.Cancelled;
                }
                else if ((_parameters.TransactionType == TransactionTypes.CreditRefund) ||
                         (_parameters.TransactionType == TransactionTypes.CreditOfflineCapture))
                {
                    // For credit refunds and offline captures, a normal end of the dialog counts
                    // as success and is marked as going online.
                    _finalResponse = ResponseCodes.Success;
                    _goOnline = true;

                    if ((_parameters.TransactionType == TransactionTypes.CreditRefund) ||
                         (_parameters.TransactionType == TransactionTypes.CreditOfflineCapture))
                    {
                        // The stop payload's tags are merged into _card.Tags only for reason 4 on
                        // a card marked Emv65.
                        if (
                            (deviceRequest.Data.ReasonCode == 4) &&
                            (_card.EmvCertifiedDevice == EmvCertifiedDevices.Emv65)
                            )
                        {
                            int start;
                            TagList.ParseDataForTagsAndValues(0, deviceRequest.Data.Message, _card.Tags, out start, false, deviceRequest.Data.DataLength);
                        }
                    }
                }

                // _done is set for every stop request, whatever the result, and this ends the wait
                // loops in InternalEmvStartTransaction and CompleteTransaction.
                _done = true;
                return;
            }


            // Only one response at a time, if there are multiple incoming, wait until the pinpad has finished.
            lock (_messageLock)
            {
                Log.LogDebug("Entering CpxEmv.ResponseToDeviceRequests Locking Region");
                // A request without data is queued for the synchronous waits instead of being
                // handled.
                if (deviceRequest.Data == null)
                {
                    _pendingMessages.Enqueue(deviceRequest);
                    return;
                }

                ResponseCodes result;
                // Each handler sends its own reply to the device and returns Success, or returns
                // the code that should end the dialog.
                switch (deviceRequest.Data.ServiceCode)
                {
                    case (int)VegaServiceCode.EMV_GET_AMOUNT:
                        result = HandleGetAmount(deviceRequest);
                        break;
                    case (int)VegaServiceCode.EMV_SELECT_LANGUAGE:
                        result = HandleSelectLanguage(deviceRequest);
                        break;
                    case (int)VegaServiceCode.EMV_GET_PREVIOUS_AMOUNT:
                        result = HandleGetPreviousAmount(deviceRequest);
                        break;
                    case (int)VegaServiceCode.EMV_RELEASE_SSA:
                        result = HandleReleaseSsa(deviceRequest);
                        break;
                    case (int)VegaServiceCode.EMV_GO_ONLINE:
                        result = HandleGoOnline(deviceRequest);
                        break;
                    case (int)VegaServiceCode.EMV_CALL_BACK:
                        switch (deviceRequest.Data.ReasonCode)
                        {
                            case 3:
                                result = HandleTransactionPreparation(deviceRequest);
                                break;
                            default:
                                result = HandleCallBack(deviceRequest);
                                break;
                        }
                        break;
                    case (int)VegaServiceCode.EMV_PASS_ICC_CVM_LIST:
                        result = HandlePassIccCvmList(deviceRequest);
                        break;
                    case (int)VegaServiceCode.EMV_SELECT_APPLICATION:
                        result = HandleSelectApplication(deviceRequest);
                        break;
                    case (int)VegaServiceCode.EMV_CONFIRM:
                        result = HandleConfirm(deviceRequest);
                        break;
                    // A start reply that reaches a handler thread is queued for the wait in
                    // SendStart.
                    case (int)VegaServiceCode.EMV_START:
                        _pendingMessages.Enqueue(deviceRequest);
                        result = ResponseCodes.Success;
                        break;
                    default:
                        Log.LogStatus("Error Parsing Async Message Service Code: " + ((VegaServiceCode)deviceRequest.Data.ServiceCode));
                        Log.LogStatus("Error Parsing Async Message Reason  Code: " + ((VegaReasonCode)deviceRequest.Data.ReasonCode));
                        // An unknown request is logged with its codes and queued, and its Failure
                        // ends the dialog below.
                        _pendingMessages.Enqueue(deviceRequest);
                        result = ResponseCodes.Failure;
                        break;
                }

                // A failing handler ends the dialog unless _asyncCancelled is already set. In that
                // case _done and _finalResponse are left to the stop handling or to EmvCancel.
                if ((result != ResponseCodes.Success) && (_asyncCancelled == false))
                {
                    _finalResponse = result;
                    _done = true;
                }
            }
            Log.LogDebug("Leaving CpxEmv.ResponseToDeviceRequests Locking Region");
        }

        /// <summary>
        /// Sends one EMV command. Only type-4 commands expect an asynchronous ACK, and alternate
        /// ACK mode is switched to match before the send. The outbound sequence number advances
        /// only after a type-5 ACK. A type-6 problem report or a timeout leaves it unchanged, so a
        /// resend reuses the same number.
        /// </summary>
        private bool SendF1Buffer(EmvBaseCommand request)
        {
            StandardMethodEnter(MethodBase.GetCurrentMethod().Name);
            try
            {
                // Command type 4 is the only type that waits for an ACK from the device.
                bool requireAck = request.CommandType == 4;
                byte[] buffer = request.GetBuffer();

                if (requireAck)
                {
                    UseAlternateAcks = true;
                }
                else
                {
                    UseAlternateAcks = false;
                }

                // A send failure returns false at once, and the outbound number is left as it was.
                if (!SendBufferAndPurge(buffer, false, true, 4, 2, false, true))
                {
                    return false;
                }

                if (requireAck == false)
                {
                    return true;
                }

                // Waits up to MaxResponseTime, 2000 ms, for the ACK that carries this command's
                // own sequence number.
                EmvFormattedMessage receivedAck = WaitForAsyncAck(MaxResponseTime, request.SequenceNo);
                // null means no ACK within MaxResponseTime, or a PC cancel during the wait.
                if (receivedAck == null)
                {
                    Log.LogDebug("!!!No Async Response Received!!!");
                    return false;
                }
                if (receivedAck.CommandType == 5)
                {
                    Log.LogStatus("Received ASYNCHRONOUS EMV COMMAND ACKNOWLEDMENT");
                    IncrementOutboundSequenceNo();
                    return true;
                }
                if (receivedAck.CommandType == 6)
                {
                    Log.LogError("ASYNCHRONOUS EMV COMMAND PROBLEM REPORT");
                    return false;
                }
                UseAlternateAcks = false;
                return false;
            }
            catch (Exception e)
            {
                Log.LogException(e, true);
                return false;
            }
            finally
            {
                StandardMethodExit(MethodBase.GetCurrentMethod().Name);
            }
        }

        /// <summary>
        /// The outbound sequence number stays in one byte and wraps from 0xFF back to 0. For
        /// example, 254, 255, 0, 1.
        /// </summary>
        private void IncrementOutboundSequenceNo()
        {
            if (_outboundSequenceNo < 0xFF)
            {
                _outboundSequenceNo++;
            }
            else
            {
                _outboundSequenceNo = 0;
            }
        }

        /// <summary>
        /// Reads the card once and, for chip, runs the device's EMV dialog until it asks to go
        /// online or stops. A fresh CaEmvCardData is made on every call, so nothing from an earlier
        /// attempt carries over. The finally block always fills cardData, even on exceptions.
        /// </summary>
        private ResponseCodes InternalEmvStartTransaction(out EmvCardData cardData)
        {
            cardData = null;

            // Each attempt starts from a new card built with the transaction's public encryption
            // key, so tags, entry method and tip from an earlier attempt are gone.
            _card = new CaEmvCardData(_parameters.PublicEncryptionKey);
            _emvReadAttempted = false;
            CardSwipeAttempted = false;

            // Only the Ipp350 model is handled. Other models return NotSupportedByDevice before
            // the try block, so the finally block does not run and cardData stays null.
            if (_parameters.Model != EmvModel.Ipp350)
            {
                return ResponseCodes.NotSupportedByDevice;
            }

            try
            {
                // Resets the communication session, clears received data and per-transaction
                // flags, and closes any EMV session left open.
                PrepareForNewEmvTransaction();

                if (!IsContactlessEnabledDevice())
                {
                    _parameters.AllowContactless = false;
                }

                // Contactless is turned off for cashback, for amounts above 10000, and for offline
                // capture and debit voids.
                if (_parameters.CashBackAmount > 0)
                {
                    // Cashback transactions never use contactless.
                    _parameters.AllowContactless = false;
                }

                // _amount is compared with 10000 as it stands at this point. On a first pass it is
                // 0, because PrepareForNewEmvTransaction cleared it.
                if (_amount > 10000)
                {
                    _parameters.AllowContactless = false;
                }

                if ((_parameters.TransactionType == TransactionTypes.CreditOfflineCapture) ||
                    (_parameters.TransactionType == TransactionTypes.DebitPurchaseVoid) ||
                    (_parameters.TransactionType == TransactionTypes.DebitRefundVoid))
                {
                    _parameters.AllowContactless = false;
                }

                // The contactless reader is armed before the wait for a card, so one wait can take
                // a tap, a swipe or an insert.
                if (_parameters.AllowContactless)
                {
                    Log.LogDebug("Contactless Stage 1 Starting - Prepare Contactless");

                    if (PrepareContactless() != ResponseCodes.Success)
                    {
                        _finalResponse = ResponseCodes.Failure;
                        return _finalResponse;
                    }
                    Log.LogDebug("Contactless Stage 1 Completed - Prepare Contactless");
                }

                // EmvInsertCard waits for a swipe, an insert or a contactless reply. For an insert
                // it also powers the chip off and on.
                ResponseCodes result = EmvInsertCard();
                // A PC cancel overrides any result and resets the device.
                if (PcCancelled())
                {
                    Reset();
                    return ResponseCodes.Cancelled;
                }

                // A single retry when no card was found before the result is treated as a chip
                // error.
                if (result == ResponseCodes.NoCardPresent)
                {
                    result = EmvInsertCard();
                    if (PcCancelled())
                    {
                        Reset();
                        return ResponseCodes.Cancelled;
                    }
                }

                // Chip errors, cancels and a second missing card go to fallback only when the
                // parameters allow it. Otherwise the result falls through and is returned below.
                if ((result == ResponseCodes.ErrorReadingChip) ||
                    (result == ResponseCodes.Cancelled) ||
                    (result == ResponseCodes.NoCardPresent))
                {
                    if (_parameters.AllowFallback)
                    {
                        // Chip errors and no-card results fall back to a swipe first. A cancel
                        // goes straight to manual entry, where the transaction type allows it.
                        if (result == ResponseCodes.ErrorReadingChip || result == ResponseCodes.NoCardPresent)
                        {
                            _finalResponse = FallbackHandling(true);
                        }
                        else
                        {
                            _finalResponse = FallbackHandling(false);
                        }

                        if (_finalResponse != ResponseCodes.Success)
                        {
                            // A cancel is reported as Cancelled even if the fallback returned
                            // something else.
                            if (result == ResponseCodes.Cancelled)
                            {
                                return result;
                            }
                            return _finalResponse;
                        }

                        // Fallback data must also pass the Canadian card type check for the
                        // transaction, and a failure here makes EmvStartTransaction restart.
                        if (!IsValidCanadianCardType(_parameters.TransactionType, _card))
                        {
                            return ResponseCodes.InvalidCardType;
                        }

                        result = ResponseCodes.Success;
                    }
                }

                // Any result other than Success ends the attempt here and becomes the final
                // response.
                if (result != ResponseCodes.Success)
                {
                    _finalResponse = result;

                    // A declined contactless magnetic-stripe credit purchase is completed locally
                    // with response code "Z1".
                    if ((result == ResponseCodes.Decline) &&
                        (_parameters.TransactionType == TransactionTypes.CreditPurchase) &&
                        ((_card.CardEntryMethod == CardEntryMethods.ContactlessMagSwipe) ||
                         (_card.CardEntryMethod == CardEntryMethods.ProximityReaderMsd)))
                    {
                        _card.Tags.Add(EmvTags.AuthorisationResponseCode, StringUtilities.GetRawBytesFromString("Z1"));
                        CompleteContactlessTransaction();
                    }

                    return _finalResponse;
                }

                // With contactless allowed, the amount is confirmed here in every case. In the
                // chip flow the confirmation may come later, from HandleGetAmount, if it has not
                // happened yet.
                if (((_parameters.ConfirmAmountEnabled) || _parameters.AllowContactless))
                {
                    // A refusal or failure in the amount prompt ends the attempt with that code.
                    ResponseCodes amountResult = ConfirmAmountAndCollectTip();
                    if (amountResult != ResponseCodes.Success)
                    {
                        return amountResult;
                    }
                }

                if ((_card.CardEntryMethod != CardEntryMethods.ContactlessMagSwipe) &&
                    (_card.CardEntryMethod != CardEntryMethods.ProximityReaderMsd))
                {
                    // Swiped and keyed cards skip the EMV session and finish through
                    // CompleteNonEmvTransaction.
                    if (_card.CardEntryMethod != CardEntryMethods.ChipReader)
                    {
                        if (!IsValidCanadianCardType(_parameters.TransactionType, _card))
                        {
                            return ResponseCodes.InvalidCardType;
                        }

                        _finalResponse = CompleteNonEmvTransaction();
                        return _finalResponse;
                    }

                    // The session is opened only for chip cards, right before the start command.
                    if (EmvOpenSession() != ResponseCodes.Success)
                    {
                        _finalResponse = ResponseCodes.Failure;
                        return _finalResponse;
                    }

                    // SendStart resets the communication session, so the start goes out as
                    // outbound number 0 and the device's first request must carry 128.
                    _finalResponse = SendStart(_parameters.TransactionType, false);
                }
                else
                {
                    // Contactless data is already in _card.Tags, so no device dialog runs. The
                    // flags are set before the card data is completed, and the finally block
                    // clears _goOnline again for contactless entries.
                    _done = false;
                    _goOnline = true;
                    _finalResponse = CompleteContactlessTransaction();
                    if (_finalResponse != ResponseCodes.Success)
                    {
                        return _finalResponse;
                    }

                    if ((_parameters.TransactionType == TransactionTypes.DebitPurchase) ||
                        (_parameters.TransactionType == TransactionTypes.DebitRefund) ||
                        (_parameters.TransactionType == TransactionTypes.DebitPurchaseCorrection) ||
                        (_parameters.TransactionType == TransactionTypes.DebitRefundCorrection))
                    {
                        // The debit MAC for a contactless debit is computed only after the pad
                        // returns to idle and confirms it.
                        SetToIdlePrompt(true);
                        // Waits for a packet containing "58.0" after returning to idle. Then it
                        // computes the debit MAC. This loop has no timeout of its own.
                        var input = WaitForSinglePacket(MaxResponseTime);
                        while (!input.Contains("58.0"))
                        {
                            input = WaitForSinglePacket(MaxResponseTime);
                        }

                        _finalResponse = GetCanadianDebitMacData(string.Empty, _parameters.TransactionType,
                            StringUtilities.ToInternalString(_amount), _card.BankAccountType, _parameters.PosSequenceNo, _card, out _card.MacValue);
                        if (Mode.isDebugSecure) VirtualDeviceRecorder.Recorder.RecordGetCanadianDebitMacData(_finalResponse, _card.MacValue);
                    }
                   
                    return _finalResponse;
                }

                // Waiting mode makes OnMessageReceived start handler threads. The loop ends when a
                // handler sets _done, or when HandleGoOnline sets _goOnline.
                if (_finalResponse == ResponseCodes.Success)
                {
                    _waitingMode = true;
                    // The loop checks both flags every 200 ms. A go-online request ends it without
                    // setting _done, which is why the finally block can leave waiting mode on.
                    while (!_done && !_goOnline)
                    {
                        // Cancelling sends an EMV cancel, and EmvCancel sets _done, which ends the
                        // loop.
                        if (PcCancelled())
                        {
                            EmvCancel();
                        }

                        Thread.Sleep(200);
                    }

                    _asyncCancelled = false;

                    // A PC cancel wins over a go-online request that arrived at the same time.
                    if (PcCancelled())
                    {
                        _goOnline = false;
                        _finalResponse = ResponseCodes.Cancelled;
                    }

                    if (_goOnline)
                    {
                        // Credit refunds and offline captures always require a signature.
                        if ((_parameters.TransactionType == TransactionTypes.CreditRefund) ||
                            (_parameters.TransactionType == TransactionTypes.CreditOfflineCapture))
                        {
                            _card.SignatureRequired = true;
                        }
                        else
                        {
                            // A signature is required when bits 0x1E of the first CVM Results byte
                            // are all set, or when both bits 0x03 are set. For example, 0x1E or
                            // 0x03 requires one, and 0x02 does not.
                            if (_card.Tags.ContainsKey(EmvTags.CardholderVerificationMethodCVMResults))
                            {
                                byte cvmResults = _card.Tags[EmvTags.CardholderVerificationMethodCVMResults][0];
                                byte bitFlags = Convert.ToByte("00011110", 2);
                                byte expiredFlag = Convert.ToByte("00000011", 2); // Expired PIN Flag
                                if ((cvmResults & bitFlags) == bitFlags || (cvmResults & expiredFlag) == expiredFlag) // Online PIN or PIN Expired
                                {
                                    _card.SignatureRequired = true;
                                }
                                else
                                {
                                    _card.SignatureRequired = false;
                                }
                            }
                        }
                    }

                    // Reached when the dialog stopped or failed. The session is closed first, and
                    // the stop message then picks the result.
                    if ((!_goOnline) || (_finalResponse != ResponseCodes.Success))
                    {
                        EmvCloseSession();
                        // An EMV_DECLINED stop message is reported as a decline. The tags it
                        // carries are kept so that the TAC values can be printed.
                        if ((_stopMessage != null) && (_stopMessage.ValidateReasonCode(VegaReasonCode.EMV_DECLINED)))
                        {
                            SetToIdlePrompt(true);
                            _finalResponse = ResponseCodes.Decline;
                            int start;

                            // The decline's tags are merged into _card.Tags so that the terminal
                            // action codes can be copied out below.
                            if (TagList.ParseDataForTagsAndValues(0, _stopMessage.Data.Message, _card.Tags, out start, false, _stopMessage.Data.DataLength))
                            {
                                if (_card.Tags.ContainsKey(EmvTags.TerminalActionCodeDefault))
                                {
                                    _card.TerminalTacDefault = EmvUtilities.GetPrintableValue(EmvTags.TerminalActionCodeDefault, _card.Tags[EmvTags.TerminalActionCodeDefault]);
                                }

                                if (_card.Tags.ContainsKey(EmvTags.TerminalActionCodeDenial))
                                {
                                    _card.TerminalTacDenial = EmvUtilities.GetPrintableValue(EmvTags.TerminalActionCodeDenial, _card.Tags[EmvTags.TerminalActionCodeDenial]);
                                }

                                if (_card.Tags.ContainsKey(EmvTags.TerminalActionCodeOnline))
                                {
                                    _card.TerminalTacOnline = EmvUtilities.GetPrintableValue(EmvTags.TerminalActionCodeOnline, _card.Tags[EmvTags.TerminalActionCodeOnline]);
                                }
                            }
                            return _finalResponse;
                        }

                        if (_stopMessage != null)
                        {
                            // When no application matched or the card could not be processed, the
                            // flow falls back to swipe or manual entry. After no AID match, the
                            // entry method is re-labelled: Fallback becomes MagSwipeCtls and
                            // EmvWithManualFallback becomes Manual.
                            if (_stopMessage.ValidateReasonCode(VegaReasonCode.EMV_NO_AID_MATCH) ||
                                _stopMessage.ValidateReasonCode(VegaReasonCode.EMV_CARD_PROCESS_ERROR))
                            {
                                // Fallback here always starts with a swipe.
                                result = FallbackHandling(true);

                                if (result != ResponseCodes.Success)
                                {
                                    _finalResponse = result;
                                    return _finalResponse;
                                }

                                if (_stopMessage.ValidateReasonCode(VegaReasonCode.EMV_NO_AID_MATCH))
                                {
                                    if (_card.CardEntryMethod == CardEntryMethods.FallbackSwiped)
                                    {
                                        _card.CardEntryMethod = CardEntryMethods.Swiped;
                                    }
                                    else if (_card.CardEntryMethod == CardEntryMethods.FallbackManuallyEntered)
                                    {
                                        _card.CardEntryMethod = CardEntryMethods.ManuallyEntered;
                                    }
                                }
                                // The fallback card then runs the non-chip path, including the
                                // debit PIN and MAC when the transaction needs them.
                                _finalResponse = CompleteNonEmvTransaction();
                                return _finalResponse;
                            }
                        }

                        // InvalidCardType and Cancelled are returned as they are, and the finally
                        // block handles the display and the card.
                        if (_finalResponse == ResponseCodes.InvalidCardType || _finalResponse == ResponseCodes.Cancelled)
                        {
                            return _finalResponse;
                        }

                        // A blocked card is reported as Cancelled after its message has been shown
                        // for UserReadTime.
                        if (_finalResponse == ResponseCodes.CardBlocked)
                        {
                            Beep();
                            DisplayBilingualMessage(MessageUtilities.Messages.CardBlocked);
                            Thread.Sleep(UserReadTime);
                            _finalResponse = ResponseCodes.Cancelled;
                            return _finalResponse;
                        }

                        // Any other failure returns the display to idle and reports Failure.
                        SetToIdlePrompt(true);
                        return ResponseCodes.Failure;
                    }

                    // Debit transactions need MAC data even after a successful chip dialog, before
                    // the host request is built.
                    if ((_parameters.TransactionType == TransactionTypes.DebitPurchase) ||
                        (_parameters.TransactionType == TransactionTypes.DebitRefund) ||
                        (_parameters.TransactionType == TransactionTypes.DebitPurchaseVoid) ||
                        (_parameters.TransactionType == TransactionTypes.DebitRefundVoid) ||
                        (_parameters.TransactionType == TransactionTypes.DebitPurchaseCorrection) ||
                        (_parameters.TransactionType == TransactionTypes.DebitRefundCorrection))
                    {
                        // A failure in the MAC step becomes the final response, and the finally
                        // block then releases the chip card.
                        _finalResponse = GetCanadianDebitMacData(string.Empty, _parameters.TransactionType,
                            StringUtilities.ToInternalString(_amount), _card.BankAccountType, _parameters.PosSequenceNo, _card, out _card.MacValue);
                        if (Mode.isDebugSecure) VirtualDeviceRecorder.Recorder.RecordGetCanadianDebitMacData(_finalResponse, _card.MacValue);
                    }

                    return _finalResponse;
                }

                // Reached when SendStart failed. The session is closed and its failure is
                // returned.
                EmvCloseSession();
                return _finalResponse;
            }
            catch (Exception e)
            {
                Log.LogException(e, true);
                _card.ErrorString = e.Message;
                _finalResponse = ResponseCodes.Failure;
                return _finalResponse;
            }
            finally
            {
                // When the loop ended through _goOnline alone, _done is still false and waiting
                // mode stays on. Requests during the finish step, such as the final stop, then
                // still go to handler threads.
                if (_done)
                {
                    _waitingMode = false;
                }

                // Set for every outcome that reaches this block, including failures and
                // exceptions.
                _card.PhysicalCardPresent = true;
                // Asks the device for its kernel version, one more round trip, on every attempt.
                _card.EmvCertifiedDevice = GetCertifiedDeviceType();
                // The encrypted data is generated before the clone below, so the value that
                // EMVFinishTransaction compares against is already in place when the caller's copy
                // is made.
                _card.GenerateEncryptedSwipe();

                // The transaction's language fills in only when neither the card nor the
                // cardholder chose one.
                if ((_card.PreferredLanguage == Languages.Unknown) && (_parameters.Language != Languages.Unknown))
                {
                    _card.PreferredLanguage = _parameters.Language;
                }

                // The caller gets a copy with the working key serial number and the raw track data
                // removed. _card keeps the full data for the finish step.
                cardData = _card.Clone();
                // Only the returned copy is cleansed. _card keeps both tags for the finish step.
                CleanseSecureData(cardData);

                if ((cardData.CardEntryMethod == CardEntryMethods.ChipReader) && (_finalResponse != ResponseCodes.InvalidCardType))
                {
                    // For these outcomes the chip dialog is over, so the card is released now and
                    // the transaction does not go online.
                    if ((_finalResponse == ResponseCodes.Failure) || (_finalResponse == ResponseCodes.Cancelled) || (_finalResponse == ResponseCodes.Decline) || (_finalResponse == ResponseCodes.CardBlocked) ||
                        (_parameters.TransactionType == TransactionTypes.CreditRefund) || (_parameters.TransactionType == TransactionTypes.CreditOfflineCapture))
                    {
                        RemoveCard(true, true);
                        _goOnline = false;
                    }
                }

                // Contactless reads never go online through the chip dialog, and their session is
                // closed here.
                if ((cardData.CardEntryMethod == CardEntryMethods.ContactlessMagSwipe) ||
                    (cardData.CardEntryMethod == CardEntryMethods.ProximityReaderMsd))
                {
                    _goOnline = false;
                    EmvCloseSession();
                }

                // Going online keeps the card inserted, so the display tells the customer not to
                // remove it.
                if (_goOnline)
                {
                    // Shown in ChosenLanguage while the card stays in the reader for the finish
                    // step.
                    DisplayMessage(MessageUtilities.GetGenericMessage(MessageUtilities.Messages.DoNot, ChosenLanguage),
                        MessageUtilities.GetGenericMessage(MessageUtilities.Messages.RemoveCard, ChosenLanguage));
                }
                else
                {
                    if (((cardData.CardEntryMethod == CardEntryMethods.ContactlessMagSwipe) ||
                         (cardData.CardEntryMethod == CardEntryMethods.ProximityReaderMsd)) &&
                        (_finalResponse == ResponseCodes.Success))
                    {
                        DisplayBilingualMessage(MessageUtilities.Messages.Processing);
                    }
                    else if ((_finalResponse != ResponseCodes.InvalidCardType) || (_finalResponse == ResponseCodes.Cancelled))
                    {
                        // Reached for every outcome except InvalidCardType, for which the restart
                        // loop in EmvStartTransaction manages the display.
                        if (_finalResponse == ResponseCodes.Cancelled)
                        {
                            Beep();
                            DisplayBilingualMessage(MessageUtilities.Messages.RemoveCard);
                            RemoveCard(true, true);
                        }

                        SetToIdlePrompt(true);
                    }
                }
            }
        }

        /// <summary>
        /// Reports whether EmvCancel is currently sending its cancel command.
        /// </summary>
        protected override bool CancelingDevice()
        {
            return _cancelingDevice;
        }

        /// <summary>
        /// _cancelingDevice is raised only while the cancel is being sent. _done is always set, so
        /// the caller's wait loop ends even if the send fails or throws.
        /// </summary>
        private void EmvCancel()
        {
            try
            {
                // Raised before the command is built, so that CancelingDevice is true for the
                // whole send.
                _cancelingDevice = true;
                var emvCancel = new EmvAsyncCancel();

                emvCancel.Initialize(_outboundSequenceNo);
                SendF1Buffer(emvCancel);
                return;
            }
            catch
            {
                return;
            }
            finally
            {
                _cancelingDevice = false;
                _done = true;
            }
        }

        private ResponseCodes GatherContactlessCardInformation()
        {
            // Needs either the EMV track 2 tag or the PayPassTrack2Data tag. The EMV tag is used
            // when both are present.
            if (!_card.Tags.ContainsKey(EmvTags.Track2EquivalentData) && !_card.Tags.ContainsKey(EmvTags.PayPassTrack2Data))
            {
                return ResponseCodes.InvalidTrack2;
            }

            // As in HandleTransactionPreparation, the PAN tag's ASCII bytes are stored in Name.
            if (_card.Tags.ContainsKey(EmvTags.ApplicationPrimaryAccountNumber))
            {
                _card.Name = new SensitiveString(Encoding.ASCII.GetString(_card.Tags[EmvTags.ApplicationPrimaryAccountNumber]));
            }

            SensitiveString track2;
            if (_card.Tags.ContainsKey(EmvTags.Track2EquivalentData))
            {
                track2 = SensitiveString.GetHexString(_card.Tags[EmvTags.Track2EquivalentData]);
            }
            else if (_card.Tags.ContainsKey(EmvTags.PayPassTrack2Data))
            {
                track2 = SensitiveString.GetHexString(_card.Tags[EmvTags.PayPassTrack2Data]);
            }
            else
            {
                return ResponseCodes.InvalidTrack2;
            }

            // Same layout as in CpxParseCardData: the PAN before 'D', then YYMM, a three-digit
            // service code and the discretionary data with any 'F' pad dropped.
            int seperatorLocation = track2.IndexOf('D');

            _card.CcNum = track2.Substring(0, seperatorLocation);
            _card.ExpMonth = track2.Substring(seperatorLocation + 3, 2);
            _card.ExpYear = track2.Substring(seperatorLocation + 1, 2);
            SensitiveString serviceCode = track2.Substring(seperatorLocation + 5, 3);

            SensitiveString discretionaryData;
            if (track2.Length > seperatorLocation + 8)
            {
                discretionaryData = track2.Substring(seperatorLocation + 8, track2.Length - seperatorLocation - 8);
                if (discretionaryData.EndsWith("F"))
                {
                    discretionaryData = discretionaryData.Substring(0, discretionaryData.Length - 1);
                }
            }
            else
            {
                discretionaryData = new SensitiveString();
            }

            var temp = new SensitiveString();
            temp.Append(";");
            temp.Append(SecureCardDataInternalValueUtility.GetValue(InternalDataTypeToReturn.CcNumber, _card));
            temp.Append("=");
            temp.Append(SecureCardDataInternalValueUtility.GetValue(InternalDataTypeToReturn.ExpYear, _card));
            temp.Append(SecureCardDataInternalValueUtility.GetValue(InternalDataTypeToReturn.ExpMonth, _card));
            temp.Append(serviceCode);
            temp.Append(discretionaryData);
            temp.Append("?");

            _card.Track2 = (SensitiveString)temp.Clone();

            // An unacceptable card type returns InvalidCardType, which makes EmvStartTransaction
            // restart.
            if (!IsValidCanadianEmvCardType(_parameters.TransactionType, _card))
            {
                return ResponseCodes.InvalidCardType;
            }

            return ResponseCodes.Success;
        }

        /// <summary>
        /// Checks for Visa contactless cards, whose AID contains A000000003. Other AIDs pass
        /// unchanged, and a missing AID fails. The preferred name and expiry tags are removed for
        /// these cards.
        /// </summary>
        private ResponseCodes PerformVisaCtqVerfication()
        {
            bool isVisaCandidate = false;
            // A card without an AID tag fails here, before the card is classed as a candidate or
            // not.
            if (_card.Tags.ContainsKey(EmvTags.ApplicationIdentifierCard))
            {
                if (EmvUtilities.GetPrintableValue(EmvTags.ApplicationIdentifierCard, _card.Tags[EmvTags.ApplicationIdentifierCard]).Contains("A000000003"))
                {
                    isVisaCandidate = true;
                }
            }
            else
            {
                return ResponseCodes.Failure;
            }

            if (!isVisaCandidate)
            {
                return ResponseCodes.Success;
            }

            if (_card.Tags.ContainsKey(EmvTags.ApplicationPreferredName))
            {
                _card.Tags.Remove(EmvTags.ApplicationPreferredName);
            }

            if (_card.Tags.ContainsKey(EmvTags.ApplicationExpirationDate))
            {
                _card.Tags.Remove(EmvTags.ApplicationExpirationDate);
            }

            // Without tag 9F5A, an amount above 10000 only requires a signature. At or below 10000
            // the code goes on and reads the tag.
            if (!_card.Tags.ContainsKey(EmvTags.InteracTerminalTransactionType) &&
                _amount > 10000)
            {
                _card.SignatureRequired = true;
                return ResponseCodes.Success;
            }

            // Reached with the 9F5A tag present, or without it at an amount of 10000 or less. In
            // both cases the tag value is read here.
            byte[] tag9F5A = _card.Tags[EmvTags.InteracTerminalTransactionType];

            if (_card.Tags.ContainsKey(EmvTags.ApplicationExpirationDate))
            {
                // Dates are compared as integers in yyMMdd form. For example, an expiry of 251231
                // is earlier than 260115, which gives a decline unless bit 0x08 of the first 9F5A
                // byte is set.
                var currentDate = Convert.ToInt32(DateTime.Now.ToString("yyMMdd"));
                if ((Convert.ToInt32(StringUtilities.GetHexString(_card.Tags[EmvTags.ApplicationExpirationDate])) < currentDate)
                    && ((tag9F5A[0] & 0x08) != 0x08))
                {
                    return ResponseCodes.Decline;
                }
            }

            // When bit 0x80 of the second 9F5A byte is set, the card needs a 9F63 tag whose bytes
            // 5–6 match 9F5A or, failing that tag, a PAN tag. Otherwise the result is a decline.
            if ((tag9F5A[1] & 0x80) == 0x80)
            {
                byte[] tag9F63;
                if (_card.Tags.TryGetValue(EmvTags.PUNATCTrack1, out tag9F63))
                {
                    if ((tag9F63 == null) || tag9F63.Length < 7)
                    {
                        return ResponseCodes.Decline;
                    }

                    // Bytes 5–6 of 9F63 must equal the two bytes of 9F5A. A shorter 9F63 declines.
                    if ((tag9F63[5] == tag9F5A[0]) &&
                        (tag9F63[6] == tag9F5A[1]))
                    {
                        return ResponseCodes.Success;
                    }

                    return ResponseCodes.Decline;
                }

                if (!_card.Tags.ContainsKey(EmvTags.ApplicationPrimaryAccountNumber))
                {
                    return ResponseCodes.Decline;
                }
            }
            else
            {
                // Without bit 0x80, bit 0x40 together with an amount above 10000 only requires a
                // signature.
                if (((tag9F5A[1] & 0x40) == 0x40) && (_amount > 10000))
                {
                    _card.SignatureRequired = true;
                }
            }

            return ResponseCodes.Success;
        }
        private ResponseCodes CompleteContactlessTransaction()
        {
            StandardMethodEnter(MethodBase.GetCurrentMethod().Name);
            try
            {
                // Track and PAN data are gathered first. Any failure there, including
                // InvalidCardType, ends the read with that code.
                ResponseCodes response = GatherContactlessCardInformation();
                if (response != ResponseCodes.Success)
                {
                    return response;
                }

                // Printable forms of the three terminal action codes are copied to the card fields
                // when the reader supplied them.
                if (_card.Tags.ContainsKey(EmvTags.TerminalActionCodeDefault))
                {
                    _card.TerminalTacDefault = EmvUtilities.GetPrintableValue(EmvTags.TerminalActionCodeDefault, _card.Tags[EmvTags.TerminalActionCodeDefault]);
                }

                if (_card.Tags.ContainsKey(EmvTags.TerminalActionCodeDenial))
                {
                    _card.TerminalTacDenial = EmvUtilities.GetPrintableValue(EmvTags.TerminalActionCodeDenial, _card.Tags[EmvTags.TerminalActionCodeDenial]);
                }

                if (_card.Tags.ContainsKey(EmvTags.TerminalActionCodeOnline))
                {
                    _card.TerminalTacOnline = EmvUtilities.GetPrintableValue(EmvTags.TerminalActionCodeOnline, _card.Tags[EmvTags.TerminalActionCodeOnline]);
                }

                ResponseCodes ctqResult = PerformVisaCtqVerfication();
                if (ctqResult != ResponseCodes.Success)
                {
                    return ctqResult;
                }

                // Debit cards read by contactless get the Savings account type without an account
                // prompt.
                if (_card.IsCanadianDebitCard() || _card.IsCaEmvDebit())
                {
                    _card.BankAccountType = BankAccountTypes.Savings;
                }

                // The outcome flags decide the final result, and they may also change the entry
                // method or request a signature.
                return ParseContactlessTransactionOutcome();
            }
            catch (Exception e)
            {
                Log.LogException(e, false);
                return ResponseCodes.Failure;
            }
            finally
            {
                StandardMethodExit(MethodBase.GetCurrentMethod().Name);
            }
        }

        private ResponseCodes PrepareContactless(bool retrying = false)
        {
            StandardMethodEnter(MethodBase.GetCurrentMethod().Name);

            try
            {
                // Shows the bilingual "insert or swipe" prompt, with cancel as the only key,
                // before the reader is armed.
                var waitForCardEnglish = new TimedMultiDisplayMessageCommand();
                if (!waitForCardEnglish.Initialize(
                    TimedMultiDisplayMessageCommand.PromptMode.CancelOnly,
                    1,
                    1,
                    MessageUtilities.GetGenericMessage(MessageUtilities.Messages.InsertOr, Languages.English),
                    MessageUtilities.GetGenericMessage(MessageUtilities.Messages.SwipeCard, Languages.English),
                    MessageUtilities.GetGenericMessage(MessageUtilities.Messages.InsertOr, Languages.French),
                    MessageUtilities.GetGenericMessage(MessageUtilities.Messages.SwipeCard, Languages.French),
                    null,
                    null))
                {
                    return ResponseCodes.Failure;
                }

                if (!SendBufferAndPurge(waitForCardEnglish.GetBuffer()))
                {
                    return ResponseCodes.Failure;
                }

                if (EmvOpenSession() == ResponseCodes.Failure)
                {
                    return ResponseCodes.Failure;
                }

                var prepareContactless = new EmvAsyncPrepareContactless();

                // Arms the contactless reader for _amount. The reply must permit contactless
                // before the start is sent.
                if (!prepareContactless.Initialize(_outboundSequenceNo, _amount))
                {
                    return ResponseCodes.Failure;
                }

                Log.LogStatus("===Sending Prepare Contactless Request===");

                if (!SendF1Buffer(prepareContactless))
                {
                    return ResponseCodes.Failure;
                }

                Log.LogStatus("===EMV Prepare Contactless Request was acknowledged===");

                // The prepare reply is taken from the pending queue within MaxResponseTime, and it
                // must carry the EMV_CONTACTLESS_PERMITTED reason.
                EmvFormattedMessage response = WaitForAsyncMessage(MaxResponseTime);

                if (!response.ValidateServiceCode(VegaServiceCode.EMV_PREPARE_CONTACTLESS) || !response.ValidateReasonCode(VegaReasonCode.EMV_CONTACTLESS_PERMITTED))
                {
                    return ResponseCodes.Failure;
                }


                var startContactless = new EmvAsyncStartContactless();

                // Starts the contactless read for _amount and the transaction type, with 0 as the
                // third argument.
                if (!startContactless.Initialize(_outboundSequenceNo, _amount, 0, _parameters.TransactionType))
                {
                    return ResponseCodes.Failure;
                }

                Log.LogStatus("===Sending Start Contactless Request===");

                if (!SendF1Buffer(startContactless))
                {
                    return ResponseCodes.Failure;
                }

                Log.LogStatus("===EMV Start Contactless Request was acknowledged===");

                response = WaitForAsyncMessage(MaxResponseTime);
                if (response == null)
                {
                    return ResponseCodes.Failure;
                }

                // A failed or wrong start reply resets the device before the method fails. The
                // earlier failures return without a reset.
                if (!response.Successful())
                {
                    Log.LogStatus("===Did not receive proper Prepare Contactless Request Response===");
                    Reset();
                    return ResponseCodes.Failure;
                }

                if (!response.ValidateServiceCode(VegaServiceCode.EMV_START_CONTACTLESS) ||
                    !response.ValidateReasonCode(VegaReasonCode.EMV_OK))
                {
                    Reset();
                    return ResponseCodes.Failure;
                }



                return ResponseCodes.Success;
            }
            catch (Exception e)
            {
                Log.LogException(e, true);
                return ResponseCodes.Failure;
            }
            finally
            {
                StandardMethodExit(MethodBase.GetCurrentMethod().Name);
            }
        }

        private ResponseCodes SendStart(TransactionTypes transactionType, bool retrying = false)
        {
            StandardMethodEnter(MethodBase.GetCurrentMethod().Name);
            // Holds _messageLock so that no device-request handler sends while the start and its
            // reply are exchanged.
            lock (_messageLock)
            {
                try
                {
                    ResetCommSession();

                    var start = new EmvAsyncStart();
                    if (!start.Initialize(_outboundSequenceNo, transactionType, _parameters.TransactionSequenceCounter))
                    {
                        return ResponseCodes.Failure;
                    }

                    Log.LogStatus("===Sending EMV Start Request===");

                    // One resend is tried with the same sequence number, which SendF1Buffer leaves
                    // unchanged after a failed ACK.
                    if (!SendF1Buffer(start))
                    {
                        if (!SendF1Buffer(start))
                        {
                            return ResponseCodes.Failure;
                        }
                    }

                    Log.LogStatus("===EMV Start Request was acknowledged===");

                    // The start reply comes from the pending queue, where OnMessageReceived or a
                    // handler thread puts it.
                    var response = WaitForAsyncMessage(MaxResponseTime);
                    if (response == null)
                    {
                        return ResponseCodes.Failure;
                    }

                    if (!response.Successful())
                    {
                        Log.LogStatus("===Did not receive proper Start Request Response===");
                        return ResponseCodes.Failure;
                    }

                    // Only a reply with four bytes of raw data is accepted.
                    if (response.RawData.Length != 4)
                    {
                        return ResponseCodes.Failure;
                    }

                    if (response.ValidateServiceCode(VegaServiceCode.EMV_STOP_TRANSACTION) &&
                        response.ValidateReasonCode(VegaReasonCode.EMV_NOT_INITIALIZED) &&
                        !retrying)
                    {
                        return ResponseCodes.Failure;
                    }

                    // Success requires a start reply with EMV_OK as its reason.
                    if (!response.ValidateServiceCode(VegaServiceCode.EMV_START) ||
                        !response.ValidateReasonCode(VegaReasonCode.EMV_OK))
                    {
                        return ResponseCodes.Failure;
                    }

                    return ResponseCodes.Success;
                }
                catch (Exception e)
                {
                    Log.LogException(e, true);
                    return ResponseCodes.Failure;
                }
                finally
                {
                    StandardMethodExit(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        private string GetSettingsFileName()
        {
            if (IsContactlessEnabledDevice())
            {
                return SettingsFileNameContactless;
            }

            return SettingsFileNameIcc;
        }

        /// <summary>
        ///     Converts the contents of the settings file into a byte array.
        /// </summary>
        /// <returns>
        ///     - Null when the byte array fails to be read.
        /// </returns>
        private byte[] GetSettingsFileAsByteArray()
        {
            try
            {
                // The file is read from the settings directory under the name from
                // GetSettingsFileName, which is the contact-only name while
                // IsContactlessEnabledDevice returns false.
                var  settingsFolder = GetSettingsDirectory();
                var temp = new FileInfo(Path.Combine(settingsFolder, GetSettingsFileName()));
                // The buffer is sized from FileInfo.Length before the file is opened, and a single
                // Read call fills it.
                var configurationFileBuffer = new byte[temp.Length];
                using (var configurationFile = new FileStream(Path.Combine(settingsFolder, GetSettingsFileName()), FileMode.Open))
                {
                    using (var reader = new BinaryReader(configurationFile))
                    {
                        reader.Read(configurationFileBuffer, 0, (int)temp.Length);
                    }
                }
                // The merchant type is patched in memory only. The file on disk is not changed
                // here.
                UpdateMerchantTypeIdentifier(configurationFileBuffer);
                return configurationFileBuffer;
            }
            catch (Exception e)
            {
                // Any I/O error is logged and gives null, which SendInitData treats as a failure.
                Log.LogException(e, false);
                return null;
            }
        }

        /// <summary>
        /// Writes the merchant type into every field introduced by the bytes 9F 58 00 02. The value
        /// goes at offset +5 from the 9F byte. For example, a match starting at index 40 overwrites
        /// byte 45.
        /// </summary>
        private void UpdateMerchantTypeIdentifier(byte[] configBytes) 
        {
            var position = 0;
            //This is not a bug.  Look at the specification for the Ingenico configuration file.  It specifies the field 159 as a Tag twice.
            List<int> indexes = new List<int>();
            // Scans every byte for the four-byte field header, and each match adds one index to
            // patch.
            foreach (var _ in configBytes)
            {
                // The position < Length - 6 test keeps the reads at +1..+3 and the write at +5
                // inside the array.
                if (_ == 0x9F && position < configBytes.Length - 6 && configBytes[position + 1] == 0x58 && configBytes[position + 2] == 0x00 && configBytes[position + 3] == 0x02)
                {
                    indexes.Add(position + 5);
                }
                position++;
            }

            // Read once, so every matching field gets the same value.
            var merchantType = GetMerchantTypeIndicator();
            foreach (var index in indexes)
            {
                // Only the low byte of the setting is written. A value above 255 is truncated by
                // the cast.
                configBytes[index] = (byte)merchantType;
            }
        }

        /// <summary>
        /// Falls back to 1 when the setting is missing, empty or not an integer.
        /// </summary>
        private static int GetMerchantTypeIndicator()
        {
            var settings = new XpressLinkSettings().LoadSetting("MerchantTypeIndicator");

            // A missing or empty setting gives the default of 1 without parsing.
            if (string.IsNullOrEmpty(settings))
            {
                return 0x01;
            }

            //Fail Safe default for merchant type.  1 is Default.
            int merchantTypeIndicator;
            if (int.TryParse(settings, out merchantTypeIndicator))
            {
                return merchantTypeIndicator;
            }
            return 0x01;
        }

        /// <summary>
        /// Sends the configuration file in blocks of at most 497 bytes. For example, a 1200-byte
        /// file goes as 497 bytes at offset 0, 497 at 497 and 206 at 994. The terminate flag passed
        /// to the command is true while more blocks follow and false on the last one.
        /// </summary>
        private ResponseCodes SendInitData()
        {
            StandardMethodEnter(MethodBase.GetCurrentMethod().Name);
            try
            {
                // The file contents sent here are the ones GetCurrentKeys has just rewritten, with
                // the merchant type patched in.
                byte[] config = GetSettingsFileAsByteArray();

                if ((config == null) || (config.Length == 0))
                {
                    return ResponseCodes.Failure;
                }

                // When the length is an exact multiple of 497, such as 994, the second block has
                // size 497 and terminate false. The loop then stops without sending an empty
                // block.
                for (int count = 0; config.Length > ((count) * 497); count++)
                {
                    // Alternate ACKs are switched on before every block, because each block is
                    // sent as an EMV command.
                    UseAlternateAcks = true;
                    var initData = new EmvAsyncInit();
                    bool terminate;
                    int size;
                    if (config.Length > (((count + 1) * 497)))
                    {
                        size = 497;
                        terminate = true;
                    }
                    else
                    {
                        size = (config.Length - (count * 497));
                        terminate = false;
                    }

                    // Each block carries its size, its offset in the file and the whole config
                    // array.
                    if (!initData.Initialize(_outboundSequenceNo, size, (count * 497), config, terminate))
                    {
                        return ResponseCodes.Failure;
                    }

                    if (!SendF1Buffer(initData))
                    {
                        return ResponseCodes.Failure;
                    }

                    // Each block must receive its own successful EMV reply within MaxResponseTime
                    // before the next block is sent.
                    EmvFormattedMessage response = WaitForAsyncMessage(MaxResponseTime);
                    if (response == null || !response.Successful())
                    {
                        return ResponseCodes.Failure;
                    }

                    // While more blocks follow, the device must answer EMV_ACK or
                    // EMV_OK_NO_MAC_KEY. The last block must be answered with EMV_OK.
                    if ((terminate && !response.ValidateReasonCode(VegaReasonCode.EMV_ACK)) &&
                        !response.ValidateReasonCode(VegaReasonCode.EMV_OK_NO_MAC_KEY))
                    {
                        return ResponseCodes.Failure;
                    }

                    if ((!terminate) && (!response.ValidateReasonCode(VegaReasonCode.EMV_OK)))
                    {
                        return ResponseCodes.Failure;
                    }
                }

                return ResponseCodes.Success;
            }
            catch (Exception e)
            {
                Log.LogException(e, true);
                return ResponseCodes.Failure;
            }
            finally
            {
                // Clears the sequence numbers and queues even on failure, so the next session
                // starts from a known state.
                ResetCommSession();
                StandardMethodExit(MethodBase.GetCurrentMethod().Name);
            }
        }

        private ResponseCodes SetupForAutoInit()
        {
            StandardMethodEnter(MethodBase.GetCurrentMethod().Name);
            try
            {
                var setupForAutoInit = new EmvRegisterForAutoInit();
                if (!setupForAutoInit.Initialize())
                {
                    return ResponseCodes.Failure;
                }

                // The command is sent first, and the reply is then read raw from the port.
                if (!SendF1Buffer(setupForAutoInit))
                {
                    return ResponseCodes.Failure;
                }

                // The reply is read raw and parsed here. A reply that is not successful fails the
                // step.
                SensitiveString response = WaitForRawPacket(MaxResponseTime);
                var openResponse = new EmvFormattedMessage();
                openResponse.Initialize(response, true);
                if (!openResponse.Successful())
                {
                    return ResponseCodes.Failure;
                }

                return ResponseCodes.Success;
            }
            catch (Exception e)
            {
                Log.LogException(e, true);
                return ResponseCodes.Failure;
            }
            finally
            {
                StandardMethodExit(MethodBase.GetCurrentMethod().Name);
            }
        }

        /// <summary>
        /// Opens the EMV session and resets the outbound number to 0 on success. If the device
        /// reports a session already open, it closes that session and retries. With the default
        /// tries of 1 this makes at most one extra attempt.
        /// </summary>
        private ResponseCodes EmvOpenSession(int tries = 1)
        {
            try
            {
                var emvOpenSession = new EmvOpenSession();
                if (!emvOpenSession.Initialize())
                {
                    return ResponseCodes.Failure;
                }

                if (!SendF1Buffer(emvOpenSession))
                {
                    return ResponseCodes.Failure;
                }

                // The open reply is read raw from the port within MaxResponseTime, not from the
                // pending queue.
                SensitiveString response = WaitForRawPacket(MaxResponseTime);
                var openResponse = new EmvFormattedMessage();
                openResponse.Initialize(response, true);
                if (openResponse.Successful())
                {
                    // A successful open restarts outbound numbering at 0 for the new session.
                    _outboundSequenceNo = 0;
                    return ResponseCodes.Success;
                }

                if (openResponse.Status == (int)VegaStatuses.SESSION_OPEN &&
                    EmvCloseSession() == ResponseCodes.Success)
                {
                    // The retry passes the decremented count, so the default of 1 allows one
                    // retry, and a retry with 0 stops after its own close.
                    if(tries-- > 0) return EmvOpenSession(tries);
                }
                return ResponseCodes.Failure;
            }
            catch (Exception e)
            {
                Log.LogException(e, true);
                return ResponseCodes.Failure;
            }
        }

        /// <summary>
        /// A failed send is reported as CommunicationError, not Failure. EMVFinishTransaction
        /// relies on that difference to skip its cleanup.
        /// </summary>
        private ResponseCodes EmvCloseSession()
        {
            try
            {
                var emvCloseSession = new EmvCloseSession();
                if (!emvCloseSession.Initialize())
                {
                    return ResponseCodes.Failure;
                }

                // Only a failed send is reported as CommunicationError. A reply that is not
                // successful gives Failure.
                if (!SendF1Buffer(emvCloseSession))
                {
                    return ResponseCodes.CommunicationError;
                }

                SensitiveString response = WaitForRawPacket(MaxResponseTime);
                var closeResponse = new EmvFormattedMessage();
                closeResponse.Initialize(response, true);
                if (!closeResponse.Successful())
                {
                    return ResponseCodes.Failure;
                }

                return ResponseCodes.Success;
            }
            catch (Exception e)
            {
                Log.LogException(e, true);
                return ResponseCodes.Failure;
            }
        }

        private bool DetectCard(int timeout)
        {
            StandardMethodEnter(MethodBase.GetCurrentMethod().Name);
            try
            {
                var waitForCard = new WaitForSmartCardCommand();
                SensitiveString response = new SensitiveString();

                // A failed Initialize or send leaves the reply empty, which counts as no card.
                if (waitForCard.Initialize(timeout))
                {
                    // Pauses one second before sending the wait-for-card command.
                    Thread.Sleep(1000);
                    if (SendBufferAndPurge(waitForCard.GetBuffer()))
                    {
                        response = WaitForRawPacket(timeout);
                    }
                }

                // Any non-blank reply within the timeout counts as a card. The reply content is
                // not examined.
                return !SensitiveString.IsNullOrWhitespace(response);
            }
            catch (Exception e)
            {
                Log.LogException(e, true);
                return false;
            }
            finally
            {
                StandardMethodExit(MethodBase.GetCurrentMethod().Name);
            }
        }

        /// <summary>
        /// Reads the outcome flags. Byte 0 of the outcome parameter set gives CDCVM (bit 0), torn
        /// (bit 3), contact chip decline (bit 4) and restart (bit 7). Byte 1 gives signature (bit
        /// 0), alternate interface (bit 2) and declined (bit 3). Byte 1 of the UI request data
        /// gives cashback not allowed (bit 3) and receipt (bit 4).
        /// </summary>
        private ResponseCodes ParseContactlessTransactionOutcome()
        {
            // Fails only when both tags are missing. The reads below index both tags.
            if (!_card.Tags.ContainsKey(EmvTags.OutcomeParameterSet) &&
                !_card.Tags.ContainsKey(EmvTags.UserInterfaceRequestData))
            {
                return ResponseCodes.Failure;
            }
            bool cdcvmRequired = (_card.Tags[EmvTags.OutcomeParameterSet][0] & 0x01) == 0x01;
            bool torn = (_card.Tags[EmvTags.OutcomeParameterSet][0] & (1 << 3)) == (1 << 3);
            bool contactChipDecline = (_card.Tags[EmvTags.OutcomeParameterSet][0] & (1 << 4)) == (1 << 4);
            bool restartProcess = (_card.Tags[EmvTags.OutcomeParameterSet][0] & (1 << 7)) == (1 << 7);
            bool signatureRequired = (_card.Tags[EmvTags.OutcomeParameterSet][1] & (1 << 0)) == (1 << 0);
            bool alternateContactlessInterface = (_card.Tags[EmvTags.OutcomeParameterSet][1] & (1 << 2)) == (1 << 2);
            bool declined = (_card.Tags[EmvTags.OutcomeParameterSet][1] & (1 << 3)) == (1 << 3);
            bool purchaseWithCashbackNotAllowed = (_card.Tags[EmvTags.UserInterfaceRequestData][1] & (1 << 3)) == (1 << 3);
            bool receiptRequired = (_card.Tags[EmvTags.UserInterfaceRequestData][1] & (1 << 4)) == (1 << 4);

            // A signature is required only when the outcome asks for one and the amount is above
            // 10000.
            if (signatureRequired && _amount > 10000)
            {
                _card.SignatureRequired = true;
            }

            // Torn and contact-chip-decline outcomes remove the form factor tag from the card
            // data.
            if ((contactChipDecline || torn) && _card.Tags.ContainsKey(EmvTags.FormFactorIndicator))
            {
                _card.Tags.Remove(EmvTags.FormFactorIndicator);
            }

            // These outcomes are reported as a contactless magnetic-stripe entry, not an MSD one.
            if (cdcvmRequired || contactChipDecline || declined)
            {
                _card.CardEntryMethod = CardEntryMethods.ContactlessMagSwipe;
            }

            // A restart, a cashback refusal or a receipt request sends the caller back to contact
            // entry.
            if (restartProcess || purchaseWithCashbackNotAllowed || receiptRequired)
            {
                return ResponseCodes.FallBackFromContactless;
            }

            // An alternate-interface outcome fails the contactless read.
            if (alternateContactlessInterface)
            {
                return ResponseCodes.Failure;
            }

            return ResponseCodes.Success;
        }

        private ResponseCodes ParseContactlessResults(VegaServiceCode serviceCode, VegaReasonCode reasonCode)
        {
            switch (serviceCode)
            {
                // A go-online reply from the reader counts as success, and the card data is
                // completed afterwards.
                case VegaServiceCode.EMV_GO_ONLINE:
                    return ResponseCodes.Success;
                // A mobile phone message is reported as not supported.
                case VegaServiceCode.EMV_MOBILE_PHONE_MESSAGE:
                    return ResponseCodes.NotSupportedByDevice;
                case VegaServiceCode.EMV_STOP_TRANSACTION:
                    switch (reasonCode)
                    {
                        case VegaReasonCode.EMV_DECLINED:
                            TransactionTypes transactionType = _parameters.TransactionType;
                            // A contactless decline on a credit refund is treated as success.
                            if (transactionType == TransactionTypes.CreditRefund)
                            {
                                return ResponseCodes.Success;
                            }
                            return ResponseCodes.Decline;
                        // Approval, and a revert that asks for contact entry, are passed on as
                        // Success and FallBackFromContactless.
                        case VegaReasonCode.EMV_APPROVED:
                            return ResponseCodes.Success;
                        case VegaReasonCode.EMV_REVERT:
                            return ResponseCodes.FallBackFromContactless;
                        // Any other stop reason shows its error message and fails. The display
                        // step also resets the device.
                        default:
                            DisplayError(reasonCode);
                            return ResponseCodes.Failure;
                    }
                default:
                    return ResponseCodes.Failure;
            }
        }

        private void DisplayError(VegaReasonCode message)
        {
            Beep();
            // Beeps and resets the device before any message is shown.
            Reset();
            // Reason codes not listed below show no message. Only the beep and reset happen.
            switch (message)
            {
                case VegaReasonCode.EMV_FAIL:
                    DisplayMessage("", MessageUtilities.GetGenericMessage(MessageUtilities.Messages.CardFailure, Languages.English),
                        MessageUtilities.GetGenericMessage(MessageUtilities.Messages.CardFailureLine1, Languages.French),
                        MessageUtilities.GetGenericMessage(MessageUtilities.Messages.CardFailureLine2, Languages.French));
                    Thread.Sleep(UserReadTime);
                    break;
                case VegaReasonCode.EMV_CONTACTLESS_MULTIPLE_CARDS_NOT_ALLOWED:
                    DisplayMessage(
                        MessageUtilities.GetGenericMessage(MessageUtilities.Messages.PresentOneCardOnlyLine1, Languages.English),
                        MessageUtilities.GetGenericMessage(MessageUtilities.Messages.PresentOneCardOnlyLine2, Languages.English),
                        MessageUtilities.GetGenericMessage(MessageUtilities.Messages.PresentOneCardOnlyLine3, Languages.English));
                    // The message is shown in English for 1500 ms and then in French for 1500 ms.
                    Thread.Sleep(1500);

                    DisplayMessage(
                        MessageUtilities.GetGenericMessage(MessageUtilities.Messages.PresentOneCardOnlyLine1, Languages.French),
                        MessageUtilities.GetGenericMessage(MessageUtilities.Messages.PresentOneCardOnlyLine2, Languages.French),
                        MessageUtilities.GetGenericMessage(MessageUtilities.Messages.PresentOneCardOnlyLine3, Languages.French));
                    Thread.Sleep(1500);
                    break;
                // No AID match and a blocked AID show the same "not accepted" lines in both
                // languages.
                case VegaReasonCode.EMV_NO_AID_MATCH:
                case VegaReasonCode.EMV_AID_BLOCKED:
                    DisplayMessage(MessageUtilities.GetGenericMessage(MessageUtilities.Messages.NotAcceptedLine1, Languages.English),
                        MessageUtilities.GetGenericMessage(MessageUtilities.Messages.NotAcceptedLine2, Languages.English),
                        MessageUtilities.GetGenericMessage(MessageUtilities.Messages.NotAcceptedLine1, Languages.French),
                        MessageUtilities.GetGenericMessage(MessageUtilities.Messages.NotAcceptedLine2, Languages.French));
                    Thread.Sleep(UserReadTime);
                    break;
                case VegaReasonCode.EMV_CONTACTLESS_NOT_PERMITTED:
                    DisplayMessage(
                        MessageUtilities.GetGenericMessage(MessageUtilities.Messages.CannotProcessContactlessTransactionLine1, Languages.English),
                        MessageUtilities.GetGenericMessage(MessageUtilities.Messages.CannotProcessContactlessTransactionLine2, Languages.English),
                        MessageUtilities.GetGenericMessage(MessageUtilities.Messages.CannotProcessContactlessTransactionLine3, Languages.English),
                        MessageUtilities.GetGenericMessage(MessageUtilities.Messages.CannotProcessContactlessTransactionLine4, Languages.English));
                    Thread.Sleep(1500);

                    DisplayMessage(
                        MessageUtilities.GetGenericMessage(MessageUtilities.Messages.CannotProcessContactlessTransactionLine1, Languages.French),
                        MessageUtilities.GetGenericMessage(MessageUtilities.Messages.CannotProcessContactlessTransactionLine2, Languages.French),
                        MessageUtilities.GetGenericMessage(MessageUtilities.Messages.CannotProcessContactlessTransactionLine3, Languages.French),
                        MessageUtilities.GetGenericMessage(MessageUtilities.Messages.CannotProcessContactlessTransactionLine4, Languages.French));
                    Thread.Sleep(1500);
                    break;
            }
        }

        /// <summary>
        /// Waits for a swipe, an inserted chip or a contactless tap in one loop. Function keys are
        /// ignored, except Cancel, which stops the reader. An empty swipe or a service code
        /// starting with 2 repeats the prompt.
        /// </summary>
        private ResponseCodes DetectCardOrSwipe(bool waitForInsertion)
        {
            StandardMethodEnter(MethodBase.GetCurrentMethod().Name);
            try
            {
                // The entry method starts as Unknown, so EmvInsertCard can tell when no input was
                // taken.
                _card.CardEntryMethod = CardEntryMethods.Unknown;
                // Becomes true after an empty swipe, so the next pass shows the insert-or-swipe
                // prompt here even while contactless is allowed.
                bool pinSupplied = false;
                SensitiveString track1;
                SensitiveString track2;

                while (true)
                {
                    // With contactless allowed and no empty swipe yet, PrepareContactless has
                    // already shown the prompt.
                    if (!_parameters.AllowContactless || pinSupplied)
                    {
                        var messageCommand = new DisplayMessageCommand();
                        if (!messageCommand.Initialize(DisplayMessageCommand.PromptMode.FunctionKey,
                            MessageUtilities.GetGenericMessage(MessageUtilities.Messages.InsertOr, Languages.English),
                            MessageUtilities.GetGenericMessage(MessageUtilities.Messages.SwipeCard, Languages.English),
                            MessageUtilities.GetGenericMessage(MessageUtilities.Messages.InsertOr, Languages.French),
                            MessageUtilities.GetGenericMessage(MessageUtilities.Messages.SwipeCard, Languages.French)) ||
                            (SendBufferAndPurge(messageCommand.GetBuffer()) == false))
                        {
                            return ResponseCodes.Failure;
                        }
                    }

                    // When waiting for insertion, the wait is 61 seconds. Otherwise it is
                    // MaxResponseTime.
                    int captureTimeout = waitForInsertion ? 61000 : MaxResponseTime;

                    // The reader waits for either a swipe or a smart card insertion within
                    // captureTimeout.
                    var selectCardOrSwipe = new WaitForSwipeOrSmartCardCommand();
                    if (!selectCardOrSwipe.Initialize(captureTimeout))
                    {
                        return ResponseCodes.Failure;
                    }
                    if (!SendBufferAndPurge(selectCardOrSwipe.GetBuffer()))
                    {
                        return ResponseCodes.Failure;
                    }
                    
                    SensitiveString input;

                    Log.LogDebug("Contactless Stage 2 Starting - Wait For Contactless Message");
                    input = WaitForAnyMessage(captureTimeout);


                    // No input within the timeout ends the read. A PC cancel gives Cancelled, and
                    // anything else shows "no card" and fails.
                    if (SensitiveString.IsNullOrWhitespace(input))
                    {
                        if (PcCancelled())
                        {
                            return ResponseCodes.Cancelled;
                        }

                        SetToIdlePrompt(false);
                        DisplayBilingualMessage(MessageUtilities.Messages.NoCard, MessageUtilities.Messages.Unknown);
                        Beep();
                        Thread.Sleep(UserReadTime);
                        return ResponseCodes.Failure;
                    }

                    #region Check Invalid Buttons

                    if (input.Length >= 5)
                    {
                        // Characters 3–4 of a key reply hold the key code, and only Cancel ends
                        // the wait.
                        SensitiveString code = input.Substring(3, 2);
                        if (code.Equals("0F"))
                        {
                            //Enter Key
                            continue;
                        }
                        else if (code.Equals("0A"))
                        {
                            //Next Key
                            continue;
                        }
                        else if (code.Equals("0B"))
                        {
                            //Prev Key
                            continue;
                        }
                        else if (code.Equals("0C"))
                        {
                            //Clear Key
                            continue;
                        }
                        else if (code.Equals("0D"))
                        {
                            //Cancel Key
                            var cancel = new CancelSwipeOrSmartCardCommand();
                            // Cancel stops the reader's swipe-or-insert wait before Cancelled is
                            // returned.
                            if (!cancel.Initialize(captureTimeout))
                            {
                                return ResponseCodes.Failure;
                            }

                            if (!SendBufferAndPurge(cancel.GetBuffer()))
                            {
                                return ResponseCodes.Failure;
                            }

                            // Waits 500 ms for the reader's reply to the cancel, so that it is not
                            // read as the next message.
                            WaitForAnyMessage(500);

                            return ResponseCodes.Cancelled;
                        }
                    }
                    #endregion Check Invalid Buttons

                    Log.LogStatus("Received Response - Trying to parse:");
                    var f0Response = new F0Response();
                    var f1Response = new EmvFormattedMessage();
                    // The same input is parsed both as a reader reply and as an EMV message. When
                    // it parses as EMV, the contactless branch below is taken.
                    bool f0Parsed = f0Response.Initialize(input);
                    bool f1Parsed = f1Response.Initialize(input, true);

                    Log.LogStatus("Received Response - Parsed : F0 - " + f0Parsed + " : F1 - " + f1Parsed);

                    if (!f0Parsed && !f1Parsed)
                    {
                        return ResponseCodes.Failure;
                    }

                    //Receive EMV Formatted Contact Less response.
                    if (f1Parsed)
                    {
                        Log.LogDebug("Contactless Stage 2 Completed - Contactless Message Received");
                        // An EMV reply without data fails.
                        if (f1Response.Data == null)
                        {
                            return ResponseCodes.Failure;
                        }

                        // An EMV-formatted reply here can only come from the contactless reader.
                        Reset();
                        DisplayBilingualMessage(MessageUtilities.Messages.Processing);
                        Thread.Sleep(1000);

                        // Contactless reads start as ProximityReaderMsd. The outcome flags may
                        // change this later to ContactlessMagSwipe.
                        _card.CardEntryMethod = CardEntryMethods.ProximityReaderMsd;

                        int dummy;
                        // The reply's tags go into _card.Tags. Tags nested in the discretionary
                        // data are then merged too.
                        TagList.ParseDataForTagsAndValues(0, f1Response.Data.Message, _card.Tags, out dummy);

                        if (_card.Tags.ContainsKey(EmvTags.DiscretionaryData))
                        {
                            BerTlvUtilities.ParseDataForTagsAndValues(_card.Tags[EmvTags.DiscretionaryData], _card.Tags);
                            if (_card.Tags.ContainsKey(EmvTags.FormFactorIndicator))
                            {
                                _card.ParseMasterCardFormFactor();
                            }
                        }

                        // The card's language code is read from the tags, so that ChosenLanguage
                        // can prefer it.
                        _card.ParseLanguageCode();

                        var serviceCode = (VegaServiceCode)f1Response.Data.ServiceCode;
                        var reasonCode = (VegaReasonCode)f1Response.Data.ReasonCode;

                        // The reply's service and reason codes decide the result.
                        return ParseContactlessResults(serviceCode, reasonCode);
                    }

                    #region F0 Response that was also contactless support.
                    // A chip or swipe read ends the contactless session before the card data is
                    // used. A close failure returns the current _finalResponse.
                    if (EmvCloseSession() != ResponseCodes.Success)
                    {
                        return _finalResponse;
                    }

                    SendCancel();

                    // An inserted chip card only records the entry method here. EmvInsertCard
                    // powers the chip afterwards.
                    if (f0Response.ReadSmartCard)
                    {
                        _card.CardEntryMethod = CardEntryMethods.ChipReader;
                        _emvReadAttempted = true;
                        return ResponseCodes.Success;
                    }

                    _card.CardEntryMethod = CardEntryMethods.Swiped;
                    // The swipe is recorded, so that a manual entry that follows can be labelled
                    // as a fallback.
                    CardSwipeAttempted = true;
                    // The reply holds two length-prefixed blocks. The first starts at Data[0], and
                    // its digits are stored as value + 0x30 and framed with ";…?". The second
                    // block's length is at Data[first + 2], and its characters are stored as value
                    // + 0x20 and framed with "%…?". For example, a first length of 37 puts the
                    // second length at Data[39] and its data from Data[40].
                    int track1Length = f0Response.Data[0];
                    track1 = new SensitiveString();
                    track2 = new SensitiveString();

                    // The first block's digits are stored as value + 0x30. For example, a byte
                    // value of 4 becomes the character '4'.
                    if (track1Length > 0)
                    {
                        for (int i = 0; i < track1Length; i++)
                        {
                            track2.Append((char)(f0Response.Data[i + 1] + 0x30));
                        }
                        track2.Prepend(";").Append("?");
                    }

                    // The second block's length sits one byte past the end of the first block's
                    // data. For example, a first length of 37 puts it at Data[39].
                    int track2Length = f0Response.Data[track1Length + 2];
                    if (track2Length > 0)
                    {
                        for (int i = 0; i < track2Length; i++)
                        {
                            track1.Append((char)(f0Response.Data[track1Length + 3 + i] + 0x20));
                        }
                        track1.Prepend("%").Append("?");
                    }
                    #endregion F0 Response that was also contactless support.
                    if (track1Length == 0 && track2Length == 0)
                    {
                        // An empty swipe shows "try again" and sets pinSupplied, so the next pass
                        // shows the prompt again.
                        Beep();
                        DisplayBilingualMessage(MessageUtilities.Messages.TryAgain);
                        pinSupplied = true;
                        Thread.Sleep(UserReadTime);
                    }
                    else if (track2.Contains("=") && track2.Length > track2.IndexOf('=') + 6 && (track2.Substring(track2.IndexOf('=') + 5, 1)).ToString() == "2")
                    {
                        // A service code starting with 2 makes the pad ask for the chip reader,
                        // and the loop prompts again.
                        Beep();
                        DisplayBilingualMessage(MessageUtilities.Messages.UseChipReader);
                        Thread.Sleep(UserReadTime);
                    }
                    else
                    {
                        // A swipe with data and a service code not starting with 2 leaves the loop
                        // for parsing.
                        break;
                    }
                }
                // ParseTrackData may reset the tip, so it is saved and put back.
                var  tip = _card.TipAmount;

                // Both tracks are parsed together in the order track1 + track2.
                if (_card.ParseTrackData(track1 + track2) == CardDataParseResult.Success)
                {
                    _card.CardEntryMethod = CardEntryMethods.Swiped;
                    _card.TipAmount = tip;
                    SetToIdlePrompt(false);
                    return ResponseCodes.Success;
                }

                // A swipe that does not parse fails. With fallback allowed, it instead shows debit
                // message "22", clears the card and returns Cancelled.
                var result = ResponseCodes.Failure;

                if (_parameters.AllowFallback)
                {
                    Beep();
                    _card.Clear();
                    ResponseCodes debitMessageResult = CanadianDebitOperation(CanadianDebitOperations.DisplayMessage, ChosenLanguage, "22", "");
                    if (Mode.isDebugSecure) VirtualDeviceRecorder.Recorder.RecordCanadianDebitOperation(debitMessageResult);
                    Thread.Sleep(UserReadTime);
                    result = ResponseCodes.Cancelled;
                }

                SetToIdlePrompt(false);

                return result;
            }
            catch (Exception e)
            {
                Log.LogException(e, true);
                return ResponseCodes.Failure;
            }
            finally
            {
                StandardMethodExit(MethodBase.GetCurrentMethod().Name);
            }
        }

        private ResponseCodes PowerOffCard()
        {
            StandardMethodEnter(MethodBase.GetCurrentMethod().Name);
            try
            {
                // Powers the chip off and reads one reply within UserReadTime.
                var powerOff = new PowerOffCardCommand();

                if (!powerOff.Initialize())
                {
                    return ResponseCodes.Failure;
                }

                if (!SendBufferAndPurge(powerOff.GetBuffer()))
                {
                    return ResponseCodes.Failure;
                }

                SensitiveString input = WaitForRawPacket(UserReadTime);

                if (SensitiveString.IsNullOrWhitespace(input))
                {
                    return ResponseCodes.Failure;
                }

                var response = new F0Response();

                if (!response.Initialize(input))
                {
                    return ResponseCodes.Failure;
                }

                if (response.Status == SmartCardStatus.Success)
                {
                    return ResponseCodes.Success;
                }

                // No card present is passed on so that InternalEmvStartTransaction can retry the
                // insert once.
                if (response.Status == SmartCardStatus.NoCardPresent)
                {
                    return ResponseCodes.NoCardPresent;
                }

                return ResponseCodes.Failure;
            }
            catch (Exception e)
            {
                Log.LogException(e, true);
                return ResponseCodes.Failure;
            }
            finally
            {
                StandardMethodExit(MethodBase.GetCurrentMethod().Name);
            }
        }

        private ResponseCodes PowerOnCard()
        {
            StandardMethodEnter(MethodBase.GetCurrentMethod().Name);
            try
            {
                var powerOn = new PowerOnCardCommand();

                if (!powerOn.Initialize())
                {
                    return ResponseCodes.Failure;
                }

                if (!SendBufferAndPurge(powerOn.GetBuffer()))
                {
                    return ResponseCodes.Failure;
                }

                // The power-on reply is read raw within UserReadTime and parsed as a reader reply.
                SensitiveString input = WaitForRawPacket(UserReadTime);

                if (SensitiveString.IsNullOrWhitespace(input))
                {
                    return ResponseCodes.Failure;
                }

                var response = new F0Response();

                if (!response.Initialize(input))
                {
                    return ResponseCodes.Failure;
                }

                if (response.Status != SmartCardStatus.Success)
                {
                    return ResponseCodes.Failure;
                }

                // The chip is accepted only when Data[0] is above 2 and Data[1] is 0x30. Any other
                // reply is a chip read error.
                if ((response.Data[0] > 2) && (response.Data[1] == 0x30))
                {
                    return ResponseCodes.Success;
                }

                // A successful power-on whose data fails the check is a chip read error, which
                // InternalEmvStartTransaction sends to fallback.
                return ResponseCodes.ErrorReadingChip;
            }
            catch (Exception e)
            {
                Log.LogException(e, true);
                return ResponseCodes.Failure;
            }
            finally
            {
                StandardMethodExit(MethodBase.GetCurrentMethod().Name);
            }
        }

        private ResponseCodes EmvInsertCard()
        {
            StandardMethodEnter(MethodBase.GetCurrentMethod().Name);

            try
            {
                // Waits up to 61 s for each prompt.
                ResponseCodes result = DetectCardOrSwipe(true);
                if (result != ResponseCodes.Success)
                {
                    return result;
                }

                // A successful read must have set an entry method.
                if (_card.CardEntryMethod == CardEntryMethods.Unknown)
                {
                    return ResponseCodes.Failure;
                }

                // Swiped or keyed cards already carry their data, so the chip is not powered.
                if (_card.HasTrackData() || _card.HasCardNumber())
                {
                    return ResponseCodes.Success;
                }

                // Contactless reads have no chip to power.
                if ((_card.CardEntryMethod == CardEntryMethods.ContactlessMagSwipe) ||
                    (_card.CardEntryMethod == CardEntryMethods.ProximityReaderMsd))
                {
                    return ResponseCodes.Success;
                }

                // The card is powered off before being powered on, so the chip starts its reset
                // from a known state.
                result = PowerOffCard();
                if (result != ResponseCodes.Success)
                {
                    return result;
                }

                result = PowerOnCard();
                if (result != ResponseCodes.Success)
                {
                    // Any power-on failure is reported as ErrorReadingChip, so that fallback can
                    // handle it.
                    return ResponseCodes.ErrorReadingChip;
                }

                return ResponseCodes.Success;
            }
            catch (Exception e)
            {
                Log.LogException(e, true);
                return ResponseCodes.Failure;
            }
            finally
            {
                StandardMethodExit(MethodBase.GetCurrentMethod().Name);
            }
        }

        public override ResponseCodes PromptManualCardData(ManualCardEntryOptions promptOption, SecureCardData cardData)
        {
            StandardMethodEnter(MethodBase.GetCurrentMethod().Name);
            try
            {
                SensitiveString ccNum;
                SensitiveString expMonth;
                SensitiveString expYear;
                // Prompts in ChosenLanguage. Any non-success, including a cancel, returns Failure.
                if (PromptManualCardEntry(out ccNum, out expMonth, out expYear, ChosenLanguage) != ResponseCodes.Success)
                {
                    return ResponseCodes.Failure;
                }

                // The number and expiry are copied into cardData only after both prompts succeed.
                cardData.CcNum = ccNum;
                cardData.ExpMonth = expMonth;
                cardData.ExpYear = expYear;

                return ResponseCodes.Success;
            }
            catch (Exception e)
            {
                Log.LogException(e, true);
                return ResponseCodes.Failure;
            }
            finally
            {
                StandardMethodExit(MethodBase.GetCurrentMethod().Name);
            }
        }

        private ResponseCodes PromptManualCardEntry(out SensitiveString CcNum, out SensitiveString expMonth, out SensitiveString expYear, Languages language)
        {
            StandardMethodEnter(MethodBase.GetCurrentMethod().Name);
            // The outputs start empty, so callers get empty values on a cancel or failure.
            CcNum = new SensitiveString();
            expMonth = new SensitiveString();
            expYear = new SensitiveString();
            try
            {
                var promptMessageCommand = new DisplayPromptCommand();

                // The English prompt texts and ids are the defaults. The ids match the prompts
                // registered by EmvConfigureDevice: "0C" and "0E" for English, "0D" and "0F" for
                // French.
                var promptMessage = "CARD NO  & OK                   ";
                var expirePrompt = "EXPIRY MMYY & OK";
                var cardNumSuffix = "0C";
                var expiartionSuffix = "0E";

                if (language == Languages.French)
                {
                    promptMessage = "NO CARTE & OK" + "   ";
                    cardNumSuffix = "0D";

                    expirePrompt = "EXPIRN MMAA & OK";
                    expiartionSuffix = "0F";
                }

                SensitiveString input;
                while (true)
                {
                    // The numeric card-number prompt is sent again on every pass of the loop.
                    if (!promptMessageCommand.Initialize(DisplayPromptCommand.PromptMode.Numeric, promptMessage, cardNumSuffix, "10") ||
                        !SendBufferAndPurge(promptMessageCommand.GetBuffer()))
                    {
                        return ResponseCodes.Failure;
                    }

                    // No reply within 61000 ms counts as a cancel.
                    input = WaitForSinglePacket(61000);

                    if (SensitiveString.IsNullOrWhitespace(input))
                    {
                        return ResponseCodes.Cancelled;
                    }

                    // Character 3 is the key status. "0" is OK, "4" cancels and "6" re-prompts.
                    // Card data starts at character 6, so a length of at least 21 means 15 or more
                    // digits.
                    if (input.Substring(3, 1).Equals("0"))
                    {
                        if (input.Length < (6 + 15))
                        {
                            Beep();
                            continue;
                        }
                        else
                        {
                            // Everything from character 6 onward is taken as the card number.
                            CcNum = input.Substring(6, input.Length - 6);

                            //Check if we have a valid card, but only check mod 10.
                            if (SensitiveCardDataUtilities.IsValidAccountNumber(CcNum, true))
                            {
                                break;
                            }

                            // A number that fails the check digit test shows "invalid account",
                            // and the prompt is shown again.
                            DisplayMessage(MessageUtilities.GetGenericMessage(MessageUtilities.Messages.InvalidAccount, language));
                            Beep();
                            Thread.Sleep(UserReadTime);
                        }
                    }
                    else if (input.Substring(3, 1).Equals("4"))
                    {
                        return ResponseCodes.Cancelled;
                    }
                    else if (input.Substring(3, 1).Equals("6"))
                    {
                        Beep();
                        continue;
                    }
                    else if (input.Substring(3, 1).Equals("0") == false)
                    {
                        return ResponseCodes.Cancelled;
                    }
                }

                while (true)
                {
                    // The expiry prompt starts only after a card number has passed the check.
                    if (!promptMessageCommand.Initialize(DisplayPromptCommand.PromptMode.Numeric, expirePrompt, expiartionSuffix, "04") ||
                        !SendBufferAndPurge(promptMessageCommand.GetBuffer()))
                    {
                        return ResponseCodes.Failure;
                    }

                    input = WaitForSinglePacket(61000);

                    if (SensitiveString.IsNullOrWhitespace(input))
                    {
                        return ResponseCodes.Cancelled;
                    }

                    // Statuses other than "0", "4" and "6" fall through, and the expiry prompt is
                    // shown again.
                    if (input.Substring(3, 1).Equals("0"))
                    {
                        // The expiry must be exactly four digits, MMYY, and the month must be
                        // 1–12. For example, "1327" is rejected and "0927" gives month "09" and
                        // year "27".
                        if (input.Length != (6 + 4))
                        {
                            DisplayMessage(MessageUtilities.GetGenericMessage(MessageUtilities.Messages.InvalidAccount, language));
                            Beep();
                            Thread.Sleep(UserReadTime);
                            continue;
                        }

                        expMonth = input.Substring(6, 2);
                        // The month is trimmed on a copy, so expMonth keeps its leading zero.
                        var tempExpMonth = (SensitiveString)expMonth.Clone();
                        tempExpMonth.TrimStart("0".ToCharArray());

                        int expMonthValue;
                        if (!tempExpMonth.TryParseInt32(out expMonthValue) || (expMonthValue < 1) || (expMonthValue > 12))
                        {
                            DisplayMessage(MessageUtilities.GetGenericMessage(MessageUtilities.Messages.InvalidExpiration, language));
                            Beep();
                            Thread.Sleep(UserReadTime);
                            continue;
                        }

                        // The two characters after the month are the year.
                        expYear = input.Substring(8, 2);
                        break;
                    }
                    else if (input.Substring(3, 1).Equals("4"))
                    {
                        return ResponseCodes.Cancelled;
                    }
                    else if (input.Substring(3, 1).Equals("6"))
                    {
                        Beep();
                        continue;
                    }
                }

                return ResponseCodes.Success;
            }
            catch (Exception e)
            {
                Log.LogException(e, true);
                return ResponseCodes.Failure;
            }
            finally
            {
                StandardMethodExit(MethodBase.GetCurrentMethod().Name);
            }
        }

        /// <summary>
        /// Removes the key serial number and the raw track data from the copy returned to callers.
        /// </summary>
        private static void CleanseSecureData(EmvCardData cardData)
        {
            // Removes the key serial number when present.
            if (cardData.Tags.ContainsKey(EmvTags.WorkingKeySerialNumber))
            {
                cardData.Tags.Remove(EmvTags.WorkingKeySerialNumber);
            }

            // Removes the raw track 2 equivalent tag when present.
            if (cardData.Tags.ContainsKey(EmvTags.Track2EquivalentData))
            {
                cardData.Tags.Remove(EmvTags.Track2EquivalentData);
            }
        }

        /// <summary>
        /// Strips the first and last character, the frame bytes, before parsing out the sequence
        /// id.
        /// </summary>
        private int GetSequenceNo(byte[] buffer)
        {
            var tempResponse = new EmvFormattedMessage();
            var temp = new SensitiveString(buffer);
            // The frame characters are dropped before parsing. For example, a 12-byte buffer gives
            // a 10-character message.
            tempResponse.Initialize(temp.Substring(1, temp.Length - 2), true);
            return tempResponse.SequenceId;
        }

        /// <summary>
        ///     Gets the 3 important pieces of card data from the received track2 data.
        ///     Thes 3 pieces are the cardNumber, card expiry month, and card expiry year.
        ///     The track data used must be cleansed from header/lead/footer data for this
        ///     method to parse the track2 data correctly.
        /// </summary>
        /// <param name="track">
        ///     Cleansed track2 data. This data must not have any Trim characters used, and have the header/lead/footer
        ///     stripped from the track data. Invalid data may cause an exception to be thrown.
        /// </param>
        /// <param name="cardNumber"></param>
        /// <param name="expYear"></param>
        /// <param name="expMonth"></param>
        /// <returns>Set true if successfully parsed, false if an exception is thrown or the track data fails parsing.</returns>
        private static bool GetCardData(SensitiveString track, out SensitiveString cardNumber, out SensitiveString expYear, out SensitiveString expMonth)
        {
            try
            {
                var temp = new SecureCardData(null);
                // Parses the given text into a throwaway SecureCardData.
                CardDataParseResult parsingResult = temp.ParseTrackData(track);
                
                // The values are read even when parsing fails, so callers get whatever was parsed.
                cardNumber = SecureCardDataInternalValueUtility.GetValue(InternalDataTypeToReturn.CcNumber, temp);
                expMonth = SecureCardDataInternalValueUtility.GetValue(InternalDataTypeToReturn.ExpMonth, temp);
                expYear = SecureCardDataInternalValueUtility.GetValue(InternalDataTypeToReturn.ExpYear, temp);

                if (parsingResult != CardDataParseResult.Success)
                {
                    return false;
                }

                return true;
            }
            catch (Exception e)
            {
                Log.LogException(e, false);

                // An exception leaves all three outputs empty.
                cardNumber = new SensitiveString();
                expMonth = new SensitiveString();
                expYear = new SensitiveString();

                return false;
            }
        }

        /// <summary>
        /// Returns at once to idle when no card is present. Otherwise it prompts and polls up to 30
        /// times, about 1.9 s each. The loop ends on any reply, on a reader timeout status, or at
        /// once when waitForRemoval is false.
        /// </summary>
        private ResponseCodes RemoveCard(bool waitForRemoval = false, bool setToIdle = true, MessageUtilities.Messages? transactionState = null)
        {
            StandardMethodEnter(MethodBase.GetCurrentMethod().Name);
            try
            {
                DateTime start;

                // if no card has been detected, don't prompt for removal
                if (DetectCard(200) == false)
                {
                    // With no card detected in 200 ms, the display goes to idle whatever setToIdle
                    // says.
                    SetToIdlePrompt(true);
                    return ResponseCodes.Success;
                }

                // we wait up until 30 times (59 seconds) for a removal
                ResponseCodes result = ResponseCodes.Success;
                // Each pass beeps, shows the removal message, sends the wait-for-removal command
                // and waits up to 1900 ms for a reply. Thirty passes take at least 57 s.
                for (var i = 0; i < 30; ++i)
                {
                    var waitForRemovalCommand = new WaitForRemovalCommand();

                    Beep();

                    // Approved and Declined show the outcome above the removal line. Any other
                    // value shows the removal line only.
                    if (transactionState.HasValue)
                    {
                        switch (transactionState)
                        {
                            case MessageUtilities.Messages.Approved:
                            case MessageUtilities.Messages.Declined:
                                result = DisplayMessage(MessageUtilities.GetGenericMessage(transactionState.Value, ChosenLanguage),
                                    MessageUtilities.GetGenericMessage(MessageUtilities.Messages.RemoveCard, ChosenLanguage));
                                break;
                            default:
                                result = DisplayMessage(MessageUtilities.GetGenericMessage(MessageUtilities.Messages.RemoveCard, ChosenLanguage));
                                break;
                        }
                    }
                    else
                    {
                        result = DisplayMessage(MessageUtilities.GetGenericMessage(MessageUtilities.Messages.RemoveCard, ChosenLanguage));
                    }

                    // A cancel key on the display returns at once, without returning the display
                    // to idle.
                    if (result == ResponseCodes.Cancelled)
                    {
                        return result;
                    }

                    if (!waitForRemovalCommand.Initialize())
                    {
                        return ResponseCodes.Failure;
                    }

                    // A PC cancel stops the wait before the removal command is sent.
                    if (PcCancelled())
                    {
                        return ResponseCodes.Cancelled;
                    }

                    // Earlier received data is cleared, so that the removal reply is not confused
                    // with an earlier packet.
                    ClearReceivedData();
                    if (!SendBufferAndPurge(waitForRemovalCommand.GetBuffer()))
                    {
                        return ResponseCodes.Failure;
                    }

                    start = DateTime.Now;

                    SensitiveString response = WaitForRawPacket(1900);

                    DateTime end = DateTime.Now;

                    TimeSpan elapsedTime = end.Subtract(start);
                    var num = new F0Response();
                    num.Initialize(response);

                    // With waitForRemoval false, the loop ends after the first pass. Otherwise any
                    // non-blank reply ends it.
                    if (!waitForRemoval || !SensitiveString.IsNullOrWhitespace(response) ||
                        (num.Initialize(response) && (num.Status == SmartCardStatus.TimedOut)))
                    {
                        if (PcCancelled())
                        {
                            result = ResponseCodes.Cancelled;
                        }

                        break;
                    }
                }

                // setToIdle is honoured only after the loop. The early returns inside it leave the
                // display as it is.
                if (setToIdle)
                {
                    SetToIdlePrompt(true);
                }

                return (result);
            }
            catch (Exception e)
            {
                Log.LogException(e, true);
                return ResponseCodes.Failure;
            }
            finally
            {
                StandardMethodExit(MethodBase.GetCurrentMethod().Name);
            }
        }

        /// <summary>
        /// Resets per-transaction state before a new read. _amount is kept when the amount was
        /// already confirmed by the caller.
        /// </summary>
        private bool PrepareForNewEmvTransaction()
        {
            ResetCommSession();
            //clear any junk
            ClearReceivedData();

            // _done, _goOnline and _finalResponse start from "not finished, not online, failed"
            // for every attempt.
            _done = false;

            _asyncCancelled = false;

            _goOnline = false;

            _confirmApplication = false;

            _finalResponse = ResponseCodes.Failure;

            // _amount is kept when AmountConfirmed was already set, as on a restarted pass.
            if (AmountConfirmed == false)
            {
                _amount = 0;
            }

            // Clearing the stop message ensures that a stop from an earlier attempt cannot decide
            // this attempt's outcome.
            _stopMessage = null;

            _waitingMode = false;

            _lastPinTry = false;

            // Closes any EMV session left open. A close failure returns false.
            if (EmvCloseSession() != ResponseCodes.Success)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Tries a swipe first, when asked, and keeps the tip across PromptCardSwipe. A swiped
        /// number that fails the account number check shows debit message "22" and is cleared.
        /// Manual entry follows only for credit types.
        /// </summary>
        private ResponseCodes FallbackHandling(bool fallbackToSwipe)
        {
            // With fallbackToSwipe false, this Failure is returned unless a credit manual entry
            // replaces it.
            ResponseCodes result = ResponseCodes.Failure;
            if (fallbackToSwipe)
            {
                Beep();
                int tip = _card.TipAmount;
                // PromptCardSwipe fills _card. The tip is restored after it, so any tip already
                // collected is kept.
                result = PromptCardSwipe(_card);
                _card.TipAmount = tip;

                if (result == ResponseCodes.Success &&
                    !SecureCardData.IsValidAccountNumber(SecureCardDataInternalValueUtility.GetValue(InternalDataTypeToReturn.CcNumber, _card), true))
                {
                    // An invalid swiped number clears the card, shows debit message "22" for
                    // MaxResponseTime and leaves InvalidCardNumber as the result.
                    _card.Clear();
                    result = ResponseCodes.InvalidCardNumber;
                    ResponseCodes debitMessageResult = CanadianDebitOperation(CanadianDebitOperations.DisplayMessage, ChosenLanguage, "22", "");
                    if (Mode.isDebugSecure) VirtualDeviceRecorder.Recorder.RecordCanadianDebitOperation(debitMessageResult);
                    Thread.Sleep(MaxResponseTime);
                }

                if (result == ResponseCodes.Success)
                {
                    // A good swipe here is always marked FallbackSwiped.
                    _card.CardEntryMethod = CardEntryMethods.FallbackSwiped;
                    return result;
                }
                // A PC cancel or timeout during the swipe skips manual entry.
                if (result == ResponseCodes.PcCancelled || result == ResponseCodes.TimeOut)
                {
                    return result;
                }
            }

            // Only credit types offer manual entry. Debit types return the swipe result as it is.
            if ((_parameters.TransactionType == TransactionTypes.CreditPurchase) ||
                (_parameters.TransactionType == TransactionTypes.CreditRefund) ||
                (_parameters.TransactionType == TransactionTypes.CreditOfflineCapture) ||
                (_parameters.TransactionType == TransactionTypes.CreditAuth))
            {
                SensitiveString ccNum;
                SensitiveString expMonth;
                SensitiveString expYear;
                // The entered values are stored on _card even when entry fails or is cancelled. In
                // that case they are empty.
                result = PromptManualCardEntry(out ccNum, out expMonth, out expYear, ChosenLanguage);
                _card.CcNum = ccNum;
                _card.ExpMonth = expMonth;
                _card.ExpYear = expYear;

                if (result == ResponseCodes.Success)
                {
                    // EmvWithManualFallback is used only when both a chip read and a swipe were
                    // tried before manual entry.
                    if (CardSwipeAttempted && _emvReadAttempted)
                    {
                        _card.CardEntryMethod = CardEntryMethods.FallbackManuallyEntered;
                    }
                    else
                    {
                        _card.CardEntryMethod = CardEntryMethods.ManuallyEntered;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Handles swiped, fallback and keyed cards. Debit swipes must give a parseable track 2.
        /// Debit purchases and refunds, including voids, then collect the PIN and the MAC.
        /// </summary>
        private ResponseCodes CompleteNonEmvTransaction()
        {
            // Chip and contactless entries are refused.
            if ((_card.CardEntryMethod == CardEntryMethods.ChipReader) || 
                (_card.CardEntryMethod == CardEntryMethods.ProximityReaderMsd) || 
                (_card.CardEntryMethod == CardEntryMethods.ContactlessMagSwipe))
            {
                return ResponseCodes.Failure;
            }

            if ((_card.CardEntryMethod == CardEntryMethods.Swiped) ||
                (_card.CardEntryMethod == CardEntryMethods.FallbackSwiped))
            {
                if ((_parameters.TransactionType == TransactionTypes.DebitPurchase) ||
                    (_parameters.TransactionType == TransactionTypes.DebitRefund) ||
                    (_parameters.TransactionType == TransactionTypes.DebitPurchaseCorrection) ||
                    (_parameters.TransactionType == TransactionTypes.DebitRefundCorrection))
                {
                    // Debit swipes must pass the Canadian card type check first.
                    if (!IsValidCanadianCardType(_parameters.TransactionType, _card))
                    {
                        return ResponseCodes.InvalidCardType;
                    }

                    SensitiveString tempCcNum = null;
                    SensitiveString tempExpMonth = null;
                    SensitiveString tempExpYear = null;
                    // Debit swipes need track 2 data, and the card number is run through
                    // GetCardData. On failure, the parsed and possibly empty values still replace
                    // the card's values, and InvalidTrack2 is returned.
                    if ((!_card.HasTrack2Data()) || (!GetCardData(SecureCardDataInternalValueUtility.GetValue(InternalDataTypeToReturn.CcNumber, _card), out tempCcNum, out tempExpYear, out tempExpMonth)))
                    {
                        _card.CcNum = tempCcNum;
                        _card.ExpMonth = tempExpMonth;
                        _card.ExpYear = tempExpYear;

                        return ResponseCodes.InvalidTrack2;
                    }

                    _card.CcNum = tempCcNum;
                    _card.ExpMonth = tempExpMonth;
                    _card.ExpYear = tempExpYear;
                }
            }

            // Only purchases, refunds and their voids collect a PIN and MAC. Corrections return
            // Success after the swipe checks.
            if ((_parameters.TransactionType == TransactionTypes.DebitPurchase) ||
                (_parameters.TransactionType == TransactionTypes.DebitRefund) ||
                (_parameters.TransactionType == TransactionTypes.DebitPurchaseVoid) ||
                (_parameters.TransactionType == TransactionTypes.DebitRefundVoid))
            {
                ResponseCodes result;
                // If the amount was confirmed earlier, the PIN prompt's tip output is discarded so
                // the tip already collected is kept. Otherwise the tip entered with the PIN is
                // added to the amount.
                if (AmountConfirmed)
                {
                    int dummy;
                    // The PIN prompt uses the base amount from the parameters, and tip entry is
                    // allowed when TipSupport is set.
                    result = PromptCanadianDebitPin(_card, StringUtilities.ToInternalString(_parameters.Amount), ChosenLanguage, _parameters.TransactionType,
                        (_parameters.TipSupport) ? 1 : 0, out _card.PinBlock, out _card.BankAccountType, out _card.SerialNo, out dummy);
                    if (Mode.isDebugSecure) VirtualDeviceRecorder.Recorder.RecordPromptCanadianDebitPin(result, _card.PinBlock, _card.BankAccountType, _card.SerialNo, dummy);
                }
                else
                {
                    result = PromptCanadianDebitPin(_card, StringUtilities.ToInternalString(_parameters.Amount), ChosenLanguage, _parameters.TransactionType,
                        (_parameters.TipSupport) ? 1 : 0, out _card.PinBlock, out _card.BankAccountType, out _card.SerialNo, out _card.TipAmount);
                    if (Mode.isDebugSecure) VirtualDeviceRecorder.Recorder.RecordPromptCanadianDebitPin(result, _card.PinBlock, _card.BankAccountType, _card.SerialNo, _card.TipAmount);
                    // _amount becomes the base amount plus the tip entered with the PIN when tips
                    // are supported. For example, 2500 with a 300 tip gives 2800.
                    _amount = _parameters.Amount;
                    if (_parameters.TipSupport)
                    {
                        _amount += _card.TipAmount;
                    }
                }

                if (result == ResponseCodes.Success)
                {
                    // The MAC is computed over _amount only after a successful PIN entry.
                    result = GetCanadianDebitMacData(string.Empty, _parameters.TransactionType,
                        StringUtilities.ToInternalString(_amount), _card.BankAccountType, _parameters.PosSequenceNo, _card, out _card.MacValue);
                    if (Mode.isDebugSecure) VirtualDeviceRecorder.Recorder.RecordGetCanadianDebitMacData(result, _card.MacValue);
                }

                return result;
            }

            return ResponseCodes.Success;
        }

        /// <summary>
        /// Sends the host's scripts, response code and AIP to the card. Then it waits up to 49 ×
        /// 200 ms, about 9.8 s, for the stop message. A timeout returns CommunicationError.
        /// </summary>
        private ResponseCodes CompleteTransaction(EmvProcessorResponse processorResponse, EmvCardResponse cardResponse)
        {
            // Only the two script templates, the response code and the application interchange
            // profile from the host are passed to the card.
            var tags = new TagValueList(null);
            if (processorResponse.Tags.ContainsKey(EmvTags.IssuerScriptTemplate1))
            {
                tags.Add(EmvTags.IssuerScriptTemplate1, processorResponse.Tags[EmvTags.IssuerScriptTemplate1]);
                // The flags record which scripts were received, so that the TVR check below can
                // mark one as loaded.
                cardResponse.ReceivedProcessorScript71 = true;
            }

            if (processorResponse.Tags.ContainsKey(EmvTags.IssuerScriptTemplate2))
            {
                tags.Add(EmvTags.IssuerScriptTemplate2, processorResponse.Tags[EmvTags.IssuerScriptTemplate2]);
                cardResponse.ReceivedProcessorScript72 = true;
            }

            if (processorResponse.Tags.ContainsKey(EmvTags.AuthorisationResponseCode))
            {
                tags.Add(EmvTags.AuthorisationResponseCode, processorResponse.Tags[EmvTags.AuthorisationResponseCode]);
            }

            if (processorResponse.Tags.ContainsKey(EmvTags.ApplicationInterchangeProfile))
            {
                tags.Add(EmvTags.ApplicationInterchangeProfile, processorResponse.Tags[EmvTags.ApplicationInterchangeProfile]);
            }

            var goOnlineResponse = new EmvAsyncGoOnline();
            // The decision is sent together with the tags. The card's stop request then arrives on
            // a handler thread and sets _done.
            if (!goOnlineResponse.Initialize(_outboundSequenceNo, tags, processorResponse.Decision) ||
                !SendF1Buffer(goOnlineResponse))
            {
                return ResponseCodes.Failure;
            }

            int counter = 1;


            for (; !_done && counter < 50; counter++)
            {
                Thread.Sleep(200);
            }

            // The async cancel flag is cleared whether or not the stop arrived.
            _asyncCancelled = false;
            //Delay after issuer update / script completion.
            Thread.Sleep(200);

            if (counter >= 50)
            {
                return ResponseCodes.CommunicationError;
            }

            // A stop request must have arrived and must carry data.
            if (_stopMessage == null || _stopMessage.Data == null)
            {
                return ResponseCodes.Failure;
            }

            int dummy;
            // Tags from the stop message go into the response card data, not into _card.
            bool success = TagList.ParseDataForTagsAndValues(0, _stopMessage.Data.Message, cardResponse.FinalCardData.Tags, out dummy);
            if (cardResponse.FinalCardData.Tags.ContainsKey(EmvTags.TerminalVerificationResults))
            {
                // The high nibble of the first TVR byte equal to 2 marks the received script as
                // loaded. Script 71 is checked before 72.
                int counterFlag = cardResponse.FinalCardData.Tags[EmvTags.TerminalVerificationResults][0] >> 4;
                // The final TVR is also stored under TerminalVerificationResultsLast.
                cardResponse.FinalCardData.Tags.Add(EmvTags.TerminalVerificationResultsLast, cardResponse.FinalCardData.Tags[EmvTags.TerminalVerificationResults]);

                if (cardResponse.ReceivedProcessorScript71 && counterFlag == 2)
                {
                    cardResponse.LoadedProcessorScript71 = true;
                }
                else if (cardResponse.ReceivedProcessorScript72 && counterFlag == 2)
                {
                    cardResponse.LoadedProcessorScript72 = true;
                }
            }

            // A decline from the card wins over the tag parse result.
            if (_stopMessage.Data.ReasonCode == (int)VegaReasonCode.EMV_DECLINED)
            {
                return ResponseCodes.Decline;
            }

            // Approval also requires the tag parse to have succeeded. Any other reason code gives
            // Failure.
            if ((_stopMessage.Data.ReasonCode == (int)VegaReasonCode.EMV_APPROVED) && success)
            {
                return ResponseCodes.Success;
            }

            return ResponseCodes.Failure;
        }

        /// <summary>
        /// Rewrites the settings file with the CA keys from the key database. This must happen
        /// before SendInitData reads and sends the file, so that the device receives the current
        /// keys.
        /// </summary>
        private ResponseCodes GetCurrentKeys()
        {
            string version;
            Dictionary<string, Dictionary<string, CaKeyFileHelper.CaKeyFile.CaKey>> newCaKeys = new Dictionary<string, Dictionary<string, CaKeyFileHelper.CaKeyFile.CaKey>>();

            using (var dbUtil = new CaKeyFileHelper.CaKeyFile())
            {
                // The key database is read and closed before the configuration file is touched.
                newCaKeys = dbUtil.ReadFromDb(out version);
            }

            // A null key set fails before the file is parsed.
            if (newCaKeys == null)
            {
                return ResponseCodes.Failure;
            }

            var config = GetSettingsFileAsByteArray();
            var configFilesOperation = new CpxConfigFile();

            // Parse, replace and save run in order and stop at the first failure. The saved file
            // is the one SendInitData later reads.
            if (configFilesOperation.ParseCurrentFile(config) &&
                configFilesOperation.ReplaceKeys(newCaKeys) &&
                configFilesOperation.SaveUpdatedFile(Path.Combine(GetSettingsDirectory(), GetSettingsFileName())))
            {
                return ResponseCodes.Success;
            }

            return ResponseCodes.Failure;
        }

        private string GetKeyFileName()
        {
            return CaKeyFileHelper.CaKeyFile.GetDbFileName();
        }

        /// <summary>
        /// Both counters must go back to their session start values together with the queues.
        /// Otherwise a stale ACK or request from an earlier session could match the new numbering.
        /// Outbound starts at 0 and inbound at 128.
        /// </summary>
        private void ResetCommSession()
        {
            _outboundSequenceNo = 0;
            _inboundSequenceNo = 128;

            // The pending, discarded and ACK queues are all emptied.
            _pendingMessages.Clear();
            _discardedMessages.Clear();
            _acks.Clear();

            // Alternate ACKs are switched off. SendF1Buffer switches them on again for type-4
            // commands.
            UseAlternateAcks = false;
        }

        /// <summary>
        /// Alternate ACKs are turned off only for the tip or confirm prompt, then restored. The
        /// amount becomes the base amount plus any tip. Refusing the amount returns Cancelled.
        /// </summary>
        protected ResponseCodes ConfirmAmountAndCollectTip()
        {
            // When the amount is already confirmed, nothing is prompted, and _amount and the tip
            // stay as they are.
            if (!AmountConfirmed)
            {
                //Prevent two application layer to dll comms from different PC.
                bool origAck = UseAlternateAcks;

                // Starts from the base amount. A tip is added only after a successful tip prompt.
                _amount = _parameters.Amount;

                // Tips are offered only for credit and debit purchases with tip support. Other
                // cases ask for an amount confirmation instead.
                if (_parameters.TipSupport && ((_parameters.TransactionType == TransactionTypes.CreditPurchase) ||
                                         (_parameters.TransactionType == TransactionTypes.DebitPurchase)))
                {
                    UseAlternateAcks = false;
                    ResponseCodes result = PromptTip(ChosenLanguage,
                        StringUtilities.ToInternalString(_parameters.Amount), out _card.TipAmount, false);
                    // The earlier alternate-ACK state is restored as soon as the prompt returns,
                    // whatever its result.
                    UseAlternateAcks = origAck;

                    if (result != ResponseCodes.Success)
                    {
                        return result;
                    }

                    // For example, 2500 with a 300 tip gives _amount 2800.
                    _amount = _parameters.Amount + _card.TipAmount;
                }
                else
                {
                    bool confirmAmountRequired;
                    UseAlternateAcks = false;
                    ResponseCodes result = ConfirmAmount(ChosenLanguage, _parameters.TransactionType, _parameters.Amount, out confirmAmountRequired);
                    UseAlternateAcks = origAck;

                    if (result != ResponseCodes.Success)
                    {
                        return result;
                    }

                    // A "no" to the amount returns Cancelled, and AmountConfirmed stays false.
                    if (confirmAmountRequired == false)
                    {
                        return ResponseCodes.Cancelled;
                    }
                }
            }

            // Set on every successful path, so that HandleGetAmount and later restarts skip the
            // prompts.
            AmountConfirmed = true;

            return ResponseCodes.Success;
        }
    }
}
