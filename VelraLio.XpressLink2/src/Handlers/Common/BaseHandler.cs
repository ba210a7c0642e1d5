/*
 * ConsolidatedTransaction runs one card transaction from the request values in
 * LibraryManager.Parameters to the result fields in LibraryManager.Results. It checks the inputs
 * and amounts and gets the gateway RSA key. A subclass then drives the PIN pad in
 * StartDeviceInteraction and builds the request in GetTransaction, and InternalTransaction sends
 * that request and maps the XML reply. Many helpers read and rewrite the shared parameters
 * (AMOUNT, TIP, SUBTOTAL, TRANSACTIONTYPE), so amount changes must come before the device step and
 * result fields must be set before receipts are built. Battery alerts, signature capture, CA key
 * file updates, debit sequence numbers and duplicate-card prompts branch off these steps.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Linq;
using Common.Data.Utilities;
using Common.Data.Utilities.DeviceUpdateRequest;
using Common.Utilities;
using Common.Utilities.Auxiliary;
using Common.Utilities.CommonImplementations;
using Common.Utilities.CommonInterfaces;
using Common.Utilities.Ioc;
using Common.Utilities.IocClasses;
using Common.Utilities.Logging;
using Common.Utilities.Security.Data;
using Common.Utilities.Security.Data.EMV;
using Common.Utilities.Settings;
using Common.Utilities.TransactionSessions;
using Common.Utilities.TransactionSessions.UpdateRequests;
using Common.Utilities.Utilities;
using VelraLio.Hardware.PinPad;
using VelraLio.Hardware.PinPad.Devices;
using VelraLio.Hardware.PinPad.Devices.Virtual;
using VelraLio.Hardware.PinPad.Emv;
using VelraLio.Hardware.PinPad.Emv.Canada;
using VelraLio.Hardware.PinPad.Emv.Us;
using VelraLio.Hardware.PinPad.Helper;
using VelraLio.Transactions.Helper;
using VelraLio.Transactions.XWeb.Canada;
using VelraLio.Transactions.XWeb.Common;
using VelraLio.Transactions.XWeb.US;
using VelraLio.XpressLink2.Handlers.Canada;
using VelraLio.XpressLink2.Handlers.US;
using VelraLio.XpressLink2.Helper;
using VelraLio.XpressLink2.Helper.VirtualTesting;
using VelraLio.XpressLink2.Interfaces;
using VelraLio.XpressLink2.Models;
using VelraLio.XpressLink2.UI.Interfaces;
using CaKeyFileHelper = Common.Data.Utilities.CaKeyFileHelper;
using VelraLio.Transactions.XWeb;
using Utility = VelraLio.XpressLink2.Helper.Utility;

namespace VelraLio.XpressLink2.Handlers.Common
{
    internal abstract partial class BaseHandler : IHandler, IDisposable
    {
        #region Attributes

        /// <summary>
        /// Both constructors assign this again. In this class it is used only by
        /// ProcessTransaction, to pretty-print the recorder file of gateway responses.
        /// </summary>
        protected XmlUtilities XmlUtilities = new XmlUtilities();        
        /// <summary>
        /// Holds the CA key file settings (CaKeyFileVersionOnDevice, CAKeyFileLoadRequired,
        /// postpone count, last prompt time). GetCapkFileVersion, SetCaKeyFileResults,
        /// PromptLoadNewCaKeyFile and LoadEmvDeviceConfig all read and write them, so a value
        /// written by one is seen by the others.
        /// </summary>
        protected CaKeyFileHelper.CaKeyFile XLCAKeyFile = new CaKeyFileHelper.CaKeyFile();
        /// <summary>
        /// Persistent store for the cached RSA key per XWEBID and terminal pair, the debit POS
        /// sequence number per device MID, the last masked card number and the key change token
        /// written by SaveAutoDebitKeyChange.
        /// </summary>
        protected XpressLinkSettings XLSettings = new XpressLinkSettings();
        /// <summary>
        /// -1 means the value has not been loaded yet. The LastBatteryLevel getter reads the stored
        /// setting only while the field still holds -1.
        /// </summary>
        private int _lastBatteryLevel = -1;
        /// <summary>
        /// Settings key, in User scope, that keeps the last battery level between runs so that
        /// boundary crossings can be detected across separate transactions.
        /// </summary>
        private const string BATTERY_LEVEL_PATH = "Software\\DeviceState\\LastBatteryLevel";
        /// <summary>
        /// Supplies the EMV fallback and postpone-update dialogs. Each one is shown on its own STA
        /// thread and joined before its result is read.
        /// </summary>
        protected IUiFactory UiFactory;

        /// <summary>
        /// PIN pad driver used by every device step. On most exit paths the code clears
        /// SuppressIdlePrompt and calls Reset and Close. ConsolidatedTransaction attaches
        /// TransactionStateUpdate to its event only for the length of one call.
        /// </summary>
        protected IPinPadDevice2 Ppd;
        /// <summary>
        /// Passed to every gateway request object built here: PublicKeyRetrieval, KeyRetrievalUs,
        /// CreditSaleCa and OehpConfirmation.
        /// </summary>
        protected readonly IProcessor Processor;
        protected readonly IProcessHelper ProcessHelper;
        /// <summary>
        /// ConsolidatedTransaction calls StartUpdateMonitor on this in its finally block, so it
        /// runs after every transaction attempt, failed ones included.
        /// </summary>
        protected IDeviceUpdateAppStarter DeviceUpdateAppStarter;
        /// <summary>
        /// Keeps the postpone counts, last prompt times and schedules for CA key file updates;
        /// PromptLoadNewCaKeyFile reads and updates it.
        /// </summary>
        protected IUpdateRequestUtilities UpdateRequestUtilities;
        /// <summary>
        /// Carries session state updates for RCMSESSIONID to SendUpdate. Dispose stops it and sets
        /// it to null, so no transaction carrying RCMSESSIONID may run on this instance after
        /// Dispose.
        /// </summary>
        protected IProcessMonitor ProcessMonitor;

        /// <summary>
        /// CommonMethodEntry sets this from DEBUGSAVEDFILEPREFIX at the start of each
        /// ConsolidatedTransaction. ProcessTransaction puts it in front of SavedResponse.txt. If it
        /// is empty, or still null, the file name is just SavedResponse.txt in the working
        /// directory.
        /// </summary>
        protected string _debugFilePrefix;
        /// <summary>
        /// PromptTransactionSignature sets this after any signature attempt, including a failed
        /// one. Nothing in this class resets it, so later prompts on the same instance are skipped.
        /// </summary>
        protected bool _SignatureAlreadyCollected;
        
        #endregion

        #region Functions that must be implemented by children

#pragma warning disable 618
        /// <summary>
        /// The subclass runs the whole card interaction on the PIN pad. ConsolidatedTransaction
        /// turns the returned code into results. The card data may be null on failure paths, and
        /// every use here checks for null first.
        /// </summary>
        protected abstract ResponseCodes StartDeviceInteraction(DeviceParameters parameters, out SecureCardData cardData);
#pragma warning restore 618

#pragma warning disable 618
        /// <summary>
        /// Builds the gateway request for the transaction type. For a Sale this is the type already
        /// rewritten after the device step. Only a Success result leads to InternalTransaction. On
        /// any other result the transaction ends with Failure and this class adds no further
        /// message.
        /// </summary>
        protected abstract InternalTransactionResult GetTransaction(TransactionTypes tranType, SecureCardData cardData,
            out TransactionBase tran);
#pragma warning restore 618

        #endregion

        /// <summary>
        /// Constructor for callers that inject dependencies. A null processMonitor is replaced with
        /// one built the same way as in the parameterless constructor, on the given pin pad and
        /// with a fresh GUID, so ProcessMonitor is never null before Dispose.
        /// </summary>
        protected BaseHandler(IUiFactory uiFactory,  IPinPadDevice2 pinPadInterface, IProcessor processor,
            IProcessHelper processHelper, IDeviceUpdateAppStarter deviceUpdateAppStarter, IUpdateRequestUtilities updateRequestUtilities,
            IProcessMonitor processMonitor)
        {
            if (processMonitor == null)
            {
                processMonitor = new ProcessMonitor(pinPadInterface, processHelper, 21113, Guid.NewGuid().ToString());
            }
            UpdateRequestUtilities = updateRequestUtilities;
            UiFactory = uiFactory;
            XmlUtilities = new XmlUtilities();
            Ppd = pinPadInterface;
            Processor = processor;
            ProcessHelper = processHelper;
            DeviceUpdateAppStarter = deviceUpdateAppStarter;
            ProcessMonitor = processMonitor;
        }

        /// <summary>
        /// Resolves every dependency from the IoC Container. The named entries ("log", "helper",
        /// "logger", "caKeyFile", "settings") are passed to the container by name. Processor and
        /// DeviceUpdateAppStarter each receive the "Cloud" GenericLogger.
        /// </summary>
        protected BaseHandler()
        {
            IConstructorParameters processorParameters = new ConstructorArguments();
            processorParameters.Parameters.Add("log", Container.Get<GenericLogger>("Cloud"));
            IConstructorParameters deviceUpdateAppStarterParameters = new ConstructorArguments();
            deviceUpdateAppStarterParameters.Parameters.Add("helper", Container.Get<IProcessHelper>(null));
            deviceUpdateAppStarterParameters.Parameters.Add("logger", Container.Get<GenericLogger>("Cloud"));
            IConstructorParameters updateRequestUtilitiesParameters = new ConstructorArguments();
            updateRequestUtilitiesParameters.Parameters.Add("caKeyFile", Container.Get<CaKeyFileHelper.ICaKeyFile>(null));
            updateRequestUtilitiesParameters.Parameters.Add("settings", SettingsAccess.Settings);
            UpdateRequestUtilities = Container.Get<IUpdateRequestUtilities>(updateRequestUtilitiesParameters);
            UiFactory = Container.Get<IUiFactory>();
            XmlUtilities = new XmlUtilities();
            Ppd = Container.Get<IPinPadDevice2>();
            Processor = Container.Get<IProcessor>(processorParameters);
            ProcessHelper = Container.Get<IProcessHelper>();
            DeviceUpdateAppStarter = Container.Get<IDeviceUpdateAppStarter>(deviceUpdateAppStarterParameters);
            // Built last because it needs both Ppd and ProcessHelper, which must already be
            // resolved.
            ProcessMonitor = new ProcessMonitor(Ppd, ProcessHelper, 21113, Guid.NewGuid().ToString());
        }

        /// <summary>
        /// Stops the monitor once. The null check makes a second Dispose call do nothing.
        /// </summary>
        public void Dispose()
        {
            if (ProcessMonitor != null)
            {
                ProcessMonitor.StopMonitor();
                ProcessMonitor = null;
            }
        }

        #region Public Interface implementations

        /// <summary>
        /// Every early check returns Failure before the device is touched, and most of them leave
        /// their own RESULT or RESULTMSG. The order matters: amounts are adjusted before the
        /// maximum check and before the device shows them. Device and gateway work runs inside the
        /// try block, so the finally block always detaches the event handler, reorders the results
        /// and starts the update monitor.
        /// </summary>
        public virtual InternalTransactionResult ConsolidatedTransaction(TransactionTypes tranType)
        {
	        // Must run first so that ProcessTransaction's debug file paths use this request's
	        // prefix and not one left over from an earlier call.
	        CommonMethodEntry();
            PerformanceLogger.Logger.LogTimeStamp(TimingTags.Xl2TransactionStart);
            PerformanceLogger.Logger.LogMessage("TransactionType " + tranType);
            // Both gateway identifiers are required. GetRsaKey and AssignBaseFields read them, and
            // the RSA key cache is keyed by the pair.
            if (!XLParam.VerifyRequiredFields(null, new [] { "XWEBID", "XWEBTERMINALID" }))
            {
                return InternalTransactionResult.Failure;
            }

            // A key change skips card reading and amount handling. In this class DebitKeyChange
            // only reports that the transaction is not supported; subclasses may override it.
            if (tranType == TransactionTypes.KeyChange)
            {
                return DebitKeyChange();
            }
            string publicKey;
            // The key is fetched before the device parameters because the subclass hook receives
            // it. On failure GetRsaKey may have added RESPONSECODE and RESPONSEDESCRIPTION
            // results.
            if (!GetRsaKey(out publicKey))
            {
                return InternalTransactionResult.Failure;
            }

            SecureCardData finalCardData = null;

            DeviceParameters deviceParameters;
            if (!GetDeviceSpecificParameters(publicKey, out deviceParameters))
            {
                return InternalTransactionResult.Failure;
            }
            // These two fields are set after the hook, so they end up with these values whatever
            // the override put in them.
            deviceParameters.PublicEncryptionKey = publicKey;
            deviceParameters.TransactionType = tranType;
            // Copied only when the value is present and not blank; otherwise the DeviceParameters
            // default stays.
            if (LibraryManager.Parameters.ContainsKey("INTEGRATIONAPPLICATION") &&
                !String.IsNullOrWhiteSpace(LibraryManager.Parameters["INTEGRATIONAPPLICATION"]))
            {
                deviceParameters.INTEGRATIONAPPLICATION = LibraryManager.Parameters["INTEGRATIONAPPLICATION"];
            }
            // Manual key entry on the device is turned off either when DISABLEDEVICEMANUALENTRY is
            // true or for any debit transaction type, whatever that parameter says.
            Ppd.DisableManualEntry = ((LibraryManager.Parameters.ContainsKey("DISABLEDEVICEMANUALENTRY") && Utility.StringToBool(LibraryManager.Parameters["DISABLEDEVICEMANUALENTRY"])) || TransactionUtilities.IsDebitTransaction(tranType));

            // Returns true in this class; a subclass can reject debit voids here before any device
            // work.
            if (!CheckForDebitVoidAmount(tranType))
            {
	            return InternalTransactionResult.Failure;
            }

            // Rejects EBT sales that carry a tip before any amounts are changed.
            if (!ValidTipRequest(tranType))
            {
                return InternalTransactionResult.Failure;
            }

            // For the four handler types listed, tip and cashback are not applied at this point.
            // For every other handler AMOUNT is rewritten here, before the maximum check and the
            // device prompt see it.
            if (!(this is UsEmvQcHandler) && !(this is UsEmvHandler) && !(this is UsHandler) && !(this is CaEmvNoMacHandler))
            {
                if (HandleTipAndCashBack(tranType, deviceParameters) != InternalTransactionResult.Success)
                {
                    LibraryManager.Results.ReportCancellation();
                    return InternalTransactionResult.Failure;
                }
            }

            // Runs after the tip and cashback adjustment, so the limit applies to the total. For
            // example AMOUNT 95.00 plus TIP 10.00 against MAXAMOUNT 100 fails, because 105 is
            // greater than 100.
            if (!AmountLessThanMaxAmount())
            {
	            return InternalTransactionResult.Failure;
            }
            // The IIAS checks run only when IIASTRANSACTION is present and not blank; a blank
            // value skips both.
            if (LibraryManager.Parameters.ContainsKey("IIASTRANSACTION") &&
                !String.IsNullOrWhiteSpace(LibraryManager.Parameters["IIASTRANSACTION"]))
            {
                if (!IiasTransactionHasPartialApprovalEnabled())
                {
                    return InternalTransactionResult.Failure;
                }
                if (!IiasAmountLessThanTotalAmount())
                {
                    return InternalTransactionResult.Failure;
                }
            }

            // Last hook before the device is used. It returns true in this class.
            if (!PrepareForTransaction(tranType, deviceParameters))
            {
                return InternalTransactionResult.Failure;
            }

            try
            {
                // Device state changes are forwarded to the session for the length of the
                // transaction. The handler is removed in the finally block.
                Ppd.TransactionStateUpdate += TransactionStateUpdate;
                // Runs before the card is read, so BATTERYSTATUS appears for the listed types even
                // if the card interaction later fails.
                CheckBatteryStatus(tranType);
                ResponseCodes rc;
                //If we are doing an alias based transaction or a dependant return, we don't need to wait for the device.
                //Let's not give them a choice in this case but just get the amounts from the parameters.
                if (tranType == TransactionTypes.CheckAliasCreate || tranType == TransactionTypes.CheckAliasDelete ||
                    tranType == TransactionTypes.CheckAliasLookup || tranType == TransactionTypes.CheckVerification ||
                    tranType == TransactionTypes.BatchSettlemnt || tranType == TransactionTypes.PreAuthCompleteInquiry ||
                    tranType == TransactionTypes.PreAuthCompleteInquiryCop ||
                    tranType == TransactionTypes.PreAuthCompleteVoidInquiryCop ||
                    tranType == TransactionTypes.PreAuthCompleteVoidInquiry || AliasTransaction(tranType) ||
                    DependentRefund(tranType))
                {
                    // These types go to the gateway without reading a card, so finalCardData stays
                    // null. rc is set to Success after the amounts are adjusted.
                    UpdateAmounts(deviceParameters);
                    rc = ResponseCodes.Success;
                }
                else
                {
                    // Keeps the device from showing its idle prompt between steps. Each exit path
                    // that calls Reset and Close sets it back to false.
                    Ppd.SuppressIdlePrompt = true;
                    rc = StartDeviceInteraction(deviceParameters, out finalCardData);
                    
                    // When the device interaction fails, the stored time at which device
                    // information was retrieved is moved back one day, written in round-trip "o"
                    // format. The device is then asked whether its firmware needs updating.
                    if (rc != ResponseCodes.Success)
                    {
                        SettingsAccess.Settings.Write(
                            @"SOFTWARE\PIN Pad Device\DeviceInformationRetrievedTime",
                            DateTime.UtcNow.AddDays(-1).ToString("o"), SettingScope.User);
                        var pinPadFirmwareIsObsolete = false;
                        var pinPadFirmwareCanBeUpdated = false;
                        Ppd.CheckForDeviceUpdate(out pinPadFirmwareIsObsolete, out pinPadFirmwareCanBeUpdated);
                        // A message box appears only when the firmware can be updated. The device
                        // is closed on this failure path either way.
                        if (pinPadFirmwareCanBeUpdated)
                        {
                            CrossPlatformUtilities.Utility.GenerateMessageBox("A hardware device update is needed for transaction processing. \nPlease update the device by selecting Device Update in the Device Setup window.", "Update Device", CrossPlatformMessageBoxIcon.Warning, CrossPlatformMessageBoxButtons.Ok);
                        }

                        Ppd.Close();
                    }
                    // A generic Sale becomes a credit or debit purchase according to
                    // TRANSACTIONTYPE, which PromptSaleCreditOrDebit rewrites to CREDITSALE or
                    // DEBITSALE during the device step. Any value other than CREDITSALE is treated
                    // as debit.
                    if (tranType == TransactionTypes.Sale &&
                        rc == ResponseCodes.Success)
                    {
                        if (LibraryManager.Parameters["TRANSACTIONTYPE"] == "CREDITSALE")
                        {
                            tranType = TransactionTypes.CreditPurchase;
                            LibraryManager.Results.AddResult("TRANSACTIONTYPE", "CREDITSALE");
                        }
                        else
                        {
                            tranType = TransactionTypes.DebitPurchase;
                            LibraryManager.Results.AddResult("TRANSACTIONTYPE", "DEBITSALE");
                        }
                    }

                    // Reports the cardholder's preferred language as the upper-cased enum name,
                    // for example FRENCH, when the card gave one.
                    if (finalCardData != null && finalCardData.PreferredLanguage != Languages.Unknown)
                    {
                        LibraryManager.Results.AddResult("LANGUAGE", finalCardData.PreferredLanguage.ToString().ToUpper());
                    }
                    // A tip entered on the device replaces TIP and is added to AMOUNT in pennies.
                    // For example, 2000 pennies plus a 300 tip gives 2300, which is written back
                    // as the AMOUNT string. Each key is removed before Add so that Add does not
                    // meet an existing key.
                    if (finalCardData != null && finalCardData.TipAmount != 0)
                    {
                        LibraryManager.RemoveParameter("TIP");
                        LibraryManager.Parameters.Add("TIP",
                            StringUtilities.PenniesToAmountString(finalCardData.TipAmount));
                        int amt = StringUtilities.StringAmountToPennies(LibraryManager.Parameters["AMOUNT"]);
                        amt += finalCardData.TipAmount;
                        LibraryManager.RemoveParameter("AMOUNT");
                        LibraryManager.Parameters.Add("AMOUNT",
                            StringUtilities.PenniesToAmountString(amt));
                        
                        // The tip can push the total over MAXAMOUNT, so the limit is checked
                        // again. On failure the device is reset and closed here, because
                        // InternalTransaction will not run.
                        if (!AmountLessThanMaxAmount())
                        {
                            Ppd.SuppressIdlePrompt = false;
                            Ppd.Reset();
                            Ppd.Close();
                            return InternalTransactionResult.Failure;
                        }
                        
                    }
                }
                // The comment below marks an EMV decline made by the terminal. For chip and
                // contactless EMV data the request is still built and sent so the gateway records
                // it. The method then returns Failure whatever InternalTransaction returned.
                if (rc == ResponseCodes.HostDeclined && finalCardData != null)
                {
                    if (finalCardData.CardEntryMethod == CardEntryMethods.ChipReader ||
                        finalCardData.CardEntryMethod == CardEntryMethods.ProximityReader ||
                        finalCardData.CardEntryMethod == CardEntryMethods.ProximityReaderMsd)
                    {
                        // check is for the case were the card was declined by the terminal not the host    
                        if (finalCardData is EmvCardData)
                        {
                            TransactionBase transaction;
                            if (GetTransaction(tranType, finalCardData, out transaction) == InternalTransactionResult.Success)
                            {
                                InternalTransaction(transaction, finalCardData);
                            }
                            return InternalTransactionResult.Failure;
                        }
                    }
                }
                // Reached for HostDeclined without card data, or with card data from other entry
                // methods. EMV data adds its tags, and declinedByCard=true makes SetCommonResults
                // write the declined-by-card fields.
                if (rc == ResponseCodes.HostDeclined)
                {
                    LibraryManager.Results.AddResult("DEVICERESULT", "Decline");
                    // check is for the case were the card was declined by the terminal not the host    
                    if (finalCardData is EmvCardData)
                    {
                        LibraryManager.Results.AddResult("EMVTAGS", (finalCardData as EmvCardData).Tags);
                        SetCommonResults(null, finalCardData, false, true);
                    }
                    return InternalTransactionResult.Failure;
                }
                // Each of the following codes returns Failure with its own cancellation or RESULT
                // and RESULTMSG, without contacting the gateway.
                if (rc == ResponseCodes.InvalidCardType)
                {
                    LibraryManager.Results.ReportFailure("Invalid Card Type for " + tranType, "Function");
                    return InternalTransactionResult.Failure;
                }
                if (rc == ResponseCodes.Cancelled || rc == ResponseCodes.TimeOut)
                {
                    LibraryManager.Results.ReportCancellation();
                    return InternalTransactionResult.Failure;
                }
                if (rc == ResponseCodes.CardBlocked)
                {
                    LibraryManager.Results.AddResult("RESULT", "3");
                    LibraryManager.Results.AddResult("RESULTMSG", "Transaction Cancelled : Card Blocked");
                    return InternalTransactionResult.Failure;
                }
                if (rc == ResponseCodes.Unsupported)
                {
                    LibraryManager.Results.AddResult("RESULT", "4");
                    LibraryManager.Results.AddResult("RESULTMSG", "Card Not Supported for Cashback.");
                    return InternalTransactionResult.Failure;
                }
                // On success the session is first moved to Finalizing. Then comes the
                // duplicate-card check, which may still cancel the transaction before anything is
                // sent.
                if (rc == ResponseCodes.Success)
                {
                    SendFinalize();

                    // A null card passes this check. If the operator answers No to the duplicate
                    // prompt, the transaction is cancelled and the device is reset and closed
                    // here.
                    InternalTransactionResult result = CheckForDuplicateCardUse(finalCardData);
                    if (result != InternalTransactionResult.Success)
                    {
                        LibraryManager.Results.ReportCancellation();
                        Ppd.SuppressIdlePrompt = false;
                        Ppd.Reset();
                        Ppd.Close();
                        return result;
                    }

                    TransactionBase transaction;
                    // If GetTransaction does not succeed, control falls through to the Failure
                    // return below with no message added on this path.
                    if (GetTransaction(tranType, finalCardData, out transaction) ==
                        InternalTransactionResult.Success)
                    {
                        return InternalTransaction(transaction, finalCardData);
                    }
                }
                else 
                {
                    //The only reason we should be alerting the host is if the message hasn't been set.
                    if (LibraryManager.Results.GetResult("RESULT").ToString() == "")
                    {
                        // Only an invalid device response gets the fixed retry message and RESULT
                        // 4. Any other code reports the device's own message for that code.
                        if (rc == ResponseCodes.InvalidResponseFromDevice)
                        {
                            LibraryManager.Results.AddResult("RESULTMSG", "PIN Pad Device failed. Transaction cancelled. Please try again.");
                            LibraryManager.Results.AddResult("RESULT", "4");
                        }
                        else
                        {
                            LibraryManager.Results.ReportFailure("Pin Pad Device Failure: " + Ppd.GetResultMessage(rc), "Function");
                        }
                    }
                }
                
                return InternalTransactionResult.Failure;

            }
            catch (Exception ex)
            {
                // In debug mode the full exception text, including the stack trace, goes into
                // RESULTMSG; otherwise only the message does.
                if (Mode.isDebug)
                {
                    LibraryManager.Results.AddResult("RESULTMSG",
                        "Exception: " + ex.Message + Environment.NewLine + ex.ToString());
                }
                else
                {
                    LibraryManager.Results.AddResult("RESULTMSG",
                        "Exception: " + ex.Message);
                }
                
                return InternalTransactionResult.Failure;
            }
            finally
            {
                // Runs on every exit, exception paths included: detach the handler, move
                // BATTERYSTATUS, start the update monitor, then write the completion timestamp.
                Ppd.TransactionStateUpdate -= TransactionStateUpdate;
                ReorderTheResultDictionary();
                DeviceUpdateAppStarter.StartUpdateMonitor();
                PerformanceLogger.Logger.LogTimeStamp(TimingTags.Xl2TransactionComplete);
            }
        }

        /// <summary>
        /// Moves BATTERYSTATUS behind every other key. It rebuilds the dictionary without that key
        /// and then adds it back last. The call sits in a finally block, so errors are logged and
        /// never thrown.
        /// </summary>
        private void ReorderTheResultDictionary()
        {
            try
            {
                if (LibraryManager.Results.ResultsDictionary.ContainsKey("BATTERYSTATUS"))
                {
                    object batteryValue = LibraryManager.Results.ResultsDictionary["BATTERYSTATUS"];
                    // ToDictionary builds a new dictionary from the remaining pairs in their
                    // current order. The Add that follows then appends the battery entry after all
                    // of them.
                    LibraryManager.Results.ResultsDictionary =
                        (from p in LibraryManager.Results.ResultsDictionary where p.Key != "BATTERYSTATUS" select p).ToDictionary(p => p.Key, p => p.Value);
                    LibraryManager.Results.ResultsDictionary.Add("BATTERYSTATUS", batteryValue);    
                }
            }
            catch (Exception exception)
            {
                var logger = new GenericLogger();
                logger.LogException(exception);
            }
        }

        /// <summary>
        /// The only function supported here is GetCertificationID, reported with a null card so the
        /// handler's default certification ID is used. Every other function type throws
        /// NotSupportedException.
        /// </summary>
        public virtual InternalTransactionResult ExecuteFunction(XWebFunctionType functionType)
        {
            if (functionType == XWebFunctionType.GetCertificationID)
            {
                LibraryManager.Results.AddResult("CERTIFICATIONID", GetEmvCertificationId(null));
                LibraryManager.Results.ReportSuccess("GetCertificationID", "Success");
                return InternalTransactionResult.Success;
            }

            throw new NotSupportedException();
        }

        #endregion

        #region Protected functions

        /// <summary>
        /// The getter loads the stored level only while the cached value is -1 and the device
        /// supports the DevicePrompts feature; otherwise it returns the cache, which can stay at
        /// -1. A failed int.TryParse, for example on an empty setting, leaves 0 in the cache, so no
        /// later read happens. The setter updates the cache and writes the setting.
        /// </summary>
        protected int LastBatteryLevel
        {
            get
            {
                bool batteryNotificationsSupported;
                if (_lastBatteryLevel == -1 &&
                    (Ppd.SupportsFeature(Features.DevicePrompts, out batteryNotificationsSupported) ==
                     ResponseCodes.Success) &&
                    batteryNotificationsSupported)
                {
                    int.TryParse(
                        SettingsAccess.Settings.Read(BATTERY_LEVEL_PATH, SettingScope.User),
                        out _lastBatteryLevel);
                }
                return _lastBatteryLevel;
            }
            set
            {
                _lastBatteryLevel = value;
                SettingsAccess.Settings.Write(BATTERY_LEVEL_PATH,
                    _lastBatteryLevel.ToString(), SettingScope.User, "string");
            }
        }

        /// <summary>
        /// Builds an embedded icon name from the level rounded up to a step of 20, padded to three
        /// digits and prefixed by charge state. For example 55 becomes 60, giving Using060.ico; 3
        /// while charging gives Charging020.ico. Levels above 80 become 100, and exactly 0 gives
        /// Dead.ico.
        /// </summary>
        private string GetIconImage(int batteryLevel, bool isCharging)
        {
            string imageFileName = string.Format("{0}.ico", "Dead");
            if (batteryLevel == 0)
            {
                return imageFileName;
            }
            if (batteryLevel > 80)
                batteryLevel = 100;
            else if (batteryLevel > 60)
                batteryLevel = 80;
            else if (batteryLevel > 40)
                batteryLevel = 60;
            else if (batteryLevel > 20)
                batteryLevel = 40;
            else if (batteryLevel > 0)
                batteryLevel = 20;

            string batteryLevelString = batteryLevel.ToString().PadLeft(3, '0');
            string chargeState = isCharging ? "Charging" : "Using";
            imageFileName = string.Format("{0}{1}.ico", chargeState, batteryLevelString);
            return imageFileName;
        }

        /// <summary>
        /// async void: when a balloon is shown, the caller continues while this method waits 5
        /// seconds before disposing the icon. The finally block stores the new level only after
        /// that wait. Without a balloon the method finishes at once and stores the level before it
        /// returns. BatteryStatusHasCrossedBoundary must read the old level, which is why the
        /// update sits in finally.
        /// </summary>
        private async void NotifyUser(int batteryLevel, bool isCharging)
        {
            try
            {
                //Don't notify when charging
                if (isCharging)
                {
                    // Returning here still runs the finally block, so a reading taken while
                    // charging becomes the new baseline with no alert.
                    return;
                }

                if (BatteryStatusHasCrossedBoundary(batteryLevel))
                {
                    //show balloon.
                    string imageName = GetIconImage(batteryLevel, isCharging);
                    // The file name has to match an embedded resource under
                    // VelraLio.XpressLink2.Images. If no resource has that name, the stream is
                    // null and the Icon constructor throws inside the try block.
                    Stream iconStream = Assembly.GetExecutingAssembly().GetManifestResourceStream("VelraLio.XpressLink2.Images." + imageName);
                    NotifyIcon icon = new NotifyIcon()
                    {
                        Icon = new Icon(iconStream),
                        Visible = true,
                        BalloonTipText = ""
                    };
                    string title = "iCMP battery";
                    string levelText = "Remaining iCMP battery capacity";
                    // Levels of 5 or below add the charge request to the text; level 0 shows an
                    // error icon instead of a warning icon.
                    string battStatus = batteryLevel <= 5 ? "Please charge device." : "";
                    icon.ShowBalloonTip(5000, title, string.Format("{0}: {1}%. {2}", levelText, batteryLevel, battStatus),
                        batteryLevel == 0 ? ToolTipIcon.Error : ToolTipIcon.Warning);
                    await Task.Delay(5000);
                    icon.Dispose();
                }
            }
            finally
            {
                LastBatteryLevel = batteryLevel;
            }
        }

        /// <summary>
        /// Alerts happen only at or below 20. The loop leaves the smallest boundary that is at or
        /// above the level. For 12 it walks 0→5, 5→10 and 10→15, then stops at 15, so the method
        /// returns true when the last level was above 15. For 20 the boundary is 20; for 5 it is 5.
        /// For 0 no boundary is set, so any known last level of 0 or more counts as a crossing.
        /// </summary>
        protected bool BatteryStatusHasCrossedBoundary(int batteryLevel)
        {
            //We need to notify every time the battery status crosses a boundary
            int[] boundariesArray = new[] { 0, 5, 10, 15, 20 };
            //we don't need to notify on anything higher
            if (batteryLevel > boundariesArray[boundariesArray.GetUpperBound(0)])
            {
                // This early exit for levels above 20 also keeps boundariesArray[index+1] in
                // range, since the level 20 already fails the test against the last element.
                return false;
            }

            int boundary = -1;
            int index = -1;
            foreach (int i in boundariesArray)
            {
                index ++;
                if (batteryLevel > i)
                    boundary = boundariesArray[index+1];
                else if (boundary >= 0)
                    break;
            }
            return (LastBatteryLevel > boundary);
        }

        /// <summary>
        /// Adds BATTERYSTATUS whenever the PROMPTBATTERYSTATUS key is present; the key's value is
        /// not checked.
        /// </summary>
        private void SetPromptBatteryStatusResult(string batteryStatus)
        {
            if (LibraryManager.Parameters.ContainsKey("PROMPTBATTERYSTATUS"))
            {
                LibraryManager.Results.AddResult("BATTERYSTATUS", batteryStatus);
            }
        }

        /// <summary>
        /// Only these transaction types query the battery; every other type skips the device call
        /// entirely.
        /// </summary>
        private bool TranTypeWillReturnBatteryStatus(TransactionTypes tranType)
        {
            
            return  tranType == TransactionTypes.Sale || 
                    tranType == TransactionTypes.CreditPurchase ||
                     tranType == TransactionTypes.CreditRefund ||
                     tranType == TransactionTypes.ForceCredit ||
                     tranType == TransactionTypes.CreditAuth ||
                     tranType == TransactionTypes.PreAuthCompleteInquiryCop ||
                     tranType == TransactionTypes.DebitPurchase ||
                     tranType == TransactionTypes.DebitRefund ||
                     tranType == TransactionTypes.EbtSale ||
                     tranType == TransactionTypes.GiftSale ||
                     tranType == TransactionTypes.GiftCredit ||
                     tranType == TransactionTypes.PreAuthCompleteCop ||
                     tranType == TransactionTypes.CreditChargeSale;
        }

        /// <summary>
        /// The status string from the device is parsed as a short. A value that does not parse
        /// throws, and inside ConsolidatedTransaction that lands in its catch block and fails the
        /// transaction. PROMPTBATTERYSTATUS is tested only for presence, not for a true value.
        /// </summary>
        private void CheckBatteryStatus(TransactionTypes tranType)
        {
            if (!TranTypeWillReturnBatteryStatus(tranType))
            {
                return;
            }
            string batteryStatus;
            bool isCharging;
            var getBatteryResult = Ppd.PromptBatteryStatus(out batteryStatus, out isCharging);
            if (getBatteryResult == ResponseCodes.Success)
            {
                int batteryLevel = short.Parse(batteryStatus);
                if (Ppd.BatteryNotificationsEnabled)
                {
                    // Called without waiting. See NotifyUser for when the stored level is updated.
                    NotifyUser(batteryLevel, isCharging);  
                }
                //Let's throw the statuses in there if they set the PromptBatteryStatus parameter equal to true.
                if (LibraryManager.Parameters.ContainsKey("PROMPTBATTERYSTATUS"))
                {
                    LibraryManager.Results.AddResult("BATTERYSTATUS", batteryStatus);
                }
            }
        }

        /// <summary>
        /// Looks in the settings cache under the XWEBID and XWEBTERMINALID pair first. If nothing
        /// is cached it asks the gateway for the public key and caches any modulus returned. Every
        /// other outcome clears the cache entry and returns false. If either parameter is missing,
        /// the method returns false without touching the cache or the results.
        /// </summary>
        public bool GetRsaKey(out string publicKey)
        {
            publicKey = null;
            string xWebId = "";
            string terminalId = "";
            if (AssignValueIfExists(ref xWebId, "XWEBID") && AssignValueIfExists(ref terminalId, "XWEBTERMINALID"))
            {
                publicKey = XLSettings.GetRsaKey(xWebId, terminalId);
                if (!string.IsNullOrWhiteSpace(publicKey))
                {
                    return true;
                }

                var keyRetrieval = new PublicKeyRetrieval(Processor);
                // Fills in the gateway credentials and identifiers the same way as for a
                // transaction. With no card, the language comes from DEFAULTLANGUAGE.
                AssignBaseFields(keyRetrieval, null);
                string output;
                if (keyRetrieval.Process(out output))
                {
                    string responseCode = XmlResponseUtilities.GetResponseValueByTag(XWebResponseFields.ResponseCode, output);
                    string responseDescription = XmlResponseUtilities.GetResponseValueByTag(XWebResponseFields.ResponseDescription, output);
                    string rsaKey = XmlResponseUtilities.GetResponseValueByTag(XWebResponseFields.PublicKeyModulus, output);
                    if (rsaKey != null)
                    {
                        XLSettings.SaveRsaKey(keyRetrieval.XWebId, keyRetrieval.TerminalId, rsaKey);
                        publicKey = rsaKey;
                        return true;
                    }
                    // The gateway's code and description are passed on only when both are present;
                    // otherwise the caller gets a plain false.
                    if (!string.IsNullOrEmpty(responseCode) && !string.IsNullOrEmpty(responseDescription))
                    {
                        LibraryManager.Results.AddResult("RESPONSECODE", responseCode);
                        LibraryManager.Results.AddResult("RESPONSEDESCRIPTION", responseDescription);
                    }
                }
                // Clears the pair that was actually sent, taken from keyRetrieval, so a failed
                // lookup leaves no old key behind for that terminal.
                XLSettings.ClearRsaKey(keyRetrieval.XWebId, keyRetrieval.TerminalId);
            }
            return false;
        }

        /// <summary>
        /// A non-empty ALIAS makes the listed credit types alias transactions. CreditChargeSale
        /// also needs a non-blank EXPDATE. These transactions skip the card reader in
        /// ConsolidatedTransaction.
        /// </summary>
        private bool AliasTransaction(TransactionTypes tranType)
        {
            string alias;
            LibraryManager.Parameters.TryGetValue("ALIAS", out alias);
            if (!string.IsNullOrEmpty(alias))
            {
                switch (tranType)
                {
                    case TransactionTypes.CreditPurchase:
                    case TransactionTypes.CreditAuth:
                    case TransactionTypes.CreditRefund:
                    case TransactionTypes.RecurringSale:
                    case TransactionTypes.IncrementalAuth:
                    case TransactionTypes.ForceCredit:
                        return true;
                }
            }

            if (!string.IsNullOrEmpty(alias) && tranType == TransactionTypes.CreditChargeSale)
            {
                string expDate;
                LibraryManager.Parameters.TryGetValue("EXPDATE", out expDate);
                return !string.IsNullOrWhiteSpace(expDate);
            }
            return false;
        }

        /// <summary>
        /// A credit refund counts as dependent when it points at an earlier transaction through a
        /// non-blank TRANSACTIONID or REFERENCEORDERID. Such refunds skip the card reader.
        /// </summary>
        private bool DependentRefund(TransactionTypes tranType)
        {
            if (tranType == TransactionTypes.CreditRefund)
            {
                if ((LibraryManager.Parameters.ContainsKey("TRANSACTIONID") &&
                     !string.IsNullOrWhiteSpace(LibraryManager.Parameters["TRANSACTIONID"])) ||
                    (LibraryManager.Parameters.ContainsKey("REFERENCEORDERID") &&
                     !string.IsNullOrWhiteSpace(LibraryManager.Parameters["REFERENCEORDERID"])))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// The default creates empty parameters and always succeeds; subclasses fill in
        /// device-specific settings.
        /// </summary>
        protected virtual bool GetDeviceSpecificParameters(string publicKey, out DeviceParameters parameters)
        {
            parameters = new DeviceParameters();
            return true;
        }

        /// <summary>
        /// EBT sales reject any tip: either a tip prompt set by TIPSUPPORT, or a TIP whose digits,
        /// with the dots removed, are non-zero. For example "0.00" becomes "000", which is 0 and
        /// passes; "1.50" becomes 150 and is rejected. A TIP that does not parse passes.
        /// </summary>
        private bool ValidTipRequest(TransactionTypes tranType)
        {
            if (tranType == TransactionTypes.EbtSale)
            {
                int tip;
                if (GetTipSupportValue() > 0 ||
                    (LibraryManager.Parameters.ContainsKey("TIP") &&
                     int.TryParse(LibraryManager.Parameters["TIP"].Replace(".", ""), out tip) && tip != 0))
                {
                    LibraryManager.Results.AddResult("RESULT", "4");
                    LibraryManager.Results.AddResult("RESULTMSG", "Tips are not supported on this transaction type.");
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// SUBTOTAL keeps the original AMOUNT. For debit or EBT, cashback is added first, then a
        /// preset TIP when the device will not prompt for tips. Example: AMOUNT 10.00,
        /// CASHBACKAMOUNT 20.00 and TIP 2.00 on a debit purchase with no TIPSUPPORT give SUBTOTAL
        /// 10.00, AMOUNT 32.00 and parameters.Amount 3200.
        /// </summary>
        internal InternalTransactionResult HandleTipAndCashBack(TransactionTypes tranType, DeviceParameters parameters)
        {
            parameters.TipSupport = GetTipSupportValue() > 0;
            // Without AMOUNT, or for debit voids and check alias creation, nothing changes and
            // parameters.Amount keeps its default.
            if (!LibraryManager.Parameters.ContainsKey("AMOUNT") || tranType == TransactionTypes.DebitVoid ||
                tranType == TransactionTypes.DebitVoidLast || tranType == TransactionTypes.CheckAliasCreate)
            {
                return InternalTransactionResult.Success;
            }

            // Removed before Add so that a SUBTOTAL left from an earlier call does not make Add
            // fail on an existing key.
            LibraryManager.Parameters.Remove("SUBTOTAL");
            LibraryManager.Parameters.Add("SUBTOTAL", LibraryManager.Parameters["AMOUNT"]);
            int amount = StringUtilities.StringAmountToPennies(LibraryManager.Parameters["AMOUNT"]);
            if (LibraryManager.Parameters.ContainsKey("AMOUNT") && LibraryManager.Parameters.ContainsKey("CASHBACKAMOUNT"))
            {
                if (tranType == TransactionTypes.DebitPurchase || tranType == TransactionTypes.EbtSale)
                {
                    string cashBack = "0";
                    if (AssignValueIfExists(ref cashBack, "CASHBACKAMOUNT"))
                    {
                        int cashBackAmount = StringUtilities.StringAmountToPennies(cashBack);
                        LibraryManager.Results.AddResult("CASHBACKAMOUNT", StringUtilities.PenniesToAmountString(cashBackAmount));
                        parameters.Amount = amount + cashBackAmount;
                        parameters.CashBackAmount = cashBackAmount;
                        LibraryManager.RemoveParameter("AMOUNT");
                        LibraryManager.Parameters.Add("AMOUNT", StringUtilities.PenniesToAmountString(parameters.Amount));
                    }
                }
            }

            // AMOUNT is read again because the cashback branch may have rewritten it;
            // parameters.Amount set there is replaced below.
            amount = StringUtilities.StringAmountToPennies(LibraryManager.Parameters["AMOUNT"]);
            string tip = "0";
            // When the device handles tips (TipSupport true), a TIP parameter is not added here,
            // so the tip cannot be counted twice.
            if (!parameters.TipSupport && AssignValueIfExists(ref tip, "TIP"))
            {
                int tipAmount = StringUtilities.StringAmountToPennies(tip);
                parameters.Amount = amount + tipAmount;
                LibraryManager.RemoveParameter("AMOUNT");
                LibraryManager.Parameters.Add("AMOUNT", StringUtilities.PenniesToAmountString(parameters.Amount));
            }
            else
            {
                parameters.Amount = amount;
            }

            // Only an explicit false turns amount confirmation off; a missing CONFIRMAMOUNT keeps
            // the DeviceParameters default.
            if (LibraryManager.Parameters.ContainsKey("CONFIRMAMOUNT") &&
                !Utility.StringToBool(LibraryManager.Parameters["CONFIRMAMOUNT"]))
            {
                parameters.ConfirmAmountEnabled = false;
            }
            return InternalTransactionResult.Success;
        }

        /// <summary>
        /// Used on the path that skips the card reader. It applies the same tip and cashback logic
        /// to the request, and on failure reports a cancellation and returns a device error code.
        /// </summary>
        protected virtual ResponseCodes UpdateAmounts(DeviceParameters parameters)
        {
            if (HandleTipAndCashBack(parameters.TransactionType, parameters) != InternalTransactionResult.Success)
            {
                LibraryManager.Results.ReportCancellation();
                return ResponseCodes.InvalidResponseFromDevice;
            }
            return ResponseCodes.Success;
        }

        /// <summary>
        /// Returns true in this class; a subclass can stop the transaction here after all amount
        /// checks have passed.
        /// </summary>
        protected virtual bool PrepareForTransaction(TransactionTypes tranType, DeviceParameters parameters)
        {
            return true;
        }

        /// <summary>
        /// Order: base fields, card fields, an FSA lookup for US credit sales, type-specific
        /// fields, then the gateway call. After the gateway has been reached, the method returns
        /// Success whatever the host decided; the decision is carried in the result fields.
        /// </summary>
        protected InternalTransactionResult InternalTransaction(TransactionBase tran, SecureCardData cardData)
        {
            if (tran == null)
            {
                return InternalTransactionResult.Failure;
            }

            InternalTransactionResult result = AssignBaseFields(tran, cardData);
            if (result != InternalTransactionResult.Success)
            {
                return result;
            }

            if (tran is CardBasedTransaction)
            {
                result = AssignCardBasedFields(tran as CardBasedTransaction, cardData);
                if (result != InternalTransactionResult.Success)
                {
                    return result;
                }
            }

            // If the FSA lookup fails, the device is released here, because the reset and close
            // further down will not be reached.
            if (tran is CreditSaleUs)
            {
                var creditTransaction = tran as CreditCardBasedTransaction;
                if (!ProcessFSALookup(ref creditTransaction))
                {
                    Ppd.SuppressIdlePrompt = false;
                    Ppd.Close();
                    return InternalTransactionResult.Failure;
                }
            }

            result = AssignTranSpecificFields(tran, cardData);
            if (result != InternalTransactionResult.Success)
            {
                return result;
            }

            string output;
            if (ProcessTransaction(tran, out output))
            {
                string responseCode = XmlResponseUtilities.GetResponseValueByTag(XWebResponseFields.ResponseCode, output);
                // Matches exactly three digits starting with 8 or 9: "813" matches, "013" and
                // "8130" do not. Matching codes get the declined-by-host fields at once; chip
                // entry makes the receipt an EMV receipt.
                if (Regex.IsMatch(responseCode, "^(8|9)[0-9]{2}$"))
                {
                    SetDeclinedByHostResultFields(output, cardData,
                        cardData != null && cardData.CardEntryMethod == CardEntryMethods.ChipReader);
                    // Unless the code is one of those listed or the processor code is 055 or 075,
                    // output is cleared. HandleTransactionResult and the signature step then run
                    // with null output.
                    if (responseCode != "813" && responseCode != "814" && responseCode != "815" &&
                        responseCode != "816" && responseCode != "806" && responseCode != "807" &&
                        responseCode != "808" && responseCode != "817" && responseCode != "810" &&
                        responseCode != "811" && GetGlobalProcessorResponseCode(output) != "055" &&
                        GetGlobalProcessorResponseCode(output) != "075")
                    {
                        output = null;
                    }
                }
            }
            else
            {
                // When the gateway cannot be reached, the error results and an offline EMV-style
                // receipt are produced from whatever text ProcessTransaction returned.
                SetErrorResults(output, cardData, true, true);
            }

            // The return value is ignored here; result fields are already set either way.
            HandleTransactionResult(tran, output, cardData);
            PromptTransactionSignature(output);
            // The device is reset and released only after the signature prompt, which still needs
            // it.
            Ppd.Reset();
            Ppd.SuppressIdlePrompt = false;
            Ppd.Close();
            // Runs last, so the confirmation carries the complete result XML, signature fields
            // included; using disposes it.
            using (var confirmation = new OehpConfirmation(Processor, LibraryManager.Results.GetResultsAsXml()))
            {
                confirmation.HandleConfirmation();
            }
            return InternalTransactionResult.Success;
        }

        protected bool ShouldPromptForSignature()
        {
            string promptSignature = "";
            AssignValueIfExists(ref promptSignature, "PROMPTSIGNATURE");
            return Utility.StringToBool(promptSignature);
        }

        /// <summary>
        /// A prompt happens only when the gateway returned a SignatureLine and PROMPTSIGNATURE is
        /// true. SIGNATUREFILEFORMAT PNG selects PNG and anything else BMP. RETURNSIGNATUREFORMAT
        /// BASE64 or FILEPATH_BASE64 select those forms, and anything else a file path. Both
        /// comparisons ignore case.
        /// </summary>
        protected void PromptTransactionSignature(string output)
        {
            if (_SignatureAlreadyCollected)
            {
                return;
            }

            string signatureLine = XmlResponseUtilities.GetResponseValueByTag(XWebResponseFields.SignatureLine, output);
            bool promptForSignature = ShouldPromptForSignature();
            string signatureFileName = null;
            string signatureImage = null;
            if (!string.IsNullOrEmpty(signatureLine) && promptForSignature)
            {
                PerformanceLogger.Logger.LogTimeStamp(TimingTags.PpdSignatureStart);
                string title = "";
                AssignValueIfExists(ref title, "TITLE");
                string displayCapturedSignature = "";
                AssignValueIfExists(ref displayCapturedSignature, "DISPLAYCAPTUREDSIGNATURE");
                bool displaySignature = Utility.StringToBool(displayCapturedSignature);

                SignatureFileFormat fileFormat;
                string fileFormatParameter = "";
                AssignValueIfExists(ref fileFormatParameter, "SIGNATUREFILEFORMAT");
                if (fileFormatParameter.ToUpper() == "PNG")
                {
                    fileFormat = SignatureFileFormat.Png;
                }
                else
                {
                    fileFormat = SignatureFileFormat.Bmp;
                }

                ReturnSignatureFormat returnFormat;
                string returnFormatParameter = "";
                AssignValueIfExists(ref returnFormatParameter, "RETURNSIGNATUREFORMAT");
                if (returnFormatParameter.ToUpper() == "BASE64")
                {
                    returnFormat = ReturnSignatureFormat.Base64;
                }
                else if (returnFormatParameter.ToUpper() == "FILEPATH_BASE64")
                {
                    returnFormat = ReturnSignatureFormat.FilePath_And_Base64;
                }
                else
                {
                    returnFormat = ReturnSignatureFormat.FilePath;
                }

                // Signature results are added only on Success, but the collected flag is set after
                // any attempt, so a failed capture is not retried on this instance.
                if (Ppd.PromptSignatureEx(title, displaySignature, fileFormat, returnFormat, out signatureFileName,
                        out signatureImage) == ResponseCodes.Success)
                {
                    LibraryManager.Results.AddResult("SIGNATUREFILENAME", signatureFileName);
                    LibraryManager.Results.AddResult("SIGNATUREFORMAT", fileFormat.ToString().ToUpper());
                    LibraryManager.Results.AddResult("SIGNATUREIMAGE", signatureImage);
                }
                _SignatureAlreadyCollected = true;
                PerformanceLogger.Logger.LogTimeStamp(TimingTags.PpdSignatureComplete);
            }
        }

        /// <summary>
        /// Copies the request values onto the gateway request. XWEBAUTHKEY takes priority: when it
        /// is present OTK is not copied. The method always returns Success; subclasses may override
        /// it and return an error.
        /// </summary>
        protected virtual InternalTransactionResult AssignBaseFields(TransactionBase tran, SecureCardData cardData)
        {
            AssignValueIfExists(ref tran.ClientTitle, "CLIENTTITLE");
            AssignValueIfExists(ref tran.SuppressUi, "SUPPRESSUI");
            AssignValueIfExists(ref tran.SuppressUiPrompts, "SUPPRESSUIPROMPTS");
            AssignValueIfExists(ref tran.CustomUrl, "CLIENT_CUSTOMURL");
            AssignValueIfExists(ref tran.ReferenceOrderID, "REFERENCEORDERID");
            AssignValueIfExists(ref tran.OrderID, "ORDERID");
            AssignValueIfExists(ref tran.XWebId, "XWEBID");
            if (LibraryManager.Parameters.ContainsKey("XWEBAUTHKEY"))
            {
                AssignValueIfExists(ref tran.AuthKey, "XWEBAUTHKEY");
            }
            else
            {
                AssignValueIfExists(ref tran.Otk, "OTK");
            }
            AssignValueIfExists(ref tran.TerminalId, "XWEBTERMINALID");
            AssignValueIfExists(ref tran.DebugTriggerHostRequestFailures, "DEBUGTRIGGERHOSTREQUESTFAILURES");
            AssignValueIfExists(ref tran.DebugTriggerHostResponseFailures, "DEBUGTRIGGERHOSTRESPONSEFAILURES");
            // Set by the key's presence alone, whatever its value. ProcessTransaction later reads
            // the same key again as a TRUE or FALSE value.
            tran.DebugTriggerDatabaseFailureBeforeUpdate = LibraryManager.Parameters.ContainsKey("DEBUGTRIGGERDATABASEFAILUREBEFOREUPDATE");
            AssignValueIfExists(ref tran.DebugReturnProcessorTransaction, "DEBUGRETURNPROCESSORTRANSACTION");
            if (LibraryManager.Parameters.ContainsKey("XWEBINDUSTRY"))
            {
                tran.Industry = GetIndustryValue(LibraryManager.Parameters["XWEBINDUSTRY"]);
            }
            // Country and currency both come from the device's WorldTerminalBase feature, so they
            // always agree: Canada with CAD, otherwise US with USD.
            tran.Country = GetCountry();
            tran.Currency = GetCurrency();

            // The card's preferred language wins. When a card is present but its preference is
            // Unknown, Language is left unset, even if DEFAULTLANGUAGE is given.
            if (cardData != null)
            {
                if (cardData.PreferredLanguage == Languages.English)
                {
                    tran.Language = XWebLanguage.English;
                }
                else if (cardData.PreferredLanguage == Languages.French)
                {
                    tran.Language = XWebLanguage.French;
                }
            }
            else if (LibraryManager.Parameters.ContainsKey("DEFAULTLANGUAGE"))
            {
                // Only the exact upper-case value FRENCH selects French; any other DEFAULTLANGUAGE
                // value gives English.
                if (LibraryManager.Parameters["DEFAULTLANGUAGE"] != null &&
                    LibraryManager.Parameters["DEFAULTLANGUAGE"] == XWebLanguage.French.ToString().ToUpper())
                {
                    tran.Language = XWebLanguage.French;
                }
                else
                {
                    tran.Language = XWebLanguage.English;
                }
            }

            string alias;
            LibraryManager.Parameters.TryGetValue("ALIAS", out alias);
            bool aliasTransaction = !string.IsNullOrEmpty(alias);
            // An alias update is not treated as an alias transaction for track capabilities, so it
            // keeps the track settings of a normal card transaction.
            if (aliasTransaction && tran is AliasUpdate)
            {
                aliasTransaction = false;
            }

            if (cardData != null)
            {
                tran.TrackCapabilities = GetConfiguredTrackCapabilities(aliasTransaction, cardData.CardEntryMethod);
            }
            else
            {
                tran.TrackCapabilities = GetConfiguredTrackCapabilities(aliasTransaction, CardEntryMethods.Unknown);
            }

            // Without track capability the request is also marked as not PIN capable.
            if (tran.TrackCapabilities == XWebTrackCapabilities.NONE)
            {
                tran.PinCapable = false;
            }
            tran.CertificationId = GetEmvCertificationId(cardData);
            return InternalTransactionResult.Success;
        }

        /// <summary>
        /// Returns whether the gateway exchange succeeded, and always provides output text. Several
        /// debug parameters can replace or break the real exchange, and on success any public key
        /// returned by the gateway refreshes the RSA key cache.
        /// </summary>
        protected bool ProcessTransaction(TransactionBase tran, out string output)
        {
            bool success = false;
            AssignValueIfExists(ref tran.DebugTriggerHostRequestFailures, "DEBUGTRIGGERHOSTREQUESTFAILURES");
            AssignValueIfExists(ref tran.DebugTriggerHostResponseFailures, "DEBUGTRIGGERHOSTRESPONSEFAILURES");
            // Here the key must hold TRUE or FALSE, ignoring case, to change the flag. FALSE
            // clears a flag that AssignBaseFields set just because the key was present.
            AssignValueIfExists(ref tran.DebugTriggerDatabaseFailureBeforeUpdate, "DEBUGTRIGGERDATABASEFAILUREBEFOREUPDATE");
            AssignValueIfExists(ref tran.DebugReturnProcessorTransaction, "DEBUGRETURNPROCESSORTRANSACTION");

            // Replays a saved response without contacting the gateway and counts it as success. If
            // no file exists, a minimal response with ResponseCode -1 is used.
            if (LibraryManager.Parameters.ContainsKey("DEBUGUSESAVEDRESPONSE"))
            {
                if (File.Exists(_debugFilePrefix + "SavedResponse.txt"))
                {
                    using (var reader = new StreamReader(_debugFilePrefix + "SavedResponse.txt"))
                    {
                        output = reader.ReadToEnd();
                    }
                }
                else
                {
                    output = "<?xml version=\"1.0\" encoding=\"utf-16\"?><GatewayResponse><ResponseCode>-1</ResponseCode></GatewayResponse>";
                }
                success = true;
            }
            else
            {
                output = "";
                // The two debug keys simulate a failure before the gateway call, or throw away a
                // real response after it. In both cases output ends up empty and success false.
                if (LibraryManager.Parameters.ContainsKey("DEBUGFAILBEFOREGATEWAYCOMMAFTER1STGENAC"))
                {
                    success = false;
                }
                else
                {
                    success = tran.Process(out output);
                    if (LibraryManager.Parameters.ContainsKey("DEBUGFAILAFTERGATEWAYCOMMAFTER1STGENAC"))
                    {
                        output = "";
                        success = false;
                    }
                }

                // Writes whatever came back, failures included, so the replay option above can use
                // it later.
                if (LibraryManager.Parameters.ContainsKey("DEBUGWRITESAVEDRESPONSE"))
                {
                    using (var writer = new StreamWriter(string.Format("{0}SavedResponse.txt", _debugFilePrefix)))
                    {
                        writer.Write(output);
                    }
                }

                // In secure debug mode, with the virtual gateway off, each non-empty response is
                // appended to GatewayResponseRecorder.xml under the common application folder.
                if (Mode.isDebugSecure && !string.IsNullOrEmpty(output) &&
                    !VirtualTestingUtilitites.VirtualGatewayIsEnabled())
                {
                    string recorderPath = Path.Combine(CrossPlatformUtilities.GetCommonApplicationFolder(),
                        "XpressLink2", "VirtualGateway", "GatewayResponseRecorder.xml");
                    XDocument recorder = null;
                    try
                    {
                        using (XmlReader reader = XmlReader.Create(recorderPath))
                        {
                            recorder = XDocument.Load(reader);
                        }
                    }
                    catch (Exception exception)
                    {
                        // A missing or unreadable recorder file is replaced with an empty
                        // ResponseList root, so recording starts again from that response.
                        recorder = new XDocument(new XElement("ResponseList"));
                        new GenericLogger().LogException(exception);
                    }

                    if (recorder != null)
                    {
                        try
                        {
                            // A response that is not well-formed XML throws here. The error is
                            // logged and the file is left unchanged.
                            recorder.Root.Add(XElement.Parse(output));
                            string prettyXml = XmlUtilities.PrettyXml(recorder.ToString());
                            using (var writer = new StreamWriter(recorderPath))
                            {
                                writer.Write(prettyXml);
                            }
                        }
                        catch (Exception exception)
                        {
                            new GenericLogger().LogException(exception);
                        }
                    }
                }
            }

            if (success)
            {
                // Any successful response that carries a public key modulus updates the cached key
                // for the current XWEBID and terminal pair.
                string rsaKey = XmlResponseUtilities.GetResponseValueByTag(XWebResponseFields.PublicKeyModulus, output);
                if (rsaKey != null)
                {
                    string xWebId = "";
                    string terminalId = "";
                    if (AssignValueIfExists(ref xWebId, "XWEBID") && AssignValueIfExists(ref terminalId, "XWEBTERMINALID"))
                    {
                        XLSettings.SaveRsaKey(xWebId, terminalId, rsaKey);
                    }
                }
            }

            // Failures with no text get a fixed message, so SetErrorResults has something to
            // report.
            if (!success && string.IsNullOrEmpty(output))
            {
                output = "Error Communicating with Host";
            }
            return success;
        }

        /// <summary>
        /// An approved code sets the approved fields. Otherwise a request that fails validation
        /// reports the validation error and returns early, skipping SetCommonResults. A valid
        /// request that was declined gets the declined-by-host fields. The method always returns
        /// Success.
        /// </summary>
        protected virtual InternalTransactionResult HandleTransactionResult(TransactionBase tran, string output, SecureCardData cardData)
        {
            string responseCode = XmlResponseUtilities.GetResponseValueByTag(XWebResponseFields.ResponseCode, output);
            if (tran.TransactionSuccessful(responseCode))
            {
                SetApprovedResultFields(output, cardData);
            }
            else
            {
                string validationError;
                if (!tran.ValidateRequest(out validationError))
                {
                    LibraryManager.Results.ReportFailure(validationError, "Function");
                    return InternalTransactionResult.Success;
                }
                SetDeclinedByHostResultFields(output, cardData, false);
            }
            // SetCommonResults works out approval again from the same output and stores cardData
            // as the results card data, rewriting the approved or declined fields.
            SetCommonResults(output, cardData, false, false);
            return InternalTransactionResult.Success;
        }

        /// <summary>
        /// Null or empty codes are not errors. Only the thirteen codes listed return true.
        /// </summary>
        internal virtual bool IsErrorResponseCode(string responseCode)
        {
            if (string.IsNullOrEmpty(responseCode))
            {
                return false;
            }

            switch (responseCode)
            {
                case "001":
                case "002":
                case "010":
                case "806":
                case "807":
                case "808":
                case "810":
                case "811":
                case "813":
                case "814":
                case "815":
                case "816":
                case "817":
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Key change is unsupported unless a subclass overrides this; it reports a failure result.
        /// </summary>
        public virtual InternalTransactionResult DebitKeyChange()
        {
            LibraryManager.Results.ReportFailure("Transaction not supported", "Function");
            return InternalTransactionResult.Failure;
        }

        /// <summary>
        /// Copies the approval fields from the gateway XML into the results. The cardholder name
        /// comes from the gateway, else from the card unless it was keyed, else from a trimmed
        /// RECEIPTCARDHOLDERNAME. The receipt is built last so that it can use the fields set here.
        /// </summary>
        protected void SetApprovedResultFields(string output, SecureCardData finalCardData)
        {
            string responseCode = XmlResponseUtilities.GetResponseValueByTag(XWebResponseFields.ResponseCode, output);
            LibraryManager.Results.AddResult("HOSTRESPONSECODE", responseCode);
            string responseDescription = XmlResponseUtilities.GetResponseValueByTag(XWebResponseFields.ResponseDescription, output);
            LibraryManager.Results.AddResult("HOSTRESPONSEDESCRIPTION", responseDescription);

            string cardholderName = XmlResponseUtilities.GetResponseValueByTag(XWebResponseFields.CardholderName, output);
            string batchNo = XmlResponseUtilities.GetResponseValueByTag(XWebResponseFields.BatchNum, output);
            string batchAmount = XmlResponseUtilities.GetResponseValueByTag(XWebResponseFields.BatchAmount, output);
            string maskedAccount = XmlResponseUtilities.GetResponseValueByTag(XWebResponseFields.MaskedAcctNum, output);
            string expDate = XmlResponseUtilities.GetResponseValueByTag(XWebResponseFields.ExpDate, output);
            string transactionId = XmlResponseUtilities.GetResponseValueByTag(XWebResponseFields.TransactionID, output);
            string approvalCode = XmlResponseUtilities.GetResponseValueByTag(XWebResponseFields.ApprovalCode, output);
            string approvedAmount = XmlResponseUtilities.GetResponseValueByTag(XWebResponseFields.ApprovedAmount, output);
            string cardBalance = XmlResponseUtilities.GetResponseValueByTag(XWebResponseFields.CardBalance, output);
            string orderId = XmlResponseUtilities.GetResponseValueByTag(XWebResponseFields.OrderID, output);
            string returnId = XmlResponseUtilities.GetResponseValueByTag(XWebResponseFields.ReturnID, output);
            string cardType = XmlResponseUtilities.GetResponseValueByTag(XWebResponseFields.CardType, output);
            string cardBrand = MapXWebAccountTypeToXc(XmlResponseUtilities.GetResponseValueByTag(XWebResponseFields.CardBrand, output));
            string cardBrandShort = XmlResponseUtilities.GetResponseValueByTag(XWebResponseFields.CardBrandShort, output);
            string language = XmlResponseUtilities.GetResponseValueByTag(XWebResponseFields.Language, output);
            string alias = XmlResponseUtilities.GetResponseValueByTag(XWebResponseFields.Alias, output);
            string tipAmount = XmlResponseUtilities.GetResponseValueByTag(XWebResponseFields.GratuityAmount, output);
            string acctNumSource = XmlResponseUtilities.GetResponseValueByTag(XWebResponseFields.AcctNumSource, output);
            string avsResponseCode = XmlResponseUtilities.GetResponseValueByTag(XWebResponseFields.AVSResponseCode, output);
            string cardCodeResponse = XmlResponseUtilities.GetResponseValueByTag(XWebResponseFields.CardCodeResponse, output);

            LibraryManager.Results.ReportSuccess("Approved", "Success");
            LibraryManager.Results.AddResult("APPROVEDAMOUNT", approvedAmount);
            LibraryManager.Results.AddResult("CARDBALANCE", cardBalance);
            LibraryManager.Results.AddResult("BATCHNO", batchNo);
            LibraryManager.Results.AddResult("BATCHAMOUNT", batchAmount);
            LibraryManager.Results.AddResult("APPROVALCODE", approvalCode);
            LibraryManager.Results.AddResult("ACCOUNT", maskedAccount);
            // The AVS and card code results are added only when the gateway returned them; the
            // other fields are added even when empty.
            if (!string.IsNullOrEmpty(avsResponseCode))
            {
                LibraryManager.Results.AddResult("AVSResponseCode", avsResponseCode);
            }
            if (!string.IsNullOrEmpty(cardCodeResponse))
            {
                LibraryManager.Results.AddResult("CardCodeResponse", cardCodeResponse);
            }

            if (string.IsNullOrWhiteSpace(cardholderName))
            {
                if (finalCardData != null && finalCardData.Name != null &&
                    !string.IsNullOrWhiteSpace(finalCardData.Name.ToString()) &&
                    finalCardData.CardEntryMethod != CardEntryMethods.ManuallyEntered)
                {
                    LibraryManager.Results.AddResult("CardholderName", finalCardData.Name);
                }
                else if (LibraryManager.Parameters.ContainsKey("RECEIPTCARDHOLDERNAME") &&
                         !string.IsNullOrWhiteSpace(LibraryManager.Parameters["RECEIPTCARDHOLDERNAME"]))
                {
                    LibraryManager.Results.AddResult("CardholderName", LibraryManager.Parameters["RECEIPTCARDHOLDERNAME"].Trim());
                }
            }
            else
            {
                LibraryManager.Results.AddResult("CardholderName", cardholderName.Trim());
            }

            LibraryManager.Results.AddResult("CARDTYPE", cardType);
            LibraryManager.Results.AddResult("CARDBRAND", cardBrand);
            LibraryManager.Results.AddResult("CARDBRANDSHORT", cardBrandShort);
            LibraryManager.Results.AddResult("LANGUAGE", language);
            LibraryManager.Results.AddResult("ALIAS", alias);
            LibraryManager.Results.AddResult("TIPAMOUNT", tipAmount);
            SetEntryTypeResult(acctNumSource, finalCardData, output);
            // A placeholder RECEIPTTEXT is added when none is set yet. SetReceiptResult below may
            // replace it, but for alias transactions, which skip receipts, the placeholder stays.
            if (LibraryManager.Results.GetResult("RECEIPTTEXT").ToString() == "")
            {
                LibraryManager.Results.AddResult("RECEIPTTEXT", "No Receipt Available");
            }
            // Only a four-character ExpDate is split: the first two characters go to EXPMONTH and
            // the last two to EXPYEAR. Other lengths add neither.
            if (!string.IsNullOrEmpty(expDate) && expDate.Length == 4)
            {
                LibraryManager.Results.AddResult("EXPMONTH", expDate.Substring(0, 2));
                LibraryManager.Results.AddResult("EXPYEAR", expDate.Substring(2, 2));
            }
            LibraryManager.Results.AddResult("TRANSACTIONID", transactionId);
            if (!string.IsNullOrEmpty(orderId))
            {
                LibraryManager.Results.AddResult("ORDERID", orderId);
            }
            if (!string.IsNullOrEmpty(returnId))
            {
                LibraryManager.Results.AddResult("ReturnID", returnId);
            }
            if (finalCardData != null)
            {
                LibraryManager.Results.ResultsCardData = finalCardData;
            }
            LibraryManager.Results.AddResult("DEDICATEDFILENAME",
                XmlResponseUtilities.GetResponseValueByTag(XWebResponseFields.EMVDedicatedFileName, output));
            SetDateTimeResults(output);
            // An EMV receipt is built only for chip entry; contactless entry gets a standard
            // receipt here.
            SetReceiptResult(finalCardData != null && finalCardData.CardEntryMethod == CardEntryMethods.ChipReader, output);
        }

        /// <summary>
        /// Sets RESULT 12 and a message of the form "Declined by Host: " plus the code and
        /// description separated by a space. isEmvReceipt adds EMVTRANSACTION and selects the EMV
        /// receipt layout.
        /// </summary>
        protected void SetDeclinedByHostResultFields(string output, SecureCardData finalCardData, bool isEmvReceipt = false)
        {
            string responseCode = XmlResponseUtilities.GetResponseValueByTag(XWebResponseFields.ResponseCode, output);
            LibraryManager.Results.AddResult("HOSTRESPONSECODE", responseCode);
            string responseDescription = XmlResponseUtilities.GetResponseValueByTag(XWebResponseFields.ResponseDescription, output);
            LibraryManager.Results.AddResult("HOSTRESPONSEDESCRIPTION", responseDescription);
            string language = XmlResponseUtilities.GetResponseValueByTag(XWebResponseFields.Language, output);
            string acctNumSource = XmlResponseUtilities.GetResponseValueByTag(XWebResponseFields.AcctNumSource, output);
            string cardType = XmlResponseUtilities.GetResponseValueByTag(XWebResponseFields.CardType, output);
            string cardBrand = MapXWebAccountTypeToXc(XmlResponseUtilities.GetResponseValueByTag(XWebResponseFields.CardBrand, output));

            LibraryManager.Results.AddResult("RESULT", "12");
            LibraryManager.Results.AddResult("RESULTMSG", "Declined by Host: " + responseCode + " " + responseDescription);
            LibraryManager.Results.AddResult("LANGUAGE", language);
            LibraryManager.Results.AddResult("CARDTYPE", cardType);
            LibraryManager.Results.AddResult("CARDBRAND", cardBrand);
            LibraryManager.Results.AddResult("DEDICATEDFILENAME",
                XmlResponseUtilities.GetResponseValueByTag(XWebResponseFields.EMVDedicatedFileName, output));
            LibraryManager.Results.AddResult("TRANSACTIONID",
                XmlResponseUtilities.GetResponseValueByTag(XWebResponseFields.TransactionID, output));
            SetEntryTypeResult(acctNumSource, finalCardData, output);
            if (isEmvReceipt)
            {
                LibraryManager.Results.AddResult("EMVTRANSACTION", "True");
            }
            SetDateTimeResults(output);
            SetReceiptResult(isEmvReceipt, output);
        }

        /// <summary>
        /// Handles a decline made by the card itself. A null card adds nothing. The entry type
        /// comes from the card, and an EMV receipt is built without gateway output.
        /// </summary>
        protected void SetDeclinedByCardResultFields(EmvCardData finalCardData)
        {
            if (finalCardData == null)
            {
                return;
            }

            if (finalCardData.PreferredLanguage != Languages.Unknown)
            {
                LibraryManager.Results.AddResult("LANGUAGE", finalCardData.PreferredLanguage.ToString().ToUpper());
            }
            LibraryManager.Results.AddResult("RESULT", "12");
            LibraryManager.Results.AddResult("RESULTMSG", "Declined by Card.");
            LibraryManager.Results.ResultsCardData = finalCardData;
            LibraryManager.Results.AddResult("EMVTRANSACTION", "True");
            // DEDICATEDFILENAME is set only when the card's tags include the dedicated file name.
            if (finalCardData.Tags != null && finalCardData.Tags.ContainsKey(EmvTags.DedicatedFileName))
            {
                LibraryManager.Results.AddResult("DEDICATEDFILENAME",
                    XmlResponseUtilities.GetResponseValueByTag(XWebResponseFields.EMVDedicatedFileName,
                        StringUtilities.GetHexString(finalCardData.Tags[EmvTags.DedicatedFileName])));
            }
            SetEntryTypeResult("", finalCardData, "");
            SetReceiptResult(true, null);
        }

        /// <summary>
        /// Uses the gateway's ResponseDescription as the failure message, or the whole output when
        /// there is none. Callers such as AmountLessThanMaxAmount pass plain text as output, and
        /// that text becomes the message. A receipt is built only when createOfflineErrorReceipt is
        /// set.
        /// </summary>
        protected void SetErrorResults(string output, SecureCardData finalCardData = null, bool isEmvReceipt = false, bool createOfflineErrorReceipt = false)
        {
            string errorMessage = XmlResponseUtilities.GetResponseValueByTag(XWebResponseFields.ResponseDescription, output);
            if (string.IsNullOrEmpty(errorMessage))
            {
                errorMessage = output;
            }
            LibraryManager.Results.ReportFailure(errorMessage, "Function");
            if (finalCardData != null)
            {
                LibraryManager.Results.ResultsCardData = finalCardData;
            }
            if (createOfflineErrorReceipt)
            {
                SetReceiptResult(isEmvReceipt, output);
            }
            if (isEmvReceipt)
            {
                LibraryManager.Results.AddResult("EMVTRANSACTION", "True");
            }
            string acctNumSource = XmlResponseUtilities.GetResponseValueByTag(XWebResponseFields.AcctNumSource, output);
            SetEntryTypeResult(acctNumSource, finalCardData, output);
            SetDateTimeResults(output);
        }

        /// <summary>
        /// Used when the device rejects a result the host approved. Both branches remove the
        /// approval and host response fields. When reversed is true, no receipt is rebuilt. A
        /// reversal caused by a device communication failure also removes RECEIPTTEXT.
        /// </summary>
        protected void SetValidationFailedResultFields(string hostoutput, SecureCardData finalCardData, bool bEMVReceipt, bool reversed, bool failedDeviceCommunication = false)
        {
            LibraryManager.Results.AddResult("RESULT", "12");
            if (reversed)
            {
                if (failedDeviceCommunication)
                {
                    LibraryManager.Results.DeleteResult("RECEIPTTEXT");
                    LibraryManager.Results.AddResult("RESULTMSG", "Pin Pad Device Failure. Unable to complete transaction.  Transaction has been reversed.");
                }
                else
                {
                    LibraryManager.Results.AddResult("RESULTMSG", "Transaction Result Declined by Device.  Transaction has been reversed.");
                }
                LibraryManager.Results.DeleteResult("APPROVALCODE");
                LibraryManager.Results.DeleteResult("APPROVEDAMOUNT");
                LibraryManager.Results.DeleteResult("Receipt_ApprovalCode");
                LibraryManager.Results.DeleteResult("HOSTRESPONSECODE");
                LibraryManager.Results.DeleteResult("HOSTRESPONSEDESCRIPTION");
            }
            else
            {
                LibraryManager.Results.AddResult("RESULTMSG", "Transaction Result Declined by Device.");
                LibraryManager.Results.DeleteResult("APPROVALCODE");
                LibraryManager.Results.DeleteResult("APPROVEDAMOUNT");
                LibraryManager.Results.DeleteResult("Receipt_ApprovalCode");
                LibraryManager.Results.DeleteResult("HOSTRESPONSECODE");
                LibraryManager.Results.DeleteResult("HOSTRESPONSEDESCRIPTION");
            }

            string language = XmlResponseUtilities.GetResponseValueByTag(XWebResponseFields.Language, hostoutput);
            LibraryManager.Results.AddResult("LANGUAGE", language);
            if (!reversed)
            {
                SetReceiptResult(bEMVReceipt, hostoutput);
            }
            if (bEMVReceipt)
            {
                LibraryManager.Results.AddResult("EMVTRANSACTION", "True");
            }
            string acctNumSource = XmlResponseUtilities.GetResponseValueByTag(XWebResponseFields.AcctNumSource, hostoutput);
            SetEntryTypeResult(acctNumSource, finalCardData, hostoutput);
        }

        /// <summary>
        /// Chooses one result family. A card decline comes first, when the stored card data is EMV.
        /// Then approval, judged by CreditSaleCa's success test. Then a missing response code,
        /// reported as a connection error. Anything else counts as a host decline. It reads card
        /// data from Results.ResultsCardData, so the overload below must store it first.
        /// </summary>
        protected void SetCommonResults(string output, bool isEmvReceipt, bool declinedByCard = false)
        {
            bool transactionSuccessful = new CreditSaleCa(Processor).TransactionSuccessful(
                XmlResponseUtilities.GetResponseValueByTag(XWebResponseFields.ResponseCode, output));
            string responseCode = XmlResponseUtilities.GetResponseValueByTag(XWebResponseFields.ResponseCode, output);
            SetDateTimeResults(output);
            if (output != null)
            {
                LibraryManager.Results.AddResult("#Debug", output);
            }

            if (declinedByCard && LibraryManager.Results.ResultsCardData is EmvCardData)
            {
                SetDeclinedByCardResultFields(LibraryManager.Results.ResultsCardData as EmvCardData);
            }
            else if (transactionSuccessful)
            {
                SetApprovedResultFields(output, LibraryManager.Results.ResultsCardData);
            }
            else if (string.IsNullOrWhiteSpace(responseCode))
            {
                LibraryManager.Results.ReportFailure("Connection Error", "Function");
                SetReceiptResult(isEmvReceipt, output);
            }
            else
            {
                SetDeclinedByHostResultFields(output, LibraryManager.Results.ResultsCardData, false);
            }

            if (isEmvReceipt)
            {
                LibraryManager.Results.AddResult("EMVTRANSACTION", "True");
            }
            LibraryManager.Results.AddResult("#Debug", output);
        }

        /// <summary>
        /// Stores the card data first because the other overload reads only
        /// Results.ResultsCardData.
        /// </summary>
        protected void SetCommonResults(string output, SecureCardData finalCardData, bool isEmvReceipt, bool declinedByCard = false)
        {
            LibraryManager.Results.ResultsCardData = finalCardData;
            SetCommonResults(output, isEmvReceipt, declinedByCard);
        }

        /// <summary>
        /// No receipt is built for alias transactions or for the types in
        /// ThisTransactionDoesNotRequireReciept. Otherwise RECEIPTTEXT comes from the gateway's
        /// Receipt if present. If the gateway sent both merchant and customer copies instead,
        /// RECEIPTTEXT is removed. In all other cases a local receipt is built.
        /// </summary>
        protected void SetReceiptResult(bool isEmvReceipt, string output)
        {
            if (ThisIsAnAliasTransaction() || ThisTransactionDoesNotRequireReciept())
            {
                return;
            }

            string receiptText;
            Receipt receipt = new Receipt();
            if (!string.IsNullOrEmpty(XmlResponseUtilities.GetResponseValueByTag(XWebResponseFields.Receipt, output)))
            {
                LibraryManager.Results.DeleteResult("RECEIPTTEXT");
                receiptText = XmlResponseUtilities.GetResponseValueByTag(XWebResponseFields.Receipt, output);
                LibraryManager.Results.AddResult("RECEIPTTEXT", receiptText);
                EventLogger.Log.LogDebug("Gateway receipt received.");
            }
            else if (!string.IsNullOrEmpty(XmlResponseUtilities.GetResponseValueByTag(XWebResponseFields.MerchantReceipt, output)) &&
                     !string.IsNullOrEmpty(XmlResponseUtilities.GetResponseValueByTag(XWebResponseFields.CustomerReceipt, output)))
            {
                // The merchant and customer copies are added below only when RECEIPTCOPYLABEL is
                // BOTH; otherwise no receipt text remains.
                LibraryManager.Results.DeleteResult("RECEIPTTEXT");
                EventLogger.Log.LogDebug("Gateway receipts received.");
            }
            else
            {
                // Only this branch replaces the plain Receipt created above. The fallback values
                // in AddDiscreteReceiptFieldsToResult come from an EmvReceipt only when a local
                // EMV receipt was built.
                if (isEmvReceipt)
                {
                    receipt = new EmvReceipt();
                }
                else
                {
                    receipt = new Receipt();
                }
                receiptText = receipt.GetReceipt();
                LibraryManager.Results.AddResult("RECEIPTTEXT", receiptText);
            }

            string receiptCopyLabel;
            LibraryManager.Parameters.TryGetValue("RECEIPTCOPYLABEL", out receiptCopyLabel);
            // Trailing spaces are ignored, but the value must be the upper-case BOTH.
            // Copy-specific tags are set only for copies the gateway actually returned.
            if (receiptCopyLabel != null && receiptCopyLabel.TrimEnd() == "BOTH")
            {
                string merchantReceipt = XmlResponseUtilities.GetResponseValueByTag(XWebResponseFields.MerchantReceipt, output);
                string customerReceipt = XmlResponseUtilities.GetResponseValueByTag(XWebResponseFields.CustomerReceipt, output);
                if (!string.IsNullOrWhiteSpace(merchantReceipt))
                {
                    LibraryManager.Results.DeleteResult(ReceiptUtilities.ConvertReceiptTag("RECEIPTTEXT", ReceiptType.Merchant));
                    LibraryManager.Results.AddResult(ReceiptUtilities.ConvertReceiptTag("RECEIPTTEXT", ReceiptType.Merchant), merchantReceipt);
                }
                if (!string.IsNullOrWhiteSpace(customerReceipt))
                {
                    LibraryManager.Results.DeleteResult(ReceiptUtilities.ConvertReceiptTag("RECEIPTTEXT", ReceiptType.Customer));
                    LibraryManager.Results.AddResult(ReceiptUtilities.ConvertReceiptTag("RECEIPTTEXT", ReceiptType.Customer), customerReceipt);
                }
            }

            string receiptFormat;
            LibraryManager.Parameters.TryGetValue("RECEIPTFORMAT", out receiptFormat);
            // TEXT_AND_XML adds the discrete receipt fields for the standard receipt, and for each
            // copy as well when BOTH is requested.
            if (receiptFormat == "TEXT_AND_XML")
            {
                AddDiscreteReceiptFieldsToResult(output, receipt, ReceiptType.Standard);
                if (receiptCopyLabel != null && receiptCopyLabel.TrimEnd() == "BOTH")
                {
                    AddDiscreteReceiptFieldsToResult(output, receipt, ReceiptType.Merchant);
                    AddDiscreteReceiptFieldsToResult(output, receipt, ReceiptType.Customer);
                }
            }
        }

        /// <summary>
        /// A zero-amount CREDITAUTH and the four check alias and verification types produce no
        /// receipt. For CREDITAUTH, AMOUNT is read directly.
        /// </summary>
        protected virtual bool ThisTransactionDoesNotRequireReciept()
        {
            string transType = "";
            if (LibraryManager.Parameters.ContainsKey("TRANSACTIONTYPE"))
            {
                transType = LibraryManager.Parameters["TRANSACTIONTYPE"];
            }
            if (transType == "CREDITAUTH" && StringUtilities.StringAmountToPennies(LibraryManager.Parameters["AMOUNT"]) == 0)
            {
                return true;
            }
            if (transType == "CHECKALIASCREATE" || transType == "CHECKALIASDELETE" ||
                transType == "CHECKALIASLOOKUP" || transType == "CHECKVERIFICATION")
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Matches the four alias transaction types by their TRANSACTIONTYPE string, exactly and in
        /// upper case.
        /// </summary>
        private bool ThisIsAnAliasTransaction()
        {
            string transType = "";
            if (LibraryManager.Parameters.ContainsKey("TRANSACTIONTYPE"))
            {
                transType = LibraryManager.Parameters["TRANSACTIONTYPE"];
            }
            if (transType == "ALIASUPDATE" || transType == "ALIASCREATE" ||
                transType == "ALIASDELETE" || transType == "ALIASLOOKUP")
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Adds one result per receipt field for the chosen receipt type, then fills any empty ones
        /// from the local receipt. Tags are renamed per type by ConvertReceiptTag, so the standard,
        /// merchant and customer copies do not overwrite each other.
        /// </summary>
        private void AddDiscreteReceiptFieldsToResult(string output, Receipt receipt, ReceiptType receiptType)
        {
            XWebResponseFields receiptField = XWebResponseFields.Receipt;
            switch (receiptType)
            {
                case ReceiptType.Merchant:
                    receiptField = XWebResponseFields.MerchantReceipt;
                    break;
                case ReceiptType.Customer:
                    receiptField = XWebResponseFields.CustomerReceipt;
                    break;
            }

            //The copy specific fields are read from this receipt's own section of the response.
            string receiptXml = null;
            try
            {
                // A cheap text check, ignoring case, before parsing. When the section name does
                // not appear, receiptXml stays null and the whole output is used.
                if (output.ToUpper().Contains(receiptField.ToString().ToUpper()))
                {
                    // XmlResolver is null so the parser does not fetch any external resources
                    // named in the document.
                    XmlDocument responseDocument = new XmlDocument { XmlResolver = null };
                    responseDocument.LoadXml(output);
                    XmlNodeList receiptNodes = responseDocument.GetElementsByTagName(receiptField.ToString());
                    if (receiptNodes.Count != 0)
                    {
                        XmlDocument receiptDocument = new XmlDocument { XmlResolver = null };
                        XmlElement receiptElement = receiptDocument.CreateElement(receiptField.ToString());
                        // Copies only the first matching element into a standalone document with
                        // the same root name. The copy-specific tags are then taken from this
                        // copy's section and not from the first match in the whole response.
                        receiptElement.InnerXml = receiptNodes[0].InnerXml;
                        receiptDocument.AppendChild(receiptElement);
                        receiptXml = receiptDocument.OuterXml;
                    }
                }
            }
            catch (Exception)
            {
                // Output that cannot be parsed falls back to the whole response, so the field
                // lookups still run.
                receiptXml = output;
            }
            if (string.IsNullOrWhiteSpace(receiptXml))
            {
                receiptXml = output;
            }

            // Adds every field, even when the lookup returns an empty value; addIfMissing below
            // relies on those empty entries.
            Action<string, XWebResponseFields, string> addField = (tag, field, source) =>
                LibraryManager.Results.AddResult(ReceiptUtilities.ConvertReceiptTag(tag, receiptType),
                    XmlResponseUtilities.GetResponseValueByTag(field, source));

            addField("Receipt_AccountType", XWebResponseFields.AccountType, output);
            addField("Receipt_ApplicationIdentifier", XWebResponseFields.ApplicationIdentifier, output);
            addField("Receipt_ApplicationLabel", XWebResponseFields.ApplicationLabel, output);
            addField("Receipt_ApplicationPreferredName", XWebResponseFields.ApplicationPreferredName, output);
            addField("Receipt_ApprovalCode", XWebResponseFields.ApprovalCode, output);
            addField("Receipt_AuthorizationAgreement", XWebResponseFields.AuthorizationAgreement, output);
            addField("Receipt_AuthorizationResponseCode", XWebResponseFields.AuthorizationResponseCode, output);
            addField("Receipt_BatchNumber", XWebResponseFields.BatchNumber, output);
            addField("Receipt_CardBalance", XWebResponseFields.CardBalance, output);
            addField("Receipt_CardNumber", XWebResponseFields.CardNumber, output);
            // The receipt's card type is taken from the gateway's CardBrand field.
            addField("Receipt_CardType", XWebResponseFields.CardBrand, output);
            addField("Receipt_CashbackAmount", XWebResponseFields.CashbackAmount, output);
            addField("Receipt_Clerk", XWebResponseFields.Clerk, output);
            // CopyLabel, EntryLegend, EntryMethod and LineItems differ between copies, so they are
            // read from this copy's section; every other field uses the full response.
            addField("Receipt_CopyLabel", XWebResponseFields.CopyLabel, receiptXml);
            addField("Receipt_Duplicate", XWebResponseFields.Duplicate, output);
            addField("Receipt_EMVTags", XWebResponseFields.EMVTags, output);
            addField("Receipt_EntryLegend", XWebResponseFields.EntryLegend, receiptXml);
            addField("Receipt_EntryMethod", XWebResponseFields.EntryMethod, receiptXml);
            addField("Receipt_LineItems", XWebResponseFields.LineItems, receiptXml);
            addField("Receipt_MerchantAddress", XWebResponseFields.MerchantAddress, output);
            addField("Receipt_MerchantFooter", XWebResponseFields.MerchantFooter, output);
            addField("Receipt_MerchantHeader", XWebResponseFields.MerchantHeader, output);
            addField("Receipt_MerchantID", XWebResponseFields.MerchantID, output);
            addField("Receipt_MerchantName", XWebResponseFields.MerchantName, output);
            addField("Receipt_MerchantPhone", XWebResponseFields.MerchantPhone, output);
            addField("Receipt_MerchantPolicy", XWebResponseFields.MerchantPolicy, output);
            addField("Receipt_OriginalAuthCode", XWebResponseFields.OriginalAuthCode, output);
            addField("Receipt_ReceiptNumber", XWebResponseFields.ReceiptNumber, output);
            addField("Receipt_SalesTax", XWebResponseFields.SalesTax, output);
            addField("Receipt_SequenceNumber", XWebResponseFields.SequenceNumber, output);
            addField("Receipt_SignatureLine", XWebResponseFields.SignatureLine, output);
            addField("Receipt_SignatureText", XWebResponseFields.SignatureText, output);
            addField("Receipt_Subtotal", XWebResponseFields.Subtotal, output);
            addField("Receipt_TerminalVerificationResults", XWebResponseFields.TerminalVerificationResults, output);
            addField("Receipt_Tip", XWebResponseFields.Tip, output);
            addField("Receipt_TotalAmount", XWebResponseFields.TotalAmount, output);
            addField("Receipt_TransactionDateTime", XWebResponseFields.TransactionDateTime, output);
            addField("Receipt_TransactionID", XWebResponseFields.TransactionID, output);
            addField("Receipt_TransactionType", XWebResponseFields.TransactionType, output);
            addField("Receipt_Verbiage", XWebResponseFields.Verbiage, output);
            addField("Receipt_ApplicationCryptogram", XWebResponseFields.ApplicationCryptogram, output);
            addField("Receipt_ApplicationTransactionCounter", XWebResponseFields.ApplicationTransactionCounter, output);
            addField("Receipt_MerchantLineItems", XWebResponseFields.MerchantLineItems, output);
            addField("Receipt_OrderId", XWebResponseFields.OrderID, output);
            addField("Receipt_ReturnID", XWebResponseFields.ReturnID, output);
            addField("Receipt_TransactionStatusInformation", XWebResponseFields.TransactionStatusInformation, output);
            addField("Receipt_PinVerificationText", XWebResponseFields.PinVerificationText, output);
            addField("Receipt_TransactionReferenceNumber", XWebResponseFields.TransactionReferenceNumber, output);
            addField("Receipt_ValidationCode", XWebResponseFields.ValidationCode, output);
            addField("Receipt_CallIssuer", XWebResponseFields.CallIssuer, output);

            //Fall back to the locally built receipt for anything the gateway did not return.
            Action<string, object> addIfMissing = (tag, value) =>
            {
                string receiptTag = ReceiptUtilities.ConvertReceiptTag(tag, receiptType);
                if (string.IsNullOrEmpty(LibraryManager.Results.GetResult(receiptTag).ToString()))
                {
                    LibraryManager.Results.AddResult(receiptTag, value);
                }
            };

            // Fills only fields that are still empty after the gateway fields were added, using
            // the local receipt's values.
            addIfMissing("Receipt_ApprovalCode", receipt.AppovalCode.Value);
            addIfMissing("Receipt_AuthorizationAgreement", receipt.AuthorizationAgreement);
            addIfMissing("Receipt_AuthorizationResponseCode", receipt.ResultCode);
            addIfMissing("Receipt_BatchNumber", receipt.BatchNumber.Value);
            addIfMissing("Receipt_CardBalance", receipt.CardBalace.Value);
            addIfMissing("Receipt_CardNumber", receipt.CardNumber.Value);
            addIfMissing("Receipt_CardType", receipt.CardType.Value);
            addIfMissing("Receipt_CashbackAmount", receipt.CashBack.Value);
            addIfMissing("Receipt_Clerk", receipt.EmployeeNumber.Value);
            addIfMissing("Receipt_EntryMethod", receipt.CardSwipeIndicator.Value);
            addIfMissing("Receipt_MerchantAddress", receipt.MerchantAddress);
            addIfMissing("Receipt_MerchantFooter", receipt.Footer1);
            addIfMissing("Receipt_MerchantHeader", receipt.Header1);
            addIfMissing("Receipt_MerchantID", receipt.MerchantId.Value);
            addIfMissing("Receipt_MerchantName", receipt.MerchantName);
            addIfMissing("Receipt_MerchantPhone", receipt.MerchantPhoneNumber);
            addIfMissing("Receipt_MerchantPolicy", receipt.ReceiptPolicy);
            addIfMissing("Receipt_ReceiptNumber", receipt.ReceiptNumber.Value);
            addIfMissing("Receipt_SalesTax", receipt.SalesTax.Value);
            addIfMissing("Receipt_Subtotal", receipt.SubTotal.Value);
            addIfMissing("Receipt_Tip", receipt.Tip.Value);
            addIfMissing("Receipt_TotalAmount", receipt.TotalAmount.Value);
            addIfMissing("Receipt_TransactionDateTime", receipt.TransactionDateTime.Value);
            addIfMissing("Receipt_TransactionID", receipt.TransactionId.Value);
            addIfMissing("Receipt_TransactionType", receipt.TransactionType.Value);
            addIfMissing("Receipt_MerchantLineItems", receipt.ReceiptLineItem.Value);
        }

        /// <summary>
        /// Formats the gateway's LocalDate and LocalTime as three two-character pairs, for example
        /// "123456" becomes "12-34-56" or "12:34:56". Values shorter than six characters make
        /// Substring throw. A missing value falls back to the current UTC time converted with the
        /// system time-zone id "Eastern Standard Time".
        /// </summary>
        protected void SetDateTimeResults(string output)
        {
            string date = XmlResponseUtilities.GetResponseValueByTag(XWebResponseFields.LocalDate, output);
            string time = XmlResponseUtilities.GetResponseValueByTag(XWebResponseFields.LocalTime, output);
            if (string.IsNullOrEmpty(date))
            {
                date = TimeZoneInfo.ConvertTimeBySystemTimeZoneId(DateTime.UtcNow, "Eastern Standard Time").ToString("MM-dd-yy");
            }
            else
            {
                date = date.Substring(0, 2) + "-" + date.Substring(2, 2) + "-" + date.Substring(4, 2);
            }
            if (string.IsNullOrEmpty(time))
            {
                time = TimeZoneInfo.ConvertTimeBySystemTimeZoneId(DateTime.UtcNow, "Eastern Standard Time").ToString("HH:mm:ss");
            }
            else
            {
                time = time.Substring(0, 2) + ":" + time.Substring(2, 2) + ":" + time.Substring(4, 2);
            }
            LibraryManager.Results.AddResult("DATE_TIME", date + " " + time);
        }

        /// <summary>
        /// Maps the outcome to a host decision: approved when successful, FailedToConnect when no
        /// response code came back, and Declined otherwise. SetUsHostDecision applies the same
        /// rules to the US response type.
        /// </summary>
        protected void SetCaHostDecision(bool transactionSuccessful, string responseCode, ref CaEmvProcessorResponse pr)
        {
            if (transactionSuccessful)
            {
                pr.Decision = HostDecision.Approved;
                return;
            }
            if (string.IsNullOrWhiteSpace(responseCode))
            {
                pr.Decision = HostDecision.FailedToConnect;
                return;
            }
            pr.Decision = HostDecision.Declined;
        }

        protected void SetUsHostDecision(bool transactionSuccessful, string responseCode, ref UsEmvProcessorResponse pr)
        {
            if (transactionSuccessful)
            {
                pr.Decision = HostDecision.Approved;
                return;
            }
            if (string.IsNullOrWhiteSpace(responseCode))
            {
                pr.Decision = HostDecision.FailedToConnect;
                return;
            }
            pr.Decision = HostDecision.Declined;
        }

        /// <summary>
        /// Order of sources: the host's AcctNumSource first (Manual becomes Keyed, a value starting
        /// with Track such as Track2 becomes Swiped, anything else is copied), then the card's
        /// entry method, then the gateway's EntryMethod, then Keyed. A gateway response with no
        /// EntryMethod adds no EntryType at all.
        /// </summary>
        protected void SetEntryTypeResult(string hostAcctNumSource, SecureCardData finalCardData, string gateWayResponse)
        {
            if (!string.IsNullOrEmpty(hostAcctNumSource))
            {
                if (hostAcctNumSource == "Manual")
                {
                    LibraryManager.Results.AddResult("EntryType", "Keyed");
                }
                else if (hostAcctNumSource.StartsWith("Track"))
                {
                    LibraryManager.Results.AddResult("EntryType", "Swiped");
                }
                else
                {
                    LibraryManager.Results.AddResult("EntryType", hostAcctNumSource);
                }
                return;
            }

            // This step also stores the card data in the results, so later result builders see it.
            if (finalCardData != null)
            {
                LibraryManager.Results.ResultsCardData = finalCardData;
                if (finalCardData.CardEntryMethod == CardEntryMethods.ChipReader)
                {
                    LibraryManager.Results.AddResult("EntryType", "Chip");
                }
                else if (finalCardData.CardEntryMethod == CardEntryMethods.ManuallyEntered ||
                         finalCardData.CardEntryMethod == CardEntryMethods.ManuallyEntered)
                {
                    LibraryManager.Results.AddResult("EntryType", "Keyed");
                }
                else if (finalCardData.CardEntryMethod == CardEntryMethods.ProximityReader ||
                         finalCardData.CardEntryMethod == CardEntryMethods.ProximityReaderMsd)
                {
                    LibraryManager.Results.AddResult("EntryType", "Proximity");
                }
                else
                {
                    LibraryManager.Results.AddResult("EntryType", "Swiped");
                }
                return;
            }

            if (!string.IsNullOrEmpty(gateWayResponse))
            {
                string entryMethod = XmlResponseUtilities.GetResponseValueByTag(XWebResponseFields.EntryMethod, gateWayResponse);
                if (string.IsNullOrEmpty(entryMethod))
                {
                    return;
                }
                // Inserted maps to Chip and Contactless to Proximity; any other entry method value
                // is reported as given.
                switch (entryMethod)
                {
                    case "Inserted":
                        LibraryManager.Results.AddResult("EntryType", "Chip");
                        break;
                    case "Contactless":
                        LibraryManager.Results.AddResult("EntryType", "Proximity");
                        break;
                    default:
                        LibraryManager.Results.AddResult("EntryType", entryMethod);
                        break;
                }
                return;
            }

            LibraryManager.Results.AddResult("EntryType", "Keyed");
        }

        /// <summary>
        /// Duplicate checking at the gateway is off only when ALLOWDUPLICATES is true.
        /// </summary>
        protected XWebDuplicateMode GetDuplictateMode()
        {
            if (LibraryManager.GetBooleanParameterValue("ALLOWDUPLICATES"))
            {
                return XWebDuplicateMode.CHECKING_OFF;
            }
            return XWebDuplicateMode.CHECKING_ON;
        }
       
        /// <summary>
        /// Default certification ID; subclasses can return one based on the card.
        /// </summary>
        protected virtual string GetEmvCertificationId(SecureCardData card)
        {
            return "XL2.RBA.1C.3";
        }

        /// <summary>
        /// A missing APIVERSION, "" or "1" selects 1.0, "2" selects 2.0, and any other value also
        /// selects 1.0.
        /// </summary>
        protected APIVersions GetAPIVersion()
        {
            var apiVersionParam = "";
            AssignValueIfExists(ref apiVersionParam, "APIVERSION");
            switch (apiVersionParam)
            {
                case "":
                case "1":
                    return APIVersions.API_1_0;
                case "2":
                    return APIVersions.API_2_0;
            }
            return APIVersions.API_1_0;
        }

        /// <summary>
        /// TRANSACTIONTYPE is parsed ignoring case; a missing or unknown value becomes Unknown.
        /// Alias transactions, and MOTO or ECOMMERCE requests keyed or without card data, get NONE.
        /// Gift balance, activation and deactivation get BOTH, and everything else gets TRACK1. For
        /// example XWEBINDUSTRY "moto" with no card gives NONE, so AssignBaseFields also clears
        /// PinCapable.
        /// </summary>
        protected XWebTrackCapabilities GetConfiguredTrackCapabilities(bool AliasTransaction, CardEntryMethods cardEntryMethod)
        {
            string transType;
            LibraryManager.Parameters.TryGetValue("TRANSACTIONTYPE", out transType);
            XWebTranType tranType;
            if (!Enum.TryParse(transType, true, out tranType))
                tranType = XWebTranType.Unknown;

            string indParam;
            // Initialize the industry type to be Unknown
            XWebIndustry industryType = XWebIndustry.UNDEFINED;
            if (LibraryManager.Parameters.TryGetValue("XWEBINDUSTRY", out indParam))
                industryType = GetIndustryValue(indParam);

            if (AliasTransaction ||
                ((industryType == XWebIndustry.MOTO || industryType == XWebIndustry.ECOMMERCE) &&
                (cardEntryMethod == CardEntryMethods.ManuallyEntered || cardEntryMethod == CardEntryMethods.Unknown)))
                return XWebTrackCapabilities.NONE;
            if (tranType == XWebTranType.GiftBalanceInquiry ||
                tranType == XWebTranType.GiftActivation ||
                tranType == XWebTranType.GiftDeactivation)
                return XWebTrackCapabilities.BOTH;
            return XWebTrackCapabilities.TRACK1;
        }

        /// <summary>
        /// TIPSUPPORT 0, 1 or 2 is returned only when TIP is missing, unparsable or zero. For
        /// example TIPSUPPORT 1 with TIP 5.00 gives 500, so 0 is returned and HandleTipAndCashBack
        /// adds the preset tip instead of leaving it to the device prompt. Any other TIPSUPPORT
        /// value also gives 0.
        /// </summary>
        protected int GetTipSupportValue()
        {
            int tipsup;
            if (LibraryManager.Parameters.ContainsKey("TIPSUPPORT") &&
                int.TryParse(LibraryManager.Parameters["TIPSUPPORT"], out tipsup) &&
                (tipsup == 0 || tipsup == 1 || tipsup == 2))
            {
                int amount;
                if (!LibraryManager.Parameters.ContainsKey("TIP") ||
                    !int.TryParse(LibraryManager.Parameters["TIP"].Replace(".", ""), out amount) || amount == 0)
                    return tipsup;
            }
            return 0;
        }

        /// <summary>
        /// Returns the first three characters of the processor response, so "ABCDE" gives "ABC".
        /// Shorter, empty or missing values are returned unchanged.
        /// </summary>
        protected string GetGlobalProcessorResponseCode(string output)
        {
            var responseCode = XmlResponseUtilities.GetResponseValueByTag(XWebResponseFields.ProcessorResponse, output);
            if (!string.IsNullOrEmpty(responseCode) && responseCode.Length > 3)
            {
                responseCode = responseCode.Substring(0, 3);
            }
            return responseCode;
        }

        /// <summary>
        /// Returns false unless the device supports EMV fallbacks. A swiped card qualifies when its
        /// service code is an EMV one and its entry was a fallback swipe. A card without track data
        /// qualifies only when it was keyed, has a number and the operator confirms the fallback
        /// dialog.
        /// </summary>
        public bool GetEMVFallBackSetting(SecureCardData cardData)
        {
            bool supportsfeature1;
            Ppd.SupportsFeature(Features.EmvFallbacks, out supportsfeature1);
            if (supportsfeature1)
            {
                // Swiped card fallback logic
                if (cardData != null && cardData.HasTrackData())
                {
                    if (CardDataUtilities.IsEmvServiceCode(cardData.ServiceCode) &&
                        cardData.CardEntryMethod == CardEntryMethods.FallbackSwiped)
                        return true;
                }
                // Manually entered card fallback prompt logic
                else if (cardData != null && cardData.HasCardNumber()
                    &&
                    cardData.CardEntryMethod == CardEntryMethods.ManuallyEntered &&
                    PromptIsManualAccountEmvFallback())
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Any case of "french" gives French; a missing or other DEFAULTLANGUAGE gives English.
        /// </summary>
        protected virtual Languages GetDefaultLanguage()
        {
            string defaultLang = "";
            AssignValueIfExists(ref defaultLang, "DEFAULTLANGUAGE");
            return (defaultLang.ToUpper() == "FRENCH") ? Languages.French : Languages.English;
        }

        protected Countries GetCountry()
        {
            bool result;
            Ppd.SupportsFeature(Features.WorldTerminalBase, out result);
            return result ? Countries.Canada : Countries.Us;
        }

        protected Currencies GetCurrency()
        {
            bool result;
            Ppd.SupportsFeature(Features.WorldTerminalBase, out result);
            return result ? (Currencies.CAD) : (Currencies.USD);
        }

        /// <summary>
        /// Matching ignores case; unknown industry names map to UNDEFINED.
        /// </summary>
        protected static XWebIndustry GetIndustryValue(string industryParam)
        {
            switch (industryParam.ToUpper())
            {
                case "RETAIL":
                    return XWebIndustry.RETAIL;
                case "RESTAURANT":
                    return XWebIndustry.RESTAURANT;
                case "ECOMMERCE":
                    return XWebIndustry.ECOMMERCE;
                case "MOTO":
                    return XWebIndustry.MOTO;
                case "PETROLEUM":
                    return XWebIndustry.PETROLEUM;
                default:
                    return XWebIndustry.UNDEFINED;
            }
        }

        /// <summary>
        /// A successful device read returns the device's version. Failure returns the stored
        /// version, which is first set to "Unknown" if empty. Any other response code returns
        /// "Unknown".
        /// </summary>
        protected string GetCapkFileVersion()
        {
            string retrievedVersion = "Unknown";
            string deviceVersion;
            switch (Ppd.EmvGetCapkFileVersion(out deviceVersion))
            {
                case ResponseCodes.Success: //100% we have a result
                    retrievedVersion = deviceVersion;
                    break;
                case ResponseCodes.Failure:
                    if (string.IsNullOrEmpty(XLCAKeyFile.LoadSetting("CaKeyFileVersionOnDevice")))
                    {
                        XLCAKeyFile.SaveSetting("CaKeyFileVersionOnDevice", "Unknown");
                    }
                    retrievedVersion = XLCAKeyFile.LoadSetting("CaKeyFileVersionOnDevice");
                    break;
            }
            return retrievedVersion;
        }

        /// <summary>
        /// Copies the value whenever the key exists, even an empty one. When the key is missing,
        /// dest is left as it is, so a caller's initial value acts as the default.
        /// </summary>
        protected virtual bool AssignValueIfExists(ref string dest, string sourceKey)
        {
            if (LibraryManager.Parameters.ContainsKey(sourceKey))
            {
                dest = LibraryManager.Parameters[sourceKey];
                return true;
            }
            return false;
        }

        /// <summary>
        /// Only TRUE or FALSE, in any case, change dest. Any other value, for example "yes", leaves
        /// dest as it is and returns false, just as a missing key does.
        /// </summary>
        protected virtual bool AssignValueIfExists(ref bool dest, string sourceKey)
        {
            if (LibraryManager.Parameters.ContainsKey(sourceKey))
            {
                if (LibraryManager.Parameters[sourceKey].ToUpper() == "TRUE")
                {
                    dest = true;
                    return true;
                }
                if (LibraryManager.Parameters[sourceKey].ToUpper() == "FALSE")
                {
                    dest = false;
                    return true;
                }
                return false;
            }
            return false;
        }

        /// <summary>
        /// These three checks return false for a null card and otherwise leave the decision to the
        /// card's own classification.
        /// </summary>
        protected bool ValidCardForCaDebitTransaction(SecureCardData cardData)
        {
            if (cardData == null)
            {
                return false;
            }
            return cardData.IsCanadianDebitCard();
        }

        protected bool ValidCardForUsDebitTransaction(SecureCardData cardData)
        {
            if (cardData == null)
            {
                return false;
            }
            return cardData.IsUsDebitCard();
        }

        protected bool ValidCardForUsEbtTransaction(SecureCardData cardData)
        {
            if (cardData == null)
            {
                return false;
            }
            return cardData.IsUsEbtCard();
        }

        /// <summary>
        /// A card is rejected only when the device supports Canadian debit and the card is a
        /// Canadian debit card; every other non-null card passes.
        /// </summary>
        protected bool ValidCardForLegacyCreditTransaction(SecureCardData cardData)
        {
            if (cardData == null)
            {
                return false;
            }

            // We might have a legacy device.
            // We need to make sure a debit card hasn't been read in a credit transaction.
            bool supportsCaDebit;
            Ppd.SupportsFeature(Features.CanadianDebit, out supportsCaDebit);
            return (supportsCaDebit && cardData.IsCanadianDebitCard()) ? false : true;
        }

        // Note that errors will be caught and thrown by base class.
        public bool PromptIsManualAccountEmvFallback()
        {
            #region UI START
            // The dialog runs on its own STA thread, which WinForms dialogs need, and Join blocks
            // the caller until it closes. Join also makes the lambda's write to DialogResult
            // visible here. Only Yes returns true; closing the dialog leaves the initial Cancel.
            IEmvCardPrompt emvCardform = UiFactory.ReturnEmvCardPrompt();
            CrossPlatformDialogResults DialogResult = CrossPlatformDialogResults.Cancel;
            Thread threadPrompt;
            threadPrompt = new Thread(() =>
            {
                DialogResult = emvCardform.ShowDialog();
            });

            threadPrompt.SetApartmentState(ApartmentState.STA);
            threadPrompt.Start();
            threadPrompt.Join();

            if (DialogResult == CrossPlatformDialogResults.Yes)
            {
                return true;
            }
            //User cancel
            return false;
            #endregion
        }

        /// <summary>
        /// The device returns the tip in pennies, which is added to AMOUNT. On Success, AMOUNT, TIP
        /// and the TIPAMOUNT result are replaced. On any other code the parameters are untouched
        /// and tipAmount stays "0.00".
        /// </summary>
        protected ResponseCodes PromptTipAmount(Languages preferedLanguage, string amount, out string tipAmount)
        {
            tipAmount = "0.00";
            int tip;
            ResponseCodes rc = Ppd.PromptTipEx(preferedLanguage, LibraryManager.Parameters["AMOUNT"],
                out tip);
            if (rc == ResponseCodes.Success)
            {
                string amt = Utility.AddAmounts(LibraryManager.Parameters["AMOUNT"], tip);
                LibraryManager.RemoveParameter("AMOUNT");
                LibraryManager.RemoveParameter("TIP");
                LibraryManager.Parameters.Add("AMOUNT", amt);
                LibraryManager.Parameters.Add("TIP", StringUtilities.PenniesToAmountString(tip));
                LibraryManager.Results.AddResult("TIPAMOUNT", StringUtilities.PenniesToAmountString(tip));
                tipAmount = StringUtilities.PenniesToAmountString(tip);
            }
            return rc;
        }

        /// <summary>
        /// Only a Sale asks the customer to choose credit or debit. Cancelling reports a
        /// cancellation and returns Unsupported; other device failures also return Unsupported.
        /// Credit or debit rewrites both the parameters and TRANSACTIONTYPE, which
        /// ConsolidatedTransaction reads later. An Undefined choice returns Unsupported, and other
        /// transaction types return Success unchanged.
        /// </summary>
        protected virtual ResponseCodes PromptSaleCreditOrDebit(ref DeviceParameters parameters, out CardTypes cardtype)
        {
            cardtype = CardTypes.Undefined;
            if (parameters.TransactionType == TransactionTypes.Sale)
            {
                ResponseCodes responseCode = Ppd.PromptDebitOrCredit(out cardtype);
                if (responseCode == ResponseCodes.Cancelled)
                {
                    LibraryManager.Results.ReportCancellation();
                    return ResponseCodes.Unsupported;
                }
                if (responseCode != ResponseCodes.Success)
                {
                    return ResponseCodes.Unsupported;
                }

                switch (cardtype)
                {
                    case CardTypes.Credit:
                        parameters.TransactionType = TransactionTypes.CreditPurchase;
                        LibraryManager.Parameters.Remove("TRANSACTIONTYPE");
                        LibraryManager.Parameters.Add("TRANSACTIONTYPE", "CREDITSALE");
                        // Only a credit choice switches contactless reading to FastMode.
                        Ppd.ContactlessMode = Hardware.PinPad.Devices.ContactlessMode.FastMode;
                        return ResponseCodes.Success;
                    case CardTypes.Debit:
                        parameters.TransactionType = TransactionTypes.DebitPurchase;
                        LibraryManager.Parameters.Remove("TRANSACTIONTYPE");
                        LibraryManager.Parameters.Add("TRANSACTIONTYPE", "DEBITSALE");
                        return ResponseCodes.Success;
                    case CardTypes.Undefined:
                        return ResponseCodes.Unsupported;
                }
            }
            return ResponseCodes.Success;
        }

	    /// <summary>
	    /// Resets the debug file prefix for each transaction, so a blank DEBUGSAVEDFILEPREFIX gives
	    /// an empty prefix and not one left from an earlier call.
	    /// </summary>
	    protected void CommonMethodEntry()
	    {
		    if (LibraryManager.Parameters.ContainsKey("DEBUGSAVEDFILEPREFIX") &&
		        !String.IsNullOrWhiteSpace(LibraryManager.Parameters["DEBUGSAVEDFILEPREFIX"]))
		    {
			    _debugFilePrefix = LibraryManager.Parameters["DEBUGSAVEDFILEPREFIX"];
		    }
		    else
		    {
			    _debugFilePrefix = "";
		    }
	    }

	    /// <summary>
	    /// Both values are parsed with the invariant culture, with thousands separators allowed, so
	    /// "1,250.00" reads as 1250. A missing or unparsable value reads as 0 and turns the check
	    /// off, and an amount equal to the maximum passes. For example AMOUNT 150 with MAXAMOUNT
	    /// 100 fails and sets the error result.
	    /// </summary>
	    protected bool AmountLessThanMaxAmount()
		{

			string amount = "";
			string maxAmount = "";
			AssignValueIfExists(ref amount, "AMOUNT");
			double amountVal;
			double.TryParse(amount, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out amountVal);
			AssignValueIfExists(ref maxAmount, "MAXAMOUNT");
			double maxAmountVal;
			double.TryParse(maxAmount, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out maxAmountVal);
			if (amountVal > 0 && maxAmountVal > 0 &&  amountVal > maxAmountVal)
			{
				SetErrorResults("Amount exceeds maximum allowed amount", null, false, false);
				return false;
			}
		    return true;
		}

        /// <summary>
        /// Returns true in this class; a subclass can check the amount on debit voids.
        /// </summary>
        protected virtual bool CheckForDebitVoidAmount(TransactionTypes tranType)
		{
			return true;
		}

        /// <summary>
        /// An IIAS value that is true, U or V, ignoring case, requires PARTIALAPPROVALSUPPORT to be
        /// present and true; otherwise an error result is set and false is returned.
        /// </summary>
        internal bool IiasTransactionHasPartialApprovalEnabled()
        {
            if (LibraryManager.Parameters.ContainsKey("IIASTRANSACTION"))
            {
                if ((Utility.StringToBool(LibraryManager.Parameters["IIASTRANSACTION"]) ||
                    LibraryManager.Parameters["IIASTRANSACTION"].ToUpper() == "U" ||
                    LibraryManager.Parameters["IIASTRANSACTION"].ToUpper() == "V") &&
                    (!LibraryManager.Parameters.ContainsKey("PARTIALAPPROVALSUPPORT") ||
                    !Utility.StringToBool(LibraryManager.Parameters["PARTIALAPPROVALSUPPORT"])))
                {
                    SetErrorResults("Partial approvals must be enabled for FSA/IIAS transactions.", null, false, false);
                    return false;
                }
                //IIAS spec did not specify enabling cashback support so it seems as though partial approvals should support FSA cashback.  So nothing is disabled relative to cashback support
            }
            return true;
        }

        /// <summary>
        /// Values are parsed with the invariant culture; each check runs only when both values are
        /// positive. When IIASRXAMOUNT is missing, the string still holds the authorized amount,
        /// which already passed the first check, so the second check passes too.
        /// </summary>
        internal bool IiasAmountLessThanTotalAmount()
        {
            //Make sure FSA or Rx amount is less than total amount.
            string iiasAmount = "";
            string amount = "";
            AssignValueIfExists(ref iiasAmount, "IIASAUTHORIZEDAMOUNT");
            double iiasAmountVal;
            double.TryParse(iiasAmount, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out iiasAmountVal);
            AssignValueIfExists(ref amount, "AMOUNT");
            double amountVal;
            double.TryParse(amount, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out amountVal);
            if (iiasAmountVal > 0 && amountVal > 0 && iiasAmountVal > amountVal)
            {
                SetErrorResults("IIAS Approved Amount cannot be greater than total amount", null, false, false);
                return false;
            }

            AssignValueIfExists(ref iiasAmount, "IIASRXAMOUNT");
            double.TryParse(iiasAmount, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out iiasAmountVal);
            if (iiasAmountVal > 0 && amountVal > 0 && iiasAmountVal > amountVal)
            {
                SetErrorResults("IIAS Rx Amount cannot be greater than total amount", null, false, false);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns a label only for contactless entry: phones, tablets and watches give PHONE, key
        /// fobs give KEY_FOB and cards give CARD. Other contactless devices give TRUE. A null card
        /// or other entry methods give an empty string.
        /// </summary>
        protected string GetContactlessType(SecureCardData card)
        {
            if (card == null)
            {
                return "";
            }

            if (card.CardEntryMethod == CardEntryMethods.ProximityReader || card.CardEntryMethod == CardEntryMethods.ProximityReaderMsd)
            {
                switch (card.ContactlessDeviceType)
                {
                    case ContactlessDeviceTypes.MobilePhone:
                    case ContactlessDeviceTypes.Tablet:
                    case ContactlessDeviceTypes.Watch:
                    case ContactlessDeviceTypes.Watch2:
                        {
                            return "PHONE";
                        }
                    case ContactlessDeviceTypes.KeyFob:
                        {
                            return "KEY_FOB";
                        }
                    case ContactlessDeviceTypes.Card:
                        {
                            return "CARD";
                        }
                    default:
                        {
                            return "TRUE";
                        }
                }
            }
            return "";
        }

        /// <summary>
        /// The sequence number is stored per device MID. The debug key takes effect only once,
        /// because it is removed from the parameters after the extra increment.
        /// </summary>
        protected virtual string GetPosSequenceNumber()
        {
            if (LibraryManager.Parameters.ContainsKey("DEBUGINCORRECTPOSSEQUENCENO"))
            {
                //The PosSequenceNumber should be incremented to next # before this parameter is true.  
                //Incrementing it again will throw it off by 1.  Setting it back by 1 will make it correct. 
                XLSettings.IncrementPosSequenceNo(GetDebitMidForDevice());
                LibraryManager.Parameters.Remove("DEBUGINCORRECTPOSSEQUENCENO");
            }
            return XLSettings.GetPosSequenceNo(GetDebitMidForDevice());
        }

        /// <summary>
        /// Stores the token that AutoDebitKeyChangeNeeded compares against; ForceAutoDebitKeyChange
        /// stores an empty token so the next comparison differs.
        /// </summary>
        public virtual void SaveAutoDebitKeyChange(string autoKeyChangeToken)
        {
            XLSettings.SaveSetting("AutoKeyChangeToken", autoKeyChangeToken);
        }

        /// <summary>
        /// Only DEBITSALE and DEBITRETURN, in any case, can need a key change. It is needed when
        /// the stored token differs from the current serial, XWEBID and terminal token, so a change
        /// of device or IDs triggers one. currentAutoKeyChangeToken is set for every type.
        /// </summary>
        public virtual bool AutoDebitKeyChangeNeeded(out string currentAutoKeyChangeToken)
        {
            string transType = "";
            XpressLinkSettings settings = new XpressLinkSettings();
            if (LibraryManager.Parameters.ContainsKey("TRANSACTIONTYPE"))
            {
                transType = LibraryManager.Parameters["TRANSACTIONTYPE"];
            }
            string autoKeyChangeToken = settings.LoadSetting("AutoKeyChangeToken");
            currentAutoKeyChangeToken = GetCurrentAutoKeyChangeToken();
            if (transType.ToUpper() == "DEBITSALE" ||
                transType.ToUpper() == "DEBITRETURN")
            {
                if (GetCurrentAutoKeyChangeToken() == autoKeyChangeToken)
                    return false;

                return true; //Then kick off the key change!!!!!!!!!!!!!!!!
            }
            return false;
        }

        /// <summary>
        /// Builds the token as serial, XWEBID and terminal ID joined by colons, for example
        /// "S1:M1:T1". The serial is trimmed only when the device query succeeds. A null serial
        /// adds nothing to the string, which gives ":M1:T1".
        /// </summary>
        public virtual string GetCurrentAutoKeyChangeToken()
        {
            string merchantId = "";
            string terminalId = "";
            string serialNumber;
            if (Ppd.GetCanadianDebitSerialNo(out serialNumber) == ResponseCodes.Success)
            {
                serialNumber = serialNumber.Trim();
            }
            if (LibraryManager.Parameters.ContainsKey("XWEBID"))
            {
                merchantId = LibraryManager.Parameters["XWEBID"].Trim();
            }
            if (LibraryManager.Parameters.ContainsKey("XWEBTERMINALID"))
            {
                terminalId = LibraryManager.Parameters["XWEBTERMINALID"].Trim();
            }
            //return the combination of token parameters.
            return serialNumber + ":" + merchantId + ":" + terminalId;
        }

        /// <summary>
        /// Nothing changes for an empty code or 898, or for any type other than debit purchase,
        /// refund, void, void-last and key change. For 899 with a returned number, that number is
        /// saved. Every other case increments the stored number by one.
        /// </summary>
        protected void UpdatePosSequenceNumber(TransactionTypes tranType, string bankResponseCode, string responsePosSequencNo)
        {
            //Nothing to do.
            if (string.IsNullOrEmpty(bankResponseCode) || bankResponseCode == "898")
            {
                return;
            }

            //If any one of these tran types is not in play here, then we don't care if the pos sequence number was updated.
            if (tranType != TransactionTypes.DebitPurchase && tranType != TransactionTypes.DebitRefund &&
                tranType != TransactionTypes.DebitVoid && tranType != TransactionTypes.DebitVoidLast &&
                tranType != TransactionTypes.KeyChange)
            {
                return;
            }

            // if we have a response code equal to 899 then the pos sequence number is out of sync with the bank.  Use the one returned!
            if (bankResponseCode == "899" && !string.IsNullOrEmpty(responsePosSequencNo))
            {
                XLSettings.SavePosSequenceNo(responsePosSequencNo, GetDebitMidForDevice());
                return;
            }
            //otherwise, just increment by 1
            XLSettings.IncrementPosSequenceNo(GetDebitMidForDevice());
        }

        /// <summary>
        /// Clearing the stored token makes the next debit sale or return see a changed token and
        /// ask for a key change.
        /// </summary>
        virtual public void ForceAutoDebitKeyChange()
	    {
			SaveAutoDebitKeyChange("");
	    }

	    /// <summary>
	    /// Compares the masked card with the one stored after the last accepted card, and always
	    /// reports DUPLICATECARD as true or false. A prompt appears only for a duplicate when
	    /// checking is enabled, SUPRESSDUPLICATECARDPROMPT is absent and no UI suppression is set.
	    /// </summary>
	    protected InternalTransactionResult CheckForDuplicateCardUse(SecureCardData cardData)
	    {
			if (cardData == null)
			{
				return InternalTransactionResult.Success;
			}

		    string previousCard = XLSettings.LoadSetting("PreviousMaskedCard");
			bool isDuplicateCard = !(string.IsNullOrWhiteSpace(previousCard)) && previousCard == cardData.MaskedCardData.ToString();
			//This flag will be irelevent if it is false;
			LibraryManager.Results.AddResult("DUPLICATECARD" , isDuplicateCard);
			
			InternalTransactionResult proceedWithTransaction = InternalTransactionResult.Success;
		    // A SUPPRESSUI or SUPPRESSUIPROMPTS key counts as set when its value is true or empty.
		    bool supressUIAll = LibraryManager.Parameters.ContainsKey("SUPPRESSUI") && 
                (StringUtilities.StringToBool(LibraryManager.Parameters["SUPPRESSUI"]) ||
                string.IsNullOrEmpty(LibraryManager.Parameters["SUPPRESSUI"]));

            bool supressUIPromptsOnly = LibraryManager.Parameters.ContainsKey("SUPPRESSUIPROMPTS") && 
                (StringUtilities.StringToBool(LibraryManager.Parameters["SUPPRESSUIPROMPTS"]) ||
                string.IsNullOrEmpty(LibraryManager.Parameters["SUPPRESSUIPROMPTS"]));

			if (isDuplicateCard && GetDuplictateCardCheckMode() && 
                !LibraryManager.Parameters.ContainsKey("SUPRESSDUPLICATECARDPROMPT") &&
                !supressUIAll && !supressUIPromptsOnly)
			{	
                var message = "Please verify the card number:  " + cardData.MaskedCardData;
				message += "\n\nProceed?";
				message += "\n\nSelect 'Yes' if the card number is correct or 'No' if the listed card does not match the card that was swiped.  \nNote: This warning appears when a card number from a previous transaction is detected.";
				proceedWithTransaction = CrossPlatformUtilities.Utility.GenerateMessageBox(message, "Card Validation", CrossPlatformMessageBoxIcon.Warning, CrossPlatformMessageBoxButtons.YesNo) == CrossPlatformDialogResults.Yes ? InternalTransactionResult.Success : InternalTransactionResult.Failure;
            }
	        // The stored card is replaced only when the transaction proceeds, so a card the
	        // operator rejected does not become the new comparison value.
	        if (proceedWithTransaction == InternalTransactionResult.Success)
	        {
		        XLSettings.SaveSetting("PreviousMaskedCard", cardData.MaskedCardData.ToString());
	        }
			return proceedWithTransaction;
	    }

        /// <summary>
        /// The comparison is exact and case-sensitive: only the value "Disable" turns checking off.
        /// </summary>
        protected bool GetDuplictateCardCheckMode()
	    {
			//If this setting does not exist then return true to indicate that we want to check for duplicate card use.
		    return SettingsAccess.Settings.Read(@"Software\TelriLin\XpressLink2\\DuplicateCardCheck", SettingScope.User) != "Disable";
	    }

        /// <summary>
        /// Maps the listed reason codes to void reasons; every other code maps to Unknown.
        /// </summary>
        protected XWebVoidReasonCode GetDebitReversalType(string reasonCode)
        {
            switch (reasonCode)
            {
                case "4002":
                    return XWebVoidReasonCode.DebitCardErrorAtTerminalReversal;
                case "4007":
                    return XWebVoidReasonCode.DebitCardMACError;
                case "4013":
                    return XWebVoidReasonCode.DebitCardConcentrator;
                case "4012":
                    return XWebVoidReasonCode.SystemMalfunction;
                case "4000":
                    return XWebVoidReasonCode.DebitPurchaseCustomerCanceled;
                default:
                    return XWebVoidReasonCode.Unknown; //4004, 4019 and 4006 are unspecified
            }
        }

        /// <summary>
        /// A device with no readable MID uses the fixed key NoMidConfigured, so all such devices
        /// share one stored sequence number.
        /// </summary>
        protected virtual string GetDebitMidForDevice()
        {
            string midNumber;
            if (Ppd.GetDeviceMid(out midNumber) != ResponseCodes.Success)
            {
                return "NoMidConfigured";
            }
            return midNumber;
        }

        /// <summary>
        /// Any case of "visa" becomes VISA; other brands pass through unchanged and null stays
        /// null.
        /// </summary>
        protected string MapXWebAccountTypeToXc(string accountType)
        {
            if (accountType == null)
            {
                return null;
            }
            if (accountType.ToUpper() == "VISA")
            {
                return "VISA";
            }
            return accountType;
        }

        /// <summary>
        /// Sends the Finalizing state only when the request carries RCMSESSIONID.
        /// </summary>
        protected void SendFinalize()
        {
            if (LibraryManager.Parameters.ContainsKey("RCMSESSIONID"))
            {
                ITransactionSessionUpdateRequest request =
                    new SessionStatusUpdate(LibraryManager.Parameters["RCMSESSIONID"])
                    {
                        SessionState = TransactionSessionStates.Finalizing
                    };
                ProcessMonitor.SendUpdate(request);
            }
        }

        /// <summary>
        /// If the gateway reports a CA key file version different from the current one, the file is
        /// downloaded and saved, and a load is marked as required. If the versions match, a load is
        /// still marked as required. Download failures are logged and shown unless UI is
        /// suppressed. Either way the load prompt follows when a load is required and UI is not
        /// suppressed.
        /// </summary>
        protected virtual void SetCaKeyFileResults(string output)
        {
            string serverCaKeyFileVersion = XmlResponseUtilities.GetResponseValueByTag(XWebResponseFields.CAKeyVersion, output);
            bool suppressUIprompts = false;
            bool suppressUI = false;

            // These flags change only for TRUE or FALSE values; otherwise they stay false.
            AssignValueIfExists(ref suppressUIprompts, "SUPPRESSUIPROMPTS");
            AssignValueIfExists(ref suppressUI, "SUPPRESSUI");

            if (!string.IsNullOrEmpty(serverCaKeyFileVersion))
            {
                bool downloadError = true;
                //If there's a difference between the current version and server version, do the key update!
                if (serverCaKeyFileVersion != XLCAKeyFile.GetCurrentCaKeyFileVersion())
                {
                    // Unlike AssignBaseFields, this request copies both XWEBAUTHKEY and OTK when
                    // they are present.
                    var transaction = new KeyRetrievalUs(Processor);
                    AssignValueIfExists(ref transaction.CustomUrl, "CLIENT_CUSTOMURL");
                    AssignValueIfExists(ref transaction.ClientTitle, "CLIENTTITLE");
                    AssignValueIfExists(ref transaction.SuppressUi, "SUPPRESSUI");
                    AssignValueIfExists(ref transaction.SuppressUiPrompts, "SUPPRESSUIPROMPTS");
                    AssignValueIfExists(ref transaction.XWebId, "XWEBID");
                    AssignValueIfExists(ref transaction.AuthKey, "XWEBAUTHKEY");
                    AssignValueIfExists(ref transaction.Otk, "OTK");
                    AssignValueIfExists(ref transaction.TerminalId, "XWEBTERMINALID");
                    if (LibraryManager.Parameters.ContainsKey("XWEBINDUSTRY"))
                    {
                        transaction.Industry = GetIndustryValue(LibraryManager.Parameters["XWEBINDUSTRY"]);
                    }
                    transaction.Country = GetCountry();
                    transaction.Currency = GetCurrency();
                    string keyOutput;
                    if (transaction.Process(out keyOutput))
                    {
                        string coeKeyFile = XmlResponseUtilities.GetResponseValueByTag(XWebResponseFields.CAKeyFileContents, keyOutput);
                        // Saving succeeds only with both a version and file contents. It sets the
                        // current version, requires a load, clears the last prompt time and sets
                        // the postpone count to 5.
                        if (XLCAKeyFile.SaveCaKeyCsvData(serverCaKeyFileVersion, coeKeyFile))
                        {
                            XLCAKeyFile.SaveSetting("CaKeyFileVersionCurrent", serverCaKeyFileVersion);
                            XLCAKeyFile.SaveSetting("CAKeyFileLoadRequired", Utility.BoolToString(true));
                            XLCAKeyFile.SaveSetting("LastCaKeyFileLoadPrompt", "");
                            XLCAKeyFile.SaveSetting("CaKeyFileLoadPostponeCount", "5");
                            downloadError = false;
                        }
                    }
                }
                else
                {
                    downloadError = false;
                    XLCAKeyFile.SaveSetting("CAKeyFileLoadRequired", Utility.BoolToString(true));
                }
                if (downloadError)
                {
                    EventLogger.Log.LogError("Error. CA Key File not downloaded");
                    //If we had an error and they don't want us to show UI then just tell them about the error!
                    if (!suppressUIprompts && !suppressUI)
                    {
                        CrossPlatformUtilities.Utility.GenerateMessageBox("Error!  The EMV security file was not downloaded",
                            "TelriLin EMV",
                            CrossPlatformMessageBoxIcon.Warning);
                    }
                }
            }
            //Check the paremters to see if they want to skip the prompting.
            if (Utility.StringToBool(XLCAKeyFile.LoadSetting("CAKeyFileLoadRequired")) &&
                !suppressUIprompts && !suppressUI)
            {
                PromptLoadNewCaKeyFile();
            }
        }

        /// <summary>
        /// A forced update loads the file silently at once. Otherwise UpdateRequestUtilities
        /// decides whether to ask, secure debug mode can skip the prompt through virtual device
        /// settings, and the postpone dialog offers three choices. The last prompt time is recorded
        /// after every dialog.
        /// </summary>
        protected void PromptLoadNewCaKeyFile()
        {
            bool forceUpdate;
            // bool.TryParse ignores case; a missing or invalid setting means no forced update.
            bool.TryParse(XLCAKeyFile.LoadSetting("ForceCaKeyUpdateDuringTransaction"), out forceUpdate);
            if (forceUpdate)
            {
                LoadEmvDeviceConfig(true);
                return;
            }

            if (!UpdateRequestUtilities.UserShouldBePrompted(UpdateType.CaKeyFile))
            {
                return;
            }

            if (Mode.isDebugSecure)
            {
                var virtualDeviceSettings =
                    new VirtualDeviceSettings(new CommonIo());
                if (virtualDeviceSettings.GetCAKeyUpdateSettings())
                {
                    return;
                }
            }

            int postponeCount = UpdateRequestUtilities.PostponeCount(UpdateType.CaKeyFile);
            var postPrompt = new PostponeUpdatePromptModel(postponeCount, UpdateType.CaKeyFile);
            var prompt = UiFactory.ReturnPostponeUpdatePrompt(postPrompt);
            // The dialog runs on its own STA thread, and Join blocks until it closes before its
            // choices are read.
            Thread thread = new Thread(() => { prompt.ShowDialog(); });
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            thread.Join();

            if (prompt.UpdateAfterTransChecked)
            {
                UpdateRequestUtilities.ScheduleUpdate(UpdateType.CaKeyFile, DateTime.Now);
            }
            else if (prompt.UpdateOnDateChecked)
            {
                UpdateRequestUtilities.ScheduleUpdate(UpdateType.CaKeyFile, prompt.UpdateScheduleDateTime);
            }
            else if (prompt.UpdateManuallyChecked)
            {
                // Postponing manually uses up one of the remaining postponements, so 5 becomes 4.
                postponeCount--;
                UpdateRequestUtilities.SetPostponeCount(UpdateType.CaKeyFile, postponeCount);
            }
            UpdateRequestUtilities.SetLastPromptTime(UpdateType.CaKeyFile, DateTime.Now);
        }

        /// <summary>
        /// The device is reset before the EMV configuration is loaded. On success the settings mark
        /// the device version as current and the postpone count as 5. The silent flag suppresses
        /// only the success message; a failure is always shown, and the current time is recorded as
        /// the last prompt.
        /// </summary>
        protected void LoadEmvDeviceConfig(bool silent)
        {
            Ppd.Reset();
            ResponseCodes rc = Ppd.EmvConfigureDevice();
            if (rc == ResponseCodes.Success)
            {
                if (!silent)
                {
                    CrossPlatformUtilities.Utility.GenerateMessageBox("The EMV security file loaded successfully.",
                        "TelriLin EMV",
                        CrossPlatformMessageBoxIcon.Asterisk);
                }
                XLCAKeyFile.SaveSetting("CAKeyFileLoadRequired", Utility.BoolToString(false));
                XLCAKeyFile.SaveSetting("CaKeyFileVersionOnDevice",
                    XLCAKeyFile.GetCurrentCaKeyFileVersion());
                XLCAKeyFile.SaveSetting("CaKeyFileLoadPostponeCount", "5");
                XLCAKeyFile.SaveSetting("ForceCaKeyUpdateDuringTransaction", "False");
            }
            else
            {
                CrossPlatformUtilities.Utility.GenerateMessageBox(
                    "Error!  The EMV security file was not loaded:  " +
                    Ppd.GetResultMessage(rc) + "\n\nPlease contact TelriLin for support.",
                    "TelriLin EMV",
                    CrossPlatformMessageBoxIcon.Warning);
                XLCAKeyFile.SaveSetting("LastCaKeyFileLoadPrompt", DateTime.Now.ToInternalString());
            }
        }

        /// <summary>
        /// Event handler attached during ConsolidatedTransaction. It forwards each device state to
        /// the session, but only when RCMSESSIONID is present.
        /// </summary>
        public void TransactionStateUpdate(TransactionSessionStates state)
        {
            if (LibraryManager.Parameters.ContainsKey("RCMSESSIONID"))
            {
                ITransactionSessionUpdateRequest request =
                    new SessionStatusUpdate(LibraryManager.Parameters["RCMSESSIONID"])
                    {
                        SessionState = state
                    };
                ProcessMonitor.SendUpdate(request);
            }
        }

        /// <summary>
        /// When PROMPTCASHBACK is true, a debit or EBT sale passes the three cashback options and
        /// the limit to the device. The four option and limit keys are read directly. Other
        /// transaction types are left unchanged, and the method always returns Success.
        /// </summary>
        protected InternalTransactionResult HandleCashBackPrompt(TransactionTypes tranType, DeviceParameters parameters)
        {
            if (LibraryManager.Parameters.ContainsKey("PROMPTCASHBACK") &&
                Utility.StringToBool(LibraryManager.Parameters["PROMPTCASHBACK"]))
            {
                if (tranType == TransactionTypes.DebitPurchase ||
                    tranType == TransactionTypes.EbtSale)
                {
                    parameters.CashBackPrompt = true;
                    parameters.CashBackOption1 = LibraryManager.Parameters["CASHBACKOPTION1"];
                    parameters.CashBackOption2 = LibraryManager.Parameters["CASHBACKOPTION2"];
                    parameters.CashBackOption3 = LibraryManager.Parameters["CASHBACKOPTION3"];
                    parameters.CashBackLimit = LibraryManager.Parameters["CASHBACKLIMIT"];
                }
            }
            return InternalTransactionResult.Success;
        }

        protected void HandleCashBackAmount(int cashBackAmount)
        {
            // A cashback chosen on the device is added to AMOUNT only if no CASHBACKAMOUNT is set
            // yet, so one already added by HandleTipAndCashBack is not counted twice. For example
            // AMOUNT 10.00 plus 500 pennies gives 15.00.
            if (cashBackAmount > 0 && !LibraryManager.Parameters.ContainsKey("CASHBACKAMOUNT"))
            {
                string amount = Utility.AddAmounts(LibraryManager.Parameters["AMOUNT"], cashBackAmount);
                LibraryManager.Parameters["CASHBACKAMOUNT"] = StringUtilities.PenniesToAmountString(cashBackAmount);
                LibraryManager.RemoveParameter("AMOUNT");
                LibraryManager.Parameters.Add("AMOUNT", amount);
                LibraryManager.Results.AddResult("CASHBACKAMOUNT", StringUtilities.PenniesToAmountString(cashBackAmount));
            }
            else if (cashBackAmount == 0)
            {
                // A zero cashback removes any earlier CASHBACKAMOUNT result; negative values
                // change nothing.
                LibraryManager.Results.DeleteResult("CASHBACKAMOUNT");
            }
        }

        #endregion
    }
}
