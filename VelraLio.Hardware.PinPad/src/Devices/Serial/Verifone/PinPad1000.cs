/*
 * Drives a serial PIN pad through text commands framed by STX and ETX, covering debit PIN entry,
 * tip entry and fleet data prompts. GetPortSettings fixes the line settings and stores the
 * configured default message that SetToIdlePrompt later sends to the pad. Each prompt sends a
 * display frame and an input frame, then waits for one reply packet with WaitForSinglePacket. It
 * builds its result from the reply text starting at index 3. The prompts then call
 * SetToIdlePrompt, which resets the device and shows the default message again, so the pad can
 * take the next transaction.
 */
using System;
using System.Collections.Concurrent;
using System.Threading;
using static VelraLio.Hardware.PinPad.Helper.Utility;
using Common.Utilities.Security.Data;


namespace VelraLio.Hardware.PinPad.Devices.Serial.Verifone
{
    internal class PinPad1000 : SerialDevice
    {
        

        #region Private Constant Members

        internal const string DeviceName = "VeriFone PINPad 1000";

        private const string SubChar = "\x1A";

        #endregion

        #region Variable Declarations

        

        private const string CreditChar = "C";

        /// <summary>
        /// Filled by GetPortSettings from the device settings and sent inside the Z8 frame each
        /// time the pad is put back to idle, so GetPortSettings must run first for the configured
        /// text to appear.
        /// </summary>
        private string _defaultMessage = "";

        #endregion

        #region Properties

        internal override string MyDeviceName => DeviceName;

        #endregion

        #region Private Methods

        /// <summary>
        /// Stops and returns false at the first step that fails (reset, message frame, then Z1
        /// frame), which lets callers such as PromptDebitPin retry the whole sequence.
        /// </summary>
        protected override bool SetToIdlePrompt(bool needToReset = true)
        {
            if (Reset() != ResponseCodes.Success)
            {
                return false;
            }
            if (!SendNonSensitiveString("\x02Z8" + _defaultMessage + "\x03", false))
            {
                return false;
            }
            return SendNonSensitiveString("\x02Z1\x03", false);
        }

        /// <summary>
        /// Only the port name and default message come from configuration; the line is always 1200
        /// baud, 7 data bits, even parity and one stop bit.
        /// </summary>
        protected override void GetPortSettings()
        {
            PortName = GetPort();
            DataBits = 7;
            Parity = System.IO.Ports.Parity.Even;
            StopBits = System.IO.Ports.StopBits.One;
            Baud = 1200;
            _defaultMessage = MyDeviceSettings.DefaultMessage;
        }





        #endregion

        #region Overridden Methods

        public override ResponseCodes Reset()
        {
            // Buffered input is discarded before the reset frame goes out, so an earlier packet is
            // not read as the reply to a later command.
            ClearReceivedData();
            // Success here only means the reset frame was sent.
            return SendNonSensitiveString("\x0272\x03", false) ? ResponseCodes.Success : ResponseCodes.Failure;
        }

        public override bool SupportsFeature(Features feature)
        {
            // Returns true only for the twelve features listed below; any other value of Features
            // falls through to false.
            switch (feature)
            {
                case Features.CommMethodSerial:
                case Features.DefaultMessage:
                case Features.DebitPin:
                case Features.PromptTip:
                case Features.Fleet:
                case Features.Init:
                case Features.Close:
                case Features.PromptTipEx:
                case Features.TestDevice:
                case Features.AllDevices:
                case Features.VelraLioNonEmv:
                case Features.PinPad2Devices:
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Builds the request in a SensitiveString: STX, command 70, the card number, a field
        /// separator, the credit marker, the amount with two decimals, then ETX. An amount of "25"
        /// is sent as "25.00". A null reply within 60 seconds returns Cancelled, though the finally
        /// block still runs.
        /// </summary>
        public override ResponseCodes PromptDebitPin(string title, SensitiveString cc, string amount, out string retPinBlock, out string retKey)
        {
            var ret = ResponseCodes.Failure;
            retPinBlock = "";
            retKey = "";
            SensitiveString buffer;


            try
            {
                buffer = new SensitiveString();
                buffer.Append('\x02');
                buffer.Append("70");
                buffer.Append(cc);
                buffer.Append('\x1C');
                buffer.Append(CreditChar);
                // Decimal.Parse throws on text that is not a number; the exception leaves the
                // method after the finally block has run.
                buffer.Append(Decimal.Parse(amount).ToString("0.00"));
                buffer.Append('\x03');
                if (SendSensitiveString(buffer, true))
                {
                    var buf = WaitForSinglePacket(60000);
                    if (buf == null)
                    {
                        return ResponseCodes.Cancelled;
                    }
                    
                    // Only replies of 19 to 42 characters are split; the last 16 characters are the
                    // PIN block and everything from index 3 up to them is the key. For a
                    // 40-character reply the key is 21 characters. Replies outside that range
                    // leave ret as Failure.
                    if (buf.Length > 18 && buf.Length < 43)
                    {

                        retKey = buf.Substring(3, buf.Length - 16 - 3).ToString();
                        Log.LogMessage("RetKey = " + retKey);
                        retPinBlock = buf.Substring((buf.Length - 16), 16).ToString();
                        Log.LogMessage("pINBlock received");
                        ret = ResponseCodes.Success;
                    }
                }
            }
            finally
            {
                // SetClosing is called before idling, on success, cancel and exception alike.
                SetClosing();
                var now = DateTime.Now;
                // Retries the idle sequence every 300 ms until it succeeds or four seconds have
                // passed since the first try.
                while (!SetToIdlePrompt() && !(DateTime.Now.Subtract(now).TotalSeconds >= 4.0))
                {
                    Thread.Sleep(300);
                }
            }

            return ret;
        }

        public override DeviceTypes GetDeviceType()
        {
            return DeviceTypes.PinPad1000;
        }

        /// <summary>
        /// Shows the purchase total and asks whether to add a tip. A total that formats as 0.00
        /// skips this question and hands off to the amount-only overload.
        /// </summary>
        public override ResponseCodes PromptTip(Languages language, string amount, out int tipAmount)
        {
            tipAmount = 0;
            try
            {
                var tipAmt = Decimal.Parse(amount).ToString("0.00");

                if (tipAmt == "0.00")
                {
                    return PromptTip(out tipAmount);
                }

                // The result of this display send is ignored; only the input frame that follows
                // decides whether a reply is awaited.
                SendNonSensitiveString("\x02Z30\x1ATOTAL $" + tipAmt + "\x1CADD TIP?\x03", false);
                Log.LogMessage("Waiting on input");
                if (SendNonSensitiveString("\x02Z4060\x03", true))
                {
                    var data = WaitForSinglePacket(60000);
                    if (SensitiveString.IsNullOrWhitespace(data))
                    {
                        if (PcCancelled())
                        {
                            return ResponseCodes.Cancelled;
                        }
                        return ResponseCodes.Failure;
                    }
                    // Z4113 ends with no tip and Z4115 leads to amount entry. Any other reply
                    // falls through to Failure.
                    if (data.Equals("Z4113"))
                    {
                        tipAmount = 0;
                        return ResponseCodes.Success;
                    }

                    if (data.Equals("Z4115"))
                    {
                        while (true)
                        {
                            SendNonSensitiveString("\x02Z2\x1AENTER AMOUNT\x03", false);
                            if (SendNonSensitiveString("\x02Z50106005\x03", true))
                            {
                                var input = WaitForSinglePacket(60000);
                                if (SensitiveString.IsNullOrWhitespace(input))
                                {
                                    return ResponseCodes.Cancelled;
                                }

                                var result = input.ToString();
                                // The reply text from index 3 onward is parsed as the tip in
                                // cents. Text that is not a number throws, and the catch turns
                                // that into Failure.
                                tipAmount = Int32.Parse(result.Substring(3, result.Length - 3));

                                if (tipAmount == 0) return ResponseCodes.Success;

                                // Worked example: a base of 12.50 and an entry of 250 gives 2.50 +
                                // 12.50, shown as TOTAL $15.00.
                                result = ((decimal) tipAmount/100 + Decimal.Parse(tipAmt)).ToString("0.00");

                                if (SendNonSensitiveString("\x02Z3\x1ATOTAL  $" + result + "\x1CAMOUNT OK?\x03", false) &&
                                    SendNonSensitiveString("\x02Z4060\x03", true))
                                {
                                    // The confirmation waits 15 seconds. Z4113 discards the tip,
                                    // Z4115 breaks out and returns Success with the entered cents,
                                    // and any other reply loops back to amount entry.
                                    input = WaitForSinglePacket(15000);
                                    if (SensitiveString.IsNullOrWhitespace(input))
                                    {
                                        return ResponseCodes.Cancelled;
                                    }
                                    result = input.ToString();
                                    if (result.Equals("Z4113"))
                                    {
                                        tipAmount = 0;
                                        return ResponseCodes.Success;
                                    }

                                    if (!result.Equals("Z4115")) continue;
                                    break;
                                }
                                else
                                {
                                    return ResponseCodes.Failure;
                                }
                            }
                            else
                            {
                                if (PcCancelled())
                                {
                                    return ResponseCodes.Cancelled;
                                }
                                return ResponseCodes.Failure;
                            }
                        }
                        return ResponseCodes.Success;
                    }
                }
                else
                {
                    if (PcCancelled())
                    {
                        return ResponseCodes.Cancelled;
                    }
                }
                return ResponseCodes.Failure;
            }

            catch (Exception ex)
            {
                Log.LogMessage("Exception in tip prompt: " + ex.Message);
                return ResponseCodes.Failure;
            }
            finally
            {
                // Runs on every return path, including after the zero-total hand-off, whose
                // overload also idles the pad itself.
                SetToIdlePrompt();
            }
        }

        /// <summary>
        /// Asks only for an amount. A reply whose text after index 3 is not an integer gives
        /// Failure.
        /// </summary>
        public override ResponseCodes PromptTip(out int tipAmount)
        {
            tipAmount = 0;
            try
            {
                if (!SendNonSensitiveString("\x02Z2\x1AENTER AMOUNT\x03", false))
                {
                    if (PcCancelled())
                    {
                        return ResponseCodes.Cancelled;
                    }
                    return ResponseCodes.Failure;
                }
                if (SendNonSensitiveString("\x02Z50106005\x03", true))
                {
                    var input = WaitForSinglePacket(60000);
                    if (SensitiveString.IsNullOrWhitespace(input))
                    {
                        // No tip adjustment is acceptable
                        tipAmount = 0;
                        return ResponseCodes.Success;
                    }
                    // Drops the first three characters, so a reply whose remaining text is 150
                    // sets tipAmount to 150.
                    input = input.Substring(3, input.Length - 3);

                    if (input.TryParseInt32(out tipAmount))
                    {
                        return ResponseCodes.Success;
                    }

                    return ResponseCodes.Failure;
                }
                if (PcCancelled())
                {
                    return ResponseCodes.Cancelled;
                }
                return ResponseCodes.Failure;
            }
            catch (Exception ex)
            {
                Log.LogMessage("Exception in tip prompt: " + ex.Message);
                return ResponseCodes.Failure;
            }
            finally
            {
                SetToIdlePrompt();
            }
        }

        /// <summary>
        /// Prompts for the fleet field named by GetFleetMessage and asks again while the reply text
        /// after index 3 is empty. A reply of "?" becomes Failure, and anything else is returned in
        /// value.
        /// </summary>
        public override ResponseCodes PromptFleet(FleetPrompts prompt, out string value)
        {
            var msg = GetFleetMessage(prompt);
            var result = ResponseCodes.Failure;
            value = "";
            try
            {
                string userInput = null;
                // userInput is set to null just before each break, so the while condition is only
                // checked after a string has been parsed.
                do
                {
                    SendNonSensitiveString("\x02Z2\x1AENTER " + msg.ToUpper() + "\x03", false);
                    if (SendNonSensitiveString("\x02Z50106012\x03", true))
                    {
                        var input = WaitForSinglePacket(60000);
                        if (SensitiveString.IsNullOrWhitespace(input))
                        {
                            result = ResponseCodes.Cancelled;
                            userInput = null;
                            break;
                        }

                        userInput = input.Substring(3, input.Length - 3).ToString();
                    }
                    else
                    {
                        if (PcCancelled())
                        {
                            // This early return skips the HidePcForm and SetToIdlePrompt calls
                            // below.
                            return ResponseCodes.Cancelled;
                        }
                        userInput = null;
                        break;
                    }
                } while (userInput.Length == 0);


                if (userInput != null)
                {
                    if (userInput == "?")
                    {
                        result = ResponseCodes.Failure;
                    }
                    else
                    {
                        value = userInput;
                        result = ResponseCodes.Success;
                    }
                }
            }
            catch (Exception ex)
            {
                // The exception is only logged; result keeps its last value, Failure unless
                // Cancelled was already set.
                Log.LogMessage("Exception in fleet prompt: " + ex.Message);
            }

            // These run after the try block on every path except the early Cancelled return above.
            HidePcForm();
            SetToIdlePrompt();
            return result;
        }

        #endregion
    }
}
