using System;
using System.ComponentModel;
using System.IO;
using System.Timers;
using Common.Data.Utilities.CaKeyFileHelper;
using Common.Utilities;
using Common.Utilities.Security.Data;
using static Common.Utilities.Utilities.CrossPlatformUtilities;
using static VelraLio.Hardware.PinPad.Classes.DeviceAccessor;
using VelraLio.Hardware.PinPad.Emv;
using VelraLio.Hardware.PinPad.Helper;
using static VelraLio.Hardware.PinPad.Helper.Utility;
using VelraLio.Hardware.PinPad.UI;

namespace VelraLio.Hardware.PinPad.Devices
{
    internal abstract class PinPadBaseClass
    {
        #region Constants

        /// <summary>
        /// ASCII control characters under their standard names (STX is 0x02, ETX is 0x03, and so
        /// on), exposed as public constants so other code can refer to them by name instead of by
        /// escape code.
        /// </summary>
        public const char STX = '\x02';
        public const char ETX = '\x03';
        public const char SI = '\x0f';
        public const char SO = '\x0e';
        public const char EOT = '\x04';
        public const char ACK = '\x06';
        public const char NAK = '\x15';
        public const char FS = '\x1c';
        public const char ENQ = '\x05';
        public const char CAN = '\x18';
        public const char RS = '\x1e';
        public const char GS = '\x1d';

        #endregion Constants

        #region Data Members

        public static TransactionStateUpdate TransactionStateUpdate { get; set; }

        #region Protected Data Members

        protected readonly DeviceUpdateHelper UpdateHelper = new DeviceUpdateHelper();
        /// <summary>
        /// Created with default settings here. ResetSlideShowTimer restarts its countdown, and
        /// OnAutomatedSlideShowTimeElapsed, when attached to its Elapsed event, switches it off and
        /// may start the slideshow.
        /// </summary>
        protected Timer SlideShowTimer = new Timer();

        #endregion Protected Data Members

        #region Internal Data Members

        /// <summary>
        /// Read by the Initialized property to skip calling Init. No member of this class sets it.
        /// </summary>
        public bool DeviceInitialized;
        public bool OperationCancelled;

        /// <summary>
        /// Static, so it is shared by all device instances. PcCancelled sets it back to false when
        /// it sees a PC-side cancel.
        /// </summary>
        public static bool SuppressIdlePrompt = false;
        public static bool SuppressEmvTransactions = false;
        /// <summary>
        /// Static and shared by all devices. While it is true, the slideshow timer handler does not
        /// start the slideshow.
        /// </summary>
        public static bool EmvTransactionInProgress = false;
        public static bool DisableManualEntry = false;
        public static ContactlessMode ContactlessMode = ContactlessMode.EMVContactless;
        public static Languages CurrentLanguage = Languages.Unknown;

        public int HParentHandle;

        /// <summary>
        /// Set by LockSlideShow and cleared by UnlockSlideShow. While it is true,
        /// ResetSlideShowTimer leaves the timer alone and the elapsed handler does not start the
        /// slideshow.
        /// </summary>
        protected bool SlideShowLocked;

        #endregion Internal Data Members

        #region Private Data Members

        /// <summary>
        /// Static slot shared by all instances. SaveUnsupportedFeature writes it, and
        /// GetLastSavedUnsupportedFeature consumes it and resets it to null.
        /// </summary>
        private static Features? _lastUnsupportedFeature = null;
        /// <summary>
        /// Backing field for MyDeviceSettings, filled on the first read of that property.
        /// </summary>
        private DeviceSettings _myDeviceSettings;

        #endregion Private Data Members

        #endregion Data Members

        #region Pure Virtuals

        /// <summary>
        /// Every derived device must implement these four. Init is also called from the Initialized
        /// property, VerifyEmvCapkSettings and VerifyDeviceForms, so it can run more than once for
        /// the same device.
        /// </summary>
        public abstract DeviceTypes GetDeviceType();

        public abstract ResponseCodes Init();

        public abstract ResponseCodes Close();

        public abstract ResponseCodes Reset();

        #endregion Pure Virtuals

        #region Virtual Methods

        /// <summary>
        /// The default leaves valid true and message empty even though it reports the check as
        /// unsupported, so callers must test the return code before relying on valid.
        /// </summary>
        public virtual ResponseCodes IsValidImage(string path, out bool valid, out string message)
        {
            valid = true;
            message = "";
            return ResponseCodes.NotSupportedByDevice;
        }

        /// <summary>
        /// Base devices report as not legacy. The LegacyDevice property reads this on every access.
        /// </summary>
        public virtual bool IsLegacyDevice()
        {
            return false;
        }

        /// <summary>
        /// The base answer is false for every feature. That makes ShowMessage and
        /// PromptSecureDebitPin return NotSupportedByDevice unless a derived class overrides this.
        /// </summary>
        public virtual bool SupportsFeature(Features feature)
        {
            return false;
        }

        /// <summary>
        /// The default sets both outputs to empty strings. TestDevice and PromptSecureDebitPin both
        /// go through this method, so what they do depends on the override.
        /// </summary>
        public virtual ResponseCodes PromptDebitPin(string title, SensitiveString cc, string amount, out string retPinBlock, out string retKey)
        {
            retPinBlock = retKey = "";
            return ResponseCodes.NotSupportedByDevice;
        }

        public virtual ResponseCodes LoadSlides()
        {
            return ResponseCodes.NotSupportedByDevice;
        }


        /// <summary>
        /// The version getters report the text Unknown rather than an empty string while returning
        /// NotSupportedByDevice.
        /// </summary>
        public virtual ResponseCodes GetFormVersionFromDevice(out string formVersion)
        {
            formVersion = "Unknown";
            return ResponseCodes.NotSupportedByDevice;
        }

        public virtual ResponseCodes GetDeviceRBAVersion(out string RBAVersion)
        {
            RBAVersion = "Unknown";
            return ResponseCodes.NotSupportedByDevice;
        }

        public virtual ResponseCodes GetFormVersionFromInstallation(out string formVersion)
        {
            formVersion = "Unknown";
            return ResponseCodes.NotSupportedByDevice;
        }

        public virtual ResponseCodes DeviceUpdate()
        {
            return ResponseCodes.NotSupportedByDevice;
        }

        internal virtual ResponseCodes RebootDevice()
        {
            return ResponseCodes.NotSupportedByDevice;
        }

        /// <summary>
        /// The base reports Success with no update available and none required, so
        /// CheckForRequiredUpdate returns false for devices that do not override this.
        /// </summary>
        public virtual ResponseCodes CheckForDeviceUpdate(out bool updateIsAvailable, out bool updateIsRequired)
        {
            updateIsAvailable = false;
            updateIsRequired = false;

            return ResponseCodes.Success;
        }

        /// <summary>
        /// Performs a check for device update.  Returns true if the device requires an update.  Returns False if no update is required, or if the check fails for any reason
        /// </summary>
        public bool CheckForRequiredUpdate()
        {
            bool updateIsAvailable;
            bool updateIsRequired;
            // The result is true only when the check returns Success and reports a required
            // update. Any other code, including NotSupportedByDevice from an override, yields
            // false and the flag is ignored.
            return CheckForDeviceUpdate(out updateIsAvailable, out updateIsRequired) == ResponseCodes.Success
                   && updateIsRequired;
        }

        /// <summary>
        /// The default sets deviceIsCorrect to true while returning NotSupportedByDevice, so the
        /// flag only means something when the code is Success.
        /// </summary>
        public virtual ResponseCodes VerifyConnectedDevice(out bool deviceIsCorrect)
        {
            deviceIsCorrect = true;
            return ResponseCodes.NotSupportedByDevice;
        }

        public virtual ResponseCodes PerformDeviceUpdate(BackgroundWorker backgroundWorker)
        {
            return ResponseCodes.NotSupportedByDevice;
        }

        public virtual ResponseCodes CopyFilesToDevice(BackgroundWorker backgroundWorker)
        {
            return ResponseCodes.NotSupportedByDevice;
        }

        public virtual ResponseCodes DisplayNextSlide()
        {
            return ResponseCodes.NotSupportedByDevice;
        }

        public virtual ResponseCodes DisplayText(string text)
        {
            return ResponseCodes.NotSupportedByDevice;
        }

        public virtual ResponseCodes DisplayScrollingText(string text)
        {
            return ResponseCodes.NotSupportedByDevice;
        }

        public virtual ResponseCodes ShowLogo()
        {
            return ResponseCodes.NotSupportedByDevice;
        }

        /// <summary>
        /// Wraps the generic text for the message in CENTER tags and sends it through DisplayText.
        /// It works only if the derived class both reports the DisplayText feature and overrides
        /// DisplayText.
        /// </summary>
        public virtual ResponseCodes ShowMessage(MessageUtilities.Messages message)
        {
            if (!SupportsFeature(Features.DisplayText))
                return ResponseCodes.NotSupportedByDevice;

            return DisplayText("<CENTER>" + MessageUtilities.GetGenericMessage(message) + "</CENTER>");
        }

        /// <summary>
        /// Same as the other overload, except the text is looked up for the given language.
        /// </summary>
        public virtual ResponseCodes ShowMessage(MessageUtilities.Messages message, Languages language)
        {
            if (!SupportsFeature(Features.DisplayText))
                return ResponseCodes.NotSupportedByDevice;

            return DisplayText("<CENTER>" + MessageUtilities.GetGenericMessage(message, language) + "</CENTER>");
        }

        /// <summary>
        /// The default reports the MAC check as Unsuccessful rather than leaving it unset, so a
        /// caller that ignores the return code still does not see a validated response.
        /// </summary>
        public virtual ResponseCodes GetCanadianDebitResponseValidation(Languages language, string macValue,
            string balanceEncryption, string fieldKey, string pinKey, string macKey, string isoResponseCode,
            string bankResponseCode, string balance, string serialNo, string transactionDate, string transactionTime,
            TransactionTypes transactionType, string approvalCode, string posSequenceNo, out MacValidationResults macResult,
            bool newFieldKey = false, bool newPinKey = false, bool newMacKey = false)
        {
            macResult = MacValidationResults.Unsuccessful;
            return ResponseCodes.NotSupportedByDevice;
        }

        /// <summary>
        /// Responsible for retrieving information from a debit or credit card.  PromptCardSwipe uses
        /// a pc form
        /// </summary>
        public virtual ResponseCodes PromptCardSwipeWithAmount(SecureCardData cardData, int amount, bool isRefundType, bool suppressTap)
        {
            // Any card data passed in is cleared before the call is reported unsupported, so the
            // caller finds no data left from an earlier read. A null cardData is accepted and
            // skipped.
            if (cardData != null)
                cardData.Clear();

            return ResponseCodes.NotSupportedByDevice;
        }

        /// <summary>
        /// Responsible for retrieving information from a debit or credit card.  PromptCardSwipe uses
        /// a pc form
        /// </summary>
        public virtual ResponseCodes PromptCardSwipe(SecureCardData cardData)
        {
            if (cardData != null)
                cardData.Clear();

            return ResponseCodes.NotSupportedByDevice;
        }

        public virtual ResponseCodes PromptManualCardData(ManualCardEntryOptions promptOption, SecureCardData cardData)
        {
            // Clears cardData in the same way as the swipe prompts, whatever promptOption is.
            if (cardData != null)
                cardData.Clear();

            return ResponseCodes.NotSupportedByDevice;
        }

        public virtual ResponseCodes PromptDebitOrCredit(out CardTypes cardType)
        {
            // Works in the base class by asking through DeviceInteractions instead of the device.
            // A Yes result maps to Debit, any other result maps to Credit, and the method returns
            // Success in every case.
            CrossPlatformDialogResults crossPlatformDialogResults = DeviceInteractions.PromptDebitCredit();

            cardType = crossPlatformDialogResults == CrossPlatformDialogResults.Yes ? CardTypes.Debit : CardTypes.Credit;

            return ResponseCodes.Success;
        }

        public virtual ResponseCodes GetDeviceMid(out string mid)
        {
            mid = "";
            return ResponseCodes.NotSupportedByDevice;
        }

        public virtual ResponseCodes GetDeviceCreditMid(out string mid)
        {
            mid = "";
            return ResponseCodes.NotSupportedByDevice;
        }

        public virtual ResponseCodes PromptTip(out int tipAmount)
        {
            tipAmount = 0;
            return ResponseCodes.NotSupportedByDevice;
        }

        public virtual ResponseCodes PromptTip(Languages language, string amount, out int tipAmount)
        {
            tipAmount = 0;
            return ResponseCodes.NotSupportedByDevice;
        }

        /// <summary>
        /// The default sets the tip to zero, empties the PIN block and serial number, and sets the
        /// account type to Unknown.
        /// </summary>
        public virtual ResponseCodes PromptCanadianDebitPin(SecureCardData cardData, string amount, Languages language, TransactionTypes transactionType, int tipSupport, out string pinBlock, out BankAccountTypes bankAccountType, out string serialNo, out int tipAmount)
        {
            tipAmount = 0;
            pinBlock = serialNo = "";
            bankAccountType = BankAccountTypes.Unknown;
            return ResponseCodes.NotSupportedByDevice;
        }


        public virtual ResponseCodes GetCanadianDebitMacData(string mid, TransactionTypes transactionType, string amount, BankAccountTypes accountType, string posSequenceNo, SecureCardData cardData, out string macData)
        {
            macData = "";
            return ResponseCodes.NotSupportedByDevice;
        }

        public virtual ResponseCodes CanadianDebitOperation(CanadianDebitOperations operation, Languages language, string value1, string value2)
        {
            return ResponseCodes.NotSupportedByDevice;
        }

        public virtual ResponseCodes GetCanadianDebitSerialNo(out string serialNo)
        {
            serialNo = "";
            return ResponseCodes.NotSupportedByDevice;
        }

        public virtual ResponseCodes PromptYesNo(string text, string title, out bool retYesNo)
        {
            retYesNo = false;
            return ResponseCodes.NotSupportedByDevice;
        }

        public virtual ResponseCodes PromptSignature(string title, out string retFileName, bool displaySignature)
        {
            retFileName = "";
            return ResponseCodes.NotSupportedByDevice;
        }

        public virtual ResponseCodes PromptSignatureEx2(string title, string displayText, out string retFileName, bool displaySignature)
        {
            retFileName = "";
            return ResponseCodes.NotSupportedByDevice;
        }

        /// <summary>
        /// This method prompts the customer for data about their fleet card
        /// </summary>
        public virtual ResponseCodes PromptFleet(FleetPrompts prompt, out string value)
        {
            value = "";
            return ResponseCodes.NotSupportedByDevice;
        }

        #region Emv

        /// <summary>
        /// Results stay null on the default path, so callers must check for Success before reading
        /// them.
        /// </summary>
        public virtual ResponseCodes EmvStartTransaction(EmvParameters parameters, out Common.Utilities.Security.Data.EMV.EmvCardData results)
        {
            results = null;
            return ResponseCodes.NotSupportedByDevice;
        }

        public virtual ResponseCodes EmvConfigureDevice()
        {
            return ResponseCodes.NotSupportedByDevice;
        }

        /// <summary>
        /// Displays a message which indicates that the device is currently applying a firmware update.
        /// </summary>
        public virtual ResponseCodes DisplayDeviceRebootStatus()
        {
            return ResponseCodes.NotSupportedByDevice;
        }

        /// <summary>
        /// This should only be called by other Get FileVersion Functions in this class
        /// </summary>
        public virtual ResponseCodes EmvGetCapkFileVersion(out string version)
        {
            version = "Unknown";
            return ResponseCodes.NotSupportedByDevice;
        }

        /// <summary>
        /// This is called after an EMV booking.  It provides the Issuer response for this transaction.
        /// </summary>
        /// <param name="scriptId">Script Id (e.g. 71 or 72 )</param>
        /// <param name="clearFlag">Is FIRST_GENERATE_AC ARPC flag raised?</param>
        /// <param name="scriptData">Issuer script content (excluding the script Id and length)</param>
        public virtual ResponseCodes EMVUpdateProcessorScript(string scriptId, bool clearFlag, byte[] scriptData)
        {
            return ResponseCodes.NotSupportedByDevice;
        }

        public virtual ResponseCodes EMVFinishTransaction(EmvProcessorResponse processorResponse, out EmvCardResponse cardResponse)
        {
            cardResponse = null;
            return ResponseCodes.NotSupportedByDevice;
        }

        /// <summary>
        /// This method, when implemented, performs the action necessary (done by EMVFinishTransaction) for a standard EMV transaction when QuickChip was performed.
        /// </summary>
        public virtual ResponseCodes QuickChipFinishTransaction(MessageUtilities.Messages message)
        {
            return ResponseCodes.NotSupportedByDevice;
        }

        #endregion Emv

        public virtual ResponseCodes PromptForCashBack(Languages language, DeviceParameters parameters, out int cashBackAmount)
        {
            cashBackAmount = 0;
            return ResponseCodes.NotSupportedByDevice;
        }

        public virtual ResponseCodes UpdateLogo()
        {
            return ResponseCodes.NotSupportedByDevice;
        }

        public virtual ResponseCodes LogoTemplate()
        {
            return ResponseCodes.NotSupportedByDevice;
        }

        /// <summary>
        /// This method is only implemented for Explorer which needs multiple fonts to display
        /// so it has a special template file.  XSeries only uses the default template file, so
        /// this method is not implemented.
        /// </summary>
        public virtual ResponseCodes LoadScript()
        {
            return ResponseCodes.NotSupportedByDevice;
        }

        /// <summary>
        /// Instructs the device to start a continuous cycle of slide display.  Warning, instructs the device to display controls as well.
        /// </summary>
        public virtual ResponseCodes StartSlideShow()
        {
            return ResponseCodes.NotSupportedByDevice;
        }

        /// <summary>
        /// Instructs the device to stop display the cycle of slides.
        /// </summary>
        /// <param name="interuptCurrentSlide">Instructs device if current slide should be displayed or not.  Returns the device to idle screen mode.</param>
        public virtual ResponseCodes StopSlideShow(bool interuptCurrentSlide = false)
        {
            return ResponseCodes.NotSupportedByDevice;
        }

        /// <summary>
        /// Is reponsible for updating device control locations and sizes as per the device settings saved by the operator.
        /// </summary>
        public virtual ResponseCodes UpdateSlideSettings()
        {
            return ResponseCodes.NotSupportedByDevice;
        }

        /// <summary>
        /// Checks for the following:
        /// 1. Check for required device update that may require an update to the connected device.
        /// 2. Check that the device forms are updated per the latest forms installed with the version of SA software.
        /// </summary>
        /// <param name="skipUpdateValidation">Defaults to False.  This should only be set to True in controlled instances [e.g. while displaying the result of another task during software update].</param>
        /// <param name="isForDeviceInitialize">
        /// An optional flag if the activate is initializing the device think EMV.  By default this is set to false and does nothing.
        /// </param>
        /// <returns>Success if validation was performed, error if validation cannot be performed.</returns>
        public virtual ResponseCodes ValidateDevice(bool showMessage = true, bool skipUpdateValidation = false, bool isForDeviceInitialize = false)
        {
            // Base validation does nothing and returns Success whatever the flags are, so devices
            // without an override are never blocked by this check.
            return ResponseCodes.Success;
        }

        /// <summary>
        /// Return the device ID which is used to obtain license.
        /// </summary>
        /// <param name="deviceID">Device ID to be returned.</param>
        /// <param name="isV4Device">Indicate if it is a v4 device.  Valid if and only if return Success.</param>
        /// <returns>
        /// Success if Device ID is obtained.
        /// Could be failed if device is not V4.
        /// </returns>
        public virtual ResponseCodes GetDeviceID(out string deviceID, out bool isV4Device)
        {
            // Returns Success with an empty ID and isV4Device false, unlike most defaults here,
            // which report NotSupportedByDevice.
            deviceID = string.Empty;
            isV4Device = false;

            return ResponseCodes.Success;
        }

        /// <summary>
        /// <para> Accesses the xc2 files (local to this computer) and determines whether or not the version in the file
        /// matches what is on the pinpad device.  If not, then it updates.  In this check, if the xc2 file is the
        /// same version as what is on the device, then it is a Success.  If the xc2 version is different or unknown,
        /// then it is an Update.</para>
        /// <para> This was split out from VerifyDeviceForms so that the RBA update is not dependent on the CAPK
        /// verification.</para>
        /// </summary>
        /// <returns>The success of the preceding operations.</returns>
        public virtual ResponseCodes VerifyEmvCapkSettings()
        {
            // The version of the CA key file found locally is compared with the version saved
            // under the CaKeyFileVersionOnDevice setting. The device itself is not asked for its
            // version.
            var capkHelper = new CaKeyFile();
            var caKeyVersion = capkHelper.GetCurrentCaKeyFileVersion();
            var currentCaKeyVersion = capkHelper.LoadSetting("CaKeyFileVersionOnDevice");

            // When the versions match, the method returns before Init, so no device call is made.
            if (caKeyVersion == currentCaKeyVersion)
            {
                // nothing to do here
                return ResponseCodes.Success;
            }

            // A false result ends the method with Failure before Init is called.
            if (!CaKeyFile.GenericPromptFormLoad()) 
            {
                // prompt user that we'll update
                return ResponseCodes.Failure; // if don't want to update
            }

            // Init must succeed before the device is configured. If it fails, its code is passed
            // back unchanged and no message box is shown.
            var initResult = Init();
            if (initResult != ResponseCodes.Success)
            {
                return initResult;
            }

            // A configuration failure shows an error box, but the failure code is still returned.
            // This method does not write the CaKeyFileVersionOnDevice setting after a success.
            var result = EmvConfigureDevice();
            if (result != ResponseCodes.Success)
            {
                Common.Utilities.Utilities.CrossPlatformUtilities.Utility.GenerateMessageBox(
                    "Unable to update EMV Settings", 
                    "Error", 
                    CrossPlatformMessageBoxIcon.Error, 
                    CrossPlatformMessageBoxButtons.Ok);
            }

            return result;
        }

        public virtual ResponseCodes VerifyDeviceForms()
        {
            // Init is called first, even when the versions later turn out to match and no update
            // follows.
            var result = Init();
            if (result != ResponseCodes.Success)
            {
                return result;
            }

            string foo;
            // foo receives the form version from the installation, while installedVersion holds
            // only the response code. Any code other than Success, including the base
            // NotSupportedByDevice, becomes Failure.
            var installedVersion = GetFormVersionFromInstallation(out foo);
            if (installedVersion != ResponseCodes.Success)
                return ResponseCodes.Failure;

            string loadedVersion;
            // loadedVersion is read from the device. With the base defaults both calls fail, so a
            // device that overrides neither getter returns Failure here.
            var version = GetFormVersionFromDevice(out loadedVersion);
            if (version != ResponseCodes.Success)
                return ResponseCodes.Failure;

            // Plain string equality decides. For example, an installed "12" and a device "12"
            // return Success without a prompt, while "12" against "11" goes on to the prompt.
            if (foo == loadedVersion)
                return ResponseCodes.Success;

            // Now show prompt
            if (!Classes.DeviceAccessor.DeviceSetup.Ui.DeviceFormsHelper().ShowValidationPromptDurringSetup())
                return ResponseCodes.Failure;

            // Perform the actual update
            result = LoadSlides();
            // Loading the slides is the form update. As in VerifyEmvCapkSettings, a failure shows
            // an error box and its code is returned.
            if (result != ResponseCodes.Success)
           {
                Common.Utilities.Utilities.CrossPlatformUtilities.Utility.GenerateMessageBox(
                    "Unable to update device forms", 
                    "Error", 
                    CrossPlatformMessageBoxIcon.Error, 
                    CrossPlatformMessageBoxButtons.Ok);
            }

            return result;
        }

        /// <summary>
        /// Prompts the cardholder to confirm the amount on the device
        /// </summary>
        /// <param name="language">French or English</param>
        /// <param name="amount">No decimal point</param>
        /// <param name="yesOrNo">cardholder confirmed the amount</param>
        public virtual ResponseCodes ConfirmAmount(Languages language, TransactionTypes transactionType, int amount, out bool yesOrNo)
        {
            yesOrNo = false;
            return ResponseCodes.NotSupportedByDevice;
        }

        /// <summary>
        /// The base class holds no cache, so this does nothing until an override replaces it.
        /// </summary>
        public virtual void ClearDeviceCache()
        {
            // Nothing to do.  
        }

        /// <summary>
        /// Presents a pinpad device based multiple choice question
        /// </summary>
        public virtual ResponseCodes PromptMultipleChoiceQuestion(PinPadDeviceSurveyQuestion question)
        {
            return ResponseCodes.NotSupportedByDevice;
        }

        /// <summary>
        /// Presents a pinpad device based multiple choice question survey
        /// </summary>
        public virtual ResponseCodes PromptMultipleChoiceSurvey(PinPadDeviceSurvey survey)
        {
            return ResponseCodes.NotSupportedByDevice;
        }

        public virtual ResponseCodes GetBatteryStatus(out string batteryStatus, out bool chargingStatus)
        {
            batteryStatus = "";
            chargingStatus = false;
            return ResponseCodes.NotSupportedByDevice;
        }

        #endregion Virtual Methods

        #region Methods

        /// <summary>
        /// Calls IsLegacyDevice on every access, so it follows any override.
        /// </summary>
        public bool LegacyDevice
        {
            get { return IsLegacyDevice(); }
        }

        public virtual DeviceSettings MyDeviceSettings
        {
            // Built from MyDeviceName on the first read and cached in _myDeviceSettings, so later
            // reads return the same object. MyDeviceName must already return a usable name by
            // then.
            get { return _myDeviceSettings ?? (_myDeviceSettings = new DeviceSettings(MyDeviceName)); }
        }

        /// <summary>
        /// Resets the SlideShow timer so that once the slide show is restarted,
        /// the resting time will start over
        /// </summary>
        public void ResetSlideShowTimer()
        {
            // Stopping and then starting a System.Timers.Timer restarts its interval from zero.
            // Start also re-enables a timer that the elapsed handler switched off. Nothing happens
            // while the slideshow is locked.
            if (SlideShowTimer != null && !SlideShowLocked)
            {
                SlideShowTimer.Stop();
                SlideShowTimer.Start();
            }
        }

        /// <summary>
        /// Indicates to the device that the automated slideshow should not be
        /// shown until UnlockSlideShow is called.
        /// </summary>
        public virtual void LockSlideShow()
        {
            SlideShowLocked = true;
        }

        /// <summary>
        /// Instructs the device that the automated slideshow is permittable and
        /// should be shown as intervals have been satisfied.
        /// </summary>
        public virtual void UnlockSlideShow()
        {
            SlideShowLocked = false;
        }

        /// <summary>
        /// Handles the slideshow timer's Elapsed event. The timer is switched off first, so it
        /// fires only once until ResetSlideShowTimer starts it again.
        /// </summary>
        protected void OnAutomatedSlideShowTimeElapsed(object source, ElapsedEventArgs e)
        {
            ((Timer)source).Enabled = false;

            // The slideshow starts only when it is unlocked and no EMV transaction is in progress.
            // Otherwise the tick is dropped and the timer stays off.
            if (!SlideShowLocked && !EmvTransactionInProgress)
            {
                // Log.Open and Log.Close bracket StartSlideShow, whose return code is ignored
                // here.
                Log.Open();
                StartSlideShow();
                Log.Close();
            }
        }

        /// <summary>
        /// Does nothing when DeviceInteractions has no interaction model. Otherwise it sets the
        /// model's Cancelled flag.
        /// </summary>
        protected void SetPcCancelled(bool value)
        {
            if (DeviceInteractions.InteractionModel == null)
                return;

            DeviceInteractions.InteractionModel.Cancelled = value;
        }

        /// <summary>
        /// Reading the cancel state has side effects: when Cancelled is true, it marks the cancel
        /// acknowledged and clears the shared SuppressIdlePrompt flag before returning true. With
        /// no interaction model it returns false.
        /// </summary>
        protected bool PcCancelled()
        {
            if (DeviceInteractions.InteractionModel != null)
            {
                if (DeviceInteractions.InteractionModel.Cancelled)
                {
                    DeviceInteractions.InteractionModel.CancelAcknowledged = true;
                    SuppressIdlePrompt = false;
                }

                return DeviceInteractions.InteractionModel.Cancelled;
            }

            return false;
        }

        /// <summary>
        /// Resets the model's cancel flag and form response, then returns true. A false return
        /// means there was no interaction model to reset.
        /// </summary>
        protected bool ClearPcResponse()
        {
            if (DeviceInteractions.InteractionModel != null)
            {
                DeviceInteractions.InteractionModel.Cancelled = false;
                DeviceInteractions.InteractionModel.FormResponse = PcResponse.NoResponse;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns false in every case.
        /// </summary>
        protected bool PcResponded()
        {
            return false;
        }

        /// <summary>
        /// Read-and-reset: the stored form response is returned once and replaced with NoResponse.
        /// A second call returns NoResponse until a new response is stored.
        /// </summary>
        protected PcResponse GetPcResponse()
        {
            if (DeviceInteractions.InteractionModel != null)
            {
                var result = DeviceInteractions.InteractionModel.FormResponse;
                DeviceInteractions.InteractionModel.FormResponse = PcResponse.NoResponse;
                return result;
            }

            return PcResponse.NoResponse;
        }

        /// <summary>
        /// Returns true at once when DeviceInitialized is set; otherwise it calls Init. The getter
        /// does not set DeviceInitialized itself, so every read while the flag is false calls Init
        /// again.
        /// </summary>
        protected bool Initialized
        {
            get
            {
                if (DeviceInitialized)
                    return true;

                return Init() == ResponseCodes.Success;
            }
        }

        /// <summary>
        /// Settings live in a fixed subfolder of the common application folder. Derived devices can
        /// override this to use another path.
        /// </summary>
        protected virtual string GetSettingsDirectory()
        {
            return Path.Combine(Common.Utilities.Utilities.CrossPlatformUtilities.GetCommonApplicationFolder(), "XpressLink2");
        }

        /// <summary>
        /// Empty and not virtual, so calls have no effect.
        /// </summary>
        public void HidePcForm()
        {
        }

        public void DisableCancel()
        {
            DeviceInteractions.DisableCancel();
        }

        public void SetClosing()
        {
            DeviceInteractions.SetClosing();
        }

        /// <summary>
        /// Also empty; its argument is ignored.
        /// </summary>
        public void UpdatePcSignature(string foo)
        {
        }

        /// <summary>
        /// Maps a bank response code and an ISO code to two display lines. A language of 0 selects
        /// English text and any other value selects French. bankCode must not be null, because the
        /// first test calls CompareTo on it.
        /// </summary>
        protected static void GetBankMessages(string bankCode, string isoCode, int language, out string one, out string two)
        {
            if (language == 0)
            {
                // Codes are compared as strings, not numbers. "027" sorts below "050" and reads
                // APPROVED, but "1000" does not, because its first character '1' sorts after '0'.
                // A short code such as "49" also sorts above "050" and falls through to the later
                // tests.
                if (bankCode.CompareTo("050") < 0)
                {
                    one = "APPROVED";
                    two = "";
                }
                else if (bankCode == "050")
                {
                    one = "CANNOT PROCESS";
                    two = "PLEASE RETRY";
                }
                else if (bankCode == "051")
                {
                    one = "EXPIRED CARD";
                    two = "REFER TO BRANCH";
                }
                else if (bankCode == "052")
                {
                    one = "EXCESS PIN TRIES";
                    two = "REFER TO BRANCH";
                }
                else if (bankCode == "055" || bankCode == "056" || bankCode == "085" || bankCode == "252" || bankCode == "959")
                {
                    one = "NOT APPROVED";
                    two = "NO POS ACCESS";
                }
                else if (bankCode == "057" || bankCode == "058" || bankCode == "059")
                {
                    one = "CARD USE LIMITED";
                    two = "REFER TO BRANCH";
                }
                else if (bankCode == "060" && isoCode == "52")
                {
                    // Code 060 depends on the ISO code: 52 and 53 get account-specific text, and
                    // 060 with any other ISO code falls through to the default lines.
                    one = "CHQ NOT SET UP";
                    two = "REFER TO BRANCH";
                }
                else if (bankCode == "060" && isoCode == "53")
                {
                    one = "SAV NOT SET UP";
                    two = "REFER TO BRANCH";
                }
                else if (bankCode == "061" || bankCode == "206")
                {
                    one = "CARD NOT SET UP";
                    two = "REFER TO BRANCH";
                }
                else if (bankCode == "065" || bankCode == "087" || bankCode == "092" || bankCode == "106" || bankCode == "109" || bankCode == "204")
                {
                    one = "CANNOT PROCESS";
                    two = "OVER STORE LIMIT";
                }
                else if (bankCode == "070" || bankCode == "071" || bankCode == "073")
                {
                    one = "INVALID CARD";
                    two = "REFER TO BRANCH";
                }
                else if (bankCode == "074" || bankCode == "212" || bankCode == "950")
                {
                    one = "CANNOT PROCESS";
                    two = "SYSTEM PROBLEM";
                }
                else if (bankCode == "076")
                {
                    one = "NOT APPROVED";
                    two = "$ NOT AVAILABLE";
                }
                else if (bankCode == "077" || bankCode == "079" || bankCode == "080" || bankCode == "081" || bankCode == "083")
                {
                    one = "$ LIMITED EXCEEDED";
                    two = "REFER TO BRANCH";
                }
                else if (bankCode == "082" || bankCode == "107" || bankCode == "110")
                {
                    one = "USAGE EXCEEDED";
                    two = "REFER TO BRANCH";
                }
                else if (bankCode == "089")
                {
                    one = "CARD USE LIMITED";
                    two = "REFER TO BRANCH";
                }
                else if (bankCode == "096" || bankCode == "201" || bankCode == "878")
                {
                    one = "PIN ERROR";
                    two = "PLEASE RETRY";
                }
                else if (bankCode == "105")
                {
                    one = "INVALID CARD";
                    two = "REFER TO BRANCH";
                }
                else if (bankCode == "1000")
                {
                    // Codes 1000 to 1004 are status prompts rather than results: the first line is
                    // empty and only the second line carries text.
                    one = "";
                    two = "PLEASE WAIT";
                }
                else if (bankCode == "1001")
                {
                    one = "";
                    two = "SELECT ACCOUNT";
                }
                else if (bankCode == "1002")
                {
                    one = "";
                    two = "PURCHASE";
                }
                else if (bankCode == "1003")
                {
                    one = "";
                    two = "REFUND";
                }
                else if (bankCode == "1004")
                {
                    one = "";
                    two = "OBTAIN CARD";
                }
                else
                {
                    // Any code not matched above gets the generic retry lines.
                    one = "CANNOT PROCESS";
                    two = "PLEASE RETRY";
                }
            }
            else
            {
                // The French branch mirrors the English one test for test, so a new code must be
                // added to both branches to keep the two languages in step.
                if (bankCode.CompareTo("050") < 0)
                {
                    one = "APPROUVEE";
                    two = "";
                }
                else if (bankCode == "050")
                {
                    one = "NON TRAITABLE";
                    two = "RECOMMENCEZ SVP";
                }
                else if (bankCode == "051")
                {
                    one = "CARTE EXPIREE";
                    two = "VOYEZ VOTRE SUC";
                }
                else if (bankCode == "052")
                {
                    one = "TROP ERREURS NIP";
                    two = "VOYEZ VOTRE SUC";
                }
                else if (bankCode == "055" || bankCode == "056" || bankCode == "085" || bankCode == "252" || bankCode == "959")
                {
                    one = "REFUSEE";
                    two = "PAS ACCESS AU TPV";
                }
                else if (bankCode == "057" || bankCode == "058" || bankCode == "059")
                {
                    one = "USAGE RESTREINT";
                    two = "VOYEZ VOTRE SUC";
                }
                else if (bankCode == "060" && isoCode == "52")
                {
                    // In French, code 060 gives the same text for ISO 52 and ISO 53.
                    one = "CPTE NON ETABLI";
                    two = "VOYEZ VOTRE SUC";
                }
                else if (bankCode == "060" && isoCode == "53")
                {
                    one = "CPTE NON ETABLI";
                    two = "VOYEZ VOTRE SUC";
                }
                else if (bankCode == "061" || bankCode == "206")
                {
                    one = "CARTE INACTIVE";
                    two = "VOYEZ VOTRE SUC";
                }
                else if (bankCode == "065" || bankCode == "087" || bankCode == "092" || bankCode == "106" || bankCode == "109" || bankCode == "204")
                {
                    one = "NON TRAITABLE";
                    two = "MAGASIN-LIM EXCD";
                }
                else if (bankCode == "070" || bankCode == "071" || bankCode == "073")
                {
                    one = "CARTE NON VALIDE";
                    two = "VOYEZ VOTRE SUC";
                }
                else if (bankCode == "074" || bankCode == "212" || bankCode == "950")
                {
                    one = "NON TRAITABLE";
                    two = "PROBLEME SYSTEME";
                }
                else if (bankCode == "076")
                {
                    one = "REFUSEE";
                    two = "MANQUE DE FONDS";
                }
                else if (bankCode == "077" || bankCode == "079" || bankCode == "080" || bankCode == "081" || bankCode == "083")
                {
                    one = "LIMITE $ EXCEDEE";
                    two = "VOYEZ VOTRE SUC";
                }
                else if (bankCode == "082" || bankCode == "107" || bankCode == "110")
                {
                    one = "USAGE EXCEDEE";
                    two = "VOYEZ VOTRE SUC";
                }
                else if (bankCode == "089")
                {
                    one = "USAGE RESTREINT";
                    two = "VOYEZ VOTRE SUC";
                }
                else if (bankCode == "096" || bankCode == "201" || bankCode == "878")
                {
                    one = "NIP ERRONE";
                    two = "RECOMMENCEZ SVP";
                }
                else if (bankCode == "105")
                {
                    one = "CARTE NON VALIDE";
                    two = "VOYEZ VOTRE SUC";
                }
                else if (bankCode == "1000")
                {
                    one = "";
                    two = "UN MOMENT SVP";
                }
                else if (bankCode == "1001")
                {
                    one = "";
                    two = "QUEL COMPTE";
                }
                else if (bankCode == "1002")
                {
                    one = "";
                    two = "ACHAT";
                }
                else if (bankCode == "1003")
                {
                    one = "";
                    two = "REMISE D'ACHAT";
                }
                else if (bankCode == "1004")
                {
                    one = "";
                    two = "RECLAMEZ CARTE";
                }
                else
                {
                    one = "NON TRAITABLE";
                    two = "RECOMMENCEZ SVP";
                }
            }
        }

        /// <summary>
        /// The text is always English, whatever CurrentLanguage holds.
        /// </summary>
        public static string GetResponseMessage(ResponseCodes resultCode)
        {
            switch (resultCode)
            {
                case ResponseCodes.Success:
                    return "Success";
                case ResponseCodes.NotSupportedByDevice:
                    return "Function not supported by device";
                case ResponseCodes.CommunicationError:
                    return "Communication error";
                // Cancelled and PcCancelled share one text, as do ErrorReadingChip and
                // NoCardPresent below, so the message alone cannot tell them apart.
                case ResponseCodes.Cancelled:
                case ResponseCodes.PcCancelled:
					return "Function Cancelled";
                case ResponseCodes.Failure:
					return "Function Failed";
                case ResponseCodes.NoDeviceConfigured:
                    return "No device configured";
                case ResponseCodes.DeviceNotConfigured:
                    return "Device not configured";
                case ResponseCodes.DeviceInitError:
                    return "Device initialization error";
                case ResponseCodes.InvalidCardType:
                    return "Invalid Card Type";
                case ResponseCodes.InvalidCardNumber:
                    return "Invalid Credit Card Number";
                case ResponseCodes.InvalidAmount:
                    return "Invalid Purchase Amount";
                case ResponseCodes.InvalidTrack2:
                    return "Invalid Track 2";
                case ResponseCodes.Decline:
                    return "Transaction Declined by Card";
                case ResponseCodes.ErrorReadingChip:
                case ResponseCodes.NoCardPresent:
                    return "Error Reading Chip";
                case ResponseCodes.TimeOut:
                    return "Device Timed Out";
                case ResponseCodes.OutOfRange:
                    return "Device Out of Range";
                case ResponseCodes.CandidateListEmpty:
                    return "Unsupported Card";
                case ResponseCodes.CardBlocked:
                    return "Card Blocked";
                case ResponseCodes.MacFailure:
					return "Mac Failure";
                case ResponseCodes.DeviceUpdateRequired:
                    return "Device Requires Update Before Use";
                case ResponseCodes.DeviceUpdateInProgress:
                    return "A Device Update is in Progress";
                case ResponseCodes.FallBackFromContactless:
                    return "Fallback From Contactless";

                case ResponseCodes.MissingRequiredField:
                    return "Missing Required Field";
                case ResponseCodes.ImproperDataFormat:
                    return "Improper Data Format";

                default:
                    // Unlisted codes are formatted with the enum member's name, or with its number
                    // when the value has no name. For example, an unnamed 999 gives "Unknown error
                    // code:  999" with two spaces.
                    return string.Format("Unknown error code:  {0}", resultCode);
            }
        }

        /// <summary>
        /// Saves off the last 'Not Supported' value
        /// </summary>
        public static void SaveUnsupportedFeature(Features? feature)
        {
            // Static and shared by all devices. A later call overwrites an earlier one, and
            // passing null clears the slot.
            _lastUnsupportedFeature = feature;
        }

        /// <summary>
        /// Returns the last feature that was 'not supported' and 'resets' the value
        /// </summary>
        public static Features? GetLastSavedUnsupportedFeature()
        {
            // Reading resets the slot, so two calls in a row return the feature and then null.
            var result = _lastUnsupportedFeature;
            _lastUnsupportedFeature = null;
            return result;
        }

        public static bool GetReceiptUnavailableMessage(Languages language, out string line1, out string line2)
        {
            // Only French gets the French lines; English, Unknown and any other language get the
            // English ones. The method returns true in every case.
            if (language == Languages.French)
            {
                line1 = "RECU NON";
                line2 = "DISPONIBLE";
            }
            else
            {
                line1 = "RECEIPT NOT";
                line2 = "AVAILABLE";
            }

            return true;
        }

        /// <summary>
        /// All device classes will not call this method, they'll call the device specific overrides.  This
        /// method is here to supply all of the Fleet messages which devices all use the same method.
        /// </summary>
        public static string GetFleetMessage(FleetPrompts prompt)
        {
            // Prompts not matched here return null, so callers must check for null before
            // displaying the text.
            if (prompt == FleetPrompts.DriverId)
            {
                return "Driver Id";
            }
            if (prompt == FleetPrompts.Id)
            {
                return "Id";
            }
            if (prompt == FleetPrompts.Odometer)
            {
                return "Odometer";
            }
            if (prompt == FleetPrompts.VehicleId)
            {
                return "VehicleId";
            }
            return null;
        }

        /// <summary>
        /// Logs the method name and returns Success in every case.
        /// </summary>
        protected ResponseCodes StandardMethodEnter(string method)
        {
            Log.LogMessage("Entering method " + method);
            return ResponseCodes.Success;
        }

        /// <summary>
        /// Logs the exit in the same message format that StandardMethodEnter uses for the entry.
        /// </summary>
        protected void StandardMethodExit(string method)
        {
            Log.LogMessage("Exiting method " + method);
        }

        #endregion Methods

        /// <summary>
        /// This method attempts to test out communication with the device in a 'soft' manner.  This method
        /// should call PromptDebitPin method through which is should verify basic communication with the 
        /// pin pad device.  This is the primary mechanism used to get a device tested and registered with
        /// pin pad serial number numbers.
        /// 
        /// This does not attempt any type of full featured functionality test, but can be used to attempt to 
        /// verify that a device is connected and operational.
        /// </summary>
        /// <returns>The result of the test</returns>
        public virtual ResponseCodes TestDevice()
        {
            // The card argument is a fixed value passed through Helper.Utility.BasicXOrDecrypt,
            // and the amount is "9.99". Both PIN outputs are discarded and only the response code
            // is returned, so the result depends entirely on the PromptDebitPin override.
            string retPinBlock, ret3;
            return PromptDebitPin("Enter Test PIN", 
                Helper.Utility.BasicXOrDecrypt(new SensitiveString("5B0A030E50465660576579171C791005")), 
                "9.99", 
                out retPinBlock, 
                out ret3);
        }

        /// <summary>
        /// Debit transaction types need a Canadian debit card that has track data, and credit types
        /// reject Canadian debit cards. Any other transaction type passes without looking at the
        /// card. For the debit and credit types, card must not be null, because its methods are
        /// called.
        /// </summary>
        protected bool IsValidCanadianCardType(TransactionTypes trantype, SecureCardData card)
        {
            switch (trantype)
            {
                case TransactionTypes.DebitPurchase:
                case TransactionTypes.DebitRefund:
                case TransactionTypes.DebitPurchaseCorrection:
                case TransactionTypes.DebitRefundCorrection:
                case TransactionTypes.DebitPurchaseVoid:
                case TransactionTypes.DebitRefundVoid:
                    if (!card.IsCanadianDebitCard() || !card.HasTrackData())
                        return false;
                    break;

                case TransactionTypes.CreditPurchase:
                case TransactionTypes.CreditRefund:
                case TransactionTypes.CreditAuth:
                case TransactionTypes.CreditOfflineCapture:
                    if (card.IsCanadianDebitCard())
                        return false;
                    break;
            }

            return true;
        }

        /// <summary>
        /// Unlike IsValidCanadianCardType, transaction types not listed return false. Debit types
        /// pass only for a Canadian EMV debit card and credit types only for a card that is not
        /// one. For example, CreditPurchase with a debit card breaks out of the switch and reaches
        /// the final false.
        /// </summary>
        protected bool IsValidCanadianEmvCardType(TransactionTypes trantype, Common.Utilities.Security.Data.EMV.CaEmvCardData caEmvcard)
        {
            switch (trantype)
            {
                case TransactionTypes.DebitPurchase:
                case TransactionTypes.DebitRefund:
                case TransactionTypes.DebitPurchaseCorrection:
                case TransactionTypes.DebitRefundCorrection:
                case TransactionTypes.DebitPurchaseVoid:
                case TransactionTypes.DebitRefundVoid:
                    if (!caEmvcard.IsCaEmvDebit())
                        return false;
                    return true;

                case TransactionTypes.CreditPurchase:
                case TransactionTypes.CreditRefund:
                case TransactionTypes.CreditAuth:
                case TransactionTypes.CreditOfflineCapture:
                    if (caEmvcard.IsCaEmvDebit())
                        break;
                    
                    return true;
                default:
                    return false;
            }
            return false;
        }

        /// <summary>
        /// Requires the DebitPin feature, then sends the card's track data to PromptDebitPin and
        /// stores the PIN block, followed by the encryption string, on the card.
        /// </summary>
        public ResponseCodes PromptSecureDebitPin(string title, SecureCardData cardData, string amount)
        {
            if (!SupportsFeature(Features.DebitPin))
                return ResponseCodes.NotSupportedByDevice;

            string pinBlock, encryption;
            var result = PromptDebitPin(title, 
                SecureCardDataInternalValueUtility.GetValue(InternalDataTypeToReturn.TrackData, cardData), 
                amount, 
                out pinBlock, 
                out encryption);
            // In debug-secure mode, the result and both outputs are passed to the virtual device
            // recorder, whether or not the prompt succeeded.
            if (Common.Utilities.Settings.Mode.isDebugSecure)
            { VelraLio.Hardware.PinPad.Devices.Virtual.VirtualDeviceRecorder.Recorder.RecordPromptDebitPin(result, pinBlock, encryption); }
            // Only a successful prompt changes PinBlock, which is the two outputs joined with no
            // separator. For example, pinBlock "ABCD" and encryption "1234" give "ABCD1234". After
            // a failure, any earlier PinBlock is kept.
            if (result == ResponseCodes.Success)
                cardData.PinBlock = pinBlock + encryption;

            return result;
        }

        internal virtual ResponseCodes SetCanadianLanguage(Languages language)
        {
            return ResponseCodes.NotSupportedByDevice;
        }

        /// <summary>
        /// MyDeviceSettings uses this name to build the device's settings object the first time it
        /// is read.
        /// </summary>
        internal abstract string MyDeviceName { get; }
    }
}
