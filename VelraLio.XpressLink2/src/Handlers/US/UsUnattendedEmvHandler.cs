/*
 * Adapts US EMV handling to an unattended terminal with no user at the pad. Construction turns on
 * the library's UI suppression parameters. Every transaction is then marked as a CAT,
 * non-PIN-capable request with UI and prompts suppressed. Only credit and alias transaction types
 * are accepted. Device interaction sets contactless mode per type and forces the EMV start command
 * itself. GetTransaction picks EMV or plain transaction classes by card entry method. After CA key
 * file results are set, a CA key file update may be scheduled at the pad's requested time window.
 */
using System;
using Common.Data.Utilities.DeviceUpdateRequest;
using Common.Utilities.Auxiliary;
using Common.Utilities.CommonInterfaces;
using Common.Utilities.Security.Data;
using Common.Utilities.Security.Data.EMV;
using Common.Utilities.Utilities;
using VelraLio.Hardware.PinPad;
using VelraLio.Hardware.PinPad.Devices;
using VelraLio.Hardware.PinPad.Emv;
using VelraLio.Hardware.PinPad.Emv.Us;
using VelraLio.Hardware.PinPad.Helper;
using VelraLio.Transactions;
using VelraLio.XpressLink2.Helper;
using VelraLio.XpressLink2.Interfaces;
using VelraLio.XpressLink2.UI.Interfaces;
using TimingTags = Common.Utilities.Logging.TimingTags;
using TransactionBase = VelraLio.Transactions.XWeb.Common.TransactionBase;
using XWeb = VelraLio.Transactions.XWeb.US;
using XWebCommon = VelraLio.Transactions.XWeb.Common;
using Utility = VelraLio.XpressLink2.Helper.Utility;

namespace VelraLio.XpressLink2.Handlers.US
{
    internal class UsUnattendedEmvHandler : UsEmvHandler
    {
        /// <summary>
        /// Used to compute the next update start time in SetCaKeyFileResults; protected so a
        /// subclass can replace it.
        /// </summary>
        protected IDateTimeUtilities _dateTimeUtilities;

        public UsUnattendedEmvHandler(IUiFactory uiFactory, IPinPadDevice2 pinPadInterface,
            IProcessor processor, global::Common.Utilities.CommonInterfaces.IProcessHelper processHelper,
            IDeviceUpdateAppStarter deviceUpdateAppStarter,
            IUpdateRequestUtilities updateRequestUtilities, IProcessMonitor processMonitor)
            : base(uiFactory, pinPadInterface, processor, processHelper, deviceUpdateAppStarter, updateRequestUtilities, processMonitor)
        {
            // A concrete instance is created here rather than passed in.
            _dateTimeUtilities = new DateTimeUtilities();

            // These are set on the LibraryManager during construction, so they are in place before
            // any transaction runs.
            LibraryManager.AddOrSetParameter("SUPPRESSUI", "TRUE");
            LibraryManager.AddOrSetParameter("SUPPRESSUIPROMPTS", "TRUE");
        }

        /// <summary>
        /// The suppression flags are set before the base call. PosType, PinCapable and SpecVersion
        /// are set after it, so they override base values. All are applied even when the base
        /// result is a failure, which is still returned.
        /// </summary>
        protected override InternalTransactionResult AssignBaseFields(TransactionBase tran, SecureCardData cardData)
        {
            //XWeb Fields to be set if PosType is CAT. Common to ALL Transactions.
            tran.SuppressUi = true;
            tran.SuppressUiPrompts = true;

            InternalTransactionResult res = base.AssignBaseFields(tran, cardData);

            //Support accounts that accept CAT transactions
            tran.PosType = "CAT";
            tran.PinCapable = false;
            tran.SpecVersion = "XWeb3.9";

            return res;
        }

        /// <summary>
        /// The public key is not used; this always succeeds with a fresh, empty UsEmvParameters.
        /// </summary>
        protected override bool GetDeviceSpecificParameters(string publicKey, out DeviceParameters parameters)
        {
            parameters = new UsEmvParameters();
            return true;
        }

        /// <summary>
        /// Acts as a whitelist. Any other type is reported to the results and the event log and
        /// fails without reaching the base.
        /// </summary>
        public override InternalTransactionResult ConsolidatedTransaction(TransactionTypes tranType)
        {
            switch (tranType)
            {
                case TransactionTypes.Sale:
                case TransactionTypes.CreditRefund:
                case TransactionTypes.CreditAuth:
                case TransactionTypes.CreditUpdate:
                case TransactionTypes.CreditOfflineCapture:
                case TransactionTypes.CreditOnlineCapture:
                case TransactionTypes.AliasCreateTransaction:
                case TransactionTypes.AliasDeleteTransaction:
                case TransactionTypes.AliasUpdateTransaction:
                case TransactionTypes.AliasLookupTransaction:

                    break;
                default:
                    LibraryManager.Results.ReportFailure("Transaction Type Not Supported For Unattended Device", "Function");
                    EventLogger.Log.LogStatus("Transaction Type Not Supported For Unattended Device");
                    return InternalTransactionResult.Failure;
            }
            return base.ConsolidatedTransaction(tranType);
        }

        /// <summary>
        /// A null card gets the RBA 3C id. Card data that is not EmvCardData, or an EMV card from
        /// any device other than RBA3500, logs an error and falls back to the generic id.
        /// </summary>
        protected override string GetEmvCertificationId(SecureCardData card)
        {
            if (card == null)
                return "XL2.RBA.3C.1";
            if (!(card is EmvCardData))
            {
                EventLogger.Log.LogError("Error in application - Inavlid Card Data Object");
                return "XL2V1.0";
            }

            EmvCertifiedDevices device = (card as EmvCardData).EmvCertifiedDevice;
            if (device == EmvCertifiedDevices.RBA3500)
                return "XL2.RBA.3C.1";

            EventLogger.Log.LogError("Error in Device Configuration - Inavlid Cert ID");
            return "XL2V1.0";
        }

        /// <summary>
        /// Parameters of another type fail with null card data before the pad is touched.
        /// </summary>
        protected override ResponseCodes StartDeviceInteraction(DeviceParameters parameters, out SecureCardData cardData)
        {
            if (!(parameters is UsEmvParameters))
            {
                cardData = null;
                return ResponseCodes.Failure;
            }

            Ppd.SuppressStatusUi = true;
            Ppd.SuppressUiPrompts = true;
            // Alias create and update run with contactless disabled through the base flow, without
            // any amount update.
            if (parameters.TransactionType == TransactionTypes.AliasCreateTransaction || parameters.TransactionType == TransactionTypes.AliasUpdateTransaction)
            {
                Ppd.ContactlessMode = ContactlessMode.Disable;
                return base.StartDeviceInteraction(parameters, out cardData);
            }
            else
            {
                // All other types enable EMV contactless and push amounts to the pad first. A
                // failed amount update is returned as-is.
                Ppd.ContactlessMode = ContactlessMode.EMVContactless;
                var amountSetResult = UpdateAmounts(parameters);
                if (amountSetResult != ResponseCodes.Success)
                {
                    cardData = null;
                    return amountSetResult;
                }

                //Because there is no user interaction with this device
                //it may not start the QC transaction upon TransactionStart command from the pad. So it has to be forced by api
                //which automatically manages Pad UI a quick chip if needed.
                EmvCardData cd;
                // The pad returns EmvCardData, which is then widened to the SecureCardData out
                // parameter.
                var responseCode = Ppd.EmvStartTransaction((UsEmvParameters)parameters, out cd);
                cardData = cd;
                return responseCode;
            }
        }


        /// <summary>
        /// A transaction counts as EMV when the card was read by chip or contactless reader; null
        /// card data selects the plain classes. Alias types ignore the EMV flag. Any type outside
        /// the list returns Failure with a null transaction.
        /// </summary>
        protected override InternalTransactionResult GetTransaction(TransactionTypes tranType, SecureCardData cardData, out TransactionBase tran)
        {
            bool emv = cardData != null && (cardData.CardEntryMethod == CardEntryMethods.ChipReader
                || cardData.CardEntryMethod == CardEntryMethods.ProximityReader);

            switch (tranType)
            {
                case TransactionTypes.CreditRefund:
                    tran = emv ? (TransactionBase)new XWeb.CreditReturnEmvUs(Processor) : new XWeb.CreditReturnUs(Processor);
                    break;
                case TransactionTypes.Sale:
                    tran = emv ? (TransactionBase)new XWeb.CreditSaleEmvUs(Processor) : new XWeb.CreditSaleUs(Processor);
                    break;
                case TransactionTypes.CreditAuth:
                    tran = emv ? (TransactionBase)new XWeb.CreditAuthEmvUs(Processor) : new XWeb.CreditAuthUs(Processor);
                    break;
                case TransactionTypes.CreditUpdate:
                    tran = emv ? (TransactionBase)new XWeb.CreditUpdateEmvUs(Processor) : new XWeb.CreditUpdateUs(Processor);
                    break;
                case TransactionTypes.CreditOfflineCapture:
                    tran = emv ? (TransactionBase)new XWeb.CreditOfflineCaptureEmvUs(Processor) : new XWeb.CreditOfflineCaptureUs(Processor);
                    break;
                case TransactionTypes.CreditOnlineCapture:
                    tran = emv ? (TransactionBase)new XWeb.CreditOnlineCaptureEmvUs(Processor) : new XWeb.CreditOnlineCaptureUs(Processor);
                    break;
                case TransactionTypes.AliasCreateTransaction:
                    tran = new XWeb.AliasCreate(Processor);
                    break;
                case TransactionTypes.AliasDeleteTransaction:
                    tran = new XWebCommon.AliasDelete(Processor);
                    break;
                case TransactionTypes.AliasUpdateTransaction:
                    tran = new XWebCommon.AliasUpdate(Processor);
                    break;
                case TransactionTypes.AliasLookupTransaction:
                    tran = new XWebCommon.AliasLookup(Processor);
                    break;
                default:
                    tran = null;
                    return InternalTransactionResult.Failure;
            }

            return InternalTransactionResult.Success;
        }

        /// <summary>
        /// After the base results, scheduling happens only when the CAKeyFileLoadRequired setting
        /// is true and the pad returns its update window. If the window query fails, no update is
        /// scheduled and nothing is reported.
        /// </summary>
        protected override void SetCaKeyFileResults(string output)
        {
            base.SetCaKeyFileResults(output);

            DateTime requestedTime;
            if (Utility.StringToBool(XLCAKeyFile.LoadSetting("CAKeyFileLoadRequired")))
            {
                if (Ppd.GetScheduledUpdateTimeWindow(out requestedTime) == ResponseCodes.Success)
                {
                    //Set the next update reoccurence, unattended Api app should schedule the reoccurrence every day by the start of update time window.
                    DateTime scheduledUpdateStartTime = _dateTimeUtilities.GetNextTimeForUpdate(requestedTime);
                    UpdateRequestUtilities.ScheduleUpdate(UpdateType.CaKeyFile, scheduledUpdateStartTime);
                }
            }
        }
    }
}
