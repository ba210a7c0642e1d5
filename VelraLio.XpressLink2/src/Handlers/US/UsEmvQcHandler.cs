/*
 * Adds the quick-chip path to US EMV handling. A chip card read as quick chip gets its gateway
 * result handled here instead of by the base class: the pad is told to finish as approved or
 * declined, and a signature may be prompted. Other reads fall through to the base handler.
 * AssignBaseFields marks quick-chip EMV transactions and stamps the spec and certification ids.
 * PrepareProcessorResponseData decides whether a follow-up transaction will be sent, and
 * HandleTransactionResult runs that decision before HandleQuickChip and the CA key file results.
 */
using Common.Data.Utilities.DeviceUpdateRequest;
using Common.Utilities.Auxiliary;
using Common.Utilities.CommonInterfaces;
using Common.Utilities.Logging;
using Common.Utilities.Security.Data;
using Common.Utilities.Security.Data.EMV;
using VelraLio.Hardware.PinPad;
using VelraLio.Hardware.PinPad.Devices;
using VelraLio.Hardware.PinPad.Emv;
using VelraLio.Hardware.PinPad.Emv.Us;
using VelraLio.Hardware.PinPad.Helper;
using VelraLio.Transactions.Helper;
using VelraLio.Transactions.XWeb.Common;
using VelraLio.Transactions.XWeb.US;
using VelraLio.XpressLink2.Helper;
using VelraLio.XpressLink2.Interfaces;
using VelraLio.XpressLink2.Properties;
using VelraLio.XpressLink2.UI.Interfaces;
using static VelraLio.Hardware.PinPad.Helper.MessageUtilities;

namespace VelraLio.XpressLink2.Handlers.US
{
    /// <summary>
    /// This pertains to the QC Recommendation, so that merchant need not insert card and wait for Online Auth to send sig over.
    /// </summary>
    internal class UsEmvQcHandler : UsEmvHandler
    {
        public UsEmvQcHandler(IUiFactory uiFactory, IPinPadDevice2 pinPadInterface,
            IProcessor processor, IProcessHelper processHelper,
            IDeviceUpdateAppStarter deviceUpdateAppStarter,
            IUpdateRequestUtilities updateRequestUtilities, IProcessMonitor processMonitor)
            : base(uiFactory, pinPadInterface, processor, processHelper, deviceUpdateAppStarter, updateRequestUtilities, processMonitor)
        {
        }

        /// <summary>
        /// Lets the base fill the response first, then overrides SendFollowupTransaction. A
        /// contactless debit sale forces it on. Quick chip, any entry other than chip reader, or a
        /// credit return turns it off. Anything else turns it on, including null card data on a
        /// non-return transaction.
        /// </summary>
        protected override void PrepareProcessorResponseData(TransactionBase tran, string gatewayResponseXml, UsEmvCardData cardData, ref UsEmvProcessorResponse pr)
        {
            base.PrepareProcessorResponseData(tran, gatewayResponseXml, cardData, ref pr);

            if (cardData != null && cardData.CardEntryMethod == CardEntryMethods.ProximityReader && tran is DebitSaleEmvUs)
            {
                //This is to handle the scenario where the Debit card is physical when credential on file at the same time.
                tran.SendFollowupTransaction = true;
            }
            else if ((cardData != null && cardData.RanAsQuickChip) || ((cardData != null && cardData.CardEntryMethod != CardEntryMethods.ChipReader) || tran is CreditReturnEmv))
            {
                tran.SendFollowupTransaction = false;
            }
            else
            {
                tran.SendFollowupTransaction = true;
            }
        }

        /// <summary>
        /// A base failure is returned unchanged, so the quick-chip flag and version stamps below
        /// are applied only after base fields succeed.
        /// </summary>
        protected override InternalTransactionResult AssignBaseFields(TransactionBase tran, SecureCardData cardData)
        {
            InternalTransactionResult res = base.AssignBaseFields(tran, cardData);
            if (res != InternalTransactionResult.Success)
            {
                return res;
            }

            // QuickChip is set on the EMV data only when the card was read by the chip reader and
            // the read ran as quick chip.
            if (tran is IEmvTransaction && cardData != null && cardData.CardEntryMethod == CardEntryMethods.ChipReader && (cardData as UsEmvCardData).RanAsQuickChip)
            {
                (tran as IEmvTransaction).EmvData.QuickChip = true;
            }

            // These assignments come after the base call, so they replace any spec or
            // certification values the base set.
            tran.SpecVersion = "XWeb3.10";
            tran.CertificationId = "XL2.RBA.1C.4";

            return InternalTransactionResult.Success;
        }

        /// <summary>
        /// Only UsEmvCardData read by the chip reader with RanAsQuickChip set takes the quick-chip
        /// path. Every other case goes through the base handler.
        /// </summary>
        protected override InternalTransactionResult HandleTransactionResult(TransactionBase tran, string output, SecureCardData cardData)
        {
            if (!(cardData is UsEmvCardData) || cardData.CardEntryMethod != CardEntryMethods.ChipReader
                || (cardData as UsEmvCardData).RanAsQuickChip == false)
            {
                return base.HandleTransactionResult(tran, output, cardData);
            }

            var uscardData = (UsEmvCardData)cardData;
            var pr = new UsEmvProcessorResponse();
            // The response is prepared first so that SendFollowupTransaction is decided before the
            // pad is finished.
            PrepareProcessorResponseData(tran, output, uscardData, ref pr);
            HandleQuickChip(tran, output, pr, uscardData);
            SetCaKeyFileResults(output);
            // This path returns Success whatever the gateway said; failures are recorded in the
            // results by SetCommonResults or SetErrorResults instead.
            return InternalTransactionResult.Success;
        }

        internal void HandleQuickChip(TransactionBase tran, string output, UsEmvProcessorResponse pr, UsEmvCardData cardData)
        {
            string resultCode = XmlResponseUtilities.GetResponseValueByTag(XWebResponseFields.resultCode, output);
            // && binds tighter than ||, so this reads as (chip entry and an EMV transaction whose
            // EmvData has QuickChip) or (a non-EMV CreditAuthUs).
            if (cardData.CardEntryMethod == CardEntryMethods.ChipReader && tran is IEmvTransaction && (tran as IEmvTransaction).EmvData != null && (tran as IEmvTransaction).EmvData.QuickChip || !(tran is IEmvTransaction) && tran is CreditAuthUs)
            {
                // The third argument is true only for chip entry.
                SetCommonResults(output, cardData, cardData.CardEntryMethod == CardEntryMethods.ChipReader, false);
                if (tran.TransactionSuccessful(resultCode))
                {
                    PerformanceLogger.Logger.LogTimeStamp(TimingTags.ApprovedBeforeQuickChipFinish);

                    // The pause runs only when the pad accepts the finish command, leaving the
                    // approved message up for 1500 ms; the declined branch waits 3000 ms.
                    if (Ppd.QuickChipFinishTransaction(Messages.Approved) == ResponseCodes.Success)
                    {
                        ProcessHelper.ThreadSleep(1500);
                    }

                    PerformanceLogger.Logger.LogTimeStamp(TimingTags.ApprovedAfterQuickChipFinish);

                    if (ShouldPromptForSignature())
                    {
                        PromptTransactionSignature(output);
                    }
                }
                else
                {
                    if (Ppd.QuickChipFinishTransaction(Messages.Declined) == ResponseCodes.Success)
                    {
                        ProcessHelper.ThreadSleep(3000);
                    }
                }

                // An empty or missing result code means the response carried no result; error
                // results are set after the pad has already been finished.
                if (string.IsNullOrEmpty(resultCode))
                {
                    SetErrorResults(output, cardData, true, true);
                }
            }
        }
    }
}
