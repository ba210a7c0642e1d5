/*
 * Drives a serial PIN pad through a framed text protocol. Each command is an STX character (char
 * 2), a command code such as S00 or S70, a payload whose fields are separated by FS (char 28), and
 * an ETX character (char 3), sent through the base class's SendNonSensitiveString or
 * SendSensitiveString. The reply is then read with WaitForSinglePacket or WaitForRawPacket and
 * decoded from a two-character status plus fields at fixed offsets. Most prompt methods end by
 * calling HidePcForm and then SetToIdlePrompt, which resets the device with S00 and then sends
 * S01. PromptCanadianDebitPin can run a tip prompt before its PIN command, and both merchant IDs
 * are read from the device settings rather than asked of the device.
 */
using System;
using System.IO.Ports;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Common.Utilities.Utilities;
using VelraLio.Hardware.PinPad.Helper;
using Common.Utilities.Security.Data;
using Utility = VelraLio.Hardware.PinPad.Helper.Utility;

namespace VelraLio.Hardware.PinPad.Devices.Serial.Verifone.Vx
{
    /// <summary>
    /// Shared command set for this family of serial PIN pads; subclasses inherit the framing, reply
    /// parsing and feature list defined here.
    /// </summary>
    internal abstract class VxDevice : SerialDevice
    {
        #region SerialDevice Overrides
        /// <summary>
        /// Port name comes from GetPort, while the line format is fixed at 8 data bits, no parity,
        /// one stop bit and 9600 baud.
        /// </summary>
        protected override void GetPortSettings()
        {
            //**********************************************************************
            // Note: Your COM port hardware settings MUST match these settings.
            //**********************************************************************

            PortName = GetPort();
            DataBits = 8;
            Parity = Parity.None;
            StopBits = StopBits.One;
            Baud = 9600;
        }

        /*****************************************************************************/
        #endregion

        /*****************************************************************************/
        #region Public Interfaces
        /*****************************************************************************/

        public override ResponseCodes TestDevice()
        {
            // The out values are only needed to satisfy PromptCanadianDebitPin's signature and are
            // discarded; the test result is just the returned response code.
            string tempResponseHex, tempStr;
            BankAccountTypes tempBankAccountTypes;
            int tip;
            // The test card's track 2 is produced at run time by BasicXOrDecrypt from a fixed hex
            // string held in a SensitiveString.
            var cardData1 = new SecureCardData((string)null)
            {
                Track2 = Utility.BasicXOrDecrypt(new SensitiveString("5507000B5743526A5F64721D11751500576A13146E54730670656772581C5B1E66625F55665F50"))
            };

            // Passing tip support 1 with DebitPurchase means the device first shows the S21 tip
            // prompt and then the S70 PIN prompt for an amount of 1.00 in English.
            return PromptCanadianDebitPin(cardData1, "1.00", Languages.English, TransactionTypes.DebitPurchase, 1,
                    out tempResponseHex, out tempBankAccountTypes, out tempStr, out tip);
        }

        public override ResponseCodes Reset()
        {
            // Buffered bytes are discarded first so that a late reply to an earlier command is not
            // read as the reply to the next one.
            ClearReceivedData();
            Thread.Sleep(1000);
            // The outcome depends only on whether the S00 frame was sent; no reply is awaited.
            return SendNonSensitiveString((char) 2 + "S00" + (char) 3, false)
                   ? ResponseCodes.Success
                   : ResponseCodes.Failure;
        }

        /*****************************************************************************/
        protected override bool SetToIdlePrompt(bool needToReset = true)
        {
            // Reset runs on every call; if it fails, the failure is logged and S01 is never sent,
            // so the caller gets false.
            if (Reset() != ResponseCodes.Success)
            {
                Utility.Log.LogMessage("Failed to Reset in SetToIdlePrompt");
                return false;
            }
            // Pumping the Windows message queue keeps the UI responsive between the reset and the
            // idle command.
            Application.DoEvents();
            Thread.Sleep(1);
            
            // S01 is sent after the reset, and the result is only whether that send succeeded.
            return SendNonSensitiveString((char) 2 + "S01" + (char) 3, false);
        }
        /*****************************************************************************/
        #endregion

        /*****************************************************************************/
        #region Prompt & Display
        /*****************************************************************************/
        public override ResponseCodes PromptCardSwipe(SecureCardData cardData)
        {
            // A null card object fails before anything is sent to the device.
            if (cardData == null)
            {
                return ResponseCodes.Failure;
            }

            // Clearing first means any return other than Success leaves the card object empty,
            // because only ParseTrackData below fills it.
            cardData.Clear();
            var res = ResponseCodes.Failure;
            
            ClearReceivedData();

            // S20000 starts the swipe prompt; if the send fails, the form is hidden and the device
            // returned to idle before Failure is reported.
            if (!SendNonSensitiveString((char) 2 + "S20000" + (char) 3, false))
            {
                HidePcForm();
                SetToIdlePrompt();
                return ResponseCodes.Failure;
            }
            
            Application.DoEvents();
            // A null reply is classed further down as Cancelled when PcCancelled reports a PC-side
            // cancel, and as Failure otherwise.
            var result = WaitForSinglePacket(0);

            if (result != null)
            {
                // Status 03 means the user cancelled on the device.
                if (result.StartsWith("03"))
                {
                    HidePcForm();
                    SetToIdlePrompt();
                    return ResponseCodes.Cancelled;
                }
                // A valid swipe reply must start with status 00 and end with the character 0;
                // anything else is a failure.
                if (!result.StartsWith("00") || !result.EndsWith("0"))
                {
                    HidePcForm();
                    SetToIdlePrompt();
                    return ResponseCodes.Failure;
                }

                // Strips the two status characters and the final character, so "00ABC0" (length 6)
                // becomes Substring(2, 3) = "ABC", the track text handed to ParseTrackData.
                result = result.Substring(2, result.Length - 3);

                // If the track cannot be parsed, res stays Failure even though the device reported
                // 00.
                if (cardData.ParseTrackData(result, false) == CardDataParseResult.Success)
                {
                    res = ResponseCodes.Success;
                }
            }
            else if(PcCancelled())
            {
                res = ResponseCodes.Cancelled;
            }

            HidePcForm();
            SetToIdlePrompt();
            return res;
        }

        public override ResponseCodes PromptTip(Languages language, string amount, out int tipAmount)
        {
            tipAmount = 0;
            string result;
            var purchase = "PURCHASE";
            SensitiveString response;
            int lng;

            // French selects the label ACHAT and language digit 1; every other language uses
            // PURCHASE and 0.
            if (language == Languages.French)
            {
                purchase = "ACHAT";
                lng = 1;
            }
            else
            {
                lng = 0;
            }

            // Normalises the amount to two decimals, so "12.5" becomes "12.50"; decimal.Parse uses
            // the current culture and throws FormatException on text that is not a number.
            var purAmount = decimal.Parse(amount).ToString("0.00");

            // For English and 12.50 this produces STX followed by "S21012.50".
            var tipPrompt = (char)2 + "S21" + lng + purAmount + "";
            if (!SendNonSensitiveString(tipPrompt, false))
            {
                // A failed send is reported as Cancelled when PcCancelled is true and as Failure
                // otherwise; both paths return the device to idle.
                if (PcCancelled())
                {
                    HidePcForm();
                    SetToIdlePrompt();
                    return ResponseCodes.Cancelled;
                }
                HidePcForm();
                SetToIdlePrompt();
                return ResponseCodes.Failure;
            }

            response = WaitForSinglePacket(UserPromptWaitTime);

            if (!SensitiveString.IsNullOrWhitespace(response))
            {
                // Status 03 is a device-side cancel; any other status except 00 is a failure.
                if (response.Substring(0, 2).Equals("03"))
                {
                    HidePcForm();
                    SetToIdlePrompt();
                    return ResponseCodes.Cancelled;
                }
                if (!response.Substring(0, 2).Equals("00"))
                {
                    HidePcForm();
                    SetToIdlePrompt();
                    return ResponseCodes.Failure;
                }
                
                // Drops the two status characters and the last two characters, leaving the tip in
                // cents: "00250xx" (length 7) gives Substring(2, 3) = "250". int.Parse throws on a
                // non-numeric remainder.
                result = response.Substring(2, response.Length - 4).ToString();
                tipAmount = int.Parse(result);
                // The cents tip is converted to currency and added, so 12.50 with a tip of 250
                // gives a total of 15.00.
                purAmount = (decimal.Parse(purAmount) + decimal.Parse(result) / 100.0m).ToString("0.00");

                // S11 shows the label and the new total separated by FS, for example ACHAT, then
                // FS, then "15.00 - OK".
                var botSpacePrompt = (char) 2 + "S11" + purchase + (char) 28 + purAmount + " - OK" +
                                     (char) 3;
                if (!SendNonSensitiveString(botSpacePrompt, false))
                {
                    HidePcForm();
                    SetToIdlePrompt();
                    return ResponseCodes.Failure;
                }

                response = WaitForSinglePacket(UserPromptWaitTime);
                if (!SensitiveString.IsNullOrWhitespace(response))
                {
                    // In this second reply the status is read at offset 3 rather than 0; 02 is
                    // taken as cancel and 00 as failure, and any other code falls through to
                    // Success.
                    if (response.Substring(3, 2).Equals("02"))
                    {
                        HidePcForm();
                        SetToIdlePrompt();
                        return ResponseCodes.Cancelled;
                    }
                    if (response.Substring(3, 2).Equals("00"))
                    {
                        HidePcForm();
                        SetToIdlePrompt();
                        return ResponseCodes.Failure;
                    }
                }
                else
                {
                    // No reply to the total confirmation counts as a cancel.
                    HidePcForm();
                    SetToIdlePrompt();
                    return ResponseCodes.Cancelled;
                }
            }
            else
            {
                // A missing or blank tip reply is also treated as a cancel rather than a failure.
                HidePcForm();
                SetToIdlePrompt();
                return ResponseCodes.Cancelled;
            }
            
            // tipAmount still holds the cents value parsed above when Success is returned.
            HidePcForm();
            SetToIdlePrompt();
            return ResponseCodes.Success;
        }

        /*****************************************************************************/
        #endregion

        /*****************************************************************************/
        #region supported features
        /*****************************************************************************/
        public override bool SupportsFeature(Features feature)
        {
            // Only the features listed here report true. Features.Emv is not among them, so as
            // written the MAC helpers below receive false for their EMV flag unless a subclass
            // overrides this method.
            switch (feature)
            {
                case Features.CommMethodSerial:
                case Features.DeviceMid:
                case Features.DebitPin:
                case Features.Swipe:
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
                case Features.CountryCanada:
                case Features.DeviceCreditMid:
                case Features.TestDevice:
                case Features.AllDevices:
                case Features.LegacyDevices:
                case Features.PinPad1Devices:
                    return true;
                default:
                    return false;
            }
        }
        /*****************************************************************************/
        #endregion
        
        /*****************************************************************************/
        #region VX Specific Features
        /*****************************************************************************/

        private ResponseCodes DisplayMessage(Languages language, string msgId1, string msgId2)
        {
            Helper.MessageUtilities.Messages id1;
            // An id made only of digits is cast straight to the Messages enum, even if no member
            // has that value; other text maps to Unknown. An empty id passes All vacuously, so
            // int.Parse then throws, and a digit string too large for an int throws
            // OverflowException.
            if (msgId1.All(char.IsDigit))
            {
                id1 = (Helper.MessageUtilities.Messages) int.Parse(msgId1);
            }
            else
            {
                id1 = Helper.MessageUtilities.Messages.Unknown;
            }

            Helper.MessageUtilities.Messages id2;
            if (msgId2.All(char.IsDigit))
            {
                id2 = (Helper.MessageUtilities.Messages) int.Parse(msgId2);
            }
            else
            {
                id2 = Helper.MessageUtilities.Messages.Unknown;
            }

            // S14 carries the two localised generic messages separated by FS; only the send result
            // decides the outcome, and no reply is read.
            if (SendNonSensitiveString(string.Format("{0}S14{1}{2}{3}{4}", (char) 2,
                Helper.MessageUtilities.GetGenericMessage(id1, language), (char) 28,
                Helper.MessageUtilities.GetGenericMessage(id2, language),
                (char) 3), false))
            {
                return ResponseCodes.Success;
            }

            return ResponseCodes.Failure;
        }

        /*****************************************************************************/

        private ResponseCodes DisplayBankResponse(Languages language, string bankRespCode, string isoRespCode)
        {
            string message1;
            string message2;
            // Codes are left-padded to the widths GetBankMessages is called with, so bank code "5"
            // becomes "005" and ISO code "5" becomes "05"; longer codes pass through unchanged.
            PinPadBaseClass.GetBankMessages(bankRespCode.PadLeft(3, '0'), isoRespCode.PadLeft(2, '0'), (int) language,
                out message1, out message2);

            // S09 displays the two looked-up lines separated by FS; no reply is awaited.
            if (SendNonSensitiveString((char) 2 + "S09" + message1 + (char) 28 + message2 + (char) 3, false))
            {
                return ResponseCodes.Success;
            }

            return ResponseCodes.Failure;
        }

        /*****************************************************************************/

        private ResponseCodes NotifyPrinterDown(Languages language)
        {
            // The language goes out as its enum integer, and the send result is ignored, so a
            // failed send simply ends in an empty wait.
            SendNonSensitiveString((char) 2 + "S10" + (int) language + (char) 3, false);

            SensitiveString responseHexStr;
            var resp = WaitForSinglePacket(60000);

            if (resp != null)
            {
                // Only the two-character status is kept from the reply.
                responseHexStr = resp.Substring(0, 2);
            }
            else
            {
                // A missing reply becomes an empty string, so the check below fails and the method
                // reports Cancelled.
                responseHexStr = new SensitiveString();
            }

            // The device is returned to idle before the status is evaluated, whatever the outcome.
            SetToIdlePrompt();

            // Only status 00 counts as success; every other status, and no reply at all, is
            // reported as Cancelled rather than Failure.
            if (responseHexStr.Equals("00"))
                return ResponseCodes.Success;
            return ResponseCodes.Cancelled;
        }

        /*****************************************************************************/

        protected string TranDebitMid()
        {
            // The debit MID comes from the configured device settings, not from the pad.
            return MyDeviceSettings.Mid;
        }

        /*****************************************************************************/

        protected string TranDebitCreditMid()
        {
            return MyDeviceSettings.CreditMid;
        }

        /*****************************************************************************/

        public override ResponseCodes PromptCanadianDebitPin(SecureCardData cardData, string amount,
            Languages language, TransactionTypes transactionType,int tipSupport, out string pinBlock,
            out BankAccountTypes bankAccountType, out string serialNo, out int tipAmount)
        {
            // The finally block hides the form and restores the idle prompt on every exit,
            // including the early returns and exceptions; branches that already call them
            // therefore run them again.
            try
            {
                // All out parameters are assigned before any check, so every early return leaves
                // them at empty, Unknown or zero.
                tipAmount = 0;
                pinBlock = serialNo = "";
                bankAccountType = BankAccountTypes.Unknown;
                var res = ResponseCodes.Failure;
                if (language == Languages.Unknown)
                    language = Languages.English;

                // Track 2 is required because the card number sent in S70 is taken from it.
                if (cardData == null || !cardData.HasTrack2Data())
                {
                    return ResponseCodes.Failure;
                }

                string purAmount;
                SensitiveString response;
                var trackData = SecureCardDataInternalValueUtility.GetValue(InternalDataTypeToReturn.Track2, cardData);
                if (trackData.IndexOf(';') != 0)
                {
                    trackData.Prepend(";");
                }
                // Appends the end sentinel when '?' is not the last character, so the scratch
                // parse below sees a complete track 2 string.
                if (trackData.IndexOf('?') != trackData.Length - 1)
                {
                    trackData += "?";
                }
                SensitiveString Track2data;
                // A scratch card object is parsed only to pull out the card number (CcNumber),
                // which is what the S70 frame carries instead of the full track.
                var cardData1 = new SecureCardData((string)null);
                if (cardData1.ParseTrackData(trackData, false) == CardDataParseResult.Success)
                {
                    Track2data = SecureCardDataInternalValueUtility.GetValue(InternalDataTypeToReturn.CcNumber, cardData1);
                }
                else
                {
                    return ResponseCodes.Failure;
                }

                // The tip prompt runs only when tip support is positive and the transaction is a
                // debit purchase; refunds and corrections skip straight to the PIN prompt.
                if (tipSupport > 0 && transactionType == TransactionTypes.DebitPurchase)
                {
                    // Unlike PromptTip, the amount is sent exactly as the caller passed it,
                    // without reformatting.
                    var tipPrompt = (char)2 + "S21" + (int)language + amount + "";
                    if (!SendNonSensitiveString(tipPrompt, false))
                    {
                        HidePcForm();
                        SetToIdlePrompt();
                        return res;
                    }

                    response = WaitForSinglePacket(UserPromptWaitTime);
                    if (response != null)
                    {
                        if (!response.Substring(0, 2).Equals("00"))
                        {
                            HidePcForm();
                            SetToIdlePrompt();
                            return ResponseCodes.Failure;
                        }

                        // As in PromptTip, the two status characters and the last two characters
                        // are removed, leaving the tip in cents; a non-numeric tip returns
                        // Failure.
                        response = response.Substring(2, response.Length - 4);
                        if (!response.TryParseInt32(out tipAmount))
                        {
                            return ResponseCodes.Failure;
                        }
                        // Works in cents and converts back, so amount "10.00" with a tip of 150
                        // gives 1000 + 150 = 1150, then 11.50.
                        var val = decimal.Parse(amount) * 100 + tipAmount;
                        val = val / 100.0m;
                        purAmount = val.ToString("0.00");
                    }
                    else
                    {
                        HidePcForm();
                        SetToIdlePrompt();
                        return ResponseCodes.Cancelled;
                    }
                }
                else
                {
                    // Without a tip the amount is only normalised, for example "7" becomes "7.00".
                    purAmount = decimal.Parse(amount).ToString("0.00");
                }

                // The S70 frame holds the language digit, the transaction type as an integer, the
                // amount, FS, the card number, a trailing FS and ETX. It is built in a
                // SensitiveString and sent with SendSensitiveString.
                var strPromptCmd = new SensitiveString();
                strPromptCmd.Append((char)2);
                strPromptCmd.Append("S70");
                strPromptCmd.Append(Common.Utilities.Utilities.StringUtilities.ToInternalString((int)language));
                strPromptCmd.Append(Common.Utilities.Utilities.StringUtilities.ToInternalString((int)transactionType));
                strPromptCmd.Append(purAmount);
                strPromptCmd.Append((char)28);
                strPromptCmd.Append(Track2data);
                strPromptCmd.Append((char)28);
                strPromptCmd.Append((char)3);
                                
                if (!SendSensitiveString(strPromptCmd, false))
                {
                    return ResponseCodes.Failure;
                }

                // A missing reply leaves res at Failure.
                response = WaitForSinglePacket(UserPromptWaitTime);

                if (response != null)
                {
                    var val = response.Substring(0, 2).ToString();

                    // Both 03 and 04 are reported as a cancel; any other status except 00 is a
                    // failure.
                    if (val == "03" || val == "04")
                    {
                        return ResponseCodes.Cancelled;
                    }
                    if (val != "00")
                    {
                        return ResponseCodes.Failure;
                    }

                    val = response.Substring(2, 1).ToString();

                    if (val == "A" || val == "1") // A is PINpad2000 and 1 is VX 520
                    {
                        bankAccountType = BankAccountTypes.Checking;
                    }
                    else
                    {
                        // Any account character other than the two listed is taken as savings.
                        bankAccountType = BankAccountTypes.Savings;
                    }
                    // The PIN block is the 16 characters at offset 11 and the serial number the 9
                    // characters at offset 27, so a successful reply must be at least 36
                    // characters long.
                    pinBlock = response.Substring(11, 16).ToString();
                    serialNo = response.Substring(27, 9).ToString();
                    res = ResponseCodes.Success;
                }

                return res;
            }
            catch (Exception ex)
            {
                // Any exception is logged and turned into Failure, and the out values are reset so
                // no partial PIN block or serial number escapes.
                Utility.Log.LogMessage("Exception in VXDevice.PromptCanadianDebitPin: " + ex.Message);
                pinBlock = string.Empty;
                bankAccountType = BankAccountTypes.Unknown;
                serialNo = string.Empty;
                tipAmount = 0;
                return ResponseCodes.Failure;
            }
            finally
            {
                HidePcForm();
                SetToIdlePrompt();
            }
        }

        /*****************************************************************************/

        public override ResponseCodes CanadianDebitOperation(CanadianDebitOperations operation, Languages language,
            string value1, string value2)
        {
            var resp = ResponseCodes.Failure;

            // Only English and French are passed on to the device; every other language falls back
            // to English.
            if (language != Languages.English && language != Languages.French)
            {
                language = Languages.English;
            }

            // The operation is dispatched to the matching helper; an operation not handled here
            // returns the initial Failure.
            if (operation == CanadianDebitOperations.IdlePrompt)
            {
                if (SetToIdlePrompt())
                {
                    resp = ResponseCodes.Success;
                }
                else
                {
                    resp = ResponseCodes.Failure;
                }

            }
            else if (operation == CanadianDebitOperations.DisplayBankResponse)
            {
                resp = DisplayBankResponse(language, value1, value2);
            }
            else if (operation == CanadianDebitOperations.PrinterDown)
            {
                resp = NotifyPrinterDown(language);
            }

            else if (operation == CanadianDebitOperations.DisplayMessage)
            {
                resp = DisplayMessage(language, value1, value2);
            }

            return resp;
        }

        /*****************************************************************************/

        public override ResponseCodes GetCanadianDebitResponseValidation(Languages language, string macValue,
            string balanceEncryption, string fieldKey, string pinKey, string macKey, string isoResponseCode,
            string bankResponseCode, string balance, string serialNo, string transactionDate, string transactionTime,
            TransactionTypes transactionType, string approvalCode, string posSequenceNo, out MacValidationResults macResult, bool newFieldKey = false, bool newPinKey = false, bool newMacKey = false)
        {
            //	Debit MID of tran
            string midStr;
            // The MID used in the MAC data is the configured debit MID, not a value read from the
            // pad.
            GetDeviceMid(out midStr);

            //  Compute hash of pin, mac, and field keys
            var macDataToHash = Helper.CanadianUtility.ComputeResponseDataToMac(SupportsFeature(Features.Emv), transactionType, transactionDate,
                transactionTime, bankResponseCode, approvalCode, macKey, fieldKey, pinKey, posSequenceNo, midStr, newFieldKey, newPinKey, newMacKey);

            if (language == Languages.Unknown)
                language = Languages.English;

            //	Send Response validation request
            var cmdStr = new SensitiveString();
            cmdStr.Append((char) 2);
            cmdStr.Append("S71");
            cmdStr.Append(Common.Utilities.Utilities.StringUtilities.ToInternalString((int) language));
            cmdStr.Append(macValue);
            cmdStr.Append((char) 28);
            cmdStr.Append(balanceEncryption);
            cmdStr.Append((char) 28);
            cmdStr.Append(fieldKey);
            cmdStr.Append((char) 28);
            cmdStr.Append(pinKey);
            cmdStr.Append((char) 28);
            cmdStr.Append(macKey);
            cmdStr.Append((char) 28);
            cmdStr.Append(isoResponseCode);
            cmdStr.Append((char) 28);
            cmdStr.Append(bankResponseCode);
            cmdStr.Append((char) 28);
            cmdStr.Append(macDataToHash);
            cmdStr.Append((char) 3);

            // The send result is ignored; a failed send shows up as an empty reply and therefore
            // as a communication error.
            SendSensitiveString(cmdStr, true);
            Utility.Log.LogMessage("Waiting for Validation response");
            var response = WaitForSinglePacket(5000);

            string macValResultStr;
            // Only the two-character status is used; a null or empty reply becomes "", which is
            // told apart below.
            if (!SensitiveString.IsNullOrEmpty(response))
            {
                macValResultStr = response.Substring(0, 2).ToString();
            }
            else
            {
                macValResultStr = "";
            }

            Utility.Log.LogMessage("Validation response received");
            // Every non-00 outcome, including no reply, is logged with a timestamp and the
            // received status.
            if (macValResultStr != "00")
            {
                Utility.Log.LogMessage(DateTime.Now.ToString("MM-dd-yy HH:mm:ss") + "     CA Debit Response Validation Failed!    ");
                Utility.Log.LogMessage("     SND = S71");
                Utility.Log.LogMessage("     RCV = " + macValResultStr);
                Utility.Log.LogMessage("");
            }

            // Device status codes map to validation results; any unlisted code, and the empty
            // string, map to Unsuccessful.
            switch (macValResultStr)
            {
                case "00": macResult = MacValidationResults.Success; break;
                case "01":
                    macResult = MacValidationResults.Unsuccessful;
                    break;
                case "05": macResult = MacValidationResults.WrongPrefix; break;
                case "07": macResult = MacValidationResults.MacDidNotVerify; break;
                case "09": macResult = MacValidationResults.NoMacBlock; break;
                case "11": macResult = MacValidationResults.BadKey; break;
                case "14": macResult = MacValidationResults.MasterKeyLoadFailed; break;
                case "16": macResult = MacValidationResults.WorkingKeyLoadFailed; break;
                case "21": macResult = MacValidationResults.CannotCalculateMac; break;
                case "23": macResult = MacValidationResults.InvalidFieldLength; break;
                case "98": macResult = MacValidationResults.CannotRevertWorkingKeys; break;
                default:
                    macResult = MacValidationResults.Unsuccessful;
                    break;
            }

            if (macValResultStr == "00")
            {
                Utility.Log.LogMessage("Validation Successful");
                return ResponseCodes.Success;
            }
            // An empty status means no reply arrived and is reported as CommunicationError; any
            // other non-00 status is a plain Failure.
            if (string.IsNullOrEmpty(macValResultStr))
            {
                Utility.Log.LogMessage("Communication Error");
                return ResponseCodes.CommunicationError;
            }
            return ResponseCodes.Failure;
        }


        /*****************************************************************************/

        public override ResponseCodes GetCanadianDebitMacData(string mid, TransactionTypes transactionType, string amount,
            BankAccountTypes accountType, string posSequenceNo, SecureCardData cardData, out string macData)
        {
            try
            {
                macData = "";

                Utility.Log.LogMessage("Waiting for MAC Data");

                string midStr;
                GetDeviceMid(out midStr);
                // The request MAC data is built from the transaction fields, the full track 2 of
                // the card and the configured debit MID returned by GetDeviceMid.
                var macDataToHash = Helper.CanadianUtility.ComputeRequestDataToMac(SupportsFeature(Features.Emv), transactionType, amount, accountType,
                    posSequenceNo, SecureCardDataInternalValueUtility.GetValue(InternalDataTypeToReturn.Track2, cardData), midStr);
                
                var cmdStr = new SensitiveString();
                cmdStr.Append((char) 2);
                // S66 asks the device to compute a MAC over that data.
                cmdStr.Append("S66");
                cmdStr.Append(macDataToHash);
                cmdStr.Append((char) 3);
                SendSensitiveString(cmdStr, true);

                // This exchange waits only 1000, far less than the user-prompt waits, because no
                // user input is involved.
                var response = WaitForSinglePacket(1000);

                if (!SensitiveString.IsNullOrWhitespace(response))
                {
                    var respValue = response.Substring(0, 2).ToString();

                    Utility.Log.LogMessage("MAC Data received");
                    // macData is filled from the 8 characters after the status even when the
                    // status is not 00, in which case the method still returns Failure with that
                    // value set.
                    macData = response.Substring(2, 8).ToString();

                    if (respValue == "00")
                    {
                        return ResponseCodes.Success;
                    }
                }

                return ResponseCodes.Failure;
            }
            catch (Exception ex)
            {
                // Exceptions, for example from a reply too short for the 8-character MAC, are
                // logged and leave macData empty.
                macData = string.Empty;
                Utility.Log.LogMessage("Exception in VxDevice.GetCanadianDebitMacData: " + ex.Message);
                return ResponseCodes.Failure;
            }
        }

        /*****************************************************************************/
        public override ResponseCodes GetCanadianDebitSerialNo(out string serialNo)
        {
            Utility.Log.LogMessage("Waiting for serial no");
            // S95 requests device information; the send result is ignored and only the reply is
            // checked.
            SendNonSensitiveString((char) 2 + "S95" + (char) 3, true);

            var response = WaitForSinglePacket(1000);

            if (response != null)
            {
                var responseHex = response.Substring(0, 2);

                Utility.Log.LogMessage("SerialNo received");
                if (responseHex.Equals("00"))
                {
                    // The serial number is the 9 characters at offset 46 of a 00 reply.
                    serialNo = response.Substring(46, 9).ToString();
                    return ResponseCodes.Success;
                }
            }

            // No reply or any non-00 status leaves serialNo empty.
            serialNo = "";
            return ResponseCodes.Failure;
        }
        /*****************************************************************************/
        #endregion

        public override ResponseCodes GetDeviceMid(out string retMid)
        {
            // The MID is read from settings, so this never fails.
            retMid = TranDebitMid();
            return ResponseCodes.Success;
        }

        public override ResponseCodes GetDeviceCreditMid(out string retMid)
        {
            retMid = TranDebitCreditMid();
            return ResponseCodes.Success;
        }

        protected ResponseCodes DisplayCanadianCombinedPrompt(TransactionTypes tranType, Languages language,
            SensitiveString accountNumber, int amount, bool confirmAmount, bool selectAccount,
            bool enterPin, bool tipEntry, bool confirmTotalAmount,
                out string pinBlock, out BankAccountTypes bankAccountType, out string serialNo, out int tipAmount)
        {
            var language1 = "0";
            string key, tran;
            var flags = "";
            SensitiveString response;

            serialNo = pinBlock = "";
            bankAccountType = BankAccountTypes.Unknown;
            tipAmount = 0;

            // At least one step must be requested; otherwise the method fails before anything is
            // sent.
            if (!confirmAmount && !selectAccount && !enterPin && !tipEntry && !confirmTotalAmount)
            {
                return ResponseCodes.Failure;
            }

            // Step codes are appended in a fixed order, whatever the parameter order:
            // confirmAmount, selectAccount and enterPin give "010203", while tipEntry with
            // enterPin gives "0503".
            if (confirmAmount)
                flags = flags + "01";
            if (tipEntry)
                flags = flags + "05";
            if (confirmTotalAmount)
                flags = flags + "07";
            if (selectAccount)
                flags = flags + "02";
            if (enterPin)
                flags = flags + "03";

            // Only the four debit transaction types have a code; any other type fails before
            // anything is sent.
            if (tranType == TransactionTypes.DebitPurchase) tran = "0";
            else if (tranType == TransactionTypes.DebitRefund) tran = "1";
            else if (tranType == TransactionTypes.DebitPurchaseCorrection) tran = "3";
            else if (tranType == TransactionTypes.DebitRefundCorrection) tran = "4";
            else return ResponseCodes.Failure;

            if (language == Languages.French)
            {
                language1 = "1";
            }

            // The S23 frame holds the language, transaction code, step flags, the amount as an
            // integer, the account number and four fixed trailing fields, all separated by FS, and
            // then ETX.
            var cmdSensitive = new SensitiveString();
            cmdSensitive.Append((char)2);
            cmdSensitive.Append("S23");
            cmdSensitive.Append(language1);
            cmdSensitive.Append((char)28);
            cmdSensitive.Append(tran);
            cmdSensitive.Append((char)28);
            cmdSensitive.Append(flags);
            cmdSensitive.Append((char)28);
            cmdSensitive.Append(Common.Utilities.Utilities.StringUtilities.ToInternalString(amount));
            cmdSensitive.Append((char)28);
            cmdSensitive.Append(accountNumber);
            cmdSensitive.Append((char)28);
            cmdSensitive.Append("0**");
            cmdSensitive.Append((char)28);
            cmdSensitive.Append("0");
            cmdSensitive.Append((char)28);
            cmdSensitive.Append("0");
            cmdSensitive.Append((char)28);
            cmdSensitive.Append("0**");
            cmdSensitive.Append((char)3);
            // The send result is ignored; a failed send ends as an empty reply and therefore as
            // Cancelled.
            SendSensitiveString(cmdSensitive, false);

            // This prompt reads the raw packet, so the status is taken at offset 3 and the fields
            // are found by splitting on FS.
            response = WaitForRawPacket(UserPromptWaitTime);

            // No reply or a blank reply is treated as a cancel.
            if (SensitiveString.IsNullOrWhitespace(response))
            {
                return ResponseCodes.Cancelled;
            }

            try
            {
                // Status 03 is a cancel and 00 a failure; any other status goes on to field
                // parsing.
                var outcome = response.Substring(3, 2);
                if (outcome.Equals("03")) return ResponseCodes.Cancelled;
                if (outcome.Equals("00")) return ResponseCodes.Failure;

                var hold = response.ToString().Split((char)28);

                if (hold[2] == "2") //Return failed since credit was detected
                {
                    return ResponseCodes.Failure;
                }

                // Field 3 selects the account: "1" is checking, "2" is savings and anything else
                // is Unknown.
                key = hold[3];

                if (key == "1") bankAccountType = BankAccountTypes.Checking;
                else if (key == "2") bankAccountType = BankAccountTypes.Savings;
                else bankAccountType = BankAccountTypes.Unknown;

                // The PIN block in field 4 is used only when PIN entry was requested.
                if (enterPin) pinBlock = hold[4];
                // A tip is read from field 8 only when tip entry was requested and field 7 is "1";
                // otherwise tipAmount stays 0.
                if (tipEntry && hold[7] == "1")
                    tipAmount = Int32.Parse(hold[8]);

                return ResponseCodes.Success;
            }
            catch
            {
                // Any exception during parsing, such as a reply with too few FS fields or a
                // non-numeric tip, is reported as Failure.
                return ResponseCodes.Failure;
            }
        }
    }
}
