namespace VelraLio.Hardware.PinPad.Devices.Serial.Ingenico.Cpx
{
    using System;
    using System.IO.Ports;
    using System.Linq;
    using System.Reflection;
    using System.Text;
    using System.Threading;
    using Common.Utilities.Security.Data;
    using Common.Utilities.Utilities;
    using Helper;
    using static VelraLio.Hardware.PinPad.Helper.Utility;
    using Cpx = CpxCommands;

    /// <summary>
    /// CPX Device
    /// </summary>
    internal abstract class CpxDevice : SerialDevice
    {
        /// <summary>
        /// Keys
        /// </summary>
        private enum Keys
        {
            /// <summary>
            /// Pin Master
            /// </summary>
            PinMaster = 0,

            /// <summary>
            /// Message Master
            /// </summary>
            MessageMaster = 1,

            /// <summary>
            /// Mac Master
            /// </summary>
            MacMaster = 2,

            /// <summary>
            /// Pin Session
            /// </summary>
            PinSession = 3,

            /// <summary>
            /// Message Session
            /// </summary>
            MessageSession = 4,

            /// <summary>
            /// MAC Session
            /// </summary>
            MacSession = 5
        }

        /// <summary>
        /// Time Delay to read user response
        /// </summary>
        protected const int UserReadTime = 3000;

        /// <summary>
        /// Confirm amount with user
        /// </summary>
        protected bool AmountConfirmed;

        /// <summary>
        /// Card Swipe attempted by user
        /// </summary>
        protected bool CardSwipeAttempted;

        /// <summary>
        /// Test the device
        /// </summary>
        /// <returns>Response code</returns>
        public override ResponseCodes TestDevice()
        {
            // Create fake track data
            var cardData = new SecureCardData((string)null)
                {
                    Track2 = Utility.BasicXOrDecrypt(new SensitiveString("5507000B5743526A5F64721D11751500576A13146E54730670656772581C5B1E66625F55665F50"))
                };

            string pinBlock;
            BankAccountTypes bankAccountType;
            string serialNo;
            int tipAmount;

            // Prompt for pin
            return PromptCanadianDebitPin(cardData, "1.00", Languages.English, TransactionTypes.DebitPurchase, 1, out pinBlock, out bankAccountType, out serialNo, out tipAmount);
        }

        /// <summary>
        /// Resets the device to a regular state
        /// </summary>
        /// <returns>Reponse Code for success or failure</returns>
        public override ResponseCodes Reset()
        {
            Log.LogDebug("Entering Method CpxDevice.Reset");

            try
            {
                // The first reset step is to clear incoming ENQ acknowledgement and pending data,
                // then send a cancel. If the cancel goes through, nothing else is done.
                AckIncomingEnq = false;
                ClearReceivedData();
                ResponseCodes responseCode;

                responseCode = SendCancel();

                if (responseCode == ResponseCodes.Success)
                {
                    return ResponseCodes.Success;
                }

                // Check for excess \6's on buffer
                if (!SensitiveString.IsNullOrWhitespace(LookAtBytes()))
                {
                    using (var sixes = new SensitiveString())
                    {
                        // Send excess \6's
                        sixes.Append('\u0006');
                        SendSensitiveString(sixes);
                        Thread.Sleep(100);
                        SendSensitiveString(sixes);
                        Thread.Sleep(100);
                        SendSensitiveString(sixes);
                    }

                    // Wait a bit
                    Thread.Sleep(100);

                    // Process any events that are queued up
                    CrossPlatformUtilities.ApplicationDoEvents();

                    AckIncomingEnq = false;
                    ClearReceivedData();
                    responseCode = SendCancel();

                    if (responseCode == ResponseCodes.Success)
                    {
                        return ResponseCodes.Success;
                    }
                }

                // A reset that fails twice reports failure. Callers such as SetToIdlePrompt then
                // skip the welcome screen.
                return ResponseCodes.Failure;
            }
            catch (Exception ex)
            {
                Log.LogException(ex);
                return ResponseCodes.Failure;
            }
            finally
            {
                Log.LogDebug("Leaving Method CpxDevice.Reset");
            }
        }

        /// <summary>
        /// Prompt for a card swipe
        /// </summary>
        /// <param name="cardData">Communication Info for Swipe</param>
        /// <returns>Response Code on success or failure</returns>
        public override ResponseCodes PromptCardSwipe(SecureCardData cardData)
        {
            if (cardData == null)
            {
                return ResponseCodes.Failure;
            }

            cardData.Clear();
            ClearReceivedData();
            ResponseCodes responseCode;

            // Must loop until we get a proper response
            while (true)
            {
                // Send command to prompt Card Swipe
                var command = new Cpx.PromptCardCommand();

                if (!command.Initialize() || !SendBufferAndPurge(command.GetBuffer()))
                {
                    return ResponseCodes.Failure;
                }

                // Wait for a response
                var msg = WaitForSinglePacket(60000);

                if (!SensitiveString.IsNullOrWhitespace(msg) && msg.Length >= 4)
                {
                    // A reply of exactly four characters holds no status detail. Only "67.5" ends
                    // the prompt, as a timeout; any other four-character reply re-sends the
                    // prompt.
                    if (msg.Length == 4)
                    {
                        if (msg.Equals("67.5"))
                        {
                            // Cancel
                            ClearReceivedData();
                            SetToIdlePrompt(false);
                            return ResponseCodes.TimeOut;
                        }

                        continue;
                    }

                    // Key code "0D" in the reply means the swipe was cancelled on the pad. It is
                    // tested before the single-character status checks so that it is not read as
                    // status '0'.
                    if (msg.Substring(3, 2).Equals("0D"))
                    {
                        // Cancel
                        ClearReceivedData();
                        SetToIdlePrompt(false);
                        return ResponseCodes.Cancelled;
                    }

                    CardSwipeAttempted = true;

                    // Statuses '1', '5' and '9' end the swipe as a failure. Statuses '6', '7' and
                    // '8' show "try again" and prompt once more.
                    if (msg.Substring(3, 1).Equals("1") || msg.Substring(3, 1).Equals("5") || msg.Substring(3, 1).Equals("9"))
                    {
                        // Failed
                        SetToIdlePrompt(false);
                        return ResponseCodes.Failure;
                    }

                    if (msg.Substring(3, 1).Equals("6") || msg.Substring(3, 1).Equals("7") || msg.Substring(3, 1).Equals("8"))
                    {
                        // Continue Loop - prompt again
                        Beep();
                        DisplayBilingualMessage(MessageUtilities.Messages.TryAgain);
                        // The "try again" message stays on screen for UserReadTime (3 seconds)
                        // before the swipe is prompted again.
                        Thread.Sleep(UserReadTime);

                        continue;
                    }

                    // Only status "00" carries track data. Any other two-character status
                    // re-prompts without showing a message.
                    if (!msg.Substring(3, 2).Equals("00"))
                    {
                        continue;
                    }

                    // Read Card Data
                    var track1 = new SensitiveString();
                    var track1Length = 0;
                    // After the five-character header, each track is a two-digit length followed
                    // by that many characters, track 1 first. Example: "05ABCDE03XYZ" gives track
                    // 1 "ABCDE" and track 2 "XYZ". A length of "00" trims to empty and leaves that
                    // track out.
                    msg = msg.Substring(5, msg.Length - 5);
                    var track1LengthString = msg.Substring(0, 2).TrimStart("0".ToCharArray());

                    if (!track1LengthString.Equals(string.Empty))
                    {
                        if (!track1LengthString.TryParseInt32(out track1Length))
                        {
                            // Failed parse
                            return ResponseCodes.Failure;
                        }

                        track1 = msg.Substring(2, track1Length);
                    }

                    // The second length field sits right after track 1, so its offset depends on
                    // track1Length parsed above.
                    track1LengthString = msg.Substring(2 + track1Length, 2).TrimStart("0".ToCharArray());
                    var track2Length = 0;
                    var track2 = new SensitiveString();

                    if (!track1LengthString.Equals(string.Empty))
                    {
                        if (!track1LengthString.TryParseInt32(out track2Length))
                        {
                            // Failed parse
                            return ResponseCodes.Failure;
                        }

                        track2 = msg.Substring(2 + track1Length + 2, track2Length);
                    }

                    // Create full track data
                    var trackData = new SensitiveString();

                    // Track 1 is wrapped with '%' and '?', and track 2 with ';' and '?'. The two
                    // are then concatenated in that order for ParseTrackData.
                    if (track1Length > 0)
                    {
                        // build full track data
                        if (!track1.StartsWith("%"))
                        {
                            trackData.Append("%");
                            trackData.Append(track1);
                        }
                        else
                        {
                            trackData = (SensitiveString)track1.Clone();
                        }

                        if (!trackData.EndsWith("?"))
                        {
                            trackData.Append("?");
                        }
                    }

                    if (track2Length > 0)
                    {
                        // build full track data
                        // A track 2 that already begins with ';' is appended as it is.
                        if (!track2.StartsWith(";"))
                        {
                            trackData.Append(";");
                        }
                        trackData.Append(track2);

                        if (!trackData.EndsWith("?"))
                        {
                            trackData.Append("?");
                        }
                    }

                    // Set the track 2 data in the card data object
                    if (cardData.ParseTrackData(trackData) == CardDataParseResult.Success)
                    {
                        cardData.CardEntryMethod = CardEntryMethods.Swiped;
                        responseCode = ResponseCodes.Success;
                        break;
                    }

                    // Failed
                    responseCode = ResponseCodes.Failure;
                    break;
                }

                // A null or empty reply (no packet within 60 seconds) ends the swipe as a timeout.
                // Whitespace-only or short replies fall through to the PC-cancel check and loop
                // again.
                if (SensitiveString.IsNullOrEmpty(msg))
                {
                    // No data returned
                    ClearReceivedData();
                    SetToIdlePrompt(false);
                    responseCode = ResponseCodes.TimeOut;
                    break;
                }

                // Only a PC-side cancel breaks out of the loop here. Otherwise the prompt is sent
                // again.
                if (PcCancelled())
                {
                    responseCode = ResponseCodes.PcCancelled;
                    break;
                }
            }

            // The pad is always returned to the welcome screen, on success and on failure.
            SetToIdlePrompt(false);
            return responseCode;
        }

        /// <summary>
        /// Prompt tip for a credit transaction.
        /// </summary>
        /// <param name="language">Language to prompt in.</param>
        /// <param name="amount">String representation of transaction amount.</param>
        /// <param name="tipAmount">Requested tip amount</param>
        /// <returns>Response Code</returns>
        public override ResponseCodes PromptTip(Languages language, string amount, out int tipAmount)
        {
            return PromptTip(language, amount, out tipAmount, true);
        }

        /// <summary>
        /// Does device support other functionalities
        /// </summary>
        /// <param name="feature">Feature to support</param>
        /// <returns>Whether it's supported</returns>
        public override bool SupportsFeature(Features feature)
        {
            switch (feature)
            {
                case Features.CommMethodSerial:
                case Features.DeviceMid:
                case Features.DebitPin:
                case Features.Swipe:
                case Features.PromptDebitCredit:
                case Features.CanadianDebit:
                case Features.CanadianDebitPin:
                case Features.AdvisePrinterDown:
                case Features.MacData:
                case Features.DisplayResponse:
                case Features.InitIdlePrompt:
                case Features.ResponseValidation:
                case Features.Init:
                case Features.Close:
                case Features.PromptTipEx:
                case Features.DeviceSerialNumber:
                case Features.TestDevice:
                case Features.ConfirmAmount:
                case Features.AllDevices:
                case Features.PinPad2Devices:
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Handles Canadian Debit operations that need to interact with the bank through the Pin Pad.
        /// </summary>
        /// <param name="operation">Operation to perform</param>
        /// <param name="language">Preferred language for user messages</param>
        /// <param name="value1">initial value that depends on the operation to be performed</param>
        /// <param name="value2">second value that depends on the operation to be performed</param>
        /// <returns>Response Code</returns>
        public override ResponseCodes CanadianDebitOperation(CanadianDebitOperations operation, Languages language, string value1, string value2)
        {
            var responseCode = ResponseCodes.Failure;

            // Any language other than English or French falls back to English.
            if (language != Languages.English && language != Languages.French)
            {
                language = Languages.English;
            }

            // Idle prompt
            if (operation == CanadianDebitOperations.IdlePrompt)
            {
                if (SetToIdlePrompt(false))
                {
                    responseCode = ResponseCodes.Success;
                }
                else
                {
                    responseCode = ResponseCodes.Failure;
                }
            }
            else if (operation == CanadianDebitOperations.DisplayBankResponse)
            {
                // Display Bank Response. value1 = BankRespCode; value2 = IsoRespCode
                responseCode = DisplayBankResponse(language, value1, value2);

                // After a bank response is shown, the pad goes back to idle with a reset. A failed
                // idle turns a success into a failure.
                if (responseCode == ResponseCodes.Success && !SetToIdlePrompt())
                {
                    responseCode = ResponseCodes.Failure;
                }
            }
            else if (operation == CanadianDebitOperations.PrinterDown)
            {
                responseCode = NotifyPrinterDown(language);
            }
            else if (operation == CanadianDebitOperations.DisplayMessage)
            {
                // Display message.  value1 = text message id1, value2 = text message id2
                responseCode = DisplayCanadianDebitMessage(language, value1, value2);
            }

            return responseCode;
        }

        /// <summary>
        /// Gets Canadian Debit Mac data
        /// </summary>
        /// <param name="mid">Merchant id from ISO definition.</param>
        /// <param name="transactionType">Transaction Type</param>
        /// <param name="amount">Transaction amount.</param>
        /// <param name="accountType">Select Account for a debit transaction (chequing or saving).</param>
        /// <param name="posSequenceNo">POS sequence number</param>
        /// <param name="cardData">Track Data object</param>
        /// <param name="macData">Mac Data</param>
        /// <returns>Response Code</returns>
        public override ResponseCodes GetCanadianDebitMacData(string mid, TransactionTypes transactionType, string amount, BankAccountTypes accountType, string posSequenceNo, SecureCardData cardData, out string macData)
        {
            try
            {
                Log.LogMessage("Waiting for MAC Data");
                string deviceMid;
                GetDeviceMid(out deviceMid);

                // Compute data to MAC
                var dataToMac = CanadianUtility.ComputeRequestDataToMac(SupportsFeature(Features.Emv),
                                                                        transactionType,
                                                                        amount,
                                                                        accountType,
                                                                        posSequenceNo,
                                                                        SecureCardDataInternalValueUtility.GetValue(InternalDataTypeToReturn.Track2, cardData),
                                                                        deviceMid);

                var buffer = new SensitiveString();
                buffer.Append('\u0002');
                buffer.Append("64.");
                buffer.Append("0");
                buffer.Append("1");
                // The request is built as: command "64.", two flag characters, sixteen spaces, and
                // then the data to MAC.
                buffer.Append(string.Empty.PadLeft(16, ' '));
                buffer.Append(dataToMac);
                buffer.Append('\u0003');
                SendSensitiveString(buffer);

                var retMsg = WaitForSinglePacket(2000);

                if (!SensitiveString.IsNullOrWhitespace(retMsg))
                {
                    var status = retMsg.Substring(3, 1);
                    Log.LogMessage("MAC Data received");

                    if (status.Equals("0"))
                    {
                        // On status '0', the eight characters after the status are the MAC.
                        macData = retMsg.Substring(4, 8).ToString();

                        return ResponseCodes.Success;
                    }
                }
                else
                {
                    macData = string.Empty;
                    return ResponseCodes.Cancelled;
                }

                macData = string.Empty;
                return ResponseCodes.Failure;
            }
            catch (Exception ex)
            {
                macData = string.Empty;
                Log.LogMessage("Exception in CpxDevice.GetCanadianDebitMacData: " + ex.Message);

                return ResponseCodes.Failure;
            }
        }

        /// <summary>
        /// Gets Canadian Debit serial Number
        /// </summary>
        /// <param name="serialNo">Returns the serial number obtained</param>
        /// <returns>Response Code</returns>
        public override ResponseCodes GetCanadianDebitSerialNo(out string serialNo)
        {
            Log.LogMessage("Waiting for serial no");
            SendNonSensitiveString("\u000251.S\u0003");
            var result = WaitForSinglePacket();

            if (!SensitiveString.IsNullOrWhitespace(result))
            {
                var status = result.Substring(3, 1);
                Log.LogMessage("SerialNo received");

                if (status.Equals("0"))
                {
                    // On status '0', the serial number is the sixteen characters after the status.
                    serialNo = result.Substring(4, 16).ToString();

                    return ResponseCodes.Success;
                }
            }
            else
            {
                serialNo = string.Empty;
                return ResponseCodes.Cancelled;
            }

            serialNo = string.Empty;
            return ResponseCodes.Failure;
        }

        /// <summary>
        /// Attempts to obtain device MID.
        /// </summary>
        /// <param name="retMid">out - Device MID number</param>
        /// <returns>Response Code.</returns>
        public override ResponseCodes GetDeviceMid(out string retMid)
        {
            retMid = MyDeviceSettings.Mid;
            return ResponseCodes.Success;
        }

        /// <summary>
        /// Gets device Credit MID
        /// </summary>
        /// <param name="mid">MID number</param>
        /// <returns>Response code</returns>
        public override ResponseCodes GetDeviceCreditMid(out string mid)
        {
            mid = MyDeviceSettings.CreditMid;
            return ResponseCodes.Success;
        }

        /// <summary>
        /// Gets Canadian Debit Response Validation
        /// </summary>
        /// <param name="language">Preferred language</param>
        /// <param name="macValue">Mac value</param>
        /// <param name="balanceEncryption">Balance Encryption - Not used</param>
        /// <param name="fieldKey">Field key</param>
        /// <param name="pinKey">Pin key</param>
        /// <param name="macKey">Mac key</param>
        /// <param name="isoResponseCode">ISO Response Code</param>
        /// <param name="bankResponseCode">Bank Response Code</param>
        /// <param name="balance">Balance - not used</param>
        /// <param name="serialNo">Serial number</param>
        /// <param name="transactionDate">Transaction Data</param>
        /// <param name="transactionTime">Transaction Time</param>
        /// <param name="transactionType">Transaction Type</param>
        /// <param name="approvalCode">Approval Code</param>
        /// <param name="posSequenceNo">POS sequence number</param>
        /// <param name="macResult">MAC Validation Result</param>
        /// <param name="newFieldKey">Whether field key is new</param>
        /// <param name="newPinKey">Whether pin key is new</param>
        /// <param name="newMacKey">Whether mac key is new</param>
        /// <returns>Response Code</returns>
        public override ResponseCodes GetCanadianDebitResponseValidation(Languages language, string macValue, string balanceEncryption, string fieldKey, string pinKey, string macKey, string isoResponseCode, string bankResponseCode, string balance, string serialNo, string transactionDate, string transactionTime, TransactionTypes transactionType, string approvalCode, string posSequenceNo, out MacValidationResults macResult, bool newFieldKey = false, bool newPinKey = false, bool newMacKey = false)
        {
            StandardMethodEnter(MethodBase.GetCurrentMethod().Name);

            macResult = MacValidationResults.MacDidNotVerify;

            try
            {
                // Obtain Device MID
                string deviceMid;
                GetDeviceMid(out deviceMid);

                // Compute data to mac
                var dataToMac = CanadianUtility.ComputeResponseDataToMac(SupportsFeature(Features.Emv),
                                                                         transactionType,
                                                                         transactionDate,
                                                                         transactionTime,
                                                                         bankResponseCode,
                                                                         approvalCode,
                                                                         macKey,
                                                                         fieldKey,
                                                                         pinKey,
                                                                         posSequenceNo,
                                                                         deviceMid,
                                                                         newFieldKey,
                                                                         newPinKey,
                                                                         newMacKey);

                // New session keys are loaded before any MAC check, so the check below runs
                // against the keys from this response. A KeyChange always loads both keys.
                if ((transactionType == TransactionTypes.KeyChange || newMacKey) && SetKey(Keys.MacSession, macKey) != ResponseCodes.Success)
                {
                    return ResponseCodes.Failure;
                }

                if ((transactionType == TransactionTypes.KeyChange || newPinKey) && SetKey(Keys.PinSession, pinKey) != ResponseCodes.Success)
                {
                    return ResponseCodes.Failure;
                }

                // Special case for key changes - we don't send it a mac to verify
                if (transactionType == TransactionTypes.KeyChange)
                {
                    return ResponseCodes.Success;
                }

                // Send mac to the device for verification
                var buffer = new SensitiveString();
                buffer.Append('\u0002');
                buffer.Append("66.");
                buffer.Append("0");
                buffer.Append("1");
                // The request is built as: command "66.", two flag characters, sixteen '0'
                // characters, the received MAC, and then the data the device must MAC.
                buffer.Append("0000000000000000");
                buffer.Append(macValue);
                buffer.Append(dataToMac);
                buffer.Append('\u0003');
                SendSensitiveString(buffer);
                // The device has only 1 second to answer. An empty reply is a failure, not a MAC
                // failure.
                var msg = WaitForSinglePacket(1000);

                if (SensitiveString.IsNullOrEmpty(msg))
                {
                    return ResponseCodes.Failure;
                }

                // Only status "00" validates the MAC. Any other reply returns MacFailure and
                // leaves macResult at MacFailed.
                if (msg.Substring(3, 2).Equals("00"))
                {
                    macResult = MacValidationResults.Success;
                    return ResponseCodes.Success;
                }

                return ResponseCodes.MacFailure;
            }
            catch (Exception ex)
            {
                Log.LogException(ex);
                return ResponseCodes.Failure;
            }
            finally
            {
                StandardMethodExit(MethodBase.GetCurrentMethod().Name);
            }
        }

        /// <summary>
        /// Prompt for a Canadian Debit pin. 
        /// </summary>
        /// <param name="cardData">Credential containing secure track data.</param>
        /// <param name="amount">Transaction amount.</param>
        /// <param name="language">Language to prompt in.</param>
        /// <param name="transactionType">Transaction type.</param>
        /// <param name="tipSupport">Tip adjustment support code.</param>
        /// <param name="pinBlock">Ouput - generated pinblock.</param>
        /// <param name="bankAccountType">Output - bank account selected by customer.</param>
        /// <param name="serialNo">Output - device serial number.</param>
        /// <param name="tipAmount">Requested tip amount</param>
        /// <returns>Response code</returns>
        public override ResponseCodes PromptCanadianDebitPin(SecureCardData cardData, string amount, Languages language, TransactionTypes transactionType, int tipSupport, out string pinBlock, out BankAccountTypes bankAccountType, out string serialNo, out int tipAmount)
        {
            pinBlock = null;
            bankAccountType = BankAccountTypes.Unknown;
            serialNo = null;
            tipAmount = 0;

            try
            {
                if (string.IsNullOrWhiteSpace(amount))
                {
                    return ResponseCodes.Cancelled;
                }

                int amountCents;

                // The amount is turned into cents by removing the dot. Example: "12.34" gives
                // 1234. This assumes exactly two decimals, so "12.5" would give 125.
                if (!int.TryParse(amount.Replace(".", string.Empty), out amountCents))
                {
                    return ResponseCodes.Failure;
                }

                // Only debit transaction types are accepted. Any other type fails before anything
                // is shown on the pad.
                switch (transactionType)
                {
                    case TransactionTypes.DebitPurchase:
                    case TransactionTypes.DebitPurchaseCorrection:
                    case TransactionTypes.DebitRefund:
                    case TransactionTypes.DebitRefundCorrection:
                    case TransactionTypes.DebitPurchaseVoid:
                    case TransactionTypes.DebitRefundVoid:
                        break;
                    default:
                        return ResponseCodes.Failure;
                }

                bool yesOrNo;
                ResponseCodes responseCode;

                // Confirm amount
                if (!AmountConfirmed)
                {
                    // Check for tip
                    if ((tipSupport == 1) && (transactionType == TransactionTypes.DebitPurchase))
                    {
                        // Process tip prompt
                        responseCode = PromptTip(language, amount, out tipAmount, false);
                        if (responseCode != ResponseCodes.Success)
                        {
                            return responseCode;
                        }
                    }
                    else
                    {
                        responseCode = ConfirmAmount(language, transactionType, amountCents, out yesOrNo);
                        if (responseCode != ResponseCodes.Success)
                        {
                            return responseCode;
                        }

                        if (!yesOrNo)
                        {
                            return ResponseCodes.Cancelled;
                        }
                    }
                }

                // Prompt for Account
                responseCode = SelectAccount(language, out bankAccountType);

                if (responseCode != ResponseCodes.Success)
                {
                    return responseCode;
                }

                // Prompt for pin
                responseCode = PromptPin(language, SecureCardDataInternalValueUtility.GetValue(InternalDataTypeToReturn.Track2, cardData), out pinBlock);

                // "Please wait" is shown whatever the PIN result. The serial number is read only
                // after a successful PIN entry.
                DisplayMessage(MessageUtilities.GetGenericMessage(MessageUtilities.Messages.PleaseWait, language));

                if (responseCode == ResponseCodes.Success)
                {
                    // Get Serial No
                    responseCode = GetCanadianDebitSerialNo(out serialNo);
                }

                return responseCode;
            }
            catch (Exception ex)
            {
                Log.LogException(ex);
                return ResponseCodes.Failure;
            }
            finally
            {
                // The pad always goes back to idle with a reset, including after early returns and
                // exceptions.
                SetToIdlePrompt();
            }
        }

        /// <summary>
        /// Prompt for Debit or Credit type of Card.
        /// </summary>
        /// <param name="cardType">Card Type Output</param>
        /// <returns>Response Code</returns>
        public override ResponseCodes PromptDebitOrCredit(out CardTypes cardType)
        {
            cardType = CardTypes.Credit;
            var command = new Cpx.DisplayMessageCommand();

            try
            {
                string keyPressed;

                do
                {
                    // Send command to prompt for debit or credit
                    if (!command.Initialize(Cpx.DisplayMessageCommand.PromptMode.FunctionKey, string.Empty, string.Empty, string.Empty, "CREDIT     DEBIT".PadRight(16, ' ')) || !SendBufferAndPurge(command.GetBuffer()))
                    {
                        return ResponseCodes.Failure;
                    }

                    // Wait for a response
                    var msg = WaitForSinglePacket(UserPromptWaitTime);

                    // If no reply arrives and the PC requested the cancel, the pad is also reset
                    // before PcCancelled is returned.
                    if (SensitiveString.IsNullOrWhitespace(msg))
                    {
                        if (PcCancelled())
                        {
                            Reset();
                            return ResponseCodes.PcCancelled;
                        }

                        return ResponseCodes.Cancelled;
                    }

                    if (msg.Length < 5)
                    {
                        return ResponseCodes.Failure;
                    }

                    // Key "0A" is the left function key and "0C" the right one, matching the label
                    // order on the fourth display line. The prompt is repeated until one of those
                    // or "0D"/"@A" (cancel) is pressed.
                    keyPressed = msg.Substring(3, 2).ToString();

                    if (keyPressed == "0A")
                    {
                        cardType = CardTypes.Credit;
                        return ResponseCodes.Success;
                    }

                    if (keyPressed == "0C")
                    {
                        cardType = CardTypes.Debit;
                        return ResponseCodes.Success;
                    }
                }
                while (keyPressed != "0D" && keyPressed != "@A");

                return ResponseCodes.Cancelled;
            }
            finally
            {
                SetToIdlePrompt();
            }
        }

        /// <summary>
        /// Confirm transaction amount.
        /// </summary>
        /// <param name="language">Language to display in.</param>
        /// <param name="transactionType">Transaction type.</param>
        /// <param name="amount">Amount in cents.</param>
        /// <param name="yesOrNo">User response to issue.</param>
        /// <returns>Response code.</returns>
        public override ResponseCodes ConfirmAmount(Languages language, TransactionTypes transactionType, int amount, out bool yesOrNo)
        {
            if (AmountConfirmed)
            {
                yesOrNo = true;
                return ResponseCodes.Success;
            }

            string msg;

            if (transactionType == TransactionTypes.DebitRefund || transactionType == TransactionTypes.CreditRefund)
            {
                msg = MessageUtilities.GetGenericMessage(MessageUtilities.Messages.Refund, language);
            }
            else if (transactionType == TransactionTypes.DebitPurchaseVoid || transactionType == TransactionTypes.DebitRefundVoid)
            {
                msg = MessageUtilities.GetGenericMessage(MessageUtilities.Messages.Void, language);
            }
            else
            {
                msg = MessageUtilities.GetGenericMessage(MessageUtilities.Messages.Purchase, language);
            }

            // The amount is in cents. Example: 1234 is shown as "$12.34 - OK ?".
            var responseCode = PromptYesNo(out yesOrNo, msg, string.Format("{0:$0.00}", amount / 100F) + " - OK ?");

            // A "yes" is remembered, so later confirmations for this device instance return true
            // without prompting. This method never clears the flag.
            AmountConfirmed = yesOrNo;

            return responseCode;
        }

        /// <summary>
        /// Displays a bilingual message
        /// </summary>
        /// <param name="msg">Message to display</param>
        /// <returns>Response Code</returns>
        protected ResponseCodes DisplayBilingualMessage(MessageUtilities.Messages msg)
        {
            return DisplayMessage(MessageUtilities.GetGenericMessage(msg, Languages.English), MessageUtilities.GetGenericMessage(msg, Languages.French));
        }

        /// <summary>
        /// Displays a bilingual message
        /// </summary>
        /// <param name="msg">Message 1 to display</param>
        /// <param name="msg2">Message 2 to display.</param>
        /// <returns>Response Code</returns>
        protected ResponseCodes DisplayBilingualMessage(MessageUtilities.Messages msg, MessageUtilities.Messages msg2)
        {
            return DisplayMessage(MessageUtilities.GetGenericMessage(msg, Languages.English), MessageUtilities.GetGenericMessage(msg2, Languages.English), MessageUtilities.GetGenericMessage(msg, Languages.French), MessageUtilities.GetGenericMessage(msg2, Languages.French));
        }

        /// <summary>
        /// Displays a message.
        /// </summary>
        /// <param name="line1">Display line 1</param>
        /// <param name="line2">Display line 2</param>
        /// <param name="line3">Display line 3</param>
        /// <param name="line4">Display line 4</param>
        /// <returns>Response Code</returns>
        protected ResponseCodes DisplayMessage(string line1, string line2 = null, string line3 = null, string line4 = null)
        {
            // The 300 ms pause gives the pad time to draw the message before the next command is
            // sent.
            var responseCode = DisplayPrompt(CpxCommands.DisplayMessageCommand.PromptMode.None, line1, line2, line3, line4);

            // small delay
            Thread.Sleep(300);

            return responseCode;
        }

        /// <summary>
        /// Display prompt.
        /// </summary>
        /// <param name="mode">Prompt mode - very important for effect.</param>
        /// <param name="line1">Display line 1</param>
        /// <param name="line2">Display line 2</param>
        /// <param name="line3">Display line 3</param>
        /// <param name="line4">Display line 4</param>
        /// <returns>Response Code</returns>
        protected ResponseCodes DisplayPrompt(CpxCommands.DisplayMessageCommand.PromptMode mode, string line1, string line2 = null, string line3 = null, string line4 = null)
        {
            var command = new Cpx.DisplayMessageCommand();

            if (command.Initialize(mode, line1, line2, line3, line4) && SendBufferAndPurge(command.GetBuffer()))
            {
                return ResponseCodes.Success;
            }

            return ResponseCodes.Failure;
        }

        /// <summary>
        /// Prompt for YES or NO
        /// </summary>
        /// <param name="yesOrNo">Yes or no selection returned</param>
        /// <param name="line1">Line 1</param>
        /// <param name="line2">Line 2 Optional</param>
        /// <param name="line3">Line 3 Optional</param>
        /// <param name="line4">Line 4 Optional</param>
        /// <returns>Response Code on Success or Failure.</returns>
        protected ResponseCodes PromptYesNo(out bool yesOrNo, string line1, string line2 = null, string line3 = null, string line4 = null)
        {
            yesOrNo = false;
            var command = new Cpx.DisplayMessageCommand();
            SensitiveString keyPressed;

            do
            {
                // Send command to prompt for yes or no
                if (!command.Initialize(Cpx.DisplayMessageCommand.PromptMode.FunctionKey, line1, line2, line3, line4) || !SendBufferAndPurge(command.GetBuffer()))
                {
                    return ResponseCodes.Failure;
                }

                // Wait for a response
                var msg = WaitForSinglePacket(UserPromptWaitTime);

                if (SensitiveString.IsNullOrWhitespace(msg))
                {
                    return ResponseCodes.Cancelled;
                }

                // Function key "0F" means yes and "@P" means cancel. The prompt repeats until one
                // of those keys or "0D" (no) is pressed.
                keyPressed = msg.Substring(3, 2);

                if (keyPressed.Equals("@P"))
                {
                    // Cancel
                    return ResponseCodes.Cancelled;
                }

                if (keyPressed.Equals("0F"))
                {
                    // Yes
                    yesOrNo = true;
                    return ResponseCodes.Success;
                }
            }
            while (!keyPressed.Equals("0D"));

            // NO
            return ResponseCodes.Success;
        }

        /// <summary>
        /// Select bank account type for a Debit Card.
        /// </summary>
        /// <param name="language">Language to display in.</param>
        /// <param name="accountType">Account selected for debit transaction.</param>
        /// <returns>Response Code</returns>
        protected ResponseCodes SelectAccount(Languages language, out BankAccountTypes accountType)
        {
            accountType = BankAccountTypes.Checking;
            var command = new Cpx.DisplayMessageCommand();
            string keyPressed;

            do
            {
                // Send command to prompt for account
                if (!command.Initialize(Cpx.DisplayMessageCommand.PromptMode.FunctionKey, string.Empty, MessageUtilities.GetGenericMessage(MessageUtilities.Messages.SelectAccount, language).PadRight(16, ' '), string.Empty, "CHQ       SAV/EP".PadRight(16, ' ')) || !SendBufferAndPurge(command.GetBuffer()))
                {
                    return ResponseCodes.Failure;
                }

                // Wait for a response
                var msg = WaitForSinglePacket(UserPromptWaitTime);

                if (SensitiveString.IsNullOrWhitespace(msg))
                {
                    return ResponseCodes.Cancelled;
                }

                if (msg.Length < 5)
                {
                    return ResponseCodes.Failure;
                }

                // "0A" selects the left label CHQ and "0C" the right label SAV/EP. "0D" or "@A"
                // cancels. Any other key shows the prompt again.
                keyPressed = msg.Substring(3, 2).ToString();

                if (keyPressed == "0A")
                {
                    accountType = BankAccountTypes.Checking;
                    return ResponseCodes.Success;
                }

                if (keyPressed == "0C")
                {
                    accountType = BankAccountTypes.Savings;
                    return ResponseCodes.Success;
                }
            }
            while (keyPressed != "0D" && keyPressed != "@A");

            return ResponseCodes.Cancelled;
        }

        /// <summary>
        /// Gets the port settings for CPX devices.
        /// </summary>
        protected override void GetPortSettings()
        {
            PortName = GetPort();
            // The device link is 7 data bits, even parity, one stop bit, at 9600 baud.
            DataBits = 7;
            Parity = Parity.Even;
            StopBits = StopBits.One;
            Baud = 9600;
        }

        /// <summary>
        /// Sets the pin pad to its idle state.
        /// </summary>
        /// <param name="needToReset">Whether Reset() call is required</param>
        /// <returns>True for success and false otherwise.</returns>
        protected override bool SetToIdlePrompt(bool needToReset = true)
        {
            Log.LogDebug("Entering Method CpxDevice.SetToIdlePrompt");

            try
            {
                // Reset is always run first here, whatever the value of needToReset.
                if (Reset() != ResponseCodes.Success)
                {
                    Log.LogMessage("Failed to Reset in SetToIdlePrompt");
                    return false;
                }

                // Process any events that are queued up
                CrossPlatformUtilities.ApplicationDoEvents();
                // The 1 ms sleep after draining events yields the thread before the welcome
                // message is sent.
                Thread.Sleep(1);

                return DisplayBilingualMessage(MessageUtilities.Messages.Welcome) == ResponseCodes.Success;
            }
            catch (Exception ex)
            {
                Log.LogException(ex);
                return false;
            }
            finally
            {
                Log.LogDebug("Leaving Method CpxDevice.SetToIdlePrompt");
            }
        }

        /// <summary>
        /// Sends a cancel command.
        /// </summary>
        /// <returns>Response Code on Success/Failure</returns>
        protected ResponseCodes SendCancel()
        {
            // The cancel counts as a success when the send itself succeeds. No reply is awaited.
            if (SendNonSensitiveString("\u000250.\u0003", true))
            {
                return ResponseCodes.Success;
            }

            return ResponseCodes.Failure;
        }

        /// <summary>
        /// Registers a prompt.
        /// </summary>
        /// <param name="prompt">Prompt to register.</param>
        /// <param name="promptIndex">Prompt Index</param>
        /// <param name="mac">Mac for prompt</param>
        /// <returns>Response Code</returns>
        protected ResponseCodes RegisterPrompt(string prompt, string promptIndex, string mac)
        {
            SendNonSensitiveString("\u000256." + promptIndex + prompt + mac + "\u0003");

            // Registering a prompt succeeds only if the reply is exactly "56.0"; no reply fails.
            if (WaitForSinglePacket()?.Equals("56.0") == true)
            {
                return ResponseCodes.Success;
            }

            return ResponseCodes.Failure;
        }

        /// <summary>
        /// Displays Canadian debit message.
        /// </summary>
        /// <param name="language">Language preference.</param>
        /// <param name="msgId1">Message ID 1.</param>
        /// <param name="msgId2">Message ID 2.</param>
        /// <returns>Response Code</returns>
        private ResponseCodes DisplayCanadianDebitMessage(Languages language, string msgId1, string msgId2)
        {
            MessageUtilities.Messages msg1, msg2;
            int msgNumber;

            // Validate these first!
            if (!string.IsNullOrEmpty(msgId1) && msgId1.All(char.IsDigit) && int.TryParse(msgId1, out msgNumber))
            {
                msg1 = (MessageUtilities.Messages)msgNumber;
            }
            else
            {
                msg1 = MessageUtilities.Messages.Unknown;
            }

            if (!string.IsNullOrEmpty(msgId2) && msgId2.All(char.IsDigit) && int.TryParse(msgId2, out msgNumber))
            {
                msg2 = (MessageUtilities.Messages)msgNumber;
            }
            else
            {
                msg2 = MessageUtilities.Messages.Unknown;
            }

            return DisplayMessage(MessageUtilities.GetGenericMessage(msg1, language), MessageUtilities.GetGenericMessage(msg2, language));
        }

        /// <summary>
        /// Display Bank Response.
        /// </summary>
        /// <param name="language">Language to prompt in.</param>
        /// <param name="bankRespCode">Bank Response.</param>
        /// <param name="isoRespCode">ISO Response</param>
        /// <returns>Response Code</returns>
        private ResponseCodes DisplayBankResponse(Languages language, string bankRespCode, string isoRespCode)
        {
            // Bank response
            string tmpEnMessage;
            string tmpFrMessage;
            // The bank code is left-padded with zeros to 3 characters and the ISO code to 2 before
            // lookup. Example: "5" becomes "005". A null code would throw here.
            PinPadBaseClass.GetBankMessages(bankRespCode.PadLeft(3, '0'), isoRespCode.PadLeft(2, '0'), (int)language, out tmpEnMessage, out tmpFrMessage);

            var returnCode = DisplayMessage(tmpEnMessage, tmpFrMessage);

            if (returnCode == ResponseCodes.Success)
            {
                // A successfully displayed bank response is held on screen for 5 seconds before
                // returning.
                Thread.Sleep(5000);
            }

            return returnCode;
        }

        /// <summary>
        /// Notifies that printer is down
        /// </summary>
        /// <param name="language">Selected language</param>
        /// <returns>Response Code</returns>
        private ResponseCodes NotifyPrinterDown(Languages language)
        {
            string tmpEnMessage;
            string tmpFrMessage;
            PinPadBaseClass.GetReceiptUnavailableMessage(language, out tmpEnMessage, out tmpFrMessage);

            try
            {
                // "Yes" on the printer-down prompt means go on without a receipt. "No" is reported
                // as Cancelled.
                var responseCode = PromptYesNo(out bool yesOrNo, tmpEnMessage, tmpFrMessage);

                if (responseCode == ResponseCodes.Success)
                {
                    if (yesOrNo)
                    {
                        return ResponseCodes.Success;
                    }

                    return ResponseCodes.Cancelled;
                }

                return responseCode;
            }
            catch (Exception ex)
            {
                Log.LogException(ex, false);
                return ResponseCodes.Failure;
            }
            finally
            {
                SetToIdlePrompt(false);
            }
        }

        /// <summary>
        /// Determines if a key is loaded in the reader.
        /// </summary>
        /// <param name="key">Key to check.</param>
        /// <param name="loaded">True if loaded/False if not.</param>
        /// <returns>True or False.</returns>
        private ResponseCodes KeyIsLoaded(Keys key, out bool loaded)
        {
            loaded = false;

            SendNonSensitiveString("\u000253." + (int)key + "\u0003");
            var result = WaitForSinglePacket();

            if (SensitiveString.IsNullOrWhitespace(result))
            {
                return ResponseCodes.Failure;
            }

            // Status '0' means the key is loaded. Any other non-empty reply is still Success, with
            // loaded left false.
            if (result.Substring(3, 1).Equals("0"))
            {
                loaded = true;
            }

            return ResponseCodes.Success;
        }

        /// <summary>
        /// Sets a key.
        /// </summary>
        /// <param name="key">Key ID</param>
        /// <param name="value">Key Value</param>
        /// <returns>Response code</returns>
        private ResponseCodes SetKey(Keys key, string value)
        {
            string keyType;

            switch (key)
            {
                case Keys.PinSession:
                    keyType = "0";
                    break;

                case Keys.MacSession:
                    keyType = "1";
                    break;

                default:
                    return ResponseCodes.Failure;
            }

            // The key command is "40.", then the key type ('0' for PIN session, '1' for MAC
            // session), the character '4', the key value, and 18 zeros. Only PinSession and
            // MacSession can be set.
            SendNonSensitiveString("\u000240." + keyType + "4" + value + "000000000000000000\u0003", true);
            var result = WaitForSinglePacket();

            if (SensitiveString.IsNullOrEmpty(result))
            {
                return ResponseCodes.Failure;
            }

            if (!result.Substring(3, 1).Equals("0"))
            {
                return ResponseCodes.Failure;
            }

            return ResponseCodes.Success;
        }

        /// <summary>
        /// Display all keys on the device.
        /// </summary>
        /// <returns>Key Information</returns>
        private string GetAllKeys()
        {
            var sb = new StringBuilder();

            GetKey(sb, "Pin Master", "0");
            GetKey(sb, "Message Master", "1");
            GetKey(sb, "Mac Master", "2");
            GetKey(sb, "Pin Session", "3");
            GetKey(sb, "Message Session", "4");
            GetKey(sb, "MAC Session", "5");
            GetKey(sb, "DTK", "K");
            GetKey(sb, "KCMAC", "M");
            GetKey(sb, "PEFMK", "P");
            GetKey(sb, "KTK", "T");

            return sb.ToString();
        }

        /// <summary>
        /// Gets a specific key.
        /// </summary>
        /// <param name="sb">String Builder to append to.</param>
        /// <param name="name">Name of key</param>
        /// <param name="indicator">Key ID</param>
        private void GetKey(StringBuilder sb, string name, string indicator)
        {
            SendNonSensitiveString("\u000253." + indicator + "\u0003");
            var result = WaitForSinglePacket();

            sb.Append(name + " ");

            // Status '0' appends the first eight characters of key data and status '2' appends "No
            // Key Loaded". Any other status leaves the name without a line ending.
            if (result.Substring(3, 1).Equals("0"))
            {
                sb.AppendLine(result.Substring(4, 8).ToString());
            }

            if (result.Substring(3, 1).Equals("2"))
            {
                sb.AppendLine("No Key Loaded");
            }
        }

        /// <summary>
        /// Prompt for a pin.
        /// </summary>
        /// <param name="language">Language to prompt in.</param>
        /// <param name="track2">Encrypted Track 2 data.</param>
        /// <param name="pinBlock">Returned encryption pin block.</param>
        /// <returns>Response code for success or failure</returns>
        private ResponseCodes PromptPin(Languages language, SensitiveString track2, out string pinBlock)
        {
            var blob = track2;

            pinBlock = null;

            // A track not starting with ';' gets the start sentinel, and one not ending in '?'
            // gets the end sentinel, before it is parsed for the PAN.
            if (blob.IndexOf(';') != 0)
            {
                blob.Prepend(";");
            }

            if (blob.IndexOf('?') != blob.Length - 1)
            {
                blob += "?";
            }

            // Get PAN
            SensitiveString pan;

            var cardData = new SecureCardData((string)null);

            // The PAN is parsed from the track2 value as it was passed in, not from blob.
            if (cardData.ParseTrackData(track2) == CardDataParseResult.Success)
            {
                pan = SecureCardDataInternalValueUtility.GetValue(InternalDataTypeToReturn.CcNumber, cardData);
            }
            else
            {
                return ResponseCodes.Failure;
            }

            if (pan == null || pan.Length < 13)
            {
                return ResponseCodes.Failure;
            }

            // The twelve PAN digits just left of the last digit are taken, skipping the final
            // check digit, then left-padded to 16. Example: a 16-digit PAN yields its digits 4 to
            // 15 behind four zeros. A PAN shorter than 13 digits is refused above, because 12
            // digits plus the one skipped would leave nothing in front of them.
            var rightSidePan = pan.Substring(pan.Length - 12 - 1, 12).PadLeft(16, '0');
            SensitiveString pass;

            // Send pin
            while (true)
            {
                var buffer = new SensitiveString();
                buffer.Append('\u0002');
                buffer.Append("69.");
                buffer.Append("0");
                buffer.Append("4");
                buffer.Append("0");
                buffer.Append(rightSidePan);
                buffer.Append("S");
                buffer.Append("0000000000000000");
                buffer.Append("XXXX");
                buffer.Append("1");
                buffer.Append("2");
                buffer.Append("FF");
                buffer.Append(MessageUtilities.GetGenericMessage(MessageUtilities.Messages.EnterPin, language));
                buffer.Append('\u001C');
                buffer.Append('\u0003');
                SendSensitiveString(buffer, true);

                // An empty reply within UserPromptWaitTime is treated as the customer cancelling.
                pass = WaitForSinglePacket(UserPromptWaitTime);

                if (SensitiveString.IsNullOrWhitespace(pass))
                {
                    // Cancel
                    return ResponseCodes.Cancelled;
                }

                // Status '0' means the PIN was entered; the 16-character pin block starts at
                // offset 6 of the reply.
                if (pass.Substring(3, 1).Equals("0"))
                {
                    pinBlock = pass.Substring(6, 16).ToString();
                    return ResponseCodes.Success;
                }

                // Only status '4' repeats the PIN prompt, after a beep. Any other non-success
                // status leaves the loop and is mapped below.
                if (!pass.Substring(3, 1).Equals("4"))
                {
                    break;
                }

                Beep();
            }

            // Status '3' is reported as a cancel. Every other status is a failure.
            if (pass.Substring(3, 1).Equals("3"))
            {
                // Cancel
                return ResponseCodes.Cancelled;
            }

            return ResponseCodes.Failure;
        }

        /// <summary>
        /// Short beep
        /// </summary>
        protected void Beep()
        {
            SendNonSensitiveString("\u00025B.35\u0003");
        }

        /// <summary>
        /// Prompt for tip amount.
        /// </summary>
        /// <param name="language">Language to prompt in.</param>
        /// <param name="amount">Amount in string form.</param>
        /// <param name="tipAmount">Output - tip amount user entered.</param>
        /// <param name="displayIdlePrompt">Whether idle prompt needs to be shown</param>
        /// <returns>Response code</returns>
        protected ResponseCodes PromptTip(Languages language, string amount, out int tipAmount, bool displayIdlePrompt)
        {
            tipAmount = 0;

            try
            {
                int amountCents;

                // The amount uses the same dot-removal cents conversion as the PIN flow, and is
                // confirmed as a credit purchase.
                if (string.IsNullOrWhiteSpace(amount) || !int.TryParse(amount.Replace(".", string.Empty), out amountCents))
                {
                    return ResponseCodes.Failure;
                }

                bool yesOrNo;
                var responseCode = ConfirmAmount(language, TransactionTypes.CreditPurchase, amountCents, out yesOrNo);

                if (responseCode != ResponseCodes.Success)
                {
                    return responseCode;
                }

                if (!yesOrNo)
                {
                    return ResponseCodes.Cancelled;
                }

                // Prompt for tip
                responseCode = PromptYesNo(out yesOrNo, MessageUtilities.GetGenericMessage(MessageUtilities.Messages.PromptAddTip, language), null);
                if (responseCode != ResponseCodes.Success)
                {
                    return responseCode;
                }

                if (!yesOrNo)
                {
                    return ResponseCodes.Success;
                }

                var totalAmt = amountCents;

                CpxCommands.DisplayPromptCommand command;
                string tmpLanguage;
                SensitiveString msg;

                do
                {
                    command = new CpxCommands.DisplayPromptCommand();
                    tmpLanguage = "00";

                    if (language == Languages.French)
                    {
                        tmpLanguage = "01";
                    }

                    if (!command.Initialize(CpxCommands.DisplayPromptCommand.PromptMode.TipAmount, MessageUtilities.GetGenericMessage(MessageUtilities.Messages.TipAmount, language), tmpLanguage, "10") || !SendBufferAndPurge(command.GetBuffer()))
                    {
                        return ResponseCodes.Failure;
                    }

                    // Wait for a response
                    msg = WaitForSinglePacket(UserPromptWaitTime);

                    if (SensitiveString.IsNullOrWhitespace(msg))
                    {
                        // Cancel
                        return ResponseCodes.Cancelled;
                    }
                }
                while (msg.Substring(3, 1).Equals("6"));

                if (msg.Substring(3, 1).Equals("0"))
                {
                    // Get the tip amount the user entered.
                    var tipEntered = msg.Substring(4, 2).TrimStart("0".ToCharArray());

                    if (SensitiveString.IsNullOrWhitespace(tipEntered))
                    {
                        tipAmount = 0;
                    }
                    else
                    {
                        int tipLength;

                        if (tipEntered.TryParseInt32(out tipLength))
                        {
                            // If the tip digits fail to parse, tipAmount keeps the default the
                            // parse leaves, and the total is computed from that.
                            msg.Substring(6, tipLength).TryParseInt32(out tipAmount);
                        }
                    }

                    totalAmt = amountCents + tipAmount;
                }
                else if (msg.Substring(3, 1).Equals("4"))
                {
                    // No Tip
                    tipAmount = 0;
                }
                else
                {
                    return ResponseCodes.Failure;
                }

                // Confirm Amount
                responseCode = PromptYesNo(out yesOrNo, MessageUtilities.GetGenericMessage(MessageUtilities.Messages.TotalAmount, language), string.Format("{0:$0.00}", totalAmt / 100F) + " - OK ?");

                if (responseCode != ResponseCodes.Success)
                {
                    return responseCode;
                }

                // Declining the final total cancels the whole transaction.
                return !yesOrNo ? ResponseCodes.Cancelled : ResponseCodes.Success;
            }
            catch (Exception ex)
            {
                Log.LogException(ex);
                return ResponseCodes.Failure;
            }
            finally
            {
                // The idle prompt is shown only when the caller asks for it.
                // PromptCanadianDebitPin passes false because it shows the idle prompt itself.
                if (displayIdlePrompt)
                {
                    SetToIdlePrompt(false);
                }
            }
        }
    }
}
