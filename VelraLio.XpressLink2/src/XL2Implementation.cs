/*
 * Takes one request string, runs it on a separate single-threaded-apartment thread with the
 * invariant culture, and returns an XML result that ProcessRequest passes through ValidateResponse
 * before logging and returning it. The worker, ProcessRequestInternal, builds a new
 * LibraryManager.Results and parses the request into LibraryManager.Parameters. It then runs a
 * fixed chain of validation steps and optional phone-home and update checks. Finally it routes
 * TRANSACTIONTYPE either to a help, about or pin pad function called directly, or to a handler
 * object from the factory. The worker's return paths store their outcome in the _resultAsXml
 * field, which the caller reads only after joining the thread, and a named mutex held in a static
 * field marks a running request until the worker's finally block closes it.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Linq;
using Common.Data.Utilities;
using Common.Data.Virtualization;
using Common.Utilities.CommonInterfaces;
using Common.Utilities.Ioc;
using Common.Utilities.Logging;
using Common.Utilities.Settings;
using Common.Utilities.Utilities;
using CalraNix.Common.Classes;
using VelraLio.Hardware.PinPad;
using VelraLio.Hardware.PinPad.Devices;
using VelraLio.Transactions.Helper;
using VelraLio.Updater;
using VelraLio.XpressLink2.Handlers;
using VelraLio.XpressLink2.Handlers.Functions;
using VelraLio.XpressLink2.Helper;
using VelraLio.XpressLink2.UI.Interfaces;
using EventLogger = VelraLio.XpressLink2.Helper.EventLogger;

namespace VelraLio.XpressLink2
{
    internal class XL2Implementation
    {
        /// <summary>
        /// Static, so every instance shares one handle. Each IsAlreadyRunning call overwrites it
        /// with a new Mutex, and the worker's finally block closes whichever handle is current at
        /// that moment.
        /// </summary>
        static Mutex _mutex;
        /// <summary>
        /// _handlerFactory supplies handler objects for operations the first routing switch does
        /// not serve directly. _serviceUtilities is queried for the CalraNix service state before
        /// phone-home.
        /// </summary>
        readonly IUiFactory _uiFactory;
        readonly IHandlerFactory _handlerFactory;
        readonly IServiceUtilities _serviceUtilities;

        /// <summary>
        /// Written by the worker thread and read by ProcessRequest only after Join returns, so the
        /// caller always sees the worker's final value rather than a partial one.
        /// </summary>
        private string _resultAsXml;
        /// <summary>
        /// Set when INTEGRATIONAPPLICATION is supplied or another instance is found running, and it
        /// suppresses the PerformanceLogger start and complete entries. Nothing in this class sets
        /// it back to false, so once set it stays set for later requests on the same instance.
        /// </summary>
        private bool _skipLoggingIntegrationApp;

        #region Constructors

        /// <summary>
        /// Resolves all three collaborators from the IoC container.
        /// </summary>
        public XL2Implementation()
        {
            _uiFactory = Container.Get<IUiFactory>();
            _handlerFactory = Container.Get<IHandlerFactory>();
            _serviceUtilities = Container.Get<IServiceUtilities>();
        }

        /// <summary>
        /// Uses the caller's handler factory and resolves the other two collaborators from the
        /// container.
        /// </summary>
        public XL2Implementation(IHandlerFactory handlerFactory)
        {
            _uiFactory = Container.Get<IUiFactory>();
            _handlerFactory = handlerFactory;
            _serviceUtilities = Container.Get<IServiceUtilities>();
        }

        /// <summary>
        /// Every collaborator comes from the caller, and nothing is resolved from the container.
        /// </summary>
        public XL2Implementation(IUiFactory factory, IHandlerFactory handlerFactory, IServiceUtilities serviceUtilities)
        {
            _uiFactory = factory;
            _handlerFactory = handlerFactory;
            _serviceUtilities = serviceUtilities;
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Returns true when the named mutex already existed, meaning another handle with the same
        /// name is open in this or another process. When this call creates the mutex, it releases
        /// ownership at once, so the mutex is never held; only the open handle marks a running
        /// request. For example, a second process calling IsAlreadyRunning(false) while the first
        /// still has its handle open gets created false and returns true.
        /// </summary>
        public bool IsAlreadyRunning(bool justChecking)
        {
            _mutex = new Mutex(true, @"1BB16C42-B32E-4088-AD91-DB3357D9D438", out bool created);
            if (created)
            {
                _mutex.ReleaseMutex();
            }

            // With justChecking true, a newly created handle is closed right away, so a plain
            // check leaves no marker behind. With false, the handle stays open until the worker's
            // finally block closes it.
            if (justChecking & created)
            {
                _mutex.Close();
            }

            return !created;
        }

        /// <summary>
        /// Treats the presence of PhoneHome.cfg in the XpressLink2 folder under the common
        /// application folder as an update in progress. The file's lines are read as status, update
        /// file path and updater folder. The method returns false when the file is missing or when
        /// starting a pending update fails. In every other case it returns true, including when the
        /// status line is anything other than NotStarted.
        /// </summary>
        public bool PhoneHomeUpdateIsInProgress()
        {
            var folder = Path.Combine(CrossPlatformUtilities.GetCommonApplicationFolder(), "XpressLink2");
            var phoneHomeFile = Path.Combine(folder, "PhoneHome.cfg");
            var versionInfoFile = Path.Combine(folder, "VersionInfo.cfg");

            if (!File.Exists(phoneHomeFile))
            {
                return false;
            }

            var arguments = File.ReadAllLines(phoneHomeFile);
            // Only the "NotStarted" status starts the updater. Any other first line, such as
            // "Started", skips straight to returning true.
            if (arguments[0] == "NotStarted")
            {
                try
                {
                    // The marker is replaced with status "Started" before the update file is
                    // loaded. If a later step fails and false is returned, the next call therefore
                    // finds "Started" and returns true.
                    File.Delete(phoneHomeFile);
                    File.WriteAllLines(phoneHomeFile, new string[] { "Started", arguments[1], arguments[2] });

                    // Start update
                    var updateHelper = new UpdateHelper();
                    // A failed load returns false and leaves the rewritten "Started" marker in
                    // place.
                    if (!updateHelper.LoadUpdateFile(arguments[1]))
                    {
                        return false;
                    }

                    // The executable name comes from the loaded update file and is resolved inside
                    // the folder named on the third line. The update file path is passed to it as
                    // its command-line argument.
                    var procInfo = new ProcessStartInfo(Path.Combine(arguments[2], updateHelper.UpdaterExecutableName), arguments[1]);
                    // The updater window is hidden only when the update file's ShowProgress is
                    // false.
                    if (!updateHelper.ShowProgress)
                    {
                        procInfo.CreateNoWindow = true;
                        procInfo.WindowStyle = ProcessWindowStyle.Hidden;
                    }

                    Process.Start(procInfo);

                    // Overwrites VersionInfo.cfg, since append is false, with the
                    // VersionInfoUpgrade value, and only after the updater process has been
                    // started.
                    using (var sw = new StreamWriter(versionInfoFile, false))
                    {
                        sw.WriteLine(updateHelper.VersionInfoUpgrade);
                    }
                }
                catch (Exception)
                {
                    // Any exception while rewriting the marker, loading the update, starting the
                    // updater or writing VersionInfo.cfg ends here as false.
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Blocks the caller until the worker thread finishes. The thread is set to STA so that any
        /// Windows Forms UI created during the request runs on the apartment Windows Forms
        /// requires. The invariant culture keeps number and date formatting independent of machine
        /// settings. EnableVisualStyles is called before the thread starts, so it is in effect
        /// before any form is created.
        /// </summary>
        public string ProcessRequest(string parameterString)
        {
            Application.EnableVisualStyles();
            // Cleared first so a result left over from a previous call on this instance cannot be
            // returned. If the worker sets nothing, ValidateResponse sees an empty string and
            // substitutes the generic error.
            _resultAsXml = string.Empty;

            var processThread = new Thread(() => ProcessRequestInternal(parameterString)) { CurrentCulture = CultureInfo.InvariantCulture };
            processThread.SetApartmentState(ApartmentState.STA);
            processThread.Start();
            processThread.Join();

            // Runs on the joined result, so empty output, an exception trace or output that is not
            // XML reaches the caller as a RESPONSE document.
            _resultAsXml = ValidateResponse(_resultAsXml);

            var xl2ResultOutputLogMessage = _resultAsXml;
            // CR and LF become spaces so the result is logged as one line. MaskParamData is
            // applied to this log copy only, and the value returned to the caller is left
            // unchanged.
            xl2ResultOutputLogMessage = xl2ResultOutputLogMessage.Replace('\r', ' ');
            xl2ResultOutputLogMessage = xl2ResultOutputLogMessage.Replace('\n', ' ');
            xl2ResultOutputLogMessage = Helper.EventLogger.Log.MaskParamData(xl2ResultOutputLogMessage);
            EventLogger.Log.LogMessage("XpressLink2 Result: \n" + xl2ResultOutputLogMessage);

            return _resultAsXml;
        }

        /// <summary>
        /// Returns the debug log file path passed in the request parameters, or an empty string if none was given.
        /// </summary>
        /// <returns></returns>
        public string GetDebugXL2LogFilePath()
        {
            try
            {
                // Any exception raised by this lookup is turned into an empty string instead of
                // reaching the caller.
                return LibraryManager.Parameters["DEBUGXL2LOGFILE"];
            }
            catch (Exception)
            {
                return "";
            }
        }
        #endregion

        /// <summary>
        /// Normalises worker output into an XML RESPONSE document with a RESULT code. Empty or
        /// whitespace text, or text whose end matches the stack-frame pattern, becomes a RESULT 4
        /// generic error. Well-formed XML with fewer than two elements also becomes that error.
        /// Text that is not XML is wrapped in RESULTMSG. Any other XML passes through unchanged.
        /// </summary>
        public string ValidateResponse(string response)
        {
            var assertionRegEx = new Regex("([^\\)]*\\)) in (.*):line (\\d)*$");
            if (string.IsNullOrWhiteSpace(response) || assertionRegEx.IsMatch(response))
            {
                response =
                    "<?xml version=\"1.0\" encoding=\"utf-16\"?><RESPONSE><RESULT>4</RESULT><RESULTMSG>Unexpected error occured. Please try again.</RESULTMSG></RESPONSE>";

                response = Helper.Utility.FormatXml(response);
            }

            try
            {
                var doc = new XmlDocument();
                doc.LoadXml(response);
                var xmlnode = doc.SelectNodes("//*");
                if (xmlnode.Count < 2)
                {
                    response =
                        "<?xml version=\"1.0\" encoding=\"utf-16\"?><RESPONSE><RESULT>4</RESULT><RESULTMSG>Unexpected error occured. Please try again.</RESULTMSG></RESPONSE>";
                    response = Helper.Utility.FormatXml(response);
                }
            }
            catch (Exception)
            {
                // Plain text such as "Timeout" becomes a RESPONSE with RESULT 4 and RESULTMSG
                // "Timeout" before it is formatted.
                response =
                    "<?xml version=\"1.0\" encoding=\"utf-16\"?><RESPONSE><RESULT>4</RESULT><RESULTMSG>" + response +
                    "</RESULTMSG></RESPONSE>";
                response = Helper.Utility.FormatXml(response);
            }

            return response;
        }

        #region Private Methods
        
        private void ProcessRequestInternal(string listParameter)
        {
            IHandler handlerObject = null;

            try
            {
                // In debug secure mode each request opens a new VirtualRecorder record holding the
                // raw request. The finally block adds the response and captures the record.
                if (Mode.isDebugSecure)
                {
                    VirtualRecorder.Logger.StartNewRecord();
                    VirtualRecorder.Logger.LogEdgeExpressRequest(listParameter);
                }

                #region Housekeeping, env setup

                // The level stays at Error during setup, so only errors are written until the
                // build and version lines.
                EventLogger.Log.CurrentLevel = LoggingLevel.Error;

                // A fresh results object is created for each request. Every later ReportFailure,
                // AddResult and GetResultsAsXml call in this method goes through this shared
                // static.
                LibraryManager.Results = new XpressLinkResults();

                // Passing false keeps the new mutex handle open for the rest of the request, so a
                // concurrent request in another process sees this one as running.
                if (IsAlreadyRunning(false))
                {
                    var appName = Assembly.GetEntryAssembly().GetName().Name;
                    LibraryManager.Results.ReportGeneralError(string.Format("Another instance of {0} is already running.  Please close the other instance and try again.", appName));
                    _mutex.Close();
                    _resultAsXml = LibraryManager.Results.GetResultsAsXml();
                    _skipLoggingIntegrationApp = true;
                    // Returning inside the try still runs the finally block but skips the results
                    // rebuild and the completion log after it, so the instance error stored here
                    // is what the caller receives.
                    return;
                }

                #region Input Parameter parsing

                // Parameters are parsed before the empty-input check, so even an empty request
                // replaces LibraryManager.Parameters.
                LibraryManager.Parameters = XpressLinkParameterParsing.GetParameters(listParameter);

                Helper.BooleanParameterHelper.Utility.CleanUpLibrary();

                #endregion

                string integrationApplicationBuild = "";
                string xl2Version = "XpressLink2 Version No: " + GetXl2Version();

                // When the caller names an integration application, its build string is logged,
                // and performance start and complete logging is skipped.
                if (LibraryManager.Parameters.ContainsKey("INTEGRATIONAPPLICATION"))
                {
                    integrationApplicationBuild = LibraryManager.Parameters["INTEGRATIONAPPLICATION"];
                    _skipLoggingIntegrationApp = true;
                }

                if (!_skipLoggingIntegrationApp)
                {
                    PerformanceLogger.Logger.LogApplicationStart("Xpresslink2");
                }

                // The level is raised to Debug only around these calls, so the build and version
                // lines are written whatever level the caller later asks for, and then it drops
                // back to Error.
                EventLogger.Log.CurrentLevel = LoggingLevel.Debug;
                EventLogger.Log.LogMessage(integrationApplicationBuild);
                if (Mode.isDebugSecure)
                {
                    // BUILDNO is added only in debug secure mode. A build of "App 5" gives "App 5
                    // and XpressLink2 Version No: " followed by the version, and an empty build
                    // gives the version text alone.
                    LibraryManager.Results.AddResult("BUILDNO",
                        integrationApplicationBuild + (integrationApplicationBuild == string.Empty ? "" : " and ") + xl2Version);
                }
                EventLogger.Log.LogMessage(xl2Version);
                EventLogger.Log.CurrentLevel = LoggingLevel.Error;

                // The numeric LOGLEVEL value is cast straight to LoggingLevel. A value that is not
                // numeric leaves the level at Error.
                if (LibraryManager.Parameters.ContainsKey("LOGLEVEL"))
                {
                    int clientLogLevel;
                    if (Int32.TryParse(LibraryManager.Parameters["LOGLEVEL"], out clientLogLevel))
                    {
                        EventLogger.Log.CurrentLevel = (LoggingLevel)clientLogLevel;
                    }
                }

                // Both suppression flags are applied before any input check, so they are in effect
                // for every later pin pad call in this request.
                PinPadDeviceHandler.SetPpdSuppression(LibraryManager.GetBooleanParameterValue("SUPPRESSUI"));
                PinPadDeviceHandler.SetPpdPromptSuppression(LibraryManager.GetBooleanParameterValue("SUPPRESSUIPROMPTS"));

                // Tests the raw string, not the parsed parameters, and answers with RESULT 101.
                if (String.IsNullOrWhiteSpace(listParameter))
                {
                    LibraryManager.Results.ReportFailure("Invalid Input No Parameters Supplied", "Function");
                    LibraryManager.Results.AddResult("RESULT", "101");
                    EventLogger.Log.LogError("Invalid Input No Parameters Supplied");
                    _resultAsXml = LibraryManager.Results.GetResultsAsXml();
                    return;
                }

                // This masked single-line copy of the input mirrors how the result is prepared for
                // logging in ProcessRequest.
                var xl2ParameterInputLogMessage = listParameter;
                xl2ParameterInputLogMessage = xl2ParameterInputLogMessage.Replace('\r', ' ');
                xl2ParameterInputLogMessage = xl2ParameterInputLogMessage.Replace('\n', ' ');
                xl2ParameterInputLogMessage = Helper.EventLogger.Log.MaskParamData(xl2ParameterInputLogMessage);
                EventLogger.Log.LogDebug("XpressLink2 Parameters: " + xl2ParameterInputLogMessage);

                // Reached when parsing produced no entries or produced a ">" key. Input starting
                // with "<" is parsed as XML only to tell malformed XML, which is reported with the
                // parser's message, from well-formed XML; both cases end with RESULT 101.
                if ((LibraryManager.Parameters.Count == 0) || (LibraryManager.Parameters.ContainsKey(">")))
                {
                    if (xl2ParameterInputLogMessage.StartsWith("<"))
                    {
                        try
                        {
                            XDocument.Parse(listParameter);
                        }
                        catch (Exception exception)
                        {
                            LibraryManager.Results.ReportFailure("Invalid Request Format - Error Parsing XML : " + exception.Message, "Function");
                            LibraryManager.Results.AddResult("RESULT", "101");
                            _resultAsXml = LibraryManager.Results.GetResultsAsXml();
                            return;
                        }
                    }

                    // Well-formed XML that yielded no usable parameters also ends here with 101.
                    LibraryManager.Results.ReportFailure("Invalid Input No Parameters Supplied", "Function");
                    LibraryManager.Results.AddResult("RESULT", "101");
                    EventLogger.Log.LogError("Invalid Input No Parameters Supplied");
                    _resultAsXml = LibraryManager.Results.GetResultsAsXml();
                    return;
                }

                string clientOperation = "";
                if (LibraryManager.Parameters.ContainsKey("TRANSACTIONTYPE"))
                {
                    clientOperation = LibraryManager.Parameters["TRANSACTIONTYPE"];
                }

                // A missing or blank TRANSACTIONTYPE gets RESULT 100, which is distinct from the
                // 101 used for absent input.
                if (string.IsNullOrWhiteSpace(clientOperation))
                {
                    LibraryManager.Results.ReportFailure("Invalid Request Format - Unable to identify TransactionType", "Function");
                    LibraryManager.Results.AddResult("RESULT", "100");
                    _resultAsXml = LibraryManager.Results.GetResultsAsXml();
                    return;
                }
                
                // Exclusions are set before the checks that follow. The checks run in this order,
                // the first failure stops the rest, and each failure logs the RESULTMSG currently
                // in Results before returning.
                XLParam.SetAPIVersionExclusions();
                if (!XLParam.VerifyFieldFormat())
                {
                    EventLogger.Log.LogError(LibraryManager.Results.GetResult("RESULTMSG").ToString());
                    _resultAsXml = LibraryManager.Results.GetResultsAsXml();
                    return;
                }

                if (!XLParam.VerifyOnlyOneRequiredOrderReferenceFieldIsInput())
                {
                    EventLogger.Log.LogError(LibraryManager.Results.GetResult("RESULTMSG").ToString());
                    _resultAsXml = LibraryManager.Results.GetResultsAsXml();
                    return;
                }

                if (!XLParam.VerifyEbtTypes())
                {
                    EventLogger.Log.LogError(LibraryManager.Results.GetResult("RESULTMSG").ToString());
                    _resultAsXml = LibraryManager.Results.GetResultsAsXml();
                    return;
                }

                if (!XLParam.VerifyCashBackAmountAndPrompt())
                {
                    EventLogger.Log.LogError(LibraryManager.Results.GetResult("RESULTMSG").ToString());
                    _resultAsXml = LibraryManager.Results.GetResultsAsXml();
                    return;
                }

                // Defaults are filled in before verification, so a request without cash-back
                // options is checked against the default values.
                XLParam.SetDefaultCashBackOptionsAndLimit();
                if (!XLParam.VerifyCashBackOptionsAndLimit())
                {
                    EventLogger.Log.LogError(LibraryManager.Results.GetResult("RESULTMSG").ToString());
                    _resultAsXml = LibraryManager.Results.GetResultsAsXml();
                    return;
                }

                // Phone-home runs only when XWEBTERMINALID is given. With the CalraNix service
                // installed and running, the request goes through PhoneHomeHandler; otherwise
                // ReportHome is called directly. The pin pad phone-home runs in both branches.
                if (LibraryManager.Parameters.ContainsKey("XWEBTERMINALID"))
                {
                    if (_serviceUtilities.IsServiceInstalled("CalraNix") &&
                        _serviceUtilities.IsServiceRunning("CalraNix"))
                    {
                        new PhoneHomeHandler().SendPhoneHomeRequest(
                            "XpressLink2",
                                LibraryManager.Parameters["XWEBTERMINALID"],
                                "",
                                "",
                                "",
                                GetXl2Version());

                            PinPadDevice2.PpdPhoneHome(LibraryManager.Parameters["XWEBTERMINALID"]);
                        }
                        else
                        {
                            new PhoneHome().ReportHome(SupportedApps.XpressLink2, LibraryManager.Parameters["XWEBTERMINALID"]);
                            PinPadDevice2.PpdPhoneHome(LibraryManager.Parameters["XWEBTERMINALID"]);

                            // The update check happens only on the branch without the running
                            // service. Any existing PhoneHome.cfg then refuses the request with a
                            // general error.
                            if (PhoneHomeUpdateIsInProgress())
                            {
                                LibraryManager.Results.ReportGeneralError("A critical update is currently running. Please wait and try again.");
                                _mutex.Close();
                                _resultAsXml = LibraryManager.Results.GetResultsAsXml();

                                return;
                            }
                    }
                }

                var xpressLinkSettings = new XpressLinkSettings();

                #endregion

                #region Handler and Operation Pre-requisite checks

                // The device check runs for every request, but only the listed card operations are
                // refused without a pin pad. Others, such as CREDITVOID, BATCHSETTLE or the PPD
                // functions, continue. Matching is case-insensitive through ToUpper.
                if (!ValidDeviceConfigured())
                {
                    switch (clientOperation.ToUpper())
                    {
                        case "CREDITAUTH":
                        case "CREDITOFFLINECAPTURE":
                        case "CREDITSALE":
                        case "CREDITRETURN":
                        case "DEBITSALE":
                        case "DEBITRETURN":
                        case "DEBITSALEVOID":
                        case "DEBITRETURNVOID":
                        case "DEBITKEYCHANGE":
                        case "EBTSALETRANSACTION":
                        case "EBTRETURNTRANSACTION":
                        case "EBTVOUCHERCLEARTRANSACTION":
                            LibraryManager.Results.ReportFailure("No Device Configured", "Function");
                            _resultAsXml = LibraryManager.Results.GetResultsAsXml();
                            return;
                    }
                }

                #endregion

                #region Function Routing

                // This first switch serves help, about and pin pad functions directly, without a
                // handler object. Its default clears the flag so the operation moves on to handler
                // routing.
                bool serviceOrUiFunctionServiced = true;
                string requestedFunction = clientOperation.ToUpper();
                switch (requestedFunction)
                {
                    #region Help and About

                    case "SHOWABOUT":
                        FunctionHandler.ShowAboutMenu();
                        break;

                    case "SHOWHELP":
                        FunctionHandler.ShowHelpMenu();
                        break;

                    #endregion

                    #region PinPadDevice Additional Functions
                    
                    case "GETRCMCURRENTUSERPORT":
                        FunctionHandler.GetCurrentUserRcmPort();
                        break;

                    case "PPDGETCONFIGUREDDEVICE":
                        PinPadDeviceHandler.GetConfiguredDevice();
                        break;

                    case "PPDCLEARCONFIGUREDDEVICE":
                        PinPadDeviceHandler.ClearDeviceName();
                        break;

                    case "PPDGETDEVICENAME":
                        PinPadDeviceHandler.GetDeviceName();
                        break;

                    case "SUPPORTSFEATURE":
                        PinPadDeviceHandler.SupportsFeature();
                        break;

                    case "PPDPROMPTDEBITORCREDIT":
                        PinPadDeviceHandler.PromptDebitOrCredit();
                        break;

                    case "PPDGETRESULTMESSAGE":
                        PinPadDeviceHandler.GetResultMessage();
                        break;

                    case "PPDPROMPTYESNO":
                        PinPadDeviceHandler.PromptYesNo();
                        break;

                    case "PPDPROMPTSIGNATURE":
                        PinPadDeviceHandler.PromptSignature();
                        break;

                    case "PPDDISPLAYTEXT":
                        PinPadDeviceHandler.DisplayText();
                        break;

                    case "PPDDISPLAYSCROLLINGTEXT":
                        PinPadDeviceHandler.DisplayScrollingText();
                        break;

                    case "PPDPROMPTMULTIPLECHOICEQUESTION":
                        PinPadDeviceHandler.PromptMultipleChoiceQuestion();
                        break;

                    case "PPDPROMPTMULTIPLECHOICESURVEY":
                        PinPadDeviceHandler.PromptMultipleChoiceSurvey();
                        break;
                    case "PPDAPPLYDEVICECONFIGURATION":
                        PinPadDeviceHandler.PpdApplyDeviceConfiguration();
                        break;

                    case "PPDPROMPTTIP": 
                        PinPadDeviceHandler.PromptTip(); 
                        break;

                    // PPDPROMPTTIPEX is served by the same PromptTip call as PPDPROMPTTIP.
                    case "PPDPROMPTTIPEX":
                        PinPadDeviceHandler.PromptTip();
                        break;

                    case "PPDPROMPTFLEET":
	                    PinPadDeviceHandler.PromptFleet();
	                    break;

                    case "PPDRESET": 
                        PinPadDeviceHandler.Reset();        
                        break;

		            case "PPDCLOSE": 
                        PinPadDeviceHandler.Close();
                        break;

                    case "PPDEDITSETUP": 
                        PinPadDeviceHandler.EditSetup();    
                        break;

                    case "PPDGETDEVICEMID": 
                        PinPadDeviceHandler.GetDeviceMid(); 
                        break;

                    case "PPDPROMPTCARDSWIPE": 
                        PinPadDeviceHandler.PromptCardSwipe();
                        break;

                    case "PPDPROMPTSECURECARDSWIPE": 
                        PinPadDeviceHandler.PromptSecureCardSwipe();    
                        break;

                    case "PPDPROMPTDEBITPIN": 
                        PinPadDeviceHandler.PromptDebitPin();   
                        break;

                    case "PPDPROMPTMANUALCARDDATA": 
                        PinPadDeviceHandler.PromptManualCardData(); 
                        break;

                    case "PPDGETSERIALNUMBER":
                        PinPadDeviceHandler.GetDeviceSerialNumber();
                        break;
                    /// <summary>
                    /// End of PPD... APIs
                    /// </summary>
                    /// 
                    case "PPDDEBUGGETRBAVERSION":
                        // Debug-only device queries. Outside debug secure mode they report a
                        // failure and log an error instead of querying the device.
                        if (Mode.isDebugSecure)
                        {
                            PinPadDeviceHandler.GetRBAVersion();
                        }
                        else
                        {
                            LibraryManager.Results.ReportFailure(clientOperation + " requires debug secure mode.", "Function");
                            EventLogger.Log.LogError("Invalid set up.  No valid set up of debug secure mode.");
                        }
                        break;

                    case "PPDDEBUGGETCAKEYVERSION":
                        if (Mode.isDebugSecure)
                        {
                            PinPadDeviceHandler.GetCAKeyFileVersion();
                        }
                        else
                        {
                            LibraryManager.Results.ReportFailure(clientOperation + " requires debug secure mode.", "Function");
                            EventLogger.Log.LogError("Invalid set up.  No valid set up of debug secure mode.");
                        }
                        break;

                    #endregion

                    default:
                        serviceOrUiFunctionServiced = false;
                        break;
                }

                if (!serviceOrUiFunctionServiced)
                {
                    // The handler is chosen by prefix: XWEB gets a FunctionHandler, CHECK gets the
                    // factory's check handler, and all others get the general handler.
                    // GETCERTIFICATIONID has no XWEB prefix, so it receives the general handler
                    // and then calls ExecuteFunction on it.
                    if (clientOperation.ToUpper().StartsWith("XWEB"))
                    {
                        handlerObject = new FunctionHandler();
                    }
                    else if (clientOperation.ToUpper().StartsWith("CHECK"))
                    {
                        handlerObject = _handlerFactory.GetCheckHandlerObject();
                    }
                    else
                    {
                        handlerObject = _handlerFactory.GetHandlerObject();
                    }

                    // A null handler reports the factory's own message when one exists, or
                    // "Invalid Device Configured" otherwise.
                    if (handlerObject == null)
                    {
                        if (string.IsNullOrWhiteSpace(_handlerFactory.GetResultMessage()))
                        {
                            LibraryManager.Results.ReportFailure("Invalid Device Configured", "Function");
                        }
                        else
                        {
                            LibraryManager.Results.ReportFailure(_handlerFactory.GetResultMessage(), "Function");
                        }

                        _resultAsXml = LibraryManager.Results.GetResultsAsXml();
                        return;
                    }

                    requestedFunction = clientOperation.ToUpper();
                    // Card, batch, alias and check names map to TransactionTypes values for
                    // ConsolidatedTransaction, and the XWeb names map to XWebFunctionType values
                    // for ExecuteFunction. Any unlisted name, including an XWEB-prefixed one,
                    // reaches the default.
                    switch (requestedFunction)
                    {
                        case "CREDITAUTH":
                            handlerObject.ConsolidatedTransaction(TransactionTypes.CreditAuth);
                            break;

                        case "CREDITOFFLINECAPTURE":
                            handlerObject.ConsolidatedTransaction(TransactionTypes.CreditOfflineCapture);
                            break;

                        case "CREDITONLINECAPTURE":
                            handlerObject.ConsolidatedTransaction(TransactionTypes.CreditOnlineCapture);
                            break;

                        case "CREDITSALE":
                            handlerObject.ConsolidatedTransaction(TransactionTypes.CreditPurchase);
                            break;

                        case "CREDITUPDATE":
                            handlerObject.ConsolidatedTransaction(TransactionTypes.CreditUpdate);
                            break;

                        case "CREDITRETURN":
                            handlerObject.ConsolidatedTransaction(TransactionTypes.CreditRefund);
                            break;

                        case "CREDITVOID":
                            handlerObject.ConsolidatedTransaction(TransactionTypes.CreditVoid);
                            break;

                        case "DEBITSALE":
                            handlerObject.ConsolidatedTransaction(TransactionTypes.DebitPurchase);
                            break;

                        case "DEBITRETURN":
                            handlerObject.ConsolidatedTransaction(TransactionTypes.DebitRefund);
                            break;

                        case "DEBITSALEVOID":
                            handlerObject.ConsolidatedTransaction(TransactionTypes.DebitPurchaseVoid);
                            break;

                        case "DEBITRETURNVOID":
                            handlerObject.ConsolidatedTransaction(TransactionTypes.DebitRefundVoid);
                            break;

                        case "DEBITVOID":
                            handlerObject.ConsolidatedTransaction(TransactionTypes.DebitVoid);
                            break;

                        case "DEBITREVERSAL":
                            handlerObject.ConsolidatedTransaction(TransactionTypes.DebitReversal);
                            break;

                        case "DEBITPURCHASECORRECTION":
                            handlerObject.ConsolidatedTransaction(TransactionTypes.DebitPurchaseCorrection);
                            break;

                        case "DEBITRETURNCORRECTION":
                            handlerObject.ConsolidatedTransaction(TransactionTypes.DebitRefundCorrection);
                            break;

                        case "DEBITKEYCHANGE":
                            handlerObject.ConsolidatedTransaction(TransactionTypes.KeyChange);
                            break;

                        case "EBTSALETRANSACTION":
                            handlerObject.ConsolidatedTransaction(TransactionTypes.EbtSale);
                            break;

                        case "EBTRETURNTRANSACTION":
                            handlerObject.ConsolidatedTransaction(TransactionTypes.EbtReturn);
                            break;

                        case "EBTVOUCHERCLEARTRANSACTION":
                            handlerObject.ConsolidatedTransaction(TransactionTypes.EbtVoucherClear);
                            break;

                        case "BATCHSETTLE":
                            handlerObject.ConsolidatedTransaction(TransactionTypes.BatchSettlemnt);
                            break;

                        case "BATCHINQUIRY":
                            handlerObject.ConsolidatedTransaction(TransactionTypes.BatchInquiry);
                            break;

                        case "OFFLINEHEALTHAUDIT":
                            handlerObject.ConsolidatedTransaction(TransactionTypes.OfflineHealthAuditTransaction);
                            break;
                        case "GATEWAYHEALTHCHECKTRANSACTION":
                            handlerObject.ConsolidatedTransaction(TransactionTypes.GatewayHealthCheck);
                            break;

                        case "ALIASCREATE":
                            handlerObject.ConsolidatedTransaction(TransactionTypes.AliasCreateTransaction);
                            break;

                        case "ALIASDELETE":
                            handlerObject.ConsolidatedTransaction(TransactionTypes.AliasDeleteTransaction);
                            break;

                        case "ALIASUPDATE":
                            handlerObject.ConsolidatedTransaction(TransactionTypes.AliasUpdateTransaction);
                            break;

                        case "ALIASLOOKUP":
                            handlerObject.ConsolidatedTransaction(TransactionTypes.AliasLookupTransaction);
                            break;
                        case "SALE":
                            handlerObject.ConsolidatedTransaction(TransactionTypes.Sale);
                            break;
                        case "LOOKUPTRANSACTION":
                            handlerObject.ConsolidatedTransaction(TransactionTypes.LookupTransaction);
                            break;
                        #region XWeb API commands

                        case "XWEBEMAILUSERID":
                            handlerObject.ExecuteFunction(XWebFunctionType.EmailUserId);
                            break;

                        case "XWEBGETRECEIPT":
                            handlerObject.ExecuteFunction(XWebFunctionType.GetReceipt);
                            break;

                        case "XWEBGETRECEIPTIDS":
                            handlerObject.ExecuteFunction(XWebFunctionType.GetReceiptIds);
                            break;

                        case "XWEBGETSECURITYQUESTIONS":
                            handlerObject.ExecuteFunction(XWebFunctionType.GetSecurityQuestions);
                            break;

                        case "XWEBOFFLINEPROCESSINGAGREEMENT":
                            handlerObject.ExecuteFunction(XWebFunctionType.OfflineProcessingAgreement);
                            break;

                        case "XWEBQUERYUSER":
                            handlerObject.ExecuteFunction(XWebFunctionType.QueryUser);
                            break;

                        case "XWEBRESETPASSWORD":
                            handlerObject.ExecuteFunction(XWebFunctionType.ResetPassword);
                            break;

                        case "XWEBSETCOMPANYNICKNAME":
                            handlerObject.ExecuteFunction(XWebFunctionType.SetCompanyNickname);
                            break;

                        case "XWEBSETTERMINALNICKNAME":
                            handlerObject.ExecuteFunction(XWebFunctionType.SetTerminalNickname);
                            break;

                        case "XWEBUPDATEUSERCREDENTIALS":
                            handlerObject.ExecuteFunction(XWebFunctionType.UpdateUserCredentials);
                            break;

                        case "GETCERTIFICATIONID":
                            handlerObject.ExecuteFunction(XWebFunctionType.GetCertificationID);
                            break;

                        #endregion
                        #region Check

                        case "CHECKALIASCREATE":
                            handlerObject.ConsolidatedTransaction(TransactionTypes.CheckAliasCreate);
                            break;

                        case "CHECKALIASDELETE":
                            handlerObject.ConsolidatedTransaction(TransactionTypes.CheckAliasDelete);
                            break;

                        case "CHECKALIASLOOKUP":
                            handlerObject.ConsolidatedTransaction(TransactionTypes.CheckAliasLookup);
                            break;

                        case "CHECKCREDIT":
                            handlerObject.ConsolidatedTransaction(TransactionTypes.CheckCredit);
                            break;

                        case "CHECKSALE":
                            handlerObject.ConsolidatedTransaction(TransactionTypes.CheckSale);
                            break;

                        case "CHECKVERIFICATION":
                            handlerObject.ConsolidatedTransaction(TransactionTypes.CheckVerification);
                            break;
                            
                        // Reports the failure and logs the operation as supplied. Flow then
                        // continues to the normal results serialisation.
                        default:
                            LibraryManager.Results.ReportFailure("Invalid Transaction Type", "Function");
                            EventLogger.Log.LogError("Invalid Transaction Type.  No valid client operation specified. " + clientOperation);
                            break;
                            #endregion
                    }
                }

                #endregion
            }
            catch (Exception exception)
            {
                // The logger's ClientResponse becomes the result. The return skips the results
                // rebuild after the finally block, so this response reaches ValidateResponse
                // unchanged.
                EventLogger.Log.LogException(exception, true);
                _resultAsXml = EventLogger.Log.ClientResponse;
                return;
            }
            finally
            {
                // Disposes the handler whenever one was created. The recorder logs the Results XML
                // even when the exception path has set a different client response.
                handlerObject?.Dispose();

                if (Mode.isDebugSecure)
                {
                    VirtualRecorder.Logger.LogEdgeExpressResponse(LibraryManager.Results.GetResultsAsXml());
                    VirtualRecorder.Logger.CaptureCurrentRecord();
                }

                // Closes the handle opened by IsAlreadyRunning(false), which removes this
                // request's running marker.
                _mutex.Close();
            }

            // Reached only on normal completion. It serialises Results, including any failures
            // that the routing steps reported.
            _resultAsXml = LibraryManager.Results.GetResultsAsXml();

            if (!_skipLoggingIntegrationApp)
            {
                PerformanceLogger.Logger.LogApplicationComplete("Xpresslink2");
            }
        }

        private string GetXl2Version()
        {
            // Reports the version of the assembly that contains this class, not that of the entry
            // assembly.
            return Assembly.GetAssembly(typeof(XL2Implementation)).GetName().Version.ToString();
        }

        /// <summary>
        /// DeviceTypes.NoDevice means no pin pad is configured; any other type counts as configured.
        /// </summary>
        private bool ValidDeviceConfigured()
        {
            DeviceTypes devType;
            var pinPadGetDev = new PinPadDevice2();
            // The device type is queried on a new PinPadDevice2 instance at each call.
            pinPadGetDev.GetConfiguredDevice(out devType);

            if (devType == DeviceTypes.NoDevice)
            {
                return false;
            }

            return true;
        }

        #endregion
    }
}
