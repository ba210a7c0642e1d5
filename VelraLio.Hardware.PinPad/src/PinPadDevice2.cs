 /*
  * Exposes the configured PIN pad through a COM-visible class whose public methods mostly follow
  * one pattern: check a feature on the device object, run StandardMethodEnter, hand the work to
  * the static DeviceInteractions layer or to the device object, then run StandardMethodExit in a
  * finally block. The device object and the initialised flag are static, so every instance shares
  * one device. That device is built lazily in CreatePinPad from the name held in settings and
  * dropped again by Close. The entry step opens the log and, for device calls, runs SilentInit and
  * stops the slide show; the exit step restarts the slide show and closes the log. Secure swipe
  * and manual entry calls keep a clone of the card in a per-instance field, and the Canadian debit
  * PIN and MAC calls compare against it. Update, configuration and setup flows chain these public
  * methods, so each nested call passes through its own entry and exit.
  */
 using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Diagnostics;
using System.Reflection;
using System.Threading.Tasks;
using System.Runtime.InteropServices;
using PINPadDevice;
using Common.Utilities.CommonInterfaces;
using La = Common.Utilities.Logging;
using EgwUtils = Common.Utilities.CommonImplementations;
using Utility = Common.Utilities.Utilities;
using SU = Common.Utilities.Settings;
using Ut = VelraLio.Hardware.PinPad.Helper.Utility;
using CaKeyUpdator = VelraLio.Hardware.PinPad.Classes.CaKeyUpdator;
using CommonDataUp = Common.Data.Utilities.CaKeyFileHelper;
using DevAccess = VelraLio.Hardware.PinPad.Classes.DeviceAccessor;
using Ed = VelraLio.Hardware.PinPad.Devices;
using En = VelraLio.Hardware.PinPad;
using Em = VelraLio.Hardware.PinPad.Emv;
using Emi = Common.Utilities.Security.Data.EMV;
using Hm = VelraLio.Hardware.PinPad.Helper.MessageUtilities;
using Hs = VelraLio.Hardware.PinPad.Helper;
using Mi = VelraLio.Hardware.PinPad.Models;
using Sd = Common.Utilities.Security.Data;
using Xs = Common.Utilities.Utilities.XmlUtilities;

namespace VelraLio.Hardware.PinPad
{
    /// <summary>
    /// The main fore XpressLink2. This is the COM interface used between the Pin Pad Device and the PC proper.
    /// Provide wrappers around the VelraLio.Hardware.PinPad classes.
    /// 
    /// In addition, allows the setup of the static configuration object within the DeviceInteraction class. The
    /// configuration needs to be done once only and need not be specified again beyond then.
    /// 
    /// Normal behaviors : 'Init()' should be called first, then appropriate calls to the devices, then 'Close()'
    /// </summary>
    [Guid("9E323CAE-5C96-46CB-95AF-9D9328873897")]
    [ClassInterface(ClassInterfaceType.None)]
    public class PinPadDevice2 : IPinPadDevice2
    {
        #region Private Members

        /// <summary>
        /// Static and shared by all instances. CreatePinPad reads the configured device name from
        /// it. ClearDeviceName and ApplyDeviceConfiguration write a new name through it, and
        /// ApplyDeviceConfiguration also loads the current per-device values from it.
        /// </summary>
        internal static Helper.DeviceSettingStorage DeviceSettingRepository = new Helper.DeviceSettingStorage(SU.SettingsAccess.Settings);
        /// <summary>
        /// Each instance gets its own updater, built with a CA key file helper and a processor that
        /// logs through Ut.Log. ApplyAnyAvailableUpdates and EmvConfigureDevice call
        /// DownloadKeyFromGateway on it before touching the device. The field is internal and not
        /// readonly, so code in the same assembly can assign another ICaKeyUpdator.
        /// </summary>
        internal Interfaces.ICaKeyUpdator _caKeyUpdator = new CaKeyUpdator(new CommonDataUp.CaKeyFile(), new EgwUtils.EgwProcessor((La.GenericLogger)Ut.Log));

        /// <summary>
        /// Static backing field for the one device object shared by all instances; code reaches it
        /// through MyPinPad so that the injection rule in the setter applies.
        /// </summary>
        private static Ed.PinPadBaseClass _thePinPad;
        /// <summary>
        /// Static flag set by Init only when DeviceInteractions.Init succeeds, and cleared by a
        /// successful Close or when Init finds a required update or downgrade. Init, Close, Reset
        /// and EditSetup read it; it is separate from the device object's own DeviceInitialized
        /// value.
        /// </summary>
        private static bool _deviceInitialized;
        /// <summary>
        /// Set only by InjectForUnitTesting and never cleared afterwards, so from the first
        /// injection on, null assignments through MyPinPad are ignored for the rest of the process.
        /// </summary>
        private static bool hasBeenInjected;

        private const bool ForceOldNonsecureInterface = true;
        private const string SensitiveDataPw = "<sensitive-data-password>";
        private const string CardDataPw = "<card-data-password>";
        /// <summary>
        /// Static, so one legacy COM object serves every instance once LegacySetupFunction has
        /// created it.
        /// </summary>
        private static PINPad _pinPadLegacy = null;
        /// <summary>
        /// Static helper used by PpdPhoneHome to check whether the updater service is installed and
        /// running.
        /// </summary>
        private static IServiceUtilities _serviceUtilities = new Utility.ServiceUtilities();

        /// <summary>
        /// Per instance, not static, so a card captured through one instance cannot be matched by
        /// the Canadian debit calls of another instance. The secure swipe and manual entry methods
        /// set it, and the Canadian debit PIN and MAC methods read it.
        /// </summary>
        private Sd.SecureCardData _currentCard;
        /// <summary>
        /// Set by StartSlideShow in the exit step and cleared by StopSlideShow in the entry step;
        /// SlideShowTick advances slides only while it is set.
        /// </summary>
        private bool _slideShowRunning;
        /// <summary>
        /// Backing field for PpdUI; it stays null until the property is first read.
        /// </summary>
        private UI.UIModule _pinpadUi;

        /// <summary>
        /// Static, so a device object created through one instance is seen by every other instance
        /// in the process.
        /// </summary>
        static internal Ed.PinPadBaseClass MyPinPad
        {
            get { return _thePinPad; }
            set
            {
                // Once a test device has been injected, assigning null is ignored, so Close and
                // ClearDeviceName cannot discard the injected instance; any other value still
                // replaces it.
                if (hasBeenInjected && value == null)
                {
                    return;
                }

                _thePinPad = value;
            }
        }

        #endregion
        
        #region Public Methods

        #region Device Setup Methods

        /// <summary>
        /// Write-only; forwards to the static DeviceInteractions setting. SilentInit, DeviceUpdate
        /// and ApplyDeviceConfiguration read that setting directly, change it through this
        /// property, then put the saved value back.
        /// </summary>
        public bool SuppressStatusUi
        {
            set
            {
                DevAccess.DeviceInteractions.SuppressStatusUi = value;
            }
        }

        /// <summary>
        /// Write-only; forwards to the static DeviceInteractions setting, which GetConfiguredDevice
        /// also switches on for unattended devices.
        /// </summary>
        public bool SuppressUiPrompts
        {
            set
            {
                DevAccess.DeviceInteractions.SuppressUiPrompts = value;
            }
        }

        /// <summary>
        /// Stored statically on the base class, so it applies to any device object, including ones
        /// built later. While it is set, both manual entry methods return Cancelled without opening
        /// the device.
        /// </summary>
        public bool DisableManualEntry
        {
            get
            {
                return Ed.PinPadBaseClass.DisableManualEntry;
            }
            set
            {
                Ed.PinPadBaseClass.DisableManualEntry = value;
            }
        }

        /// <summary>
        /// Static on the base class, so the mode outlives Close and applies to the next device
        /// object built.
        /// </summary>
        public Ed.ContactlessMode ContactlessMode
        {
            get
            {
                return Ed.PinPadBaseClass.ContactlessMode;
            }
            set
            {
                Ed.PinPadBaseClass.ContactlessMode = value;
            }
        }

        /// <summary>
        /// Static on the base class; SilentInit(language) sets it before opening, so it stays in
        /// effect for later calls until it is set again.
        /// </summary>
        public Sd.Languages CurrentLanguage
        {
            get
            {
                return Ed.PinPadBaseClass.CurrentLanguage;
            }
            set
            {
                Ed.PinPadBaseClass.CurrentLanguage = value;
            }
        }

        /// <summary>
        /// Reads two machine-scope settings on every get: the first gives the configured device
        /// key, and that key is placed in the path of the second. Only the exact text "True" gives
        /// true; any other text, including "true", gives false. No device object is needed.
        /// </summary>
        public bool BatteryNotificationsEnabled
        {
            get
            {
                string configDev = SU.SettingsAccess.Settings.Read("SOFTWARE\\PIN Pad Device\\\\Pin Pad", SU.SettingScope.Machine);
                return SU.SettingsAccess.Settings.Read("SOFTWARE\\PIN Pad Device\\" + configDev + "\\Battery Notifications Enabled", SU.SettingScope.Machine) == "True";
            }
        }

        /// <summary>
        /// Static on the base class, so the value is shared by all instances and by every device
        /// object.
        /// </summary>
        public bool SuppressIdlePrompt
        {
            get
            {
                return Ed.PinPadBaseClass.SuppressIdlePrompt;
            }
            set
            {
                Ed.PinPadBaseClass.SuppressIdlePrompt = value;
            }
        }

        /// <summary>
        /// Static on the base class, so the value is shared by all instances and by every device
        /// object.
        /// </summary>
        public bool SuppressEmvTransactions
        {
            get
            {
                return Ed.PinPadBaseClass.SuppressEmvTransactions;
            }
            set
            {
                Ed.PinPadBaseClass.SuppressEmvTransactions = value;
            }
        }

        /// <summary>
        /// Static on the base class; the value set here is held for every device object built
        /// afterwards.
        /// </summary>
        public En.TransactionStateUpdate TransactionStateUpdate
        {
            get
            {
                return Ed.PinPadBaseClass.TransactionStateUpdate;
            }
            set
            {
                Ed.PinPadBaseClass.TransactionStateUpdate = value;
            }
        }

        /// <summary>
        /// With a non-null device, CreatePinPad returns early because MyPinPad is not null, and
        /// Close and ClearDeviceName cannot drop it, so every later call uses the injected object.
        /// </summary>
        internal static void InjectForUnitTesting(Ed.PinPadBaseClass pinDevice)
        {
            // The flag is cleared first so the setter accepts the assignment even when a null
            // device was injected before; it is set again straight afterwards.
            hasBeenInjected = false;
            MyPinPad = pinDevice;
            hasBeenInjected = true;
        }

        /// <summary>
        /// Builds the device object for the model name stored in settings. It does nothing when a
        /// device already exists or when the stored name cannot be loaded, so callers must check
        /// MyPinPad for null afterwards.
        /// </summary>
        internal static void CreatePinPad()
        {
            // Returning early keeps the existing device even when the stored name has since
            // changed, so a new name takes effect only after Close or ClearDeviceName has set
            // MyPinPad to null.
            if (MyPinPad != null)
            {
                return;
            }

            // Get the name of the device from the registry
            string deviceName;
            Ed.DeviceStorageResponse result;
            // The out name is used only when loading reports Success; any other response leaves
            // MyPinPad untouched, which for a first build means null.
            if (Ed.DeviceStorageResponse.Success != ( result = DeviceSettingRepository.LoadConfiguredDeviceName(out deviceName) ))
            {
                return;
            }

            // The case labels must match the stored device names exactly, including spacing and
            // the text in brackets. A name that is not listed leaves MyPinPad null, and callers
            // report that as no configured device.
            switch (deviceName)
            {
                case "VirtualDevice":
                    {
                        // The virtual device is only built in secure debug mode; in any other mode
                        // this name leaves MyPinPad null.
                        if (SU.Mode.isDebugSecure)
                        {
                            MyPinPad = new Ed.Virtual.VirtualDevice();
                        }

                        break;
                    }
                case "VeriFone PINPad 1000":
                    {
                        MyPinPad = new Ed.Serial.Verifone.PinPad1000();
                        break;
                    }
                case "Ingenico iUC285 (US EMV)":
                    {
                        MyPinPad = new Ed.Serial.Ingenico.Rba.RbaIuc285UsEmv();
                        break;
                    }
                case "Ingenico iSC250":
                    {
                        MyPinPad = new Ed.Serial.Ingenico.Rba.RbaIsc250();
                        break;    
                    }
                case "Ingenico iPP320":
                    {
                        MyPinPad = new Ed.Serial.Ingenico.Rba.RbaIpp320();
                        break;    
                    }
                case "Ingenico iPP320 (US EMV)":
                    {
                        MyPinPad = new Ed.Serial.Ingenico.Rba.RbaIpp320UsEmv();
                        break;
                    }
                case "Ingenico iPP320 (Canadian EMV)":
                    {
                        MyPinPad = new Ed.Serial.Ingenico.Cpx.Ipp320CaEmv();
                        break;
                    }
                case "Ingenico iPP320 (Canadian EMV Contactless)":
                    {
                        MyPinPad = new Ed.Serial.Ingenico.Rba.RbaIpp320CaEmv();
                        break;
                    }
                case "Ingenico iSC250 (US EMV)":
                    {
                        MyPinPad = new Ed.Serial.Ingenico.Rba.RbaIsc250UsEmv();
                        break;
                    }
                case "Ingenico iSC480":
                    {
                        MyPinPad = new Ed.Serial.Ingenico.Rba.RbaIsc480();
                        break;
                    }
                case "Ingenico iSC480 (US EMV)":
                    {
                        MyPinPad = new Ed.Serial.Ingenico.Rba.RbaIsc480UsEmv();
                        break;
                    }
                case "Ingenico iCMP Bluetooth (US EMV)":
                    {
                        MyPinPad = new Ed.Serial.Ingenico.Rba.RbaIcmp122UsEmv();
                        break;
                    }
                case "VeriFone Vx 810 (Canadian Debit)":
                    {
                        MyPinPad = new Ed.Serial.Verifone.Vx.Vx810CaDebit();
                        break;
                    }
                case "VeriFone Vx 820 (Canadian Debit)":
                    {
                        MyPinPad = new Ed.Serial.Verifone.Vx.Vx820CaDebit();
                        break;
                    }
                case "VeriFone Vx 820 (Canadian EMV)":
                    {
                        MyPinPad = new Ed.Serial.Verifone.Vx.Vx820CaEmv();
                        break;
                    }
                case "MagTek IPAD SC":
                    {
                        MyPinPad = new Ed.Usb.Magtek.Ipad.Ipad();
                        break;
                    }
                case "Back Office (US)":
                {
                    MyPinPad = new Ed.BackOffice.BackOfficeUs();
                    break;
                }
                case "Back Office (Canada)":
                {
                    MyPinPad = new Ed.BackOffice.BackOfficeCa();
                    break;
                }
                case "MagTek DynaPro SC":
                {
                    MyPinPad = new Ed.Usb.Magtek.Dynapro.Dynapro();
                    break;
                }
                default:
                {
                    MyPinPad = null;
                    break;
                }
            }

            if (MyPinPad == null && SU.Mode.isDebug && deviceName != null)
            {
                MyPinPad = null;
            }
        }
        
        /// <summary>
        /// Creates the UI module on first read and keeps it for this instance; assigning null makes
        /// the next read create a new one.
        /// </summary>
        private UI.UIModule PpdUI
        {
            get
            {
                if (_pinpadUi == null)
                {
                    _pinpadUi = new UI.UIModule();
                }

                return _pinpadUi;
            }
            set
            {
                _pinpadUi = value;
            }
        }

        /// <summary>
        /// Has the timer callback signature taking an object state. It advances one slide only when
        /// the device drives its slide show manually and the show is running on an initialised
        /// device. Each advance appends a timestamped line to tick.txt in the current directory.
        /// </summary>
        private void SlideShowTick(object state)
        {
            if (!MyPinPad.SupportsFeature(Ed.Features.ManualSlideShow))
            {
                return;
            }

            if (!_slideShowRunning || MyPinPad == null || !MyPinPad.DeviceInitialized)
            {
                return;
            }

            using (StreamWriter writer = new StreamWriter("tick.txt", append: true))
                writer.WriteLine(DateTime.Now + " tick");

            MyPinPad.DisplayNextSlide();
        }

        /// <summary>
        /// Called from StandardMethodExit for device calls. Devices with only an automated slide
        /// show get their timer reset so the show resumes after the call. For manual devices only
        /// the flag is set, and SlideShowTick advances the slides while it stays set.
        /// </summary>
        private void StartSlideShow()
        {
            if (MyPinPad == null)
            {
                return;
            }

            if (!MyPinPad.SupportsFeature(Ed.Features.ManualSlideShow) &&
                 MyPinPad.SupportsFeature(Ed.Features.AutomatedSlideShow))
            {
                MyPinPad.ResetSlideShowTimer();
            }

            _slideShowRunning = true;
        }

        /// <summary>
        /// Called from StandardMethodEnter only after that step has checked MyPinPad for null. The
        /// automated show is stopped on the device with false passed to it, and the flag is cleared
        /// so SlideShowTick stops advancing slides.
        /// </summary>
        private void StopSlideShow()
        {
            if (MyPinPad.SupportsFeature(Ed.Features.AutomatedSlideShow))
            {
                MyPinPad.StopSlideShow(false);
            }

            _slideShowRunning = false;
        }

        #endregion

        #region Standard Checks

        /// <summary>
        /// Common entry step for every public call. It opens the log and, when the call needs the
        /// device, runs a silent init and stops the slide show. The log is opened here even when a
        /// failure code is returned, so callers still pair this with StandardMethodExit in a
        /// finally block to close it.
        /// </summary>
        internal virtual Ed.ResponseCodes StandardMethodEnter(string method, bool usesDevice)
        {
            // The log is opened on every entry and closed on every exit, so nested calls such as
            // SupportsFeature inside another public method open and close it in matching pairs.
            Ut.Log.Open(); 
            Ut.Log.LogMessage("Entering method " + method);

            if (usesDevice)
            {
                // SilentInit runs before the null check because init is what creates the device
                // object when none exists yet.
                var initResult = SilentInit();

                // A missing device is checked before the init result so that callers get
                // NoDeviceConfigured rather than whatever code init returned.
                if (MyPinPad == null)
                {
                    return Ed.ResponseCodes.NoDeviceConfigured;
                }

                if (Ed.ResponseCodes.Success != initResult)
                {
                    return initResult;
                }

                // Any call that talks to the device stops the slide show first, so the terminal
                // screen is free; StandardMethodExit starts it again.
                StopSlideShow();
            }

            return Ed.ResponseCodes.Success;
        }

        /// <summary>
        /// Must be called once for every StandardMethodEnter, including on early returns, because
        /// it closes the log that the entry step opened.
        /// </summary>
        internal virtual void StandardMethodExit(string method, bool usesDevice)
        {
            Ut.Log.LogMessage("Exiting method " + method);

            if (usesDevice)
            {
                StartSlideShow();
            }

            Ut.Log.Close();
        }

        #endregion

        #region  Common Utilites

        /// <summary>
        /// Maps the update check to a result code. An optional update the user accepts installs and
        /// returns Cancelled, so the caller does not carry on with a device that has just been
        /// updated. A downgrade with no update returns DeviceDowngradeRequired. A downgrade with
        /// forceRequiredUpdate always returns DeviceUpdateRequired, whether or not the prompt was
        /// accepted. A delayed required prompt returns Cancelled only when the user accepts;
        /// otherwise the result is Success.
        /// </summary>
        internal Ed.ResponseCodes PerformDeviceUpdateRoutineCheck(bool forceRequiredUpdate)
        {
            bool deviceUpdate;
            bool deviceDowngrade;

            // The return code is not used. When updates are not supported or no device exists,
            // both flags stay false, no branch below matches and the method returns Success.
            CheckForDeviceUpdate(out deviceUpdate, out deviceDowngrade);

            // Because && stops at the first false operand, the optional prompt is shown only when
            // an update is available and no downgrade is flagged. Declining it falls through to
            // the later branches, none of which match without a downgrade, so the result is
            // Success.
            if (deviceUpdate && !deviceDowngrade && Hs.DeviceUpdateHelper.DelayedOptionalPrompt() == CrossPlatformDialogResults.Ok)
            {
                var updateResults = MyPinPad.DeviceUpdate();
                Hs.DeviceUpdateHelper.DisplayResults(updateResults == Ed.ResponseCodes.Success, GetResultMessage(updateResults));

                return Ed.ResponseCodes.Cancelled;
            }
            else if (deviceDowngrade && !deviceUpdate)
            {
                return Ed.ResponseCodes.DeviceDowngradeRequired;
            }
            else if (deviceDowngrade && forceRequiredUpdate)
            {
                bool signatureSupported;
                // The Emv support flag is passed to the prompt helpers under the name
                // signatureSupported.
                SupportsFeature(Ed.Features.Emv, out signatureSupported);

                CrossPlatformDialogResults updatePath = Hs.DeviceUpdateHelper.PromptForRequiredUpdate(signatureSupported);

                if (updatePath == CrossPlatformDialogResults.Ok)
                {
                    var updateResults = MyPinPad.DeviceUpdate();
                    Hs.DeviceUpdateHelper.DisplayResults(updateResults == Ed.ResponseCodes.Success, GetResultMessage(updateResults));
                }

                return Ed.ResponseCodes.DeviceUpdateRequired;
            }
            else if (deviceDowngrade)
            {
                bool signatureSupported;
                SupportsFeature(Ed.Features.Emv, out signatureSupported);

                CrossPlatformDialogResults updatePath = Hs.DeviceUpdateHelper.DelayedRequiredPrompt(signatureSupported);

                if (updatePath == CrossPlatformDialogResults.Ok)
                {
                    var updateResults = MyPinPad.DeviceUpdate();
                    Hs.DeviceUpdateHelper.DisplayResults(updateResults == Ed.ResponseCodes.Success, GetResultMessage(updateResults));

                    return Ed.ResponseCodes.Cancelled;
                }
            }

            return Ed.ResponseCodes.Success;
        }

        #endregion

        #region Infrastructure

        /// <summary>
        /// Order matters here: the CA key is downloaded first, then firmware, then forms. A failed
        /// key download stops the whole run before any device change is made.
        /// </summary>
        public Ed.ResponseCodes ApplyAnyAvailableUpdates(bool suppressUi)
        {
            try
            {
                Ed.ResponseCodes result = StandardMethodEnter(MethodBase.GetCurrentMethod().Name, true);

                if (Ed.ResponseCodes.Success != result)
                {
                    return result;
                }

                // Download CA key
                string status = "";
                // The updater fills in the status text, which is written to the log on failure.
                // suppressUi is passed on to the download as well as to the firmware and form
                // steps below.
                if (!_caKeyUpdator.DownloadKeyFromGateway(ref status, suppressUi))
                {
                    Ut.Log.LogStatus("Could not download CAKey file from the gateway\r\n\r\n" + status);
                    return Ed.ResponseCodes.Failure;
                }

                // Download and apply any available updates
                bool deviceUpdate;
                bool deviceDowngrade;

                result = CheckForDeviceUpdate(out deviceUpdate, out deviceDowngrade);
                // NotSupportedByDevice from the update check is not an error here, so devices
                // without firmware updates still go on to load forms.
                if (Ed.ResponseCodes.Success != result && Ed.ResponseCodes.NotSupportedByDevice != result)
                {
                    return result;
                }

                // When a downgrade is flagged, this method returns on this branch without loading
                // forms.
                if (deviceDowngrade)
                {
                    if (deviceUpdate)
                    {
                        // With both flags set, the firmware update runs and its result is returned
                        // directly, so forms are not loaded in this case even when the update
                        // succeeds.
                        result = DeviceUpdate(suppressUi);
                        return result;
                    }

                    return Ed.ResponseCodes.DeviceDowngradeRequired;
                }

                if (deviceUpdate)
                {
                    // A device that reports no update support at this point still goes on to load
                    // forms.
                    result = DeviceUpdate(suppressUi);
                    if (Ed.ResponseCodes.Success != result && Ed.ResponseCodes.NotSupportedByDevice != result)
                    {
                        return result;
                    }
                }

                // The status UI setting is saved and restored around LoadSlides so that the
                // caller's suppressUi choice applies only to this call. An exception thrown inside
                // LoadSlides skips the restore.
                bool currentUiMode = DevAccess.DeviceInteractions.SuppressStatusUi;
                DevAccess.DeviceInteractions.SuppressStatusUi = suppressUi;    
                // LoadSlides runs its own entry and exit steps, and it returns
                // NotSupportedByDevice without opening the device when forms are not supported.
                result = LoadSlides();

                // A device that cannot load forms still counts as a successful update run.
                if (result == Ed.ResponseCodes.NotSupportedByDevice)
                {
                    result = Ed.ResponseCodes.Success;
                }
                DevAccess.DeviceInteractions.SuppressStatusUi = currentUiMode;

                return result;
            }
            catch (Exception ex)
            {
                Ut.Log.LogMessage(ex.Message);
                return Ed.ResponseCodes.Failure;
            }
            finally
            {
                StandardMethodExit(MethodBase.GetCurrentMethod().Name, true);
            }
        }

        public Ed.ResponseCodes RebootDevice()
        {
            try
            {
                Ed.ResponseCodes result = StandardMethodEnter(MethodBase.GetCurrentMethod().Name, true);

                if (Ed.ResponseCodes.Success != result)
                {
                    return result;
                }

                if (MyPinPad == null)
                {
                    CreatePinPad();
                }

                if (MyPinPad != null)
                {
                    // The reboot is requested from the device object itself rather than through
                    // the DeviceInteractions layer.
                    result = MyPinPad.RebootDevice();
                }
                else
                {
                    result = Ed.ResponseCodes.NoDeviceConfigured;
                }

                return result;
            }
            catch (Exception ex)
            {
                Ut.Log.LogMessage(ex.Message);
                return Ed.ResponseCodes.Failure;
            }
            finally
            {
                StandardMethodExit(MethodBase.GetCurrentMethod().Name, true);
            }
        }

        /// <summary>
        /// Runs one setup action and closes the device before it, because a successful Init keeps
        /// the COM port open and the setup routines open it again themselves. A value that matches
        /// no case, including the combined DeviceUpdate and LoadForms flag, does nothing and
        /// returns the result from the entry step.
        /// </summary>
        internal virtual Ed.ResponseCodes PerformDeviceSetupFunction(Mi.DeviceSetupFunctions function)
        {
            try
            {
                Ed.ResponseCodes result = StandardMethodEnter(MethodBase.GetCurrentMethod().Name, true);

                if (Ed.ResponseCodes.Success != result)
                {
                    return result;
                }

                if (MyPinPad == null)
                {
                    CreatePinPad();
                }

                if (MyPinPad != null)
                {
                    // Common Init method does not release the ComPort on success
                    Close();

                    // Each branch calls a public method that runs its own entry step. That step's
                    // SilentInit opens the device again after the Close above, so each action
                    // starts with the device being opened anew.
                    switch (function)
                    {
                        case Mi.DeviceSetupFunctions.LoadForms:
                            result = LoadSlides();
                            break;

                        case Mi.DeviceSetupFunctions.DeviceUpdate:
                            // The current status UI setting is passed through, so the update keeps
                            // whatever suppression the caller set before this call.
                            result = ApplyAnyAvailableUpdates(DevAccess.DeviceInteractions.SuppressStatusUi);
                            break;

                        case Mi.DeviceSetupFunctions.LoadSettings:
                            result = EmvConfigureDevice();
                            break;

                        case (Mi.DeviceSetupFunctions.DeviceUpdate | Mi.DeviceSetupFunctions.LoadForms):
                            break;

                        case Mi.DeviceSetupFunctions.TestDevice:
                            // Init(false) skips the update check, so testing a device never starts
                            // a firmware prompt.
                            result = Init(false);
                            break;

                        default:
                            break;
                    }
                }
                else
                {
                    result = Ed.ResponseCodes.NoDeviceConfigured;
                }

                return result;
            }
            catch (Exception ex)
            {
                Ut.Log.LogMessage(ex.Message);
                return Ed.ResponseCodes.Failure;
            }
            finally
            {
                StandardMethodExit(MethodBase.GetCurrentMethod().Name, true);
            }
        }

        /// <summary>
        /// Runs the actions in ascending enum order, so they run in a fixed order whatever order
        /// the caller gives. NotSupportedByDevice is logged and skipped; any other failure stops
        /// the list and returns that code. Null or empty input fails.
        /// </summary>
        internal Ed.ResponseCodes PerformDeviceSetupFunctionList(List<Mi.DeviceSetupFunctions> functionsToRun)
        {
            try
            {
                // The device is not used at this level; every PerformDeviceSetupFunction call does
                // its own entry and exit.
                Ed.ResponseCodes result = StandardMethodEnter(MethodBase.GetCurrentMethod().Name, false);

                if (Ed.ResponseCodes.Success != result)
                {
                    return result;
                }

                if ((functionsToRun == null))
                {
                    Ut.Log.LogStatus("Invalid Input for Method: PerformDeviceSetupFunctionList - No Input Data");
                    return Ed.ResponseCodes.Failure;
                }

                if (!functionsToRun.Any())
                {
                    Ut.Log.LogStatus("Invalid Input for Method: PerformDeviceSetupFunctionList - Empty Input Data");
                    return Ed.ResponseCodes.Failure;
                }

                // The entry step ran with usesDevice false and did not build the device, so it is
                // built here. A missing device ends the list with NoDeviceConfigured before any
                // action runs.
                if (MyPinPad == null)
                {
                    CreatePinPad();
                }

                if (MyPinPad != null)
                {
                    // create a copy of the list, since we may possibly sort the list as is done in the next step below
                    // also sort the receieved functions so the important things are done first and also apply the same ordering
                    // used when applying the list of functions received in the ApplyDeviceConfiguration flow
                    List<Mi.DeviceSetupFunctions> functionsToRunCopy = functionsToRun.ToList(); //Just for short-hand naming reference
                    functionsToRunCopy.Sort();

                    foreach (Mi.DeviceSetupFunctions function in functionsToRunCopy)
                    {
                        // Each call closes the device before its action and the action opens it
                        // again, so actions in the list do not share one open session.
                        result = PerformDeviceSetupFunction(function);

                        if (Ed.ResponseCodes.NotSupportedByDevice == result)
                        {
                            Ut.Log.LogStatus("PerformDeviceSetupFunctionList - Function Skipped (Not Supported): " + function);
                        }
                        else if (Ed.ResponseCodes.Success != result)
                        {
                            Ut.Log.LogStatus("Error in Method: PerformDeviceSetupFunctionList - Function Failed: " + function);
                            // Actions after the failing one do not run; work already done by
                            // earlier actions is kept.
                            return result;
                        }
                    }

                    // Skipped actions leave NotSupportedByDevice in result, so it is reset here
                    // and the list as a whole reports success.
                    result = Ed.ResponseCodes.Success;
                }
                else
                {
                    Ut.Log.LogStatus("Invalid Input for Method: PerformDeviceSetupFunctionList - Device Configuration Error");
                    result = Ed.ResponseCodes.NoDeviceConfigured;
                }

                return result;
            }
            catch (Exception ex)
            {
                Ut.Log.LogMessage(ex.Message);
                return Ed.ResponseCodes.Failure;
            }
            finally
            {
                StandardMethodExit(MethodBase.GetCurrentMethod().Name, false);
            }
        }

        /// <summary>
        /// Opens the setup window and then closes the device, so the next call starts again with
        /// the settings the user just saved. A closed device is not opened here because usesDevice
        /// is false.
        /// </summary>
        public Ed.ResponseCodes EditSetup(params Ed.Features[] filters)
        {
            //Some devices will remain open and wont accept communications after an edit.
            //so we force a restart of the whole stack whenever an edit is composed
            if (_deviceInitialized)
            {
                Close();
            }

            Ed.ResponseCodes result = StandardMethodEnter(MethodBase.GetCurrentMethod().Name, false);

            if (Ed.ResponseCodes.Success != result)
            {
                return result;
            }

            DevAccess.DeviceSetup.ShowSetupWindow("PIN Pad Setup", filters);

            // Close runs whether or not the device was open. When it was not, it only drops the
            // device object, so the next call rebuilds it from the name the user may just have
            // changed.
            Close();

            StandardMethodExit(MethodBase.GetCurrentMethod().Name, false);

            return Ed.ResponseCodes.Success;
        }

        public Ed.ResponseCodes GetDeviceName(out string deviceName)
        {
            deviceName = "";

            Ed.ResponseCodes result = StandardMethodEnter(MethodBase.GetCurrentMethod().Name, false);

            if (Ed.ResponseCodes.Success != result)
            {
                return result;
            }

            if (MyPinPad == null)
            {
                CreatePinPad();
            }

            if (MyPinPad == null)
            {
                // This method reports DeviceNotConfigured, a different code from the
                // NoDeviceConfigured used by most other methods, so callers comparing codes must
                // check for this one here.
                result = Ed.ResponseCodes.DeviceNotConfigured;
            }
            else
            {
                // The name comes from the device object, so it is available without opening the
                // device.
                deviceName = MyPinPad.MyDeviceName;
                result = Ed.ResponseCodes.Success;           
            }

            StandardMethodExit(MethodBase.GetCurrentMethod().Name, false);

            return result;
        }

        /// <summary>
        /// Raises the cancel flag and then waits up to about one second, in 100 ms steps, for the
        /// device code to acknowledge it. The return value is only whether the acknowledgement
        /// arrived in time; the flag stays set either way.
        /// </summary>
        public bool SetCancel()
        {
            // The flag lives on the static interaction model. EmvStartTransaction reads it to turn
            // a Failure into Cancelled. ResetRuntimeProperties is called before the EMV prompt,
            // the debit or credit prompt and the update check to reset runtime state.
            DevAccess.DeviceInteractions.InteractionModel.Cancelled = true;

            DateTime start = DateTime.Now;
            // Elapsed time is measured with DateTime.Now, so the loop ends after about ten 100 ms
            // waits at most. For example, an acknowledgement set 250 ms in is seen after the third
            // wait, at about 300 ms.
            while ((DateTime.Now - start).TotalSeconds < 1 &&
                   !DevAccess.DeviceInteractions.InteractionModel.CancelAcknowledged)
            {
                Task.Delay(100).Wait();
            }

            // The flag is read once more after the loop, so an acknowledgement that arrives during
            // the last wait still counts.
            return DevAccess.DeviceInteractions.InteractionModel.CancelAcknowledged;
        }

        /// <summary>
        /// Stores the placeholder name and drops the device object, so the next CreatePinPad finds
        /// no matching model and leaves MyPinPad null. The out name is always returned empty.
        /// </summary>
        public Ed.ResponseCodes ClearDeviceName(out string deviceName)
        {
            deviceName = "";

            Ed.ResponseCodes result = StandardMethodEnter(MethodBase.GetCurrentMethod().Name, false);

            if (Ed.ResponseCodes.Success != result)
            {
                return result;
            }

            DeviceSettingRepository.SaveConfiguredDeviceName("No Device Configured");
            // When a test device has been injected, the setter ignores this null, so the injected
            // device stays in use although the stored name was cleared. The device is not closed
            // here, so _deviceInitialized keeps its value.
            MyPinPad = null;

            StandardMethodExit(MethodBase.GetCurrentMethod().Name, false);

            return result;
        }

        /// <summary>
        /// Creates the device when needed but never opens it, so it is cheap enough to be called
        /// before StandardMethodEnter in most methods. supported stays false whenever no device is
        /// configured.
        /// </summary>
        public virtual Ed.ResponseCodes SupportsFeature(Ed.Features feature, out bool supported)
        {
            // Set before the entry step, so every early return leaves supported false.
            supported = false;

            Ed.ResponseCodes result = StandardMethodEnter(MethodBase.GetCurrentMethod().Name, false);

            if (Ed.ResponseCodes.Success != result)
            {
                return result;
            }

            if (MyPinPad == null)
            {
                // The device is built directly here because usesDevice is false. This is how the
                // feature checks that many methods make before their own entry step end up
                // building the device object.
                CreatePinPad();
            }

            if (MyPinPad == null)
            {
                result = Ed.ResponseCodes.NoDeviceConfigured;
            }
            else
            {
                supported = MyPinPad.SupportsFeature(feature);
                result = Ed.ResponseCodes.Success;
            }

            StandardMethodExit(MethodBase.GetCurrentMethod().Name, false);

            return result;
        }

        public string GetResultMessage(Ed.ResponseCodes resultCode)
        {
            Ed.ResponseCodes result = StandardMethodEnter(MethodBase.GetCurrentMethod().Name, false);

            if (Ed.ResponseCodes.Success != result)
            {
                // A failed entry step gives null rather than a message, so callers must handle a
                // null string.
                return null;
            }

            // For NotSupportedByDevice, the last feature recorded as unsupported is added to the
            // message, for example "... : Signature".
            string message = Ed.PinPadBaseClass.GetResponseMessage(resultCode);

            if (resultCode == Ed.ResponseCodes.NotSupportedByDevice)
            {
                Ed.Features? feature = Ed.PinPadBaseClass.GetLastSavedUnsupportedFeature();

                if (feature.HasValue)
                {
                    message += " : " + feature.ToString();
                }
            }

            StandardMethodExit(MethodBase.GetCurrentMethod().Name, false);

            return message;
        }

        /// <summary>
        /// Reading the device type also switches all status UI and prompts off for unattended
        /// devices. That change stays in effect for later calls until something sets it again.
        /// </summary>
        public Ed.ResponseCodes GetConfiguredDevice(out Ed.DeviceTypes device)
        {
            device = Ed.DeviceTypes.NoDevice;

            Ed.ResponseCodes result = StandardMethodEnter(MethodBase.GetCurrentMethod().Name, false);

            if (Ed.ResponseCodes.Success != result)
            {
                return result;
            }

            if (MyPinPad == null)
            {
                CreatePinPad();
            }

            if (MyPinPad != null)
            {
                // The type is read from the device object without opening it. When no device
                // object can be built, device keeps NoDevice.
                device = MyPinPad.GetDeviceType();

                if(MyPinPad.SupportsFeature(Ed.Features.UnattendedDevices))
                {
                    DevAccess.DeviceInteractions.SuppressStatusUi = true;
                    DevAccess.DeviceInteractions.SuppressUiPrompts = true;
                }


                result = Ed.ResponseCodes.Success;
            }
            else
            {
                result = Ed.ResponseCodes.NoDeviceConfigured;
            }

            StandardMethodExit(MethodBase.GetCurrentMethod().Name, false);

            return result;
        }

        /// <summary>
        /// The support check comes before StandardMethodEnter so that an unsupported device returns
        /// without being opened. The finally block still runs StandardMethodExit on that path.
        /// </summary>
        public Ed.ResponseCodes LoadSlides()
        {
            try
            {
                bool supported;

                // The return code is not checked. When no device is configured, supported stays
                // false, so this method returns NotSupportedByDevice rather than
                // NoDeviceConfigured; the same holds for every method that checks its feature
                // before its own entry step.
                SupportsFeature(Ed.Features.LoadForms, out supported);

                if (!supported)
                {
                    return Ed.ResponseCodes.NotSupportedByDevice;
                }

                Ed.ResponseCodes result = StandardMethodEnter(MethodBase.GetCurrentMethod().Name, true);

                if (Ed.ResponseCodes.Success != result)
                {
                    return result;
                }

                if (MyPinPad == null)
                {
                    CreatePinPad();
                }

                if (MyPinPad != null)
                {
                    // Loading is left to the device object. The exit step in the finally block
                    // then restarts the slide show.
                    result = MyPinPad.LoadSlides();
                }
                else
                {
                    result = Ed.ResponseCodes.NoDeviceConfigured;
                }

                return result;
            }
            catch (Exception ex)
            {
                Ut.Log.LogMessage(ex.Message);
                return Ed.ResponseCodes.Failure;
            }
            finally
            {
                StandardMethodExit(MethodBase.GetCurrentMethod().Name, true);
            }
        }

        /// <summary>
        /// Compares the form versions as plain strings, so any difference, including "Unknown" on
        /// one side, counts as new forms being available. Devices without form versioning report no
        /// new forms and Success.
        /// </summary>
        public Ed.ResponseCodes CheckForUpdatedFormsForDevice(out bool newFormsAvailable)
        {
            newFormsAvailable = false;

            try
            {
                Ed.ResponseCodes result = StandardMethodEnter(MethodBase.GetCurrentMethod().Name, false);

                if (Ed.ResponseCodes.Success != result)
                {
                    return result;
                }

                bool formVersioningSupported;
                // The return code is ignored here too, so a missing device also gives Success with
                // newFormsAvailable false.
                SupportsFeature(Ed.Features.FormVersioning, out formVersioningSupported);

                if (!formVersioningSupported)
                {
                    newFormsAvailable = false;
                    return Ed.ResponseCodes.Success;
                }

                string deviceFormVersion;
                // Both version reads below run their own entry step with usesDevice true, so this
                // method opens the device even though its own entry step did not.
                result = GetFormVersionFromDevice(out deviceFormVersion);

                if (Ed.ResponseCodes.Success != result)
                {
                    return result;
                }

                string installationFormVersion;
                // The comparison is exact, for example "3.1" against "3.10" counts as different,
                // and so does "Unknown" against any real version.
                result = GetFormVersionFromInstallation(out installationFormVersion);

                // This is set even when the installation lookup failed; in that case the method
                // returns that failure code alongside it.
                newFormsAvailable = deviceFormVersion != installationFormVersion;

                return result;
            }
            catch (Exception ex)
            {
                Ut.Log.LogMessage(ex.Message);
                return Ed.ResponseCodes.Failure;
            }
            finally
            {
                StandardMethodExit(MethodBase.GetCurrentMethod().Name, false);
            }
        }

        public Ed.ResponseCodes GetFormVersionFromDevice(out string version)
        {
            // "Unknown" is the value returned on every failure path.
            version = "Unknown";

            try
            {
                bool formVersioningSupported;
                // Checked before the entry step, so a device without form versioning is never
                // opened and version stays "Unknown".
                SupportsFeature(Ed.Features.FormVersioning, out formVersioningSupported);

                if (!formVersioningSupported)
                {
                    return Ed.ResponseCodes.NotSupportedByDevice;
                }

                Ed.ResponseCodes result = StandardMethodEnter(MethodBase.GetCurrentMethod().Name, true);

                if (Ed.ResponseCodes.Success != result)
                {
                    return result;
                }

                // The version is read through the static DeviceInteractions layer on the device
                // opened by the entry step.
                result = DevAccess.DeviceInteractions.GetFormVersionFromDevice(out version);

                if (Ed.ResponseCodes.Success != result)
                {
                    return result;
                }
            }
            catch (Exception ex)
            {
                Ut.Log.LogMessage(ex.Message);
                return Ed.ResponseCodes.Failure;
            }
            finally
            {
                StandardMethodExit(MethodBase.GetCurrentMethod().Name, true);
            }

            // Reached only when the try block ends without returning, after the finally block has
            // already run the exit step.
            return Ed.ResponseCodes.Success;
        }

        public Ed.ResponseCodes GetFormVersionFromInstallation(out string version)
        {
            version = "Unknown";

            try
            {
                bool formVersioningSupported;
                SupportsFeature(Ed.Features.FormVersioning, out formVersioningSupported);

                if (!formVersioningSupported)
                {
                    return Ed.ResponseCodes.NotSupportedByDevice;
                }

                Ed.ResponseCodes result = StandardMethodEnter(MethodBase.GetCurrentMethod().Name, true);

                if (Ed.ResponseCodes.Success != result)
                {
                    return result;
                }

                // Here the version is asked of the device object rather than of the
                // DeviceInteractions layer used by GetFormVersionFromDevice.
                result = MyPinPad.GetFormVersionFromInstallation(out version);

                if (Ed.ResponseCodes.Success != result)
                {
                    return result;
                }
            }
            catch (Exception ex)
            {
                Ut.Log.LogMessage(ex.Message);
                return Ed.ResponseCodes.Failure;
            }
            finally
            {
                StandardMethodExit(MethodBase.GetCurrentMethod().Name, true);
            }

            return Ed.ResponseCodes.Success;
        }

        public Ed.ResponseCodes UpdateLogo()
        {
            try
            {
                bool supported;

                // The ShowLogo feature gates this method, the same feature ShowLogo itself checks.
                SupportsFeature(Ed.Features.ShowLogo, out supported);

                if (!supported)
                {
                    return Ed.ResponseCodes.NotSupportedByDevice;
                }

                Ed.ResponseCodes result = StandardMethodEnter(MethodBase.GetCurrentMethod().Name, true);

                if (Ed.ResponseCodes.Success != result)
                {
                    return result;
                }

                if (MyPinPad == null)
                {
                    CreatePinPad();
                }

                if (MyPinPad != null)
                {
                    result = MyPinPad.UpdateLogo();
                }
                else
                {
                    result = Ed.ResponseCodes.NoDeviceConfigured;
                }

                return result;
            }
            catch (Exception ex)
            {
                Ut.Log.LogMessage(ex.Message);
                return Ed.ResponseCodes.Failure;
            }
            finally
            {
                StandardMethodExit(MethodBase.GetCurrentMethod().Name, true);
            }
        }

        public Ed.ResponseCodes SlideShowSetup()
        {
            try
            {
                bool supported;

                SupportsFeature(Ed.Features.SlideShow, out supported);

                if (!supported)
                {
                    return Ed.ResponseCodes.NotSupportedByDevice;
                }

                Ed.ResponseCodes result = StandardMethodEnter(MethodBase.GetCurrentMethod().Name, true);

                if (Ed.ResponseCodes.Success != result)
                {
                    return result;
                }

                if (MyPinPad == null)
                {
                    CreatePinPad();
                }

                if (MyPinPad != null)
                {
                    // The setup model is given the current device and a new slide show model
                    // before the window opens, so settings from an earlier setup session are not
                    // carried over.
                    DevAccess.DeviceSetup.SetupModel.Ppd = MyPinPad;
                    DevAccess.DeviceSetup.SetupModel.SlideShowSetup = new Mi.ModelDeviceSlideShowSetup();

                    DevAccess.DeviceSlideShowSetup.ShowSlideShowSetup();

                    // Success is returned once the window call comes back; nothing about the
                    // user's choices in the window is reported.
                    return Ed.ResponseCodes.Success;
                }
                else
                {
                    result = Ed.ResponseCodes.NoDeviceConfigured;
                }

                return result;
            }
            catch (Exception ex)
            {
                Ut.Log.LogMessage(ex.Message);
                return Ed.ResponseCodes.Failure;
            }
            finally
            {
                StandardMethodExit(MethodBase.GetCurrentMethod().Name, true);
            }
        }

        /// <summary>
        /// Saves and restores the status UI setting around the update, and the finally block
        /// restores it even on early returns and exceptions.
        /// </summary>
        private Ed.ResponseCodes DeviceUpdate(bool suppressUi)
        {
            // The saved value is read from DeviceInteractions, the same setting the
            // SuppressStatusUi property writes, so the restore in the finally block puts back
            // exactly what was there.
            bool currentStatusUiSetting = DevAccess.DeviceInteractions.SuppressStatusUi;
            SuppressStatusUi = suppressUi;

            try
            {
                bool supported;

                // A missing device leaves supported false, so with no configured device this
                // returns NotSupportedByDevice, which ApplyAnyAvailableUpdates tolerates when no
                // downgrade is flagged.
                SupportsFeature(Ed.Features.DeviceUpdate, out supported);

                if (!supported)
                {
                    return Ed.ResponseCodes.NotSupportedByDevice;
                }

                Ed.ResponseCodes result = StandardMethodEnter(MethodBase.GetCurrentMethod().Name, true);

                if (Ed.ResponseCodes.Success != result)
                {
                    return result;
                }

                if (MyPinPad == null)
                {
                    CreatePinPad();
                }

                if (MyPinPad != null)
                {
                    result = MyPinPad.DeviceUpdate();
                }
                else
                {
                    result = Ed.ResponseCodes.NoDeviceConfigured;
                }

                return result;
            }
            catch (Exception ex)
            {
                Ut.Log.LogMessage(ex.Message);
                return Ed.ResponseCodes.Failure;
            }
            finally
            {
                SuppressStatusUi = currentStatusUiSetting;
                StandardMethodExit(MethodBase.GetCurrentMethod().Name, true);
            }
        }

        public Ed.ResponseCodes DeviceUpdate()
        {
            // Runs the update with status UI shown; the previous setting is restored when the
            // update returns.
            return DeviceUpdate(suppressUi: false);
        }

        public Ed.ResponseCodes SilentDeviceUpdate()
        {
            // Suppresses status UI only for this update; the previous setting is put back
            // afterwards.
            return DeviceUpdate(suppressUi: true);
        }

        /// <summary>
        /// Runtime interaction state is cleared before the check so that a cancel left over from an
        /// earlier prompt does not cut the check short.
        /// </summary>
        public Ed.ResponseCodes CheckForDeviceUpdate(out bool updateIsAvailable, out bool updateIsRequired)
        {
            updateIsAvailable = false;
            updateIsRequired = false;

            try
            {
                // usesDevice is false, so the check neither runs SilentInit nor stops the slide
                // show; Init can call it while it is still opening the device.
                Ed.ResponseCodes result = StandardMethodEnter(MethodBase.GetCurrentMethod().Name, false);

                if (Ed.ResponseCodes.Success != result)
                {
                    return result;
                }

                bool supported;

                SupportsFeature(Ed.Features.DeviceUpdate, out supported);

                if (!supported)
                {
                    return Ed.ResponseCodes.NotSupportedByDevice;
                }

                if (MyPinPad == null)
                {
                    CreatePinPad();
                }

                if (MyPinPad == null)
                {
                    result = Ed.ResponseCodes.Failure;
                }
                else
                {
                    DevAccess.DeviceInteractions.InteractionModel.ResetRuntimeProperties();
                    // The device object sets both flags. PerformDeviceUpdateRoutineCheck and
                    // ApplyAnyAvailableUpdates read the second one as a flagged downgrade.
                    result = MyPinPad.CheckForDeviceUpdate(out updateIsAvailable, out updateIsRequired);
                }

                return result;
            }
            catch (Exception ex)
            {
                Ut.Log.LogMessage(ex.Message);
                return Ed.ResponseCodes.Failure;
            }
            finally
            {
                StandardMethodExit(MethodBase.GetCurrentMethod().Name, false);
            }
        }

        public Ed.ResponseCodes VerifyConnectedDevice(out bool deviceIsCorrect)
        {
            deviceIsCorrect = false;

            try
            {
                Ed.ResponseCodes result = StandardMethodEnter(MethodBase.GetCurrentMethod().Name, false);

                if (Ed.ResponseCodes.Success != result)
                {
                    return result;
                }

                bool supported;

                SupportsFeature(Ed.Features.DeviceVerification, out supported);

                if (!supported)
                {
                    return Ed.ResponseCodes.NotSupportedByDevice;
                }

                if (MyPinPad == null)
                {
                    CreatePinPad();
                }

                if (MyPinPad == null)
                {
                    result = Ed.ResponseCodes.Failure;
                }
                else
                {
                    // The device object decides whether the connected terminal is correct;
                    // deviceIsCorrect stays false on every early return.
                    result = MyPinPad.VerifyConnectedDevice(out deviceIsCorrect);
                }

                return result;
            }
            catch (Exception ex)
            {
                Ut.Log.LogMessage(ex.Message);
                return Ed.ResponseCodes.Failure;
            }
            finally
            {
                StandardMethodExit(MethodBase.GetCurrentMethod().Name, false);
            }
        }

        /// <summary>
        /// When the updater service is installed and running, the version is reported through it;
        /// otherwise the older phone home route is used.
        /// </summary>
        public static void PpdPhoneHome(string terminalId)
        {
            // The service must be both installed and running; a stopped service sends the report
            // through the older route below.
            if (_serviceUtilities.IsServiceInstalled("CalraNix") && _serviceUtilities.IsServiceRunning("CalraNix"))
            {
                // The version sent comes from GetPpdVersion, which reads UpdatePath.xml. There is
                // no try block here, so an exception from that read reaches the caller.
                new CalraNix.Common.Classes.PhoneHomeHandler().SendPhoneHomeRequest("PinPadDevice", terminalId, "", "", "", GetPpdVersion());
                return;
            }

            // The older route sends the application and the terminal ID but no version string.
            Updater.PhoneHome outdatedUpdate = new Updater.PhoneHome();
            outdatedUpdate.ReportHome(Common.Utilities.Utilities.SupportedApps.PinPadDevice, terminalId);
        }

        internal static string GetPpdFile()
        {
            // The path is the common application folder followed by the fixed subfolders
            // XpressLink2 and PinPadDevice.
            return Path.Combine(Utility.CrossPlatformUtilities.GetCommonApplicationFolder(), "XpressLink2", "PinPadDevice", "UpdatePath.xml");
        }

        /// <summary>
        /// Takes the text after the first colon on the second line of UpdatePath.xml. For a line
        /// "Version:2.3.4" this gives "2.3.4". A file shorter than two lines, or a line with no
        /// colon, throws; an empty value falls back to "1.0.1".
        /// </summary>
        internal static string GetPpdVersion()
        {
            // Only the second element of the split is used, so text after a second colon is
            // dropped: "Version:2.3:4" gives "2.3". A line "Version:" gives an empty string and
            // therefore the fallback.
            string version = File.ReadAllLines(GetPpdFile())[1].Split(':')[1];

            if (string.IsNullOrEmpty(version))
            {
                return "1.0.1";
            }

            return version;
        }
        #endregion
          
        #region Internal Use Only

        /// <summary>
        /// Opens the device once; later calls return Success while _deviceInitialized is set. When
        /// checkForUpdate is true, a required update or downgrade closes the device again and
        /// returns that code, so nothing runs on a device that must be updated first.
        /// </summary>
        private Ed.ResponseCodes Init(bool checkForUpdate)
        {
            try
            {
                // usesDevice is false here because StandardMethodEnter with true calls SilentInit,
                // which would come back into this method.
                Ed.ResponseCodes result = StandardMethodEnter(MethodBase.GetCurrentMethod().Name, false);

                if (Ed.ResponseCodes.Success != result)
                {
                    return result;
                }

                // The flag is static, so once any instance has opened the device, Init on every
                // instance returns Success without touching it.
                if (_deviceInitialized)
                {
                    return Ed.ResponseCodes.Success;
                }

                if (MyPinPad == null)
                {
                    CreatePinPad();
                }

                if (MyPinPad == null)
                {
                    return Ed.ResponseCodes.NoDeviceConfigured;
                }

                // When the device object already reports itself initialised, this block is skipped
                // and Success is returned without setting _deviceInitialized.
                if (!MyPinPad.DeviceInitialized)
                {
                    La.PerformanceLogger.Logger.LogTimeStamp(La.TimingTags.InitDeviceStart);

                    // The device is opened by name through the static DeviceInteractions layer,
                    // using the name of the object built above.
                    result = DevAccess.DeviceInteractions.Init(MyPinPad.MyDeviceName);
                    // The flag follows only the open result; the update check below can still
                    // clear it.
                    _deviceInitialized = (Ed.ResponseCodes.Success == result);

                    bool deviceUpdateSupported;
                    // This nested check runs its entry step with usesDevice false, so it does not
                    // start another init.
                    SupportsFeature(Ed.Features.DeviceUpdate, out deviceUpdateSupported);

                    if (_deviceInitialized && deviceUpdateSupported && checkForUpdate)
                    {
                        // forceRequiredUpdate is false, so a downgrade flagged with an update
                        // shows the delayed prompt. If the user accepts, the update runs and Init
                        // returns Cancelled while the device stays marked open.
                        result = PerformDeviceUpdateRoutineCheck(forceRequiredUpdate: false);
                    }

                    // Treat initialization as failed in the case of a device update - Update should be performed before use.
                    // Prompting the user to update to a different device while in the middle of a transaction is a bad user experience
                    if (result == Ed.ResponseCodes.DeviceUpdateRequired || result == Ed.ResponseCodes.DeviceDowngradeRequired)
                    {
                        // The port is closed on the device object directly, not through ShowClose,
                        // and the object itself is kept; only the flag is cleared, so the next
                        // Init tries to open it again.
                        MyPinPad.Close();
                        _deviceInitialized = false;
                    }

                    La.PerformanceLogger.Logger.LogTimeStamp(La.TimingTags.InitDeviceComplete);
                }
                return result;
            }
            catch (Exception ex)
            {
                Ut.Log.LogMessage(ex.Message);
                // Any exception while opening is reported as DeviceInitError rather than Failure,
                // and the entry step passes that code on to the calling method.
                return Ed.ResponseCodes.DeviceInitError;
            }
            finally
            {
                StandardMethodExit(MethodBase.GetCurrentMethod().Name, false);
            }
        }

        public Ed.ResponseCodes Init()
        {
            return Init(true);
        }

        /// <summary>
        /// Status UI is suppressed only for the length of the init and then put back, so other
        /// calls keep the caller's setting. Update checks are skipped.
        /// </summary>
        public Ed.ResponseCodes SilentInit()
        {
            bool initialStatus = DevAccess.DeviceInteractions.SuppressStatusUi;
            // Set through the property, which writes the same DeviceInteractions setting that was
            // read just before.
            SuppressStatusUi = true;
            Ed.ResponseCodes result = Init(false);
            SuppressStatusUi = initialStatus;

            return result;
        }

        public Ed.ResponseCodes SilentInit(Sd.Languages language)
        {
            // The language is stored on the static base class first, so it is in place when the
            // device opens and remains set for later calls.
            CurrentLanguage = language;
            return SilentInit();
        }

        public Ed.ResponseCodes Close()
        {
            // Closes the device and takes it offline, then drops the device object.
            return Close(true);
        }

        public Ed.ResponseCodes CloseComPort()
        {
            // Passes false, so ShowClose runs with PreventDeviceOffline set; the port is released
            // and the device object is still dropped.
            return Close(false);
        }

        /// <summary>
        /// Closes the device and always drops the device object, so the next call builds a new one
        /// from settings. With BringDeviceOffline false the port is released but the device is not
        /// idled.
        /// </summary>
        private Ed.ResponseCodes Close(bool BringDeviceOffline = true)
        {
            try
            {
                Ed.ResponseCodes result = StandardMethodEnter(MethodBase.GetCurrentMethod().Name, false);

                if (Ed.ResponseCodes.Success != result)
                {
                    return result;
                }

                // Nothing was opened, so only the device object is dropped.
                if (!_deviceInitialized)
                {
                    MyPinPad = null;
                    return Ed.ResponseCodes.Success;
                }

                if (MyPinPad == null)
                {
                    result = Ed.ResponseCodes.NoDeviceConfigured;
                }
                else if (MyPinPad.DeviceInitialized)
                {
                    // Some old devices that support only the standard request response communication protocols require special 
                    // consideration to ensure that the device is idled (taken offline) after a terminating communications session.
                    DevAccess.DeviceInteractions.InteractionModel.PreventDeviceOffline = !BringDeviceOffline;
                    // PreventDeviceOffline keeps the value set here after the close, so a later
                    // close or PIN session sees it until something sets it again.
                    result = DevAccess.DeviceInteractions.ShowClose();
                }
                else
                {
                    result = Ed.ResponseCodes.Success;
                }

                // The device counts as still open only when the close failed, but the object is
                // dropped either way, so a later Init builds a new device.
                _deviceInitialized = !(Ed.ResponseCodes.Success == result);
                MyPinPad = null;

                return result;
            }
            catch (Exception ex)
            {
                Ut.Log.LogMessage(ex.Message);
                return Ed.ResponseCodes.Failure;
            }
            finally
            {
                StandardMethodExit(MethodBase.GetCurrentMethod().Name, false);
            }
        }

        /// <summary>
        /// Re-opens the device silently. An uninitialised device is simply opened; an open one is
        /// closed first. A failed close is returned without trying to open it again.
        /// </summary>
        public Ed.ResponseCodes Reset()
        {
            try
            {
                Ed.ResponseCodes result = StandardMethodEnter(MethodBase.GetCurrentMethod().Name, true);

                if (Ed.ResponseCodes.Success != result)
                {
                    return result;
                }

                // The entry step has already run SilentInit, so _deviceInitialized is set here
                // unless the device object reported itself initialised without this class opening
                // it; the usual path is therefore a close followed by a reopen.
                if (!_deviceInitialized)
                {
                    return SilentInit();
                }

                // Close drops the device object and SilentInit rebuilds it from the stored name,
                // so a reset also picks up a changed configuration.
                result = Close();

                if (Ed.ResponseCodes.Success != result)
                {
                    return result;
                }

                result = SilentInit();
                return result;
            }
            catch (Exception ex)
            {
                Ut.Log.LogMessage(ex.Message);
                return Ed.ResponseCodes.Failure;
            }
            finally
            {
                StandardMethodExit(MethodBase.GetCurrentMethod().Name, true);
            }
        }

        public Ed.ResponseCodes PromptCardSwipe(
            out string trackData,
            out string track1,
            out string track2,
            out string track3,
            out string CcNum,
            out string expMonth,
            out string expYear,
            out string name)
        {
            // All outputs start empty, so every early return hands back empty strings.
            trackData = track1 = track2 = track3 = CcNum = expMonth = expYear = name = "";

            try
            {
                bool supported;
                SupportsFeature(Ed.Features.Swipe, out supported);

                if (!supported)
                {
                    return Ed.ResponseCodes.NotSupportedByDevice;
                }

                Ed.ResponseCodes result = StandardMethodEnter(MethodBase.GetCurrentMethod().Name, true);

                if (Ed.ResponseCodes.Success != result)
                {
                    return result;
                }

                // A new card object is created per call with the SSL security model, and its
                // values are copied to the out strings only when the swipe returns Success.
                Sd.CardData card = new Sd.CardData(Common.Utilities.Helper.SecurityModel.Ssl, CardDataPw);
                result = DevAccess.DeviceInteractions.Swipe(card);

                if (Ed.ResponseCodes.Success == result)
                {
                    trackData = card.TrackData;
                    track1 = card.Track1;
                    track2 = card.Track2;
                    CcNum = card.Account;
                    expMonth = card.ExpirationMonth;
                    expYear = card.ExpirationYear;
                    name = card.Name;
                }

                return result;
            }
            catch (Exception ex)
            {
                Ut.Log.LogMessage(ex.Message);
                return Ed.ResponseCodes.Failure;
            }
            finally
            {
                StandardMethodExit(MethodBase.GetCurrentMethod().Name, true);
            }
        }

        /// <summary>
        /// cardDataOut refers to the same object as cardDetails, so the device fills in the
        /// caller's object directly. A clone is kept in _currentCard for the later Canadian debit
        /// PIN and MAC calls to match against.
        /// </summary>
        public Ed.ResponseCodes PromptSecureCardSwipeWithAmount(
            Sd.SecureCardData cardDetails,
            out Sd.SecureCardData cardDataOut,
            int amount,
            bool isRefundType,
            Ed.TransactionTypes transactionType)
        {
            cardDataOut = cardDetails;

            bool supported;
            // The feature check comes before the null check, so an unsupported device returns
            // NotSupportedByDevice even when cardDetails is null.
            SupportsFeature(Ed.Features.SwipeWithAmount, out supported);

            if (!supported)
            {
                return Ed.ResponseCodes.NotSupportedByDevice;
            }

            // Without a modulus the card data cannot be encrypted, so the call fails before the
            // device is touched.
            if (cardDetails == null || cardDetails.Modulus == null)
            {
                return Ed.ResponseCodes.Failure;
            }

            try
            {
                Ed.ResponseCodes result = StandardMethodEnter(MethodBase.GetCurrentMethod().Name, true);

                if (Ed.ResponseCodes.Success != result)
                {
                    return result;
                }

                result = DevAccess.DeviceInteractions.SecureSwipeWithAmount(cardDataOut, amount, isRefundType, transactionType);
                // The clone is taken whatever the swipe result, so a failed or cancelled swipe
                // still replaces the card that later Canadian debit calls compare against.
                _currentCard = (Sd.SecureCardData)cardDataOut.Clone();

                return result;
            }
            catch (Exception ex)
            {
                Ut.Log.LogMessage(ex.Message);
                return Ed.ResponseCodes.Failure;
            }
            finally
            {
                StandardMethodExit(MethodBase.GetCurrentMethod().Name, true);
            }
        }

        public Ed.ResponseCodes PromptSecureCardSwipe(Sd.SecureCardData cardDetails, out Sd.SecureCardData cardDataOut)
        {
            cardDataOut = cardDetails;

            bool supported;
            SupportsFeature(Ed.Features.Swipe, out supported);

            if (!supported)
            {
                return Ed.ResponseCodes.NotSupportedByDevice;
            }

            if (cardDetails == null || cardDetails.Modulus == null)
            {
                return Ed.ResponseCodes.Failure;
            }

            try
            {
                Ed.ResponseCodes result = StandardMethodEnter(MethodBase.GetCurrentMethod().Name, true);

                if (Ed.ResponseCodes.Success != result)
                {
                    return result;
                }

            
                // The secure swipe fills the caller's object in place, because cardDataOut and
                // cardDetails are one reference.
                result = DevAccess.DeviceInteractions.SecureSwipe(cardDataOut);

                bool deviceWillCalculateEncryption;
                // When the device does not encrypt the swipe itself, it is encrypted here on the
                // host before the copy is taken, so _currentCard always holds the encrypted form.
                SupportsFeature(Ed.Features.DeviceEncryption, out deviceWillCalculateEncryption);

                if (!deviceWillCalculateEncryption)
                {
                    // Host-side encryption runs whatever the swipe result, before the clone below
                    // is taken.
                    cardDataOut.GenerateEncryptedSwipe();
                }
                
                
                _currentCard = (Sd.SecureCardData)cardDataOut.Clone();

                return result;
            }
            catch (Exception ex)
            {
                Ut.Log.LogMessage(ex.Message);
                return Ed.ResponseCodes.Failure;
            }
            finally
            {
                StandardMethodExit(MethodBase.GetCurrentMethod().Name, true);
            }
        }

        public Ed.ResponseCodes PromptCardSwipeExtended(
            string publicKey,
            out string trackData,
            out string track1,
            out string track2,
            out string track3,
            out string creditCard,
            out string expMonth,
            out string expYear,
            out string name,
            out string cardEntryMethod,
            out string additionalDetails)
        {
            // int.MinValue tells the extended call that no amount was given, so a plain secure
            // swipe is used.
            return PromptCardSwipeExtended2(publicKey, out trackData, out track1, out track2, out track3, out creditCard, out expMonth, out expYear, out name, out cardEntryMethod, out additionalDetails, int.MinValue, false, Ed.TransactionTypes.Unknown);
        }

        public Ed.ResponseCodes PromptCardSwipeExtended2(
            string publicKey,
            out string trackData,
            out string track1,
            out string track2,
            out string track3,
            out string creditCard,
            out string expMonth,
            out string expYear,
            out string name,
            out string cardEntryMethod,
            out string additionalDetails,
            int amount,
            bool isRefundType,
            Ed.TransactionTypes transactionType)
        {
            trackData = track1 = track2 = track3 = expMonth = expYear = name = creditCard = cardEntryMethod = additionalDetails = String.Empty;

            bool supported;
            SupportsFeature(Ed.Features.Swipe, out supported);
            if (!supported)
            {
                return Ed.ResponseCodes.NotSupportedByDevice;
            }

            // The card object is built from the caller's public key before the entry step, and
            // every output below is read from it.
            Sd.SecureCardData cardDetails = new Sd.SecureCardData(publicKey);

            try
            {
                Ed.ResponseCodes result = StandardMethodEnter(MethodBase.GetCurrentMethod().Name, true);

                if (Ed.ResponseCodes.Success != result)
                {
                    return result;
                }

                // Any real amount, including zero or a negative value, selects the swipe with
                // amount.
                if (amount != int.MinValue)
                {
                    result = DevAccess.DeviceInteractions.SecureSwipeWithAmount(cardDetails, amount, isRefundType, transactionType);
                }
                else
                {
                    result = DevAccess.DeviceInteractions.SecureSwipe(cardDetails);
                }

                // The card is cloned even when the swipe failed, which replaces the card that
                // later Canadian debit calls match against.
                _currentCard = (Sd.SecureCardData)cardDetails.Clone();

                // The entry method is returned as the enum value's name rather than its number.
                cardEntryMethod = cardDetails.CardEntryMethod.ToString();

                // The name is copied only when present; otherwise name stays an empty string.
                if (!Sd.SensitiveString.IsNullOrEmpty(cardDetails.Name))
                {
                    name = cardDetails.Name.ToString();
                }

                // Each value is fetched through the internal value helper and may be null, in
                // which case the matching output below becomes an empty string.
                Sd.SensitiveString catdata = SecureCardDataInternalValueUtility.GetValue(Sd.InternalDataTypeToReturn.TrackData, cardDetails);
                Sd.SensitiveString track1atdata = SecureCardDataInternalValueUtility.GetValue(Sd.InternalDataTypeToReturn.Track1, cardDetails);
                Sd.SensitiveString track2atdata = SecureCardDataInternalValueUtility.GetValue(Sd.InternalDataTypeToReturn.Track2, cardDetails);
                Sd.SensitiveString track3atdata = SecureCardDataInternalValueUtility.GetValue(Sd.InternalDataTypeToReturn.Track3, cardDetails);
                Sd.SensitiveString expmonatdata = SecureCardDataInternalValueUtility.GetValue(Sd.InternalDataTypeToReturn.ExpMonth, cardDetails);
                Sd.SensitiveString expyeatdata = SecureCardDataInternalValueUtility.GetValue(Sd.InternalDataTypeToReturn.ExpYear, cardDetails);
                Sd.SensitiveString accountatdata = SecureCardDataInternalValueUtility.GetValue(Sd.InternalDataTypeToReturn.CcNumber, cardDetails);

                trackData = catdata == null ? string.Empty : catdata.ToString(); 
                track1 =track1atdata == null? string.Empty: track1atdata.ToString();
                track2=track2atdata  == null? string.Empty: track2atdata.ToString();
                track3= track3atdata  == null? string.Empty: track3atdata.ToString(); 
                expMonth=expmonatdata  == null? string.Empty: expmonatdata.ToString();
                expYear=expyeatdata  == null? string.Empty: expyeatdata.ToString();
                creditCard=accountatdata == null ? string.Empty : accountatdata.ToString();
                // The device name is added in braces, for example "{DeviceUsed:Ingenico iPP320}".
                additionalDetails = additionalDetails + "{DeviceUsed:" + MyPinPad.MyDeviceName + "}";
                return result;
            }
            catch (Exception ex)
            {
                Ut.Log.LogMessage(ex.Message);
                return Ed.ResponseCodes.Failure;
            }
            finally
            {
                StandardMethodExit(MethodBase.GetCurrentMethod().Name, true);
            }
        }

        public Ed.ResponseCodes PromptManualCardData(
            int promptOption,
            out string trackData,
            out string track1,
            out string track2,
            out string track3,
            out string CcNum,
            out string expMonth,
            out string expYear,
            out string name)
        {
            trackData = track1 = track2 = track3 = CcNum = expMonth = expYear = name = "";

            try
            {
                bool supported;
                SupportsFeature(Ed.Features.PromptManualCardData, out supported);

                if (!supported)
                {
                    return Ed.ResponseCodes.NotSupportedByDevice;
                }
                else if (Ed.PinPadBaseClass.DisableManualEntry)
                {
                    // Disabled manual entry is reported as Cancelled, not NotSupportedByDevice,
                    // and the device is not opened.
                    return Ed.ResponseCodes.Cancelled;
                }

                Ed.ResponseCodes result = StandardMethodEnter(MethodBase.GetCurrentMethod().Name, true);

                if (Ed.ResponseCodes.Success != result)
                {
                    return result;
                }

                Sd.CardData card = new Sd.CardData(Common.Utilities.Helper.SecurityModel.Ssl, CardDataPw);
                // promptOption is cast to ManualCardEntryOptions unchecked; an undefined value
                // still reaches the device code.
                result = DevAccess.DeviceInteractions.ManualCardData((Ed.ManualCardEntryOptions)promptOption, card);

                if (Ed.ResponseCodes.Success == result)
                {
                    trackData = card.TrackData;
                    track1 = card.Track1;
                    track2 = card.Track2;
                    CcNum = card.Account;
                    expMonth = card.ExpirationMonth;
                    expYear = card.ExpirationYear;
                    name = card.Name;
                }

                return result;
            }
            catch (Exception ex)
            {
                Ut.Log.LogMessage(ex.Message);
                return Ed.ResponseCodes.Failure;
            }
            finally
            {
                StandardMethodExit(MethodBase.GetCurrentMethod().Name, true);
            }

        }

        public Ed.ResponseCodes PromptSecureManualCardData(int promptOption, Sd.SecureCardData cardData)
        {
            bool supported;
            SupportsFeature(Ed.Features.PromptManualCardData, out supported);

            if (!supported)
            {
                return Ed.ResponseCodes.NotSupportedByDevice;
            }
            else if (Ed.PinPadBaseClass.DisableManualEntry)
            {
                return Ed.ResponseCodes.Cancelled;
            }

            // Checked after the feature and manual entry checks, so those codes take priority over
            // Failure for a null card.
            if (cardData == null || cardData.Modulus == null)
            {
                return Ed.ResponseCodes.Failure;
            }

            try
            {
                Ed.ResponseCodes result = StandardMethodEnter(MethodBase.GetCurrentMethod().Name, true);

                if (Ed.ResponseCodes.Success != result)
                {
                    return result;
                }

                // promptOption is cast unchecked here as well, so an undefined value still reaches
                // the device code.
                result = DevAccess.DeviceInteractions.SecureManualCardData((Ed.ManualCardEntryOptions)promptOption, cardData);

                // The clone is taken whatever the result, so this manual entry becomes the card
                // that the Canadian debit calls match against.
                _currentCard = (Sd.SecureCardData)cardData.Clone();

                return result;
            }
            catch (Exception ex)
            {
                Ut.Log.LogMessage(ex.Message);
                return Ed.ResponseCodes.Failure;
            }
            finally
            {
                StandardMethodExit(MethodBase.GetCurrentMethod().Name, true);
            }
        }

        public Ed.ResponseCodes ConfirmAmount(
            Sd.Languages language,
            Ed.TransactionTypes transactionType,
            int amount,
            out bool yesOrNo)
        {
            yesOrNo = false;

            bool supported;
            SupportsFeature(Ed.Features.ConfirmAmount, out supported);

            if (!supported)
            {
                return Ed.ResponseCodes.NotSupportedByDevice;
            }

            try
            {
                Ed.ResponseCodes result = StandardMethodEnter(MethodBase.GetCurrentMethod().Name, true);

                if (Ed.ResponseCodes.Success != result)
                {
                    return result;
                }

                // The language is passed for this call only and does not change CurrentLanguage;
                // the amount is passed as an int unchanged.
                result = DevAccess.DeviceInteractions.ConfirmAmount(language, transactionType, amount, out yesOrNo);

                return result;
            }
            catch (Exception ex)
            {
                Ut.Log.LogMessage(ex.Message);
                return Ed.ResponseCodes.Failure;
            }
            finally
            {
                StandardMethodExit(MethodBase.GetCurrentMethod().Name, true);
            }
        }

        public Ed.ResponseCodes PromptDebitOrCredit(out Ed.CardTypes cardType)
        {
            cardType = Ed.CardTypes.Undefined;

            try
            {
                bool supported;
                SupportsFeature(Ed.Features.PromptDebitCredit, out supported);

                if (!supported)
                {
                    return Ed.ResponseCodes.NotSupportedByDevice;
                }

                Ed.ResponseCodes result = StandardMethodEnter(MethodBase.GetCurrentMethod().Name, true);

                if (Ed.ResponseCodes.Success != result)
                {
                    return result;
                }
                
                // Runtime interaction state is reset before the prompt, as it is before the EMV
                // prompt and the update check.
                DevAccess.DeviceInteractions.InteractionModel.ResetRuntimeProperties();
                result = DevAccess.DeviceInteractions.DebitOrCredit(out cardType);

                return result;
            }
            catch (Exception ex)
            {
                Ut.Log.LogMessage(ex.Message);
                return Ed.ResponseCodes.Failure;
            }
            finally
            {
                StandardMethodExit(MethodBase.GetCurrentMethod().Name, true);
            }
        }

        public Ed.ResponseCodes PromptDebitPin(
            string CcNum,
            string amount,
            out string pinBlock,
            out string pinKey)
        {
            pinBlock = pinKey = "";

            bool supported;
            SupportsFeature(Ed.Features.DebitPin, out supported);

            if (!supported)
            {
                return Ed.ResponseCodes.NotSupportedByDevice;
            }

            // usesDevice is false here because PromptDebitPinEx does its own device entry and
            // exit.
            Ed.ResponseCodes result = StandardMethodEnter(MethodBase.GetCurrentMethod().Name, false);

            if (Ed.ResponseCodes.Success != result)
            {
                return result;
            }

            // The title is fixed; callers that need another title call PromptDebitPinEx directly.
            result = PromptDebitPinEx("Please Enter PIN", CcNum, amount, out pinBlock, out pinKey);

            StandardMethodExit(MethodBase.GetCurrentMethod().Name, false);

            return result;
        }

        public Ed.ResponseCodes TestDevice()
        {
            // Unlike most device calls, this method checks no feature and has no try block; the
            // entry step, the DeviceInteractions test and the exit step run in sequence.
            Ed.ResponseCodes result = StandardMethodEnter(MethodBase.GetCurrentMethod().Name, true);

            if (Ed.ResponseCodes.Success != result)
            {
                return result;
            }

            result = DevAccess.DeviceInteractions.TestDevice();
            StandardMethodExit(MethodBase.GetCurrentMethod().Name, true);
            return result;
        }

        public Ed.ResponseCodes PromptDebitPinEx(
            string title,
            string CcNum,
            string amount,
            out string pinBlock,
            out string pinKey)
        {
            pinBlock = pinKey = "";

            try
            {
                // Set before the entry step and not reset here, so the device is kept from going
                // offline during the PIN session and for later closes until something sets it
                // again.
                DevAccess.DeviceInteractions.InteractionModel.PreventDeviceOffline = true;
                Ed.ResponseCodes result = StandardMethodEnter(MethodBase.GetCurrentMethod().Name, true);

                if (Ed.ResponseCodes.Success != result)
                {
                    return result;
                }

                bool supported;
                // The feature is checked after the entry step here, so the device is opened, and
                // PreventDeviceOffline is already set, even when the device has no debit PIN
                // support.
                SupportsFeature(Ed.Features.DebitPin, out supported);

                if (!supported)
                {
                    return Ed.ResponseCodes.NotSupportedByDevice;
                }

                result = DevAccess.DeviceInteractions.DebitPin(title, CcNum, amount, out pinBlock, out pinKey);

                return result;
            }
            catch (Exception ex)
            {
                Ut.Log.LogMessage(ex.Message);
                return Ed.ResponseCodes.Failure;
            }
            finally
            {
                StandardMethodExit(MethodBase.GetCurrentMethod().Name, true);
            }
        }

        public Ed.ResponseCodes PromptSignature(
            string title,
            out string fileName)
        {
            bool supported;
            SupportsFeature(Ed.Features.Signature, out supported);

            if (!supported)
            {
                // On this path fileName is null rather than an empty string.
                fileName = null;
                return Ed.ResponseCodes.NotSupportedByDevice;
            }

            string imageBase64 = null;

            // The signature is always shown back to the customer here, saved uncompressed, and the
            // image is not returned to the caller.
            return PromptSignatureEx(title, true, Sd.SignatureFileFormat.Bmp, Sd.ReturnSignatureFormat.FilePath, out fileName, out imageBase64);
        }

        public Ed.ResponseCodes PromptSignatureEx(
            string title,
            bool displayCapturedSignature,
            Sd.SignatureFileFormat sigFileFormat,
            Sd.ReturnSignatureFormat retSignatureFormat,
            out string fileName,
            out string imageBase64)
        {
            fileName = "";
            imageBase64 = "";

            try
            {
                // The start timestamp is written before the feature check and the end timestamp in
                // the finally block, so even an unsupported call logs both.
                La.PerformanceLogger.Logger.LogTimeStamp(La.TimingTags.PpdSignatureStart);

                bool supported;
                SupportsFeature(Ed.Features.Signature, out supported);

                if (!supported)
                {
                    // Both outputs are set to null on this path, replacing the empty strings set
                    // above.
                    fileName = null;
                    imageBase64 = null;
                    return Ed.ResponseCodes.NotSupportedByDevice;
                }

                Ed.ResponseCodes result = StandardMethodEnter(MethodBase.GetCurrentMethod().Name, true);

                if (Ed.ResponseCodes.Success != result)
                {
                    return result;
                }

                result = DevAccess.DeviceInteractions.Signature(
                    title,
                    displayCapturedSignature,
                    sigFileFormat,
                    retSignatureFormat,
                    out fileName,
                    out imageBase64);

                return result;
            }
            catch (Exception ex)
            {
                Ut.Log.LogMessage(ex.Message);
                return Ed.ResponseCodes.Failure;
            }
            finally
            {
                La.PerformanceLogger.Logger.LogTimeStamp(La.TimingTags.PpdSignatureComplete);
                StandardMethodExit(MethodBase.GetCurrentMethod().Name, true);
            }
        }

        /// <summary>
        /// fileName is both input and output. On the older path, a non-blank value is a target file
        /// that the captured file is copied over; when the copy fails, the captured path is
        /// returned instead. A blank value gets the captured path back.
        /// </summary>
        public Ed.ResponseCodes PromptSignatureEx2(
            string title,
            string displayText,
            bool displayCapturedSignature,
            Sd.SignatureFileFormat sigFileFormat,
            Sd.ReturnSignatureFormat retSignatureFormat,
            ref string fileName,
            out string imageBase64)
        {
            // fileName is not cleared, because its incoming value decides between copying and
            // returning the captured path.
            imageBase64 = "";

            try
            {
                La.PerformanceLogger.Logger.LogTimeStamp(La.TimingTags.PpdSignatureStart);

                bool supported;
                SupportsFeature(Ed.Features.Signature, out supported);

                if (!supported)
                {
                    fileName = null;
                    imageBase64 = null;
                    return Ed.ResponseCodes.NotSupportedByDevice;
                }

                Ed.ResponseCodes result = StandardMethodEnter(MethodBase.GetCurrentMethod().Name, true);

                if (Ed.ResponseCodes.Success != result)
                {
                    return result;
                }

                bool supportsEnhancedSignature;
                SupportsFeature(Ed.Features.SignatureEx2, out supportsEnhancedSignature);

                // The older path is used when there is no display text or the device has no
                // enhanced signature.
                if (string.IsNullOrEmpty(displayText) || !supportsEnhancedSignature)
                {
                    // Call old signature method.
                    // Additional flexibility because we don't accept the result directly in the caller's fileName variable here.
                    // This supports users who choose to not use 'overwrite' because they want to avoid accidentally overwriting an 
                    // existing file or creating temporary files of their own.
                    string _fileName;
                    // The captured path goes into a local variable, so the caller's fileName is
                    // still available to decide where to copy.
                    result = DevAccess.DeviceInteractions.Signature(
                        title,
                        displayCapturedSignature,
                        sigFileFormat,
                        retSignatureFormat,
                        out _fileName,
                        out imageBase64);

                    // For example, a caller passing "receipt.bmp" gets the captured file copied
                    // over that name and keeps "receipt.bmp"; a caller passing an empty string
                    // gets the captured path itself.
                    if (!string.IsNullOrWhiteSpace(fileName))
                    {
                        // Attempt to copy a saved file
                        if (File.Exists(_fileName))
                        {
                            try
                            {
                                // The third argument allows the copy to overwrite an existing
                                // target file.
                                File.Copy(_fileName, fileName, true);
                            }
                            catch
                            {
                                // If we can't overwrite a file, just return what we have in _fileName
                                fileName = _fileName;
                            }
                        }
                    }
                    else
                    {
                        // Just pass the calculated _fileName back
                        fileName = _fileName;
                    }
                }
                else
                {
                    // On the enhanced path, the caller's fileName is passed by reference and
                    // handled entirely by DeviceInteractions.
                    result = DevAccess.DeviceInteractions.PromptSignatureEx2(
                        title,
                        displayText,
                        displayCapturedSignature,
                        sigFileFormat,
                        retSignatureFormat,
                        ref fileName,
                        out imageBase64);
                }

                return result;
            }
            catch (Exception ex)
            {
                Ut.Log.LogMessage(ex.Message);
                return Ed.ResponseCodes.Failure;
            }
            finally
            {
                La.PerformanceLogger.Logger.LogTimeStamp(La.TimingTags.PpdSignatureComplete);
                StandardMethodExit(MethodBase.GetCurrentMethod().Name, true);
            }
        }

        public Ed.ResponseCodes PromptAll(
            string amount,
            bool promptCardSwipe,
            bool promptDebitOrCredit,
            bool promptSignature,
            out string trackData,
            out string track1,
            out string track2,
            out string track3,
            out string CcNum,
            out string expMonth,
            out string expYear,
            out string name,
            out int cardType,
            out string pinBlock,
            ref string key,
            string sigTitle,
            out string sigFileName,
            out bool sigAvailable)
        {
            trackData = track1 = track2 = track3 = CcNum = expMonth = expYear = name = pinBlock = sigFileName = "";
            sigAvailable = false;
            cardType = 0;

            // Always returns NotSupportedByDevice after clearing the outputs; no device is used.
            return Ed.ResponseCodes.NotSupportedByDevice;
        }

        public Ed.ResponseCodes PromptYesNo(string text, out bool yesNo)
        {
            // Passes an empty title to the extended prompt.
            return PromptYesNoEx(text, string.Empty, out yesNo);
        }

        public Ed.ResponseCodes PromptYesNoEx(string text, string title, out bool yesNo)
        {
            yesNo = false;

            try
            {
                bool supported;
                SupportsFeature(Ed.Features.PromptYesNo, out supported);

                if (!supported)
                {
                    return Ed.ResponseCodes.NotSupportedByDevice;
                }

                Ed.ResponseCodes result = StandardMethodEnter(MethodBase.GetCurrentMethod().Name, true);

                if (Ed.ResponseCodes.Success != result)
                {
                    return result;
                }
                
                result = DevAccess.DeviceInteractions.YesNoPrompt(text, title, out yesNo);
                return result;
            }
            catch (Exception ex)
            {
                Ut.Log.LogMessage(ex.Message);
                return Ed.ResponseCodes.Failure;
            }
            finally
            {
                StandardMethodExit(MethodBase.GetCurrentMethod().Name, true);
            }
        }

        public Ed.ResponseCodes PromptCashback(Sd.Languages language, Em.EmvParameters emvParameters, out int cashBackAmount)
        {
            cashBackAmount = 0;

            try
            {
                bool supported;
                SupportsFeature(Ed.Features.PromptCashBack, out supported);

                if (!supported)
                {
                    return Ed.ResponseCodes.NotSupportedByDevice;
                }

                Ed.ResponseCodes result = StandardMethodEnter(MethodBase.GetCurrentMethod().Name, true);

                if (Ed.ResponseCodes.Success != result)
                {
                    return result;
                }

                // The language and EMV parameters are passed through unchanged; cashBackAmount
                // stays 0 on every early return.
                result = DevAccess.DeviceInteractions.CashbackPrompt(language, emvParameters, out cashBackAmount);
                return result;
            }
            catch (Exception ex)
            {
                Ut.Log.LogMessage(ex.Message);
                return Ed.ResponseCodes.Failure;
            }
            finally
            {
                StandardMethodExit(MethodBase.GetCurrentMethod().Name, true);
            }
        }

        public Ed.ResponseCodes PromptMultipleChoiceQuestion(string question, out int selectedResponse)
        {
            // -1 means no selection and stays in place on every path that does not end in Success.
            selectedResponse = -1;

            try
            {
                bool supported;
                SupportsFeature(Ed.Features.MultipleChoiceQuestion, out supported);

                if (!supported)
                {
                    return Ed.ResponseCodes.NotSupportedByDevice;
                }

                Ed.ResponseCodes result = StandardMethodEnter(MethodBase.GetCurrentMethod().Name, true);

                if (Ed.ResponseCodes.Success != result)
                {
                    return result;
                }

                // Check for valid input
                if (string.IsNullOrWhiteSpace(question))
                {
                    Ut.Log.LogStatus("Invalid Input for Method: PromptMultipleChoiceQuestion - No Data");
                    return Ed.ResponseCodes.Failure;
                }

                // The question is given as XML and turned into the survey question model.
                PinPadDeviceSurveyQuestion surveyQuestion = Xs.Utility.DeseralizeXmlToModel<PinPadDeviceSurveyQuestion>(question);

                if (surveyQuestion == new PinPadDeviceSurveyQuestion())
                {
                    Ut.Log.LogStatus("Invalid Input for Method: PromptMultipleChoiceQuestion - XML Parse Failed");
                    return Ed.ResponseCodes.Failure;
                }

                result = DevAccess.DeviceInteractions.MultipleChoiceQuestion(surveyQuestion);

                if (Ed.ResponseCodes.Success == result)
                {
                    // The selection is read from the model that the device call filled in, and
                    // only on Success.
                    selectedResponse = surveyQuestion.ResponseSelected;
                }

                return result;
            }
            catch (Exception ex)
            {
                Ut.Log.LogMessage(ex.Message);
                return Ed.ResponseCodes.Failure;
            }
            finally
            {
                StandardMethodExit(MethodBase.GetCurrentMethod().Name, true);
            }
        }

        public Ed.ResponseCodes PromptMultipleChoiceSurvey(string survey, out string surveyResponse)
        {
            surveyResponse = String.Empty;

            try
            {
                bool supported;
                SupportsFeature(Ed.Features.MultipleChoiceSurvey, out supported);

                if (!supported)
                {
                    return Ed.ResponseCodes.NotSupportedByDevice;
                }

                Ed.ResponseCodes result = StandardMethodEnter(MethodBase.GetCurrentMethod().Name, true);

                if (Ed.ResponseCodes.Success != result)
                {
                    return result;
                }

                // Check for valid input
                if (string.IsNullOrWhiteSpace(survey))
                {
                    Ut.Log.LogStatus("Invalid Input for Method: PromptMultipleChoiceSurvey - No Data");
                    return Ed.ResponseCodes.Failure;
                }

                // The survey XML is parsed by the model's constructor; any exception it throws is
                // caught below and returned as Failure.
                PinPadDeviceSurvey surveyModel = new PinPadDeviceSurvey(survey);

                // An empty list, or any question equal to a default-constructed question, fails
                // the whole survey.
                if (surveyModel.QuestionList.Count == 0 || surveyModel.QuestionList.Any(question => question == new PinPadDeviceSurveyQuestion()))
                {
                    Ut.Log.LogStatus("Invalid Input for Method: PromptMultipleChoiceSurvey - XML Parse Failed");
                    return Ed.ResponseCodes.Failure;
                }

                result = DevAccess.DeviceInteractions.MultipleChoiceSurvey(surveyModel);

                if (Ed.ResponseCodes.Success == result)
                {
                    // The response string is built from the model only on Success; otherwise
                    // surveyResponse stays empty.
                    surveyResponse = surveyModel.GetResponseString();
                }

                return result;
            }
            catch (Exception ex)
            {
                Ut.Log.LogMessage(ex.Message);
                return Ed.ResponseCodes.Failure;
            }
            finally
            {
                StandardMethodExit(MethodBase.GetCurrentMethod().Name, true);
            }
        }

        public Ed.ResponseCodes PromptBatteryStatus(out string batteryStatus, out bool chargingStatus)
        {
            batteryStatus = string.Empty;
            chargingStatus = false;

            try
            {
                bool supported;
                SupportsFeature(Ed.Features.BatteryStatus, out supported);

                if (!supported)
                {
                    return Ed.ResponseCodes.NotSupportedByDevice;
                }

                Ed.ResponseCodes result = StandardMethodEnter(MethodBase.GetCurrentMethod().Name, true);

                if (Ed.ResponseCodes.Success != result)
                {
                    return result;
                }

                // Both outputs start as empty text and false, so an unsupported call reports no
                // status and not charging.
                result = DevAccess.DeviceInteractions.GetBatteryStatus(out batteryStatus, out chargingStatus);

                return result;
            }
            catch (Exception ex)
            {
                Ut.Log.LogMessage(ex.Message);
                return Ed.ResponseCodes.Failure;
            }
            finally
            {
                StandardMethodExit(MethodBase.GetCurrentMethod().Name, true);
            }
        }

        /// <summary>
        /// Steps run in a fixed order: validate the XML, save the device name, merge and write
        /// settings, run setup actions, then close. A failure before the settings are written
        /// leaves storage unchanged, but the device name is saved before the settings merge, so a
        /// later failure still leaves the new name stored.
        /// </summary>
        public Ed.ResponseCodes ApplyDeviceConfiguration(string configurationData)
        {
            try
            {

                // usesDevice is false, so the currently configured device is not opened before the
                // new configuration is stored; setup actions open the device later through their
                // own entry steps.
                Ed.ResponseCodes result = StandardMethodEnter(MethodBase.GetCurrentMethod().Name, false);

                if (Ed.ResponseCodes.Success != result)
                {
                    return result;
                }

                // Check for valid input
                if (string.IsNullOrWhiteSpace(configurationData))
                {
                    Ut.Log.LogStatus("Invalid Input for Method: ApplyDeviceConfiguration - No Input Data");
                    return Ed.ResponseCodes.Failure;
                }

                Mi.DeviceConfigurationData deviceConfigData;

                // Parse the input
                try
                {
                    // Parse errors are caught here so that they are logged and reported with the
                    // invalid data message rather than reaching the outer catch.
                    deviceConfigData = (Mi.DeviceConfigurationData)Xs.Utility.ReadFromXmlString(configurationData, typeof(Mi.DeviceConfigurationData));
                }
                catch (Exception ex)
                {
                    Ut.Log.LogMessage(ex.Message);
                    deviceConfigData = null;
                }

                if (deviceConfigData == null)
                {
                    Ut.Log.LogStatus("Invalid Input for Method: ApplyDeviceConfiguration - Invalid Data");
                    return Ed.ResponseCodes.Failure;
                }

                if (deviceConfigData.DeviceName == null)
                {
                    Ut.Log.LogStatus("Invalid Input for Method: ApplyDeviceConfiguration - No Device Specified");
                    return Ed.ResponseCodes.Failure;
                }

                // Perform data integrity checks
                if (!(deviceConfigData.ValidateData()))
                {
                    Ut.Log.LogStatus("Invalid Input for Method: ApplyDeviceConfiguration - Data Validation Failed");
                    return Ed.ResponseCodes.Failure;
                }

                // From here on CreatePinPad reads the new name, but an existing device object is
                // kept until the Close at the end of this method.
                DeviceSettingRepository.SaveConfiguredDeviceName(deviceConfigData.DeviceName);

                // Compare each device setting and update local storage only if the setting is different
                Dictionary<String, Object> currentSettings;
                // Current values are loaded for the new device name, and the incoming settings are
                // merged on top of them.
                DeviceSettingRepository.LoadDeviceValues(deviceConfigData.DeviceName, out currentSettings);

                // Get rid of any empty values that might have gotten pre-populated
                foreach (KeyValuePair<string, object> kvp in currentSettings.Where(kvp => string.IsNullOrWhiteSpace(kvp.Value as string)).ToList())
                {
                    currentSettings.Remove(kvp.Key);
                }

                // Convert Device Model Data back to the storage format;
                bool dataError;
                // The converter merges the incoming settings over the cleaned current values and
                // flags any value it cannot convert; when it does, nothing has been written yet.
                Dictionary<String, Object> updatedSettings = Hs.DeviceSettingsConverter.ConvertFromDeviceSettingsData(deviceConfigData.Settings, currentSettings, out dataError);

                if (dataError)
                {
                    Ut.Log.LogStatus("Invalid Input for Method: ApplyDeviceConfiguration - Invalid Settings Data");
                    return Ed.ResponseCodes.Failure;
                }

                Hs.DeviceSettings storageHelper = new Hs.DeviceSettings(deviceConfigData.DeviceName);

                // The stored values are read into the helper before SetValues, so the write starts
                // from what is already stored for this device.
                storageHelper.ReadFromStorage();

                // Because || stops at the first true operand, the write runs only after SetValues
                // succeeds; either failure returns before any setup action runs.
                if (!storageHelper.SetValues(updatedSettings) || !storageHelper.WriteChangesToStorage())
                {
                    Ut.Log.LogStatus("Unable to Save data: ApplyDeviceConfiguration");
                    return Ed.ResponseCodes.Failure;
                }

                // Run device setup actions if any
                bool originalUiInteractionMode = DevAccess.DeviceInteractions.SuppressStatusUi;
                DevAccess.DeviceInteractions.SuppressStatusUi = deviceConfigData.SuppressUi;
                SuppressStatusUi = deviceConfigData.SuppressUi;

                if (deviceConfigData.SetupActionsToRun != null && deviceConfigData.SetupActionsToRun.Any())
                {
                    // Redundant actions are dropped before the list is sorted and run.
                    deviceConfigData.RemoveRedundantSetupActions();
                    // The list result becomes this method's result; with no actions, result is
                    // still Success from the entry step.
                    result = PerformDeviceSetupFunctionList(deviceConfigData.SetupActionsToRun);
                }
                // The device is closed even when no actions ran, so the next call loads the new
                // settings.
                Close();

                // Reset
                DevAccess.DeviceInteractions.SuppressStatusUi = originalUiInteractionMode;
                // The restore runs only on the normal path; an exception thrown above goes to the
                // catch and leaves the requested UI mode in place.
                SuppressStatusUi = originalUiInteractionMode;

                return result;
            }
            catch (Exception ex)
            {
                Ut.Log.LogMessage(ex.Message);
                return Ed.ResponseCodes.Failure;
            }
            finally
            {
                StandardMethodExit(MethodBase.GetCurrentMethod().Name, false);
            }
        }
        #endregion

        #region Internal Graphical (Infrastructure) Methods

        public Ed.ResponseCodes DisplayText(string text)
        {
            try
            {
                bool supported;
                SupportsFeature(Ed.Features.DisplayText, out supported);

                if (!supported)
                {
                    return Ed.ResponseCodes.NotSupportedByDevice;
                }

                Ed.ResponseCodes result = StandardMethodEnter(MethodBase.GetCurrentMethod().Name, true);

                if (Ed.ResponseCodes.Success != result)
                {
                    return result;
                }

                // The text is passed unchanged. The slide show is stopped only for the length of
                // this call, because the exit step starts it again.
                result = DevAccess.DeviceInteractions.DisplayText(text);
                return result;
            }
            catch (Exception ex)
            {
                Ut.Log.LogMessage(ex.Message);
                return Ed.ResponseCodes.Failure;
            }
            finally
            {
                StandardMethodExit(MethodBase.GetCurrentMethod().Name, true);
            }
        }

        public Ed.ResponseCodes DisplayScrollingText(string text)
        {
            try
            {
                bool supported;
                SupportsFeature(Ed.Features.DisplayScrollingText, out supported);

                if (!supported)
                {
                    return Ed.ResponseCodes.NotSupportedByDevice;
                }

                Ed.ResponseCodes result = StandardMethodEnter(MethodBase.GetCurrentMethod().Name, true);

                if (Ed.ResponseCodes.Success != result)
                {
                    return result;
                }

                // The text is passed unchanged to the scrolling display call on
                // DeviceInteractions.
                result = DevAccess.DeviceInteractions.DisplayScrollingText(text);
                return result;
            }
            catch (Exception ex)
            {
                Ut.Log.LogMessage(ex.Message);
                return Ed.ResponseCodes.Failure;
            }
            finally
            {
                StandardMethodExit(MethodBase.GetCurrentMethod().Name, true);
            }
        }

        public Ed.ResponseCodes ShowLogo()
        {
            try
            {
                bool supported;
                SupportsFeature(Ed.Features.ShowLogo, out supported);

                if (!supported)
                {
                    return Ed.ResponseCodes.NotSupportedByDevice;
                }

                Ed.ResponseCodes result = StandardMethodEnter(MethodBase.GetCurrentMethod().Name, true);

                if (Ed.ResponseCodes.Success != result)
                {
                    return result;
                }

                result = DevAccess.DeviceInteractions.ShowLogo();
                return result;
            }
            catch (Exception ex)
            {
                Ut.Log.LogMessage(ex.Message);
                return Ed.ResponseCodes.Failure;
            }
            finally
            {
                StandardMethodExit(MethodBase.GetCurrentMethod().Name, true);
            }
        }

        public Ed.ResponseCodes ShowMessage(Hm.Messages message)
        {
            try
            {
                // Need some screen on which to show the message
                bool showMessageSupported;
                // The call goes ahead when either feature is supported; only when both are missing
                // is NotSupportedByDevice returned.
                SupportsFeature(Ed.Features.ShowMessage, out showMessageSupported);

                bool displayTextSupported;
                SupportsFeature(Ed.Features.DisplayText, out displayTextSupported);

                if (!showMessageSupported && !displayTextSupported)
                {
                    return Ed.ResponseCodes.NotSupportedByDevice;
                }

                Ed.ResponseCodes result = StandardMethodEnter(MethodBase.GetCurrentMethod().Name, true);

                if (Ed.ResponseCodes.Success != result)
                {
                    return result;
                }

                result = DevAccess.DeviceInteractions.ShowMessage(message);
                return result;
            }
            catch (Exception ex)
            {
                Ut.Log.LogMessage(ex.Message);
                return Ed.ResponseCodes.Failure;
            }
            finally
            {
                StandardMethodExit(MethodBase.GetCurrentMethod().Name, true);
            }
        }

        public Ed.ResponseCodes QuickChipFinishTransaction(Hm.Messages message)
        {
            try
            {
                bool quickChipSupported = false;
                SupportsFeature(Ed.Features.QuickChip, out quickChipSupported);

                if (!quickChipSupported)
                {
                    return Ed.ResponseCodes.NotSupportedByDevice;
                }

                Ed.ResponseCodes result = StandardMethodEnter(MethodBase.GetCurrentMethod().Name, true);

                if (Ed.ResponseCodes.Success != result)
                {
                    return result;
                }

                result = DevAccess.DeviceInteractions.QuickChipFinishTransaction(message);
                return result;
            }
            catch (Exception ex)
            {
                Ut.Log.LogMessage(ex.Message);
                return Ed.ResponseCodes.Failure;
            }
            finally
            {
                StandardMethodExit(MethodBase.GetCurrentMethod().Name, true);
            }
        }

        public Ed.ResponseCodes ShowMessage(Hm.Messages message, Sd.Languages language)
        {
            try
            {
                // Need some screen on which to show the message
                bool showMessageSupported;
                // The language variant checks ShowMessageWithLanguage instead of ShowMessage, with
                // the same either-or test against DisplayText.
                SupportsFeature(Ed.Features.ShowMessageWithLanguage, out showMessageSupported);

                bool displayTextSupported;
                SupportsFeature(Ed.Features.DisplayText, out displayTextSupported);

                if (!showMessageSupported && !displayTextSupported)
                {
                    return Ed.ResponseCodes.NotSupportedByDevice;
                }

                Ed.ResponseCodes result = StandardMethodEnter(MethodBase.GetCurrentMethod().Name, true);

                if (Ed.ResponseCodes.Success != result)
                {
                    return result;
                }

                result = DevAccess.DeviceInteractions.ShowMessage(message, language);
                return result;
            }
            catch (Exception ex)
            {
                Ut.Log.LogMessage(ex.Message);
                return Ed.ResponseCodes.Failure;
            }
            finally
            {
                StandardMethodExit(MethodBase.GetCurrentMethod().Name, true);
            }
        }
        #endregion

        #region Undefined Methods

        public Ed.ResponseCodes PromptSecureDebitPin(
           String title,
           Sd.SecureCardData cardDataDetails,
           out Sd.SecureCardData cardDataOutput,
           string amount)
        {
            // The caller's object is written to directly; a null cardDataDetails throws here,
            // before the try block.
            cardDataOutput = cardDataDetails;
            cardDataOutput.PinBlock = "";

            try
            {
                Ed.ResponseCodes result = StandardMethodEnter(MethodBase.GetCurrentMethod().Name, true);

                if (Ed.ResponseCodes.Success != result)
                {
                    return result;
                }

                // No feature check is made; the caller's card object is passed on, so the device
                // results are written into it.
                result = DevAccess.DeviceInteractions.SecureDebitPin(title, cardDataOutput, amount);
                return result;
            }
            catch (Exception ex)
            {
                Ut.Log.LogMessage(ex.Message);
                return Ed.ResponseCodes.Failure;
            }
            finally
            {
                StandardMethodExit(MethodBase.GetCurrentMethod().Name, true);
            }
        }
        #endregion

        #region Canadian Debit

        public Ed.ResponseCodes CanadianDebitOperation(
            Ed.CanadianDebitOperations operation,
            Sd.Languages language,
            string value1,
            string value2)
        {
            try
            {
                Ed.ResponseCodes result = StandardMethodEnter(MethodBase.GetCurrentMethod().Name, true);

                if (Ed.ResponseCodes.Success != result)
                {
                    return result;
                }

                // No feature check is made; the operation and both values are passed unchanged,
                // and DeviceInteractions decides how to use value1 and value2 for each operation.
                result = DevAccess.DeviceInteractions.CanadianOperation(operation, language, value1, value2);
                return result;
            }
            catch (Exception ex)
            {
                Ut.Log.LogMessage(ex.Message);
                return Ed.ResponseCodes.Failure;
            }
            finally
            {
                StandardMethodExit(MethodBase.GetCurrentMethod().Name, true);
            }
        }

        public Ed.ResponseCodes PromptSecureCanadianDebitPin(Sd.SecureCardData cardData, string amount,
            Sd.Languages language, Ed.TransactionTypes transactionType, int tipSupport, out string pinBlock,
            out Sd.BankAccountTypes bankAccountType, out string serialNo, out int tipAmount)
        {
            pinBlock = serialNo = "";
            bankAccountType = Sd.BankAccountTypes.Unknown;
            tipAmount = 0;

            try
            {
                Ed.ResponseCodes result = StandardMethodEnter(MethodBase.GetCurrentMethod().Name, true);

                if (Ed.ResponseCodes.Success != result)
                {
                    return result;
                }

                // Features check
                bool supported;
                // Unlike most methods, the return code of the feature check is used here, and any
                // non-Success code gives Failure.
                if (Ed.ResponseCodes.Success == SupportsFeature(Ed.Features.CanadianDebitPin, out supported))
                {
                    if (!supported)
                    {
                        return Ed.ResponseCodes.NotSupportedByDevice;
                    }
                }
                else
                {
                    return Ed.ResponseCodes.Failure;
                }

                // Make sure that we are matching req / res data
                if (_currentCard == null || cardData == null || _currentCard.EncryptedCardData != cardData.EncryptedCardData)
                {
                    // For example, after one card has been swiped, passing a card object whose
                    // EncryptedCardData differs from the stored clone returns Failure without
                    // prompting; so does calling this on an instance that has captured no card.
                    return Ed.ResponseCodes.Failure;
                }

                // The stored copy is passed to the device rather than the caller's object.
                result = DevAccess.DeviceInteractions.CanadianDebitPin(
                    _currentCard,
                    amount,
                    language,
                    transactionType,
                    tipSupport,
                    out pinBlock,
                    out bankAccountType,
                    out serialNo,
                    out tipAmount);

                return result;
            }
            catch (Exception ex)
            {
                Ut.Log.LogMessage(ex.Message);
                return Ed.ResponseCodes.Failure;
            }
            finally
            {
                StandardMethodExit(MethodBase.GetCurrentMethod().Name, true);
            }
        }

        public Ed.ResponseCodes GetCanadianDebitResponseValidation(
            Sd.Languages language,
            string macBlock,
            string balanceEncryption,
            string fieldKey,
            string pinKey,
            string macKey,
            string isoResponseCode,
            string bankResponseCode,
            string balance,
            string mid,
            string tranDate,
            string tranTime,
            Ed.TransactionTypes transactionType,
            string approvalCode,
            string posSequenceNo,
            out Sd.MacValidationResults macResult,
            bool newFieldKey = false,
            bool newPinKey = false,
            bool newMacKey = false)
        {
            macResult = Sd.MacValidationResults.NotValidated;

            try
            {
                Ed.ResponseCodes result = StandardMethodEnter(MethodBase.GetCurrentMethod().Name, true);

                if (Ed.ResponseCodes.Success != result)
                {
                    return result;
                }

                // All key and response values are forwarded unchanged; the three optional flags
                // default to false and are passed through as given.
                result = DevAccess.DeviceInteractions.CanadianDebitResponse(
                    language,
                    macBlock,
                    balanceEncryption,
                    fieldKey,
                    pinKey,
                    macKey,
                    isoResponseCode,
                    bankResponseCode,
                    balance,
                    mid,
                    tranDate,
                    tranTime,
                    transactionType,
                    approvalCode,
                    posSequenceNo,
                    out macResult,
                    newFieldKey,
                    newPinKey,
                    newMacKey);

                return result;
            }
            catch (Exception ex)
            {
                Ut.Log.LogMessage(ex.Message);
                return Ed.ResponseCodes.Failure;
            }
            finally
            {
                StandardMethodExit(MethodBase.GetCurrentMethod().Name, true);
            }
        }

        public Ed.ResponseCodes GetSecureCanadianDebitMacData(
            string mid,
            Ed.TransactionTypes transactionType,
            string amount,
            Sd.BankAccountTypes accountType,
            string posSequenceNo,
            Sd.SecureCardData cardData,
            out string macData,
            bool useSavedCardData = false)
        {
            macData = "";
            try
            {
                Ed.ResponseCodes result = StandardMethodEnter(MethodBase.GetCurrentMethod().Name, true);

                if (Ed.ResponseCodes.Success != result)
                {
                    return result;
                }

                // Features check
                bool supported;
                if (Ed.ResponseCodes.Success == SupportsFeature(Ed.Features.MacData, out supported))
                {
                    if (!supported)
                    {
                        return Ed.ResponseCodes.NotSupportedByDevice;
                    }
                }
                else
                {
                    return Ed.ResponseCodes.Failure;
                }

                // With useSavedCardData the caller's card replaces the stored one without the
                // match check; cardData must not be null on that path.
                if (useSavedCardData)
                {
                    // The clone replaces the stored card, so later PIN calls on this instance also
                    // match against this card.
                    _currentCard = (Sd.SecureCardData)cardData.Clone();
                }
                else if (_currentCard == null || cardData == null || _currentCard.EncryptedCardData != cardData.EncryptedCardData)
                {
                    return Ed.ResponseCodes.Failure;
                }

                // The stored clone is passed to the device, not the caller's object.
                result = DevAccess.DeviceInteractions.CanadianDebitMacData(mid, transactionType, amount, accountType, posSequenceNo, _currentCard, out macData);
                return result;
            }
            catch (Exception ex)
            {
                Ut.Log.LogMessage(ex.Message);
                return Ed.ResponseCodes.Failure;
            }
            finally
            {
                StandardMethodExit(MethodBase.GetCurrentMethod().Name, true);
            }
        }

        public Ed.ResponseCodes GetCanadianDebitSerialNo(out string serialNo)
        {
            serialNo = "";

            try
            {
                Ed.ResponseCodes result = StandardMethodEnter(MethodBase.GetCurrentMethod().Name, true);

                if (Ed.ResponseCodes.Success != result)
                {
                    return result;
                }

                // serialNo stays empty on every early return.
                result = DevAccess.DeviceInteractions.CanadianDebitSerialNo(out serialNo);
                return result;
            }
            catch (Exception ex)
            {
                Ut.Log.LogMessage(ex.Message);
                return Ed.ResponseCodes.Failure;
            }
            finally
            {
                StandardMethodExit(MethodBase.GetCurrentMethod().Name, true);
            }
        }

        public Ed.ResponseCodes GetDeviceSerialNo(out string serialNumber)
        {
            // The device serial number is read through the Canadian debit serial call.
            return GetCanadianDebitSerialNo(out serialNumber);
        }

        public Ed.ResponseCodes DebugGetRBAVersion(out string RBAVersionNumber)
        {
            RBAVersionNumber = String.Empty;

            try
            {
                Ed.ResponseCodes result = StandardMethodEnter(MethodBase.GetCurrentMethod().Name, true);

                if (Ed.ResponseCodes.Success != result)
                {
                    return result;
                }

                // The version is read through DeviceInteractions for whichever device is
                // configured.
                result = DevAccess.DeviceInteractions.GetDeviceRBAVersion(out RBAVersionNumber);
                return result;
            }
            catch (Exception ex)
            {
                Ut.Log.LogMessage(ex.Message);
                return Ed.ResponseCodes.Failure;
            }
            finally
            {
                StandardMethodExit(MethodBase.GetCurrentMethod().Name, true);
            }
        }

        #endregion

        #region Fleet
        public Ed.ResponseCodes PromptFleet(Ed.FleetPrompts prompt, out string value)
        {
            value = "";

            try
            {
                bool supported;
                SupportsFeature(Ed.Features.Fleet, out supported);

                if (!supported)
                {
                    return Ed.ResponseCodes.NotSupportedByDevice;
                }

                Ed.ResponseCodes result = StandardMethodEnter(MethodBase.GetCurrentMethod().Name, true);

                if (Ed.ResponseCodes.Success != result)
                {
                    return result;
                }

                // prompt selects which fleet value is requested; value stays empty on every early
                // return.
                result = DevAccess.DeviceInteractions.Fleet(prompt, out value);
                return result;
            }
            catch (Exception ex)
            {
                Ut.Log.LogMessage(ex.Message);
                return Ed.ResponseCodes.Failure;
            }
            finally
            {
                StandardMethodExit(MethodBase.GetCurrentMethod().Name, true);
            }
        }

        public Ed.ResponseCodes GetDeviceMid(out string mid)
        {
            mid = "";

            try
            {
                // usesDevice is false, so this method does not run SilentInit itself; only the
                // device object is built below.
                Ed.ResponseCodes result = StandardMethodEnter(MethodBase.GetCurrentMethod().Name, false);

                if (Ed.ResponseCodes.Success != result)
                {
                    return result;
                }

                if (MyPinPad == null)
                {
                    CreatePinPad();
                }

                if (MyPinPad == null)
                {
                    // A missing device gives Failure here rather than NoDeviceConfigured.
                    result = Ed.ResponseCodes.Failure;
                }
                else
                {
                    result = DevAccess.DeviceInteractions.GetDeviceMid(out mid);
                }

                return result;
            }
            catch (Exception ex)
            {
                Ut.Log.LogMessage(ex.Message);
                return Ed.ResponseCodes.Failure;
            }
            finally
            {
                StandardMethodExit(MethodBase.GetCurrentMethod().Name, false);
            }
        }

        public Ed.ResponseCodes GetDeviceCreditMid(out string mid)
        {
            mid = "";

            try
            {
                // Same steps as GetDeviceMid, reading the credit MID instead.
                Ed.ResponseCodes result = StandardMethodEnter(MethodBase.GetCurrentMethod().Name, false);

                if (Ed.ResponseCodes.Success != result)
                {
                    return result;
                }

                if (MyPinPad == null)
                {
                    CreatePinPad();
                }

                if (MyPinPad == null)
                {
                    result = Ed.ResponseCodes.Failure;
                }
                else
                {
                    result = DevAccess.DeviceInteractions.GetDeviceCreditMid(out mid);
                }

                return result;
            }
            catch (Exception ex)
            {
                Ut.Log.LogMessage(ex.Message);
                return Ed.ResponseCodes.Failure;
            }
            finally
            {
                StandardMethodExit(MethodBase.GetCurrentMethod().Name, false);
            }
        }

        #endregion

        #region Tip

        public Ed.ResponseCodes PromptTip(out int tipAmount)
        {
            tipAmount = 0;

            try
            {
                bool supported;
                SupportsFeature(Ed.Features.PromptTip, out supported);

                if (!supported)
                {
                    return Ed.ResponseCodes.NotSupportedByDevice;
                }

                Ed.ResponseCodes result = StandardMethodEnter(MethodBase.GetCurrentMethod().Name, true);

                if (Ed.ResponseCodes.Success != result)
                {
                    return result;
                }

                // tipAmount stays 0 on every early return.
                result = DevAccess.DeviceInteractions.Tip(out tipAmount);
                return result;
            }
            catch (Exception ex)
            {
                Ut.Log.LogMessage(ex.Message);
                return Ed.ResponseCodes.Failure;
            }

            finally
            {
                StandardMethodExit(MethodBase.GetCurrentMethod().Name, true);
            }
        }

        public Ed.ResponseCodes PromptTipEx(Sd.Languages language, string amount, out int tipAmount)
        {
            tipAmount = 0;

            try
            {
                bool supported;
                // PromptTipEx has its own feature flag, so a device can support one tip prompt and
                // not the other.
                SupportsFeature(Ed.Features.PromptTipEx, out supported);

                if (!supported)
                {
                    return Ed.ResponseCodes.NotSupportedByDevice;
                }

                Ed.ResponseCodes result = StandardMethodEnter(MethodBase.GetCurrentMethod().Name, true);

                if (Ed.ResponseCodes.Success != result)
                {
                    return result;
                }

                // The amount is passed as a string, unchanged, together with the language for this
                // prompt.
                result = DevAccess.DeviceInteractions.TipEx(language, amount, out tipAmount);
                return result;
            }
            catch (Exception ex)
            {
                Ut.Log.LogMessage(ex.Message);
                return Ed.ResponseCodes.Failure;
            }

            finally
            {
                StandardMethodExit(MethodBase.GetCurrentMethod().Name, true);
            }
        }

        #endregion

        #region EMV

        public Ed.ResponseCodes EmvStartTransaction(Em.EmvParameters emvParameters, out Emi.EmvCardData results)
        {
            results = null;

            try
            {
                // Always log EMV transactions
                Ut.Log.Open();
                // The assembly file version is logged at the start of each EMV transaction,
                // followed by the integration application named in the parameters.
                Ut.Log.LogMessage("PINPadDevice2 Version No :  " + FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).FileVersion);
                Ut.Log.LogMessage(emvParameters.INTEGRATIONAPPLICATION);
                La.PerformanceLogger.Logger.LogTimeStamp(La.TimingTags.PpdEmvStartTransactionStart);

                // The entry step comes after the version logging, so the log shows the version
                // even when init fails.
                Ed.ResponseCodes result = StandardMethodEnter(MethodBase.GetCurrentMethod().Name, true);

                if (Ed.ResponseCodes.Success != result)
                {
                    return result;
                }

                // Leftover cancel state is cleared before the prompt so an old SetCancel does not
                // end this transaction.
                DevAccess.DeviceInteractions.InteractionModel.ResetRuntimeProperties();
                result = DevAccess.DeviceInteractions.EmvPrompt(emvParameters, out results);

                // Only report cancellation once - if a SetCancel is called multiple times we eventually need to return a different value
                // otherwise the cashier will be forced to restart or suffer from a bad transaction experience
                if (result == Ed.ResponseCodes.Failure && DevAccess.DeviceInteractions.InteractionModel.Cancelled)
                {
                    // The cancel was successful
                    return Ed.ResponseCodes.Cancelled;
                }

                return result;
            }
            catch (Exception ex)
            {
                Ut.Log.LogMessage(ex.Message);
                return Ed.ResponseCodes.Failure;
            }
            finally
            {
                // The completion timestamp is written after the exit step, so the measured time
                // includes restarting the slide show.
                StandardMethodExit(MethodBase.GetCurrentMethod().Name, true);
                La.PerformanceLogger.Logger.LogTimeStamp(La.TimingTags.PpdEmvStartTransactionComplete);
            }
        }

        public Ed.ResponseCodes EmvGetCapkFileVersion(out string version)
        {
            version = "Unknown";

            try
            {
                Ed.ResponseCodes result = StandardMethodEnter(MethodBase.GetCurrentMethod().Name, true);

                if (Ed.ResponseCodes.Success != result)
                {
                    return result;
                }

                // Read through DeviceInteractions; version keeps "Unknown" on the early returns
                // before this call.
                result = DevAccess.DeviceInteractions.EmvGetCapkFileVersion(out version);

                if (Ed.ResponseCodes.Success != result)
                {
                    return result;
                }
            }
            catch (Exception ex)
            {
                Ut.Log.LogMessage(ex.Message);
                return Ed.ResponseCodes.Failure;
            }
            finally
            {
                StandardMethodExit(MethodBase.GetCurrentMethod().Name, true);
            }

            return Ed.ResponseCodes.Success;
        }

        public Ed.ResponseCodes EmvConfigureDevice()
        {
            try
            {
                Ed.ResponseCodes result = StandardMethodEnter(MethodBase.GetCurrentMethod().Name, true);

                if (Ed.ResponseCodes.Success != result)
                {
                    return result;
                }

                // Force CAKey download from the gateway
                string status = "";
                // The key is downloaded first and with UI shown; configuring EMV does not go ahead
                // if the download fails.
                if (!_caKeyUpdator.DownloadKeyFromGateway(ref status, false))
                {
                    Ut.Log.LogStatus("Could not download CAKey file from the gateway\r\n\r\n" + status);
                    return Ed.ResponseCodes.Failure;
                }

                // EmvConfigure runs on the device opened by the entry step, after the key download
                // has succeeded.
                result = DevAccess.DeviceInteractions.EmvConfigure();

                return result;
            }
            catch (Exception ex)
            {
                Ut.Log.LogMessage(ex.Message);
                return Ed.ResponseCodes.Failure;
            }
            finally
            {
                StandardMethodExit(MethodBase.GetCurrentMethod().Name, true);
            }
        }

        public Ed.ResponseCodes DisplayDeviceRebootStatus()
        {
            try
            {
                Ed.ResponseCodes result = StandardMethodEnter(MethodBase.GetCurrentMethod().Name, true);

                if (Ed.ResponseCodes.Success != result)
                {
                    return result;
                }

                // Delegates to DeviceInteractions after the usual entry step; no feature is
                // checked.
                result = DevAccess.DeviceInteractions.ShowDeviceRebootStatus();

                return result;
            }
            catch (Exception ex)
            {
                Ut.Log.LogMessage(ex.Message);
                return Ed.ResponseCodes.Failure;
            }
            finally
            {
                StandardMethodExit(MethodBase.GetCurrentMethod().Name, true);
            }
        }

        public Ed.ResponseCodes EmvFinishTransaction(Em.EmvProcessorResponse processorResponse, out Em.EmvCardResponse cardResponse)
        {
            cardResponse = null;

            try
            {
                // The start timestamp comes after the entry step, so it does not include the time
                // spent on init.
                Ed.ResponseCodes result = StandardMethodEnter(MethodBase.GetCurrentMethod().Name, true);
                La.PerformanceLogger.Logger.LogTimeStamp(La.TimingTags.PpdEmvCompleteTransactionStart);

                if (Ed.ResponseCodes.Success != result)
                {
                    return result;
                }

                // The processor response is handed to DeviceInteractions; cardResponse stays null
                // on every early return.
                result = DevAccess.DeviceInteractions.EmvComplete(processorResponse, out cardResponse);

                return result;
            }
            catch (Exception ex)
            {
                Ut.Log.LogMessage(ex.Message);
                return Ed.ResponseCodes.Failure;
            }
            finally
            {
                StandardMethodExit(MethodBase.GetCurrentMethod().Name, true);
                La.PerformanceLogger.Logger.LogTimeStamp(La.TimingTags.PpdEmvCompleteTransactionComplete);
            }
        }
        #endregion

        #region Scheduled Updates

        /// <summary>
        /// These two methods use MyPinPad directly, without the entry step, so the device object
        /// must already exist.
        /// </summary>
        public Ed.ResponseCodes GetScheduledUpdateTimeWindow(out DateTime startTime)
        {
            startTime = DateTime.MinValue;

            if (!MyPinPad.SupportsFeature(Ed.Features.ScheduledUpdates))
            {
                return Ed.ResponseCodes.NotSupportedByDevice;
            }

            try
            {
                // The time is read from the device object's settings as held in memory, without
                // ReadFromStorage, whereas the setter reloads storage before it writes.
                startTime = MyPinPad.MyDeviceSettings.ScheduledDeviceUpdateTime;
                return Ed.ResponseCodes.Success;
            }
            catch (Exception ex)
            {
                Ut.Log.LogException(ex, false);
                return Ed.ResponseCodes.Failure;
            }
        }

        public Ed.ResponseCodes SetScheduledUpdateTimeWindow(DateTime startTime)
        {
            if (!MyPinPad.SupportsFeature(Ed.Features.ScheduledUpdates))
            {
                return Ed.ResponseCodes.NotSupportedByDevice;
            }

            try
            {
                // Storage is read before the change, so the write starts from the stored values
                // rather than from what the object held in memory.
                MyPinPad.MyDeviceSettings.ReadFromStorage();
                // Only the time of day is kept; the date is fixed at 1 January of year 1, so the
                // window repeats every day.
                MyPinPad.MyDeviceSettings.ScheduledDeviceUpdateTime = new DateTime(1, 1, 1, startTime.Hour, startTime.Minute, startTime.Second, DateTimeKind.Local);
                // Milliseconds in startTime are dropped, so 14:30:15.750 is stored as 14:30:15,
                // and the Kind is Local whatever the input's Kind was.
                MyPinPad.MyDeviceSettings.WriteChangesToStorage();

                return Ed.ResponseCodes.Success;
            }
            catch (Exception ex)
            {
                Ut.Log.LogException(ex, false);
                return Ed.ResponseCodes.Failure;
            }
        }

        #endregion

        #region Legacy Support

        /// <summary>
        /// The legacy COM object is created once on first use and then kept for the life of the
        /// process.
        /// </summary>
        public void LegacySetupFunction(int function)
        {
            if (_pinPadLegacy == null)
            {
                // The legacy class is looked up by its CLSID and created through COM activation,
                // so it must be registered on the machine.
                Type classType = Marshal.GetTypeFromCLSID(new Guid("2E46D751-3F49-4C71-858F-AF523BA2C899"));
                _pinPadLegacy = (PINPad)Activator.CreateInstance(classType);
            }

            // The first argument is fixed at 0; function is passed through unchanged.
            _pinPadLegacy.LegacySetupFunction(0, function);
        }
        #endregion
        
        #endregion
    }
}
