/*
 * Drives a serial payment terminal through short text commands. Most requests are framed with STX
 * and ETX control characters and answered by a reply whose leading code, such as "23.0" or "24.0",
 * is compared before fields split on control separators are read. RbaDevice is the shared abstract
 * base: subclasses supply screen sizes, folder names, the minimum version and the expected device
 * name, and some behavior switches on the concrete subclass type. Prompt methods follow one
 * pattern: clear the screen, show a form or set variables, wait up to UserPromptWaitTime, check
 * for PC-side cancellation, parse the reply, and call Reset in a finally block. Configuration
 * writes use message 60, reads use 61 and file transfers use numbered 62 blocks, while device
 * details and the forms version are cached in fields and in machine-scope settings with refresh
 * flags and timestamps.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Common.Utilities.Logging;
using Common.Utilities.Security.Data;
using Common.Utilities.Settings;
using Common.Utilities.Utilities;
using VelraLio.Hardware.PinPad.Helper;
using static VelraLio.Hardware.PinPad.Helper.SignatureFormatConversion;
using static VelraLio.Hardware.PinPad.Helper.Utility;
using VelraLio.Hardware.PinPad.UI;
using Common.Utilities.Ioc;
using static VelraLio.Hardware.PinPad.Classes.DeviceAccessor;
using static VelraLio.Hardware.PinPad.Helper.MessageUtilities;
using Common.Data.Utilities.DeviceUpdateRequest;
using DeviceAccessor = VelraLio.Hardware.PinPad.Classes.DeviceAccessor;

namespace VelraLio.Hardware.PinPad.Devices.Serial.Ingenico.Rba
{
    /// <summary>
    /// Abstract base for these terminals. It overrides the EventSerialDevice members for prompts,
    /// file loading, updates and device information, while the abstract members below let each
    /// model set its screen geometry, folders, logo size, reboot delay and expected identity.
    /// </summary>
    internal abstract class RbaDevice : EventSerialDevice
    {
        /// <summary>
        /// Set when a port object is passed to the constructor. RefreshSerialPort then keeps that
        /// object instead of rebuilding a port from settings, so a caller-supplied ISerialPort
        /// stays in use for the life of the instance.
        /// </summary>
        private bool _portInjected;
        /// <summary>
        /// These name the local content folder, the version floor used by CheckForDeviceUpdate and
        /// quoted when installed content is missing, and the device name that ValidateDevice and
        /// VerifyConnectedDevice compare against the name reported by the hardware.
        /// </summary>
        internal abstract string DeviceFolderName { get; }
        internal abstract string MinimumRbaVersion { get; }
        internal abstract string IngenicoDeviceName { get; }
        /// <summary>
        /// These three values are placed right after the "31." code in the PIN prompt that
        /// PromptDebitPin builds, ahead of the field separator and the card number.
        /// </summary>
        private const char PromptPinKeyType = '*';
        private const char PromptPinEncryptionConfiguration = '*';
        private const string PromptPinMessageIndexNumber = "14";
        /// <summary>
        /// Starting value for the mode that PromptManualCardData restores in its finally block. If
        /// a failure happens before the device's own mode is read, the device is reset to this
        /// option.
        /// </summary>
        private const ManualCardEntryOptions DefaultManualCardEntryOption = ManualCardEntryOptions.AccountExpirationCVV;

        /// <summary>
        /// File and path abstraction used for every local file operation here. The one-argument
        /// constructor creates a CommonIo instance, and the two-argument constructor replaces it
        /// with the injected one.
        /// </summary>
        protected Common.Utilities.CommonInterfaces.ICommonIo _io;
        protected const string SignatureFileNamePrefix = "Signature_";
        protected const string SignatureFileNameSuffix = ".bmp";
        /// <summary>
        /// Five minutes in milliseconds. CopyFile waits this long for the final verification reply
        /// after the last block of a file.
        /// </summary>
        protected const int DeviceUpdateTimeout = 300000;
        /// <summary>
        /// Limit on encoded bytes per transfer block. CopyFile and CopySingleFile send a block as
        /// soon as it reaches this count, so a block can hold 4001 bytes when the last byte added
        /// was escaped into two.
        /// </summary>
        protected const int FileBlockSize = 4000;
        /// <summary>
        /// True while PromptMultipleChoiceSurvey loops. PromptMultipleChoiceQuestion checks it and
        /// skips its own Reset and slide-show unlock while a survey is in progress.
        /// </summary>
        protected bool SurveyRunning;
        /// <summary>
        /// Maximum number of characters of the configured default message that is shown on the idle
        /// screen; DefaultMessageToDisplay cuts longer text.
        /// </summary>
        protected const int DefaultMessageSizeLimit = 30;
        /// <summary>
        /// Subclass screen limits. DisplayText and DisplayScrollingText wrap to
        /// DisplayTextCollumnWidth and keep at most DisplayTextRowCount lines, and PromptYesNo
        /// wraps its question to YesNoTextCollumnWidth.
        /// </summary>
        protected abstract int DisplayTextCollumnWidth { get; }
        protected abstract int DisplayTextRowCount { get; }
        protected abstract int YesNoTextCollumnWidth { get; }
        protected abstract string PromptPinAmountMessage { get; }
        /// <summary>
        /// LogoSize appears only in the UpdateLogo confirmation text. DeviceRebootTime is the delay
        /// RebootDevice blocks for after closing the port.
        /// </summary>
        protected abstract string LogoSize { get; }
        protected abstract int DeviceRebootTime { get; }


        /// <summary>
        /// Backed by a machine-scope setting rather than a field, so the flag survives restarts and
        /// is shared by every instance reading the same settings store. ClearDeviceCache sets it,
        /// and ShouldReadDeviceInfoStringFromDevice clears it when it forces a hardware read.
        /// </summary>
        private bool RefreshDeviceInfoOnNextRead
        {
            get { return GetRefreshDeviceInfoOnNextReadFlag(); }
            set { SetRefreshDeviceInfoOnNextReadFlag(value); }
        }

        /// <summary>
        /// Persisted in the same way as the device info flag, but for the forms version.
        /// ClearDeviceCache sets it and ShouldReadDeviceFormVersionFromDevice consumes it.
        /// </summary>
        private bool RefreshDeviceFormsVersionOnNextRead
        {
            get { return GetRefreshDeviceFormsVersionOnNextReadFlag(); }
            set { SetRefreshDeviceFormsVersionOnNextReadFlag(value); }
        }

        /// <summary>
        /// Chains to the single-argument constructor first, which assigns a default CommonIo and
        /// sets up the port, and then overwrites _io with the caller's instance.
        /// </summary>
        protected RbaDevice(VelraLio.Hardware.PinPad.Interfaces.ISerialPort commPort, Common.Utilities.CommonInterfaces.ICommonIo io)
            : this(commPort)
        {
            _io = io;
        }

        /// <summary>
        /// Fallback track values for RbaParseTrackData when the card reply has only two separated
        /// fields; they start empty.
        /// </summary>
        protected SensitiveString _maskedTrack1 = new SensitiveString();
        protected SensitiveString _maskedTrack2 = new SensitiveString();

        /// <summary>
        /// Holds the raw reply of the device information request, or a string rebuilt from stored
        /// settings. ParseInfoString splits it, and Close and ClearDeviceCache empty it so the next
        /// GetDeviceInfo fetches the data again.
        /// </summary>
        private string _deviceInfoString = string.Empty;
        /// <summary>
        /// Cached forms version. GetFormVersionFromDevice returns it directly when it is not blank,
        /// and GetFormVersionFromHardware fills it.
        /// </summary>
        protected string DeviceFormsVersion = string.Empty;

        /// <summary>
        /// Passes null to the base constructor and then either builds a port from settings or keeps
        /// the injected one. _io is assigned before any port work.
        /// </summary>
        protected RbaDevice(VelraLio.Hardware.PinPad.Interfaces.ISerialPort commPort)
            : base(null)
        {
            _io = new Common.Utilities.CommonImplementations.CommonIo();
            // A null port means nothing was injected, so the configured port name and the fixed
            // line settings from GetPortSettings decide the connection.
            if (commPort == null)
                RbaRefreshSerialPort();
            else
            {
                _portInjected = true;
                ComPort = commPort;
            }
        }

        /// <summary>
        /// Fills the line settings used by RbaRefreshSerialPort. The name comes from GetPort, and
        /// the rest is fixed at 8 data bits, no parity, one stop bit and 115200 baud. EncodeBytes
        /// and SendBlockOfFile later read DataBits back from the port, so the value set here also
        /// controls how file transfers are escaped.
        /// </summary>
        protected void GetPortSettings()
        {
            PortName = GetPort();
            DataBits = 8;
            Parity = Parity.None;
            StopBits = StopBits.One;
            Baud = 115200;
        }

        /// <summary>
        /// Accepts either a bare number or a full name from settings. For example, "3" becomes
        /// "COM3", while "COM3" is returned unchanged.
        /// </summary>
        protected virtual string GetPort()
        {
            // Check if device name contains 'COM'
            var comPort = MyDeviceSettings.CommPort;
            if (!comPort.Contains("COM"))
                return "COM" + comPort;
            return comPort;
        }

        /// <summary>
        /// An injected port is never replaced, so refresh requests from the base class do nothing
        /// in that case.
        /// </summary>
        protected override void RefreshSerialPort()
        {
            if (_portInjected)
                return;
            RbaRefreshSerialPort();
        }

        /// <summary>
        /// Creates a new SerialPortExtension from the current settings on every call and replaces
        /// ComPort with it.
        /// </summary>
        protected virtual void RbaRefreshSerialPort()
        {
            GetPortSettings();
            ComPort = new VelraLio.Hardware.PinPad.Interfaces.SerialPortExtension(PortName, Baud, Parity, DataBits, StopBits);
        }

        #region [ RBAUtils ]

            /// <summary>
            /// Cut to DefaultMessageSizeLimit characters, so a 45-character message is shown as its
            /// first 30. ShowLogo, SetToIdlePrompt and the reboot dialog in PerformDeviceUpdate all
            /// use this value.
            /// </summary>
            protected virtual string DefaultMessageToDisplay
        {
            get
            {
                if (MyDeviceSettings.DefaultMessage.Length > DefaultMessageSizeLimit)
                {
                    return MyDeviceSettings.DefaultMessage.Substring(0, DefaultMessageSizeLimit);
                }
                return MyDeviceSettings.DefaultMessage;
            }
        }

        /// <summary>
        /// Relative folder under the common application folder, ending in DeviceFolderName and a
        /// backslash. CopyFilesToDevice appends the device version directly to it, so that trailing
        /// backslash is what separates folder and version.
        /// </summary>
        protected string CommonAppDataSubFolder { get { return "XpressLink2\\PinPadDevice\\" + DeviceFolderName + "\\"; } }

        /// <summary>
        /// Wrap width for the extra text that PromptSignatureEx2 shows beside the signature box.
        /// </summary>
        protected virtual int SignatureTextCollumnWidth { get { return 40; } }

        /// <summary>
        /// Character caps for the question line in GetQuestionString; the question layout decides
        /// which one applies.
        /// </summary>
        protected virtual int VerticalSurveyQuestionTextLimit { get { return 160; } }

        protected virtual int HorizontalSurveyQuestionTextLimit { get { return 140; } }

        /// <summary>
        /// Limits for option text as measured by GetTextWidth, which sums per-character widths
        /// taken from the device subclass. GetQuestionString trims an option one character at a
        /// time until its width is within the limit for the layout.
        /// </summary>
        protected virtual double VerticalSurveyResponseTextLimit { get { return 0.495; } }

        protected virtual double HorizontalSurveyResponseTextLimit { get { return 1; } }
        
        #endregion

        #region [ SynchResponses ]

        /// <summary>
        /// Base feature set for these terminals. Any feature not listed returns false, including
        /// CountryCanada, UnattendedDevices and BatteryStatus. The Canadian branches, unattended
        /// update scheduling and the battery query therefore run only in subclasses that override
        /// this method.
        /// </summary>
        public override bool SupportsFeature(Features feature)
        {
            switch (feature)
            {
                case Features.LoadForms:
                case Features.CommMethodSerial:
                case Features.DefaultMessage:
                case Features.DebitPin:
                case Features.Swipe:
                case Features.PromptDebitCredit:
                case Features.PromptYesNo:
                case Features.Close:
                case Features.PromptTip:
                case Features.Fleet:
                case Features.Init:
                case Features.PromptTipEx:
                case Features.DeviceSerialNumber:
                case Features.TestDevice:
                case Features.PromptManualCardData:
                case Features.ConfirmAmount:
                case Features.SecureDebitPin:
                case Features.DeviceUpdate:
                case Features.DeviceEncryption:
                case Features.ShowMessage:
                case Features.SwipeWithAmount:
                case Features.RbaDevices:
                case Features.AllDevices:
                case Features.PromptCashBack:
                case Features.PinPad2Devices:
                case Features.FormVersioning:
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Drops the cached device information and forms version before the base close, so after
        /// reopening, the next reads go back to storage or hardware.
        /// </summary>
        public override ResponseCodes Close()
        {
            _deviceInfoString = string.Empty;
            DeviceFormsVersion = string.Empty;
            return base.Close();
        }

        /// <summary>
        /// Returns the terminal to its idle screen. Nothing is sent while SuppressIdlePrompt is
        /// set, which lets multi-step flows such as the tip prompt and surveys call inner methods
        /// without each inner Reset redrawing the logo. Otherwise it shows the logo and, when
        /// slides are enabled, restarts the slide-show timer.
        /// </summary>
        public override ResponseCodes Reset()
        {
            if (SuppressIdlePrompt)
            {
                return ResponseCodes.Success;
            }
            if (ShowLogo() != ResponseCodes.Success)
            {
                return ResponseCodes.Failure;
            }
            if ((MyDeviceSettings.SlideShowEnabled == 1) && !SuppressIdlePrompt)
            {
                if (StartAdvertising() != ResponseCodes.Success)
                    return ResponseCodes.Failure;
            }
            return ResponseCodes.Success;
        }

        /// <summary>
        /// The enabled check comes first, so a disabled slide show reports Success even when it is
        /// locked, while a locked or suppressed one reports Failure. The timer is stopped before
        /// the "30." start command is sent, and a failed send is only logged; the method still
        /// returns Success.
        /// </summary>
        public override ResponseCodes StartSlideShow()
        {
            if (MyDeviceSettings.SlideShowEnabled == 0)
                return ResponseCodes.Success;
            if (SlideShowLocked || SuppressIdlePrompt)
                return ResponseCodes.Failure;
            StandardMethodEnter(MethodBase.GetCurrentMethod().Name);
            try
            {
                if (SlideShowTimer != null)
                {
                    SlideShowTimer.Stop();
                    SlideShowTimer.Enabled = false;
                }

                // Before initialization, the start command is not sent but the call still
                // succeeds.
                if (!DeviceInitialized)
                    return ResponseCodes.Success;
                if (!SendMessageToDevice("\u000230.\u0003"))
                {
                    Log.LogError("Failed to start SlideShow RBA Device");
                }
                return ResponseCodes.Success;
            }
            catch (Exception e)
            {
                Log.LogException(e);
                return ResponseCodes.Failure;
            }
            finally
            {
                StandardMethodExit(MethodBase.GetCurrentMethod().Name);
            }
        }

        /// <summary>
        /// Only stops the timer and never sends a command. Passing true also redraws the logo, so
        /// the slide currently on screen is replaced. Always returns Success.
        /// </summary>
        public override ResponseCodes StopSlideShow(bool interuptCurrentSlide = false)
        {
            if (SlideShowTimer != null)
            {
                SlideShowTimer.Stop();
            }

            if (interuptCurrentSlide)
            {
                ShowLogo();
            }

            return ResponseCodes.Success;
        }

        /// <summary>
        /// Restarts the slide-show timer so the countdown begins again from a full interval,
        /// because Stop followed by Start discards any partly elapsed time. Nothing happens while
        /// slides are locked or no timer exists.
        /// </summary>
        protected ResponseCodes StartAdvertising()
        {


            StandardMethodEnter(MethodBase.GetCurrentMethod().Name);
            try
            {
                if (SlideShowTimer != null && !SlideShowLocked)
                {
                    SlideShowTimer.Enabled = true;
                    SlideShowTimer.Stop();
                    SlideShowTimer.Start();
                }
                return ResponseCodes.Success;
            }
            catch (Exception e)
            {
                Log.LogException(e);
                return ResponseCodes.Failure;
            }
            finally
            {
                StandardMethodExit(MethodBase.GetCurrentMethod().Name);
            }
        }

        /// <summary>
        /// A status request that gets a parseable reply counts as a live connection; the status
        /// value and display text are discarded.
        /// </summary>
        protected override bool TestConnection()
        {
            RbaStatus status;
            string displayText;
            return GetStatus(out status, out displayText) == ResponseCodes.Success;
        }

        /// <summary>
        /// Writes the default message into the logo header variable and then takes the device
        /// offline. A failed variable write returns false; the offline result is ignored.
        /// </summary>
        internal override bool SetToIdlePrompt(bool needToReset = true)
        {
            if (SuppressIdlePrompt)
                return true;
            if (SetVariable(RbaVariable.CustomLogoHeaderText, DefaultMessageToDisplay) != ResponseCodes.Success)
                return false;
            BringDeviceOffline(false);
            return true;
        }

        /// <summary>
        /// ValidateDevice runs first (initialization, update check and device name), and the debit
        /// or credit prompt then checks interactively that the keypad answers.
        /// </summary>
        public override ResponseCodes TestDevice()
        {
            ResponseCodes responseCode;
            responseCode = ValidateDevice();
            if (responseCode != ResponseCodes.Success)
            {
                return responseCode;
            }

            CardTypes cardType;
            return PromptDebitOrCredit(out cardType);
        }

        /// <summary>
        /// Shows the PIN entry prompt for the given card number and, on a "31.0" reply, returns the
        /// PIN block and key. A "31.1" reply is a cancel on the device and any other reply is
        /// Failure; both clear SuppressIdlePrompt. The finally block always ends with Reset, after
        /// a PROCESSING message when idle prompts are suppressed or slides are locked.
        /// </summary>
        public override ResponseCodes PromptDebitPin(string title, SensitiveString cc, string amount, out string retPinBlock, out string retKey)
        {
            // Set only when the device cancels. When slides are enabled, it makes the finally
            // block wait two seconds before Reset.
            var doNotResetScreen = false;
            retKey = "";
            retPinBlock = "";

            StandardMethodEnter(MethodBase.GetCurrentMethod().Name);
            try
            {
                ClearDisplay();
                // Empties the Message variable first. If that write fails, the PIN prompt is never
                // sent.
                var clearWaitResponse = ClearPleaseWaitMessage();
                if (clearWaitResponse != ResponseCodes.Success)
                {
                    return clearWaitResponse;
                }

                // The command is "31.", the two configuration characters, the message index, a
                // field separator, the card number and ETX, built as a SensitiveString so the card
                // number goes straight into the sensitive buffer.
                var command = new SensitiveString("\u000231.");
                command.Append(PromptPinKeyType);
                command.Append(PromptPinEncryptionConfiguration);
                command.Append(PromptPinMessageIndexNumber);
                command.Append(((char)28));
                command.Append(cc);
                command.Append(((char)3));
                if (!SendMessageToDevice(command))
                {
                    return ResponseCodes.Failure;
                }
                bool timedOut;
                // Blocks for up to UserPromptWaitTime. The third argument enables PC-side
                // cancellation, which PcCancelled checks just below.
                var response = WaitForMessage(UserPromptWaitTime, out timedOut, true).ToString();

                SetClosing();
                // With no status form and status UI not suppressed, the result is reported as a PC
                // cancel before the reply is examined.
                if (DeviceAccessor.DeviceInteractions.StatusForm == null && !DeviceAccessor.DeviceInteractions.SuppressStatusUi)
                {
                    return ResponseCodes.PcCancelled;
                }
                if (PcCancelled())
                {
                    return ResponseCodes.Cancelled;
                }
                // A reply shorter than four characters cannot hold the code being switched on, and
                // Substring would throw.
                if (response.Length < 4)
                {
                    return ResponseCodes.Failure;
                }
                var firstPart = response.Substring(0, 4);
                switch (firstPart)
                {
                    case "31.0":
                        // For a reply of length L, the key is the last 16 characters, and the PIN
                        // block starts after the four-character code and runs for L - 24
                        // characters, ending at L - 20. The four characters between the block and
                        // the key are not returned. For example, a 44-character reply gives a PIN
                        // block at positions 4 to 23 and a key at 28 to 43. A reply shorter than
                        // 24 characters makes Substring throw, and the catch turns that into
                        // Failure.
                        retKey = response.Substring(response.Length - 16, 16);
                        retPinBlock = response.Substring(4, response.Length - 24);
                        break;
                    case "31.1":
                        SuppressIdlePrompt = false;
                        doNotResetScreen = true;
                        return ResponseCodes.Cancelled;
                    default:
                        SuppressIdlePrompt = false;
                        return ResponseCodes.Failure;
                }
            }
            catch (Exception e)
            {
                Log.LogException(e);
                return ResponseCodes.Failure;
            }
            finally
            {
                // While idle prompts are suppressed, Reset below sends nothing, so the PROCESSING
                // text shown here stays on screen. The same text is shown when slides are locked.
                if (SuppressIdlePrompt || SlideShowLocked)
                {
                    SpinWait(500);
                    DisplayText("PROCESSING");
                }
                if (doNotResetScreen && (MyDeviceSettings.SlideShowEnabled == 1))
                {
                    SpinWait(2000);
                    Reset();
                }
                else
                {
                    Reset();
                }
                StandardMethodExit(MethodBase.GetCurrentMethod().Name);
            }
            return ResponseCodes.Success;
        }

        /// <summary>
        /// Asks the cardholder to choose debit or credit on the CreditOrDebit form and maps the
        /// reply exactly. "24.0D" is Debit and "24.0C" is Credit. "24.0" alone or followed by ESC
        /// is a device cancel that still sets Debit while returning Cancelled. Any other reply,
        /// including one with extra characters, is Failure.
        /// </summary>
        public override ResponseCodes PromptDebitOrCredit(out CardTypes cardType)
        {
            cardType = CardTypes.Undefined;

            StandardMethodEnter(MethodBase.GetCurrentMethod().Name);
            try
            {
                ClearDisplay();
                var clearWaitResponse = ClearPleaseWaitMessage();
                if (clearWaitResponse != ResponseCodes.Success)
                {
                    return clearWaitResponse;
                }

                var sendString = new StringBuilder();
                sendString.Append(((char)2));
                sendString.Append("24." + RbaUtility.GetRbaFormName(RbaForms.CreditOrDebit));
                sendString.Append(((char)3));
                if (!SendMessageToDevice(sendString.ToString()))
                {
                    return ResponseCodes.Failure;
                }

                bool timedOut;
                var response = WaitForMessage(UserPromptWaitTime, out timedOut, true).ToString();

                SetClosing();
                // This check also requires SuppressUiPrompts to be off. A caller that sets either
                // suppression flag is therefore not reported as a PC cancel just because no status
                // form exists.
                if (DeviceAccessor.DeviceInteractions.StatusForm == null && !DeviceAccessor.DeviceInteractions.SuppressUiPrompts && !DeviceAccessor.DeviceInteractions.SuppressStatusUi)
                {
                    return ResponseCodes.PcCancelled;
                }
                if (PcCancelled())
                {
                    return ResponseCodes.PcCancelled;
                }
                if (response.Length < 4)
                {
                    return ResponseCodes.Failure;
                }
                switch (response)
                {
                    case "24.0D":
                        cardType = CardTypes.Debit;
                        break;
                    case "24.0C":
                        cardType = CardTypes.Credit;
                        break;
                    case "24.0\x001B":  //cancel on device
                    case "24.0":
                        cardType = CardTypes.Debit;
                        return ResponseCodes.Cancelled;
                    default:
                        return ResponseCodes.Failure;
                }
            }
            catch (Exception e)
            {
                Log.LogException(e);
                return ResponseCodes.Failure;
            }
            finally
            {
                Reset();
                StandardMethodExit(MethodBase.GetCurrentMethod().Name);
            }
            return ResponseCodes.Success;
        }

        /// <summary>
        /// The mode selects one of three characters written to configuration group 8, index 1: "0"
        /// for Disable and any unrecognized mode, "1" for MSRContactless and "9" for
        /// EMVContactless. The result is a one-entry list for ApplyDeviceConfigurationsAndValidate,
        /// or null after a logged exception.
        /// </summary>
        internal virtual List<string[]> PrepareDisableContactlessInterfaceConfig(ContactlessMode contactlessMode = ContactlessMode.Disable)
        {
            try
            {
                var deviceConfigurations = new List<string[]>();
                var contactlessModeCharacter = string.Empty;
                switch (contactlessMode)
                {
                    case ContactlessMode.Disable:
                        contactlessModeCharacter = "0";
                        break;

                    case ContactlessMode.MSRContactless:
                        contactlessModeCharacter = "1";
                        break;

                    case ContactlessMode.EMVContactless:
                        contactlessModeCharacter = "9";
                        break;
                    default :
                        contactlessModeCharacter = "0";
                    break;
                }
                deviceConfigurations.Add(GetRBADeviceConfig("8", "1", contactlessModeCharacter));
                return deviceConfigurations;
            }
            catch (Exception e)
            {
                Log.LogException(e);
            }

            return null;
        }

        /// <summary>
        /// Builds the card read request: STX, "23." plus a number chosen by country support, a
        /// field separator and the form name, two more separators, then the option letters and ETX.
        /// When CountryCanada is supported, the number is "166" and the letters are "MC", or "M"
        /// when tapping is suppressed; otherwise the number is "3" and the letters are "M". Returns
        /// null only if building throws.
        /// </summary>
        internal virtual StringBuilder GetCardReadRequestMessage(bool suppressTap, string deviceForm)
        {
            var sendString = new StringBuilder();

            try
            {
                sendString.Append(((char)2));
                var basedOnCountryID = "";
                var emvConfiguration = "";
                if (SupportsFeature(Features.CountryCanada))
                {
                    basedOnCountryID = "166";
                    emvConfiguration = suppressTap ? "M" : "MC";
                }
                else
                {
                    basedOnCountryID = "3";
                    emvConfiguration = "M";
                }

                sendString.Append("23." + basedOnCountryID);
                sendString.Append((char)28 + deviceForm);
                sendString.Append((char)28);
                sendString.Append((char)28);
                sendString.Append(emvConfiguration);
                sendString.Append(((char)3));
            }
            catch (Exception ex)
            {
                Log.LogException(ex);
                return null;
            }

            return sendString;
        }

        /// <summary>
        /// Clears the card data, configures contactless reading, publishes the amount, shows the
        /// swipe form, waits for card data and parses a "23.0" reply into cardData. The amount is
        /// in pennies: it goes to the total amount variable in display format and to the "13."
        /// message as the raw integer, so 1234 is sent as "1234". A "23.2" reply is a cancel and
        /// anything else is a failure; both take the device offline first.
        /// </summary>
        public override ResponseCodes PromptCardSwipeWithAmount(SecureCardData cardData, int amount, bool isRefundType, bool suppressTap = false)
        {
            cardData.Clear();
            
            StandardMethodEnter(MethodBase.GetCurrentMethod().Name);
            try
            {
                // Canadian terminals get contactless mode MSRContactless and others get Disable. A
                // null or empty list, or a failed apply, ends the prompt with Failure before
                // anything is shown.
                var deviceConfigurations = SupportsFeature(Features.CountryCanada)
                    ? PrepareDisableContactlessInterfaceConfig(ContactlessMode.MSRContactless)
                    : PrepareDisableContactlessInterfaceConfig(ContactlessMode.Disable);

                var responseCode = ResponseCodes.Failure;
                if (deviceConfigurations != null && deviceConfigurations.Count > 0)
                {
                    responseCode = ApplyDeviceConfigurationsAndValidate(deviceConfigurations);
                }

                if (responseCode != ResponseCodes.Success)
                {
                    return ResponseCodes.Failure;
                }

                var amountString = StringUtilities.PenniesToAmountString(amount);
                SetVariable(RbaVariable.TotalTransactionAmount, amountString);
                SendMessageToDevice("13.", amount.ToString(CultureInfo.InvariantCulture));

                // Only the first prompt line differs for refunds; the values are marker strings
                // passed to the device unchanged.
                if (isRefundType)
                {
                    SetVariable(RbaVariable.CardSwipePromptLine1, "<?ivPROMPT399?>");
                }
                else
                {
                    SetVariable(RbaVariable.CardSwipePromptLine1, "<?ivPROMPT398?>");
                }

                var deviceForm = "";
                // The tap-enabled form is used only on Canadian terminals without suppressTap.
                // Every other case uses the plain amount swipe form and its message, which matches
                // the "M" option that GetCardReadRequestMessage picks under the same conditions.
                if (suppressTap || !SupportsFeature(Features.CountryCanada))
                {
                    SetVariable(RbaVariable.SwipeMessage, "<?ivPROMPT3?>");
                    deviceForm = "amtswipe.k3z";
                }
                else
                {
                    SetVariable(RbaVariable.SwipeMessage, "<?ivPROMPT166?>");
                    deviceForm = "camtswipe.k3z";
                }

                ClearDisplay();
                var sendString = GetCardReadRequestMessage(suppressTap, deviceForm);

                if (!SendMessageToDevice(sendString.ToString()))
                {
                    return ResponseCodes.Failure;
                }
                bool timedOut;
                var track1and2 = WaitForMessage(UserPromptWaitTime, out timedOut, true);

                SetClosing();
                // A short pause after the wait, before the PC state is checked; PromptCardSwipe
                // has the same 300 ms pause.
                SpinWait(300);
                if (DeviceAccessor.DeviceInteractions.StatusForm == null && !DeviceAccessor.DeviceInteractions.SuppressStatusUi)
                {
                    return ResponseCodes.PcCancelled;
                }
                if (PcCancelled())
                {
                    return ResponseCodes.PcCancelled;
                }
                // An empty reply means the wait ended without data. It is reported as TimeOut and
                // clears SuppressIdlePrompt, so Reset in the finally block redraws the idle
                // screen.
                if (SensitiveString.IsNullOrEmpty(track1and2))
                {
                    SuppressIdlePrompt = false;
                    return ResponseCodes.TimeOut;
                }
                // Validate minimum data length from RBA response
                if (track1and2.Length < 4)
                {
                    return ResponseCodes.Failure;
                }

                // A first reply that starts with "09" and ends with "T", or starts with "23.0C",
                // is replaced by whatever arrives in the next 250 ms, so the message that follows
                // it is the one parsed.
                if ((track1and2.StartsWith("09") && track1and2.EndsWith("T")) || (track1and2.StartsWith(("23.0C"))))
                {
                    track1and2 = WaitForMessage(250, out timedOut, false);
                }
                // PLEASE WAIT is shown before parsing. If that display fails, the swipe result is
                // not used and Failure is returned.
                if (ShowMessage("PLEASE WAIT", null) != ResponseCodes.Success)
                {
                    return ResponseCodes.Failure;
                }

                var responseValue = track1and2.Substring(0, 4);
                string responseString = responseValue.ToString();
                switch (responseString)
                {
                    case "23.0":
                        // Skips the four-character code and one more character; the rest holds the
                        // separated fields that RbaParseTrackData splits. A parse failure clears
                        // cardData, so no partial card data is returned.
                        var swipedData = track1and2.Substring(5);
                        if (cardData.ParseTrackData(RbaParseTrackData(swipedData), true) != CardDataParseResult.Success)
                        {
                            cardData.Clear();
                            return ResponseCodes.Failure;
                        }
                        // The entry method comes from the full reply, but a reply containing
                        // "MANUALLY/ENTERED" is set to ManuallyEntered regardless.
                        cardData.CardEntryMethod = RbaUtility.GetCardEntryMethodFromDeviceResponse(track1and2);
                        if (track1and2.Contains("MANUALLY/ENTERED"))
                            cardData.CardEntryMethod = CardEntryMethods.ManuallyEntered;
                        break;
                    case "23.2":
                        BringDeviceOffline(false, 1000);
                        SuppressIdlePrompt = false;
                        return ResponseCodes.Cancelled;
                    default:
                        BringDeviceOffline(false, 1000);
                        SuppressIdlePrompt = false;
                        return ResponseCodes.Failure;
                }
            }
            catch (Exception e)
            {
                Log.LogException(e);
                return ResponseCodes.Failure;
            }
            finally
            {
                Reset();
                StandardMethodExit(MethodBase.GetCurrentMethod().Name);
            }
            return ResponseCodes.Success;
        }

        /// <summary>
        /// Same flow as PromptCardSwipeWithAmount without an amount. It uses the fixed form
        /// cswipe.k3z with suppressTap false, so Canadian terminals request the "MC" option. It
        /// differs in that no PLEASE WAIT is shown, SuppressIdlePrompt is not cleared on cancel or
        /// failure, and the PC-cancel check tests SuppressUiPrompts instead of SuppressStatusUi.
        /// </summary>
        public override ResponseCodes PromptCardSwipe(SecureCardData cardData)
        {
            cardData.Clear();
            StandardMethodEnter(MethodBase.GetCurrentMethod().Name);
            try
            {
                var deviceConfigurations = SupportsFeature(Features.CountryCanada)
                    ? PrepareDisableContactlessInterfaceConfig(ContactlessMode.MSRContactless)
                    : PrepareDisableContactlessInterfaceConfig(ContactlessMode.Disable);

                var responseCode = ResponseCodes.Failure;
                if (deviceConfigurations != null && deviceConfigurations.Count > 0)
                {
                    responseCode = ApplyDeviceConfigurationsAndValidate(deviceConfigurations);
                }

                if (responseCode != ResponseCodes.Success)
                {
                    return ResponseCodes.Failure;
                }

                ClearDisplay();

                var deviceForm = "cswipe.k3z";

                var sendString = GetCardReadRequestMessage(false, deviceForm);

                if (!SendMessageToDevice(sendString.ToString()))
                {
                    return ResponseCodes.Failure;
                }

                bool timedOut;
                var track1and2 = WaitForMessage(UserPromptWaitTime, out timedOut, true);
    
                SetClosing();
                SpinWait(300);
                if (DeviceAccessor.DeviceInteractions.StatusForm == null && !DeviceAccessor.DeviceInteractions.SuppressUiPrompts)
                {
                    return ResponseCodes.PcCancelled;
                }
                if (PcCancelled())
                {
                    return ResponseCodes.PcCancelled;
                }
                if (SensitiveString.IsNullOrEmpty(track1and2))
                {
                    SuppressIdlePrompt = false;
                    return ResponseCodes.TimeOut;
                }
                // Validate minimum data length from RBA response
                if (track1and2.Length < 4)
                {
                    return ResponseCodes.Failure;
                }
                if ((track1and2.StartsWith("09") && track1and2.EndsWith("T")) || (track1and2.StartsWith(("23.0C"))))
                {
                    track1and2 = WaitForMessage(250, out timedOut, false);
                }
                var responseValue = track1and2.Substring(0, 4);
                string responseString = responseValue.ToString();
                switch (responseString)
                {
                    case "23.0":
                        var swipedData = track1and2.Substring(5);
                        if (cardData.ParseTrackData(RbaParseTrackData(swipedData), true) != CardDataParseResult.Success)
                        {
                            cardData.Clear();
                            return ResponseCodes.Failure;
                        }
                        cardData.CardEntryMethod = RbaUtility.GetCardEntryMethodFromDeviceResponse(track1and2);
                        if (track1and2.Contains("MANUALLY/ENTERED"))
                            cardData.CardEntryMethod = CardEntryMethods.ManuallyEntered;
                        break;
                    case "23.2":
                        BringDeviceOffline(false, 1000);
                        return ResponseCodes.Cancelled;
                    default:
                        BringDeviceOffline(false, 1000);
                        return ResponseCodes.Failure;
                }
            }
            catch (Exception e)
            {
                Log.LogException(e);
                return ResponseCodes.Failure;
            }
            finally
            {
                Reset();
                StandardMethodExit(MethodBase.GetCurrentMethod().Name);
            }
            return ResponseCodes.Success;
        }

        /// <summary>
        /// Wraps the question, writes each line to the display's line-item list, shows the short or
        /// long yes/no form with the title, and maps the key in the reply. A PC-side answer is also
        /// accepted: the status form's Yes or No becomes a normal Success result.
        /// </summary>
        public override ResponseCodes PromptYesNo(string text, string title, out bool retYesNo)
        {
            retYesNo = false;

            StandardMethodEnter(MethodBase.GetCurrentMethod().Name);
            try
            {
                // A blank title falls back to "Question:".
                var prompt = string.IsNullOrWhiteSpace(title) ? "Question:" : title;
                var linesOfText = new List<string>();

                // Each line from the caller is wrapped separately, so existing line breaks are
                // kept. Words go into the current line with a trailing space, and the line is
                // emitted when its length plus the next word would exceed YesNoTextCollumnWidth.
                // With width 10, "HELLO BIG WORLD" gives "HELLO BIG " and "WORLD ".
                foreach (var line in text.Split(new[] {Environment.NewLine}, StringSplitOptions.None))
                {
                    var splitLine = line.Split();
                    var prewrappedLine = new StringBuilder();
                    foreach (var word in splitLine)
                    {
                        if (prewrappedLine.Length + word.Length > YesNoTextCollumnWidth)
                        {
                            linesOfText.Add(prewrappedLine.ToString());
                            prewrappedLine.Clear();
                        }
                        prewrappedLine.Append(word + " ");
                    }
                    linesOfText.Add(prewrappedLine.ToString());
                }

                ClearDisplay();
                foreach (var line in linesOfText)
                {
                    AddLineItemToDisplay(line);
                }

                // Up to four wrapped lines use the YesNo form and more lines use YesNoLong. The
                // line items are added before the form is opened so that the form shows them.
                var responseCode = linesOfText.Count <= 4
                    ? DisplayFormWithCustomText(RbaForms.YesNo, prompt)
                    : DisplayFormWithCustomText(RbaForms.YesNoLong, prompt);
                if (responseCode != ResponseCodes.Success)
                {
                    return responseCode;
                }
                bool timedOut;
                var response = WaitForMessage(UserPromptWaitTime, out timedOut, true);

                // Without a status form and with UI prompts not suppressed, the wait counts as
                // cancelled from the PC side; unlike the card prompts, SuppressStatusUi plays no
                // part here.
                if (DeviceAccessor.DeviceInteractions.StatusForm == null &&
                    !DeviceAccessor.DeviceInteractions.SuppressUiPrompts)
                {
                    return ResponseCodes.PcCancelled;
                }
                // When the PC side answered, its FormResponse decides the result: Yes sets true
                // and No leaves false, both returning Success; anything else is PcCancelled.
                if (PcCancelled())
                {
                    switch (DeviceAccessor.DeviceInteractions.InteractionModel.FormResponse)
                    {
                        case PcResponse.Yes:
                            retYesNo = true;
                            return ResponseCodes.Success;
                        case PcResponse.No:
                            return ResponseCodes.Success;
                        default:
                            return ResponseCodes.PcCancelled;
                    }
                }
                if (response.Length < 5)
                {
                    return ResponseCodes.Failure;
                }
                // The fifth character is the key pressed. ENTER or "Y" means yes, "0" means
                // cancel, ESC or "N" is a no that still returns Success, and anything else is
                // Failure.
                var inputByte = response.ToString()[4];
                switch (inputByte)
                {
                    case '\r': // ENTER
                    case 'Y':
                        retYesNo = true;
                        return ResponseCodes.Success;
                    case '0': // CANCEL
                        return ResponseCodes.Cancelled;
                    case '\x001B': // CLEAR
                    case 'N':
                        return ResponseCodes.Success;
                    default:
                        return ResponseCodes.Failure;
                }
            }
            catch (Exception e)
            {
                Log.LogException(e);
                return ResponseCodes.Failure;
            }
            finally
            {
                // ClearDisplay and Reset both do nothing while SuppressIdlePrompt is set, so in
                // that state the calling flow decides what is shown next.
                ClearDisplay();
                Reset();
                StandardMethodExit(MethodBase.GetCurrentMethod().Name);
            }
        }

        /// <summary>
        /// Asks for a tip on the numeric input form and returns the digits after the "21.0" code as
        /// an integer; "21.1" is a clear. Convert.ToInt32 throws on non-numeric text, and the catch
        /// turns that into Failure. A negative number becomes 0.
        /// </summary>
        public override ResponseCodes PromptTip(out int tipAmount)
        {
            tipAmount = 0;

            StandardMethodEnter(MethodBase.GetCurrentMethod().Name);
            try
            {
                ClearDisplay();
                // Uses the same "21." input command as PromptFleet with different fields and the
                // input.K3Z form; the fields are sent exactly as written.
                var sendCommand = new SensitiveString();
                sendCommand.Append((char) 2);
                sendCommand.Append("21.00116302");
                sendCommand.Append((char) 28);
                sendCommand.Append("4");
                sendCommand.Append((char) 28);
                sendCommand.Append("input.K3Z");
                sendCommand.Append((char) 3);
                if (!SendMessageToDevice(sendCommand))
                {
                    return ResponseCodes.Failure;
                }


                bool timedOut;
                // Like the other prompts, the device's answer is read only after the PC-cancel
                // checks below, so a closed status form wins over any key pressed.
                var response = WaitForMessage(UserPromptWaitTime, out timedOut, true);

                if (DeviceAccessor.DeviceInteractions.StatusForm == null && !DeviceAccessor.DeviceInteractions.SuppressUiPrompts && !DeviceAccessor.DeviceInteractions.SuppressStatusUi)
                {
                    return ResponseCodes.PcCancelled;
                }
                if (PcCancelled())
                {
                    return ResponseCodes.PcCancelled;
                }
                if (SensitiveString.IsNullOrEmpty(response))
                {
                    SuppressIdlePrompt = false;
                    return ResponseCodes.TimeOut;
                }
                // Four characters are needed for the code; an empty reply was already reported as
                // TimeOut above.
                if (response.Length < 4)
                {
                    return ResponseCodes.Failure;
                }
                var responseString = response.ToString().Substring(0, 4);
                switch (responseString)
                {
                    case "21.0":
                        var destuffedFleetResponse = response.ToString().Substring(4);
                        tipAmount = Convert.ToInt32(destuffedFleetResponse);
                        if (tipAmount < 0)
                            tipAmount = 0;
                        break;
                    case "21.1":
                        //Clear
                        return ResponseCodes.Cancelled;
                    default:
                        return ResponseCodes.Failure;
                }
            }
            catch (Exception e)
            {
                Log.LogException(e);
                return ResponseCodes.Failure;
            }
            finally
            {
                // Waits about 300 ms before Reset. Inside the two-step tip flow, Reset does
                // nothing because that flow sets SuppressIdlePrompt.
                SpinWait(301);
                Reset();
                StandardMethodExit(MethodBase.GetCurrentMethod().Name);
            }
            return ResponseCodes.Success;
        }

        /// <summary>
        /// Two-step tip flow: shows the amount with an "add tip?" question and, on yes, asks for
        /// the tip and then confirms the amount plus tip. SuppressIdlePrompt is forced true for the
        /// whole flow, so unforced ClearDisplay calls and the Reset calls inside the nested prompts
        /// do nothing, and the screens follow one another without the logo in between. A no answer
        /// returns Success with a tip of 0, and a declined total sets the tip to 0 and returns
        /// Cancelled.
        /// </summary>
        public override ResponseCodes PromptTip(Languages language, string amount, out int tipAmount)
        {
            tipAmount = 0;

            // The caller's value is saved here and put back in finally, before the last Reset, so
            // that Reset acts on the caller's own setting.
            var saveStateOfSlideShowLock = SuppressIdlePrompt;
            SuppressIdlePrompt = true;

            StandardMethodEnter(MethodBase.GetCurrentMethod().Name);
            try
            {
                ClearDisplay();                

                // The amount string is converted to pennies so the same value can be shown here
                // and later added to the tip in ConfirmAmountWithTip.
                var amountInPennies = StringUtilities.StringAmountToPennies(amount);

                var lineFeed = " ";
                // These subclasses get an HTML line break between the amount and the question; the
                // others show both on one line separated by a space.
                if (this is RbaIpp320UsEmv || this is RbaIpp320 || this is RbaIcmp122UsEmv)
                {
                    lineFeed = "<br />";
                }
                //We need to correctly display the input received
                var displayAmount = "$" + StringUtilities.PenniesToAmountString(amountInPennies);

                ResponseCodes responseCode = ResponseCodes.Failure;
                // French text is used only for RbaIpp320CaEmv when French is requested; every
                // other case shows English.
                if (this is RbaIpp320CaEmv && language == Languages.French)
                {
                    responseCode = DisplayFormWithCustomText(RbaForms.TipPrompt, MessageUtilities.GetGenericMessage(MessageUtilities.Messages.Amount, Languages.French) + " " + displayAmount + lineFeed + MessageUtilities.GetGenericMessage(MessageUtilities.Messages.PromptAddTip, Languages.French));
                }
                else
                {
                    responseCode = DisplayFormWithCustomText(RbaForms.TipPrompt, "AMOUNT " + displayAmount + lineFeed + "ADD TIP?");
                }

                if (responseCode != ResponseCodes.Success)
                {
                    return responseCode;
                }

                bool timedOut;
                var response = WaitForMessage(UserPromptWaitTime, out timedOut, true);

                if (DeviceAccessor.DeviceInteractions.StatusForm == null && !DeviceAccessor.DeviceInteractions.SuppressStatusUi)
                {
                    return ResponseCodes.PcCancelled;
                }
                if (PcCancelled())
                {
                    return ResponseCodes.PcCancelled;
                }
                if (SensitiveString.IsNullOrEmpty(response))
                {
                    SuppressIdlePrompt = false;
                    return ResponseCodes.TimeOut;
                }
                if (response.Length < 5)
                {
                    return ResponseCodes.Failure;
                }
              
                // Stays false for the "no" keys, which then fall through to Success with a tip of
                // 0.
                var confirmTip = false;
                var inputByte = response.ToString()[4];
                switch (inputByte)
                {
                    case '\r': // ENTER
                    case 'Y':
                        confirmTip = true;
                        break;
                    case '0': // CANCEL
                        return ResponseCodes.Cancelled;
                    case '\x001B': // CLEAR
                    case 'N':
                        confirmTip = false;
                        break;
                    default:
                        return ResponseCodes.Failure;
                }
 
                // The nested PromptTip returns its own code, so a cancel or timeout during tip
                // entry ends the whole flow with that code.
                if (confirmTip)
                {
                    responseCode = PromptTip(out tipAmount);

                    if (responseCode!= ResponseCodes.Success)
                    {
                        return responseCode;
                    }

                    bool _confirmAmountWithTip;
                    // Passes the amount in pennies and the tip separately; the confirmation screen
                    // shows their sum.
                    responseCode = ConfirmAmountWithTip(amountInPennies, tipAmount, out _confirmAmountWithTip, TransactionTypes.Unknown,language);

                    if (responseCode!=ResponseCodes.Success)
                    {
                        return responseCode;
                    }
                    if (!_confirmAmountWithTip)
                    {
                        tipAmount = 0;
                        return ResponseCodes.Cancelled;
                    }
                }
            }
            catch (Exception e)
            {
                Log.LogException(e);
                return ResponseCodes.Failure;
            }
            finally
            {
                //restore idle prompt state
                SuppressIdlePrompt = saveStateOfSlideShowLock;
                Reset();
                StandardMethodExit(MethodBase.GetCurrentMethod().Name);
            }
            return ResponseCodes.Success;
        }

        /// <summary>
        /// Each fleet prompt selects a three-digit code that is inserted into the "21." input
        /// command together with the input.K3Z form. An unlisted prompt is logged and returns
        /// Failure without sending anything. A "21.0" reply must carry at least one character after
        /// the code, and that text becomes the value.
        /// </summary>
        public override ResponseCodes PromptFleet(FleetPrompts prompt, out string value)
        {
            value = "";

            StandardMethodEnter(MethodBase.GetCurrentMethod().Name);
            try
            {
                ClearDisplay();

                string command;
                switch (prompt)
                {
                    case FleetPrompts.DriverId:
                        command = "236";
                        break;
                    case FleetPrompts.Id:
                        command = "242";
                        break;
                    case FleetPrompts.Odometer:
                        command = "239";
                        break;
                    case FleetPrompts.VehicleId:
                        command = "238";
                        break;
                    default:
                        Log.LogError("Invalid Fleet Prompt Sent to RbaDevice.PromptFleet");
                        return ResponseCodes.Failure;
                }
                var sendCommand = new SensitiveString();
                sendCommand.Append((char)2);
                // The code is followed by two field separators and the form name; the whole
                // command stays in a SensitiveString until it is sent.
                sendCommand.Append("21.00316" + command + ((char)28) + ((char)28) + "input.K3Z");
                sendCommand.Append((char)3);
                if (!SendMessageToDevice(sendCommand))
                {
                    return ResponseCodes.Failure;
                }

                bool timedOut;
                var response = WaitForMessage(UserPromptWaitTime, out timedOut, true);
                SetClosing();
                if (DeviceAccessor.DeviceInteractions.StatusForm == null && !DeviceAccessor.DeviceInteractions.SuppressStatusUi)
                {
                    return ResponseCodes.PcCancelled;
                }
                if (PcCancelled())
                {
                    return ResponseCodes.PcCancelled;
                }
                if (response.Length < 4)
                {
                    return ResponseCodes.Failure;
                }
                var responseString = response.ToString().Substring(0, 4);
                switch (responseString)
                {
                    case "21.0":
                        //Valid response!  destuff it and return
                        var destuffedFleetResponse = response.ToString().Substring(4);
                        if (destuffedFleetResponse.Length < 1)  //has no value returned
                            return ResponseCodes.Failure;
                        value = destuffedFleetResponse;
                        break;
                    case "21.1":
                        //Clear
                        return ResponseCodes.Cancelled;
                    default:
                        return ResponseCodes.Failure;
                }
            }
            catch (Exception e)
            {
                Log.LogException(e);
                return ResponseCodes.Failure;
            }
            finally
            {
                Reset();
                StandardMethodExit(MethodBase.GetCurrentMethod().Name);
            }
            return ResponseCodes.Success;
        }

        //Determine language at run-time
        protected virtual Languages GetDefaultCanadianLanguage()
        {
            //If we set the language earlier, then use that
            if (CurrentLanguage != Languages.Unknown)
                return CurrentLanguage;

            // Used when no language was set earlier. The configured name is parsed with
            // Enum.TryParse, which leaves the enum's default value when parsing fails, and an
            // empty setting keeps Unknown. Callers here act only on French, so any other result
            // shows English text.
            var defaultLanguage = Languages.Unknown;

            if (!string.IsNullOrEmpty(MyDeviceSettings.DefaultCanadianLanguage))
            {
                Enum.TryParse(MyDeviceSettings.DefaultCanadianLanguage, out defaultLanguage);
            }

            return defaultLanguage;
        }

        /// <summary>
        /// Hook for subclasses. The base does nothing and reports Success, so PromptManualCardData
        /// carries on.
        /// </summary>
        internal virtual ResponseCodes SetCurrentLanguageOnDevice()
        {
            return ResponseCodes.Success;
        }

        /// <summary>
        /// Asks for card data typed on the keypad. The device's current manual entry mode is read
        /// and changed only when it differs from promptOption, and the finally block writes the
        /// original mode back on every exit. Messages are in French only when
        /// GetDefaultCanadianLanguage returns French. A "23.0" reply is parsed like a swipe, with
        /// the entry method overridden when the reply contains "MANUALLY/ENTERED".
        /// </summary>
        public override ResponseCodes PromptManualCardData(ManualCardEntryOptions promptOption, SecureCardData cardData)
        {
            ManualCardEntryOptions originalManualCardEntryOption = DefaultManualCardEntryOption;

            StandardMethodEnter(MethodBase.GetCurrentMethod().Name);
            try
            {
                //first clear the display 
                ClearDisplay();

                //Localize default language from config only for CA device
                var defaultCanadianLanguage = GetDefaultCanadianLanguage();
                // The same text is shown before the prompt and again after a successful read, so
                // the entry screen is replaced once the data is in.
                string message = "PLEASE WAIT";
                if (defaultCanadianLanguage == Languages.French)
                {
                    message = MessageUtilities.GetGenericMessage(MessageUtilities.Messages.PleaseWait, Languages.French);
                }

                if (ShowMessage(message, null) != ResponseCodes.Success)
                {
                    return ResponseCodes.Failure;
                }

                // The read happens after PLEASE WAIT is shown. When the read fails,
                // GetManualEntryMode reports AccountExpirationCVV.
                originalManualCardEntryOption = GetManualEntryMode();
                // A failed mode change returns PcCancelled if the PC side cancelled in the
                // meantime, otherwise Failure. The finally block still restores the original mode.
                if (originalManualCardEntryOption != promptOption)
                    if (SetManualEntryMode(promptOption) != ResponseCodes.Success)
                        return PcCancelled() ? ResponseCodes.PcCancelled : ResponseCodes.Failure;

                //set language on device   
                var responseCodes = SetCurrentLanguageOnDevice();

                if (responseCodes != ResponseCodes.Success)
                {
                    return responseCodes;
                }

                //Display Screen           
                var enterCardMessage = "ENTER CARD DATA";
                if (defaultCanadianLanguage == Languages.French)
                {
                    enterCardMessage = MessageUtilities.GetGenericMessage(MessageUtilities.Messages.EnterCardData, Languages.French);
                }

                // Sends "23." with the prompt text followed by two field separators; here the STX
                // is part of the literal rather than added by the prefix overload.
                if (!SendMessageToDevice("\u000223." + enterCardMessage + "\x001C\x001C" + ""))
                {
                    return ResponseCodes.Failure;
                }

                bool timedOut;
                var response = WaitForMessage(UserPromptWaitTime, out timedOut, true);

                SetClosing();
                if (DeviceAccessor.DeviceInteractions.StatusForm == null && !DeviceAccessor.DeviceInteractions.SuppressStatusUi)
                {
                    return ResponseCodes.PcCancelled;
                }
                if (PcCancelled())
                {
                    return ResponseCodes.PcCancelled;
                }
                if (response.Length < 4)
                {
                    return ResponseCodes.Failure;
                }
                // The reply code is taken from the SensitiveString before conversion, so only four
                // characters are turned into a plain string.
                var responseString = response.Substring(0, 4).ToString();
                switch (responseString)
                {
                    case "23.0":
                        // As in the swipe prompts, parsing starts after the code and one more
                        // character.
                        var swipedData = response.Substring(5);

                        if (cardData.ParseTrackData(RbaParseTrackData(swipedData), true) != CardDataParseResult.Success)
                        {
                            cardData.Clear();
                            return ResponseCodes.Failure;
                        }
                        cardData.CardEntryMethod = RbaUtility.GetCardEntryMethodFromDeviceResponse(response);
                        if (response.Contains("MANUALLY/ENTERED"))
                            cardData.CardEntryMethod = CardEntryMethods.ManuallyEntered;
                        
                        break;
                    case "23.2":
                        SuppressIdlePrompt = false;
                        return ResponseCodes.Cancelled;
                    default:
                        SuppressIdlePrompt = false;
                        return ResponseCodes.Failure;
                }

                //First clear message off display
                if (ShowMessage(message, null) != ResponseCodes.Success)
                {
                    return ResponseCodes.Failure;
                }
            }
            catch (Exception e)
            {
                Log.LogException(e);
                return ResponseCodes.Failure;
            }
            finally
            {
                // Runs on every exit path, including success, so the device leaves this prompt in
                // the mode it had before. If an exception happened before the mode was read, the
                // default option is written.
                SetManualEntryMode(originalManualCardEntryOption);
                StandardMethodExit(MethodBase.GetCurrentMethod().Name);
            }
            return ResponseCodes.Success;
        }

        /// <summary>
        /// Wraps the text with RbaUtility.ParseDisplayText and drops lines from the end beyond
        /// DisplayTextRowCount, so long text loses its tail. A single line is shown as the header
        /// of the logo form, with spaces and line breaks trimmed. Two or more lines go into the
        /// message forms through ShowMessage with an empty header.
        /// </summary>
        public override ResponseCodes DisplayText(string text)
        {
            var wrappedText = RbaUtility.ParseDisplayText(text, DisplayTextCollumnWidth);
            while (wrappedText.Count > DisplayTextRowCount)
            {
                wrappedText.RemoveAt(wrappedText.Count - 1);
            }

            if (wrappedText.Count == 1)
            {
                return ShowMessage(wrappedText[0].Trim(' ', '\r', '\n'));
            }

            return ShowMessage("", wrappedText.ToArray());
        }

        /// <summary>
        /// Same as DisplayText, but lines are removed from the start, so the last
        /// DisplayTextRowCount lines remain on screen.
        /// </summary>
        public override ResponseCodes DisplayScrollingText(string text)
        {
            var wrappedText = RbaUtility.ParseDisplayText(text, DisplayTextCollumnWidth);

            while (wrappedText.Count > DisplayTextRowCount)
            {
                wrappedText.RemoveAt(0);
            }

            if (wrappedText.Count == 1)
            {
                return ShowMessage(wrappedText[0].Trim(' ', '\r', '\n'));
            }

            return ShowMessage("", wrappedText.ToArray());
        }

        /// <summary>
        /// Signature prompt without extra text, which selects the plain sign.K3Z form.
        /// </summary>
        public override ResponseCodes PromptSignature(string title, out string retFileName, bool displaySignature)
        {
            return PromptSignatureEx2(title, string.Empty, out retFileName, displaySignature);
        }

        #endregion
        #region [ Device ]

        /// <summary>
        /// Shows the signature form and waits for the cardholder. It then reads the image into a
        /// temporary bitmap file and, when displaySignature is set and a status form exists, lets
        /// the PC operator accept, retry or decline it. A reply containing "20.1" or "20.2" is a
        /// cancel, and one without "20.0" is a failure. A retry from the PC calls this method
        /// again, so each nested call runs its own finally block with a one-second pause and Reset.
        /// </summary>
        public override ResponseCodes PromptSignatureEx2(string title, string displayText, out string retFileName, bool displaySignature)
        {
            retFileName = "";
            StandardMethodEnter(MethodBase.GetCurrentMethod().Name);
            try
            {
                ClearDisplay();
                var sendString = new SensitiveString();

                // The command is "20.", the title or a default, a field separator and the form:
                // CustSign.K3Z when displayText is given, otherwise sign.K3Z. The command is kept
                // so it can be resent if the first signature read fails.
                sendString.Append(((char)2));
                sendString.Append("20.");
                if (!string.IsNullOrWhiteSpace(title))
                {
                    sendString.Append(title);
                }
                else
                {
                    sendString.Append("Please Enter Signature");
                }

                sendString.Append(((char)28));
                if (!string.IsNullOrWhiteSpace(displayText))
                {
                    sendString.Append("CustSign.K3Z");
                }
                else
                {
                    sendString.Append("sign.K3Z");
                }

                sendString.Append(((char)3));

                if (!SendMessageToDevice(sendString))
                {
                    return ResponseCodes.Failure;
                }

                bool timedOut;
                // Report the signature text on the device
                if (!string.IsNullOrWhiteSpace(displayText))
                {
                    // The text lines are added after the form is sent and are wrapped at
                    // SignatureTextCollumnWidth.
                    var linesOfText = RbaUtility.ParseDisplayText(displayText, SignatureTextCollumnWidth);
                    foreach (var line in linesOfText)
                    {
                        AddLineItemToDisplay(line);
                    }
                }

                var response = WaitForMessage(UserPromptWaitTime, out timedOut, true);
                if (response.Contains("20.1") || response.Contains("20.2"))
                {
                    return ResponseCodes.Cancelled;
                }
                if (!response.Contains("20.0"))
                {
                    return ResponseCodes.Failure;
                }
                // Needs the fifth character, which holds the key that ended signing.
                if (response.Length < 5)
                {
                    return ResponseCodes.Failure;
                }
                // ESC, "0" and "N" cancel. ENTER, "1" to "4" and "Y" accept and lead to the
                // signature download.
                var inputByte = response.ToString()[4];
                switch (inputByte)
                {
                    case '\x001B':
                    case '0':
                    case 'N':
                        return ResponseCodes.Cancelled;
                    case '\r':
                    case '1':
                    case '2':
                    case '3':
                    case '4':
                    case 'Y':
                        // One retry: after a failed download, the same prompt is shown again and
                        // must produce another "20.0" reply and a good download, otherwise the
                        // result is Failure.
                        if (RetrieveSignature(out retFileName) == ResponseCodes.Failure)
                        {
                            if (!SendMessageToDevice(sendString))
                            {
                                return ResponseCodes.Failure;
                            }

                            response = WaitForMessage(UserPromptWaitTime, out timedOut, true);
                            if (!response.Contains("20.0"))
                            {
                                return ResponseCodes.Failure;
                            }
                            if (RetrieveSignature(out retFileName) == ResponseCodes.Failure)
                            {
                                return ResponseCodes.Failure;
                            }
                        }

                        // PC cancellation is checked only after the image exists; both exits call
                        // Reset here as well as the one in finally.
                        SetClosing();
                        if (DeviceAccessor.DeviceInteractions.StatusForm == null && !DeviceAccessor.DeviceInteractions.SuppressStatusUi && !DeviceAccessor.DeviceInteractions.SuppressUiPrompts)
                        {
                            Reset();
                            return ResponseCodes.PcCancelled;
                        }
                        if (PcCancelled())
                        {
                            Reset();
                            return ResponseCodes.PcCancelled;
                        }

                        var returnValue = ResponseCodes.Success;
                        if (displaySignature)
                        {
                            ClearDisplay();
                            if (DeviceAccessor.DeviceInteractions.StatusForm != null)
                            {
                                DeviceAccessor.DeviceInteractions.StatusForm.UpdatePcSignature(retFileName);

                                // Polls the PC response every 100 ms while pumping UI events, and
                                // leaves only on Retry, Cancelled, Accept or Decline. Any other
                                // value keeps it waiting, with no time limit. Accept is the only
                                // way to reach Success on this path.
                                while (true)
                                {
                                    // Check if a response has been received
                                    SpinWait(100);
                                    CrossPlatformUtilities.ApplicationDoEvents();
                                    var pcResponse = GetPcResponse();
                                    if (pcResponse == PcResponse.Retry)
                                    {
                                        try
                                        {
                                            DeviceAccessor.DeviceInteractions.StatusForm.UpdatePcSignature(null);
                                            // Clears the displayed image first, then restarts the
                                            // whole prompt with displaySignature forced true. An
                                            // exception during the retry becomes Failure.
                                            return PromptSignatureEx2(title, displayText, out retFileName, true); 
                                        }
                                        catch (Exception)
                                        {
                                            return ResponseCodes.Failure; 
                                        }

                                    }
                                    if (pcResponse == PcResponse.Cancelled)
                                    {
                                        return ResponseCodes.Cancelled;
                                    }
                                    if (pcResponse == PcResponse.Accept)
                                    {
                                        break;
                                    }
                                    if (pcResponse == PcResponse.Decline)
                                    {
                                        return ResponseCodes.Cancelled;
                                    }
                                }
                            }
                            returnValue = ResponseCodes.Success;
                        }

                        return returnValue;
                    default:
                        return ResponseCodes.Failure;
                }
            }
            catch (Exception e)
            {
                Log.LogException(e);
                return ResponseCodes.Failure;
            }
            finally
            {
                // Always clears the screen, waits a second and resets, including after a
                // successful signature.
                ClearDisplay();
                SpinWait(1000);
                Reset();
                StandardMethodExit(MethodBase.GetCurrentMethod().Name);
            }
        }

        /// <summary>
        /// The language is ignored; the amount is confirmed with the English transaction-type label
        /// from GetTranTypeString.
        /// </summary>
        public override ResponseCodes ConfirmAmount(Languages language, TransactionTypes transactionType, int amount, out bool yesOrNo)
        {
            return ConfirmAmount(amount, out yesOrNo, transactionType);
        }

        /// <summary>
        /// Writes the slide table for slots 1 to 30 from the .jpg files in the Slides folder and
        /// verifies each entry by reading it back. A slot is enabled ("111") only when a file named
        /// AD&lt;n&gt;.JPG exists and slides are enabled; otherwise it gets "000". The logo is
        /// shown in finally whatever the outcome.
        /// </summary>
        public override ResponseCodes UpdateSlideSettings()
        {

            StandardMethodEnter(MethodBase.GetCurrentMethod().Name);
            try
            {
                Init();
                StopSlideShow();
                // Locks slides, so StartAdvertising leaves the timer alone and StartSlideShow
                // reports Failure while the table is being rewritten.
                SlideShowLocked = true;
                BringDeviceOffline(false);
                var folderName = _io.Path.Combine(CrossPlatformUtilities.GetCommonApplicationFolder(), CommonAppDataSubFolder, "Slides");
                // File names are made relative to the Slides folder and upper-cased, so "ad3.jpg"
                // in the folder matches the check for "AD3.JPG". Files in subfolders keep their
                // subfolder prefix and so never match.
                var slides = _io.Directory.EnumerateFiles(folderName, "*.*", SearchOption.AllDirectories).Where(s => s.EndsWith(".jpg", StringComparison.OrdinalIgnoreCase)).ToArray().Select(file => file.Replace(folderName + CrossPlatformUtilities.GetCrossPlatformPathSlitterCharacter(), "").ToUpper()).ToList();

                for (int i = 1; i <= 30; i++)
                {
                    bool slideExist = slides.Contains("AD" + i + ".JPG");

                    var enabled = "000";
                    if (slideExist && (MyDeviceSettings.SlideShowEnabled != 0))
                    {
                        enabled = "111";
                    }

                    var spaceString = " ";
                    // SlideShowPause is multiplied by 10 and capped at 999, so a setting of 5
                    // gives 50 and a setting of 150 gives 999.
                    var pause = 10 * MyDeviceSettings.SlideShowPause;

                    // Slots 1 to 9 get one more space after the name, and pauses under 100 get one
                    // more space before the number.
                    if (i >= 10)
                        spaceString = "";

                    if (pause > 999)
                        pause = 999;

                    var spaceString2 = " "; 

                    if (pause > 99)
                        spaceString2 = "";

                    // For slot 3 with pause 50 the entry is "10", GS, "13", GS, "AD3.JPG" followed
                    // by seven spaces, then "50 1111111 00:00 24:00 " and the enable flag. Slot 12
                    // with pause 999 has five spaces after its name.
                    var slideText = "10\x001D" + (i+10) + "\x001D" + "AD" + i + ".JPG   " + spaceString + "  " + spaceString2 + pause + " 1111111 00:00 24:00 " + enabled;

                    SensitiveString response = new SensitiveString();
                    // The write must be answered with "60.2", and the read-back of section 10,
                    // index i+10, must contain exactly the text written, so any difference in how
                    // the device returns the entry fails the update.
                    SendMessageToDeviceAndGetResponse("60.", slideText, response, false, DeviceTimeout);
                    if (!response.Contains("60.2"))
                    {
                        return ResponseCodes.Failure;
                    }
                    SendMessageToDeviceAndGetResponse("61.", "10\x001D" + (i+10) , response, false, DeviceTimeout);
                    if (!response.Contains(slideText))
                    {
                        return ResponseCodes.Failure;
                    }
                }

                return ResponseCodes.Success;
            }
            catch (Exception ex)
            {
                Log.LogException(ex);
                return ResponseCodes.Failure;
            }
            finally
            {
                ShowLogo();
                StandardMethodExit(MethodBase.GetCurrentMethod().Name);
            }
        }

        /// <summary>
        /// Asks the operator to confirm, lets them pick a PNG, copies it to CustomLogo.png in the
        /// device's local folder, sends that file to the device, and then reboots the device while
        /// wait screens are shown.
        /// </summary>
        public override ResponseCodes UpdateLogo()
        {
            StandardMethodEnter(MethodBase.GetCurrentMethod().Name);
            try
            {
                var validationCode = ValidateDevice();
                if (validationCode != ResponseCodes.Success)
                {
                    return validationCode;
                }
                if (CrossPlatformUtilities.Utility.GenerateMessageBox("New logo must be .png format with size of " + LogoSize + " pixels    Continue?", "Notice",
                                                                      CrossPlatformMessageBoxIcon.Warning,
                                                                      CrossPlatformMessageBoxButtons.YesNo) ==
                    CrossPlatformDialogResults.No)
                {
                    return ResponseCodes.Cancelled;
                }
                string imatgeFilePath;
                // A dialog result other than Ok cancels only when no path came back; a non-blank
                // path still goes on to the copy.
                if (CrossPlatformUtilities.Utility.ShowOpenFileDialog(out imatgeFilePath, "Logo Files |*.png") != CrossPlatformDialogResults.Ok)
                {
                    if (string.IsNullOrWhiteSpace(imatgeFilePath))
                    {
                        return ResponseCodes.Cancelled;
                    }
                }

                var fileDir = _io.Path.Combine(CrossPlatformUtilities.GetCommonApplicationFolder(), CommonAppDataSubFolder);
                // The local copy is overwritten each time, so the device receives the most
                // recently chosen file under the fixed name.
                _io.File.Copy(imatgeFilePath, _io.Path.Combine(fileDir, "CustomLogo.png"), true);
                DeviceInteractions.ShowWaitScreen("Copying File");
                // Uses CopySingleFile without unpacking, whereas the bulk loads go through
                // CopyFile.
                if (CopySingleFile(_io.Path.Combine(fileDir, "CustomLogo.png"), false) != ResponseCodes.Success)
                {
                    DeviceInteractions.CloseWaitScreen("Copying File");
                    return ResponseCodes.Failure;
                }
                DeviceInteractions.CloseWaitScreen("Copying File");

                CrossPlatformUtilities.Utility.GenerateMessageBox("Logo copied to device. The device will now restart", "Notice", CrossPlatformMessageBoxIcon.Warning, CrossPlatformMessageBoxButtons.Ok);

                DeviceInteractions.ShowWaitScreen("Device Restarting");
                if (RebootDevice() != ResponseCodes.Success)
                {
                    DeviceInteractions.CloseWaitScreen("Device Restarting");
                    return ResponseCodes.Failure;
                }
                DeviceInteractions.CloseWaitScreen("Device Restarting");
                return ResponseCodes.Success;
            }
            catch (Exception e)
            {
                Log.LogException(e);
                return ResponseCodes.Failure;
            }
            finally
            {
                StandardMethodExit(MethodBase.GetCurrentMethod().Name);
            }
        }



        /// <summary>
        /// Headless callers (status UI suppressed) load the files directly, with a new
        /// BackgroundWorker used only to carry progress reports. Otherwise the setup model is given
        /// this device, and the load-forms window runs the transfer.
        /// </summary>
        public override ResponseCodes LoadSlides()
        {
            StandardMethodEnter(MethodBase.GetCurrentMethod().Name);
            try
            {
                if (DeviceAccessor.DeviceInteractions.SuppressStatusUi)
                {
                    var backgroundWorker = new BackgroundWorker { WorkerReportsProgress = true };
                    return CopyFilesToDevice(backgroundWorker);
                }
                DeviceSetup.SetupModel.LoadForms = new Models.ModelDeviceLoadForms();
                DeviceSetup.SetupModel.Ppd = this;
                return VelraLio.Hardware.PinPad.Classes.DeviceAccessor.DeviceLoadForms.ShowDeviceLoadForms();
            }
            catch (Exception ex)
            {
                Log.LogException(ex);
                Reset();
                return ResponseCodes.Failure;
            }
            finally
            {
                StandardMethodExit(MethodBase.GetCurrentMethod().Name);
            }
        }

        /// <summary>
        /// Sends "11." and reads the two characters after the three-character code as the status
        /// number; everything from index 5 on is returned as display text. For example, a reply
        /// "11.07TEXT" gives status 7 and text "TEXT".
        /// </summary>
        internal virtual ResponseCodes GetStatus(out RbaStatus status, out string displayText)
        {
            status = RbaStatus.ErrorGettingStatus;
            displayText = string.Empty;
            var response = new SensitiveString();
            ResponseCodes responseCodes = SendMessageToDeviceAndGetResponse("11.", "", response, false, DeviceTimeout);
            if (responseCodes != ResponseCodes.Success)
            {
                return responseCodes;
            }

            int statusVal;
            if (!int.TryParse(response.Substring(3, 2).ToString(), out statusVal))
            {
                return ResponseCodes.Failure;
            }

            status = (RbaStatus)statusVal;
            displayText = response.Substring(5).ToString();
            return ResponseCodes.Success;
        }
        #endregion

        #region [ Bgw Functions ]

        /// <summary>
        /// Full content load. It brings the device online, validates it, copies slide images, then
        /// the installation files for the device's version, then the package files. After that it
        /// reboots, re-initializes, stores the installation's forms version and applies manual and
        /// user settings. Slides stay locked for the duration and are unlocked in finally. Any
        /// failed file stops the load, and when UI is allowed a message box names the file.
        /// </summary>
        public override ResponseCodes CopyFilesToDevice(BackgroundWorker backgroundWorker)
        {
            SlideShowLocked = true;
            StandardMethodEnter(MethodBase.GetCurrentMethod().Name);
            try
            {
                backgroundWorker.ReportProgress(0, new[] { "Bringing Device Online: ", "" });
                bool isV4Device = false;
                string deviceID ="";
                // The V4 flag decides whether .PARV4 files are included in stage 2. This call runs
                // before Init, and GetDeviceID returns Failure with the flag false while the
                // device is not yet initialized.
                var responseCode = GetDeviceID(out deviceID, out isV4Device);
                Init();
                StopSlideShow();
                RbaStatus status;
                string displayText;
                // Status is read before and after bringing the device online; neither result is
                // checked.
                GetStatus(out status, out displayText);
                BringDeviceOnline();
                GetStatus(out status, out displayText);
                ClearPcResponse();
                backgroundWorker.ReportProgress(0, new[] { "Locating Files: ", "" });
                responseCode = ValidateDevice();
                if (responseCode != ResponseCodes.Success)
                {
                    return responseCode;
                }
                var singlesFolder = _io.Path.Combine(CrossPlatformUtilities.GetCommonApplicationFolder(), CommonAppDataSubFolder, "Slides");
                // Clearing the cache makes GetRbaVersion below fetch fresh device information, so
                // the folder matches the firmware currently on the device.
                ClearDeviceCache();
                // The version string is appended right after the subfolder's trailing backslash,
                // so DeviceFolderName "X" and version "Y" give a path ending in X\Y. A missing
                // folder means there is no content for this version, and the load ends with
                // Cancelled.
                var installationFolder = _io.Path.Combine(CrossPlatformUtilities.GetCommonApplicationFolder(), CommonAppDataSubFolder + GetRbaVersion());
                if (!_io.Directory.Exists(installationFolder))
                {
                    var messageText = string.Empty;
                    messageText += "Error in configuration. Device folder not located.";
                    messageText += " \n\nExpected RBA Version: " + MinimumRbaVersion + " - Device RBA Version: " + GetRbaVersion();
                    messageText += " \n\nDevice not configured correctly";
                    if (!DeviceAccessor.DeviceInteractions.SuppressStatusUi)
                    {
                        CrossPlatformUtilities.Utility.GenerateMessageBox(messageText, "Error",
                                                                          CrossPlatformMessageBoxIcon.Error,
                                                                          CrossPlatformMessageBoxButtons.Ok);
                    }
                    
                    return ResponseCodes.Cancelled;
                }

                if (_io.Directory.Exists(singlesFolder))
                {
                    // Stage 1 takes the .png and .jpg files under Slides, including subfolders.
                    // Progress is the file number times 100 divided by the file count, so file 3
                    // of 4 reports 75. An empty folder skips the loop, so the count is never used
                    // as a divisor.
                    var singlesFilesPaths = _io.Directory.EnumerateFiles(singlesFolder, "*.*", SearchOption.AllDirectories).Where(s => s.EndsWith(".png", StringComparison.OrdinalIgnoreCase) || s.EndsWith(".jpg", StringComparison.OrdinalIgnoreCase)).ToArray();
                    int fileCount = singlesFilesPaths.Length;
                    int currentFileNumber = 1;
                    const int stageCount = 3;

                    // Stage 1
                    foreach (var singleFilePath in singlesFilesPaths)
                    {
                        backgroundWorker.ReportProgress((currentFileNumber * 100) / fileCount, new[] { "Copying Files - Stage 1: ", "File " + currentFileNumber + " of " + fileCount });
                        var copyFileReponse = CopyFile(singleFilePath, currentFileNumber, fileCount, 1, stageCount, backgroundWorker);
                        if (copyFileReponse != ResponseCodes.Success)
                        {
                            if (!DeviceAccessor.DeviceInteractions.SuppressStatusUi)
                            {
                                CrossPlatformUtilities.Utility.GenerateMessageBox("Error Copying File : " + singleFilePath,
                                                              "Error", CrossPlatformMessageBoxIcon.Error, CrossPlatformMessageBoxButtons.Ok);
                            }
                            Log.LogError("Error Copying File : " + singleFilePath);
                            return ResponseCodes.Failure;
                        }
                        currentFileNumber = currentFileNumber + 1;
                    }
                }

                // Stage 2 takes .MP4, .PAR, .k3z, .png, .jpg, .XML and .gif files, plus .PARV4 on
                // V4 devices; CopyFile renames .PARV4 files before sending them.
                string[] installationFolderFiles = _io.Directory.EnumerateFiles(installationFolder, "*.*", SearchOption.AllDirectories).Where(s => s.EndsWith(".MP4", StringComparison.OrdinalIgnoreCase) || s.EndsWith(".PAR", StringComparison.OrdinalIgnoreCase) || (s.EndsWith(".PARV4", StringComparison.OrdinalIgnoreCase) && isV4Device) || s.EndsWith(".k3z", StringComparison.OrdinalIgnoreCase) || s.EndsWith(".png", StringComparison.OrdinalIgnoreCase) || s.EndsWith(".jpg", StringComparison.OrdinalIgnoreCase) || s.EndsWith(".XML", StringComparison.OrdinalIgnoreCase) || s.EndsWith(".gif", StringComparison.OrdinalIgnoreCase)).ToArray();
                int fileCounter = installationFolderFiles.Length;
                int currentFileNumbe = 1;
                // The stage numbers and this count only label the progress text.
                const int InstallationFolderStageCount = 3;

                // Stage 2
                foreach (var installationFolderFile in installationFolderFiles)
                {
                    backgroundWorker.ReportProgress((currentFileNumbe * 100) / fileCounter, new[] { "Copying Files - Stage 2: ", "File " + currentFileNumbe + " of " + fileCounter });
                    var copyFileReponse = CopyFile(installationFolderFile, currentFileNumbe, fileCounter, 2, InstallationFolderStageCount, backgroundWorker);
                    if (copyFileReponse != ResponseCodes.Success)
                    {
                        if (!DeviceAccessor.DeviceInteractions.SuppressStatusUi)
                        {
                            CrossPlatformUtilities.Utility.GenerateMessageBox("Error Copying File : " + installationFolderFile,
                                                          "Error", CrossPlatformMessageBoxIcon.Error, CrossPlatformMessageBoxButtons.Ok);
                        }
                        Log.LogError("Error Copying File : " + installationFolderFile);
                        return ResponseCodes.Failure;
                    }
                    currentFileNumbe = currentFileNumbe + 1;
                }

                // Stage 3
                installationFolderFiles = _io.Directory.EnumerateFiles(installationFolder, "*.*", SearchOption.AllDirectories).Where(s => s.EndsWith(".PGZ", StringComparison.OrdinalIgnoreCase) || s.EndsWith(".TGZ", StringComparison.OrdinalIgnoreCase)).ToArray();
                // Stage 3 sends the .PGZ and .TGZ packages last, after every other file.
                fileCounter = installationFolderFiles.Length;
                currentFileNumbe = 1;

                foreach (var installationFolderFile in installationFolderFiles)
                {
                    backgroundWorker.ReportProgress((currentFileNumbe * 100) / fileCounter, new[] { "Copying Files - Stage 3: ", "File " + currentFileNumbe + " of " + fileCounter });
                    var copyFileReponse = CopyFile(installationFolderFile, currentFileNumbe, fileCounter, 3, InstallationFolderStageCount, backgroundWorker);
                    if (copyFileReponse != ResponseCodes.Success)
                    {
                        if (!DeviceAccessor.DeviceInteractions.SuppressStatusUi)
                        {
                            CrossPlatformUtilities.Utility.GenerateMessageBox("Error Copying File : " + installationFolderFile,
                                                          "Error", CrossPlatformMessageBoxIcon.Error, CrossPlatformMessageBoxButtons.Ok);
                        }
                        Log.LogError("Error Copying File : " + installationFolderFile);
                        return ResponseCodes.Failure;
                    }
                    currentFileNumbe = currentFileNumbe + 1;
                }

                backgroundWorker.ReportProgress(100, new[] { "Copying Files: ", "Restarting Device" });
                // The reboot closes the port, so Init must reopen the connection before anything
                // else is sent.
                if (RebootDevice() != ResponseCodes.Success)
                {
                    return ResponseCodes.Failure;
                }

                // Init is tried once and then up to seven more times, three seconds apart.
                var responseCodes = Init();
                int retryCounter = 1;
                while (responseCodes != ResponseCodes.Success && retryCounter < 8)
                {
                    SpinWait(3000);
                    responseCodes = Init();
                    retryCounter++;
                }

                if (retryCounter == 8)
                {
                    return ResponseCodes.Failure;
                }

                backgroundWorker.ReportProgress(100, new[] { "Copying Files: ", "Setting Version On Device" });
                string formVersion;
                // The version stored on the device is the installation's CRC32 hash from
                // UpdateHelper, so the device's stored value reflects the files that were just
                // loaded.
                if (GetFormVersionFromInstallation(out formVersion) != ResponseCodes.Success)
                {
                    return ResponseCodes.Failure;
                }

                if (SetFormVersionOnDevice(formVersion) != ResponseCodes.Success)
                {
                    return ResponseCodes.Failure;
                }

                // Manual settings come from GetManualSettingsList, which is empty in the base, so
                // this step applies nothing unless a subclass supplies entries.
                if (UpdateDeviceConfigurationManually(GetManualSettingsList()) != ResponseCodes.Success)
                {
                        return ResponseCodes.Failure;
                }

                if (LoadUserSettings() != ResponseCodes.Success)
                {
                    return ResponseCodes.Failure;
                }

                backgroundWorker.ReportProgress(100, new[] { "Copying Files: ", "File Copy Completed" });
                return ResponseCodes.Success;
            }
            catch (Exception ex)
            {
                Log.LogException(ex);
                return ResponseCodes.Failure;
            }
            finally
            {
                // Runs on every exit, so a failed load does not leave slides locked.
                SlideShowLocked = false;
                StandardMethodExit(MethodBase.GetCurrentMethod().Name);
            }
        }

        /// <summary>
        /// Sets the daily reboot time when the device is V4 or already has daily reboots enabled;
        /// otherwise nothing is written and Success is returned. The time comes from
        /// GetNextRebootTime and is applied with the device taken offline instead of soft-reset.
        /// </summary>
        protected ResponseCodes LoadUserSettings()
        {
            bool isV4Device;
            var deviceID = "";
            GetDeviceID(out deviceID, out isV4Device);
            if (!isV4Device && !DailyRebootsEnabled())
            {
                return ResponseCodes.Success;
            }
            string rebootTime;
            var response = GetNextRebootTime(out rebootTime, DateTime.Now);

            if (response != ResponseCodes.Success)
            {
                Log.LogError("Next reboot time cannot be set on device");
                return ResponseCodes.Failure;
            }

            var deviceConfigurations = PrepareDeviceRebootConfig(rebootTime);

            if (deviceConfigurations != null && deviceConfigurations.Count > 0)
            {
                response = ApplyDeviceConfigurationsAndValidate(deviceConfigurations, true);
                if (response != ResponseCodes.Success)
                {
                    Log.LogError("Next reboot time cannot be set on device");
                    return ResponseCodes.Failure;
                }
            }

            return response;
        }
        /// <summary>
        /// Entries are pairs of a "section_variable" key and a value for
        /// UpdateDeviceConfigurationManually; the base returns none.
        /// </summary>
        protected virtual List<string[]> GetManualSettingsList()
        {
            return new List<string[]>();
        }

        /// <summary>
        /// Applies each pair in order and stops at the first failure. The key is split on "_" into
        /// section and variable numbers, so "7_45" gives section 7, variable 45. A key that doesn't
        /// parse is logged and returns Failure, and the exception text is logged only when
        /// isDebugSecure is set.
        /// </summary>
        private ResponseCodes UpdateDeviceConfigurationManually(List<string[]> settingsToApply)
        {
            foreach (var setting in settingsToApply)
            {
                int sectionID, variableID;
                try
                {
                    var keys = setting[0].Split('_');
                    sectionID = int.Parse(keys[0]);
                    variableID = int.Parse(keys[1]);

                }
                catch (Exception e)
                {
                    if (Common.Utilities.Settings.Mode.isDebugSecure)
                        Log.LogError(e.ToString());
                    Log.LogError("Unable To Apply Manual Configuration to the Device");
                    return ResponseCodes.Failure;
                }

                // setting[1] is written as given; SetConfigDfsVariable reads it back and compares.
                var response = SetConfigDfsVariable(sectionID, variableID, setting[1]);

                if (response != ResponseCodes.Success)
                {
                    return response;
                }
            }
            return ResponseCodes.Success;
        }

        /// <summary>
        /// Writes one configuration value with "60." and verifies it. The device goes offline, the
        /// write must be answered with "60.2", the device goes offline again, and the value read
        /// back with GetConfigDfsVariable must equal the value written; otherwise the result is
        /// Failure.
        /// </summary>
        internal virtual ResponseCodes SetConfigDfsVariable(int sectionId, int variableId, string value)
        {
            var responseCodes = BringDeviceOffline(true);
            if (responseCodes != ResponseCodes.Success)
            {
                return responseCodes;
            }

            var response = new SensitiveString();
            responseCodes = SendMessageToDeviceAndGetResponse("60.", sectionId + ((char) 29).ToString() + variableId + ((char) 29) + value, response, false, DeviceTimeout);
            if (responseCodes != ResponseCodes.Success)
            {
                return responseCodes;
            }
            if (!response.StartsWith("60.2"))
            {
                return ResponseCodes.Failure;
            }
            responseCodes = BringDeviceOffline(true);
            if (responseCodes != ResponseCodes.Success)
            {
                return responseCodes;
            }
            string getValue;
            responseCodes = GetConfigDfsVariable(sectionId, variableId, out getValue);
            if (responseCodes != ResponseCodes.Success)
            {
                return responseCodes;
            }
            return (getValue == value ? ResponseCodes.Success : ResponseCodes.Failure);
        }

        /// <summary>
        /// Reads one value with "61.". The reply must start with "61.2", and the value is
        /// everything after the last group separator (char 29).
        /// </summary>
        internal ResponseCodes GetConfigDfsVariable(int sectionId, int variableId, out string value)
        {
            value = string.Empty;

            var response = new SensitiveString();
            var responseCodes = SendMessageToDeviceAndGetResponse("61.", sectionId + ((char)29).ToString() + variableId, response, false, DeviceTimeout);
            if (responseCodes != ResponseCodes.Success)
            {
                return responseCodes;
            }

            if (!response.StartsWith("61.2"))
            {
                return ResponseCodes.Failure;
            }
            var delimeter = response.LastIndexOf((char)29);
            value = response.ToString().Substring(delimeter + 1);
            return ResponseCodes.Success;
        }

        #endregion
        #region [ Device Specs ]
        /// <summary>
        /// The serial number is the third output of GetDeviceInfo; the other two outputs share one
        /// discarded variable.
        /// </summary>
        public override ResponseCodes GetCanadianDebitSerialNo(out string serialNo)
        {
            string dummy;
            return GetDeviceInfo(out dummy, out dummy, out serialNo);
        }

        public override ResponseCodes GetDeviceRBAVersion(out string RBAVersion)
        {
            string dummy;
            return GetDeviceInfo(out RBAVersion, out dummy, out dummy);
        }

        /// <summary>
        /// Shows the CustomLogo form with the default message. DisplayFormWithCustomText does not
        /// treat a "24.9" reply as a failure for this form.
        /// </summary>
        public override ResponseCodes ShowLogo()
        {
            StandardMethodEnter(MethodBase.GetCurrentMethod().Name);
            try
            {
                var responseCodes = DisplayFormWithCustomText(RbaForms.CustomLogo, DefaultMessageToDisplay);
                if (responseCodes != ResponseCodes.Success)
                {
                    return responseCodes;
                }
                return ResponseCodes.Success;
            }
            catch (Exception e)
            {
                Log.LogException(e);
                return ResponseCodes.Failure;
            }
            finally
            {
                StandardMethodExit(MethodBase.GetCurrentMethod().Name);
            }
        }
        #endregion

        #region [ Generic Functions ]
        /// <summary>
        /// Looks up the generic message text and shows it as a single header line on the logo form.
        /// </summary>
        public override ResponseCodes ShowMessage(MessageUtilities.Messages message)
        {
            return ShowMessage(MessageUtilities.GetGenericMessage(message));
        }
        #endregion

        #region [ v3_v4_functionality ]

        /// <summary>
        /// Returns the cached version when there is one. Otherwise it reads the device when
        /// ShouldReadDeviceFormVersionFromDevice says so, or reads storage first and falls back to
        /// the device when storage is blank. Any non-blank result is written back to storage.
        /// ShouldReadDeviceFormVersionFromDevice also clears the persisted refresh flag when it
        /// returns true.
        /// </summary>
        public override ResponseCodes GetFormVersionFromDevice(out string formVersion)
        {
            if (!string.IsNullOrWhiteSpace(DeviceFormsVersion))
            {
                formVersion = DeviceFormsVersion;
                return ResponseCodes.Success;
            }

            ResponseCodes responseCode;
            if (ShouldReadDeviceFormVersionFromDevice())
            {
                responseCode = GetFormVersionFromHardware();
            }
            else
            {
                responseCode = GetDeviceFormVersionFromStorage(out DeviceFormsVersion);
                if (string.IsNullOrWhiteSpace(DeviceFormsVersion))
                {
                    responseCode = GetFormVersionFromHardware();
                }
            }

            if (!string.IsNullOrWhiteSpace(DeviceFormsVersion))
            {
                SaveDeviceFormVersionToStorage();
            }

            formVersion = DeviceFormsVersion;
            return responseCode;
        }

        internal ResponseCodes GetFormVersionFromHardware()
        {
            var response = new SensitiveString();

            // Reads section 14, index 24 with "61.".
            var responseCodes = SendMessageToDeviceAndGetResponse("61.", 14 + ((char)29).ToString() + 24, response, false, DeviceTimeout);
            if (responseCodes != ResponseCodes.Success)
            {
                return responseCodes;
            }

            if (!response.StartsWith("61.2"))
            {
                // To support a delayed / slow response, do another Wait for Messge (checking by StartsWith to exclude ack).
                bool timeout;
                response = WaitForMessage(100, out timeout, false);
            }

            // If there is still no "61.2" after the extra wait, the result is Failure and the
            // cache is left unchanged.
            if (!response.StartsWith("61.2"))
            {
                return ResponseCodes.Failure;
            }
            // Skips ten characters, the combined length of "61.2", "14", "24" and two separators.
            // A blank remainder is stored as "Unknown", so the cache is never blank after a
            // successful read.
            var formsVersion = response.ToString().Substring(10);
            DeviceFormsVersion = string.IsNullOrWhiteSpace(formsVersion) ? "Unknown" : formsVersion;
            // Records the read time that RefreshDeviceFormsVersionTimeHasElapsed compares against.
            SetTimeDeviceFormsVersionWasRetrieved();
            return ResponseCodes.Success;
        }

        /// <summary>
        /// Stores a version in section 14, index 24 and reads it back. The write's reply is not
        /// checked, so the comparison with the value read back decides the result.
        /// </summary>
        internal virtual ResponseCodes SetFormVersionOnDevice(string version)
        {
            var responseCodes = BringDeviceOffline(true);
            if (responseCodes != ResponseCodes.Success)
            {
                return responseCodes;
            }

            var response = new SensitiveString();
            responseCodes = SendMessageToDeviceAndGetResponse("60.", 14 + ((char)29).ToString() + 24 + ((char)29) + version, response, false, DeviceTimeout);
            if (responseCodes != ResponseCodes.Success)
            {
                return responseCodes;
            }
            // The read-back goes through GetFormVersionFromDevice, which returns
            // DeviceFormsVersion directly when that field is already set.
            responseCodes = GetFormVersionFromDevice(out DeviceFormsVersion);
            if (responseCodes != ResponseCodes.Success)
            {
                return responseCodes;
            }
            responseCodes = BringDeviceOffline(true);
            if (responseCodes != ResponseCodes.Success)
            {
                return responseCodes;
            }
            if (DeviceFormsVersion != version)
            {
                return ResponseCodes.Failure;
            }

            return responseCodes;
        }

        /// <summary>
        /// The installation's version is a CRC32 hash that UpdateHelper computes for this device
        /// name; the method always reports Success.
        /// </summary>
        public override ResponseCodes GetFormVersionFromInstallation(out string formVersion)
        {
            formVersion = UpdateHelper.GetSourceCrc32Hash(MyDeviceName);
            return ResponseCodes.Success;
        } 

        #endregion

        #region [ PC_Update ]

        /// <summary>
        /// Runs the firmware update. For headless callers, a BackgroundWorker is passed to
        /// RunUpdate, and this thread pumps UI events every 100 ms until the worker finishes, then
        /// returns the result left in the update model. Otherwise the update window handles it.
        /// Slides are locked throughout and unlocked in finally.
        /// </summary>
        public override ResponseCodes DeviceUpdate()
        {
            SlideShowLocked = true;
            StandardMethodEnter(MethodBase.GetCurrentMethod().Name);
            try
            {
                DeviceSetup.SetupModel.DeviceUpdate = new Models.ModelDeviceUpdate();
                DeviceSetup.SetupModel.Ppd = this;
                if (DeviceAccessor.DeviceInteractions.SuppressStatusUi)
                {
                    var backgroundWorker = new BackgroundWorker { WorkerReportsProgress = true };
                    DeviceAccessor.DeviceUpdate.RunUpdate(backgroundWorker);
                    while (backgroundWorker.IsBusy)
                    {
                        SpinWait(100);
                        CrossPlatformUtilities.ApplicationDoEvents();
                    }
                    return DeviceSetup.SetupModel.DeviceUpdate.FormResponse;
                }
                return VelraLio.Hardware.PinPad.Classes.DeviceAccessor.DeviceUpdate.ShowDeviceUpdate();
            }
            catch (Exception ex)
            {
                Log.LogException(ex);
                Reset();
                return ResponseCodes.Failure;
            }
            finally
            {
                StandardMethodExit(MethodBase.GetCurrentMethod().Name);
                SlideShowLocked = false;
            }
        }

        /// <summary>
        /// Checks, in order, that the device is initialized (running Init if needed), that no
        /// update is required, and that the connected device has the expected name. Message boxes
        /// are suppressed for headless callers, and for unattended devices except during
        /// initialization.
        /// </summary>
        public override ResponseCodes ValidateDevice(bool showMessage = true, bool skipUpdateValidation = false, bool isForDeviceInitialize = false)
        {
            if ((SupportsFeature(Features.UnattendedDevices) && !isForDeviceInitialize) || DeviceAccessor.DeviceInteractions.SuppressStatusUi)
            {
                showMessage = false;
            }
 
            if (!DeviceInitialized)
            {
                var responseCode = Init();
                if (responseCode != ResponseCodes.Success)
                {
                    if (showMessage)
                    {
                        DeviceAccessor.DeviceInteractions.InteractionModel.KeepOpen = false;
                        CrossPlatformUtilities.Utility.GenerateMessageBox("Unable To Initialize Device", "Error in Setup",
                                                                      CrossPlatformMessageBoxIcon.Warning,
                                                                      CrossPlatformMessageBoxButtons.Ok);
                    }
                    
                    return responseCode;
                }
            }
            if (!skipUpdateValidation)
            {
                // Unattended devices with messages suppressed schedule a firmware update for now
                // and return DeviceUpdateInProgress. Other callers get Failure, after a message
                // box when one is allowed.
                if (CheckForRequiredUpdate())
                {
                    if (showMessage)
                    {
                        DeviceAccessor.DeviceInteractions.InteractionModel.KeepOpen = false;
                        CrossPlatformUtilities.Utility.GenerateMessageBox("Device Requires Update. Please Update Device",
                                                                          "Device Update Needed",
                                                                          CrossPlatformMessageBoxIcon.Warning,
                                                                          CrossPlatformMessageBoxButtons.Ok);
                    }
                    else if (SupportsFeature(Features.UnattendedDevices))
                    {
                        ((IUpdateRequestUtilities)new UpdateRequestUtilities()).ScheduleUpdate(UpdateType.DeviceFirmware, DateTime.Now);
                        return ResponseCodes.DeviceUpdateInProgress;
                    }

                    return ResponseCodes.Failure;
                }
            }
            // Reads the name through the cached device information, so a device swapped after the
            // last read is detected only once the cache is refreshed.
            if (GetConnectedDeviceName() != IngenicoDeviceName)
            {
               if (showMessage)
                {
                    DeviceAccessor.DeviceInteractions.InteractionModel.KeepOpen = false;
                    CrossPlatformUtilities.Utility.GenerateMessageBox("Incorrect Device Selected", "Error in Setup",
                                                                  CrossPlatformMessageBoxIcon.Warning,
                                                                  CrossPlatformMessageBoxButtons.Ok);
                }
                
                return ResponseCodes.Failure;
            }
            return ResponseCodes.Success;
        }

        /// <summary>
        /// Builds two entries in configuration group 7: index 45 set to "1" and index 46 set to the
        /// reboot time in the hhmm form produced by GetNextRebootTime.
        /// </summary>
        internal virtual List<string[]> PrepareDeviceRebootConfig(string time)
        {
            try
            {
                var deviceConfigurations = new List<string[]>();
                var deviceReebootMode = new[] { "7", "45", "1" };
                var deviceReebootTime = new[] { "7", "46", time };
                deviceConfigurations.Add(deviceReebootMode);
                deviceConfigurations.Add(deviceReebootTime);
                return deviceConfigurations;
            }
            catch (Exception e)
            {
                Log.LogException(e);
            }
            return null;
        }

        /// <summary>
        /// Parses the class minimum, the package minimum and the package latest versions with
        /// ParseRBAVersionNumber and compares the device's version to them. An update is required
        /// when the device is below the higher of the two minimums or above the latest, and an
        /// update is available whenever the latest is higher than the device's version. With parsed
        /// values 100, 110 and 120, a device at 105 is both required and available, one at 115 is
        /// only available, and one at 125 is required but not available.
        /// </summary>
        public override ResponseCodes CheckForDeviceUpdate(out bool updateIsAvailable, out bool updateIsRequired)
        {
            updateIsAvailable = false;
            updateIsRequired = false;
            var minimumFirmwareVersionString = UpdateHelper.GetMinimumFirmwareVersion(MyDeviceName);
            var latestFirmwareVersionString = UpdateHelper.GetLatestFirmwareVersion(MyDeviceName);
            int currentRbaVersion;
            int minimalRbaVersion;
            int maximumRbaVersion;

            var utility = Common.Utilities.Ioc.Container.Get<IngenicoUtilities>();
            
            minimalRbaVersion = utility.ParseRBAVersionNumber(MinimumRbaVersion);
            currentRbaVersion = utility.ParseRBAVersionNumber(minimumFirmwareVersionString);
            maximumRbaVersion = utility.ParseRBAVersionNumber(latestFirmwareVersionString);

            var versionToVerifyAgainst = (currentRbaVersion > minimalRbaVersion) ? currentRbaVersion : minimalRbaVersion;

            string storedDeviceRbaVersion;
            if (GetRbaVersion(out storedDeviceRbaVersion) != ResponseCodes.Success)
            {
                return ResponseCodes.Failure;
            }

            var storedDeviceRbaVersionInt = utility.ParseRBAVersionNumber(storedDeviceRbaVersion);

            if ((storedDeviceRbaVersionInt < versionToVerifyAgainst) || (storedDeviceRbaVersionInt > maximumRbaVersion))
            {
                updateIsRequired = true;
            }
            else
            {
                updateIsRequired = false;
            }

            if (maximumRbaVersion > storedDeviceRbaVersionInt)
            {
                updateIsAvailable = true;
            }

            return ResponseCodes.Success;
        }

        /// <summary>
        /// Applies a firmware package: extracts it, runs the pre-update steps, sends the firmware
        /// file with unpacking and a CRC32 check, reboots, waits for the device to come back, and
        /// then reloads all content with CopyFilesToDevice. Returns Success once the device answers
        /// after the reboot, whatever the content load reports.
        /// </summary>
        public override ResponseCodes PerformDeviceUpdate(BackgroundWorker backgroundWorker)
        {
            if (!DeviceInitialized)
            {
                return ResponseCodes.Failure;
            }

            BgwReportProgress(50, "Verifying", "Extracting Update Package", backgroundWorker);
            var unzipResponseCode = UpdateHelper.ExtractUpdateFile(MyDeviceName);
            if (unzipResponseCode != ResponseCodes.Success)
            {
                return unzipResponseCode;
            }

            BgwReportProgress(100, "Updating", "Copying local Resources", backgroundWorker);
            UpdateHelper.PerformPreUpdateSteps(MyDeviceName);

            var deviceFirmwarePath = _io.Path.Combine(UpdateHelper.GetDeviceUpdateMainFolder(), UpdateHelper.GetDestinationFolder(MyDeviceName),
                                                    UpdateHelper.GetPathToDeviceFirmware(MyDeviceName));

            // The expected CRC32 comes from UpdateHelper as text and is parsed to uint; CopyFile
            // compares it with the file's computed hash before sending any block.
            var crcExpected = UInt32.Parse(UpdateHelper.GetDeviceCrc32Hash(MyDeviceName));
            // The unpack flag is true here, unlike for content files, and progress is labelled as
            // stage 1 of 3 for a single file.
            var copyFileReponse = CopyFile(deviceFirmwarePath, 1, 1, 1, 3, backgroundWorker, true, crcExpected);
            if (copyFileReponse != ResponseCodes.Success)
            {
                return copyFileReponse;
            }

            BgwReportProgress(100, "File Copy Complete", "Restarting Device", backgroundWorker);
            var responseCode = RebootDevice();
            if (responseCode != ResponseCodes.Success)
            {
                return responseCode;
            }
            Close();

            var initSuccess = false;
            var retryAttempts = 0;

            // Each pass closes and re-initializes the port, clears the cached info and asks for
            // the version; both steps must succeed. The first ten failures wait DeviceTimeout and
            // retry silently. After that, headless callers fail, while others are asked to wait,
            // get one more Init and version check, and then a Yes/No retry question. Each further
            // pass makes one automatic attempt before asking again.
            while (true)
            {
                Close();
                var responseCodes = Init();
                // update is checking the firmware version, not really useful since we already check device info retries in init
                // but this keeps us compatible with the v4 code
                ClearDeviceCache();
                string currentFirmwareVersion;
                responseCode = GetRbaVersion(out currentFirmwareVersion);
                if (responseCode == ResponseCodes.Success && responseCodes == ResponseCodes.Success)
                {
                    initSuccess = true;
                    break;
                }
                if (retryAttempts < 10)
                {
                    retryAttempts++;
                    Log.LogMessage("Attempt " + retryAttempts + " Failed! Waiting for 5 seconds...");
                    SpinWait(DeviceTimeout);
                    continue;
                }
                if (DeviceAccessor.DeviceInteractions.SuppressStatusUi)
                {
                    return ResponseCodes.Failure;
                }
                CrossPlatformUtilities.Utility.GenerateMessageBox("Wait for the device to reboot.\n Click OK when system has re-started and shows \"Lane Closed\", \"" + DefaultMessageToDisplay + "\" or \"Ready\" ", "Device Rebooting", CrossPlatformMessageBoxIcon.Info, CrossPlatformMessageBoxButtons.Ok);
                Init();

                ClearDeviceCache();
                responseCode = GetRbaVersion(out currentFirmwareVersion);
                if (responseCode == ResponseCodes.Success)
                {
                    initSuccess = true;
                    break;
                }

                var messageText = string.Empty;
                messageText = messageText + "Device  : " + MyDeviceName + Environment.NewLine;
                messageText = messageText + "Com Port: " + MyDeviceSettings.CommPort + Environment.NewLine;

                if (DeviceAccessor.DeviceInteractions.SuppressStatusUi || CrossPlatformUtilities.Utility.GenerateMessageBox("Error. Could not find device.\nPlease Wait for device to Reboot\n It will take a moment\n" + messageText + "Try Again?\n", "Error",
                                                               CrossPlatformMessageBoxIcon.Error,
                                                               CrossPlatformMessageBoxButtons.YesNo) ==
                    CrossPlatformDialogResults.No)
                {
                    break;
                }
            }
            if (initSuccess)
            {
                // The content load's result is ignored; the firmware step alone decides the return
                // value.
                CopyFilesToDevice(backgroundWorker);
                return ResponseCodes.Success;
            }

            if (!DeviceAccessor.DeviceInteractions.SuppressStatusUi)
            {
                CrossPlatformUtilities.Utility.GenerateMessageBox("Update Completed but failed to load forms to device.\nForms must be loaded manually.", "Error",
                                                                 CrossPlatformMessageBoxIcon.Warning,
                                                                 CrossPlatformMessageBoxButtons.Ok);

            }
            return ResponseCodes.Failure;
        }
        #endregion

        #region [ Bgw Helpers ]

        /// <summary>
        /// Sends a percentage with a two-element array of main and minor detail text, the same
        /// shape as every other progress report in this class.
        /// </summary>
        protected static void BgwReportProgress(int percentage, string mainDetails, string minordetails, BackgroundWorker backgroundWorker)
        {
            backgroundWorker.ReportProgress(percentage, new[] { mainDetails, minordetails });
        }
        #endregion

        #region [ Device Specific Functions / Overrides ]

        /// <summary>
        /// Compares the connected name with the expected one. A failed read returns Failure and
        /// leaves the flag false, while a mismatch returns Success with the flag false.
        /// </summary>
        public override ResponseCodes VerifyConnectedDevice(out bool deviceIsCorrect)
        {
            deviceIsCorrect = false;
            string connectedDeviceNameString;

            var responseCode = GetConnectedDeviceName(out connectedDeviceNameString);
            if (responseCode != ResponseCodes.Success)
            {
                return ResponseCodes.Failure;
            }
            if (connectedDeviceNameString == IngenicoDeviceName)
            {
                deviceIsCorrect = true;
            }

            return responseCode;
        }

        /// <summary>
        /// Sets the form's text variable with "28.10" and requires a "28.2" reply, then opens the
        /// form with "24." and the form name plus a field separator. Only a reply starting with
        /// "24.9" within 10 ms counts as a failure, and never for CustomLogo; a slower or missing
        /// reply is treated as Success.
        /// </summary>
        protected virtual ResponseCodes DisplayFormWithCustomText(RbaForms rbaForm, string textToDisplay)
        {
            var response = new SensitiveString();
            var responseCodes = SendMessageToDeviceAndGetResponse("28.10", RbaUtility.GetRbaVariableStringForForm(rbaForm) + textToDisplay, response, false, DeviceTimeout);
            if (responseCodes != ResponseCodes.Success)
            {
                return responseCodes;
            }
            if (!response.StartsWith("28.2"))
            {
                return ResponseCodes.Failure;
            }
            responseCodes = SendMessageToDevice("24.", RbaUtility.GetRbaFormName(rbaForm) + (char)28);
            if (responseCodes != ResponseCodes.Success)
            {
                return responseCodes;
            }
            bool timedOut;
            if (WaitForMessage(10, out timedOut, false).StartsWith("24.9") && (rbaForm != RbaForms.CustomLogo))
            {
                return ResponseCodes.Failure;
            }
            return ResponseCodes.Success;
        }

        /// <summary>
        /// Shows the transaction label, the amount with a "$" prefix and "CORRECT?" on the
        /// TipPrompt form, and maps the key the same way as PromptYesNo. ClearDisplay is forced, so
        /// the screen clears even while idle prompts are suppressed. A PC Yes or No answer is
        /// accepted as Success, and an empty reply is TimeOut.
        /// </summary>
        protected ResponseCodes ConfirmAmount(int amount, out bool retYesNo, TransactionTypes transactionType)
        {
            retYesNo = false;

            StandardMethodEnter(MethodBase.GetCurrentMethod().Name);
            try
            {
                //first clear the display                
                ClearDisplay(true);
 
                var lineFeed = " ";
                if (this is RbaIpp320UsEmv || this is RbaIpp320 || this is RbaIcmp122UsEmv)
                {
                    lineFeed = "<br />";
                }

                //We need to correctly display the input received
                var displayAmount = "$" + StringUtilities.PenniesToAmountString(amount);      

                var tranType = GetTranTypeString(transactionType);

                // Reuses the TipPrompt form as a general yes/no screen, with the label, amount and
                // question separated by the chosen line break.
                var responseCode = DisplayFormWithCustomText(RbaForms.TipPrompt, tranType + lineFeed + displayAmount + lineFeed + "CORRECT?");

                if (responseCode != ResponseCodes.Success)
                {
                    return responseCode;
                }

                bool timedOut;
                var response = WaitForMessage(UserPromptWaitTime, out timedOut, true);

                if (DeviceAccessor.DeviceInteractions.StatusForm == null && !DeviceAccessor.DeviceInteractions.SuppressStatusUi)
                {
                    return ResponseCodes.PcCancelled;
                }
                if (PcCancelled())
                {
                    switch (DeviceAccessor.DeviceInteractions.InteractionModel.FormResponse)
                    {
                        case PcResponse.Yes:
                            retYesNo = true;
                            return ResponseCodes.Success;
                        case PcResponse.No:
                            return ResponseCodes.Success;
                        default:
                            return ResponseCodes.PcCancelled;
                    }
                }

                // This empty-reply check comes after the PC checks, so a PC answer takes priority
                // over a timeout.
                if (SensitiveString.IsNullOrEmpty(response))
                {
                    SuppressIdlePrompt = false;
                    return ResponseCodes.TimeOut;
                }

                if (response.Length < 5)
                {
                    return ResponseCodes.Failure;
                }
                
                var inputByte = response.ToString()[4];
                switch (inputByte)
                {
                    case '\r': // ENTER
                    case 'Y':
                        retYesNo = true;                        
                        return ResponseCodes.Success;
                    case '0': // CANCEL
                        return ResponseCodes.Cancelled;
                    case '\x001B': // CLEAR
                    case 'N':                    
                            return ResponseCodes.Success;
                    default:
                        return ResponseCodes.Failure;
                }
            }
            catch (Exception e)
            {
                Log.LogException(e);
                return ResponseCodes.Failure;
            }
            finally
            {
                Reset();
                StandardMethodExit(MethodBase.GetCurrentMethod().Name);
            }
        }

        //Canadian Device Supporting Language Selection
        protected virtual ResponseCodes ConfirmAmountWithTip(int originalAmount, int tipAmount, out bool retYesNo,
            TransactionTypes transactionType, Languages language = Languages.Unknown)
        {
            // Shows the total of the original amount and the tip, both in pennies, on the
            // TipPrompt form with a "correct?" question, in French only for RbaIpp320CaEmv when
            // French is requested. The forced ClearDisplay clears the screen even inside the tip
            // flow, where SuppressIdlePrompt is set. The key mapping matches ConfirmAmount, but an
            // empty reply reaches the length check and gives Failure rather than TimeOut.
            retYesNo = false;

            StandardMethodEnter(MethodBase.GetCurrentMethod().Name);
            try
            {
                //We need to correctly display the input received
                var displayAmount = "$" + StringUtilities.PenniesToAmountString(tipAmount + originalAmount);

                //first clear the display 
                ClearDisplay(true);

                var lineFeed = " ";
                if (this is RbaIpp320UsEmv || this is RbaIpp320 || this is RbaIcmp122UsEmv)
                {
                    lineFeed = "<br />";
                }

                //Display Screen              
                var responseCode = ResponseCodes.Failure;

                if (this is RbaIpp320CaEmv && language == Languages.French)
                {
                    responseCode = DisplayFormWithCustomText(RbaForms.TipPrompt, MessageUtilities.GetGenericMessage(MessageUtilities.Messages.TotalAmount, Languages.French) + " " +
                        displayAmount + lineFeed + MessageUtilities.GetGenericMessage(MessageUtilities.Messages.Correct, Languages.French));
                }
                else
                {
                    responseCode = DisplayFormWithCustomText(RbaForms.TipPrompt, "TOTAL " + displayAmount + lineFeed + "CORRECT?");
                }

                if (responseCode != ResponseCodes.Success)
                {                    
                    return responseCode;
                }

                bool timedOut;
                var response = WaitForMessage(UserPromptWaitTime, out timedOut, true);
                SetClosing();
                if (DeviceAccessor.DeviceInteractions.StatusForm == null && !DeviceAccessor.DeviceInteractions.SuppressStatusUi)
                {
                    return ResponseCodes.PcCancelled;
                }
                if (PcCancelled())
                {
                    switch (DeviceAccessor.DeviceInteractions.InteractionModel.FormResponse)
                    {
                        case PcResponse.Yes:
                            retYesNo = true;
                            return ResponseCodes.Success;
                        case PcResponse.No:
                            return ResponseCodes.Success;
                        default:
                            return ResponseCodes.PcCancelled;
                    }
                }

                if (response.Length < 5)
                {
                    return ResponseCodes.Failure;
                }

                var inputByte = response.ToString()[4];
                switch (inputByte)
                {
                    case '\r': // ENTER
                    case 'Y':
                        retYesNo = true;
                        return ResponseCodes.Success;
                    case '0': // CANCEL
                        return ResponseCodes.Cancelled;
                    case '\x001B': // CLEAR
                    case 'N':
                        return ResponseCodes.Success;
                    default:
                        return ResponseCodes.Failure;
                }
            }
            catch (Exception e)
            {
                Log.LogException(e);
                return ResponseCodes.Failure;
            }
            finally
            {
                Reset();
                StandardMethodExit(MethodBase.GetCurrentMethod().Name);
            }
        }

        /// <summary>
        /// Appends one line to the display's line-item list with "28.91000104"; PromptYesNo and the
        /// signature prompt use it to fill their forms.
        /// </summary>
        protected ResponseCodes AddLineItemToDisplay(string text)
        {
            return SendMessageToDevice("28.91000104", text);
        }

        /// <summary>
        /// Refund, purchase and void types get their own labels; every other type, including the
        /// Unknown passed by the tip flow, shows "AMOUNT".
        /// </summary>
        protected string GetTranTypeString(TransactionTypes transactionType)
        {
            switch (transactionType)
            {
                case TransactionTypes.DebitRefund:
                case TransactionTypes.CreditRefund:
                    return "REFUND";
                case TransactionTypes.DebitPurchase:
                case TransactionTypes.CreditPurchase:
                    return "PURCHASE";
                case TransactionTypes.CreditVoid:
                case TransactionTypes.DebitPurchaseVoid:
                case TransactionTypes.DebitRefundVoid:
                    return "VOID";
            }
            return "AMOUNT";
        }

        /// <summary>
        /// Sends "01." with eight zeros and returns the send-and-wait result without checking the
        /// reply text.
        /// </summary>
        protected virtual ResponseCodes BringDeviceOnline()
        {
            var response = new SensitiveString();
            return (SendMessageToDeviceAndGetResponse("01.", "00000000", response, false, DeviceTimeout));
        }

        /// <summary>
        /// Does nothing and reports Success when the interaction model sets PreventDeviceOffline.
        /// Otherwise it sends "00." with "0000" and waits up to UserPromptWaitTime for the reply.
        /// </summary>
        internal virtual ResponseCodes BringDeviceOffline(bool ignoreWaitTime = false, int timeout = 1000)
        {
            if (DeviceAccessor.DeviceInteractions.InteractionModel.PreventDeviceOffline)
            {
                return ResponseCodes.Success;
            }
            var response = new SensitiveString();
            return (SendMessageToDeviceAndGetResponse("00.", "0000", response, false, UserPromptWaitTime));
        }

        /// <summary>
        /// Builds "28.10", the variable's code string and the value into the prefix, with an empty
        /// message, so the whole command is framed once by SendMessageToDeviceAndGetResponse.
        /// </summary>
        internal virtual ResponseCodes SetVariable(RbaVariable variable, string value)
        {
            var sendString = new StringBuilder();
            sendString.Append("28.10");
            sendString.Append(RbaUtility.GetRbaVariableString(variable));
            sendString.Append(value);

            var response = new SensitiveString();

            SendMessageToDeviceAndGetResponse(sendString.ToString(), "", response, false, DeviceTimeout);

            // The result depends only on the reply starting with "28.2"; a failed send or a
            // timeout shows up as a reply that doesn't.
            return response.StartsWith("28.2") ? ResponseCodes.Success : ResponseCodes.Failure;
        }

        /// <summary>
        /// Reads a variable with "29.00" and its code. On a "29.2" reply, the value is everything
        /// from index 11, or empty when the reply is 11 characters or shorter.
        /// </summary>
        internal virtual ResponseCodes GetVariable(RbaVariable variable, out string value)
        {
            var sendString = new StringBuilder();
            sendString.Append("29.00");
            sendString.Append(RbaUtility.GetRbaVariableString(variable));

            var response = new SensitiveString();

            SendMessageToDeviceAndGetResponse(sendString.ToString(), "", response, false, DeviceTimeout);

            if (response.StartsWith("29.2"))
            {
                if (response.Length > 11)
                    value = response.Substring(11).ToString();
                else
                    value = "";
                return ResponseCodes.Success;
            }
            value = "";
            return ResponseCodes.Failure;
        }
        #endregion

        #region [ Message ]

        /// <summary>
        /// Frames the prefix and message with STX (char 2) and ETX (char 3) and maps the boolean
        /// send result to Success or Failure.
        /// </summary>
        internal virtual ResponseCodes SendMessageToDevice(string prefix, string message)
        {
            var sendString = new StringBuilder();
            sendString.Append(((char)2));
            sendString.Append(prefix);
            sendString.Append(message);
            sendString.Append(((char)3));

            if (!SendMessageToDevice(sendString.ToString()))
            {
                return ResponseCodes.Failure;
            }
            return ResponseCodes.Success;
        }

        /// <summary>
        /// Sends a framed message, clears the caller's buffer and fills it with the reply. A
        /// timeout still copies whatever arrived and returns TimeOut. When cancellation is
        /// supported, a PC cancel overrides both and returns PcCancelled. A null buffer returns
        /// Failure without sending.
        /// </summary>
        internal virtual ResponseCodes SendMessageToDeviceAndGetResponse(string prefix, string message, SensitiveString response, bool supportCancelation, int timeout = 5000)
        {
            if (response == null)
            {
                return ResponseCodes.Failure;
            }

            var sendString = new StringBuilder();
            sendString.Append(((char)2));
            sendString.Append(prefix);
            sendString.Append(message);
            sendString.Append(((char)3));

            var responseCodes = ResponseCodes.Success;

            if (!SendMessageToDevice(sendString.ToString()))
            {
                responseCodes = ResponseCodes.Failure;
                response.Clear();
                return responseCodes;
            }
            response.Clear();
            bool timedOut;
            var value = WaitForMessage(timeout, out timedOut, supportCancelation);
            response.Append(value);
            if (timedOut)
            {
                responseCodes = ResponseCodes.TimeOut;
            }
            if (supportCancelation && PcCancelled())
            {
                return ResponseCodes.PcCancelled;
            }
            return responseCodes;
        }

        /// <summary>
        /// Returns the group, index and value triple that PrepareDeviceConfiguration joins, or null
        /// when groupID or indexID is null or empty.
        /// </summary>
        protected virtual string[] GetRBADeviceConfig(string groupID, string indexID, string value)
        {
            if (!string.IsNullOrEmpty(groupID) && !string.IsNullOrEmpty(indexID) && !string.IsNullOrEmpty(indexID))
            {
                return new[] { groupID, indexID, value };
            }
            return null;
        }

        /// <summary>
        /// Downloads the captured signature in numbered blocks and saves it as a bitmap in the temp
        /// folder. It first drains pending input for 300 ms, asks for the block count with
        /// "29.20000712", and fails when the reply contains "29.200007120". The last character of
        /// the reply is the count, so a reply ending in 3 leads to requests ending in 0, 1 and 2.
        /// Each block's data starts at index 11, and the pieces are joined before decoding.
        /// </summary>
        protected ResponseCodes RetrieveSignature(out string fileName)
        {
            // Default output name; SaveImage replaces it with the name actually written.
            fileName = _io.Path.Combine(_io.Path.GetTempPath(), "Signature_00.bmp");

            bool timedOut;
            WaitForMessage(300, out timedOut, false);

            if (!SendMessageToDevice("\u000229.20000712\u0003"))
            {
                return ResponseCodes.Failure;
            }
            var response = WaitForMessage(UserPromptWaitTime, out timedOut, false);
            if (response.Contains("29.200007120"))
            {
                return ResponseCodes.Failure;
            }
            var messages = Convert.ToInt32(response.Substring(response.Length - 1).ToString());
            var messageResponses = new List<SensitiveString>();
            for (var i = 0; i < messages; i++)
            {
                if (!SendMessageToDevice("\u000229.1000070" + i + "\u0003"))
                {
                    return ResponseCodes.Failure;
                }
                var message = WaitForMessage(DeviceTimeout, out timedOut, false);
                messageResponses.Add(message);
            }
            var sigBuilder = new StringBuilder();
            foreach (var message in messageResponses)
            {
                sigBuilder.Append(message.Substring(11));
            }
            // ParseSigBin2Data turns the joined text into a Bitmap, which SaveImage disposes after
            // writing it.
            var bitmap = ParseSigBin2Data.CreateSignatureImageFromSigBin2Data(sigBuilder.ToString());
            if (!SaveImage(bitmap, out fileName))
            {
                return ResponseCodes.Failure;
            }
            return ResponseCodes.Success;
        }

        /// <summary>
        /// Writes the bitmap as BMP to Signature_00.bmp in the temp folder, deleting any existing
        /// file first. When a write throws, it pumps events, waits 100 ms and moves to the next
        /// number, so a locked Signature_00.bmp leads to an attempt at Signature_01.bmp. After five
        /// failures it returns false.
        /// </summary>
        private bool SaveImage(object imageData, out string fileName)
        {
            var count = 0;
            fileName = _io.Path.Combine(_io.Path.GetTempPath(), SignatureFileNamePrefix + count.ToString("00") + SignatureFileNameSuffix);

            // Delete any existing file and overwrite / overwrite
            var complete = false;
            var tryCount = 0;
            while (!complete && tryCount < 5)
            {
                try
                {
                    if (_io.File.Exists(fileName))
                    {
                        _io.File.Delete(fileName);
                    }
                    ((Bitmap)imageData).Save(fileName, ImageFormat.Bmp);
                    ((Bitmap)imageData).Dispose();
                    complete = true;
                } catch (Exception)
                {
                    CrossPlatformUtilities.ApplicationDoEvents();
                    SpinWait(100);
                    CrossPlatformUtilities.ApplicationDoEvents();
                    tryCount++;
                    count++;
                    fileName = _io.Path.Combine(_io.Path.GetTempPath(), SignatureFileNamePrefix + count.ToString("00") + SignatureFileNameSuffix);
                }
            }
            return complete;
        }

        /// <summary>
        /// Puts the lines into the CustomMessageText variable, each followed by "&lt;br&gt;", or a
        /// single space when there are no lines. It then shows the header on a form: CustomLogo
        /// with no lines, CustomMessageSmall for up to four lines and CustomMessage for more.
        /// </summary>
        protected ResponseCodes ShowMessage(string header, string[] linesOfText = null)
        {
            StandardMethodEnter(MethodBase.GetCurrentMethod().Name);
            try
            {
                ResponseCodes messageResponse;
                var responseCode = ResponseCodes.Failure;
                if (linesOfText != null)
                {
                    var sb = new StringBuilder();
                    foreach (var lineOfText in linesOfText)
                    {
                        sb.Append(lineOfText + "<br>");
                    }
                    messageResponse = SetVariable(RbaVariable.CustomMessageText, sb.ToString());
                }
                else
                {
                    messageResponse = SetVariable(RbaVariable.CustomMessageText, " ");
                }
                if (messageResponse == ResponseCodes.Failure)
                {
                    return ResponseCodes.Failure;
                }
                if (linesOfText == null)
                {
                    responseCode = DisplayFormWithCustomText(RbaForms.CustomLogo, header);
                }
                else
                {
                    responseCode = linesOfText.Length <= 4 ? DisplayFormWithCustomText(RbaForms.CustomMessageSmall, header) : DisplayFormWithCustomText(RbaForms.CustomMessage, header);
                }

                if (responseCode != ResponseCodes.Success)
                {
                    return responseCode;
                }

                return ResponseCodes.Success;
            }
            catch (Exception e)
            {
                Log.LogException(e);
                return ResponseCodes.Failure;
            }
            finally
            {
                StandardMethodExit(MethodBase.GetCurrentMethod().Name);
            }
        }

        #region [ ManualEntry ]
        /// <summary>
        /// We need to get the current mode of the device so that we can switch back into the correct entry mode
        /// </summary>
        /// <returns>Manual Entry Option</returns>
        private ManualCardEntryOptions GetManualEntryMode()
        {
            // Takes the device offline before reading. The last character of a reply containing
            // "61.2" is mapped to an option as below; a failed send, a reply without "61.2" or any
            // other character gives AccountExpirationCVV.
            BringDeviceOffline();
            if (!SendMessageToDevice(""))
            {
                return ManualCardEntryOptions.AccountExpirationCVV;
            }
            bool timedOut;
            var response = WaitForMessage(DeviceTimeout, out timedOut, false);
            if (!response.Contains("61.2"))
            {
                return ManualCardEntryOptions.AccountExpirationCVV;
            }
            var mode = response.Substring(response.Length - 1, 1).ToString();
            var manualCardEntry = ManualCardEntryOptions.AccountExpirationCVV;
            switch (mode)
            {
                case "1":
                    manualCardEntry = ManualCardEntryOptions.AccountExpirationCVV;
                    break;
                case "2":
                    manualCardEntry = ManualCardEntryOptions.AccountExpiration;
                    break;
                case "3":
                    manualCardEntry = ManualCardEntryOptions.AccountCVV;
                    break;
                case "4":
                    manualCardEntry = ManualCardEntryOptions.Account;
                    break;
                case "0":
                    manualCardEntry = ManualCardEntryOptions.NoManualEntry;
                    break;
                default:
                    manualCardEntry = ManualCardEntryOptions.AccountExpirationCVV;
                    break;
            }
            return manualCardEntry;
        }

        /// <summary>
        /// Maps the option to "1" through "4"; null, NoManualEntry and any other value are sent as
        /// "0". The value is written and the reply must be exactly "60.2".
        /// </summary>
        internal virtual ResponseCodes SetManualEntryMode(ManualCardEntryOptions? manualCardEntryType)
        {
            StandardMethodEnter(MethodBase.GetCurrentMethod().Name);
            try
            {
                var manualModeString = "0";
                switch (manualCardEntryType)
                {
                    case ManualCardEntryOptions.AccountExpirationCVV:
                        manualModeString = "1";
                        break;
                    case ManualCardEntryOptions.AccountExpiration:
                        manualModeString = "2";
                        break;
                    case ManualCardEntryOptions.AccountCVV:
                        manualModeString = "3";
                        break;
                    case ManualCardEntryOptions.Account:
                        manualModeString = "4";
                        break;
                }

                if (!SendMessageToDevice("" + manualModeString + "\x0003"))
                {
                    return ResponseCodes.Failure;
                }
                bool timedOut;
                var response = WaitForMessage(DeviceTimeout, out timedOut, false);
                // A bare "00.0000" reply is passed over by waiting another 500 ms for the next
                // message.
                if (response.Equals("00.0000"))
                {
                    response = WaitForMessage(500, out timedOut, false);
                }

                if (!response.Equals("60.2"))
                {
                    return ResponseCodes.Failure;
                }
                return ResponseCodes.Success;
            }
            catch (Exception e)
            {
                Log.LogException(e);
                return ResponseCodes.Failure;
            }
            finally
            {
                StandardMethodExit(MethodBase.GetCurrentMethod().Name);
            }
        }

        /// <summary>
        /// Uses the same option-to-character mapping as SetManualEntryMode, returned as a single
        /// entry for group 7, index 29, to be sent through ApplyDeviceConfigurationsAndValidate
        /// rather than directly.
        /// </summary>
        internal virtual List<string[]> PrepareManualEntryModeConfiguration(ManualCardEntryOptions? manualCardEntryType = null)
        {
            StandardMethodEnter(MethodBase.GetCurrentMethod().Name);
            try
            {
                var manualModeString = "0";
                switch (manualCardEntryType)
                {
                    case ManualCardEntryOptions.AccountExpirationCVV:
                        manualModeString = "1";
                        break;
                    case ManualCardEntryOptions.AccountExpiration:
                        manualModeString = "2";
                        break;
                    case ManualCardEntryOptions.AccountCVV:
                        manualModeString = "3";
                        break;
                    case ManualCardEntryOptions.Account:
                        manualModeString = "4";
                        break;
                }
                var deviceCinfigList = new List<string[]>();
                deviceCinfigList.Add(GetRBADeviceConfig("7", "29", manualModeString));
                return deviceCinfigList;
            }
            catch (Exception ex)
            {
                Log.LogException(ex);
                return null;
            }
            finally
            {
                StandardMethodExit(MethodBase.GetCurrentMethod().Name);
            }
        }
        #endregion

        /// <summary>
        /// Reset Idle Prompt.
        /// </summary>
        /// <param name="force">True to ignose SuppresIdlePrompt</param>
        /// <returns>ResponseCodes</returns>
        protected ResponseCodes ClearDisplay(bool force = false)
        {
            // Stops the slide-show timer when slides are enabled, even if nothing else is sent, so
            // the timer does not bring slides back over the next prompt. Unless forced, nothing is
            // sent while SuppressIdlePrompt is set; otherwise "15.8" clears the screen.
            StandardMethodEnter(MethodBase.GetCurrentMethod().Name);
            try
            {
                if (MyDeviceSettings.SlideShowEnabled == 1)
                {
                    if (SlideShowTimer != null)
                    {
                        SlideShowTimer.Stop();
                    }
                }
                if (SuppressIdlePrompt && !force)
                {
                    return ResponseCodes.Success;
                }
                if (!SendMessageToDevice("\u000215.8\u0003"))
                {
                    return ResponseCodes.Failure;
                }
                return ResponseCodes.Success;
            }
            catch (Exception e)
            {
                Log.LogException(e);
                return ResponseCodes.Failure;
            }
            finally
            {
                StandardMethodExit(MethodBase.GetCurrentMethod().Name);
            }
        }

        /// <summary>
        /// Empties the Message variable; the prompts that call this stop when the write fails.
        /// </summary>
        internal virtual ResponseCodes ClearPleaseWaitMessage()
        {
            return SetVariable(RbaVariable.Message, "");
        }

        /// <summary>
        /// Waits 25 seconds, then sends a status request up to five times, three seconds apart,
        /// until one send succeeds. It drains one second of replies and reports Success unless an
        /// exception occurs, and Reset runs afterwards.
        /// </summary>
        private ResponseCodes WaitForDeviceToReboot()
        {
            StandardMethodEnter(MethodBase.GetCurrentMethod().Name);
            try
            {
                // This stuff doesn't work right if we don't give the device some time to restart
                SpinWait(25000);
                int retryCount;
                for (retryCount = 1;
                        !SendMessageToDevice("\u000211.\u0003") && (retryCount < 5);
                        retryCount++)
                {
                    SpinWait(3000);
                }
                bool timedOut;
                WaitForMessage(1000, out timedOut, false);
                return ResponseCodes.Success;
            }
            catch (Exception e)
            {
                Log.LogException(e);
                return ResponseCodes.Failure;
            }
            finally
            {
                Reset();
                StandardMethodExit(MethodBase.GetCurrentMethod().Name);
            }
        }

        /// <summary>
        /// Sends "97.", closes the port and blocks for DeviceRebootTime. The port stays closed, so
        /// callers must run Init before talking to the device again, as CopyFilesToDevice and
        /// PerformDeviceUpdate do.
        /// </summary>
        internal override ResponseCodes RebootDevice()
        {
            StandardMethodEnter(MethodBase.GetCurrentMethod().Name);
            try
            {
                if (!SendMessageToDevice("\u000297.\u0003"))
                {
                    return ResponseCodes.Failure;
                }
                ClosePort();
                SpinWait(DeviceRebootTime);

                return ResponseCodes.Success;
            }
            catch (Exception e)
            {
                Log.LogException(e);
                return ResponseCodes.Failure;
            }
            finally
            {
                StandardMethodExit(MethodBase.GetCurrentMethod().Name);
            }
        }

        #endregion

        #region [ Device Information Methods ]
        /// <summary>
        /// Convenience wrappers over GetDeviceInfo. The string-returning forms drop the response
        /// code and give an empty string on failure.
        /// </summary>
        protected string GetRbaVersion()
        {
            string rbaVersion, dummy;
            GetDeviceInfo(out rbaVersion, out dummy, out dummy);
            return rbaVersion;
        }

        protected string GetConnectedDeviceName()
        {
            string dummy, connectedDeviceName;
            GetDeviceInfo(out dummy, out connectedDeviceName, out dummy);
            return connectedDeviceName;
        }

        protected ResponseCodes GetRbaVersion(out string rbaVersion)
        {
            string dummy;
            return GetDeviceInfo(out rbaVersion, out dummy, out dummy);
        }

        protected ResponseCodes GetConnectedDeviceName(out string connectedDeviceName)
        {
            string dummy;
            return GetDeviceInfo(out dummy, out connectedDeviceName, out dummy);
        }

        /// <summary>
        /// Returns NotSupportedByDevice, after recording the feature, unless a subclass reports
        /// BatteryStatus support. The "07." reply is split on field separators and must have at
        /// least 13 fields; field 11 is the battery text, and field 12 equal to "CHG" means
        /// charging.
        /// </summary>
        public override ResponseCodes GetBatteryStatus(out string batteryStatus, out bool chargingStatus)
        {
            batteryStatus = string.Empty;
            chargingStatus = false;

            if (!SupportsFeature(Features.BatteryStatus))
            {
                SaveUnsupportedFeature(Features.BatteryStatus);
                return ResponseCodes.NotSupportedByDevice;
            }

            if (!DeviceInitialized)
            {
                return ResponseCodes.Failure;
            }

            var response = new SensitiveString();
            var responseCodes = SendMessageToDeviceAndGetResponse("07.", "", response, false, DeviceTimeout);
            if (responseCodes != ResponseCodes.Success)
            {
                return responseCodes;
            }
            if (!response.StartsWith("07."))
            {
                return ResponseCodes.Failure;
            }
            var responseArray = response.Split(new SensitiveString(((char)28).ToString()));
            if (responseArray.Length < 13)
            {
                return ResponseCodes.Failure;
            }

            batteryStatus = responseArray[11].ToString();
            chargingStatus = (responseArray[12].ToString() == "CHG");
            return ResponseCodes.Success;
        }

        /// <summary>
        /// Turns on the full device ID option, then reads the "07." reply, whose field 1 is the ID.
        /// The device counts as V4 when the part after the first "-" starts with "31T", so an ID
        /// such as "A-31T99" sets the flag. An ID without "-" is logged and leaves the flag false,
        /// and the method still returns Success.
        /// </summary>
        public override ResponseCodes GetDeviceID(out string deviceID, out bool isV4Device)
        {
            deviceID = string.Empty;
            isV4Device = false;
            var responseCode = ResponseCodes.Failure;
            try
            {
                if (!DeviceInitialized)
                {
                    return ResponseCodes.Failure;
                }
                var deviceConfigurations = new List<string[]>();
                var idOption = new[] { "13", "23", "1" };  // group = 13(PINPAD_GROUP),option = 23(full device id), enabled= yes
                deviceConfigurations.Add(idOption);
                responseCode = ApplyDeviceConfigurationsAndValidate(deviceConfigurations);

                if (responseCode != ResponseCodes.Success)
                {
                    Log.LogError("Full Device ID setting cannot be set");
                    return responseCode;
                }
                var response = new SensitiveString();
                responseCode = SendMessageToDeviceAndGetResponse("07.", "", response, false, DeviceTimeout);
                if (responseCode != ResponseCodes.Success)
                {
                    Log.LogError("Error occurred while getting Device ID");
                    return responseCode;
                }
                
                if (!response.StartsWith("07."))
                {
                    return ResponseCodes.Failure;
                }

                var responseArray = response.Split(new SensitiveString(((char)28).ToString())); //RBA response delimeter
                if (responseArray.Length < 13)
                {
                    Log.LogError("Minimum required parameters from Device status message could not be obtained");
                    return ResponseCodes.Failure;
                }

                deviceID = Convert.ToString(responseArray[1]); //store device id
                //check if device is V4 by parsing device ID and set isV4device flag
                if (!string.IsNullOrEmpty(deviceID) && deviceID.Contains('-'))
                    isV4Device = deviceID.Split('-')[1].StartsWith("31T");
                else
                    Log.LogError("Invalid Device ID format"); 
                return ResponseCodes.Success;
            }
            catch (Exception e)
            {
                Log.LogException(e);
                return ResponseCodes.Failure;
            }
        }

        /// <summary>
        /// Reads SecondsUntilReboot; only a value that parses as a positive integer counts as
        /// enabled. A failed read leaves the value empty, which doesn't parse, so the result is
        /// false.
        /// </summary>
        internal virtual bool DailyRebootsEnabled()
        {
            string rebootTime;
            GetVariable(RbaVariable.SecondsUntilReboot, out rebootTime);
            int rebootSetting;
            if (int.TryParse(rebootTime, out rebootSetting))
            {
                if (rebootSetting > 0)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Recomputes the next reboot time, writes it to the device, takes the device offline and
        /// reboots it, then re-initializes with the same retry scheme as CopyFilesToDevice. An
        /// empty time skips everything after the calculation and returns the calculation's result.
        /// </summary>
        public override ResponseCodes DisplayDeviceRebootStatus()
        {
            StandardMethodEnter(MethodBase.GetCurrentMethod().Name);
            var responseCode = ResponseCodes.Failure;
            var rebootTime = string.Empty;
            try
            {
                // Clears the cached info on the setup model's device, which may not be this
                // instance.
                if (DeviceSetup.SetupModel.Ppd != null)
                {
                    DeviceSetup.SetupModel.Ppd.ClearDeviceCache();
                }

                responseCode = GetNextRebootTime(out rebootTime, DateTime.Now);
                if (responseCode != ResponseCodes.Success)
                {
                    return ResponseCodes.Failure;
                }

                if (!string.IsNullOrEmpty(rebootTime))
                {
                    var deviceConfigurations = PrepareDeviceRebootConfig(rebootTime);

                    if (deviceConfigurations != null && deviceConfigurations.Count > 0)
                    {
                        responseCode = ApplyDeviceConfigurationsAndValidate(deviceConfigurations);
                    }

                    if (responseCode != ResponseCodes.Success)
                    {
                        Log.LogError("Next reboot time cannot be set on device");
                        return ResponseCodes.Failure;
                    }

                    responseCode = BringDeviceOffline(true);
                    if (responseCode != ResponseCodes.Success)
                    {
                        Log.LogError("Device cannot be taken offline after apply next reboot time");
                        return ResponseCodes.Failure;
                    }

                    responseCode = RebootDevice();
                    if (responseCode != ResponseCodes.Success)
                    {
                        Log.LogError("Device cannot be restarted");
                        return ResponseCodes.Failure;
                    }

                    responseCode = Init();

                    var retryCounter = 1;
                    while (responseCode != ResponseCodes.Success && retryCounter < 8)
                    {
                        SpinWait(3000);
                        responseCode = Init();
                        retryCounter++;
                    }

                    if (retryCounter == 8)
                    {
                        return ResponseCodes.Failure;
                    }
                }

                return responseCode;
            }
            catch (Exception ex)
            {
                Log.LogException(ex, true);
                return responseCode;
            }
            finally
            {
                StandardMethodExit(MethodBase.GetCurrentMethod().Name);
            }
        }

        /// <summary>
        /// Finds the device-clock time that matches the scheduled update time on the PC clock: the
        /// PC-side gap from now to the schedule's time of day is added to the device's current
        /// time. The device time is read as HHMMSS from its first six characters. A negative result
        /// wraps around by adding 24 hours, and the result is formatted as hhmm.
        /// </summary>
        internal virtual ResponseCodes GetNextRebootTime(out string nextRebootTime, DateTime currentDateTime)
        {
            nextRebootTime = "";
            var devicecurrentTime = "";

            try
            {
                // The schedule on the setup model takes precedence over the one in the device
                // settings when it is present.
                DateTime scheduleUpdatetime = (DeviceSetup.SetupModel.DeviceUpdateSchedule != null) ? DeviceSetup.SetupModel.DeviceUpdateSchedule.ScheduledDeviceUpdateTime : MyDeviceSettings.ScheduledDeviceUpdateTime;
                // Only the time of day counts; for example, a schedule of 03:00 with the PC at
                // 14:00 gives -11 hours.
                TimeSpan difference = scheduleUpdatetime.TimeOfDay - currentDateTime.TimeOfDay;


                var responseCode = GetVariable(RbaVariable.TimeOnPinPadDevice, out devicecurrentTime);
                if ( (responseCode != ResponseCodes.Success) ||
                    (string.IsNullOrEmpty(devicecurrentTime)))
                {
                    Log.LogError("PinPadDevice current time cannot be obtained as valid value");
                    return ResponseCodes.Failure;
                }

                TimeSpan deviceCurrentTime = new TimeSpan(Convert.ToInt32(devicecurrentTime.Substring(0, 2)), Convert.ToInt32(devicecurrentTime.Substring(2, 2)), Convert.ToInt32(devicecurrentTime.Substring(4, 2)));
                // Continuing that example, a device time of 140530 becomes 03:05:30, giving
                // "0305". With a schedule of 01:00, the PC at 02:00 and the device at 003000, the
                // sum is -00:30, which wraps to 23:30 and gives "2330". A sum past 24 hours keeps
                // only the hours within the day.
                TimeSpan nextRebootTimeSpan = deviceCurrentTime.Add(difference);

                if (nextRebootTimeSpan < TimeSpan.Zero)
                    nextRebootTimeSpan = (new TimeSpan(24, 0, 0)).Add(nextRebootTimeSpan);

                nextRebootTime = nextRebootTimeSpan.ToString("hhmm");

                if (string.IsNullOrEmpty(nextRebootTime))
                {
                    Log.LogError("Next reboot time cannot be evaluated to a valid value");
                    return ResponseCodes.Failure;
                }

                return ResponseCodes.Success;
            }
            catch (Exception e)
            {
                Log.LogException(e);
                return ResponseCodes.Failure;
            }
        }

        /// <summary>
        /// Gets all Device Info from the Device
        /// </summary>
        /// <param name="rbaVersion">Base Rba Version</param>
        /// <param name="connectedDeviceName">Device Name</param>
        /// <param name="serialNumber">Serial Number</param>
        /// <returns>Responsecode</returns>
        internal virtual ResponseCodes GetDeviceInfo(out string rbaVersion, out string connectedDeviceName, out string serialNumber)
        {
            // Makes up to five attempts while the version stays blank. With a cached string and no
            // refresh due, it parses that string, and a blank version clears the cache so the next
            // attempt reads again. Otherwise it reads the device or stored settings as
            // ShouldReadDeviceInfoStringFromDevice decides, falls back to the device when storage
            // is blank, saves any non-blank result and parses it. Because refreshInfo is computed
            // only once, every attempt of a refresh call takes the read path.
            serialNumber = string.Empty;
            rbaVersion = string.Empty;
            connectedDeviceName = string.Empty;
            var responseCodes = ResponseCodes.Failure;
            var retryAttempts = 5;
            var refreshInfo = RefreshDeviceInfoTimeHasElapsed();
            if (refreshInfo)
            {
                ClearDeviceCache();
            }

            do
            {
                serialNumber = string.Empty;
                rbaVersion = string.Empty;
                connectedDeviceName = string.Empty;
                retryAttempts = retryAttempts - 1;
                if (!string.IsNullOrEmpty(_deviceInfoString) && !refreshInfo)
                {
                    ParseInfoString(out connectedDeviceName, out serialNumber, out rbaVersion);
                    if (!string.IsNullOrWhiteSpace(rbaVersion))
                    {
                        responseCodes = ResponseCodes.Success;
                    }
                    else
                    {
                        responseCodes = ResponseCodes.Failure;
                        ClearDeviceCache();
                    }
                }
                else
                {
                    StandardMethodEnter(MethodBase.GetCurrentMethod().Name);
                    try
                    {
                        if (ShouldReadDeviceInfoStringFromDevice())
                        {
                            responseCodes = GetDeviceInfoStringFromHardwware();
                        }
                        else
                        {
                            responseCodes = GetDeviceInfoStringFromStorage();
                            if (string.IsNullOrWhiteSpace(_deviceInfoString))
                            {
                                responseCodes = GetDeviceInfoStringFromHardwware();
                            }
                        }
                        if (!string.IsNullOrWhiteSpace(_deviceInfoString))
                        {
                            SaveDeviceInfoStringToStorage();
                        }
                        ParseInfoString(out connectedDeviceName, out serialNumber, out rbaVersion);
                    }
                    catch (Exception ex)
                    {
                        Log.LogException(ex);
                        responseCodes = ResponseCodes.Failure;
                    }
                    finally
                    {
                        StandardMethodExit(MethodBase.GetCurrentMethod().Name);
                    }
                }

            } while (string.IsNullOrWhiteSpace(rbaVersion) && retryAttempts > 0);
            return responseCodes;
        }

        /// <summary>
        /// Sends "08." with "0" and keeps the whole reply as the info string when it starts with
        /// "08.", recording the read time. Before initialization it fails without sending.
        /// </summary>
        internal virtual ResponseCodes GetDeviceInfoStringFromHardwware()
        {
            if (!DeviceInitialized)
            {
                return ResponseCodes.Failure;
            }

            try
            {
                var response = new SensitiveString();
                var responseCodes = SendMessageToDeviceAndGetResponse("08.", "0", response, false, DeviceTimeout);
                if (responseCodes != ResponseCodes.Success)
                {
                    return responseCodes;
                }

                if (!response.StartsWith("08."))
                {
                    return ResponseCodes.Failure;
                }

                _deviceInfoString = response.ToString();
                SetTimeDeviceInfoWasRetrieved();
                return ResponseCodes.Success;
            }
            catch (Exception e)
            {
                Log.LogException(e);
                return ResponseCodes.Failure;
            }
        }

        /// <summary>
        /// Reads the version, name and serial number saved by SaveDeviceInfoStringToStorage; any
        /// blank value fails, so the caller reads the device instead. Otherwise it rebuilds
        /// _deviceInfoString from the three values with field separators.
        /// </summary>
        internal virtual ResponseCodes GetDeviceInfoStringFromStorage()
        {
            var deviceRbaVersion = SettingsAccess.Settings.Read("SOFTWARE\\PIN Pad Device\\deviceVersion", SettingScope.Machine);
            var connectedDeviceName = SettingsAccess.Settings.Read("SOFTWARE\\PIN Pad Device\\deviceName", SettingScope.Machine);
            var serialNumber = SettingsAccess.Settings.Read("SOFTWARE\\PIN Pad Device\\deviceSerialNumber", SettingScope.Machine);

            if (string.IsNullOrWhiteSpace(deviceRbaVersion) || string.IsNullOrWhiteSpace(connectedDeviceName) || string.IsNullOrWhiteSpace(serialNumber))
            {
                return ResponseCodes.Failure;
            }
            _deviceInfoString = ((char)28) + "" + connectedDeviceName + "" + ((char)28) + "" + serialNumber + "" + ((char)28) + "" + ((char)28) + "" + deviceRbaVersion;

            return ResponseCodes.Success;
        }

        /// <summary>
        /// Parses the current info string and writes its three fields. The writes run in order and
        /// stop at the first failure.
        /// </summary>
        internal virtual ResponseCodes SaveDeviceInfoStringToStorage()
        {
            string connectedDeviceName, serialNumber, rbaVersion;
            ParseInfoString(out connectedDeviceName, out serialNumber, out rbaVersion);

            if (
                SettingsAccess.Settings.Write("SOFTWARE\\PIN Pad Device\\deviceVersion", rbaVersion, SettingScope.Machine, "string") &&
                SettingsAccess.Settings.Write("SOFTWARE\\PIN Pad Device\\deviceName", connectedDeviceName, SettingScope.Machine, "string") &&
                SettingsAccess.Settings.Write("SOFTWARE\\PIN Pad Device\\deviceSerialNumber", serialNumber, SettingScope.Machine, "string"))
            {
                return ResponseCodes.Success;
            }
            return ResponseCodes.Failure;
        }

        internal virtual ResponseCodes SaveDeviceFormVersionToStorage()
        {
            if (!SettingsAccess.Settings.Write("SOFTWARE\\PIN Pad Device\\DeviceFormsVersion", DeviceFormsVersion, SettingScope.Machine, "string"))
            {
                return ResponseCodes.Failure;
            }
            return ResponseCodes.Success;
        }

        /// <summary>
        /// Always reports Success; a blank result makes GetFormVersionFromDevice read the device
        /// instead.
        /// </summary>
        internal virtual ResponseCodes GetDeviceFormVersionFromStorage(out string formsVersion)
        {
            formsVersion = SettingsAccess.Settings.Read("SOFTWARE\\PIN Pad Device\\DeviceFormsVersion", SettingScope.Machine);
            return ResponseCodes.Success;
        }

        /// <summary>
        /// Splits on field separators and takes fields 6, 7 and 9 as the name, serial number and
        /// version. A string with too few fields throws inside, and all three outputs come back
        /// empty.
        /// </summary>
        private void ParseInfoString(out string connectedDeviceName, out string serialNumber, out string rbaVersion)
        {
            try
            {
                var responseArray = new SensitiveString(_deviceInfoString).Split(new SensitiveString(((char)28).ToString()));
                connectedDeviceName = responseArray[6].ToString(); //RBA response delimeter
                serialNumber = responseArray[7].ToString();
                rbaVersion = responseArray[9].ToString();
            }
            catch (Exception)
            {
                connectedDeviceName = serialNumber = rbaVersion = string.Empty;
            }
        }

        /// <summary>
        /// Empties both in-memory caches and sets both persisted refresh flags, so the next reads
        /// go to the device even when storage holds values.
        /// </summary>
        public override void ClearDeviceCache()
        {
            _deviceInfoString = string.Empty;
            RefreshDeviceInfoOnNextRead = true;
            DeviceFormsVersion = string.Empty;
            RefreshDeviceFormsVersionOnNextRead = true;
        }

        /// <summary>
        /// A missing or unparseable setting reads as false.
        /// </summary>
        internal virtual bool GetRefreshDeviceInfoOnNextReadFlag()
        {
            bool result;

            var stringResult = SettingsAccess.Settings.Read("SOFTWARE\\PIN Pad Device\\RefreshDeviceInfoOnNextRead", SettingScope.Machine);
            if (bool.TryParse(stringResult, out result))
            {
                return result;
            }
            return false;
        }

        internal virtual bool GetRefreshDeviceFormsVersionOnNextReadFlag()
        {
            bool result;

            var stringResult = SettingsAccess.Settings.Read("SOFTWARE\\PIN Pad Device\\RefreshDeviceFormsVersionOnNextRead", SettingScope.Machine);
            if (bool.TryParse(stringResult, out result))
            {
                return result;
            }
            return false;
        }

        internal virtual bool SetRefreshDeviceInfoOnNextReadFlag(bool value)
        {
            return SettingsAccess.Settings.Write("SOFTWARE\\PIN Pad Device\\RefreshDeviceInfoOnNextRead", value.ToString(), SettingScope.Machine, "string");
        }

        internal virtual bool SetRefreshDeviceFormsVersionOnNextReadFlag(bool value)
        {
            return SettingsAccess.Settings.Write("SOFTWARE\\PIN Pad Device\\RefreshDeviceFormsVersionOnNextRead", value.ToString(), SettingScope.Machine, "string");
        }

        /// <summary>
        /// Decides whether device info comes from hardware: always in a terminal server session,
        /// once after the refresh flag is set (this call clears it), and whenever the refresh
        /// interval has passed.
        /// </summary>
        internal bool ShouldReadDeviceInfoStringFromDevice()
        {
            // Terminal Server we cannot use forms/ini as it is per client session
            // and not shared among clients - no point using ramdrive as it gets
            // destroyed once client disconnects
            if (Common.Utilities.Utilities.SessionUtilities.Utility.IsTerminalServerSession())
            {
                return true;
            }

            if (RefreshDeviceInfoOnNextRead)
            {
                RefreshDeviceInfoOnNextRead = false;
                return true;
            }

            if (RefreshDeviceInfoTimeHasElapsed())
            {
                return true;
            }

            return false;
        }

        internal bool ShouldReadDeviceFormVersionFromDevice()
        {
            if (Common.Utilities.Utilities.SessionUtilities.Utility.IsTerminalServerSession())
            {
                return true;
            }

            if (RefreshDeviceFormsVersionOnNextRead)
            {
                RefreshDeviceFormsVersionOnNextRead = false;
                return true;
            }

            if (RefreshDeviceFormsVersionTimeHasElapsed())
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Compares the current UTC time with the stored read time. A missing time reads as
        /// DateTime.MinValue, so in that case the interval has always passed.
        /// </summary>
        internal virtual bool RefreshDeviceInfoTimeHasElapsed()
        {
            var dateTimeNow = DateTime.UtcNow;
            var storedTime = GetTimeDeviceInfoWasRetrieved();
            TimeSpan timeSinceLastQuery = dateTimeNow - storedTime;
            var deviceInfoRefreshInterval = GetDeviceInfoRefreshInterval();
            if (timeSinceLastQuery > deviceInfoRefreshInterval)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Uses the device info interval for the forms version as well; there is no separate
        /// interval setting.
        /// </summary>
        internal virtual bool RefreshDeviceFormsVersionTimeHasElapsed()
        {
            var dateTimeNow = DateTime.UtcNow;
            var storedTime = GetTimeDeviceFormsVersionWasRetrieved();
            TimeSpan timeSinceLastQuery = dateTimeNow - storedTime;
            var deviceFormsVersionRefreshInterval = GetDeviceInfoRefreshInterval();
            if (timeSinceLastQuery > deviceFormsVersionRefreshInterval)
            {
                return true;
            }

            return false;
        }

        internal virtual DateTime GetTimeDeviceInfoWasRetrieved()
        {
            DateTime result;

            var stringResult = SettingsAccess.Settings.Read("SOFTWARE\\PIN Pad Device\\DeviceInformationRetrievedTime", SettingScope.Machine);
            // Times are stored in round-trip "o" format in UTC and parsed back adjusted to UTC.
            if (DateTime.TryParseExact(stringResult, "o", CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal, out result))
            {
                return result;
            }
            return DateTime.MinValue;
        }

        internal virtual DateTime GetTimeDeviceFormsVersionWasRetrieved()
        {
            DateTime result;

            var stringResult = SettingsAccess.Settings.Read("SOFTWARE\\PIN Pad Device\\DeviceFormsVersionRetrievedTime", SettingScope.Machine);
            if (DateTime.TryParseExact(stringResult, "o", CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal, out result))
            {
                return result;
            }
            return DateTime.MinValue;
        }

        internal virtual bool SetTimeDeviceInfoWasRetrieved()
        {
            return SettingsAccess.Settings.Write("SOFTWARE\\PIN Pad Device\\DeviceInformationRetrievedTime", DateTime.UtcNow.ToString("o"), SettingScope.Machine, "string");
        }

        internal virtual bool SetTimeDeviceFormsVersionWasRetrieved()
        {
            return SettingsAccess.Settings.Write("SOFTWARE\\PIN Pad Device\\DeviceFormsVersionRetrievedTime", DateTime.UtcNow.ToString("o"), SettingScope.Machine, "string");
        }

        /// <summary>
        /// Reads the refresh interval as a TimeSpan string. When it is missing or unparseable, one
        /// day is written as the default and returned.
        /// </summary>
        internal virtual TimeSpan GetDeviceInfoRefreshInterval()
        {
            TimeSpan result;
            var stringResult = SettingsAccess.Settings.Read("SOFTWARE\\PIN Pad Device\\DeviceInformationRetrievedTimeSpan", SettingScope.Machine);
            if (TimeSpan.TryParse(stringResult, out result))
            {
                return result;
            }
            SettingsAccess.Settings.Write("SOFTWARE\\PIN Pad Device\\DeviceInformationRetrievedTimeSpan", TimeSpan.FromDays(1).ToString(), SettingScope.Machine, "string");
            return TimeSpan.FromDays(1);
        }
        #endregion

        #region [ Not Working Properly - Here until we have a chance to replace it ]
        /// <summary>
        /// Sends one file in encoded blocks like CopyFile, but without the initial drain, buffer
        /// flush, CRC check or progress reports, and without checking the reply after each block.
        /// The final reply must start with "62.0" followed by the original, unencoded byte count;
        /// for example, a 5000-byte file must be answered with "62.05000".
        /// </summary>
        private ResponseCodes CopySingleFile(string fileName, bool unpackFile)
        {
            StandardMethodEnter(MethodBase.GetCurrentMethod().Name);
            try
            {
                var byteArray = _io.File.ReadAllBytes(fileName);
                var splitFileName = fileName.Split(new[] { CrossPlatformUtilities.GetCrossPlatformPathSlitterCharacter() });
                var onlyFinalFileName = splitFileName[splitFileName.Length - 1];
                // Send block 1
                var isFirst = true;
                var blockNumber = 1;
                var fileBlock = new List<byte>();

                foreach (byte t in byteArray)
                {
                    var encoded = EncodeBytes(new[] { t });
                    fileBlock.Add(encoded[0]);
                    if (encoded.Length == 2)
                    {
                        fileBlock.Add(encoded[1]);
                    }

                    // Assuming the 4000 limit is for characters not itterations
                    if (fileBlock.Count >= FileBlockSize)
                    {
                        if (
                            !SendBlockOfFile(fileBlock.ToArray(), isFirst, false, onlyFinalFileName, blockNumber,
                                             unpackFile))
                        {
                            return ResponseCodes.Failure;
                        }

                        bool timedOut;
                        WaitForMessage(UserPromptWaitTime, out timedOut, false);

                        isFirst = false;
                        blockNumber = blockNumber + 1;
                        fileBlock = new List<byte>();
                    }
                }

                if (!SendBlockOfFile(fileBlock.ToArray(), isFirst, true, onlyFinalFileName, blockNumber, unpackFile))
                {
                    return ResponseCodes.Failure;
                }

                // wait for close response
                bool timedOuta;
                var reponse = WaitForMessage(UserPromptWaitTime, out timedOuta, false);
                if (!reponse.StartsWith("62.0"))
                {
                    return ResponseCodes.Failure;
                }
                var countOfBytesReceived = reponse.Substring(4).ToString();
                var countOfBytesSent = byteArray.Count();

                if (countOfBytesReceived != countOfBytesSent.ToString())
                {
                    return ResponseCodes.Failure;
                }

                return ResponseCodes.Success;
            }
            catch (Exception e)
            {
                Log.LogException(e);
                Reset();
                return ResponseCodes.Failure;
            }
            finally
            {
                StandardMethodExit(MethodBase.GetCurrentMethod().Name);
            }
        }
        #endregion

        #region [ CopyFile ]

        /// <summary>
        /// Sends a local file to the device with the block transfer messages. When crcExpected is
        /// non-zero, the file's CRC32 must match before anything is sent. Pending input is drained,
        /// a flush message is sent, and the bytes are escaped with EncodeBytes and sent in blocks
        /// of about FileBlockSize. Every block except the last must be answered with "62.0" within
        /// ten seconds, and the final reply must start with "62.0" followed by the unencoded byte
        /// count.
        /// </summary>
        internal ResponseCodes CopyFile(string fileName, int currentFileNumber = 1, int fileCount = 1, int currentStage = 1, int stageCount = 1, BackgroundWorker bgWorker = null, bool unpackFile = false, uint crcExpected = 0)
        {
            StandardMethodEnter(MethodBase.GetCurrentMethod().Name);
            try
            {
                var byteArray = _io.File.ReadAllBytes(fileName);

                if (crcExpected != 0)
                {
                    var crcActual = VelraLio.Hardware.PinPad.Helper.Utility.ComputeCrc32(byteArray);
                    if (crcActual != crcExpected)
                    {
                        Log.LogError(fileName + ": checksum is incorrect.");
                        return ResponseCodes.Failure;
                    }
                }

                // Block count for progress only: the encoded length divided by FileBlockSize, plus
                // one. Both 10000 and exactly 8000 encoded bytes give 3.
                var numBlocks = ((EncodeBytes(byteArray).Length / FileBlockSize) + 1);

                var hasBgWorker = (bgWorker != null) ;

                var splitFileName = fileName.Split(new[] { CrossPlatformUtilities.GetCrossPlatformPathSlitterCharacter() });
                var onlyFinalFileName = splitFileName[splitFileName.Length - 1];
                // Files ending in PARV4 are sent under a name without "V4". Replace removes every
                // "V4", so "MANAGER.PARV4" is sent as "MANAGER.PAR".
                if (onlyFinalFileName.EndsWith("PARV4"))
                {
                    onlyFinalFileName = onlyFinalFileName.Replace("V4", "");
                    Log.LogMessage("V4 MANAGER.PAR file name:"+onlyFinalFileName);
                }
                var blockCounter = 1;
                var percentageComplete = 0;
                var isFirst = true;
                var fileBlock = new List<byte>();

                bool timedOuta;
                SensitiveString responseBuilder;
                // Reads 50 ms at a time until a read returns nothing, so stale replies from
                // earlier commands are not taken as block acknowledgements.
                do
                {
                    responseBuilder = WaitForMessage(50, out timedOuta, false);
                } while (! SensitiveString.IsNullOrWhitespace(responseBuilder));
                
                // Force Device Buffer Flush
                SendMessageToDevice("62.", "9");

                foreach (var b in byteArray)
                {
                    // Overall percentage across the file set: the finished files plus this file's
                    // share. File 2 of 4 at block 2 of 3 gives 25 + 200/12 = 25 + 16 = 41, and the
                    // value is capped at 100.
                    percentageComplete = ((currentFileNumber - 1) * 100) / fileCount + (blockCounter) * 100 / (numBlocks * fileCount);
                    if (percentageComplete > 100)
                    {
                        percentageComplete = 100;
                    }

                    var encoded = EncodeBytes(new[] { b });
                    fileBlock.Add(encoded[0]);
                    if (encoded.Length == 2)
                    {
                        fileBlock.Add(encoded[1]);
                    }

                    // Assuming the 4000 limit is for characters not itterations
                    if (fileBlock.Count >= FileBlockSize)
                    {
                        if (hasBgWorker)
                        {
                            bgWorker.ReportProgress(percentageComplete, new[] { "Copying Files: ", "Stage " + currentStage + " of " + stageCount + " : File " + currentFileNumber + " of " + fileCount + " - Block " + blockCounter + " of " + numBlocks });
                        }
                        if (!SendBlockOfFile(fileBlock.ToArray(), isFirst, false, onlyFinalFileName, blockCounter, unpackFile))
                        {
                            return ResponseCodes.Failure;
                        }
                        // A null reply gets one more 500 ms wait before the copy fails.
                        SensitiveString response = WaitForMessage(10000, out timedOuta, false);
                        if (response == null)
                        {
                            response = WaitForMessage(500, out timedOuta, false);
                            if (response == null)
                            {
                                Log.LogError("Copy File Error - Null Response from device");
                                return ResponseCodes.Failure;
                            }
                        }
                        
                        if (!response.StartsWith("62.0"))
                        {
                            Log.LogError("Copy File Error - Invalid response from device");
                            return ResponseCodes.Failure;
                        }

                        isFirst = false;
                        blockCounter = blockCounter + 1;
                        fileBlock = new List<byte>();
                    }
                }

                if (hasBgWorker)
                {
                    bgWorker.ReportProgress(percentageComplete, new[] { "Copying Files: ", "Stage " + currentStage + " of " + stageCount + " : File " + currentFileNumber + " of " + fileCount + " - Block " + blockCounter + " of " + numBlocks });
                }
                if (!SendBlockOfFile(fileBlock.ToArray(), isFirst, true, onlyFinalFileName, blockCounter, unpackFile))
                {
                    return ResponseCodes.Failure;
                }
                if (hasBgWorker)
                {
                    bgWorker.ReportProgress(percentageComplete, new[] { "Status: ", "Waiting for verification response from device" });
                }
                // The final reply gets the five-minute DeviceUpdateTimeout instead of the ten
                // seconds allowed for a block.
                var responseBuilt = WaitForMessage(DeviceUpdateTimeout, out timedOuta, false);
                if (!responseBuilt.StartsWith("62.0"))
                {
                    return ResponseCodes.Failure;
                }
                var countOfBytesReceived = responseBuilt.Substring(4).ToString();
                int countOfBytesSent = byteArray.Count();

                return (countOfBytesReceived != countOfBytesSent.ToString()) ? ResponseCodes.Failure : ResponseCodes.Success;
            }
            catch (Exception e)
            {
                Log.LogException(e);
                Reset();
                return ResponseCodes.Failure;
            }
            finally
            {
                StandardMethodExit(MethodBase.GetCurrentMethod().Name);
            }
        }

        /// <summary>
        /// Block numbers above 99 wrap into 1 to 99, which fit the two-digit segment field. The
        /// result equals ((n - 1) mod 99) + 1, so 100 gives 1, 150 gives 51 and 199 gives 1. Values
        /// of 99 or less, including zero and negatives, are returned unchanged.
        /// </summary>
        internal static int GetSegmentNummber(int currentBlock)
        {
            var returnVal = currentBlock;

            if (returnVal <= 99)
                return returnVal;

            // here thsi is over 99

            returnVal = 1;

            for (int i = 1; i < currentBlock; i++)
            {
                returnVal++;
                if(returnVal == 100)
                    returnVal = 1;
            }

            return returnVal;

        }

        /// <summary>
        /// Builds one block message: STX, then a code by position ("62.0" for a sole block, "62.1"
        /// for the first of several, "62.2" for a middle block, "62.3" for the last), the port's
        /// data bits, the two-digit segment number, "0000", "0" when unpacking or "1" otherwise,
        /// and "0". The first block then adds the upper-cased file name and a field separator,
        /// followed by the encoded data and ETX. Block numbers below 1 are refused.
        /// </summary>
        private bool SendBlockOfFile(byte[] encodedFileBlock, bool isFirst, bool isLast, string fileName, int blockNumber, bool unpackFile)
        {
            if (blockNumber < 1)
            {
                return false;
            }

            StandardMethodEnter(MethodBase.GetCurrentMethod().Name);
            try
            {
                var sendString = new SensitiveString();
                sendString.Append(((char)2));
                if (isFirst & isLast)
                {
                    sendString.Append("62.0");
                }
                if (isFirst && !isLast)
                {
                    sendString.Append("62.1");
                }
                if (!isFirst && !isLast)
                {
                    sendString.Append("62.2");
                }
                if (!isFirst & isLast)
                {
                    sendString.Append("62.3");
                }
                sendString.Append(ComPort.DataBits.ToString());
                sendString.Append((GetSegmentNummber(blockNumber).ToString("00")));
                sendString.Append("0000");
                if (unpackFile)
                {
                    sendString.Append("0");
                }
                else
                {
                    sendString.Append("1");
                }
                sendString.Append("0");
                if (isFirst)
                {
                    sendString.Append(fileName.ToUpper());
                    sendString.Append(((char)28));
                }
                sendString.Append(new SensitiveString(encodedFileBlock));
                sendString.Append(((char)3));

                return SendMessageToDevice(sendString);
            }
            catch (Exception e)
            {
                Log.LogException(e);
                Reset();
                return false;
            }
            finally
            {
                StandardMethodExit(MethodBase.GetCurrentMethod().Name);
            }
        }

        /// <summary>
        /// Escapes bytes for the serial line according to the data bits. With 8 bits, bytes 0 to 31
        /// become 0xFF followed by the byte plus 32 (0x0A gives FF 2A), 255 is doubled, and other
        /// bytes pass unchanged. With 7 bits, 0 to 31 become 0x7D and the byte plus 32, 125 to 159
        /// become 0x7E and the byte minus 32, 160 to 255 become 0x7F and the byte minus 128 (200
        /// gives 7F 48), and other bytes pass. Any other data-bit setting yields an empty array.
        /// </summary>
        private byte[] EncodeBytes(byte[] inputBytes)
        {
            var returnValue = new List<byte>();

            if (ComPort.DataBits == 8)
            {
                foreach (var t in inputBytes)
                {
                    if (t <= 31)
                    {
                        returnValue.Add(0xFF);
                        returnValue.Add((byte)(t + 32));
                    }
                    else if (t == 255)
                    {
                        returnValue.Add(t);
                        returnValue.Add(t);
                    }
                    else
                    {
                        returnValue.Add(t);
                    }
                }
            }

            if (ComPort.DataBits == 7)
            {
                foreach (var t in inputBytes)
                {
                    if (t <= 31)
                    {
                        returnValue.Add(0x7D);
                        returnValue.Add((byte)(t + 32));
                    }
                    else if (125 <= t && t <= 159)
                    {
                        returnValue.Add(0x7E);
                        returnValue.Add((byte)(t - 32));
                    }
                    else if (160 <= t && t <= 255)
                    {
                        returnValue.Add(0x7F);
                        returnValue.Add((byte)(t - 128));
                    }
                    else
                    {
                        returnValue.Add(t);
                    }
                }
            }


            return returnValue.ToArray();
        }
        #endregion

        #region [ SwipeParsers ]
        /// <summary>
        /// Turns the card reply fields into the track string passed to ParseTrackData. Three fields
        /// are mask tracks, token data and cardholder data, in that order. Two fields are
        /// cardholder data plus the fallback track fields, and any other count gives an empty
        /// result. With empty cardholder data, the formatted tracks alone are returned. Otherwise
        /// the cardholder data must have four ":" parts, and the first part (stripped of leading
        /// "F" characters) and the fourth are joined with the tracks behind a fixed prefix and "|"
        /// separators.
        /// </summary>
        protected SensitiveString RbaParseTrackData(SensitiveString swipedData)
        {
            var entireTembo = swipedData;
            const char break_character = (char)28;
            var spllits = entireTembo.Split(new SensitiveString(break_character.ToString()));
            SensitiveString cardHolder;
            SensitiveString maskTracks;
            SensitiveString tokenCardData;
            if (spllits.Length == 3)
            {
                cardHolder = (SensitiveString)spllits[2].Clone();
                maskTracks = (SensitiveString)spllits[0].Clone();
                tokenCardData = (SensitiveString)spllits[1].Clone();
            }
            else if (spllits.Length == 2)
            {
                cardHolder = (SensitiveString)spllits[0].Clone();
                maskTracks = (SensitiveString)_maskedTrack1.Clone();
                tokenCardData = (SensitiveString)_maskedTrack2.Clone();
            }
            else
            {
                return new SensitiveString();
            }

            // NUL characters are removed before the emptiness test, so NUL padding alone counts as
            // no cardholder data.
            cardHolder = cardHolder.Replace("\x00", "");

            if (cardHolder.Length == 0)
            {
                if (maskTracks.Length > 0 || tokenCardData.Length > 0)
                {
                    SensitiveString formattedTrack1, formattedTrack2;
                    BuildFormatedTracks(maskTracks, tokenCardData, out formattedTrack1, out formattedTrack2);

                    // Identical mask and token values are returned once, as track 2; different
                    // values are joined with track 1 first.
                    if (maskTracks.Length > 0 && tokenCardData.Length > 0)
                    {
                        if (maskTracks.ToString() == tokenCardData.ToString())
                            return formattedTrack2;
                        else
                            return formattedTrack1.Append(formattedTrack2);
                    }
                    if (maskTracks.Length > 0)
                    {
                        return formattedTrack1;
                    }
                    if (tokenCardData.Length > 0)
                    {
                        return formattedTrack2;
                    }

                    return new SensitiveString();
                }
            }


            // Exactly four ":"-separated parts are required; any other count returns an empty
            // result.
            var splitCarrdholder = cardHolder.Split(new SensitiveString(":"));
            if (splitCarrdholder.Length != 4)
            {
                return new SensitiveString();
            }
            var mag = (SensitiveString)splitCarrdholder[0].Clone();
            // Leading "F" characters are stripped, so "FFF123" becomes "123".
            if (mag[0] == 'F')
            {
                while (mag[0] == 'F')
                {
                    mag = mag.Substring(1);
                }
            }
            // The fourth part is used as the name.
            var name = (SensitiveString)splitCarrdholder[3].Clone();


            // The split pieces are disposed once the needed parts have been cloned.
            foreach (var number in spllits)
            {
                number.Dispose();
            }

            foreach (var number in splitCarrdholder)
            {
                number.Dispose();
            }


            SensitiveString outputTrack1, outputTrack2;
            // Tracks are formatted again here for the full result, and the source values are
            // disposed right after.
            BuildFormatedTracks(maskTracks, tokenCardData, out outputTrack1, out outputTrack2);
            maskTracks.Dispose();
            tokenCardData.Dispose();
            SensitiveString returnValue = new SensitiveString();
            returnValue.Append("INGENICO-HID|");
            returnValue.Append(mag);
            returnValue.Append("|");
            returnValue.Append(name);
            returnValue.Append("|");
            returnValue.Append(outputTrack1);
            returnValue.Append(outputTrack2);
            
            return returnValue;
        }

        /// <summary>
        /// Adds the start sentinel ("%" for track 1, ";" for track 2) and the end sentinel "?" when
        /// they are missing, so "ABC" becomes "%ABC?" and ";123" becomes ";123?". A result holding
        /// only the two sentinels is compared against "%?" or ";?" and cleared when equal.
        /// </summary>
        protected void BuildFormatedTracks(SensitiveString track1, SensitiveString track2, out SensitiveString formattedTrack1, out SensitiveString formattedTrack2)
        {
            formattedTrack1 = new SensitiveString();
            if (track1.Length > 0)
            {
                if (!track1.StartsWith("%"))
                {
                    formattedTrack1.Append("%");
                    formattedTrack1.Append(track1);
                }
                else
                    formattedTrack1 = (SensitiveString)track1.Clone();

                if (!formattedTrack1.EndsWith("?"))
                    formattedTrack1.Append("?");
            }

            if (formattedTrack1 == new SensitiveString("%?"))
                formattedTrack1.Clear();

            formattedTrack2 = new SensitiveString();
            if (track2.Length > 0)
            {
                if (!track2.StartsWith(";"))
                {
                    formattedTrack2.Append(";");
                    formattedTrack2.Append(track2);
                }
                else
                    formattedTrack2 = (SensitiveString)track2.Clone();

                if (!formattedTrack2.EndsWith("?"))
                    formattedTrack2.Append("?");
            }
            if (formattedTrack2 == new SensitiveString(";?"))
                formattedTrack2.Clear();
        }
        #endregion
        #region [ Beeps ]

        /// <summary>
        /// Sends "51." with the tone and duration enum values as decimal text, joined without a
        /// separator.
        /// </summary>
        protected ResponseCodes GeneralBeep(RbaBeepTones tone, RbaBeepDuration duration)
        {
            var response = new SensitiveString();
            return (SendMessageToDeviceAndGetResponse("51.",
                                                      ((int) tone).ToString(CultureInfo.InvariantCulture) +
                                                      ((int) duration).ToString(CultureInfo.InvariantCulture), response, false,
                                                      DeviceTimeout));
        }

        internal virtual ResponseCodes ErrorBeep()
        {
            return GeneralBeep(RbaBeepTones.Error, RbaBeepDuration.Error);
        }

        #endregion
        #region [ Configs ]
        /// <summary>
        /// Sends "15.9" and reports only whether the send succeeded;
        /// ApplyDeviceConfigurationsAndValidate uses it when not taking the device offline.
        /// </summary>
        internal bool SoftReset()
        {
            if (!SendMessageToDevice("\u000215.9\u0003"))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Sends all entries in one "60." message and expects the reply to be exactly "60.2". A
        /// null or empty list succeeds without sending. The device is first either taken offline
        /// (when takeOffline is set, with the result unchecked) or soft-reset. A "00.0000" reply is
        /// passed over by waiting 1.5 seconds for the next one. A failed send still waits for and
        /// checks a reply before returning Failure.
        /// </summary>
        internal virtual ResponseCodes ApplyDeviceConfigurationsAndValidate(IEnumerable<string[]> RBADeviceConfigurations, bool takeOffline = false)
        {
            var responseCode = ResponseCodes.Success;
            try
            {
                if (RBADeviceConfigurations == null || RBADeviceConfigurations.Count() < 1)
                {
                    return responseCode;
                }

                if (takeOffline)
                {
                    BringDeviceOffline();
                }
                else
                {
                    if (!SoftReset())
                    {
                        return ResponseCodes.Failure;
                    }
                }

                var messageString = PrepareDeviceConfiguration(RBADeviceConfigurations, false);

                //send device configuration
                var message = "\u000260." + messageString + "\x0003";
                if (!SendMessageToDevice(message))
                {
                    responseCode = ResponseCodes.Failure;

                }

                bool timedOut;
                var response = WaitForMessage(DeviceTimeout, out timedOut, false);
                if (response.Equals("00.0000"))
                {
                    response = WaitForMessage(1500, out timedOut, false);
                }

                if (!response.Equals("60.2"))
                {
                    responseCode = ResponseCodes.Failure;
                }
                if (responseCode != ResponseCodes.Success)
                {
                    Log.LogDebug(string.Format("Failed to apply consolidated device configurations."));
                    return responseCode;
                }
            }
            catch (Exception ex)
            {
                Log.LogException(ex);
                return ResponseCodes.Failure;
            }

            return responseCode;
        }

        /// <summary>
        /// Each entry becomes group, GS, index, GS, value, FS, so the triple "8", "1", "0" gives
        /// "8", GS, "1", GS, "0", FS. Read mode drops the value and its separator.
        /// </summary>
        private string PrepareDeviceConfiguration(IEnumerable<string[]> RBADeviceConfigurations, bool forReadMode)
        {
            var deviceConfigStringBuilder = new StringBuilder();
            foreach (var config in RBADeviceConfigurations)
            {
                deviceConfigStringBuilder.Append(config[0] + "\x001D");
                if (forReadMode)
                {
                    deviceConfigStringBuilder.Append(config[1] + "\x001C");
                }
                else
                {
                    deviceConfigStringBuilder.Append(config[1] + "\x001D" + config[2] + "\x001C");
                }
            }
            return Convert.ToString(deviceConfigStringBuilder);
        }
        #endregion
        #region [ Survey ]

        /// <summary>
        /// Asks a single question with a Confirm button. Slides are locked first, and outside a
        /// survey the finally block resets the screen and unlocks them.
        /// </summary>
        public override ResponseCodes PromptMultipleChoiceQuestion(PinPadDeviceSurveyQuestion question)
        {
            try
            {
                LockSlideShow();

                bool showNextScreen, showPrevScreen;
                return PromptQuestionOnDevice(question, RbaSurveyButtons.Confirm, out showNextScreen, out showPrevScreen);
            }
            finally
            {
                if (!SurveyRunning)
                {
                    Reset();
                    UnlockSlideShow();
                }
            }
        }

        /// <summary>
        /// Runs the questions in sorted order, with Prev, Next and Done buttons chosen by position,
        /// and suppresses idle prompts so the per-question Reset calls don't bring the logo back
        /// between screens. The loop ends when Next moves past the last question. It returns early
        /// on PcCancelled, Failure, or a Cancelled that did not come from a Prev press. The finally
        /// block restores the saved SuppressIdlePrompt value, resets the screen and unlocks slides.
        /// </summary>
        public override ResponseCodes PromptMultipleChoiceSurvey(PinPadDeviceSurvey survey)
        {
            var suppressIdlePrompt = SuppressIdlePrompt;
            try
            {
                LockSlideShow();
                SuppressIdlePrompt = true;
                survey.SortList();

                // An empty list returns Failure before the survey starts, so SurveyRunning is not
                // set for it.
                if (survey.QuestionList.Count == 0)
                {
                    return ResponseCodes.Failure;
                }

                var currentQuestionIndex = 0;
                SurveyRunning = true;

                while (SurveyRunning)
                {
                    // Three questions give Next, then PrevAndNext, then PrevAndDone; a single
                    // question gets Confirm.
                    var buttons = RbaSurveyButtons.Next;
                    var hasNextQuestion = currentQuestionIndex < survey.QuestionList.Count - 1;
                    var hasPreviousQuestion = currentQuestionIndex > 0;
                    var hasPreviousAndNext = (hasPreviousQuestion && hasNextQuestion);
                    var isLastQuestion = currentQuestionIndex == survey.QuestionList.Count - 1;
                    var hasPreviousAndDone = (hasPreviousQuestion && isLastQuestion);

                    if (hasPreviousAndNext)
                    {
                        buttons = RbaSurveyButtons.PrevAndNext;
                    }
                    else if (hasPreviousAndDone)
                    {
                        buttons = RbaSurveyButtons.PrevAndDone;
                    }
                    else if (hasNextQuestion)
                    {
                        buttons = RbaSurveyButtons.Next;
                    }
                    else if (isLastQuestion)
                    {
                        buttons = RbaSurveyButtons.Confirm;
                    }

                    bool showNextScreen, showPreviousScreen;
                    var responseCode = PromptQuestionOnDevice(survey.QuestionList[currentQuestionIndex], buttons, out showNextScreen, out showPreviousScreen);

                    // When validation is required, pressing Next with no option recorded (-1)
                    // beeps, shows a message and repeats the same question.
                    if (survey.ValidationRequired && showNextScreen && survey.QuestionList[currentQuestionIndex].ResponseSelected == -1)
                    {
                        PromptSurveyError();
                    }
                    else
                    {
                        if (showNextScreen)
                        {
                            currentQuestionIndex++;
                            if (currentQuestionIndex == survey.QuestionList.Count)
                            {
                                SurveyRunning = false;
                            }
                        }
                        // Prev from the first question stays on that question.
                        if (showPreviousScreen)
                        {
                            currentQuestionIndex--;
                            if (currentQuestionIndex < 0)
                            {
                                currentQuestionIndex = 0;
                            }
                        }
                        // A Cancelled from Prev is navigation and the loop continues; a plain
                        // cancel, a PC cancel or a failure ends the survey with that code.
                        if (responseCode == ResponseCodes.PcCancelled || (responseCode == ResponseCodes.Cancelled && !showNextScreen && !showPreviousScreen) || responseCode == ResponseCodes.Failure)
                        {
                            return responseCode;
                        }
                    }
                }
                return ResponseCodes.Success;
            }
            finally
            {
                SuppressIdlePrompt = suppressIdlePrompt;
                Reset();
                UnlockSlideShow();
            }
        }

        /// <summary>
        /// Shows the survey form with cancellation enabled and reads the reply: character 3 must be
        /// "0", character 4 is the key, and after ENTER character 6 is the chosen option digit.
        /// ENTER sets showNextScreen, backspace or "P" sets showPrevScreen and returns Cancelled,
        /// and ESC or "0" cancel. Reset runs on every exit.
        /// </summary>
        internal virtual ResponseCodes PromptQuestionOnDevice(PinPadDeviceSurveyQuestion question, RbaSurveyButtons buttons, out bool showNextScreen, out bool showPrevScreen)
        {
            try
            {
                showNextScreen = showPrevScreen = false;
                var response = new SensitiveString();
                var responseCodes = SendMessageToDeviceAndGetResponse("24.", GetQuestionString(question, buttons), response, true, UserPromptWaitTime);
                if (responseCodes != ResponseCodes.Success)
                {
                    return responseCodes;
                }
                // A blank reply cannot hold a key, so it is a failure rather than a timeout.
                if (SensitiveString.IsNullOrWhitespace(response))
                {
                    return ResponseCodes.Failure;
                }
                if (response.Length < 4)
                {
                    return ResponseCodes.Failure;
                }
                //Is form "00"?
                if (response[3] != '0')
                    return ResponseCodes.Failure;

                if (response.Length < 5)
                    return ResponseCodes.Failure;

                var inputByte = response[4];
                int selectedResponse;
                switch (inputByte)
                {
                    case '\r': // ENTER
                        showNextScreen = true;
                        break;
                    case '\x08': // BACKSPACE
                    case 'P':
                        showPrevScreen = true;
                        return ResponseCodes.Cancelled;
                    case '\x001B':
                    case '0': // CANCEL
                        return ResponseCodes.Cancelled;
                    default:
                        return ResponseCodes.Failure;
                }

                if (response.Length < 7)
                    return ResponseCodes.Failure;

                // The option digit is stored zero-based, so "1" selects index 0, and a "0" gives
                // -1, which the survey treats as no selection.
                if (int.TryParse(response[6].ToString(), out selectedResponse))
                {
                    responseCodes = ResponseCodes.Success;
                }
                else
                {
                    responseCodes = ResponseCodes.Failure;
                    selectedResponse = -1;
                }
                question.ResponseSelected = selectedResponse - 1;
                return responseCodes;
            }
            finally
            {
                Reset();
            }
        }

        /// <summary>
        /// Builds the form name, four button visibility fields ("S" shown, "H" hidden), the
        /// question text and one TOPTION field per option, each followed by a field separator.
        /// Confirm shows only the C button, Next shows N, PrevAndNext shows P and N, and
        /// PrevAndDone shows P and D. A blank form name returns an empty string.
        /// </summary>
        internal virtual string GetQuestionString(PinPadDeviceSurveyQuestion question, RbaSurveyButtons buttons)
        {
            var returnBuilder = new StringBuilder();
            var header = GetFormForSurvey(question.ResponseOptions.Length, question.QuestionLayout);
            if (string.IsNullOrWhiteSpace(header))
            {
                return string.Empty;
            }

            returnBuilder.Append(header);
            returnBuilder.Append((char)28);

            // Setup Bottom Row Buttons
            returnBuilder.Append("BbtnC,");
            returnBuilder.Append(buttons == RbaSurveyButtons.Confirm ? "S" : "H");
            returnBuilder.Append((char)28);

            returnBuilder.Append("BbtnN,");
            returnBuilder.Append((buttons == RbaSurveyButtons.Next || buttons == RbaSurveyButtons.PrevAndNext) ? "S" : "H");
            returnBuilder.Append((char)28);

            returnBuilder.Append("BbtnP,");
            returnBuilder.Append((buttons == RbaSurveyButtons.Prev || (buttons == RbaSurveyButtons.PrevAndNext) || (buttons == RbaSurveyButtons.PrevAndDone) ? "S" : "H"));
            returnBuilder.Append((char)28);

            returnBuilder.Append("BbtnD,");
            returnBuilder.Append(buttons == RbaSurveyButtons.PrevAndDone ? "S" : "H");
            returnBuilder.Append((char)28);

            // Layouts other than Horizontal and Vertical keep a question limit of one character
            // and a width limit of one.
            var textLimit = 1;
            double responseLimit = 1;

            switch (question.QuestionLayout)
            {
                case SurveyQuestionLayout.Horizontal:
                    textLimit = HorizontalSurveyQuestionTextLimit;
                    responseLimit = HorizontalSurveyResponseTextLimit;
                    break;
                case SurveyQuestionLayout.Vertical:
                    textLimit = VerticalSurveyQuestionTextLimit;
                    responseLimit = VerticalSurveyResponseTextLimit;
                    break;
            }

            returnBuilder.Append("TQUESTION,");
            // Question text longer than the limit is cut to exactly that many characters.
            if (question.QuestionText.Length > textLimit)
            {
                returnBuilder.Append(question.QuestionText.Substring(0, textLimit));
            }
            else
            {
                returnBuilder.Append(question.QuestionText);
            }
            returnBuilder.Append((char)28);

            for (var i = 0; i < question.ResponseOptions.Length; i++)
            {
                returnBuilder.Append("TOPTION");
                returnBuilder.Append(i + 1);
                returnBuilder.Append(",");
                var currentResponseText = question.ResponseOptions[i];
                var currentResponseTextWidth = GetTextWidth(currentResponseText);
                // Trims one character at a time until the width fits; an option that can never fit
                // shrinks to an empty string.
                if (currentResponseTextWidth > responseLimit)
                {
                    while (currentResponseTextWidth > responseLimit)
                    {
                        currentResponseText = currentResponseText.Substring(0, currentResponseText.Length - 1);
                        currentResponseTextWidth = GetTextWidth(currentResponseText);
                    }
                }

                // Fix for Ingenico Bug that trimms off last character on number response buttons
                if (Regex.IsMatch(currentResponseText, @"^\d+$"))
                {
                    currentResponseText = currentResponseText + " ";
                }

                returnBuilder.Append(currentResponseText);
                returnBuilder.Append((char)28);
            }
            return returnBuilder.ToString();
        }

        /// <summary>
        /// Fewer than two options give no form. Horizontal forms are capped at 5 options and
        /// vertical forms at 8, so 7 horizontal options select "HSurvey5.K3Z" and 3 vertical ones
        /// select "VSurvey3.K3Z"; other layouts get no letter.
        /// </summary>
        internal virtual string GetFormForSurvey(int numberOfOtions, SurveyQuestionLayout layout)
        {
            if (numberOfOtions < 2)
                return string.Empty;

            var maxOptions = numberOfOtions; // Default - we will override if too many options
            var surveyForm = string.Empty;
            switch (layout)
            {
                case SurveyQuestionLayout.Horizontal:
                    if (numberOfOtions > 5)
                    {
                        maxOptions = 5;
                    }
                    surveyForm += "H"; // H for horizontal
                    break;
                case SurveyQuestionLayout.Vertical:
                    if (numberOfOtions > 8)
                    {
                        maxOptions = 8;
                    }
                    surveyForm += "V"; // V for vertical
                    break;
            }

            surveyForm += "Survey" + maxOptions + ".K3Z";
            return surveyForm;
        }

        /// <summary>
        /// Sounds three error beeps, with the message shown after the first and 750 ms between
        /// beeps.
        /// </summary>
        internal virtual void PromptSurveyError()
        {
            ErrorBeep();
            DisplayText("No Response Selected - Try Again");
            SpinWait(750);
            ErrorBeep();
            SpinWait(750);
            ErrorBeep();
        }

        /// <summary>
        /// Sums the device-specific character widths; an empty string has width 0.
        /// </summary>
        internal double GetTextWidth(string text)
        {
            return text.Sum(c => GetCharWidth(c));
        }

        /// <summary>
        /// Only these two model families have width tables. Any other device throws, and nothing on
        /// the survey path catches the exception, so surveys depend on one of these subclasses.
        /// </summary>
        internal virtual double GetCharWidth(char c)
        {
            if (this is RbaIsc480 || this is RbaIsc480UsEmv)
                return VelraLio.Hardware.PinPad.Devices.Serial.Ingenico.Rba.RbaIsc480.GetDeviceCharWidth(c);
            
            if (this is RbaIsc250 || this is RbaIsc250UsEmv)
                return VelraLio.Hardware.PinPad.Devices.Serial.Ingenico.Rba.RbaIsc250.GetDeviceCharWidth(c);
            
            throw new Exception("Invalid Configuration for survey");
        }

        /// <summary>
        /// Button sets that GetQuestionString turns into visibility flags. The survey loop assigns
        /// Next, PrevAndNext, PrevAndDone or Confirm, and the single-question prompt uses Confirm.
        /// </summary>
        internal enum RbaSurveyButtons
        {
            Prev,
            Next,
            Confirm,
            PrevAndNext,
            PrevAndDone
        };
        #endregion
    }
}
