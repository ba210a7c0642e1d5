/*
 * Chooses which transaction handler object to hand out for the attached PIN pad. Both constructors
 * gather the same collaborators, either passed in or resolved from the Ioc container. In
 * debug-secure mode they swap the gateway processor for a VirtualGateway when its response file is
 * present. GetHandlerObject can start a process monitor, silently initializes the device and stops
 * on a failed init or a required device update. It then deals with pending forms updates and picks
 * a handler from the device's feature flags. A null return means no handler, and GetResultMessage
 * holds the init failure text when init was the cause.
 */
using System;
using System.Threading;
using Common.Data.Utilities.CaKeyFileHelper;
using Common.Data.Utilities.DeviceUpdateRequest;
using Common.Utilities;
using Common.Utilities.Auxiliary;
using Common.Utilities.CommonImplementations;
using Common.Utilities.CommonInterfaces;
using Common.Utilities.IocClasses;
using Common.Utilities.Logging;
using Common.Utilities.Security.Data;
using VelraLio.Hardware.PinPad;
using VelraLio.Hardware.PinPad.Devices;
using VelraLio.Hardware.PinPad.Devices.Virtual;
using VelraLio.XpressLink2.Handlers.Canada;
using VelraLio.XpressLink2.Helper;
using VelraLio.XpressLink2.Helper.VirtualTesting;
using VelraLio.XpressLink2.Interfaces;
using VelraLio.XpressLink2.Models;
using VelraLio.XpressLink2.UI;
using VelraLio.XpressLink2.UI.Interfaces;
using Ioc = Common.Utilities.Ioc;

namespace VelraLio.XpressLink2.Handlers
{
  class HandlerFactory : IHandlerFactory
  {
    private readonly IUiFactory _uiFactory;
    private readonly IPinPadDevice2 _pinPadInterface;
    private readonly IProcessor _processor;
    private readonly IProcessHelper _processHelper;
    private readonly IUpdateRequestUtilities _updateRequestUtilities;
    private readonly IDeviceUpdateAppStarter _deviceUpdateAppStarter;
    private readonly IDateTimeUtilities _dateTimeUtilities;
    /// <summary>
    /// Set only when SilentInit fails in GetHandlerObject, and returned by GetResultMessage; starts
    /// empty.
    /// </summary>
    private String _resultMessage = String.Empty;

    /// <summary>
    /// Takes every collaborator directly. Only the processor may be replaced, by a VirtualGateway,
    /// in debug-secure mode when the virtual gateway reports enabled.
    /// </summary>
    public HandlerFactory(IUiFactory uiFactory, IPinPadDevice2 pinPadInterface, IProcessor processor,
                          IProcessHelper processHelper, IUpdateRequestUtilities updateRequestUtilities,
                          IDeviceUpdateAppStarter deviceUpdateAppStarter, IDateTimeUtilities dateTimeUtilities)
    {
      _deviceUpdateAppStarter = deviceUpdateAppStarter;
      _updateRequestUtilities = updateRequestUtilities;
      _dateTimeUtilities = dateTimeUtilities;
      _uiFactory = uiFactory;
      _processHelper = processHelper;

      if (global::Common.Utilities.Settings.Mode.isDebugSecure)
      {
        // VirtualGatewayIsEnabled is true when GatewayResponses.xml exists, so creating that file
        // in debug-secure mode routes all requests to canned responses instead of the supplied
        // processor.
        _processor = !VirtualTestingUtilitites.VirtualGatewayIsEnabled()
                       ? processor
                       : new VirtualGateway(new VirtualGatewayResponseParser(new CommonIo()));
      }
      else
      {
        _processor = processor;
      }

      _pinPadInterface = pinPadInterface;
    }

    /// <summary>
    /// Default Constructor
    /// </summary>
    [Ninject.Inject]
    public HandlerFactory()
    {
      // Logger needed for lots of different usages.
      var logger = new ConstructorArguments();
      // This argument set, with the Cloud logger under the name "log", is used only when resolving
      // IProcessor below.
      logger.Parameters.Add("log", Ioc.Container.Get<GenericLogger>("Cloud"));

      // Process helper
      var helperArgs = new ConstructorArguments();
      // Used only when resolving IDeviceUpdateAppStarter.
      helperArgs.Parameters.Add("helper", Ioc.Container.Get<IProcessHelper>());
      helperArgs.Parameters.Add("logger", Ioc.Container.Get<GenericLogger>("Cloud"));

      // Used to create the update request utilities
      var keyfileParameters = new ConstructorArguments();
      // Passed when resolving IUpdateRequestUtilities, giving it the CA key file and the current
      // settings object.
      keyfileParameters.Parameters.Add("caKeyFile", Ioc.Container.Get<ICaKeyFile>());
      keyfileParameters.Parameters.Add("settings", global::Common.Utilities.Settings.SettingsAccess.Settings);

      _processHelper = Ioc.Container.Get<IProcessHelper>();
      _uiFactory = Ioc.Container.Get<IUiFactory>();
      _pinPadInterface = Ioc.Container.Get<IPinPadDevice2>();

      if (global::Common.Utilities.Settings.Mode.isDebugSecure)
      {
        // Same switch as the other constructor; the real IProcessor is resolved from the container
        // only when the virtual gateway is not used.
        _processor = !VirtualTestingUtilitites.VirtualGatewayIsEnabled()
                       ? Ioc.Container.Get<IProcessor>(logger)
                       : new VirtualGateway(new VirtualGatewayResponseParser(new CommonIo()));

      }
      else
      {
        _processor = Ioc.Container.Get<IProcessor>(logger);
      }
      _updateRequestUtilities = Ioc.Container.Get<IUpdateRequestUtilities>(keyfileParameters);
      _deviceUpdateAppStarter = Ioc.Container.Get<IDeviceUpdateAppStarter>(helperArgs);
      _dateTimeUtilities = Ioc.Container.Get<IDateTimeUtilities>();
    }

    /// <summary>
    /// Order matters here: the monitor starts before init, and the update checks run before a
    /// handler is chosen, so that a required device update ends the call with null.
    /// </summary>
    public IHandler GetHandlerObject()
    {
      IProcessMonitor rcmMonitor = null;
      // The RCM process monitor is created only when SUPPORTRCMCANCEL, RCMPORT and RCMSESSIONID
      // are all present; otherwise the handler gets null. RCMPORT must parse as an Int32 or
      // Convert throws here.
      if (LibraryManager.Parameters.ContainsKey("SUPPORTRCMCANCEL") &&
          LibraryManager.Parameters.ContainsKey("RCMPORT") &&
          LibraryManager.Parameters.ContainsKey("RCMSESSIONID"))
      {
        rcmMonitor = new ProcessMonitor(_pinPadInterface, _processHelper, Convert.ToInt32(LibraryManager.Parameters["RCMPORT"]), LibraryManager.Parameters["RCMSESSIONID"]);
        rcmMonitor.StartMonitor();
      }

      // Reset on every call because a branch below can set it to true; without this, a value set
      // by an earlier call would stay in effect on the device.
      _pinPadInterface.SuppressEmvTransactions = false;

      bool supportsMsr;
      // supportsMsr receives the Features.Emv flag; the MSR-named flags below come from
      // MsrPinPadRead and MsrPinPadReadNoMac.
      _pinPadInterface.SupportsFeature(Features.Emv, out supportsMsr);
      bool suportsMsrPinPad;
      _pinPadInterface.SupportsFeature(Features.MsrPinPadRead, out suportsMsrPinPad);
      bool supportsMsrNoMac;
      _pinPadInterface.SupportsFeature(Features.MsrPinPadReadNoMac, out supportsMsrNoMac);
      // requiresUpgrade and forcedUpdate are filled later by CheckForDeviceUpdate, only after init
      // succeeds.
      bool requiresUpgrade;
      bool forcedUpdate;
      bool supportsUnattendedUpdate;
      _pinPadInterface.SupportsFeature(Features.ScheduledUpdates, out supportsUnattendedUpdate);
      bool canadianTransaction;
      // CountryCanada decides the first branch of handler selection, ahead of every other flag.
      _pinPadInterface.SupportsFeature(Features.CountryCanada, out canadianTransaction);

      ResponseCodes initResult;

      if (LibraryManager.Parameters.ContainsKey("DEFAULTLANGUAGE"))
      {
        // A DEFAULTLANGUAGE that is present but not English or French is passed as
        // Languages.Unknown.
        initResult = _pinPadInterface.SilentInit(GetDefaultLanguage());
      }
      else
      {
        initResult = _pinPadInterface.SilentInit();
      }

      // On a failed init, the device's message for that code is kept for GetResultMessage and no
      // handler is returned.
      if (initResult != ResponseCodes.Success)
      {
        _resultMessage = _pinPadInterface.GetResultMessage(initResult);
        return null;
      }

      _pinPadInterface.CheckForDeviceUpdate(out forcedUpdate, out requiresUpgrade);
      // A required upgrade blocks transactions entirely: the user is told to run Device Update and
      // null is returned, with _resultMessage left as it was.
      if (requiresUpgrade)
      {
        // Need to do the upgrade first
        global::Common.Utilities.Utilities.CrossPlatformUtilities.Utility.GenerateMessageBox(
          "A hardware device update is needed for transaction processing. \n" +
          "Please update the device by selecting Device Update in the Device Setup window.",
          "Update Device", CrossPlatformMessageBoxIcon.Warning, CrossPlatformMessageBoxButtons.Ok);
        return null;
      }

      bool formsUpdate;
      _pinPadInterface.CheckForUpdatedFormsForDevice(out formsUpdate);
      // Pending forms on a device that supports scheduled updates are folded into the
      // forced-update path so that the unattended branch schedules an update. Other devices get
      // the interactive postpone prompt, which blocks until closed.
      if (formsUpdate)
      {
        if (supportsUnattendedUpdate)
        {
          // Set forced update to skip to the schedule logic
          forcedUpdate = true;
        }
        else
        {
          // Warn that a forms update will be needed.
          PromptFormsUpdateNeeded();
        }
      }

      // Canadian devices get CaHandler when Emv is supported and the plain UsHandler otherwise,
      // whatever the other flags are.
      if (canadianTransaction)
      {
        // A Canada handler should be used
        if (supportsMsr)
        {

          return new CaHandler(_uiFactory, _pinPadInterface, _processor, _processHelper, _deviceUpdateAppStarter, _updateRequestUtilities, rcmMonitor);

        }

        return new US.UsHandler(_uiFactory, _pinPadInterface, _processor, _processHelper, _deviceUpdateAppStarter, _updateRequestUtilities, rcmMonitor);
      }

      // Checked before the next branch because a device with all three flags also meets that
      // condition; swapping them would never pick CaEmvNoMacHandler.
      if (supportsMsr && suportsMsrPinPad && supportsMsrNoMac)
      {
        return new CaEmvNoMacHandler(_uiFactory, _pinPadInterface, _processor, _processHelper, _deviceUpdateAppStarter,
                                 _updateRequestUtilities, rcmMonitor);

      }

      if (supportsMsr && suportsMsrPinPad)
      {
        return new CaEmvHandler(_uiFactory, _pinPadInterface, _processor, _processHelper, _deviceUpdateAppStarter,
                                _updateRequestUtilities, rcmMonitor);

      }

      // A device with MsrPinPadRead reaches here only without Emv. Example: MsrPinPadRead true and
      // ScheduledUpdates false gives UsEmvQcHandler; with ScheduledUpdates true the next branch
      // applies instead.
      if (suportsMsrPinPad && !requiresUpgrade && !supportsUnattendedUpdate)
      {
        return new US.UsEmvQcHandler(_uiFactory, _pinPadInterface, _processor, _processHelper, _deviceUpdateAppStarter, _updateRequestUtilities, rcmMonitor);

      }

      if (suportsMsrPinPad && supportsUnattendedUpdate) //if the device supports unattended upgrade, we'll upgrade the device here.
      {
        // forcedUpdate is true either from CheckForDeviceUpdate or from pending forms above; the
        // firmware update is scheduled before the handler is returned.
        if (forcedUpdate || requiresUpgrade)
        {
          ScheduleUnattendedUpdate();
        }
        return new US.UsUnattendedEmvHandler(_uiFactory, _pinPadInterface, _processor, _processHelper, _deviceUpdateAppStarter, _updateRequestUtilities, rcmMonitor);
      }

      // Non-Canadian devices without MsrPinPadRead end here with a UsHandler.
      if (!requiresUpgrade)
      {
        return new US.UsHandler(_uiFactory, _pinPadInterface, _processor, _processHelper, _deviceUpdateAppStarter, _updateRequestUtilities, rcmMonitor);
      }
      else
      {
        // Can't process an EMV transaction since we don't know if device will support an upgrade
        _pinPadInterface.SuppressEmvTransactions = true;
        EmvFallbackToSwiped.DisplayFallbackMessage();
      }
      return new US.UsHandler(_uiFactory, _pinPadInterface, _processor, _processHelper, _deviceUpdateAppStarter, _updateRequestUtilities, rcmMonitor);
    }

    /// <summary>
    /// Returns a new CheckHandler on each call without touching the device or any of the stored
    /// collaborators.
    /// </summary>
    public IHandler GetCheckHandlerObject()
    {
      return new Check.CheckHandler();
    }

    private void ScheduleUnattendedUpdate()
    {
      DateTime startUpdateTime;
      // The device supplies the start of its allowed update window, and GetNextTimeForUpdate turns
      // that into the concrete time for the scheduled firmware update.
      _pinPadInterface.GetScheduledUpdateTimeWindow(out startUpdateTime);
      var timestamp = _dateTimeUtilities.GetNextTimeForUpdate(startUpdateTime);
      _updateRequestUtilities.ScheduleUpdate(UpdateType.DeviceFirmware, timestamp); // Will Always be a "FORCED" update for unattended devices             
    }

    internal void PromptFormsUpdateNeeded()
    {
      // The update utilities decide whether the prompt is due; when it is not, nothing is shown or
      // recorded.
      if (!_updateRequestUtilities.UserShouldBePrompted(UpdateType.DeviceForms))
      {
        return;  // Skip this prompt
      }

      // For testing purposes, the virtual device settings can skip this prompt.
      if (global::Common.Utilities.Settings.Mode.isDebugSecure)
      {
        // In debug-secure mode a virtual device setting for forms updates suppresses the prompt,
        // also without recording a prompt time.
        var virtualDeviceSettings = new VirtualDeviceSettings(new CommonIo());
        if (virtualDeviceSettings.GetFormsUpdateSettings())
        {
          return;
        }
      }
      var postponeCount = _updateRequestUtilities.PostponeCount(UpdateType.DeviceForms);
      var formsModel = new PostponeUpdatePromptModel(postponeCount, UpdateType.DeviceForms);
      var prompt = _uiFactory.ReturnPostponeUpdatePrompt(formsModel);
      // The dialog runs on its own STA thread, as UI dialogs need, and Join blocks the caller
      // until the user closes it.
      var thread = new Thread(() => prompt.ShowDialog());
      thread.SetApartmentState(ApartmentState.STA);
      thread.Start();
      thread.Join(); // Ensures this thread completes before reading the choice below.

      // The three choices are checked in order and at most one acts; closing with none of them set
      // leaves the schedule and the postpone count unchanged.
      if (prompt.UpdateAfterTransChecked)
      {
        _updateRequestUtilities.ScheduleUpdate(UpdateType.DeviceForms, DateTime.Now); // Update After Next Transaction!!!
      }
      else if (prompt.UpdateOnDateChecked)
      {
        _updateRequestUtilities.ScheduleUpdate(UpdateType.DeviceForms, prompt.UpdateScheduleDateTime);
      }
      else if (prompt.UpdateManuallyChecked)
      {
        // Choosing manual update uses up one postpone: for example, a count of 3 is stored as 2.
        postponeCount -= 1;
        _updateRequestUtilities.SetPostponeCount(UpdateType.DeviceForms, postponeCount);
      }

      // Recorded after every prompt that was shown, whatever was chosen.
      _updateRequestUtilities.SetLastPromptTime(UpdateType.DeviceForms, DateTime.Now);

    }

    /// <summary>
    /// Returns the device message from the most recent failed SilentInit, or empty if none has
    /// failed.
    /// </summary>
    public String GetResultMessage()
    {
      return _resultMessage;
    }

    /// <summary>
    /// Returns Invalid if the default language is missing or unknown.
    /// </summary>
    /// <returns></returns>
    private Languages GetDefaultLanguage()
    {
      Languages chosenLanguage = Languages.Unknown;
      var language = ""; 
      if (LibraryManager.Parameters.ContainsKey("DEFAULTLANGUAGE"))
      {
        language = LibraryManager.Parameters["DEFAULTLANGUAGE"];

      }
      if (!String.IsNullOrEmpty(language))
      {
        // Matching is case-insensitive through ToUpper: "french" or "FRENCH" gives French, while
        // "Spanish", an empty value or a missing key gives Languages.Unknown.
        if (language.ToUpper() == "ENGLISH")
        {
          chosenLanguage = Languages.English;
        }
        else if (language.ToUpper() == "FRENCH")
        {
          chosenLanguage = Languages.French;
        }
        else
        {
          chosenLanguage = Languages.Unknown;
        }
      }
      else
      {
        chosenLanguage = Languages.Unknown;
      }
      return chosenLanguage; 
    }
  }
}
