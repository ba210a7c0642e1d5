/*
 * Runs EMV card transactions on a serial pin pad that speaks a dot-prefixed message protocol, and
 * also handles plain card swipe prompts, slide show setup and loading CA public key files onto the
 * device. A transaction has two parts. EmvStartTransaction prepares device configuration, confirms
 * the amount, tip and cash back, prompts for a card, sorts the read into chip, tap, swipe or
 * manual, and processes it. EMVFinishTransaction then passes the host decision back to the device,
 * waits for the card to be removed and closes the session. Both parts share per-transaction state:
 * _emvResponses collects the device messages that pass validation, and those messages are parsed
 * into _card.Tags and _rbaTagList. ParseRbaTag turns the custom tags into _deviceResponse,
 * _errorResponseCode and card flags, and these decide the result codes. The finish call reuses
 * _card, _parameters and _emvResponses from the start call, so the start call must come first.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Common.Data.Utilities.CaKeyFileHelper;
using Common.Utilities;
using Common.Utilities.CommonInterfaces;
using Common.Utilities.Logging;
using Common.Utilities.Security.Data;
using Common.Utilities.Security.Data.EMV;
using Common.Utilities.Settings;
using Common.Utilities.TransactionSessions;
using Common.Utilities.Utilities;
using VelraLio.Hardware.PinPad.Devices;
using VelraLio.Hardware.PinPad.Emv;
using VelraLio.Hardware.PinPad.Emv.Us;
using VelraLio.Hardware.PinPad.Helper;
using VelraLio.Hardware.PinPad.Interfaces;
using static VelraLio.Hardware.PinPad.Helper.Utility;
using static VelraLio.Hardware.PinPad.Helper.MessageUtilities;
using static VelraLio.Hardware.PinPad.Classes.DeviceAccessor;

namespace VelraLio.Hardware.PinPad.Devices.Serial.Ingenico.Rba
{
    // ReSharper disable once InconsistentNaming
    internal abstract class RbaEmv : RbaDevice
    {
        #region Constants

        /// <summary>
        /// Both XML files are read from a local folder named after the RBA version, rewritten with
        /// the current CA keys, copied to the device and then checked against the device copy under
        /// \HOST\ by CRC32.
        /// </summary>
        private const string SettingsFileNameIcc = "EMVCONTACT.XML";
        private const string SettingsFileNameContactless = "EMVCLESS.XML";

        /// <summary>
        /// Caps the card prompt loop in StartEmvDeviceInteraction. The same value caps the
        /// chip-error retries in InternalEmvStartTransaction, which share
        /// _numberOfEmvCardReadAttempts.
        /// </summary>
        private const int NumberOfCardReadAttempts = 5;
        private const string CardInsertedString = "09.020201I";
        /// <summary>
        /// CompleteEmvDeviceInteraction carries this exact message over when it clears the response
        /// list, and WaitForEmvResponses compares incoming text against it and the B form.
        /// CheckCardStatus recognises status messages by the leading "09" and a trailing status
        /// letter.
        /// </summary>
        private const string CardRemovedStringA = "09.020201R";
        private const string CardRemovedStringB = "09.990200R";
        /// <summary>
        /// GetContactlessData returns this when no tap data was stored. It starts with "09" and
        /// ends with "P", so IsCardErrorMessage treats it as a card error.
        /// </summary>
        protected const string CardErrorString = "09.990200P";
        /// <summary>
        /// Fallback limit in the same penny units as _amount, so 99999999 stands for 999,999.99. It
        /// is used when the machine setting is missing or does not parse as an int.
        /// </summary>
        private const int ContactlessTransactionLimit = 99999999;

        #endregion

        #region Fields

        /// <summary>
        /// Track text taken from a "23.0" swipe reply after its first five characters.
        /// ProccessSwipedTransaction, ProccessContactlessMsdTransaction and CheckForEmvSerivceCode
        /// parse it again later.
        /// </summary>
        protected SensitiveString _cardReadData = new SensitiveString();
        /// <summary>
        /// Replaced by ClearData on every PrepareEmvTransaction call, using the public encryption
        /// key from _parameters. OnMessageReceived and the Gather methods write parsed tags into
        /// its Tags dictionary.
        /// </summary>
        protected UsEmvCardData _card;
        protected UsEmvParameters _parameters;
        /// <summary>
        /// Every device message accepted during the session, in arrival order. Stage checks search
        /// it by prefix: "33.02" for the card read stage, and "33.05" or "50." for a completed
        /// session (see EmvSessionIsCompleted).
        /// </summary>
        protected readonly List<SensitiveString> _emvResponses = new List<SensitiveString>();
        /// <summary>
        /// Custom tags parsed from the stored messages. ParseRbaTagValues walks it to set the
        /// confirmation code, error code, card payment type and card flags.
        /// </summary>
        protected readonly Dictionary<RbaEmvCustomTags, byte[]> _rbaTagList = new Dictionary<RbaEmvCustomTags, byte[]>();
        /// <summary>
        /// CA keys read by LoadCaKeyData, in two nested dictionaries keyed by strings.
        /// FormatEmvConfigurationData writes them into both XML files, and ClearData empties the
        /// dictionary.
        /// </summary>
        private Dictionary<string, Dictionary<string, CaKeyFile.CaKey>> _keys = new Dictionary<string, Dictionary<string, CaKeyFile.CaKey>>();
        /// <summary>
        /// Set only from the ConfirmationResponseCode tag letter. While it is still NotSetYet,
        /// GatherEmvStartResults returns Success but VerifyProcessorAndDeviceResponse returns
        /// Failure.
        /// </summary>
        private RbaEmvConfirmationResponseCodes _deviceResponse = RbaEmvConfirmationResponseCodes.NotSetYet;
        private EmvProcessorResponse _processorResponse;
        private EmvCardResponse _cardResponse;
        protected CardEntryMethods _cardEntryMethod;
        /// <summary>
        /// Version returned by the database read in LoadCaKeyData. VerifyEmvCapkSettings compares
        /// it with the device value, and VerifyEmvConfiguration writes it to the device.
        /// </summary>
        private string _capkFileVersionFromDatabase;
        /// <summary>
        /// Cached copy of the version stored on the device. Close empties it and GetDeviceInfo sets
        /// it to "Unknown" on failure; either state makes the next query go back to the device.
        /// </summary>
        internal string capkFileVersionFromDevice;
        /// <summary>
        /// ClearData keeps this flag and the amounts, so retries through PrepareEmvTransaction do
        /// not prompt for the amount or tip again. Only EmvStartTransaction resets it.
        /// </summary>
        private bool _amountConfirmed;
        /// <summary>
        /// Set once cash back has been prompted. EmvStartTransaction resets it, and while it is set
        /// DisplayCashBack adds nothing more to _amount.
        /// </summary>
        protected internal bool _cashBackConfirmed;
        /// <summary>
        /// Total in pennies sent to the device: the base amount, plus any tip, plus any cash back.
        /// SendTransactionAmountToDevice subtracts cash back again when it splits the message.
        /// </summary>
        protected int _amount;
        private int _tipAmount;
        /// <summary>
        /// Error code text from the ErrorResponseCode tag. PromptForCardData and
        /// EmvStartTransaction branch on values such as "CBERR", "CRPRE", "CABLK", "T2CF" and
        /// "CNSUP".
        /// </summary>
        protected internal string _errorResponseCode;
        private CardTypes _cardTypeFound;
        /// <summary>
        /// This field and the next one are taken from a "50." reply by WaitForEmvResponses and are
        /// only read by SendProcessorResponseToDeviceLegacy.
        /// </summary>
        private string _deviceSerialNumber;
        private string _devicePosSequenceNumber;
        /// <summary>
        /// These two flags record that a chip or tap read was tried during this transaction.
        /// PromptForCardData uses them to label a later swipe or manual entry as fallback, and
        /// EmvStartTransaction uses the chip flag to decide whether to wait for card removal.
        /// </summary>
        protected internal bool _emvChipReadAttempted;
        protected internal bool _emvTapReadAttempted;

        /// <summary>
        /// Checked by PromptSignature. When set, the stored file name is returned once and the flag
        /// is cleared.
        /// </summary>
        private bool _emvSignatureCollected;
        /// <summary>
        /// Set when a "33.05" or "50." message is validated, or by the legacy response path.
        /// EmvSessionIsCompleted reads it to skip later device steps.
        /// </summary>
        protected bool _emvProcessCompleted;
        private string _emvSignatureFile;

        /// <summary>
        /// When false, a swipe after a failed chip or tap read stays Swiped instead of
        /// FallbackSwiped, manual entry is never relabelled as fallback, and the chip-required
        /// prompt for EMV service codes is always shown.
        /// </summary>
        protected internal bool _allowFallback = true;
        /// <summary>
        /// Set when the device reports "CNSUP" while the card entry method is still Unknown. It
        /// forces a later swipe to stay Swiped for one card type.
        /// </summary>
        protected bool _cardWithUnknownAID;
        /// <summary>
        /// EmvStartTransaction sets it to 1. The retry loop in InternalEmvStartTransaction
        /// increments it.
        /// </summary>
        private int _numberOfEmvCardReadAttempts;
        private EmvCertifiedDevices _emvCertifiedDevice;

        /// <summary>
        /// These three flags make PrepareEmvTransaction send its manual entry, contactless and AID
        /// priority settings only once per InternalEmvStartTransaction call. The retries inside
        /// StartEmvDeviceInteraction therefore skip the configuration round trip.
        /// </summary>
        protected bool _manualEntrySet;
        protected internal bool _contactlessModeSet;
        protected internal ContactlessMode _contactlessMode;
        protected bool _aidPreferenceSet;
        /// <summary>
        /// Updated from status messages, card insert queries and read errors. WaitForCardRemoval
        /// returns at once when this is Removed and queries the device when it is Unkown.
        /// </summary>
        protected RbaCardStatus _cardStatus;

        /// <summary>
        /// Set by ShowQuickChipResult when it shows the result with a remove card prompt.
        /// </summary>
        protected bool _qcTransactionResultShown;

        #endregion

        #region Constructors and Initialization

        protected RbaEmv(ISerialPort commPort)
            : base(commPort)
        {
        }

        protected RbaEmv(ISerialPort commPort, ICommonIo Io)
            : base(commPort, Io)
        {
        }

        #endregion

        #region Device Methods

        #region General

        /// <summary>
        /// Checks if a device update is available.
        /// The only minimum allowed version is applied when there is a minimum that is greater than NDC
        /// </summary>
        /// <param name="updateIsAvailable"></param>
        /// <param name="updateIsRequired"></param>
        /// <returns></returns>
        public override ResponseCodes CheckForDeviceUpdate(out bool updateIsAvailable, out bool updateIsRequired)
        {
            updateIsAvailable = false;
            updateIsRequired = false;

            var minVersionString = UpdateHelper.GetMinimumFirmwareVersion(MyDeviceName);
            var latestVersionString = UpdateHelper.GetLatestFirmwareVersion(MyDeviceName);

            int currentVersionNumber;
            int minVersionNumber;
            int latestVersionNumber;

            IngenicoUtilities ingenicoTools = Common.Utilities.Ioc.Container.Get<IngenicoUtilities>();

            //Always enfore the device's minimum version instead of the NDC's if necessary
            minVersionNumber = ingenicoTools.ParseRBAVersionNumber(MinimumRbaVersion);
            // Despite its name, currentVersionNumber holds the minimum from UpdateHelper, while
            // minVersionNumber holds this class's MinimumRbaVersion.
            currentVersionNumber = ingenicoTools.ParseRBAVersionNumber(minVersionString);

            latestVersionNumber = ingenicoTools.ParseRBAVersionNumber(latestVersionString);

            // Uses whichever minimum is higher. For example, parsed minimums of 500 and 620 give a
            // comparison value of 620.
            var comparisonVersion = currentVersionNumber > minVersionNumber ? currentVersionNumber : minVersionNumber;

            string installedVersionString;
            // If the installed version cannot be read, the method returns Failure and both outputs
            // stay false.
            if (GetRbaVersion(out installedVersionString) != ResponseCodes.Success)
            {
                return ResponseCodes.Failure;
            }

            int installedVersionNumber = ingenicoTools.ParseRBAVersionNumber(installedVersionString);

            // An update is not required only when the installed version lies within the range from
            // the comparison value to latest. With comparison 620 and latest 700, an installed 650
            // is not required to update, but 600 or 710 is.
            if (installedVersionNumber >= comparisonVersion && installedVersionNumber <= latestVersionNumber)
            {
                updateIsRequired = false;
            }
            else
            {
                updateIsRequired = true;
            }

            // An update is reported as available whenever latest is above the installed version,
            // whatever the required result.
            if (latestVersionNumber > installedVersionNumber)
            {
                updateIsAvailable = true;
            }

            return ResponseCodes.Success;
        }

        /// <summary>
        /// Turns off contactless, shows the swipe form and waits for the customer. It then parses
        /// the track data into cardData and sets the entry method from the reply.
        /// </summary>
        public override ResponseCodes PromptCardSwipe(SecureCardData cardData)
        {
            // Disable all contactless card interfaces.  We don't want to see the Phone tap prompt when waiting for a card swipe.
            var disableContactlessConfig = SupportsFeature(Features.CountryCanada)
                ? PrepareDisableContactlessInterfaceConfig(ContactlessMode.MSRContactless)
                : PrepareDisableContactlessInterfaceConfig();
            // If PrepareDisableContactlessInterfaceConfig returns null or an empty list, no
            // configuration is applied and the Failure left here stops the method before the card
            // prompt.
            ResponseCodes result = ResponseCodes.Failure; // Don't initialize this to Success!
            if (disableContactlessConfig != null && disableContactlessConfig.Count > 0)
            {
                result = ApplyDeviceConfigurationsAndValidate(disableContactlessConfig, false);
            }
            if (result != ResponseCodes.Success)
            {
                return ResponseCodes.Failure;
            }

            // Clears cardData only after the configuration succeeded. On an earlier failure the
            // caller's cardData is left as it was.
            cardData.Clear();

            StandardMethodEnter(MethodBase.GetCurrentMethod().Name);
            try
            {
                ClearDisplay(false);

                var message = GetCardReadRequestMessage(false, "cswipe.k3z");
                if (!SendMessageToDevice(message.ToString())) { return ResponseCodes.Failure; }

                bool timeOut;
                // Waits up to UserPromptWaitTime for the customer. An empty result means the wait
                // ended without a reply.
                SensitiveString hexSwipeResponse = WaitForMessage(UserPromptWaitTime, out timeOut, true);

                // Closes the prompt and pauses 300 ms before checking for a cancel from the PC
                // side, so a cancel made while the prompt was closing is seen.
                SetClosing();
                SpinWait(300);

                // A missing status form counts as a PC cancel unless UI prompts are suppressed.
                if (DeviceInteractions.StatusForm == null && !DeviceInteractions.SuppressUiPrompts)
                {
                    return ResponseCodes.PcCancelled;
                }

                if (PcCancelled())
                {
                    return ResponseCodes.PcCancelled;
                }

                if (SensitiveString.IsNullOrEmpty(hexSwipeResponse))
                {
                    // Re-enables the idle prompt so the device can go back to its idle screen
                    // after the timeout.
                    SuppressIdlePrompt = false;
                    return ResponseCodes.TimeOut;
                }

                // The switch below reads four characters, so a shorter reply fails here instead of
                // throwing.
                if (hexSwipeResponse.Length < 4)
                {
                    return ResponseCodes.Failure;
                }

                if (IsCardErrorMessage(hexSwipeResponse))
                {
                    return ResponseCodes.ErrorReadingChip;
                }

                // A tap notice may come before the real read result, so the method waits once
                // more, for DeviceTimeout, and uses that message.
                if (IsCardTappedMessage(hexSwipeResponse))
                {
                    hexSwipeResponse = WaitForMessage(DeviceTimeout, out timeOut);
                }

                // "23.0" means a card was read and "23.2" means the customer cancelled. Every
                // other prefix, including a second wait that returned nothing useful, brings the
                // device offline and ends the method.
                switch (hexSwipeResponse.Substring(0, 4).ToString())
                {
                    case "23.0":
                        break;

                    case "23.2":
                        BringDeviceOffline();
                        return ResponseCodes.Cancelled;

                    default:
                        BringDeviceOffline();
                        return ResponseCodes.Failure;
                }

                // Skips the four-character "23.0" prefix and the character after it, and passes
                // the rest to RbaParseTrackData.
                var cardReadData = hexSwipeResponse.Substring(5);

                var dataParseResult = cardData.ParseTrackData(RbaParseTrackData(cardReadData));
                if (dataParseResult != CardDataParseResult.Success)
                {
                    cardData.Clear();
                    return ResponseCodes.Failure;
                }

                cardData.CardEntryMethod = RbaUtility.GetCardEntryMethodFromDeviceResponse(hexSwipeResponse);

                // A reply containing "MANUALLY/ENTERED" overrides the entry method read from the
                // device status.
                if (hexSwipeResponse.Contains("MANUALLY/ENTERED"))
                {
                    cardData.CardEntryMethod = CardEntryMethods.ManuallyEntered;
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
                // While PreventDeviceOffline is set, BringDeviceOffline returns Success without
                // sending anything. That includes the call inside Reset and the calls in the
                // switch above when the finally block runs later.
                DeviceInteractions.InteractionModel.PreventDeviceOffline = true;
                Reset();
                StandardMethodExit(MethodBase.GetCurrentMethod().Name);
            }
        }

        /// <summary>
        /// Same flow as PromptCardSwipe, but first sends the given amount and sets the prompt
        /// lines. Canada devices may also accept a tap unless suppressTap is set.
        /// </summary>
        public override ResponseCodes PromptCardSwipeWithAmount(SecureCardData cardData, int amount,
            bool isRefundType, bool suppressTap = false)
        {
            // Unlike PromptCardSwipe, this clears cardData before the contactless configuration is
            // applied.
            cardData.Clear();

            StandardMethodEnter(MethodBase.GetCurrentMethod().Name);
            try
            {
                // Disable all contactless card interfaces.  We don't want to see the Phone tap prompt when waiting for a card swipe.
                var disableContactlessConfig = SupportsFeature(Features.CountryCanada)
                    ? PrepareDisableContactlessInterfaceConfig(ContactlessMode.MSRContactless)
                    : PrepareDisableContactlessInterfaceConfig();

                // Starts at Failure so a null or empty disable configuration ends the method
                // before any prompt.
                ResponseCodes result = ResponseCodes.Failure;
                if (disableContactlessConfig != null && disableContactlessConfig.Count > 0)
                {
                    result = ApplyDeviceConfigurationsAndValidate(disableContactlessConfig, false);
                }
                if (result != ResponseCodes.Success)
                {
                    return ResponseCodes.Failure;
                }

                // Sends the amount given by the caller, not _amount, so an earlier tip or cash
                // back has no effect on this prompt.
                var sendTxnAmountResult = SendTransactionAmountToDevice(amount);

                if (sendTxnAmountResult != ResponseCodes.Success)
                {
                    return sendTxnAmountResult;
                }

                // Picks the first prompt line for refunds or for sales. The prompt text itself
                // lives on the device.
                if (isRefundType)
                {
                    SetVariable(RbaVariable.CardSwipePromptLine1, "<?ivPROMPT399?>");
                }
                else
                {
                    SetVariable(RbaVariable.CardSwipePromptLine1, "<?ivPROMPT398?>");
                }

                string formName;
                // A tap-capable form is used only on Canada devices when tap is not suppressed.
                // Every other case uses the swipe-or-insert form.
                if (suppressTap || !SupportsFeature(Features.CountryCanada))
                {
                    SetVariable(RbaVariable.SwipeMessage, "<?ivPROMPT3?>"); // PLEASE SWIPE OR INSERT
                    formName = "amtswipe.k3z";
                }
                else
                {
                    SetVariable(RbaVariable.SwipeMessage, "<?ivPROMPT166?>");
                    formName = "camtswipe.k3z";
                }

                ClearDisplay(false);

                // On RBA 1104 a "PLEASE WAIT" message is shown first, so the display shows the new
                // amount before the swipe prompt.
                if (GetRbaVersion() == "1104")
                {
                    // sometimes RBA 1104 takes a while to update the display with the amount, this just ensures it is up to date before displaying __PLEASE SWIPE__
                    var messageResponse = ShowMessage("PLEASE WAIT");
                    if (messageResponse != ResponseCodes.Success)
                    {
                        return ResponseCodes.Failure;
                    }
                }

                // Builds STX, "23.", FS with the form name, two more FS, the accepted input
                // letters and ETX. "M" allows magnetic stripe only, and "MC" is sent only on
                // Canada devices when tap is allowed.
                var message = new StringBuilder();
                message.Append((char)ControlCodeUtilities.STX);
                message.Append("23.");
                message.Append((char)ControlCodeUtilities.FS + formName);
                message.Append((char)ControlCodeUtilities.FS);
                message.Append((char)ControlCodeUtilities.FS);
                if (SupportsFeature(Features.CountryCanada))
                {
                    message.Append(suppressTap ? "M" : "MC");
                }
                else
                {
                    message.Append("M");
                }
                message.Append((char)ControlCodeUtilities.ETX);

                if (!SendMessageToDevice(message.ToString())) { return ResponseCodes.Failure; }

                bool timeOut;
                var hexSwipeResponse = WaitForMessage(UserPromptWaitTime, out timeOut, true);

                SetClosing();
                SpinWait(300);

                // This check uses SuppressStatusUi, where PromptCardSwipe uses SuppressUiPrompts,
                // so the two methods can react differently to a missing status form.
                if (DeviceInteractions.StatusForm == null && !DeviceInteractions.SuppressStatusUi)
                {
                    return ResponseCodes.PcCancelled;
                }

                if (PcCancelled())
                {
                    return ResponseCodes.PcCancelled;
                }

                if (SensitiveString.IsNullOrEmpty(hexSwipeResponse))
                {
                    SuppressIdlePrompt = false;
                    return ResponseCodes.TimeOut;
                }

                if (hexSwipeResponse.Length < 4)
                {
                    return ResponseCodes.Failure;
                }

                if (IsCardErrorMessage(hexSwipeResponse))
                {
                    return ResponseCodes.ErrorReadingChip;
                }

                // A tap notice is followed by a second wait for the actual read reply, as in
                // PromptCardSwipe.
                if (IsCardTappedMessage(hexSwipeResponse))
                {
                    hexSwipeResponse = WaitForMessage(DeviceTimeout, out timeOut);
                }

                switch (hexSwipeResponse.Substring(0, 4).ToString())
                {
                    case "23.0":
                        break;

                    case "23.2":
                        BringDeviceOffline();
                        return ResponseCodes.Cancelled;

                    default:
                        BringDeviceOffline();
                        return ResponseCodes.Failure;
                }
                // Drops the "23.0" prefix and the next character before track parsing.
                var cardReadData = hexSwipeResponse.Substring(5);

                var dataParseResult = cardData.ParseTrackData(RbaParseTrackData(cardReadData));

                if (dataParseResult != CardDataParseResult.Success)
                {
                    cardData.Clear();
                    return ResponseCodes.Failure;
                }

                cardData.CardEntryMethod = RbaUtility.GetCardEntryMethodFromDeviceResponse(hexSwipeResponse);

                if (hexSwipeResponse.Contains("MANUALLY/ENTERED"))
                {
                    cardData.CardEntryMethod = CardEntryMethods.ManuallyEntered;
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
                DeviceInteractions.InteractionModel.PreventDeviceOffline = true;
                Reset();
                StandardMethodExit(MethodBase.GetCurrentMethod().Name);
            }
        }

        /// <summary>
        /// Blank input becomes a single space. Text made only of digits gets a trailing space, so
        /// "123" becomes "123 ", while "ABC" is returned unchanged.
        /// </summary>
        protected static string FormatIdleMessage(string idleMessage)
        {
            var message = string.IsNullOrWhiteSpace(idleMessage) ? " " : idleMessage;

            if (Regex.IsMatch(message, @"^\d*$"))
            {
                //if the message is a number, add a space
                message = message + " ";
            }

            return message;
        }

        /// <summary>
        /// Writes the slide show table for slots 1 to 30 with "60." and reads each entry back with
        /// "61.". The method stops with Failure at the first slot whose write reply lacks "60.2" or
        /// whose readback does not contain the exact record.
        /// </summary>
        public override ResponseCodes UpdateSlideSettings()
        {
            StandardMethodEnter(MethodBase.GetCurrentMethod().Name);
            try
            {
                // Init runs first and the slide show is stopped and locked, so the device is idle
                // while its configuration is rewritten.
                Init();
                StopSlideShow(false);
                SlideShowLocked = true;

                BringDeviceOffline(false, DeviceTimeout);
                string folderName = _io.Path.Combine(CrossPlatformUtilities.GetCommonApplicationFolder(), CommonAppDataSubFolder, "Slides");

                // Files are listed from all subfolders, but the name matching below only matches
                // images directly in the Slides folder.
                var all =  _io.Directory.EnumerateFiles(folderName, "*.*", SearchOption.AllDirectories);
                var jpgFiles = from s in all
                    where s.EndsWith(".jpg", StringComparison.OrdinalIgnoreCase)
                    select s;

                var fileArry = jpgFiles.ToArray();

                // Removes the folder prefix and separator and upper-cases the name. A file in a
                // subfolder keeps its subfolder in the name and never equals "AD<n>.JPG".
                List<string> files = fileArry.Select(file => file.Replace(folderName + CrossPlatformUtilities.GetCrossPlatformPathSlitterCharacter(), "").ToUpper()).ToList();
                for (int i = 1; i <= 30; i++)
                {
                    bool slideExists = files.Contains("AD" + i + ".JPG");
                    string enabled = "000";
                    // A slot is marked "111" only when its AD<n>.JPG file exists and the slide
                    // show is switched on. Otherwise it is written as "000".
                    if (slideExists && MyDeviceSettings.SlideShowEnabled != 0)
                    {
                        enabled = "111";
                    }

                    string spaceForOneDigitNumber = " ";
                    // The pause setting is multiplied by ten and capped at 999. A setting of 3
                    // gives 30, and 150 gives 999.
                    int slidePause = (10 * MyDeviceSettings.SlideShowPause);
                    // The spacing keeps fixed columns: one extra space for slot numbers below 10,
                    // and another for pauses of 99 or less.
                    if (i >= 10)
                    {
                        spaceForOneDigitNumber = "";
                    }

                    if (slidePause > 999)
                    {
                        slidePause = 999;
                    }

                    string spaceForTwoDigitNumber = " ";
                    if (slidePause > 99)
                    {
                        spaceForTwoDigitNumber = "";
                    }

                    // Traced for slot 5 with pause 30: "10" GS "15" GS "AD5.JPG   " + " " + "  " +
                    // " " + "30" + " 1111111 00:00 24:00 " + the enabled flags. The device index
                    // is always the slot number plus 10.
                    string slideData = "10" + (char)29 + (i + 10) + (char)29 + "AD" + i + ".JPG   " +
                                       spaceForOneDigitNumber + "  " + spaceForTwoDigitNumber + slidePause +
                                       " 1111111 00:00 24:00 " + enabled;
                    SensitiveString rxbuf = new SensitiveString();
                    SendMessageToDeviceAndGetResponse("60.", slideData, rxbuf, false, DeviceTimeout);
                    if (!rxbuf.Contains("60.2"))
                    {
                        return ResponseCodes.Failure;
                    }

                    // The readback must contain the record exactly as sent, which confirms that
                    // the device stored it.
                    SendMessageToDeviceAndGetResponse("61.", "10" + (char)29 + (i + 10), rxbuf, false, DeviceTimeout);
                    if (!rxbuf.Contains(slideData))
                    {
                        return ResponseCodes.Failure;
                    }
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
                // The logo is shown again on every exit path, including failures and exceptions.
                ShowLogo();
                StandardMethodExit(MethodBase.GetCurrentMethod().Name);
            }
        }

        /// <summary>
        /// Returns Success without sending when PreventDeviceOffline is set. Otherwise it sends
        /// "00.0000" and waits up to UserPromptWaitTime, whatever the arguments say.
        /// </summary>
        internal override ResponseCodes BringDeviceOffline(bool ignoreWaitTime = false, int timeout = 1000)
        {
            if (DeviceInteractions.InteractionModel.PreventDeviceOffline)
            {
                return ResponseCodes.Success;
            }
            var rxbuf = new SensitiveString();
            return SendMessageToDeviceAndGetResponse("00.", "0000", rxbuf, false, UserPromptWaitTime);
        }

        /// <summary>
        /// Returns true without sending while SuppressIdlePrompt is set, so EMV prompts are not
        /// overwritten during a transaction.
        /// </summary>
        internal override bool SetToIdlePrompt(bool needToReset = true)
        {
            if (SuppressIdlePrompt)
            {
                return true;
            }

            // set message
            if (SendMessageToDevice("28.90", RbaUtility.GetRbaVariableStringForForm(RbaForms.CustomLogo) + DefaultMessageToDisplay) != ResponseCodes.Success)
            {
                return false;
            }

            if (needToReset)
            {
                BringDeviceOffline(false, DeviceTimeout);
            }

            return true;
        }

        /// <summary>
        /// Returns the first stored message that starts with "50" or "23.0C", in arrival order. If
        /// none is found it returns the card error string, which IsCardErrorMessage recognises.
        /// </summary>
        private SensitiveString GetContactlessData()
        {
            foreach (var emvMessage in _emvResponses)
            {
                if (emvMessage.StartsWith("50"))
                {
                    return emvMessage;
                }

                if (emvMessage.StartsWith("23.0C"))
                {
                    return emvMessage;
                }
            }

            return new SensitiveString(CardErrorString);
        }
        /// <summary>
        /// Any inserted status ("09" ending in "I") also counts here. Every fast Quick Chip message
        /// is therefore also an inserted message for IsCardInsertedMessage.
        /// </summary>
        private static bool IsCardFastQuickChipMessage(SensitiveString message)
        {
            return (CheckCardStatus(message, "I") || message.StartsWith("23.0Q"));
        }

        private static bool IsCardInsertedMessage(SensitiveString message)
        {
            return (CheckCardStatus(message, "I") || message.StartsWith("23.0S") || message.StartsWith("23.0Q"));
        }

        private static bool IsCardRemovedMessage(SensitiveString message)
        {
            return CheckCardStatus(message, "R");
        }

        /// <summary>
        /// A tap is either an "09" status ending in "T" or a "23.0C" read reply.
        /// </summary>
        private static bool IsCardTappedMessage(SensitiveString message)
        {
            return (CheckCardStatus(message, "T") || message.StartsWith("23.0C"));
        }

        private static bool IsEmvCardTappedMessage(SensitiveString message)
        {
            return message.StartsWith("23.0E");
        }

        private static bool IsStatusCheckMessage(SensitiveString message)
        {
            return message.StartsWith("33.01");
        }

        /// <summary>
        /// A card error is an "09" status ending in "P" or a "23.1" reply for swipe ("S"), magnetic
        /// ("M") or contactless ("C").
        /// </summary>
        private static bool IsCardErrorMessage(SensitiveString message)
        {
            return (CheckCardStatus(message, "P") || message.StartsWith("23.1S") || message.StartsWith("23.1M") || message.StartsWith("23.1C"));
        }

        private static bool IsCardReadCanceledMessage(SensitiveString message)
        {
            return message.StartsWith("23.2?");
        }

        private static bool IsCardSwipedMessage(SensitiveString message)
        {
            return CheckCardStatus(message, "S");
        }

        /// <summary>
        /// Blank or whitespace messages never match. Otherwise the message must start with "09" and
        /// end with the status code: "09.020201R" ends in "R" and counts as removed.
        /// </summary>
        private static bool CheckCardStatus(SensitiveString message, string statusCode)
        {
            if (SensitiveString.IsNullOrWhitespace(message))
            {
                return false;
            }

            return message.StartsWith("09") && message.EndsWith(statusCode);
        }

        #endregion

        #region Configuration Methods

        /// <summary>
        /// Brings the device offline, writes section GS variable GS value with "60.", and requires
        /// a reply starting "60.2". It then goes offline again and reads the variable back. The
        /// result is Success only when the readback equals the value exactly.
        /// </summary>
        internal override ResponseCodes SetConfigDfsVariable(int sectionId, int variableId, string value)
        {
            var response = BringDeviceOffline();
            if (response != ResponseCodes.Success)
            {
                return response;
            }

            var rxBuffer = new SensitiveString();
            response = SendMessageToDeviceAndGetResponse("60.", sectionId + "\u001D" + variableId + "\u001D" + value,
                rxBuffer, false, DeviceTimeout);
            if (response != ResponseCodes.Success)
            {
                return response;
            }

            if (!rxBuffer.StartsWith("60.2"))
            {
                return ResponseCodes.Failure;
            }

            response = BringDeviceOffline();
            if (response != ResponseCodes.Success)
            {
                return response;
            }

            string setValue;
            response = GetConfigDfsVariable(sectionId, variableId, out setValue);
            if (response != ResponseCodes.Success)
            {
                return response;
            }

            return setValue == value ? ResponseCodes.Success : ResponseCodes.Failure;
        }

        /// <summary>
        /// Writes the forms version into section 14, variable 24, and reads it back into
        /// DeviceFormsVersion. The result is Success only when the stored value equals version.
        /// </summary>
        internal override ResponseCodes SetFormVersionOnDevice(string version)
        {
            var response = BringDeviceOffline();
            if (response != ResponseCodes.Success)
            {
                return response;
            }

            var rxBuffer = new SensitiveString();
            // The int is joined with the string, so the payload is "14" GS "24" GS followed by the
            // version text.
            response = SendMessageToDeviceAndGetResponse("60.", 14 + "\u001D" + 24 + "\u001D" + version, rxBuffer, false, DeviceTimeout);
            if (response != ResponseCodes.Success)
            {
                return response;
            }

            if (!rxBuffer.StartsWith("60.2"))
            {
                return ResponseCodes.Failure;
            }

            response = GetFormVersionFromDevice(out DeviceFormsVersion);
            if (response != ResponseCodes.Success)
            {
                return response;
            }

            response = BringDeviceOffline();
            if (response != ResponseCodes.Success)
            {
                return response;
            }

            return DeviceFormsVersion != version ? ResponseCodes.Failure : response;
        }

        /// <summary>
        /// The language reported by the card wins. Otherwise the transaction parameters decide, and
        /// Unknown is returned when neither is available.
        /// </summary>
        private Languages ChosenLanguage
        {
            get
            {
                if (_card != null && _card.PreferredLanguage != Languages.Unknown)
                {
                    return _card.PreferredLanguage;
                }

                if (_parameters != null)
                {
                    return _parameters.Language;
                }

                return Languages.Unknown;
            }
        }
        /// <summary>
        /// The EMV features are reported only while SuppressEmvTransactions is false. CountryUs and
        /// QuickChip are always reported, and every other feature is decided by the base class.
        /// </summary>
        public override bool SupportsFeature(Features feature)
        {
            switch (feature)
            {
                case Features.EmvStartTransaction:
                case Features.EmvConfigureDevice:
                case Features.EmvCompleteTransaction:
                case Features.Emv:
                case Features.CapkFileVersion:
                case Features.VelraLioEmv:
                    return !SuppressEmvTransactions;
                case Features.CountryUs:
                    return true;
                case Features.QuickChip:
                    return true;
                default:
                    return base.SupportsFeature(feature);
            }
        }

        public override ResponseCodes Close()
        {
            // Clearing the cached version makes the next EmvGetCapkFileVersion call query the
            // device again.
            capkFileVersionFromDevice = string.Empty;
            return base.Close();
        }

        public override ResponseCodes ShowLogo()
        {
            // Skipped while an EMV transaction is in progress so the logo does not replace
            // transaction prompts.
            if (EmvTransactionInProgress)
            {
                return ResponseCodes.Success;
            }

            StandardMethodEnter(MethodBase.GetCurrentMethod().Name);
            try
            {
                var response = DisplayFormWithCustomText(RbaForms.CustomLogo, DefaultMessageToDisplay);
                if (response != ResponseCodes.Success)
                {
                    return response;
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
        /// Every message that ValidateEmvMessage does not reject is stored, including card removed
        /// messages, which it reports as Cancelled. "33" messages other than the "33.01" status
        /// reply are parsed into _card.Tags at once, so _card must already exist. Returning false
        /// leaves the message for normal handling as well.
        /// </summary>
        protected override bool OnMessageReceived(SensitiveString message)
        {
            if (ValidateEmvMessage(message) != ResponseCodes.Failure)
            {
                _emvResponses.Add(message);
                if (message.StartsWith("33") && !IsStatusCheckMessage(message))
                {
                    RbaUtility.ParseDataForTagsAndValues(message, _card.Tags, _rbaTagList);
                    ParseRbaTagValues();
                }
            }
            return false;
        }

        /// <summary>
        /// Clears a card left in the device before going online. A smart card status waits for
        /// removal, and card input capture first sends "01.00000000" and then waits. If the status
        /// query fails, the method goes straight to the final "01." message.
        /// </summary>
        protected override ResponseCodes BringDeviceOnline()
        {
            SensitiveString rxbuf = new SensitiveString();
            RbaStatus rbaStatus;
            string displayText;

            GetStatus(out rbaStatus, out displayText);

            if (rbaStatus == RbaStatus.SmartCard)
            {
                WaitForCardRemoval(false);
            }
            else if (rbaStatus == RbaStatus.CardInputCapture)
            {
                SendMessageToDeviceAndGetResponse("01.", "00000000", rxbuf, false, DeviceTimeout);
                WaitForCardRemoval(false);
            }

            return SendMessageToDeviceAndGetResponse("01.", "00000000", rxbuf, false, DeviceTimeout);
        }

        #endregion

        #region EMV

        /// <summary>
        /// Loads the CA keys from the database, which also sets the database version. It
        /// initialises the device if needed and compares versions. When they differ, the user is
        /// asked, and a yes reloads the device configuration without validation.
        /// </summary>
        public override ResponseCodes VerifyEmvCapkSettings()
        {
            LockSlideShow();

            var response = LoadCaKeyData();
            if (response != ResponseCodes.Success)
            {
                return response;
            }

            //create device object
            if (!DeviceInitialized)
            {
                response = this.Init();
                if (response != ResponseCodes.Success)
                {
                    return response;
                }
            }

            response = GetEmvCapkFileVersionOnDevice(out capkFileVersionFromDevice);
            if (response != ResponseCodes.Success)
            {
                return response;
            }

            if (_capkFileVersionFromDatabase != capkFileVersionFromDevice)
            {
                // A no answer returns Failure. UnlockSlideShow is reached only on the normal path
                // further down.
                var result = CaKeyFile.GenericPromptFormLoad();
                if (result)
                {
                    // Validation is skipped because Init has already been run above when the
                    // device was not initialised.
                    response = InternalEmvConfigureDevice(true);
                    if (response != ResponseCodes.Success)
                    {
                        // A failed update shows an error box, and its failing code is still
                        // returned to the caller.
                        CrossPlatformUtilities.Utility.GenerateMessageBox("Unable to update EMV Settings", "Error", CrossPlatformMessageBoxIcon.Error, CrossPlatformMessageBoxButtons.Ok);
                    }
                }
                else
                {
                    return ResponseCodes.Failure;
                }
            }

            UnlockSlideShow();

            return response;
         
        }

        /// <summary>
        /// Resets the per-transaction state, including the amount and cash back flags that
        /// ClearData keeps. It then runs the start flow, and on any non-success cleans up the
        /// device. The card data is always cloned into the output.
        /// </summary>
        public override ResponseCodes EmvStartTransaction(EmvParameters parameters, out EmvCardData cardData)
        {
            StandardMethodEnter(MethodBase.GetCurrentMethod().Name);

            // The as cast leaves _parameters null when the argument is not a UsEmvParameters
            // object.
            _parameters = parameters as UsEmvParameters;
            _amountConfirmed = false;
            _cashBackConfirmed = false;
            // The retry counter starts at 1, so InternalEmvStartTransaction's loop allows retries
            // while it is at most NumberOfCardReadAttempts.
            _numberOfEmvCardReadAttempts = 1;
            _emvChipReadAttempted = false;
            _emvTapReadAttempted = false;
            _emvCertifiedDevice = GetCertifiedDeviceType();
            ResponseCodes response = ResponseCodes.Failure;

            _cardWithUnknownAID = false;

            try
            {
                response = InternalEmvStartTransaction();
            }
            catch (Exception e)
            {
                Log.LogException(e, true);
                _card.ErrorString = e.Message;
            }
            finally
            {
                if (response != ResponseCodes.Success)
                {
                    // After a cash back error the method waits 3 s and pumps UI events, and the
                    // result becomes CashBackError whatever code came back.
                    if (_errorResponseCode == "CBERR")
                    {
                        SpinWait(3000);
                        CrossPlatformUtilities.ApplicationDoEvents();
                        response = ResponseCodes.CashBackError;
                    }
                    else if (EmvTransactionInProgress && _errorResponseCode != "CRPRE")
                    {
                        //give the device a chance to report back a GPO failure from an invalid cashback amount.
                        SpinWait(3000);
                        CrossPlatformUtilities.ApplicationDoEvents();
                    }
                    else if (_errorResponseCode == "CRPRE")
                    {
                        ShowMessage(Messages.TransactionCancelled);
                        SpinWait(4500);
                        CrossPlatformUtilities.ApplicationDoEvents();
                    }

                    // The session is closed on every non-success before the idle prompt is
                    // restored.
                    CloseEmvSession();

                    if (response == ResponseCodes.Cancelled ||
                        response == ResponseCodes.PcCancelled ||
                        response == ResponseCodes.Failure ||
                        response == ResponseCodes.TimeOut ||
                        response == ResponseCodes.CashBackError)
                    {
                        // Cash back is reset for these outcomes so a repeat attempt starts without
                        // it.
                        _parameters.CashBackAmount = 0;

                        // Only refunds and offline captures that reached the chip wait here for
                        // card removal.
                        if ((parameters.TransactionType == TransactionTypes.CreditRefund || parameters.TransactionType == TransactionTypes.CreditOfflineCapture) && _emvChipReadAttempted)
                        {
                            WaitForCardRemoval(false);
                        }

                        SuppressIdlePrompt = false;
                        SetToIdlePrompt(false);
                    }
                }

                // The clone is returned on success and failure alike, so the caller always gets
                // the current card data.
                cardData = _card.Clone() as EmvCardData;
                StandardMethodExit(MethodBase.GetCurrentMethod().Name);
            }

            return response;
        }

        /// <summary>
        /// Used to get the card status while processing a manual entry transaction.
        /// </summary>
        internal virtual ResponseCodes CheckCardInsertStatus()
        {
            // Sends "33.01.0000" with three FS-separated fields, which are filled only when
            // MinimumRbaVersion is "230Q". On a "33.01.0000" reply it reads the single character
            // at offset 13: "I" sets Inserted and "R" sets Removed. Any other letter leaves
            // _cardStatus as it was.
            StandardMethodEnter(MethodBase.GetCurrentMethod().Name);

            SensitiveString buffer = new SensitiveString();

            try
            {
                // "33.01.XY0ZK" X = card read method - /M = ManualEntry, /S = Swipe, /C = Contact, /T = Tap Y = RBA Status 'R' = Removed
                string requiredForDuetDevice = MinimumRbaVersion == "230Q" ? " " : ""; 
                string requiredFor1104Device = MinimumRbaVersion == "230Q" ? "0" : "";
                SendMessageToDeviceAndGetResponse("33.01.", "0000" + (char)ControlCodeUtilities.FS + requiredForDuetDevice + (char)ControlCodeUtilities.FS
                    + requiredForDuetDevice + (char)ControlCodeUtilities.FS + requiredFor1104Device + (char)ControlCodeUtilities.FS, buffer, false, DeviceTimeout);
                // Any other reply is logged and returns Failure. A reply too short for offset 13
                // throws and also returns Failure from the catch.
                if (buffer.ToString().StartsWith("33.01.0000"))
                {
                    SensitiveString chipCardState = buffer.Substring(13, 1);
                    if (chipCardState.Equals('I'))
                    {
                        _cardStatus = RbaCardStatus.Inserted;
                    }
                    if (chipCardState.Equals('R'))
                    {
                        _cardStatus = RbaCardStatus.Removed;
                    }
                }
                else
                {
                    Log.LogMessage("Device response was " + buffer + ". Expected 33.01.0000 after sending 33.01.0000 message.");
                    return ResponseCodes.Failure;
                }
            }
            catch (Exception e)
            {
                Log.LogMessage("Failure occurred while getting the card status, Device response: " + buffer + e);
                return ResponseCodes.Failure;
            }
            finally
            {
                StandardMethodExit(MethodBase.GetCurrentMethod().Name);
            }
            return ResponseCodes.Success;
        }

        /// <summary>
        /// For Approved or Declined it checks whether the card is still inserted. If so, it shows
        /// the result with a remove card prompt and waits, beeping, until the card is removed. In
        /// every case it ends by showing the plain result message.
        /// </summary>
        internal ResponseCodes ShowQuickChipResult(Messages message)
        {
            StandardMethodEnter(MethodBase.GetCurrentMethod().Name);
            SensitiveString buffer = new SensitiveString();

            try
            {
                if (message == Messages.Approved || message == Messages.Declined) 
                {
                    var response = CheckCardInsertStatus();

                    if (response != ResponseCodes.Success)
                    {
                        Log.LogError("Failure occurred while showing the result, Device response: " + response);
                        return response;
                    }

                    if (_cardStatus == RbaCardStatus.Inserted)
                    {
                        response = ShowMessage(MessageUtilities.GetGenericMessage(message) + " " + MessageUtilities.GetGenericMessage(Messages.RemoveCard));

                        if (response != ResponseCodes.Success)
                        {
                            Log.LogError("Failure occurred while showing the Approved Remove Card message");
                            return response;
                        }
                        // Setting Inserted again before the wait stops WaitForCardRemoval from
                        // returning at once on a Removed or Unkown status.
                        _cardStatus = RbaCardStatus.Inserted;
                        _qcTransactionResultShown = true;
                        WaitForCardRemoval(true);
                    }
                }
                return (ShowMessage(MessageUtilities.GetGenericMessage(message)));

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
        /// Sets _contactlessMode from the amount, so this overwrites any earlier Disable. The limit
        /// comes from a machine setting, or from the constant when the setting does not parse.
        /// </summary>
        internal virtual void CheckContactlessLimit(int amount)
        {
            int contactlessTransactionLimit;
            if (!int.TryParse(SettingsAccess.Settings.Read(@"Software\TelriLin\XpressLink2\ContactlessTransactionLimit",
                SettingScope.Machine), out contactlessTransactionLimit))
            {
                contactlessTransactionLimit = ContactlessTransactionLimit;
            }

            //allow amount greater than ifx to be processed as chip card
            if (amount > contactlessTransactionLimit)
            {
                // For example, with a limit of 5000 pennies, an amount of 5001 disables
                // contactless and leaves chip or swipe.
                _contactlessMode = ContactlessMode.Disable;
            }
            //allow auth transaction amount that is 0 to be processed as chip card
            else if (_parameters.TransactionType == TransactionTypes.CreditAuth && amount == 0)
            {
                // A zero-amount credit auth also disables contactless. Every other case enables
                // EMV contactless.
                _contactlessMode = ContactlessMode.Disable;
            }
            else
            {
                _contactlessMode = ContactlessMode.EMVContactless;
            }
        }

        /// <summary>
        /// Stores the processor response and a fresh card response, then runs the finish flow. The
        /// finally block always hands back _cardResponse and closes the EMV session.
        /// </summary>
        public override ResponseCodes EMVFinishTransaction(EmvProcessorResponse processorResponse,
            out EmvCardResponse cardResponse)
        {
            StandardMethodEnter(MethodBase.GetCurrentMethod().Name);
            _cardResponse = new EmvCardResponse();
            _processorResponse = processorResponse;
            ResponseCodes response = ResponseCodes.Failure;

            try
            {
                // If an exception is thrown here, response stays Failure and the catch returns it.
                response = InternalEmvCompleteTransaction();
                return response;
            }
            catch (Exception e)
            {
                Log.LogException(e, true);
                // _card must already exist from EmvStartTransaction, or this line throws inside
                // the catch.
                _card.ErrorString = e.Message;
                return response;
            }
            finally
            {
                cardResponse = _cardResponse;
                CloseEmvSession();
                StandardMethodExit(MethodBase.GetCurrentMethod().Name);
            }
        }

        public override ResponseCodes QuickChipFinishTransaction(Messages message)
        {
            StandardMethodEnter(MethodBase.GetCurrentMethod().Name);
            ResponseCodes response = ResponseCodes.Failure;

            try
            {
                response = ShowQuickChipResult(message);
                return response;
            }
            catch (Exception e)
            {
                Log.LogException(e, true);
                return response;
            }
            finally
            {
                StandardMethodExit(MethodBase.GetCurrentMethod().Name);
            }
        }

        public override ResponseCodes EmvConfigureDevice()
        {
            StandardMethodEnter(MethodBase.GetCurrentMethod().Name);
            ResponseCodes response = ResponseCodes.Failure;

            try
            {
                response = InternalEmvConfigureDevice();
                return response;
            }
            catch (Exception e)
            {
                Log.LogException(e, true);
                return response;
            }
            finally
            {
                StandardMethodExit(MethodBase.GetCurrentMethod().Name);
            }
        }

        /// <summary>
        /// Returns the cached device version. When nothing is cached, GetDeviceInfo refreshes it
        /// first, and a failed refresh can leave "Unknown" as the version.
        /// </summary>
        public override ResponseCodes EmvGetCapkFileVersion(out string version)
        {
            var response = ResponseCodes.Success;

            if (string.IsNullOrEmpty(capkFileVersionFromDevice))
            {
                string rbaVersion;
                string deviceName;
                string serialNumber;
                response = GetDeviceInfo(out rbaVersion, out deviceName, out serialNumber);
            }

            version = capkFileVersionFromDevice;
            return response;
        }

        /// <summary>
        /// After the base copy the device reboots. Init is called up to eight times, 3 s apart, and
        /// the method returns Failure once the count reaches eight. It then reloads user settings
        /// and reconfigures EMV.
        /// </summary>
        public override ResponseCodes CopyFilesToDevice(BackgroundWorker backgroundWorker)
        {
            var response = base.CopyFilesToDevice(backgroundWorker);
            if (response != ResponseCodes.Success)
            {
                return response;
            }
            backgroundWorker.ReportProgress(50, new string[] { "Copying Files: ", "Updating EMV Settings, Device will reboot" });
            var result = this.Init();
            int attempts = 1;
            while (result != ResponseCodes.Success && attempts < 8)
            {
                SpinWait(3000);
                result = this.Init();
                attempts++;
            }
            
            if (attempts == 8)
            {
                return ResponseCodes.Failure;

            }

            response = LoadUserSettings();
            if (response != ResponseCodes.Success)
            {
                return response;
            }

            response = EmvConfigureDevice();

            return response;
        }

        /// <summary>
        /// A failed base query marks the cached version "Unknown", so the next call asks the device
        /// again. The version is queried only when the cache is empty or "Unknown".
        /// </summary>
        internal override ResponseCodes GetDeviceInfo(out string rbaVersion, out string connectedDeviceName, out string serialNumber)
        {
            var response = base.GetDeviceInfo(out rbaVersion, out connectedDeviceName, out serialNumber);
            if (response != ResponseCodes.Success)
            {
                capkFileVersionFromDevice = "Unknown";
                return response;
            }

            //Note - This is a query to the device, the firmware version does not become available immediately after ufload or extract, it requires a restart of the firmware.
            //All current CAPK settings loading is accomplished through this combination of queries 
            if (string.IsNullOrEmpty(capkFileVersionFromDevice) || capkFileVersionFromDevice == "Unknown")
            {
                response = GetEmvCapkFileVersionOnDevice(out capkFileVersionFromDevice);
            }

            return response;
        }

        public override ResponseCodes GetDeviceCreditMid(out string mid)
        {
            mid = MyDeviceSettings.Mid;

            return ResponseCodes.Success;
        }

        /// <summary>
        /// A signature collected during EMV is returned once and then forgotten. Later calls prompt
        /// through the base class.
        /// </summary>
        public override ResponseCodes PromptSignature(string title, out string retFileName, bool displaySignature)
        {
            if (_emvSignatureCollected)
            {
                retFileName = _emvSignatureFile;
                _emvSignatureCollected = false;
                return ResponseCodes.Success;
            }
            return base.PromptSignature(title, out retFileName, displaySignature);
        }

        /// <summary>
        /// Runs prepare, card interaction and result gathering in order. The set-once flags are
        /// reset first so the first PrepareEmvTransaction call sends the configuration.
        /// </summary>
        internal virtual ResponseCodes InternalEmvStartTransaction()
        {
            PerformanceLogger.Logger.LogTimeStamp(TimingTags.PpdRbaInternalStartEMVStart);
            try
            {
                Log.LogDebug("Starting PrepareEmvTransaction");
                _manualEntrySet = false;
                _contactlessModeSet = false;
                _aidPreferenceSet = false;
                var response = PrepareEmvTransaction();
                if (response != ResponseCodes.Success)
                {
                    return response;
                }
                Log.LogDebug("Completed PrepareEmvTransaction Successfully");

                Log.LogDebug("Starting StartEmvDeviceInteraction");
                response = StartEmvDeviceInteraction();
                if (response != ResponseCodes.Success)
                {
                    return response;
                }
                Log.LogDebug("Completed StartEmvDeviceInteraction Successfully");

                Log.LogDebug("Starting GatherEmvStartResults");
                response = GatherEmvStartResults();
                if (response != ResponseCodes.Success)
                {
                    // A chip read error during gathering waits for the card to be removed, closes
                    // the session and starts the whole flow again. The nested call and this loop
                    // both read and raise the shared counter, so retries across nesting are
                    // bounded together.
                    while (response == ResponseCodes.ErrorReadingChip && _numberOfEmvCardReadAttempts <= NumberOfCardReadAttempts)
                    {
                        WaitForCardRemoval(false);
                        CloseEmvSession();
                        response = InternalEmvStartTransaction();
                        _numberOfEmvCardReadAttempts++;
                    }
                    if (response != ResponseCodes.Success)
                    {
                        return response;
                    }
                }
                Log.LogDebug("Completed GatherEmvStartResults Successfully");

                return response;
            }
            catch (Exception e)
            {
                // In secure debug mode the exception is written as a plain message instead of
                // through LogException.
                if (Mode.isDebugSecure)
                {
                    //this is done because the exception contains the formkey
                    Log.LogMessage(e.ToString());
                }
                else
                {
                    Log.LogException(e);
                }

                return ResponseCodes.Failure;
            }
            finally
            {
                PerformanceLogger.Logger.LogTimeStamp(TimingTags.PpdRbaInternalStartEMVComplete);
            }
        }

        /// <summary>
        /// Finishes in a fixed order. First the processor response must match the card from the
        /// start call. Then the device is given the host decision, the device's verdict is checked
        /// and results are gathered. The first non-success stops the chain.
        /// </summary>
        private ResponseCodes InternalEmvCompleteTransaction()
        {
            PerformanceLogger.Logger.LogTimeStamp(TimingTags.PpdRbaInternalCompleteEMVStart);
            try
            {
                // Validate the device IsOpen::IsInitialized and TransportLayer
                var response = ValidateDevice(true);
                if (response != ResponseCodes.Success)
                {
                    return ResponseCodes.Failure;
                }

                Log.LogDebug("Starting ParseProcessorResponseInformation ");
                response = ParseProcessorResponseInformation();
                if (response != ResponseCodes.Success)
                {
                    return response;
                }
                Log.LogDebug("Completed ParseProcessorResponseInformation Successfully");

                Log.LogDebug("Starting CompleteEmvDeviceInteraction ");
                response = CompleteEmvDeviceInteraction();
                if (response != ResponseCodes.Success)
                {
                    return response;
                }
                Log.LogDebug("Completed CompleteEmvDeviceInteraction Successfully");

                Log.LogDebug("Starting VerifyProcessorAndDeviceResponse ");
                response = VerifyProcessorAndDeviceResponse();
                if (response != ResponseCodes.Success)
                {
                    return response;
                }
                Log.LogDebug("Completed VerifyProcessorAndDeviceResponse Successfully");

                Log.LogDebug("Starting GatherEmvFinishResults ");
                response = GatherEmvFinishResults();
                if (response != ResponseCodes.Success)
                {
                    return response;
                }
                Log.LogDebug("Completed GatherEmvFinishResults Successfully");

                return response;
            }
            finally
            {
                PerformanceLogger.Logger.LogTimeStamp(TimingTags.PpdRbaInternalCompleteEMVComplete);
            }
        }

        /// <summary>
        /// Reloads CA keys from the database, writes them into both local XML files, and copies the
        /// files to the device, which reboots. It then checks the files by CRC and stores the
        /// version. skipValidation is used when the caller has already initialised the device.
        /// </summary>
        private ResponseCodes InternalEmvConfigureDevice(bool skipValidation = false)
        {
            ResponseCodes response;
            if (!skipValidation)
            {
                response = ValidateDevice(true);
                if (response != ResponseCodes.Success)
                {
                    return response;
                }
            }

            Log.LogDebug("Starting LoadCaKeyData ");
            response = LoadCaKeyData();
            if (response != ResponseCodes.Success)
                return response;
            Log.LogDebug("Completed LoadCaKeyData Successfully");

            Log.LogDebug("Starting FormatEmvConfigurationData ");
            response = FormatEmvConfigurationData();
            if (response != ResponseCodes.Success)
                return response;
            Log.LogDebug("Completed FormatEmvConfigurationData Successfully");

            Log.LogDebug("Starting SendConfigurationDatatoDevice ");
            response = SendConfigurationDatatoDevice();
            if (response != ResponseCodes.Success)
                return response;
            Log.LogDebug("Completed SendConfigurationDatatoDevice Successfully");

            Log.LogDebug("Starting VerifyEmvConfiguration ");
            response = VerifyEmvConfiguration();
            if (response != ResponseCodes.Success)
                return response;
            Log.LogDebug("Completed VerifyEmvConfiguration Successfully");

            return response;
        }

        /// <summary>
        /// Builds a fresh card and clears the session data, then sends the device configuration
        /// that has not been sent yet in one batch. It suppresses the idle prompt and runs the
        /// amount, tip and cash back prompts. Finally it decides whether contactless is allowed for
        /// the resulting total.
        /// </summary>
        internal virtual ResponseCodes PrepareEmvTransaction(Languages currentLanguage = Languages.English)
        {
            // ClearData needs _parameters set, because the new card is built with its public
            // encryption key.
            ClearData();

            var result = ValidateDevice(true);
            if (result != ResponseCodes.Success)
            {
                return result;
            }

            var configs = new List<string[]>();

            if (!_manualEntrySet)
            {
                // manual entry config
                var manualConfig = PrepareManualEntryOption(DisableManualEntry);
                if (manualConfig != null && manualConfig.Count > 0)
                {
                    configs = configs.Concat(manualConfig).ToList();
                }
                _manualEntrySet = true;
            }

            if (!_contactlessModeSet)
            {
                ContactlessMode contactlessMode = ContactlessMode.EMVContactless;

                // A zero-amount credit auth sets the contactless interfaces with the
                // MSRContactless mode instead of EMVContactless.
                if (_parameters.TransactionType == TransactionTypes.CreditAuth && _parameters.Amount == 0)
                {
                    contactlessMode = ContactlessMode.MSRContactless;
                }

                // contactless config
                var contactlessConfig = PrepareDisableContactlessInterfaceConfig(contactlessMode);
                if (contactlessConfig != null && contactlessConfig.Count > 0)
                {
                    configs = configs.Concat(contactlessConfig).ToList();
                }
                _contactlessModeSet = true;
            }

            if (!_aidPreferenceSet)
            {
                // debit aid config
                var debitAidConfig = PrepareDebitAIDPriority(TransactionUtilities.IsDebitTransaction(_parameters.TransactionType));
                if (debitAidConfig != null && debitAidConfig.Count > 0)
                {
                    configs = configs.Concat(debitAidConfig).ToList();
                }
                _aidPreferenceSet = true;
            }

            // All pending settings are applied and checked in one call. An empty list is passed on
            // when everything was already sent earlier.
            result = ApplyDeviceConfigurationsAndValidate(configs, false);
            if (result != ResponseCodes.Success)
            {
                return result;
            }

            // Turn off the idle prompt and set to Logo.
            SetToIdlePrompt();
            // The idle prompt is set once and then suppressed so later screens are not replaced by
            // it.
            SuppressIdlePrompt = true;

            // Amount Confirmation
            ResponseCodes response = DisplayAmountAndCollectTip(currentLanguage);
            if (response != ResponseCodes.Success)
            {
                return response;
            }

            // Card Type & Cash Back
            response = DisplayCashBack(currentLanguage);
            if (response != ResponseCodes.Success)
            {
                return response;
            }

            // Clear Display
            ClearDisplay(false);

            // Set Contactless options. Compute Contactless Transaction Limit
            ConfigureContactlessOptions();

            return response;
        }

        /// <summary>
        /// Starts an EMV transaction.
        /// </summary>
        /// <returns></returns>
        private ResponseCodes StartEmvDeviceInteraction()
        {
            SuppressIdlePrompt = true;

            if (_parameters.AllowContactless)
            {
                Log.LogDebug("Contactless Stage 1 Starting - Prepare Contactless");
                var response = PrepareContactless();
                if (response != ResponseCodes.Success)
                {
                    return response;
                }
                Log.LogDebug("Contactless Stage 1 Completed - Prepare Contactless");
            }

            // A Success result ends the loop unless it is a swipe of a card with an EMV service
            // code that has not yet failed a chip read with fallback allowed. If every attempt
            // ends in a read error, the loop runs out and processing continues with whatever entry
            // method the last attempt left; Unknown gives Failure.
            for (int attempt = 1; attempt <= NumberOfCardReadAttempts; attempt++)
            {
                Log.LogDebug("EMV Prompt for Card Starting");
                var result = PromptForCardData();

                if (result == ResponseCodes.ErrorReadingChip)
                {
                    SuppressIdlePrompt = true;
                    _emvChipReadAttempted = true;
                    // ReSharper disable once RedundantAssignment
                    var response = BringDeviceOffline();
                    response = PrepareEmvTransaction();
                    PromptError("CHIP ERROR");
                }
                else if (result == ResponseCodes.ErrorReadingTap)
                {
                    SuppressIdlePrompt = true;
                    _emvTapReadAttempted = true;
                    // Waits 1 s after a tap error without going offline, and then re-prepares.
                    SpinWait(1000);
                    //do not bring device offline.  
                    //If we bring it offline and take it back online, it takes a while to react, 
                    //do extra validation on it and can cause the application such as Adyen to crash.
                    var response = PrepareEmvTransaction();
                    PromptError("TAP ERROR");
                }
                else if (result == ResponseCodes.ErrorReadingSwipe)
                {
                    SuppressIdlePrompt = true;
                    // ReSharper disable once RedundantAssignment
                    var response = BringDeviceOffline();
                    response = PrepareEmvTransaction();
                    PromptError("CARD READ ERROR, RETRY");
                }
                else if (result != ResponseCodes.Success)
                {
                    // Any other non-success ends the transaction at once and lets the idle prompt
                    // come back.
                    EmvTransactionInProgress = false;
                    SuppressIdlePrompt = false;
                    return result;
                }
                else
                {
                    //result == Success
                    //--------------------------
                    //check for EMV error service code and provide prompt to insert chip
                    if (CheckForEmvSerivceCode() && !(_allowFallback && _emvChipReadAttempted))
                    {
                        //limit reached, return failure
                        if (attempt == NumberOfCardReadAttempts)
                        {
                            // On the last attempt a card with an EMV service code cannot be asked
                            // for again, so the method fails.
                            return ResponseCodes.Failure;
                        }

                        SuppressIdlePrompt = true;

                        // Closes the EMV session and sends the framed "15.9" message before going
                        // offline and asking for the chip.
                        CloseEmvSession();

                        if (!SendMessageToDevice("\u000215.9\u0003"))
                        {
                            return ResponseCodes.Failure;
                        }

                        // ReSharper disable once RedundantAssignment
                        var response = BringDeviceOffline();
                        response = PrepareEmvTransaction();
                        PromptError("CHIP REQUIRED");
                        Log.LogDebug("EMV Prompt for Card Completed Successfully");
                    }
                    else
                    {
                        //break out of loop we got good card response.
                        break;
                    }
                }
            }

            Log.LogDebug("EMV Process Transaction Starting");

            // Checked again here for entry methods that do not pass through
            // ProccessChipTransaction. A refusal closes the session and brings the device offline.
            var checkResponse = IsAidAllowedForCreditTransaction();
            if (checkResponse != ResponseCodes.Success)
            {
                SuppressIdlePrompt = false;
                CloseEmvSession();
                BringDeviceOffline();
                return checkResponse;
            }

            var finalResult = ProcessCardTransaction();
            // Closes the card prompt whatever the processing result.
            SetClosing();

            if (finalResult != ResponseCodes.Success)
            {
                return finalResult;
            }

            Log.LogDebug("EMV  Process Transaction Completed Successfully");

            if (SupportsFeature(Features.Signature))
            {
                // Signature-capable devices get 500 ms before the method continues.
                SpinWait(500);
            }

            // Chip returns wait for the card to be removed before the start call ends.
            if (TransactionUtilities.IsReturnTransaction(_parameters.TransactionType) && 
                (_cardEntryMethod == CardEntryMethods.ChipReader))
            {
                WaitForCardRemoval();
            }

            return finalResult;
        }

        /// <summary>
        /// Parses every stored response into _card.Tags and _rbaTagList and applies the custom
        /// tags. For chip and contactless reads it fills TACs, track data and name. It also adjusts
        /// the ATC and sets the PIN and contactless flags. It then maps the device confirmation
        /// code to a result, and any response that fails to parse returns Failure.
        /// </summary>
        protected virtual ResponseCodes GatherEmvStartResults()
        {
            foreach (var response in _emvResponses)
            {
                if (!RbaUtility.ParseDataForTagsAndValues(response, _card.Tags, _rbaTagList))
                {
                    return ResponseCodes.Failure;
                }
            }
            ParseRbaTagValues();

            // Enable the ISD copy when required.
            CheckTerminalCapabilities();

            if (_cardEntryMethod == CardEntryMethods.ChipReader ||
                _cardEntryMethod == CardEntryMethods.ProximityReader)
            {
                if (_card.Tags.ContainsKey(EmvTags.TerminalActionCodeDefault))
                {
                    // TAC values are copied as printable strings only when the tag is present.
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

                // Track data is rebuilt only when both Track 2 Equivalent Data and Track 1 are
                // present. Track 2 becomes ";" + hex digits with each "D" replaced by "=" + "?",
                // so bytes 12 34 D5 give ";1234=5?". The two tracks are then joined with FS
                // separators.
                if (_card.Tags.ContainsKey(EmvTags.Track2EquivalentData) && _card.Tags.ContainsKey(EmvTags.Track1Data))
                {
                    SensitiveString trackData = new SensitiveString();
                    var track2 = new SensitiveString(";");

                    track2.Append(new SensitiveString(StringUtilities.GetHexString(_card.Tags[EmvTags.Track2EquivalentData])));
                    track2.Replace("D", "=");
                    track2.Append("?");

                    var track1 = new SensitiveString(_card.Tags[EmvTags.Track1Data]);
                    trackData.Append((char) ControlCodeUtilities.FS);
                    trackData.Append(track2);
                    trackData.Append((char) ControlCodeUtilities.FS);
                    trackData.Append(track1);

                    // The false argument passed to ParseTrackData differs from the swipe paths,
                    // which call it with the track data alone.
                    _card.ParseTrackData(RbaParseTrackData(trackData), false);
                }

                if (_card.Tags.ContainsKey(EmvTags.CardholderName))
                {
                    _card.Name = new SensitiveString(Encoding.ASCII.GetString(_card.Tags[EmvTags.CardholderName]));
                }
            }

            if (_card.Tags.ContainsKey(EmvTags.ApplicationTransactionCounter))
            {
                // The counter value is rebuilt from its first 16 units followed by its last 16
                // units, so a value must be at least 16 units long.
                SensitiveString wrongAtc = new SensitiveString(_card.Tags[EmvTags.ApplicationTransactionCounter]);

                var rightAtc = wrongAtc.Substring((wrongAtc.Length - 16), 16);
                var actualAtc = wrongAtc.Substring(0, 16);
                _card.Tags[EmvTags.ApplicationTransactionCounter] = (actualAtc + rightAtc).GetBytes();
            }

            if (_rbaTagList.ContainsKey(RbaEmvCustomTags.ClessMobileCvmPerformed))
            {
                // These contactless flags are true only when the custom tag value is the ASCII
                // text "1".
                _card.ClessMobileCVMPerformed = Encoding.ASCII.GetString(_rbaTagList[RbaEmvCustomTags.ClessMobileCvmPerformed]) == "1";
            }

            if (_rbaTagList.ContainsKey(RbaEmvCustomTags.ClessOnlinePinCvmFlag))
            {
                _card.ClessOnlinePinCvmFlag = Encoding.ASCII.GetString(_rbaTagList[RbaEmvCustomTags.ClessOnlinePinCvmFlag]) == "1";
            }

            // The offline PIN result is asked from the device only for non-return chip reads.
            if (!TransactionUtilities.IsReturnTransaction(_parameters.TransactionType) && (_cardEntryMethod == CardEntryMethods.ChipReader))
            {
                _card.PinEntrySuccessful = CheckOfflinePinEntryStatus();
            }

            // For test case C2  (AP 106) the device will prompt and require a pin but the terminal must behave as though it didn't happen
            if (!PinEntryStatusRequired())
            {
                _card.PinEntrySuccessful = false;
            }

            _card.TipAmount = _tipAmount;
            _card.EmvCertifiedDevice = _emvCertifiedDevice;
            _card.CardEntryMethod = _cardEntryMethod;

            switch (_deviceResponse)
            {
                case RbaEmvConfirmationResponseCodes.Approved:
                    return ResponseCodes.Success;

                case RbaEmvConfirmationResponseCodes.Declined:
                    // tvrClear is true only when the TVR tag exists and its first byte is 0. A
                    // missing TVR counts as not clear.
                    bool tvrClear = _card.Tags.ContainsKey(EmvTags.TerminalVerificationResults) && _card.Tags[EmvTags.TerminalVerificationResults][0] == 0;

                    // A Quick Chip decline whose TVR is not clear is returned as Success, so the
                    // result is decided outside this method.
                    if (_card.RanAsQuickChip && !tvrClear)
                    {
                        return ResponseCodes.Success;
                    }

                    if (!_card.Tags.ContainsKey(EmvTags.AuthorisationResponseCode))
                    {
                        // When the device did not supply an authorisation response code, "Z1" is
                        // added before Decline is returned.
                        _card.Tags.Add(EmvTags.AuthorisationResponseCode, StringUtilities.GetRawBytesFromString("Z1"));
                    }
                    return ResponseCodes.Decline;

                case RbaEmvConfirmationResponseCodes.Completed:
                    return ResponseCodes.Success;

                case RbaEmvConfirmationResponseCodes.ErrorOrIncomplete:
                    var errorResult = RbaUtility.ParseErrorCode(_errorResponseCode);
                    // A chip error reported here also marks the chip as tried, which allows a
                    // fallback label on the next swipe.
                    if (errorResult == ResponseCodes.ErrorReadingChip)
                    {
                        _emvChipReadAttempted = true;
                    }

                    if (errorResult == ResponseCodes.Decline && !_card.Tags.ContainsKey(EmvTags.AuthorisationResponseCode))
                    {
                        _card.Tags.Add(EmvTags.AuthorisationResponseCode, StringUtilities.GetRawBytesFromString("Z1"));
                    }
                    return errorResult;
            }
            // When no confirmation code arrived (NotSetYet), start results count as Success.
            return ResponseCodes.Success;
        }

        internal virtual EmvCertifiedDevices GetCertifiedDeviceType()
        {
            return EmvCertifiedDevices.Unknown;
        }

        /// <summary>
        /// With manual entry disabled the no-argument configuration is used. Otherwise the option
        /// comes from _parameters, or 0 when _parameters is null.
        /// </summary>
        internal virtual List<string[]> PrepareManualEntryOption(bool disableDeviceManualEntry)
        {
            List<string[]> manualEntryConfig;
            if (disableDeviceManualEntry)
            {
                // Disable manual entry option
                manualEntryConfig = PrepareManualEntryModeConfiguration();

            }
            else
            {
                // use pinPad settings
                manualEntryConfig = PrepareManualEntryModeConfiguration((ManualCardEntryOptions)(_parameters != null ? _parameters.ManualEntryOption : 0));
            }
            return manualEntryConfig;
        }

        /// <summary>
        /// Builds six section-22 settings. Items 1, 2, 4, 5 and 6 get "1" when debit is preferred
        /// and "2" otherwise, and item 3 is always "0".
        /// </summary>
        internal virtual List<string[]> PrepareDebitAIDPriority(bool preferDebitAIDOverCredit)
        {
            //--  Priority AID's are set on a per process basis.
            //--  1.Determine Application Selection based by comparing AID to TX Type
            //--  2.Set Device Status (setup Purchase, Refund, Void, )

            string setAsHighPriority = preferDebitAIDOverCredit ? "1" : "2";
            return new List<string[]>()
            {
                this.GetRBADeviceConfig("22", "1", setAsHighPriority), // AMEX_PRIORITY_ON
                this.GetRBADeviceConfig("22", "2", setAsHighPriority), // EMV_DEBIT_PRIORITY
                this.GetRBADeviceConfig("22", "3", "0"), // EMV_PRIORITY_OFF
                this.GetRBADeviceConfig("22", "4", setAsHighPriority), // EMV_MSR_DEBIT_PRIORITY
                this.GetRBADeviceConfig("22", "5", setAsHighPriority), // EMV_MSR_PRIORITY
                this.GetRBADeviceConfig("22", "6", setAsHighPriority) // EMV_MSR_AMEX_PRIORITY
            };
        }

        /// <summary>
        /// Accepts the processor response only when its encrypted card data matches the card from
        /// the start call, or when the card ran as Quick Chip. In that case the final card data is
        /// a clone of _card. Otherwise it records an error card and returns Failure.
        /// </summary>
        private ResponseCodes ParseProcessorResponseInformation()
        {
            if (_processorResponse == null)
            {
                return ResponseCodes.Failure;
            }

            //Check for QC, if it's a QC use the Existing Card Response 
            if (_card != null && (_processorResponse.EncryptedCardData == _card.EncryptedCardData || _card.RanAsQuickChip))
            {
                _cardResponse.FinalCardData = _card.Clone();
            }
            else
            {
                _cardResponse.FinalCardData = new UsEmvCardData(null);
                _cardResponse.FinalCardData.ErrorString = "Missing or invalid Encrypted Card Data.";
                return ResponseCodes.Failure;
            }

            return ResponseCodes.Success;
        }

        /// <summary>
        /// Acts only for chip and contactless cards on the listed transaction types; every other
        /// case returns Success without talking to the device. It resets the response list, sends
        /// the host decision unless Quick Chip already finished, re-parses the replies, waits for
        /// removal and closes the session.
        /// </summary>
        private ResponseCodes CompleteEmvDeviceInteraction()
        {
            if (_cardResponse.FinalCardData.CardEntryMethod == CardEntryMethods.ChipReader ||
                _cardResponse.FinalCardData.CardEntryMethod == CardEntryMethods.ProximityReader)
            {
                if (_processorResponse.TransactionType == TransactionTypes.CreditPurchase
                    || _processorResponse.TransactionType == TransactionTypes.CreditAuth
                    || _processorResponse.TransactionType == TransactionTypes.CreditRefund
                    || _processorResponse.TransactionType == TransactionTypes.CreditOfflineCapture
                    || _processorResponse.TransactionType == TransactionTypes.CreditOnlineCapture
                    || _processorResponse.TransactionType == TransactionTypes.DebitPurchase
                    || _processorResponse.TransactionType == TransactionTypes.DebitRefund
                    || _processorResponse.TransactionType == TransactionTypes.DebitVoid)
                {
                    // A card removed message already received is carried over the clear.
                    // CardRemovedMessageWasReceived still finds it, so the removal wait does not
                    // hang for a card that is already out.
                    bool cardRemovedMessageReceived = _emvResponses.Contains(new SensitiveString(CardRemovedStringA));
                    _emvResponses.Clear();
                    _rbaTagList.Clear();

                    if (cardRemovedMessageReceived)
                    {
                        _emvResponses.Add(new SensitiveString(CardRemovedStringA));
                    }

                    if (!_card.RanAsQuickChip)
                    {
                        // Quick Chip cards skip this step because the device finished the
                        // transaction without the host reply.
                        ResponseCodes resp = SendProcessorResponseToDevice(_processorResponse as UsEmvProcessorResponse);

                        if (resp != ResponseCodes.Success)
                        {
                            return resp;
                        }
                    }


                    foreach (var response in _emvResponses)
                    {
                        if (!RbaUtility.ParseDataForTagsAndValues(response, _card.Tags, _rbaTagList))
                        {
                            return ResponseCodes.Failure;
                        }
                    }
                    ParseRbaTagValues();

                    if (_cardResponse.FinalCardData.CardEntryMethod == CardEntryMethods.ProximityReader)
                    {
                        // Contactless cards are marked Removed so WaitForCardRemoval returns at
                        // once.
                        _cardStatus = RbaCardStatus.Removed;
                    }
                    WaitForCardRemoval(false);
                    if (_card.RanAsQuickChip && _cardResponse.FinalCardData.CardEntryMethod ==
                        CardEntryMethods.ChipReader)
                    {
                        ShowMessage(Messages.PleaseWait);
                    }
                    CloseEmvSession();
                }
            }
            return ResponseCodes.Success;
        }

        /// <summary>
        /// Refunds always succeed here. Otherwise the result follows the device confirmation code,
        /// and NotSetYet gives Failure.
        /// </summary>
        private ResponseCodes VerifyProcessorAndDeviceResponse()
        {
            if (_parameters.TransactionType == TransactionTypes.CreditRefund) { return ResponseCodes.Success; }

            var response = ResponseCodes.Failure;

            ParseRbaTagValues();

            switch (_deviceResponse)
            {
                case RbaEmvConfirmationResponseCodes.Approved:
                    return ResponseCodes.Success;

                case RbaEmvConfirmationResponseCodes.Declined:
                    return ResponseCodes.Decline;

                case RbaEmvConfirmationResponseCodes.Completed:
                    return ResponseCodes.Success;

                case RbaEmvConfirmationResponseCodes.ErrorOrIncomplete:
                    return RbaUtility.ParseErrorCode(_errorResponseCode);
            }

            return response;
        }

        private ResponseCodes GatherEmvFinishResults()
        {
            return ResponseCodes.Success;
        }

        #region EMV Configuration

        /// <summary>
        /// The using block disposes the file helper after the read. A null key set fails the load,
        /// while an empty one passes.
        /// </summary>
        private ResponseCodes LoadCaKeyData()
        {
            using (var caKeys = new CaKeyFile())
            {
                _keys = caKeys.ReadFromDb(out _capkFileVersionFromDatabase);
            }
            if (_keys == null)
            {
                return ResponseCodes.Failure;
            }

            return ResponseCodes.Success;
        }

        /// <summary>
        /// Clears the device cache, then loads the contact XML, replaces its keys and saves it in
        /// place, and does the same with the contactless XML. The folder name is
        /// CommonAppDataSubFolder with the RBA version appended without a separator.
        /// </summary>
        private ResponseCodes FormatEmvConfigurationData()
        {
            ClearDeviceCache();
            var cAdminFolder = Path.Combine(CrossPlatformUtilities.GetCommonApplicationFolder(), CommonAppDataSubFolder + GetRbaVersion());
            var filePath = Path.Combine(cAdminFolder, SettingsFileNameIcc);

            RbaConfigFile configuration = new RbaConfigFile();
            configuration.LoadCurrentConfigFile(filePath);

            configuration.ReplaceKeys(_keys, RbaConfigFile.RbaConfigFileType.EmvContact);

            configuration.SaveConfigToFile(filePath);

            filePath = Path.Combine(cAdminFolder, SettingsFileNameContactless);
            RbaConfigFile configurationClessPath = new RbaConfigFile();
            configurationClessPath.LoadCurrentConfigFile(filePath);

            configurationClessPath.ReplaceKeys(_keys, RbaConfigFile.RbaConfigFileType.EmvContactless);

            configurationClessPath.SaveConfigToFile(filePath);

            return ResponseCodes.Success;
        }

        /// <summary>
        /// Copies both XML files and reboots the device. Only an explicit Failure from CopyFile
        /// stops the sequence; any other non-success code continues.
        /// </summary>
        private ResponseCodes SendConfigurationDatatoDevice()
        {
            ClearDeviceCache();
            var cAdminFolder = Path.Combine(CrossPlatformUtilities.GetCommonApplicationFolder(), CommonAppDataSubFolder + GetRbaVersion());
            var filePath = Path.Combine(cAdminFolder, SettingsFileNameIcc);

            ResponseCodes response = CopyFile(filePath,
                                              1,
                                              1,
                                              1,
                                              1,
                                              null,
                                              false);

            if (response == ResponseCodes.Failure)
            {
                return response;
            }

            filePath = Path.Combine(cAdminFolder, SettingsFileNameContactless);

            response = CopyFile(filePath,
                                1,
                                1,
                                1,
                                1,
                                null,
                                false);
            if (response == ResponseCodes.Failure)
            {
                return response;
            }

            return RebootDevice();
        }

        /// <summary>
        /// Waits for the rebooted device with up to eight Init calls 3 s apart, then compares the
        /// CRC32 of each local XML with the CRC the device reports. Only when both files exist and
        /// match are the version written and the reload settings reset.
        /// </summary>
        internal virtual ResponseCodes VerifyEmvConfiguration()
        {
            var response = this.Init();
            int attempts = 1;
            while (response != ResponseCodes.Success && attempts < 8)
            {
                SpinWait(3000);
                response = this.Init();
                attempts++;
            }
            
            if (attempts == 8)
            {
                return ResponseCodes.Failure;
            }
            ClearDeviceCache();
            var cAdminFolder = Path.Combine(CrossPlatformUtilities.GetCommonApplicationFolder(),
                                            CommonAppDataSubFolder + GetRbaVersion());
            var filePath = Path.Combine(cAdminFolder, SettingsFileNameIcc);

            var localCrc = ComputeCrc32(File.ReadAllBytes(filePath));
            uint rbaCrc;

            bool returnStatus = CheckForFileOnDevice(@"\HOST\" + SettingsFileNameIcc, out rbaCrc);

            filePath = Path.Combine(cAdminFolder, SettingsFileNameContactless);

            var localCrc2 = ComputeCrc32(File.ReadAllBytes(filePath));
            uint rbaCrc2;

            bool returnStatus2 = CheckForFileOnDevice(@"\HOST\" + SettingsFileNameContactless, out rbaCrc2);

            if (returnStatus && returnStatus2 && (localCrc == rbaCrc) && (localCrc2 == rbaCrc2))
            {
                if (SetEmvCapkFileVersionOnDevice(_capkFileVersionFromDatabase) != ResponseCodes.Success)
                {
                    return ResponseCodes.Failure;
                }
                var caKeyFile = new CaKeyFile();
                if (!caKeyFile.UpdateDeviceVersionToCurrent())
                {
                    return ResponseCodes.Failure;
                }
                caKeyFile.SaveSetting("CaKeyFileLoadTime", DateTime.MinValue.ToString("G"));
                // The postpone count is stored as the text "5".
                caKeyFile.SaveSetting("CaKeyFileLoadPostponeCount", 5.ToString()); //We need to save this to 5 when we fail the timeout test or reset otherwise , and when a file is downloaded
                caKeyFile.SaveSetting("CAKeyFileLoadRequired", "False");
                caKeyFile.SaveSetting("ForceCaKeyUpdateDuringTransaction", "False");
                return ResponseCodes.Success;
            }

            return ResponseCodes.Failure;
        }

        private string GetKeyFileName()
        {
            return CaKeyFile.GetDbFileName();
        }

        /// <summary>
        /// The whole text of VersionInfo.cfg, including any line break, becomes the last path
        /// segment.
        /// </summary>
        private string GetFolderName()
        {
            var rootFolder = Path.Combine(CrossPlatformUtilities.GetCommonApplicationFolder(), AppUtilities.GetAppName(SupportedApps.ProcessorSample));
            var versionFile = File.ReadAllText(Path.Combine(rootFolder, "VersionInfo.cfg"));
            return Path.Combine(rootFolder, versionFile);
        }

        #endregion

        /// <summary>
        /// Resets all per-session card and message state. The amount and tip are kept once they
        /// have been confirmed, so a retry keeps the total the customer agreed to.
        /// </summary>
        internal void ClearData()
        {
            _card = new UsEmvCardData(_parameters.PublicEncryptionKey);
            _cardEntryMethod = CardEntryMethods.Unknown;
            _processorResponse = null;
            _cardResponse = null;
            _cardReadData.Clear();
            _emvResponses.Clear();
            _rbaTagList.Clear();
            // _keys may be null after a failed database read, so the null-conditional call is
            // used.
            _keys?.Clear();
            EmvTransactionInProgress = false;

            _emvSignatureCollected = false;
            _emvProcessCompleted = false;
            _emvSignatureFile = string.Empty;

            _deviceResponse = RbaEmvConfirmationResponseCodes.NotSetYet;
            _errorResponseCode = string.Empty;
            _cardTypeFound = CardTypes.Undefined;
            _deviceSerialNumber = string.Empty;
            _devicePosSequenceNumber = string.Empty;

            // Clear only if we NEVER confirmed the amount.
            if (!_amountConfirmed)
            {
                _amount = 0;
                _tipAmount = 0;
            }
        }

        /// <summary>
        /// Sets _amount to the base amount, then either collects a tip for purchases, adding it to
        /// _amount, or asks a yes or no amount confirmation. A no answer returns Cancelled. The
        /// flag is set on every successful exit, including when it was already set.
        /// </summary>
        private ResponseCodes ConfirmAmountAndCollectTip()
        {
            if (!_amountConfirmed)
            {
                _amount = _parameters.Amount;
                bool tipCollected = false;
                if (_parameters.TipSupport)
                {
                    if (_parameters.TransactionType == TransactionTypes.CreditPurchase
                        || _parameters.TransactionType == TransactionTypes.DebitPurchase)
                    {
                        var responseTip = PromptTip(ChosenLanguage,
                            StringUtilities.PenniesToAmountString(_parameters.Amount), out _tipAmount);
                        if (responseTip != ResponseCodes.Success)
                        {
                            return responseTip;
                        }

                        _amount = _parameters.Amount + _tipAmount;
                        tipCollected = true;
                    }
                }

                if (!tipCollected)
                {
                    bool responseIsYes;
                    var response = ConfirmAmount(ChosenLanguage, _parameters.TransactionType, _parameters.Amount,
                        out responseIsYes);
                    if (response != ResponseCodes.Success)
                    {
                        return response;
                    }

                    if (!responseIsYes)
                    {
                        return ResponseCodes.Cancelled;
                    }
                }
            }

            _amountConfirmed = true;
            return ResponseCodes.Success;
        }

        /// <summary>
        /// Marks the amount confirmed before any prompt. A failed or cancelled tip prompt therefore
        /// still leaves the base amount confirmed, and retries skip this step. The tip screen is
        /// shown only for credit purchase, credit auth and debit purchase.
        /// </summary>
        protected virtual ResponseCodes DisplayAmountAndCollectTip(Languages currentLanguage = Languages.English)
        {
            if (_amountConfirmed) { return ResponseCodes.Success; }

            // When tip support is requested but the device cannot prompt for a tip, the feature is
            // recorded and NotSupportedByDevice is returned.
            if (_parameters.TipSupport && !SupportsFeature(Features.PromptTip))
            {
                SaveUnsupportedFeature(Features.PromptTip);
                return ResponseCodes.NotSupportedByDevice;
            }

            _amount = _parameters.Amount;
            _amountConfirmed = true;
            ClearDisplay(false);
            if (_parameters.TipSupport)
            {
                if (_parameters.TransactionType == TransactionTypes.CreditPurchase
                    || _parameters.TransactionType == TransactionTypes.CreditAuth
                    || _parameters.TransactionType == TransactionTypes.DebitPurchase)
                {
                    StandardMethodEnter(MethodBase.GetCurrentMethod().Name);

                    string carriageReturn = " ";
                    try
                    {
                        // Two device classes get an HTML line break between the amount and the
                        // question, while the others use a space.
                        if (this is RbaIpp320UsEmv || this is RbaIcmp122UsEmv)
                        {
                            carriageReturn = "<br />";
                        }
                        // The amount is formatted as currency in fr-CA for French and en-US
                        // otherwise. For example, 1250 pennies is shown as $12.50 in en-US.
                        var culture = currentLanguage == Languages.French ? new CultureInfo("fr-CA") : new CultureInfo("en-US");
                        var strAmount = StringUtilities.PenniesToAmountString(_amount,culture, "C2");

                        ResponseCodes response;
                        // Only the Canadian IPP320 class in French uses translated texts. Every
                        // other device shows the English text.
                        if (this is RbaIpp320CaEmv && currentLanguage == Languages.French)
                        {
                            response = DisplayFormWithCustomText(RbaForms.TipPrompt,
                                (MessageUtilities.GetGenericMessage(Messages.Amount, Languages.French) + " " + strAmount + carriageReturn +
                                 MessageUtilities.GetGenericMessage(Messages.PromptAddTip, Languages.French)));
                        }
                        else
                        {
                            response = DisplayFormWithCustomText(RbaForms.TipPrompt,
                                ("AMOUNT " + strAmount + carriageReturn + "ADD TIP?"));
                        }

                        if (response != ResponseCodes.Success)
                        {
                            return response;
                        }

                        bool isTimeout;
                        var rxbuf = WaitForMessage(UserPromptWaitTime, out isTimeout, true);

                        if (DeviceInteractions.StatusForm == null && !DeviceInteractions.SuppressStatusUi)
                        {
                            return ResponseCodes.PcCancelled;
                        }

                        if (PcCancelled())
                        {
                            return ResponseCodes.PcCancelled;
                        }

                        if (SensitiveString.IsNullOrEmpty(rxbuf))
                        {
                            SuppressIdlePrompt = false;
                            return ResponseCodes.TimeOut;
                        }

                        // The key pressed is the fifth character of the reply, so shorter replies
                        // fail.
                        if (rxbuf.Length < 5) { return ResponseCodes.Failure; }

                        // Enter or Y opens the tip entry and adds the tip to _amount. Escape or N
                        // continues with no tip, "0" cancels, and any other key fails.
                        switch (rxbuf.ToString()[4])
                        {
                            case '\r': // 0x0D
                            case 'Y': // 0x59
                                response = PromptTip(out _tipAmount);
                                if (response != ResponseCodes.Success)
                                {
                                    return response;
                                }
                                _amount = _parameters.Amount + _tipAmount;
                                return ResponseCodes.Success;
                            case '\x1B': // 0x1B
                            case 'N': // 0x4E : No tip
                                return ResponseCodes.Success;
                            case '0': // 0x30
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
                        // A 301 ms pause and Reset run on every exit from the tip screen.
                        SpinWait(301);
                        Reset();
                        StandardMethodExit(MethodBase.GetCurrentMethod().Name);
                    }
                }
            }

            return (ResponseCodes.Success);
        }

        /// <summary>
        /// Adds the chosen cash back to _amount once per transaction. The flag stops retries from
        /// adding it again.
        /// </summary>
        protected internal virtual ResponseCodes DisplayCashBack(Languages currentLanguage = Languages.English)
        {
            // Check if Card and Confirm has been received
            if (_cashBackConfirmed) { return ResponseCodes.Success; }

            if (_parameters.CashBackPrompt)
            {
                int cashBackAmount;
                Log.LogDebug("Prompt for Cashback Starting");
                var cashbackAmountResponse = PromptForCashBack(currentLanguage, _parameters, out cashBackAmount);
                if (cashbackAmountResponse != ResponseCodes.Success)
                {
                    return cashbackAmountResponse;
                }

                _amount += cashBackAmount;
                _cashBackConfirmed = true;

                Log.LogDebug("Prompt for Cashback completed successfully");
            }

            return ResponseCodes.Success;
        }


        /// <summary>
        /// The limit check always resets _contactlessMode, so the cash back check must run after it
        /// to keep contactless disabled when cash back is present.
        /// </summary>
        internal void ConfigureContactlessOptions()
        {
            CheckContactlessLimit(_amount);

            // Block Contactless for CashBack Transactions
            if (_parameters.CashBackAmount > 0)
            {
                _contactlessMode = ContactlessMode.Disable;
            }
        }

        private ResponseCodes PrepareContactless()
        {
            return ResponseCodes.Success;
        }

        /// <summary>
        /// Sends "33.00.0000" with two FS fields, which hold a space only on "230Q" devices. The
        /// out buffer gets only the direct reply, while the return value comes from waiting for and
        /// checking the EMV replies that follow.
        /// </summary>
        protected virtual ResponseCodes SendEMVTransactionInitiationMessage(out SensitiveString deviceResponse)
        {
            string requiredForDuetDevice = MinimumRbaVersion == "230Q" ? " " : "";

            deviceResponse = new SensitiveString();
            var response = SendMessageToDeviceAndGetResponse("33.00.", "0000" + (char)ControlCodeUtilities.FS + requiredForDuetDevice + (char)ControlCodeUtilities.FS
                    + requiredForDuetDevice, deviceResponse, false, DeviceTimeout);
            if (response != ResponseCodes.Success) { return response; }

            return WaitForAndValidateEmvResponses(UserPromptWaitTime);
        }

        /// <summary>
        /// Sends the amount and transaction type, sets the prompt lines and shows the card form. It
        /// then sorts the first reply into a chip insert, a contactless EMV tap, a magnetic or
        /// manual read, or a read error. For chip inserts it starts EMV processing and maps device
        /// error codes to results.
        /// </summary>
        protected virtual ResponseCodes PromptForCardData()
        {
            try
            {
                // With the zero-suppress flag a zero amount without cash back is sent as an empty
                // "13." message.
                var txnAmountResp = SendTransactionAmountToDevice(true);
                if (txnAmountResp != ResponseCodes.Success)
                {
                    return txnAmountResp;
                }

                var txnTypeResp = SendTransactionTypeToDevice();
                if (txnTypeResp != ResponseCodes.Success)
                {
                    return txnTypeResp;
                }

                // The second line asks for insert only when contactless is disabled, and for tap
                // otherwise.
                string tapMessage = _contactlessMode == ContactlessMode.Disable ? "<?ivPROMPT311?>" : "<?ivPROMPT312?>"; // PLEASE INSERT CARD : PLEASE TAP
                string refundPrompt = (_parameters.TransactionType == TransactionTypes.CreditRefund || _parameters.TransactionType == TransactionTypes.DebitRefund) ? "<?ivPROMPT399?>" : "<?ivPROMPT398?>"; // REFUND : SWIPE CARD              

                var response =
                   SetVariable(RbaVariable.CardSwipePromptLine1, refundPrompt);
                if (response != ResponseCodes.Success)
                {
                    return response;
                }

                response =
                    SetVariable(RbaVariable.CardSwipePromptLine2, tapMessage);
                if (response != ResponseCodes.Success)
                {
                    return response;
                }

                string formName;
                string initialEmvStatusCode;
                // "MS" accepts magnetic and smart card input. "MCS" also accepts contactless, with
                // a form that matches.
                if (_contactlessMode == ContactlessMode.Disable)
                {
                    formName = "eswipe.k3z";
                    initialEmvStatusCode = "MS";
                }
                else
                {
                    formName = "ceswipe.k3z";
                    initialEmvStatusCode = "MCS";
                }

                var message = new StringBuilder();
                message.Append((char)ControlCodeUtilities.STX);
                message.Append("23.");
                message.Append((char)ControlCodeUtilities.FS + formName);
                message.Append((char)ControlCodeUtilities.FS);
                message.Append((char)ControlCodeUtilities.FS);
                message.Append(initialEmvStatusCode);
                message.Append((char)ControlCodeUtilities.ETX);

                // The send result is not checked. A missing reply shows up in the wait below.
                SendMessageToDevice(message.ToString());

                if (SupportsFeature(Features.BluetoothDevices) && DeviceInteractions != null && DeviceInteractions.StatusForm != null)
                {
                    DeviceInteractions.StatusForm.EnableCancel();
                }

                PerformanceLogger.Logger.LogTimeStamp(TimingTags.CardInsertionStart);

                TransactionStateUpdate?.Invoke(TransactionSessionStates.PromptingForCard);

                SensitiveString rxbuf;
                response = WaitForCardReadResponse(out rxbuf, UserPromptWaitTime);

                TransactionStateUpdate?.Invoke(TransactionSessionStates.Idle);

                PerformanceLogger.Logger.LogTimeStamp(TimingTags.CardInsertionComplete);
                SetClosing();

                // OutOfRange returns before the screen reset, so the prompt lines keep their last
                // text.
                if (response == ResponseCodes.OutOfRange)
                {
                    return response;
                }

                //Reset the screen
                SetVariable(RbaVariable.CardSwipePromptLine1, "PLEASE WAIT");
                SetVariable(RbaVariable.CardSwipePromptLine2, "   ");
                SetVariable(RbaVariable.Message, "PLEASE WAIT");

                if (response != ResponseCodes.Success)
                {
                    return response;
                }

                if (DeviceInteractions.StatusForm == null && !DeviceInteractions.SuppressStatusUi)
                {
                    return ResponseCodes.PcCancelled;
                }

                if (PcCancelled())
                {
                    return ResponseCodes.PcCancelled;
                }
                if (rxbuf.Length < 4)
                {
                    return ResponseCodes.Failure;
                }

                // Any "09.99" status, or a reply that IsCardErrorMessage matches, counts as a
                // failed chip read and marks the chip as tried.
                if (rxbuf.StartsWith("09.99") || IsCardErrorMessage(rxbuf))
                {
                    _emvChipReadAttempted = true;
                    return ResponseCodes.ErrorReadingChip;
                }

                bool transactionAlreadyCompleted = false;
                // A fast Quick Chip reply means the device has already started EMV. The method
                // waits for one more batch of EMV replies, and below it skips the initiation
                // message.
                if (IsCardFastQuickChipMessage(rxbuf))
                {
                    transactionAlreadyCompleted = true;
                    _emvChipReadAttempted = true;
                    _cardEntryMethod = CardEntryMethods.ChipReader;
                    PerformanceLogger.Logger.LogTimeStamp(TimingTags.FinishTransactionSent);
                    WaitForEmvResponses(DeviceTimeout);
                }

                //0x1C at the end of the below prefix is necessary in the case where the customer has opted to display the amount and disable the yes/no legacy prompt
                if (IsCardInsertedMessage(rxbuf) || rxbuf.ToString() == "23.0\x1C\x1C" || rxbuf.StartsWith("33.02")) // card inserted.
                {
                    // Inserted messages, "23.0" followed by two FS, and "33.02" are all handled as
                    // chip reads.
                    _emvChipReadAttempted = true;
                    _cardEntryMethod = CardEntryMethods.ChipReader;

                    // The initiation message is skipped when the fast Quick Chip path already
                    // collected the EMV replies.
                    if (!transactionAlreadyCompleted)
                    {
                        //K3Kreader detected card insert. Send "33.00.0000 - EMV Initialization" msg.
                        SendEMVTransactionInitiationMessage(out rxbuf);
                    }
                    // Any error code left after initiation waits for card removal first. "CABLK",
                    // "T2CF" and "CBERR" map to their own results, and everything else, including
                    // "CNSUP", becomes ErrorReadingChip.
                    if (!string.IsNullOrWhiteSpace(_errorResponseCode))
                    {
                        WaitForCardRemoval(false);
                        if (_errorResponseCode == "CABLK")
                        {
                            return ResponseCodes.CardBlocked;
                        }
                        if (_errorResponseCode == "T2CF")
                        {
                            return ResponseCodes.InvalidTrack2;
                        }
                        if (_errorResponseCode == "CNSUP")
                        {
                            if (_card.CardEntryMethod == CardEntryMethods.Unknown)
                            {
                                _cardWithUnknownAID = true;
                            }
                        }
                        if (_errorResponseCode == "CBERR")
                        {
                            return ResponseCodes.CashBackError;
                        }
                        return ResponseCodes.ErrorReadingChip;
                    }

                    return ResponseCodes.Success;
                }
                if (IsCardTappedMessage(rxbuf))
                {
                    // For taps the reply is replaced by the first stored "50" or "23.0C" message,
                    // or by the card error string.
                    rxbuf = GetContactlessData();

                    // EMV Icon Tap Processing
                    ShowMessage(Messages.Processing);
                }

                if (IsEmvCardTappedMessage(rxbuf))
                {
                    // "23.0E" marks EMV contactless, and the tags are parsed later in
                    // GatherEmvStartResults.
                    _cardEntryMethod = CardEntryMethods.ProximityReader;
                    //presence of 23.0E indicates that this is EMV contactless. Continue on
                    return ResponseCodes.Success;
                }

                if (rxbuf.StartsWith("23.0"))
                {
                    // The track text is kept for later parsing into _card. The SecureCardData
                    // parse below only checks that the text parses.
                    _cardReadData = rxbuf.Substring(5);

                    var card = new SecureCardData(_parameters.PublicEncryptionKey);

                    var dataParseResult = card.ParseTrackData(RbaParseTrackData(_cardReadData));
                    if (dataParseResult != CardDataParseResult.Success)
                    {
                        card.Clear();
                        return ResponseCodes.Failure;
                    }

                    _cardEntryMethod = RbaUtility.GetCardEntryMethodFromDeviceResponse(rxbuf);

                    if (_cardEntryMethod == CardEntryMethods.Swiped)
                    {
                        // After a failed chip or tap read, a swipe becomes FallbackSwiped. It
                        // stays Swiped when fallback is disabled, or when the card type matches
                        // the unknown-AID case; the && binds before the ||.
                        if (_emvChipReadAttempted || _emvTapReadAttempted)
                        {
                            //CUP workaround to enforce fallback to magstripe for EMV failure 
                            if (_cardWithUnknownAID && card.CardType == "Discover" || _allowFallback == false)
                            {
                                //Force Qpboc failure message
                                _cardEntryMethod = CardEntryMethods.Swiped;
                            }
                            else
                            {
                                //allow Extract Amount failure message to show
                                _cardEntryMethod = CardEntryMethods.FallbackSwiped;
                            }
                        }
                    }

                    // Manual entry is labelled as fallback only when fallback is allowed and a
                    // chip or tap read was tried.
                    if (_cardEntryMethod == CardEntryMethods.ManuallyEntered && _allowFallback)
                    {
                        if (_emvChipReadAttempted || _emvTapReadAttempted)
                        {
                            _cardEntryMethod = CardEntryMethods.FallbackManuallyEntered;
                        }
                    }

                    string hexString;
                    // The contactless device type variable is stored as the card's form factor
                    // indicator when it can be read.
                    if (GetVariable(RbaVariable.ContactlessMagstripeDeviceType, out hexString) == ResponseCodes.Success)
                    {
                        _card.FormFactorIndicator = hexString;
                    }

                    if (_cardEntryMethod == CardEntryMethods.ProximityReaderMsd)
                    {
                        GetAidForMsdTransaction();
                    }
                }
            }
            catch (Exception e)
            {
                Log.LogException(e);
                return ResponseCodes.Failure;
            }

            return ResponseCodes.Success;
        }

        /// <summary>
        /// Reads the contactless magstripe AID variable and adds it as the DF name only when the
        /// card has none yet.
        /// </summary>
        private void GetAidForMsdTransaction()
        {
            string hexString;
            GetVariable(RbaVariable.ContactlessMagstripeApplicationId, out hexString);

            if (!string.IsNullOrWhiteSpace(hexString) && !_card.Tags.ContainsKey(EmvTags.DedicatedFileName))
            {
                _card.Tags.Add(EmvTags.DedicatedFileName, StringUtilities.GetBytesFromHexString(hexString));
            }
        }

        /// <summary>
        /// Chooses the processing path from the entry method. Swiped and manual entries, fallback
        /// or not, share the swipe path, and Unknown or any unlisted method fails.
        /// </summary>
        internal virtual ResponseCodes ProcessCardTransaction()
        {
            switch (_cardEntryMethod)
            {
                case CardEntryMethods.ChipReader:
                    return ProccessChipTransaction();

                case CardEntryMethods.Swiped:
                case CardEntryMethods.FallbackSwiped:
                    return ProccessSwipedTransaction();

                case CardEntryMethods.ManuallyEntered:
                case CardEntryMethods.FallbackManuallyEntered:
                    return ProccessManualTransaction();

                case CardEntryMethods.ProximityReader:
                    return ProccessContactlessEmvTransaction();

                case CardEntryMethods.ProximityReaderMsd:
                    return ProccessContactlessMsdTransaction();

                case CardEntryMethods.Unknown:
                    return ResponseCodes.Failure;

                default:
                    return ResponseCodes.Failure;
            }
        }

        /// <summary>
        /// Tries the Quick Chip path first and returns when it fails or has completed. Otherwise it
        /// waits for the card read stage, sends the payment type and, for returns, sends the type
        /// and amount again. It then checks the AID, sends the amount once more and waits for the
        /// final replies, skipping device steps once the session is complete.
        /// </summary>
        protected ResponseCodes ProccessChipTransaction()
        {
            EmvTransactionInProgress = true;

            /* Steps for MSP complete QuickChip
            *  PSTI Step #2 – Sent K310 after sent 23.0S to complete QuickChip flow
            *  PSTI Step #3 – Wait for K310 response  after sent 23.0S to complete QuickChip flow
            *  PSTI Step #4 – Sent K304 after sent K310 to complete QuickChip flow
            *  PSTI Step #5 – Wait for K304 response after sent 23.0S to complete QuickChip flow
            */

            ResponseCodes retVal = this.ProcessQuickChipTransaction();
            if ((retVal != ResponseCodes.Success) || (_card.RanAsQuickChip == true))
            {
                return retVal;
            }
            // Waits only when no "33.02" reply has been stored yet.
            if (!_emvResponses.Exists(x => x.StartsWith("33.02")))
            {
                retVal = WaitForAndValidateEmvResponses(UserPromptWaitTime);
                if (retVal != ResponseCodes.Success)
                {
                    return retVal;
                }
            }

            //Send 33.04 Set Payment Type  ASCP is NA, No special case processing for special cards necessary
            retVal = SetPaymentTypeOnDevice();
            if (retVal != ResponseCodes.Success)
            {
                return retVal;
            }

            if (TransactionUtilities.IsReturnTransaction(_parameters.TransactionType))
            {
                //Resend transaction type after reaching CVM stage
                retVal = SendTransactionTypeToDevice();
                if (retVal != ResponseCodes.Success)
                {
                    return retVal;
                }

                // Resend amount after reaching CVM stage
                retVal = SendTransactionAmountToDevice();
                if (retVal != ResponseCodes.Success)
                {
                    return retVal;
                }
            }

            // Verify if AID is in allowed list for Credit Return Transactions
            retVal = IsAidAllowedForCreditTransaction();
            if (retVal != ResponseCodes.Success)
            {
                SuppressIdlePrompt = false;
                CloseEmvSession();
                BringDeviceOffline();
                return retVal;
            }

            // Each completion check stops further messages once a "33.05" or "50." reply, or the
            // completed flag, shows that the device has finished.
            if (EmvSessionIsCompleted())
            {
                return ResponseCodes.Success;
            }

            // P-65 chip + PIN requires amount is sent to device once more, before end Txn msg is received
            // Note: ISD version Id v.500 & above works fine, no response to legacy messages
            retVal = SendTransactionAmountToDevice();
            if (retVal != ResponseCodes.Success)
            {
                return retVal;
            }

            if (EmvSessionIsCompleted())
            {
                return ResponseCodes.Success;
            }

            PerformanceLogger.Logger.LogTimeStamp(TimingTags.FinishTransactionSent);

            retVal = WaitForAndValidateEmvResponses(UserPromptWaitTime);

            PerformanceLogger.Logger.LogTimeStamp(TimingTags.FinishTransactionReceived);

            return retVal;
        }

        /// <summary>
        /// Waits for replies unless a "33.05" or "33.02" is already stored. A "33.05" reply sets
        /// RanAsQuickChip; without it the card is processed as full EMV. RanAsQuickChip is cleared
        /// first so a retry does not keep a stale value.
        /// </summary>
        protected ResponseCodes ProcessQuickChipTransaction()
        {
            EmvTransactionInProgress = true;

            /* Steps for MSP complete QuickChip
            *  PSTI Step #2 – Sent K310 after sent 23.0S to complete QuickChip flow
            *  PSTI Step #3 – Wait for K310 response  after sent 23.0S to complete QuickChip flow
            *  PSTI Step #4 – Sent K304 after sent K310 to complete QuickChip flow
            *  PSTI Step #5 – Wait for K304 response after sent 23.0S to complete QuickChip flow
            */

            ResponseCodes retVal = ResponseCodes.Success;
            _card.RanAsQuickChip = false;
            if (!_emvResponses.Exists(x => x.StartsWith("33.05")))
            {
                if (!_emvResponses.Exists(x => x.StartsWith("33.02")))
                {
                    retVal = WaitForAndValidateEmvResponses(UserPromptWaitTime);
                    if (retVal != ResponseCodes.Success)
                    {
                        return retVal;
                    }
                }
            }

            if (_emvResponses.Exists(x => x.StartsWith("33.05")))
            {
                _card.RanAsQuickChip = true;

                if (_rbaTagList != null && _rbaTagList.Count > 0)
                {
                    if (_rbaTagList.ContainsKey(RbaEmvCustomTags.PinEntryRequiredFlag))
                    {
                        // A PIN-required flag of "1" only adds a timing mark and does not change
                        // the result.
                        if (Encoding.ASCII.GetString(_rbaTagList[RbaEmvCustomTags.PinEntryRequiredFlag]) == "1")
                        {
                            PerformanceLogger.Logger.LogTimeStamp(TimingTags.FinishTransactionReceived);
                        }
                    }
                }
            }

            if (EmvSessionIsCompleted())
            {
                return ResponseCodes.Success;
            }

            return retVal;
        }

        /// <summary>
        /// Parses the stored track text into _card. For debit purchases and refunds with no PIN
        /// block yet, it prompts for a PIN with the card number and the amount in pennies, such as
        /// "1250". The PIN block becomes the returned id followed by the session id.
        /// </summary>
        protected virtual ResponseCodes ProccessSwipedTransaction()
        {
            if (_card.ParseTrackData(RbaParseTrackData(_cardReadData)) != CardDataParseResult.Success)
            {
                _card.Clear();
                return ResponseCodes.Failure;
            }

            if (_parameters.TransactionType == TransactionTypes.DebitPurchase || _parameters.TransactionType == TransactionTypes.DebitRefund)
            {
                if (String.IsNullOrEmpty(_card.PinBlock))
                {
                    if (_cardEntryMethod == CardEntryMethods.FallbackSwiped)
                    {
                        // Fallback swipes pause 1.5 s before the PIN prompt.
                        Thread.Sleep(1500);
                    }
                    string idForUpdatedPinBlock;
                    string sessionIdFromPlugin;
                    ResponseCodes pinResultCode = PromptDebitPin("Please Enter Pin",
                                          SecureCardDataInternalValueUtility.GetValue(InternalDataTypeToReturn.CcNumber, _card),
                                          _amount.ToString(), out idForUpdatedPinBlock, out sessionIdFromPlugin);
                    _card.PinBlock = idForUpdatedPinBlock + sessionIdFromPlugin;
                    return pinResultCode;
                }
            }
            return ResponseCodes.Success;
        }

        private ResponseCodes ProccessManualTransaction()
        {
            return ProccessSwipedTransaction();
        }

        /// <summary>
        /// Applies every stored custom tag in dictionary order. It may run several times per
        /// transaction, and each pass overwrites the same fields.
        /// </summary>
        protected void ParseRbaTagValues()
        {
            foreach (var customTag in _rbaTagList)
            {
                ParseRbaTag(customTag.Key, customTag.Value);
            }
        }

        /// <summary>
        /// Turns one custom tag into card or session state. The tags read here need at least one
        /// byte; an empty value throws. Unknown letters or codes leave the current value unchanged.
        /// </summary>
        protected virtual void ParseRbaTag(RbaEmvCustomTags tag, byte[] value)
        {
            switch (tag)
            {
                case RbaEmvCustomTags.SignatureRequiredFlag:
                    // The signature flag compares the raw byte with 0x01. The PIN flag below
                    // compares with the character '1' instead.
                    _card.SignatureRequired = value[0] == 0x01;
                    break;

                case RbaEmvCustomTags.CardEntryMode:
                    switch ((char)value[0])
                    {
                        case 'C' :
                            _cardEntryMethod = CardEntryMethods.ChipReader;
                            break;
                        case 'D' :
                            _cardEntryMethod = CardEntryMethods.ProximityReader;
                            break;
                    }
                    break;

                case RbaEmvCustomTags.UserLanguage:
                    switch (StringUtilities.GetHexString(value))
                    {
                        case "en":
                            _card.PreferredLanguage = Languages.English;
                            break;
                        case "fr":
                            _card.PreferredLanguage = Languages.French;
                            break;
                        case "es":
                            _card.PreferredLanguage = Languages.Spanish;
                            break;
                        default:
                            break;
                    }
                    break;

                case RbaEmvCustomTags.ConfirmationResponseCode:
                    switch ((char)value[0])
                    {
                        case 'A':
                            _deviceResponse = RbaEmvConfirmationResponseCodes.Approved;
                            break;

                        case 'D':
                            _deviceResponse = RbaEmvConfirmationResponseCodes.Declined;
                            Log.LogMessage("Device Declined Transaction");
                            break;

                        case 'C':
                            _deviceResponse = RbaEmvConfirmationResponseCodes.Completed;
                            break;

                        case 'E':
                            _deviceResponse = RbaEmvConfirmationResponseCodes.ErrorOrIncomplete;
                            Log.LogMessage("Device Reported Error or Incomplete");
                            break;
                    }
                    break;

                case RbaEmvCustomTags.ErrorResponseCode:
                    // The whole tag value becomes the error code text that PromptForCardData and
                    // EmvStartTransaction compare against.
                    _errorResponseCode = new SensitiveString(value).ToString();

                    Log.LogMessage("Device error Response Code : " + _errorResponseCode);

                    break;
                case RbaEmvCustomTags.CardPaymentType:
                    switch ((char) value[0])
                    {
                        case 'A':
                            _cardTypeFound = CardTypes.Debit;
                            break;
                        case 'B':
                            _cardTypeFound = CardTypes.Credit;
                            break;
                    }
                    break;
                case RbaEmvCustomTags.PinEntrySuccessfulFlag:
                    _card.PinEntrySuccessful = value[0] == '1';
                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// Replaces the terminal capabilities tag with a fixed three-byte value. This happens only
        /// for chip or contactless reads whose DF name starts with the AID in the comment, and only
        /// when both tags are present.
        /// </summary>
        protected virtual void CheckTerminalCapabilities()
        {
            byte[] aid003TermCapabilities = {0xE0, 0xB8, 0x08};

            if (_cardEntryMethod == CardEntryMethods.ProximityReader ||
                _cardEntryMethod == CardEntryMethods.ChipReader)
            {
                // for the A0000002771010 AID the terminal capabilities reported by the device are replaced with E0B808
                if (_card.Tags.ContainsKey(EmvTags.TerminalCapabilities) &&
                    _card.Tags.ContainsKey(EmvTags.DedicatedFileName) &&
                    StringUtilities.GetHexString(_card.Tags[EmvTags.DedicatedFileName]).StartsWith(@"A0000002771010"))
                {
                    _card.Tags[EmvTags.TerminalCapabilities] = aid003TermCapabilities;
                }
            }
        }

        /// <summary>
        /// Contactless EMV replies can arrive out of order. After one unconditional wait, the
        /// method returns once "33.05" is stored, and otherwise waits for "33.02" and then "33.03"
        /// when they are still missing.
        /// </summary>
        private ResponseCodes ProccessContactlessEmvTransaction()
        {
            Log.LogDebug("ProccessContactlessEmvTransaction - Starting");
            // workaround for DUET 450, supposedly sends 33.03 before 33.02 occasionally. 
            WaitForAndValidateEmvResponses(UserPromptWaitTime);

            ResponseCodes result = ResponseCodes.Success;

            if (_emvResponses.Exists(s => s.StartsWith("33.05")))
            {
                return ResponseCodes.Success;
            }

            if (!_emvResponses.Exists(s => s.StartsWith("33.02")))
            {
                Log.LogDebug("ProccessContactlessEmvTransaction - Starting stage 1");
                result = WaitForAndValidateEmvResponses(DeviceTimeout);
                if (result != ResponseCodes.Success)
                {
                    return result;
                }
            }

            if (!_emvResponses.Exists(s => s.StartsWith("33.03")))
            {
                Log.LogDebug("ProccessContactlessEmvTransaction - Starting stage 2");
                result = WaitForAndValidateEmvResponses(DeviceTimeout);
                if (result != ResponseCodes.Success)
                {
                    return result;
                }
            }

            Log.LogDebug("ProccessContactlessEmvTransaction - Exiting");

            return result;
        }

        /// <summary>
        /// Parses the stored magstripe data into _card. Debit purchases and refunds always prompt
        /// for a PIN here, even when the card already has a PIN block.
        /// </summary>
        private ResponseCodes ProccessContactlessMsdTransaction()
        {
            if (_card.ParseTrackData(RbaParseTrackData(_cardReadData)) != CardDataParseResult.Success)
            {
                _card.Clear();
                return ResponseCodes.Failure;
            }

            if (_parameters.TransactionType == TransactionTypes.DebitPurchase || _parameters.TransactionType == TransactionTypes.DebitRefund)
            {
                string idForUpdatedPinBlock;
                string sessionIdFromPlugin;

                ResponseCodes pinResultCode = PromptDebitPin("Please Enter Pin",
                                SecureCardDataInternalValueUtility.GetValue(InternalDataTypeToReturn.CcNumber, _card),
                                _amount.ToString(),
                                out idForUpdatedPinBlock, out sessionIdFromPlugin);

                _card.PinBlock = idForUpdatedPinBlock + sessionIdFromPlugin;
                return pinResultCode;
            }
            return ResponseCodes.Success;
        }
        /// <summary>
        /// Only a plain swipe is checked; fallback swipes return false. The track text is parsed
        /// into a temporary card, and a service code starting with 2 or 6 counts as EMV: "201"
        /// gives true and "101" gives false.
        /// </summary>
        private bool CheckForEmvSerivceCode()
        {
            bool emvServiceCode = false;

            if (_cardEntryMethod != CardEntryMethods.Swiped )
            {
                return false;
            }

            SecureCardData tempCard = new SecureCardData(_card.Modulus);

            if (tempCard.ParseTrackData(RbaParseTrackData(_cardReadData)) != CardDataParseResult.Success)
            {
                tempCard.Clear();
                return false;
            }

            if (tempCard.ServiceCode.StartsWith("2") ||
                tempCard.ServiceCode.StartsWith("6"))
            {
                emvServiceCode = true;
            }

            tempCard.Clear();

            return emvServiceCode;
        }
        /// <summary>
        /// Writes the version into section 14, variable 25, without checking the write reply. It
        /// then reads the value back into the cache and fails unless it matches.
        /// </summary>
        internal ResponseCodes SetEmvCapkFileVersionOnDevice(string version)
        {
            var response = BringDeviceOffline();
            if (response != ResponseCodes.Success)
            {
                return response;
            }

            var rxBuffer = new SensitiveString();
            response = SendMessageToDeviceAndGetResponse("60.", 14 + "\u001D" + 25 + "\u001D" + version, rxBuffer, false, DeviceTimeout);
            if (response != ResponseCodes.Success)
            {
                return response;
            }

            response = GetEmvCapkFileVersionOnDevice(out capkFileVersionFromDevice);
            if (response != ResponseCodes.Success)
            {
                return response;
            }

            return capkFileVersionFromDevice != version ? ResponseCodes.Failure : response;
        }

        /// <summary>
        /// Asks for section 14, variable 25. If the first reply does not start with "61.2", it
        /// waits 100 ms for one more message.
        /// </summary>
        private ResponseCodes GetEmvCapkFileVersionOnDevice(out string version)
        {
            version = "Unknown";

            var buffer = new SensitiveString();
            ResponseCodes result = SendMessageToDeviceAndGetResponse("61.", 14 + "\u001D" + 25, buffer, false, DeviceTimeout);

            if (result != ResponseCodes.Success)
            {
                return result;
            }

            if (!buffer.StartsWith("61.2"))
            {
                bool timedOut;
                buffer = WaitForMessage(100, out timedOut);
            }

            if (!buffer.StartsWith("61.2"))
            {
                return ResponseCodes.Failure;
            }

            // Offset 10 is the length of "61.2" plus "14", a separator, "25" and a separator, so
            // the version is whatever follows that much of the reply. An empty or whitespace
            // remainder becomes "Unknown".
            version = buffer.ToString().Substring(10);

            if (string.IsNullOrWhiteSpace(version))
            {
                version = "Unknown";
            }

            return result;
        }

        /// <summary>
        /// The _parameters argument hides the field of the same name, so the cash back amount is
        /// read from the object passed in. A yes answer opens the option screen, and any positive
        /// cash back disables contactless.
        /// </summary>
        public override ResponseCodes PromptForCashBack(Languages currentLanguage, DeviceParameters _parameters, out int cashBackAmount)
        {
            StandardMethodEnter(MethodBase.GetCurrentMethod().Name);
            cashBackAmount = 0;

            try
            {
                // The result of clearing the please wait message is overwritten by the next call
                // and is never checked.
                ResponseCodes response = ClearPleaseWaitMessage();

                bool responseIsYes = false;

                response = SendCashBackYesNoPrompt(out responseIsYes);
                if (response != ResponseCodes.Success)
                {
                    return response;
                }

                if (responseIsYes)
                {
                    response = SendCashBackOptionPrompt(_parameters, currentLanguage);

                    cashBackAmount = _parameters.CashBackAmount;

                    if (cashBackAmount > 0)
                    {
                        _contactlessMode = ContactlessMode.Disable;
                    }

                    return response;
                }
                else
                {
                    return ResponseCodes.Success;
                }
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
        /// Shows the cash back question form with "24." and requires a reply starting "24.0". Enter
        /// or Y means yes, and every other key means no. A reply with no fifth character throws and
        /// returns Failure from the catch.
        /// </summary>
        public virtual ResponseCodes SendCashBackYesNoPrompt(out bool retYesNo)
        {
            retYesNo = false;

            try
            {
                StandardMethodEnter(MethodBase.GetCurrentMethod().Name);

                var message = new StringBuilder();
                var rxbuf = new SensitiveString();

                message.Append("CASHB.K3Z");
                //AMOUNT $$$.$$ ADD CASHBACK?"
                SendMessageToDeviceAndGetResponse("24.", message.ToString(), rxbuf, true, UserPromptWaitTime);

                if (!rxbuf.StartsWith("24.0"))
                {
                    return ResponseCodes.Failure;
                }

                switch (rxbuf.ToString()[4])
                {
                    case (char)0x0D:
                    case 'Y':
                        retYesNo = true;
                        break;
                    case (char)0x1B:
                    case '0':
                    case 'N':
                        retYesNo = false;
                        break;
                    default:
                        retYesNo = false;
                        break;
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
        /// Shows three amount buttons and an other button, repeating until a choice is made.
        /// Buttons 1 to 3 set CashBackAmount from their option text converted to pennies. Escape, N
        /// or "0" returns Success without setting an amount, and Other moves to SendCashBackOther.
        /// </summary>
        public virtual ResponseCodes SendCashBackOptionPrompt(
            DeviceParameters _parameters,
            Languages currentLanguage = Languages.English)
        {
            try
            {
                StandardMethodEnter(MethodBase.GetCurrentMethod().Name);
                var optionSelected = false;
                while (!optionSelected)
                {
                    var message = new StringBuilder();
                    var rxbuf = new SensitiveString();
                    message.Append("CASHBA.K3Z");

                    // The French layout puts the dollar sign after the amount and labels the
                    // fourth button AUTRE.
                    if (currentLanguage == Languages.French)
                    {
                        message.Append("\u001CBBtn1," + _parameters.CashBackOption1 + "$\u001CBBtn1,S");
                        message.Append("\u001CBBtn2," + _parameters.CashBackOption2 + "$\u001CBBtn2,S");
                        message.Append("\u001CBBtn3," + _parameters.CashBackOption3 + "$\u001CBBtn3,S");
                        message.Append("\u001CBBtn4,AUTRE\u001CBBtn4,S");
                    }
                    else
                    {
                        message.Append("\u001CBBtn1,$" + _parameters.CashBackOption1 + "\u001CBBtn1,S");
                        message.Append("\u001CBBtn2,$" + _parameters.CashBackOption2 + "\u001CBBtn2,S");
                        message.Append("\u001CBBtn3,$" + _parameters.CashBackOption3 + "\u001CBBtn3,S");
                        message.Append("\u001CBBtn4,OTHER\u001CBBtn4,S");
                    }

                    //AMOUNT $$$.$$ SELECT CASH BACK"
                    ResponseCodes response = SendMessageToDeviceAndGetResponse("24.", message.ToString(), rxbuf, true, UserPromptWaitTime);

                    if (response != ResponseCodes.Success) { return response; }

                    // The key is read before the prefix check, so a reply shorter than five
                    // characters throws and returns Failure from the catch.
                    char sel = rxbuf.ToString()[4];

                    if (!rxbuf.StartsWith("24.0"))
                    {
                        return ResponseCodes.Failure;
                    }

                    switch (sel)
                    {
                        case (char)0x1B:
                        case 'N':
                        case '0':
                            return ResponseCodes.Success;
                    }

                    if (rxbuf.StartsWith("24.01"))
                    {
                        optionSelected = true;
                        _parameters.CashBackAmount = StringUtilities.StringAmountToPennies(_parameters.CashBackOption1);
                    }
                    else if (rxbuf.StartsWith("24.02"))
                    {
                        optionSelected = true;
                        _parameters.CashBackAmount = StringUtilities.StringAmountToPennies(_parameters.CashBackOption2);
                    }
                    else if (rxbuf.StartsWith("24.03"))
                    {
                        optionSelected = true;
                        _parameters.CashBackAmount = StringUtilities.StringAmountToPennies(_parameters.CashBackOption3);
                    }
                    else
                    {
                        //check the return code
                        var checkResponse = SendCashBackOther(_parameters, currentLanguage);
                        // A cancel on the other-amount screen shows the buttons again instead of
                        // leaving.
                        if (checkResponse == ResponseCodes.Cancelled)
                        {
                            optionSelected = false;
                        }
                        else if (checkResponse != ResponseCodes.Success)
                        {
                            return checkResponse;
                        }
                        else
                        {
                            optionSelected = true;
                        }
                    }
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
        /// Prompts for a typed cash back amount until one within the limit is entered. "21.1"
        /// cancels and any reply other than "21.0" fails. Everything from the fifth character on is
        /// read as the whole-number amount.
        /// </summary>
        public virtual ResponseCodes SendCashBackOther(DeviceParameters _parameters, Languages currentLanguage)
        {
            try
            {
                StandardMethodEnter(MethodBase.GetCurrentMethod().Name);

                var response = ResponseCodes.Success;

                // set variable with an empty field before the prompt
                SetVariable(RbaVariable.CashBackOtherMessage, "");

                var valueSelected = false;
                SensitiveString rxbuf;
                while (!valueSelected)
                {
                    response = ShowCashBackOtherPrompt(out rxbuf);
                    if (response != ResponseCodes.Success) { return response; }

                    if (rxbuf.StartsWith("21.1"))
                    {
                        return ResponseCodes.Cancelled;
                    }
                    //check response
                    if (!rxbuf.StartsWith("21.0"))
                    {
                        return ResponseCodes.Failure;
                    }

                    // parse the amount
                    int amount = 0;

                    if (rxbuf.Length >= 5)
                    {
                        // A value that does not parse leaves amount at 0, which passes the limit
                        // check.
                        int.TryParse(rxbuf.Substring(4, rxbuf.Length - 4).ToString(), out amount);
                    }

                    // check limit
                    int cashBackLimit;
                    // A limit that does not parse becomes 0, so any positive amount is over it.
                    // For example, with limit "40", typing 60 shows the limit message and prompts
                    // again, while 20 is accepted.
                    int.TryParse(_parameters.CashBackLimit, out cashBackLimit);
                    if (amount > cashBackLimit)
                    {
                        // exceeded limit --> user error or cancel
                        valueSelected = false;

                        SetVariable(RbaVariable.CashBackOtherMessage,
                            MessageUtilities.GetGenericMessage(Messages.CashbackLimitExceeded, currentLanguage));

                        response = ResponseCodes.Failure;
                    }
                    else
                    {
                        valueSelected = true;
                        // The accepted whole number is turned into text and converted to pennies
                        // for CashBackAmount.
                        _parameters.CashBackAmount = StringUtilities.StringAmountToPennies(amount.ToString());
                        response = ResponseCodes.Success;
                    }
                }
                return response;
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
        /// Sends the other-amount form with a fixed "21." prefix and two FS characters, waiting up
        /// to UserPromptWaitTime.
        /// </summary>
        internal virtual ResponseCodes ShowCashBackOtherPrompt(out SensitiveString deviceResponse)
        {
            deviceResponse = new SensitiveString();
            // "CASHBO.K3Z<FS>"
            const string screenMessage = "CASHBO.K3Z";
            return SendMessageToDeviceAndGetResponse(
                "21.0000516" + (char)ControlCodeUtilities.FS + (char)ControlCodeUtilities.FS,
                screenMessage,
                deviceResponse,
                true,
                UserPromptWaitTime);
        }

        /// <summary>
        /// Sends a string message to the device.  This string is appended with STX and ETX.
        /// </summary>
        /// <param name="prefix">This is the message type prefix that needs to be included with message.</param>
        /// <param name="message"></param>
        /// <param name="timeout"></param>
        /// <returns>Success or Failure.</returns>
        protected ResponseCodes SendMessageToDeviceAndGetEmvResponses(string prefix, string message, int timeout = 5000)
        {
            var textToSend = new StringBuilder();

            textToSend.Append((char)ControlCodeUtilities.STX);
            textToSend.Append(prefix);
            textToSend.Append(message);
            textToSend.Append((char)ControlCodeUtilities.ETX);

            if (!SendMessageToDevice(textToSend.ToString()))
            {
                return ResponseCodes.Failure;
            }

            return WaitForEmvResponses(timeout);
        }

        /// <summary>
        /// Reads one message and sorts it. A "50." reply yields the serial and sequence numbers,
        /// and card removed messages are stored. A "33." reply is stored and, unless its tenth
        /// character is "0", the method keeps storing messages until one has "3" there.
        /// </summary>
        internal virtual ResponseCodes WaitForEmvResponses(int timeout = 5000)
        {
            SensitiveString responseBuffer;
            bool isTimeout;
            responseBuffer = WaitForMessage(timeout, out isTimeout);
            if (isTimeout)
            {
                return ResponseCodes.TimeOut;
            }

            if (SensitiveString.IsNullOrEmpty(responseBuffer))
            {
                return ResponseCodes.Failure;
            }

            if (responseBuffer.StartsWith("50."))
            {
                /*
                 * Strip off the values because we will set it when necessary.
                 *      50.AABBBBMMMMDDDDCCccccccc...\0
                 *      AA = Prompt Type  (value is 00)
                 *      BBBB = Tx Number Sequence
                 *      MMMM = Section Number (00 final msg frame)
                 *      DDDD = Frame Number (00 final msg frame)
                 *      CC = Delimiter \0 
                 *      iiiii...... = Message (0 for finalize)
                 */

                // This is an end of transaction Completion response message from the Device.

                // Store POS ID for future use in Complete Tx msg
                var index = responseBuffer.IndexOf('@');
                // Both values are taken from fixed offsets before the '@'. With '@' at index 20,
                // the sequence is characters 16 to 19 and the serial is characters 7 to 14.
                _devicePosSequenceNumber = responseBuffer.Substring(index - 4, 4).ToString();
                _deviceSerialNumber = responseBuffer.Substring(index - 13, 8).ToString();
                return ResponseCodes.Success;
            }

            //Check 3 step process for swipe in case this is a pair able contactless transaction in which all 3 responses will be required.
            if (responseBuffer.Length == 0 || responseBuffer.StartsWith("10."))
            {
                // A "10." reply is reported as Cancelled.
                return ResponseCodes.Cancelled;
            }

            if (responseBuffer.Contains(CardRemovedStringA) || responseBuffer.Contains(CardRemovedStringB))
            {
                _emvResponses.Add(responseBuffer);
                return ResponseCodes.Success;
            }

            // Anything else that is not a "33." message is rejected and not stored.
            if (!responseBuffer.StartsWith("33."))
            {
                return ResponseCodes.Failure;
            }

            _emvResponses.Add(responseBuffer);

            if (responseBuffer.Substring(9, 1).ToString() == "0")
            {
                return ResponseCodes.Success;
            }

            SensitiveString rxbuf;
            rxbuf = WaitForMessage(DeviceTimeout, out isTimeout);

            if (SensitiveString.IsNullOrEmpty(rxbuf))
            {
                return ResponseCodes.Failure;
            }

            _emvResponses.Add(rxbuf);

            // The loop ends only on a "3" in the tenth character or an empty read, which returns
            // Failure. Each read waits up to DeviceTimeout.
            while (rxbuf.Substring(9, 1).ToString() != "3")
            {
                rxbuf = WaitForMessage(DeviceTimeout, out isTimeout);

                if (SensitiveString.IsNullOrEmpty(rxbuf))
                {
                    return ResponseCodes.Failure;
                }

                _emvResponses.Add(rxbuf);
            }

            return ResponseCodes.Success;
        }

        /// <summary>
        /// The checks run in order. A removed status sets Removed and returns Cancelled, and an
        /// inserted status sets Inserted. Taps and the listed "33" sub-codes succeed, "33.05" and
        /// "50." also mark the session completed, and every other message, including unlisted "33"
        /// codes, fails.
        /// </summary>
        internal virtual ResponseCodes ValidateEmvMessage(SensitiveString message)
        {
            if (SensitiveString.IsNullOrWhitespace(message))
            {
                return ResponseCodes.Failure;
            }

            if (IsCardRemovedMessage(message))
            {
                _cardStatus = RbaCardStatus.Removed;
                return ResponseCodes.Cancelled;
            }

            if (IsCardInsertedMessage(message))
            {
                _cardStatus = RbaCardStatus.Inserted;
                return ResponseCodes.Success;
            }

            if (IsCardTappedMessage(message))
            {
                return ResponseCodes.Success;
            }

            if (message.StartsWith("33.00"))
            {
                return ResponseCodes.Success;
            }

            if (message.StartsWith("33.01"))
            {
                return ResponseCodes.Success;
            }

            if (message.StartsWith("33.10"))
            {
                return ResponseCodes.Success;
            }

            if (message.StartsWith("33.02"))
            {
                return ResponseCodes.Success;
            }

            if (message.StartsWith("33.03"))
            {
                return ResponseCodes.Success;
            }

            if (message.StartsWith("33.04"))
            {
                return ResponseCodes.Success;
            }

            if (message.StartsWith("33.05"))
            {
                _emvProcessCompleted = true;
                return ResponseCodes.Success;
            }

            if (message.StartsWith("33.07"))
            {
                return ResponseCodes.Success;
            }

            if (message.StartsWith("33.09"))
            {
                return ResponseCodes.Success;
            }
            if (message.StartsWith("50."))
            {
                _emvProcessCompleted = true;
                return ResponseCodes.Success;
            }
            return ResponseCodes.Failure;
        }

        /// <summary>
        /// Waits once, then validates every stored response, not only the new ones. A stored
        /// removed message therefore makes every later call return Cancelled.
        /// </summary>
        protected ResponseCodes WaitForAndValidateEmvResponses(int timeout = 5000)
        {
            ResponseCodes retVal = WaitForEmvResponses(UserPromptWaitTime);

            if (retVal != ResponseCodes.Success)
            {
                return retVal;
            }

            foreach (var response in _emvResponses)
            {
                retVal = ValidateEmvMessage(response);

                if (retVal != ResponseCodes.Success)
                {
                    return retVal;
                }
            }

            return retVal;
        }

        /// <summary>
        /// Maps the transaction type to a device code: purchases "01", voids "02", refunds "03",
        /// and any other type "01". The code is sent with "14.".
        /// </summary>
        protected ResponseCodes SendTransactionTypeToDevice()
        {
            PerformanceLogger.Logger.LogTimeStamp(TimingTags.PpdRbaSetTransactionType);

            string txType;
            switch (_parameters.TransactionType)
            {
                case TransactionTypes.DebitPurchase:
                    txType = "01";
                    break;
                case TransactionTypes.DebitVoid:
                    txType = "02";
                    break;
                case TransactionTypes.DebitRefund:
                    txType = "03";
                    break;
                case TransactionTypes.CreditPurchase:
                    txType = "01";
                    break;
                case TransactionTypes.CreditRefund:
                    txType = "03";
                    break;
                case TransactionTypes.CreditVoid:
                    txType = "02";
                    break;
                case TransactionTypes.DebitPurchaseVoid:
                    txType = "02";
                    break;
                case TransactionTypes.DebitRefundVoid:
                    txType = "02";
                    break;
                default:
                    txType = "01";
                    break;
            }

            return SendMessageToDevice("14.", txType);
        }

        /// <summary>
        /// Stores the total as a two-decimal string for receipts, such as 1250 becoming 12.50. With
        /// cash back it sends the purchase and cash back parts separately: _amount 2500 with cash
        /// back 500 sends "2000" GS "500". A zero total without cash back is sent empty when
        /// suppression is on.
        /// </summary>
        protected virtual ResponseCodes SendTransactionAmountToDevice(bool SupressZeroAmount=true)
        {
            PerformanceLogger.Logger.LogTimeStamp(TimingTags.PpdRbaSetAmount);

            var amtStr = StringUtilities.PenniesToAmountString(_amount, null, "F2");

            //set the total transaction amount for receipt printing
            SetVariable(RbaVariable.TotalTransactionAmount, amtStr);

            if (_parameters != null && _parameters.CashBackAmount > 0)
            {
                var actualTransactionAmount = (_amount - _parameters.CashBackAmount).ToString(CultureInfo.InvariantCulture);
                var cashBackAmount = _parameters.CashBackAmount.ToString(CultureInfo.InvariantCulture);
                return SendMessageToDevice("13.", actualTransactionAmount + (char)ControlCodeUtilities.GS + cashBackAmount);
            }

            if (_amount == 0 & SupressZeroAmount) { return SendMessageToDevice("13.", ""); }

            return SendMessageToDevice("13.", _amount.ToString(CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Sends the given amount as whole pennies with no cash back split and does not touch
        /// _amount.
        /// </summary>
        protected virtual ResponseCodes SendTransactionAmountToDevice(int amount)
        {
            PerformanceLogger.Logger.LogTimeStamp(TimingTags.PpdRbaSetAmount);

            //set the total transaction amount for receipt printing
            SetVariable(
                RbaVariable.TotalTransactionAmount,
                StringUtilities.PenniesToAmountString(amount, null, "F2"));

            return SendMessageToDevice("13.", amount.ToString(CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Approves every AID here. The start flow calls it before processing.
        /// </summary>
        protected virtual ResponseCodes IsAidAllowedForCreditTransaction()
        {
            return ResponseCodes.Success;
        }

        /// <summary>
        /// Sends "04." with "0", a payment type ("B" for credit, "A" otherwise) and the amount
        /// padded to at least three digits. For example, 5 pennies on credit becomes "04.0B005". It
        /// does nothing when the session has already completed.
        /// </summary>
        protected ResponseCodes SetPaymentTypeOnDevice()
        {
            PerformanceLogger.Logger.LogTimeStamp(TimingTags.PpdRbaSetPaymentType);
            string paymentType = "A";
            string amount = _amount.ToString(CultureInfo.InvariantCulture);

            if (TransactionUtilities.IsCreditTransaction(_parameters.TransactionType))
            {
                paymentType = "B";
            }

            if (amount.Length < 3)
            {
                amount = amount.PadLeft(3, '0');
            }

            var rxbuf = new SensitiveString();
            if (EmvSessionIsCompleted()) { return ResponseCodes.Success; }

            ResponseCodes result = SendMessageToDeviceAndGetResponse("04.", "0" + paymentType + amount, rxbuf, false, DeviceTimeout);

            // On a timeout the method waits for the card to be removed and goes offline before
            // failing, so no card is left in a device that has stopped answering.
            if (result == ResponseCodes.TimeOut)
            {
                //Leaving the card in the device can cause device to go unresponsive.  
                //Clear device state by ejecting card 
                WaitForCardRemoval();
                BringDeviceOffline();

                return ResponseCodes.Failure;
            }

            // A status or online message that arrives first is skipped by reading the next
            // message.
            if (rxbuf.StartsWith("09") || rxbuf.StartsWith("01"))
            {
                bool isTimeout;
                rxbuf = WaitForMessage(DeviceTimeout, out isTimeout);
            }

            // A valid EMV message is stored and counts as success. Otherwise only an "04." reply
            // passes, with the original send result.
            if (ValidateEmvMessage(rxbuf) == ResponseCodes.Success)
            {
                _emvResponses.Add(rxbuf);
                return ResponseCodes.Success;
            }

            if (!rxbuf.StartsWith("04."))
            {
                return ResponseCodes.Failure;
            }
        
            return result;
        }

        /// <summary>
        /// Non-refunds always take the EMV path. For refunds, chip cards only show the host
        /// decision with a remove card prompt for 1 s, contactless cards use the EMV path, and any
        /// other entry method returns Failure.
        /// </summary>
        internal virtual ResponseCodes SendProcessorResponseToDevice(UsEmvProcessorResponse processorResponse)
        {
            TransactionTypes type = _parameters.TransactionType;

            if (type != TransactionTypes.CreditRefund)
            {
                return SendProcessorResponseToDeviceEmv(processorResponse);
            }

            ResponseCodes response = ResponseCodes.Failure;

            switch (_cardEntryMethod)
            {
                case CardEntryMethods.ChipReader:
                    ShowMessage(MessageUtilities.GetGenericMessage(processorResponse.Decision == HostDecision.Approved ? Messages.Approved : Messages.Declined) + " " + MessageUtilities.GetGenericMessage(Messages.RemoveCard));
                    SpinWait(1000);
                    response = ResponseCodes.Success;
                    break;

                case CardEntryMethods.ProximityReader:
                    response = SendProcessorResponseToDeviceEmv(processorResponse);
                    break;
            }

            return response;
        }

        /// <summary>
        /// Builds TLV text from the response tags and adds custom tag D1004 with a0 for a failed
        /// host connection or a1 otherwise. It sends this as "33.04.0000" and returns Success
        /// whatever the device replies, unless the session is already complete.
        /// </summary>
        internal ResponseCodes SendProcessorResponseToDeviceEmv(UsEmvProcessorResponse processorResponse)
        {
            if (processorResponse == null)
            {
                return ResponseCodes.Failure;
            }

            if (EmvSessionIsCompleted()) { return ResponseCodes.Success; }

            string response = RbaUtility.GenerateRbaTagLengthValueString(processorResponse.Tags);

            if (processorResponse.Decision == HostDecision.FailedToConnect)
            {
                response += "D1004:01:a0";
            }
            else
            {
                response += "D1004:01:a1";
            }

            SendMessageToDeviceAndGetEmvResponses(
                "33.",
                "04.0000" + (char)ControlCodeUtilities.FS + response,
                DeviceTimeout);

            return ResponseCodes.Success;
        }

        /// <summary>
        /// Builds a "50." reply: serial, "0", sequence, AP or NO, the approval code from
        /// _processorResponse, the local date as yyMMdd, a three-digit code and FS. It returns
        /// TimeOut only when both the send-and-wait and a second wait return Failure.
        /// </summary>
        private ResponseCodes SendProcessorResponseToDeviceLegacy(UsEmvProcessorResponse processorResponse)
        {
            if (processorResponse == null)
            {
                return ResponseCodes.Failure;
            }

            string decision;
            string ifxnCode;

            switch (processorResponse.Decision)
            {
                case HostDecision.Approved:
                    decision = "AP";
                    ifxnCode = "315";
                    break;
                default:
                    decision = "NO";
                    ifxnCode = "301";
                    break;
            }

            var authCode = _processorResponse.ApprovalCode;
            var date = DateTime.Now.ToString("yyMMdd");
            var message = _deviceSerialNumber + "0" + _devicePosSequenceNumber +
                          decision + authCode + date +
                          ifxnCode +
                          (char)ControlCodeUtilities.FS
                ;

            if (SendMessageToDeviceAndGetEmvResponses("50.", message, DeviceTimeout) == ResponseCodes.Failure &&
                WaitForEmvResponses(UserPromptWaitTime) == ResponseCodes.Failure)
            {
                return ResponseCodes.TimeOut;
            }

            _emvProcessCompleted = true;
            return ResponseCodes.Success;
        }

        /// <summary>
        /// Sends "10." up to 20 times, each followed by a wait of up to DeviceTimeout, until the
        /// session shows as completed. Forced closes send one extra "10." first.
        /// EmvTransactionInProgress is cleared even if the device never confirms completion.
        /// </summary>
        private ResponseCodes CloseEmvSession(bool force = false)
        {
            PerformanceLogger.Logger.LogTimeStamp(TimingTags.PpdRbaCloseEMVSessionStart);

            if (EmvTransactionInProgress | force)
            {
                //when booting the device, the message will not be received if we don't write the message twice
                if (force)
                {
                    SendMessageToDevice("10.", "");
                    WaitForEmvResponses(DeviceTimeout);
                    CrossPlatformUtilities.ApplicationDoEvents();
                }

                var count = 0;
                const int maxCount = 20;
                while (!EmvSessionIsCompleted() && count < maxCount)
                {
                    SendMessageToDevice("10.", "");
                    WaitForEmvResponses(DeviceTimeout);
                    CrossPlatformUtilities.ApplicationDoEvents();
                    count++;
                }

                EmvTransactionInProgress = false;
            }

            PerformanceLogger.Logger.LogTimeStamp(TimingTags.PpdRbaCloseEMVSessionComplete);

            return ResponseCodes.Success;
        }

        /// <summary>
        /// Returns at once for Removed. For Unkown it sends "00.0000", and any reply before the
        /// timeout counts as removed. Otherwise it polls the insert status and device status until
        /// the card is out, and Idle, Offline, Advertising or a slide/insert/tap screen also ends
        /// the wait.
        /// </summary>
        internal virtual ResponseCodes WaitForCardRemoval(bool forceErrorBeep = false)
        {
            if (_cardStatus == RbaCardStatus.Removed)
            {
                return ResponseCodes.Success;
            }

            // need to get the status of the card
            if (_cardStatus == RbaCardStatus.Unkown)
            {
                SendMessageToDevice("00.", "0000");
                bool timeOut;
                WaitForMessage(DeviceTimeout, out timeOut);

                if (!timeOut)
                {
                    return ResponseCodes.Success;
                }
            }

            const int errorBuzzingfrequency1 = 10;
            var count = 0;

            PerformanceLogger.Logger.LogTimeStamp(TimingTags.CardRemovalStart);

            Log.LogStatus("Wait For Card Removal Start");

            try
            {
                TransactionStateUpdate?.Invoke(TransactionSessionStates.PromptingForCardRemoval);

                while (!CardRemovedMessageWasReceived())
                {
                    RbaStatus rbaStatus;
                    string displayText;
                    // When the status query fails after the card is already out, queued messages
                    // are drained one second at a time until an empty read. Valid EMV messages
                    // among them are stored.
                    if ((GetStatus(out rbaStatus, out displayText) == ResponseCodes.Failure))
                    {
                        if (CardRemovedMessageWasReceived())
                        {
                            // Command didn't work, this is because we already got the message indicating the card was removed.  We can read the chip card status to see this, but it gives us the card removed message, so we need to clear the buffer of the message
                            SensitiveString buffer;
                            do
                            {
                                bool isTimeout;
                                buffer = WaitForMessage(1000, out isTimeout);
                                if (ValidateEmvMessage(buffer) == ResponseCodes.Success)
                                {
                                    _emvResponses.Add(buffer);
                                }
                            } while (!SensitiveString.IsNullOrWhitespace(buffer));
                        }

                    }
                    switch (rbaStatus)
                    {
                        case RbaStatus.SlideInsertTapCard:
                        case RbaStatus.Idle:
                        case RbaStatus.Offline:
                        case RbaStatus.Advertising:
                            // These statuses end the wait without setting _cardStatus to Removed.
                            return ResponseCodes.Success;
                    }

                    WaitForEmvResponses(100);

                    if (forceErrorBeep)
                    {
                        // The count starts at 0, so the beep sounds on the first pass and then on
                        // every tenth pass.
                        if ((count % errorBuzzingfrequency1) == 0)
                        {
                            ErrorBeep();
                            count = 0;
                        }
                        count++;
                    }
                }

                TransactionStateUpdate?.Invoke(TransactionSessionStates.PromptingForCard);

                _cardStatus = RbaCardStatus.Removed;

                return ResponseCodes.Success;
            }
            finally
            {
                Log.LogStatus("Wait For Card Removal Complete");
                PerformanceLogger.Logger.LogTimeStamp(TimingTags.CardRemovalComplete);
            }
        }

        /// <summary>
        /// Asks for the file with "63." and the upper-cased name. On a "63.0" reply, the last FS
        /// field is left-padded to eight digits and read as hex: "1A2B" becomes "00001A2B", which
        /// is 6699. Any other reply gives false and 0.
        /// </summary>
        private bool CheckForFileOnDevice(string fileName, out UInt32 crcValue)
        {
            var rxbuf = new SensitiveString();

            var response = SendMessageToDeviceAndGetResponse("63.", fileName.ToUpper() + (char)ControlCodeUtilities.FS, rxbuf, false, DeviceTimeout);

            string testStr = rxbuf.ToString();
            if (testStr.StartsWith("63.0"))
            {
                string[] split = testStr.Split(((char)ControlCodeUtilities.FS));
                string crc = split[split.Length - 1].PadLeft(8, '0');
                crcValue = UInt32.Parse(crc, System.Globalization.NumberStyles.HexNumber);

                return true;
            }
            else
            {
                crcValue = 0;
                return false;
            }
        }

        /// <summary>
        /// Reads a device variable and drops the first 11 characters of the reply. The Track 2
        /// method below does the same with another variable.
        /// </summary>
        protected SensitiveString GetMaskedTrack1Data()
        {
            var retBuf = new SensitiveString();

            SendMessageToDeviceAndGetResponse("29.00", "000406", retBuf, false, DeviceTimeout);
            retBuf = retBuf.Substring(11);

            return retBuf;
        }

        protected SensitiveString GetMaskedTrack2Data()
        {
            var retBuf = new SensitiveString();

            SendMessageToDeviceAndGetResponse("29.00", "000407", retBuf, false, DeviceTimeout);
            retBuf = retBuf.Substring(11);

            return retBuf;
        }

        private void RemoveCard()
        {
            DisplayFormWithCustomText(RbaForms.CustomLogo, "REMOVE CARD");
            SendMessageToDevice("10.", "");
        }

        /// <summary>
        /// Sends "11." and stores the reply when it is a valid EMV message. "00.0000" means
        /// Offline. Otherwise the two digits after "11." are cast to RbaStatus and the rest becomes
        /// the display text.
        /// </summary>
        internal override ResponseCodes GetStatus(out RbaStatus status, out string displayText)
        {
            status = RbaStatus.ErrorGettingStatus;
            displayText = string.Empty;

            SensitiveString rxbuf;

            ResponseCodes response = SendMessageToDevice("11.", "");
            if (response != ResponseCodes.Success) { return response; }

            bool timeOut;
            rxbuf = WaitForMessage(DeviceTimeout, out timeOut);
            if (ValidateEmvMessage(rxbuf) != ResponseCodes.Failure)
            {
                _emvResponses.Add(rxbuf);
            }

            if (timeOut) { return ResponseCodes.TimeOut; }

            if (SensitiveString.IsNullOrWhitespace(rxbuf))
            {
                return ResponseCodes.Failure;
            }

            if (rxbuf.StartsWith("00.0000"))
            {
                status = RbaStatus.Offline;
                displayText = "Offline";
                return ResponseCodes.Success;
            }

            if (!rxbuf.StartsWith("11."))
            {
                return ResponseCodes.Failure;
            }

            int statusCode;
            if (!int.TryParse(rxbuf.Substring(3, 2).ToString(), out statusCode))
            {
                return ResponseCodes.Failure;
            }

            status = (RbaStatus)statusCode;
            displayText = rxbuf.Substring(5).ToString();

            return ResponseCodes.Success;
        }

        /// <summary>
        /// True once the completed flag is set or any stored response starts with "33.05" or "50.".
        /// </summary>
        protected bool EmvSessionIsCompleted()
        {
            return _emvProcessCompleted || _emvResponses.Exists(s => s.StartsWith("33.05")) || _emvResponses.Exists(s => s.StartsWith("50."));
        }

        /// <summary>
        /// Shows the text and beeps three times 500 ms apart. It then sets the logo header to
        /// "PLEASE WAIT" while the idle prompt is suppressed, and to the formatted idle message
        /// otherwise.
        /// </summary>
        internal virtual void PromptError(string message)
        {
            DisplayText(message);
            ErrorBeep();
            SpinWait(500);
            ErrorBeep();
            SpinWait(500);
            ErrorBeep();
            SetVariable(RbaVariable.CustomLogoHeaderText, SuppressIdlePrompt ? "PLEASE WAIT" : FormatIdleMessage(DefaultMessageToDisplay));
        }

        /// <summary>
        /// Sends "33.10.0000" FS "T" FS with the tag name and FS. A "33.10" reply longer than 12
        /// characters returns what follows the first 12, and any other reply returns empty.
        /// </summary>
        private SensitiveString GetEmvTagData(string tagName)
        {
            var rxBuffer = new SensitiveString();
            SendMessageToDeviceAndGetResponse("33.10." + "0000" + (char)ControlCodeUtilities.FS + "T" +
                                              (char)ControlCodeUtilities.FS, tagName + (char)ControlCodeUtilities.FS,
                rxBuffer, false, DeviceTimeout);

            if (rxBuffer.StartsWith("33.10") && rxBuffer.Length > 12)
            {
                return rxBuffer.Substring(12);
            }

            return new SensitiveString();
        }

        private string GetEmvTagData(EmvTags requestedTag)
        {
            // Standard tags are requested as "T" plus the tag name and returned as printable text,
            // or empty when the reply lacks the tag.
            var responseString = GetEmvTagData(@"T" + EmvUtilities.GetNameFromTag(requestedTag));
            var tagList = new Dictionary<EmvTags, byte[]>();
            var customTagList = new Dictionary<RbaEmvCustomTags, byte[]>();
            RbaUtility.ParseDataForTagsAndValues(responseString, tagList, customTagList);

            if (tagList.ContainsKey(requestedTag))
            {
                return EmvUtilities.GetPrintableValue(requestedTag, tagList[requestedTag]);
            }

            return string.Empty;
        }

        private string GetEmvTagData(RbaEmvCustomTags requestedTag)
        {
            // Custom tags are requested as "D" plus the enum's hex value without its first four
            // digits. For a 32-bit enum, 0x00002A10 would be requested as D2A10.
            var responseString = GetEmvTagData(@"D" + requestedTag.ToString("X").Substring(4));
            var tagList = new Dictionary<EmvTags, byte[]>();
            var customTagList = new Dictionary<RbaEmvCustomTags, byte[]>();

            if (SensitiveString.IsNullOrWhitespace(responseString))
            {
                return string.Empty;
            }

            RbaUtility.ParseDataForTagsAndValues(responseString, tagList, customTagList);

            if (customTagList.ContainsKey(requestedTag))
            {
                return new SensitiveString(customTagList[requestedTag]).ToString();
            }

            return string.Empty;
        }

        /// <summary>
        /// True only when the device returns the ASCII text "1" for the PIN entry successful tag.
        /// </summary>
        private bool CheckOfflinePinEntryStatus()
        {
            return GetEmvTagData(RbaEmvCustomTags.PinEntrySuccessfulFlag) == "1";
        }

        //do not call this function, the device should not be prompting for PIN
        private ResponseCodes SetCvmForTransaction()
        {
            // Uses a local standard tag list but writes custom tags into the shared _rbaTagList.
            // It needs a DF name and sends the AID and the chosen terminal capabilities with
            // "33.07.0000".
            var emvTagList = new Dictionary<EmvTags, byte[]>();

            foreach (var response in _emvResponses)
            {
                if (!RbaUtility.ParseDataForTagsAndValues(response, emvTagList, _rbaTagList))
                {
                    return ResponseCodes.Failure;
                }
            }

            if (!emvTagList.ContainsKey(EmvTags.DedicatedFileName))
            {
                return ResponseCodes.Failure;
            }

            string dfnString = EmvUtilities.GetPrintableValue(EmvTags.DedicatedFileName,
                emvTagList[EmvTags.DedicatedFileName]);
            int dfnLength = emvTagList[EmvTags.DedicatedFileName].Length;
            string terminalCapabilities = GetTerminalCapabilitiesForAid(dfnString);

            string data = "\u001CT84:" + dfnLength.ToString("X2") + ":h" + dfnString +
                           "\u001CT9F33:03:h" + terminalCapabilities + "\u001C";
            return SendMessageToDevice("33.07." + "0000", data);
        }

        //do not call this function, there is no logic like this on the customer facing device configuration
        private static string GetTerminalCapabilitiesForAid(string aid)
        {
            // Returns one of two fixed capability strings, chosen by whether the AID starts with
            // A00000002501.
            if (aid.StartsWith("A00000002501"))
            {
                return "E0B8C8";
            }

            return "E0F8C8";
        }

        //whether or not device prompts for PIN and on which card are based on 908 evaluation
        //in the future this should use the device capabilities and the tags.  pinpad experts
        //might want to do some variable handling here as well.  This is used to decide whether or
        //not to apply the decisin to the card object by reading the tags.
        private bool PinEntryStatusRequired()
        {
            if (!_card.Tags.ContainsKey(EmvTags.DedicatedFileName))
            {
                return false;
            }

            if (EmvUtilities.GetPrintableValue(EmvTags.DedicatedFileName,
                _card.Tags[EmvTags.DedicatedFileName]).StartsWith(@"A00000002501"))
            {
                return true
                    ;
            }

            return false;
        }

        /// <summary>
        /// Returns an empty Success when the session has already completed. Otherwise it waits for
        /// one reply and sorts it: timeouts, PC cancels and "23.2" cancels first, then "23.0" and
        /// "23.R" successes and a bare "10." cancel. Read errors are mapped to a swipe, tap or chip
        /// error result, and other messages are stored and checked.
        /// </summary>
        protected virtual ResponseCodes WaitForCardReadResponse(out SensitiveString response, int timeout = 5000)
        {
            if (EmvSessionIsCompleted())
            {
                response = new SensitiveString();
                return ResponseCodes.Success;
            }

            bool isTimeout;
            response = WaitForMessage(timeout, out isTimeout, true);

            if (isTimeout)
            {
                return ResponseCodes.TimeOut;
            }
            if (PcCancelled())
            {
                return ResponseCodes.PcCancelled;
            }

            if (IsCardReadCanceledMessage(response))
            {
                return ResponseCodes.Cancelled;
            }

            if (SensitiveString.IsNullOrWhitespace(response))
            {
                return ResponseCodes.Failure;
            }

            if (response.StartsWith("23.0"))
            {
                //23.00&SW=<MS...(ext data)>
                return ResponseCodes.Success;
            }

            if (response.StartsWith("23.R"))
            {
                // 23.R= Integrated prog window key tapped  K312: PLEASE TAP CARD is showing
                // DO NOTHING...  This is an error message that the current process cannot handle (affects Start_Transaction)
                return ResponseCodes.Success;
            }

            if (response.StartsWith("10.") && (response.ToString() == "10."))
            {
                return ResponseCodes.Cancelled;
            }

            // After a tap or insert notice, a "23" message arriving within 250 ms replaces the
            // reply.
            if (IsCardTappedMessage(response) || IsCardInsertedMessage(response))
            {
                bool timedOut;
                SensitiveString rxBuffer = WaitForMessage(250, out timedOut);

                if (!SensitiveString.IsNullOrWhitespace(rxBuffer) &&
                    rxBuffer.StartsWith("23")) //03-25-2016 fix for buffer overrun in K3 02.03.16
                {
                    response.Clear();
                    response.Append(rxBuffer);
                }
            }

            // Error kinds come from letters anywhere in the reply, before and after the 250 ms
            // follow-up read. "09.990200P" has no S, C or M, so it goes to the removal wait and
            // ErrorReadingChip.
            if (IsCardErrorMessage(response))
            {
                var chipError = response.Contains("S");
                var contactlessError = response.Contains("C");
                var magstripeError = response.Contains("M");

                bool timedOut;
                SensitiveString rxBuffer = WaitForMessage(250, out timedOut);

                if (!SensitiveString.IsNullOrWhitespace(rxBuffer) &&
                    rxBuffer.StartsWith("23")) //03-25-2016 fix for buffer overrun in K3 02.03.16
                {
                    response.Clear();
                    response.Append(rxBuffer);
                }

                if (response.Contains("S"))
                {
                    chipError = true;
                }

                if (response.Contains("C"))
                {
                    contactlessError = true;
                }

                if (response.Contains("M"))
                {
                    magstripeError = true;
                }

                // A magstripe error wins over the other kinds. A chip error shows the remove card
                // prompt but still lets a contactless error return ErrorReadingTap.
                if (magstripeError)
                {
                    _cardStatus = RbaCardStatus.Removed;
                    return ResponseCodes.ErrorReadingSwipe;
                }
                if (chipError)
                {
                    _cardStatus = RbaCardStatus.Inserted;
                    ShowMessage(Messages.RemoveCard);
                    SetVariable(RbaVariable.CardSwipePromptLine1, "REMOVE CARD");
                    SetVariable(RbaVariable.CardSwipePromptLine2, "   ");
                }
                if (contactlessError)
                {
                    _cardStatus = RbaCardStatus.Removed;
                    return ResponseCodes.ErrorReadingTap;
                }

                WaitForCardRemoval(true);
                return ResponseCodes.ErrorReadingChip;
            }

            // A valid EMV message is stored and succeeds. A removed message, which validates as
            // Cancelled, is stored and then handled as a chip read problem.
            if (ValidateEmvMessage(response) == ResponseCodes.Success)
            {
                _emvResponses.Add(response);
                return ResponseCodes.Success;
            }
            if (ValidateEmvMessage(response) == ResponseCodes.Cancelled)
            {
                _emvResponses.Add(response);
            }
            _emvChipReadAttempted = true;
            // A fast Quick Chip reply before any "33.02" is accepted. Every other remaining
            // message returns ErrorReadingChip.
            if ((IsCardFastQuickChipMessage(response)) && !_emvResponses.Exists(x => x.StartsWith("33.02")))
            {
                return ResponseCodes.Success;
            }
            return ResponseCodes.ErrorReadingChip;
        }

        /// <summary>
        /// Asks the device for the insert status first. Inserted means not removed and Removed
        /// means removed; if the query fails or the status is neither, any stored removed message
        /// decides.
        /// </summary>
        protected internal virtual bool CardRemovedMessageWasReceived()
        {
            if (CheckCardInsertStatus() == ResponseCodes.Success)
            {
                if (_cardStatus == RbaCardStatus.Inserted)
                {
                    return false;
                }
                if (_cardStatus == RbaCardStatus.Removed)
                {
                    return true;
                }
            }
            //A card removed message might have been machine generated from the 33.01 command, or customer actually removed the card.  We can still
            //check for the 09.020201R in the buffer
            return _emvResponses.Exists(IsCardRemovedMessage);
        }
        #endregion

        #endregion
    }
}
