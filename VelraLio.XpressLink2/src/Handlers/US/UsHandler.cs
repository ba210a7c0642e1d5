using Common.Data.Utilities.DeviceUpdateRequest;
using Common.Utilities.Auxiliary;
using Common.Utilities.CommonInterfaces;
using Common.Utilities.Logging;
using Common.Utilities.Security.Data;
using Common.Utilities.Security.Data.EMV;
using Common.Utilities.Utilities;
using VelraLio.Hardware.PinPad;
using VelraLio.Hardware.PinPad.Devices;
using VelraLio.Hardware.PinPad.Emv;
using VelraLio.Hardware.PinPad.Emv.Us;
using VelraLio.Hardware.PinPad.Helper;
using VelraLio.Transactions.Helper;
using VelraLio.Transactions.XWeb.Common;
using VelraLio.Transactions.XWeb.US;
using VelraLio.XpressLink2.Handlers.Common;
using VelraLio.XpressLink2.Helper;
using VelraLio.XpressLink2.Interfaces;
using VelraLio.XpressLink2.UI.Interfaces;
using VelraLio.Transactions.XWeb.GatewayHealthCheck;
using VelraLio.Transactions.XWeb.OfflineHealthAudit;
using static VelraLio.Hardware.PinPad.Helper.MessageUtilities;
using Utility = VelraLio.XpressLink2.Helper.Utility;

namespace VelraLio.XpressLink2.Handlers.US
{
    /// <summary>
    /// Specializes the base handler for US gateway transactions. It maps request types to US
    /// transaction classes and fills US debit and EBT fields from LibraryManager.Parameters. It
    /// drives the PIN pad through selection, amount, tip, cashback, card read and PIN prompts.
    /// After the gateway replies, it shows the outcome on the pad and may send an internal
    /// follow-up update or void.
    /// </summary>
    internal class UsHandler : BaseHandler
    {
        /// <summary>
        /// Upper bound on passes through the card-read loop in StartDeviceInteraction. A read that
        /// ends in anything other than Success, Cancelled or MSDRead is retried until this many
        /// attempts are used, so with 2 the customer gets exactly one retry.
        /// </summary>
        private const int NumberOfCardReadAttempts = 2;

        /// <summary>
        /// Keeps no state of its own. Every dependency goes to BaseHandler, whose members (Ppd,
        /// Processor, ProcessHelper) the overrides below use.
        /// </summary>
        public UsHandler(IUiFactory uiFactory, IPinPadDevice2 pinPadInterface, IProcessor processor, IProcessHelper processHelper,
                        IDeviceUpdateAppStarter deviceUpdateAppStarter, IUpdateRequestUtilities updateRequestUtilities,
                        IProcessMonitor processMonitor)
            : base(uiFactory, pinPadInterface, processor, processHelper, deviceUpdateAppStarter, updateRequestUtilities, processMonitor)
        {
        }

        /// <summary>
        /// Runs the base assignment first and stops on its failure, then adds fields that only US
        /// debit and EBT transactions carry, read from the request parameters. Only a debit
        /// reversal lacking REVERSALCODE or TRANSACTIONID makes this return Failure; every other
        /// path past the base call returns Success.
        /// </summary>
        protected override InternalTransactionResult AssignTranSpecificFields(TransactionBase tran, SecureCardData cardData)
        {
            InternalTransactionResult res = base.AssignTranSpecificFields(tran, cardData);
            if (res != InternalTransactionResult.Success)
            {
                return res;
            }

            // A transaction that is neither a US debit nor a US EBT transaction needs nothing
            // beyond the base fields.
            if (!(tran is IUsDebitTransaction) && !(tran is IUsEbtTransaction))
            {
                return InternalTransactionResult.Success;
            }

            if (tran is DebitSaleUs)
            {
                // Tip and cashback are optional, and AssignValueIfExists leaves a field unchanged
                // when its key is absent. A debit sale returns here, skipping the reversal and EBT
                // checks below.
                AssignValueIfExists(ref (tran as DebitSaleUs).GratuityAmount, "TIP");
                AssignValueIfExists(ref (tran as DebitSaleUs).CashBackAmount, "CASHBACKAMOUNT");
                return InternalTransactionResult.Success;
            }

            if (tran is DebitReversalUs)
            {
                // The reversal reason is mandatory. GetDebitReversalType converts the request
                // string into the reason code stored on the reversal.
                if (LibraryManager.Parameters.ContainsKey("REVERSALCODE"))
                {
                    (tran as DebitReversalUs).ReasonCode = GetDebitReversalType(LibraryManager.Parameters["REVERSALCODE"]);
                }
                else
                {
                    LibraryManager.Results.ReportDataValidationError("Missing Reversal Code");
                    return InternalTransactionResult.Failure;
                }

                // TRANSACTIONID is only checked for presence here and is not copied onto the
                // transaction by this method.
                if (!LibraryManager.Parameters.ContainsKey("TRANSACTIONID"))
                {
                    LibraryManager.Results.ReportDataValidationError("Missing Transaction ID");
                    return InternalTransactionResult.Failure;
                }
            }

            if (tran is EbtSaleUs)
            {
                AssignValueIfExists(ref (tran as EbtSaleUs).CashBackAmount, "CASHBACKAMOUNT");
                // EBT type defaults to FoodStamp. A missing key, or any value other than exactly
                // FOODSTAMP or CASHBENEFIT, gives FoodStamp; the comparison is case-sensitive, so
                // "cashbenefit" in lower case also becomes FoodStamp.
                if (LibraryManager.Parameters.ContainsKey("EBTTYPE"))
                {
                    if (LibraryManager.Parameters["EBTTYPE"] == "FOODSTAMP")
                    {
                        (tran as EbtSaleUs).EbtType = XWebEbtType.FoodStamp;
                    }
                    else if (LibraryManager.Parameters["EBTTYPE"] == "CASHBENEFIT")
                    {
                        (tran as EbtSaleUs).EbtType = XWebEbtType.CashBenefit;
                    }
                    else
                    {
                        (tran as EbtSaleUs).EbtType = XWebEbtType.FoodStamp;
                    }
                }
                else
                {
                    (tran as EbtSaleUs).EbtType = XWebEbtType.FoodStamp;
                }
            }

            // Uses the same EBTTYPE mapping and FoodStamp default as EBT sales, but EBT returns
            // take no cashback amount.
            if (tran is EbtReturnUs)
            {
                if (LibraryManager.Parameters.ContainsKey("EBTTYPE"))
                {
                    if (LibraryManager.Parameters["EBTTYPE"] == "FOODSTAMP")
                    {
                        (tran as EbtReturnUs).EbtType = XWebEbtType.FoodStamp;
                    }
                    else if (LibraryManager.Parameters["EBTTYPE"] == "CASHBENEFIT")
                    {
                        (tran as EbtReturnUs).EbtType = XWebEbtType.CashBenefit;
                    }
                    else
                    {
                        (tran as EbtReturnUs).EbtType = XWebEbtType.FoodStamp;
                    }
                }
                else
                {
                    (tran as EbtReturnUs).EbtType = XWebEbtType.FoodStamp;
                }
            }

            // A voucher clear carries the approval code and voucher serial number when the request
            // supplies them; if they are absent, the fields keep their prior values.
            if (tran is EbtVoucherClearUs)
            {
                AssignValueIfExists(ref (tran as EbtVoucherClearUs).AuthApprovalCode, "APPROVALCODE");
                AssignValueIfExists(ref (tran as EbtVoucherClearUs).VoucherSerialNumber, "VOUCHERSERIALNUMBER");
            }

            return InternalTransactionResult.Success;
        }

        /// <summary>
        /// After the base card fields, sets US options on every card-based transaction: partial
        /// approvals, contactless type and contactless capability. It then copies PIN data from a
        /// US EMV card read onto debit or EBT transactions.
        /// </summary>
        protected internal override InternalTransactionResult AssignCardBasedFields(CardBasedTransaction tran, SecureCardData cardData)
        {
            InternalTransactionResult res = base.AssignCardBasedFields(tran, cardData);
            if (res != InternalTransactionResult.Success)
            {
                return res;
            }

            // Partial approvals are enabled only when PARTIALAPPROVALSUPPORT is present and
            // Utility.StringToBool reads it as true. An absent or false value disables them
            // explicitly rather than leaving a default.
            if (LibraryManager.Parameters.ContainsKey("PARTIALAPPROVALSUPPORT") &&
                Utility.StringToBool(LibraryManager.Parameters["PARTIALAPPROVALSUPPORT"]))
            {
                tran.PartialApprovals = XWebEnablePartialApprovals.Enable;
            }
            else
            {
                tran.PartialApprovals = XWebEnablePartialApprovals.Disable;
            }

            tran.ContactlessType = GetContactlessType(cardData);

            // ContactlessCapabilities is set only when the pad reports the feature; otherwise the
            // field keeps whatever value the transaction already holds.
            bool hasContactless;
            Ppd.SupportsFeature(Features.ContactlessSupported, out hasContactless);
            if (hasContactless)
            {
                tran.ContactlessCapabilities = "TRUE";
            }

            // Because && binds tighter than ||, this returns early when the transaction is neither
            // debit nor EBT, or when the card data is not a UsEmvCardData. The cast just below
            // relies on that second check.
            if (!(tran is DebitCardBasedTransactionUs) && !(tran is EbtCardBasedTransactionUs) || !(cardData is UsEmvCardData))
            {
                return InternalTransactionResult.Success;
            }

            var usCard = (UsEmvCardData)cardData;

            if (tran is DebitCardBasedTransactionUs)
            {
                // The pad's PIN block is copied only when the debit data does not already hold EMV
                // PIN data, so a PIN captured during EMV processing is not overwritten. The
                // contactless CVM flags are copied alongside it, and only for debit.
                if (!(tran as DebitCardBasedTransactionUs).UsDebitData.IsEmvPinData)
                {
                    (tran as DebitCardBasedTransactionUs).UsDebitData.PinDataBlock = usCard.PinBlock;
                    (tran as DebitCardBasedTransactionUs).UsDebitData.ClessMobileCVMPerformed = usCard.ClessMobileCVMPerformed;
                    (tran as DebitCardBasedTransactionUs).UsDebitData.ClessOnlinePinCvmFlag = usCard.ClessOnlinePinCvmFlag;
                }
            }
            else
            {
                // EBT takes only the PIN block, under the same rule that existing EMV PIN data is
                // kept.
                if (!(tran as EbtCardBasedTransactionUs).UsEbtData.IsEmvPinData)
                {
                    (tran as EbtCardBasedTransactionUs).UsEbtData.PinDataBlock = usCard.PinBlock;
                }
            }

            return InternalTransactionResult.Success;
        }

        /// <summary>
        /// Adds no US-specific preparation, so the result always equals the base result.
        /// </summary>
        protected override bool PrepareForTransaction(TransactionTypes tranType, DeviceParameters parameters)
        {
            if (!base.PrepareForTransaction(tranType, parameters))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Ignores the public key argument and always returns fresh UsEmvParameters with true.
        /// StartDeviceInteraction later relies on this type when it passes the parameters to the
        /// cashback prompt.
        /// </summary>
        protected override bool GetDeviceSpecificParameters(string publicKey, out DeviceParameters parameters)
        {
            parameters = new UsEmvParameters();
            return true;
        }

        /// <summary>
        /// Drives the pad for one transaction in a fixed order: credit or debit selection, amount
        /// update, then tip or amount confirmation, then cashback. After that come up to
        /// NumberOfCardReadAttempts card reads, a manual-entry fallback, and a PIN prompt for
        /// eligible debit and EBT cards. cardData is null only on returns before the encryption-key
        /// check; after that it is a UsEmvCardData that the pad calls replace.
        /// </summary>
        protected override ResponseCodes StartDeviceInteraction(DeviceParameters parameters, out SecureCardData cardData)
        {
            string amount = string.Empty;

            // AMOUNT is read here and again after UpdateAmounts. If the key is missing both times,
            // amount stays empty and the tip and confirmation prompts are skipped.
            AssignValueIfExists(ref amount, "AMOUNT");

            bool tipSupport;
            int tip = 0;

            // Device capabilities are queried once up front. The tip, confirm-amount and
            // embedded-amount flags decide which prompts run further down.
            Ppd.SupportsFeature(Features.PromptTip, out tipSupport);

            bool hasAutoConfirmAmount;
            bool hasEmbeddedAmount;
            Ppd.SupportsFeature(Features.ConfirmAmount, out hasAutoConfirmAmount);
            Ppd.SupportsFeature(Features.EmbeddedAmount, out hasEmbeddedAmount);

            Ppd.SuppressIdlePrompt = true;

            CardTypes cardType;
            // PromptSaleCreditOrDebit takes the parameters by ref and may replace them. The
            // transaction type it leaves in them drives every later type check in this method.
            ResponseCodes response = PromptSaleCreditOrDebit(ref parameters, out cardType);
            if (response != ResponseCodes.Success)
            {
                cardData = null;
                return response;
            }

            response = UpdateAmounts(parameters);
            if (response != ResponseCodes.Success)
            {
                cardData = null;
                return response;
            }

            // Read again after selection and amount update. A present key overwrites the earlier
            // value, and an absent key leaves the earlier value in place.
            AssignValueIfExists(ref amount, "AMOUNT");

            // Creating card data needs the encryption key, so a missing key fails with
            // CardReadError before any card prompt.
            if (parameters.PublicEncryptionKey == null)
            {
                cardData = null;
                return ResponseCodes.CardReadError;
            }

            cardData = new UsEmvCardData(parameters.PublicEncryptionKey);

            // US PIN debit voids are refused before any card prompt. They are reported as a
            // function failure and returned as CardReadError, with cardData already created.
            if (TransactionUtilities.IsVoidTransaction(parameters.TransactionType))
            {
                if (TransactionUtilities.IsDebitTransaction(parameters.TransactionType))
                {
                    LibraryManager.Results.ReportFailure("US PIN Debit Void Not supported", "Function");
                    return ResponseCodes.CardReadError;
                }
            }

            // Debit force sale and force return are refused the same way as debit voids.
            if ((parameters.TransactionType == TransactionTypes.UsDebitForceSale) || (parameters.TransactionType == TransactionTypes.UsDebitForceReturn))
            {
                LibraryManager.Results.ReportFailure("US PIN Debit Correction Not supported", "Function");
                return ResponseCodes.CardReadError;
            }

            // Tip prompting applies only to purchases, so every other type has TipSupport cleared
            // on the parameters.
            if (!TransactionUtilities.IsPurchaseTransaction(parameters.TransactionType))
            {
                parameters.TipSupport = false;
            }

            // Tip takes priority over confirmation. Amount confirmation runs only when tipping is
            // off, the device can confirm amounts, and the device does not show the amount itself
            // during the card read.
            if (!string.IsNullOrEmpty(amount))
            {
                if ((parameters.TipSupport) && (tipSupport))
                {
                    response = Ppd.PromptTipEx(cardData.PreferredLanguage, amount, out tip);
                    if (response == ResponseCodes.Success)
                    {
                        // The tip is added to the running amount string, so the later read and PIN
                        // prompts receive the total including the tip. A failed tip prompt ends
                        // the interaction with that code.
                        amount = Utility.AddAmounts(amount, tip);
                    }
                    else
                    {
                        return response;
                    }
                }
                else if ((hasAutoConfirmAmount) && (!hasEmbeddedAmount))
                {
                    var isCorrect = false;
                    // Confirmation checks parameters.Amount, not the local amount string. If the
                    // customer rejects the amount, the transaction is Cancelled.
                    response = Ppd.ConfirmAmount(cardData.PreferredLanguage, parameters.TransactionType, parameters.Amount, out isCorrect);
                    if (response == ResponseCodes.Success)
                    {
                        if (!isCorrect)
                        {
                            return ResponseCodes.Cancelled;
                        }
                    }
                    else
                    {
                        return response;
                    }
                }
            }

            response = ResponseCodes.CardReadError;

            bool isRetTran = TransactionUtilities.IsReturnTransaction(parameters.TransactionType);

            bool isDebit = TransactionUtilities.IsDebitTransaction(parameters.TransactionType);

            // Cashback, when enabled for this transaction, is added to the running amount and
            // handed to HandleCashBackAmount. Any prompt failure returns that code before the card
            // read.
            if (parameters.CashBackPrompt)
            {
                int cashbackAmount = 0;

                response = Ppd.PromptCashback(cardData.PreferredLanguage, parameters as UsEmvParameters,
                    out cashbackAmount);
                if (response == ResponseCodes.Success)
                {
                    amount = Utility.AddAmounts(amount, cashbackAmount);
                    HandleCashBackAmount(cashbackAmount);
                }
                else
                {
                    return response;
                }
            }

            // The loop always runs at least once, so response is set by a card prompt. If every
            // attempt fails, the last attempt's code remains; for example, a failed read followed
            // by a good read gives Success on attempt 2, and two failed reads leave the second
            // failure code.
            for (int readAttemptNum = 1; readAttemptNum <= NumberOfCardReadAttempts; readAttemptNum++)
            {
                if (hasEmbeddedAmount)
                {
                    // Devices with an embedded amount get the total in pennies, plus the return
                    // flag and transaction type, for display during the read. cardData is replaced
                    // by the pad's output on every attempt.
                    response = Ppd.PromptSecureCardSwipeWithAmount(cardData, out cardData, StringUtilities.StringAmountToPennies(amount), isRetTran, parameters.TransactionType);
                }
                else
                {
                    response = Ppd.PromptSecureCardSwipe(cardData, out cardData);
                }

                // Success, Cancelled and MSDRead fall through to the break after the switch and
                // end the loop; any other code continues to the next attempt.
                switch (response)
                {
                    case ResponseCodes.Success:
                    case ResponseCodes.Cancelled:
                    case ResponseCodes.MSDRead:
                        break;
                    default:
                        continue;
                }

                break;
            }

            // Debit transactions stop on any read result other than Success. They therefore never
            // reach the manual-entry fallbacks below.
            if (isDebit && (response != ResponseCodes.Success))
            {
                return response;
            }

            SendFinalize();

            // Credit transactions fall back to manual entry after a cancel or a read error. Alias
            // create and update pass 1 as the first argument; all other credit types pass 0.
            if ((response == ResponseCodes.Cancelled) || (response == ResponseCodes.CardReadError))
            {
                if (TransactionUtilities.IsCreditTransaction(parameters.TransactionType))
                {
                    if (parameters.TransactionType == TransactionTypes.AliasCreateTransaction ||
                        parameters.TransactionType == TransactionTypes.AliasUpdateTransaction)
                    {
                        response = Ppd.PromptSecureManualCardData(1, cardData);
                    }
                    else
                    {
                        response = Ppd.PromptSecureManualCardData(0, cardData);
                    }
                }
            }

            // EBT sale, return and voucher clear get manual entry only after a cancel, and only
            // when the pad has manual entry enabled.
            if (response == ResponseCodes.Cancelled)
            {
                if (parameters.TransactionType == TransactionTypes.EbtVoucherClear ||
                    parameters.TransactionType == TransactionTypes.EbtSale || parameters.TransactionType == TransactionTypes.EbtReturn)
                {
                    if (!Ppd.DisableManualEntry)
                    {
                        response = Ppd.PromptSecureManualCardData(0, cardData);
                    }
                }
            }

            // The tip captured earlier is stored on whichever card data the pad last returned,
            // even when the method then returns a failure.
            cardData.TipAmount = tip;

            if (response != ResponseCodes.Success)
            {
                return response;
            }

            // A card accepted by ValidCardForUsDebitTransaction gets a PIN prompt only for the
            // four debit request types listed below.
            if (ValidCardForUsDebitTransaction(cardData))
            {
                if (LibraryManager.Parameters["TRANSACTIONTYPE"] == "DEBITSALE" ||
                    LibraryManager.Parameters["TRANSACTIONTYPE"] == "DEBITRETURN" ||
                    LibraryManager.Parameters["TRANSACTIONTYPE"] == "DEBITSALEVOID" ||
                    LibraryManager.Parameters["TRANSACTIONTYPE"] == "DEBITRETURNVOID")
                {
                    // A hand-keyed card is rejected for these debit types. A message box is shown
                    // and EmvDeclined is returned before any PIN prompt.
                    if (cardData.CardEntryMethod == CardEntryMethods.ManuallyEntered)
                    {
                        global::Common.Utilities.Utilities.CrossPlatformUtilities.Utility.GenerateMessageBox("Debit transactions cannot be hand entered. Card must be swiped.", "Please Swipe Card",
                            CrossPlatformMessageBoxIcon.Asterik, CrossPlatformMessageBoxButtons.Ok);
                        return ResponseCodes.EmvDeclined;
                    }
                    // The PIN prompt gets the total, including tip and cashback. On success, the
                    // tip (formatted by adding it to "0.00") and the CASHBACKAMOUNT parameter, or
                    // "0" when absent, are added to the results.
                    response = Ppd.PromptSecureDebitPin("Please Enter Pin", cardData, out cardData, amount);
                    if (response == ResponseCodes.Success)
                    {
                        LibraryManager.Results.AddResult("TIPAMOUNT",
                            Utility.AddAmounts("0.00", cardData.TipAmount));
                        string cashbackAmount = "0";
                        AssignValueIfExists(ref cashbackAmount, "CASHBACKAMOUNT");
                        LibraryManager.Results.AddResult("CASHBACKAMOUNT", cashbackAmount);
                    }
                }
            }

            // EBT sales and returns follow the same PIN prompt and result steps. There is no
            // manual-entry check here, so a keyed EBT card still reaches the PIN prompt.
            if (ValidCardForUsEbtTransaction(cardData))
            {
                if (LibraryManager.Parameters["TRANSACTIONTYPE"] == "EBTSALETRANSACTION" ||
                    LibraryManager.Parameters["TRANSACTIONTYPE"] == "EBTRETURNTRANSACTION")
                {
                    response = Ppd.PromptSecureDebitPin("Please Enter Pin", cardData, out cardData, amount);
                    if (response == ResponseCodes.Success)
                    {
                        LibraryManager.Results.AddResult("TIPAMOUNT",
                            Utility.AddAmounts("0.00", cardData.TipAmount));
                        string cashbackAmount = "0";
                        AssignValueIfExists(ref cashbackAmount, "CASHBACKAMOUNT");
                        LibraryManager.Results.AddResult("CASHBACKAMOUNT", cashbackAmount);
                    }
                }
            }

            // Returns the code from the last step that ran: the PIN prompt when one ran, otherwise
            // the read or manual-entry result.
            return response;
        }

        /// <summary>
        /// Shows the host decision on the pad. It returns EmvDeclined for a host decline and
        /// Success for any other decision, including Unknown; a null response gives CardReadError
        /// before anything is recorded.
        /// </summary>
        protected virtual ResponseCodes CompleteDeviceInteraction(UsEmvProcessorResponse processorResponse, UsEmvCardData card, string output)
        {
            if (processorResponse == null)
            {
                return ResponseCodes.CardReadError;
            }

            ResponseCodes response = ResponseCodes.Success;

            // The card is stored as the results' card data before the decision is examined, so it
            // is present for approvals and declines alike.
            LibraryManager.Results.ResultsCardData = card;

            // The pause after the Declined message runs only if the pad actually showed the
            // message.
            if (processorResponse.Decision == HostDecision.Declined)
            {
                var result = Ppd.ShowMessage(Messages.Declined);
                if (result == ResponseCodes.Success)
                {
                    ProcessHelper.ThreadSleep(3000);
                }
                response = ResponseCodes.EmvDeclined;
            }

            // Any signature prompt comes before the approval message. The message display is
            // bracketed by timing stamps for the performance log, and the pause runs only if the
            // message was shown.
            if (processorResponse.Decision == HostDecision.Approved)
            {
                if (ShouldPromptForSignature())
                {
                    PromptTransactionSignature(output);
                }

                PerformanceLogger.Logger.LogTimeStamp(TimingTags.ApprovalMessageStart);
                var result = Ppd.ShowMessage(Messages.Approved);
                if (result == ResponseCodes.Success)
                {
                    ProcessHelper.ThreadSleep(2000);
                }
                PerformanceLogger.Logger.LogTimeStamp(TimingTags.ApprovalMessageComplete);
            }

            return response;
        }

        /// <summary>
        /// Card data that is not a UsEmvCardData goes to the base handling. Otherwise the gateway
        /// XML is parsed into a processor response, the pad shows the outcome, and
        /// HandleProcessorDecision records results and any follow-up. This path always returns
        /// Success; the actual outcome is carried in LibraryManager.Results.
        /// </summary>
        protected override InternalTransactionResult HandleTransactionResult(TransactionBase tran, string output, SecureCardData cardData)
        {
            if (!(cardData is UsEmvCardData))
            {
                return base.HandleTransactionResult(tran, output, cardData);
            }

            var card = (UsEmvCardData)cardData;

            var processorResponse = new UsEmvProcessorResponse();
            PrepareProcessorResponseData(tran, output, card, ref processorResponse);

            ResponseCodes deviceResponseCode = CompleteDeviceInteraction(processorResponse, card, output);

            HandleProcessorDecision(tran, output, processorResponse, deviceResponseCode, card);

            return InternalTransactionResult.Success;
        }

        /// <summary>
        /// Branches on the host decision combined with the device result. An approval records
        /// results and may send a follow-up update or void. A decline records decline fields, may
        /// send a credit update, and shows a reason message. Any other known decision voids the
        /// transaction, and an Unknown decision skips all of these branches.
        /// </summary>
        protected virtual void HandleProcessorDecision(TransactionBase tran, string output, UsEmvProcessorResponse pr,
            ResponseCodes deviceResponseCode, UsEmvCardData cardData)
        {
            // The gateway's transaction ID is added only when the request did not already carry
            // one, so a request-supplied value is kept.
            if (!LibraryManager.Parameters.ContainsKey("TRANSACTIONID"))
            {
                LibraryManager.Parameters.Add("TRANSACTIONID",
                    XmlResponseUtilities.GetResponseValueByTag(XWebResponseFields.TransactionID, output));
            }

            // Both a host approval and a Success device result are required. A host approval whose
            // device step failed falls into the else branch and is treated like a failure.
            if (pr.Decision == HostDecision.Approved && deviceResponseCode == ResponseCodes.Success)
            {
                // A zero-amount credit auth suppresses any follow-up and records results with the
                // voice-post flag off. For example, an Amount of "0.00" converts to 0 pennies and
                // takes this branch.
                if (tran is CreditAuth && (StringUtilities.StringAmountToPennies((tran as CreditAuth).Amount) == 0))
                {
                    tran.SendFollowupTransaction = false;
                    SetCommonResults(output, false);
                }
                else
                {
                    SetCommonResults(output, cardData.CardEntryMethod == CardEntryMethods.VoicePost);
                }

                // A debit follow-up sends a debit update, and DebitReturnEmvUs passes true for
                // isPartialEMV. Swiped and contactless MSD debit cards then show Approved, pause
                // and reset the pad.
                if (tran.SendFollowupTransaction)
                {
                    if (tran is DebitCardBasedTransaction)
                    {
                        InternalDebitUpdate(cardData, (tran is DebitReturnEmvUs));

                        if (cardData.CardEntryMethod == CardEntryMethods.Swiped || cardData.CardEntryMethod == CardEntryMethods.ProximityReaderMsd)
                        {
                            PerformanceLogger.Logger.LogTimeStamp(TimingTags.ApprovalMessageStart);
                            Ppd.ShowMessage(Messages.Approved);
                            ProcessHelper.ThreadSleep(2000);
                            Ppd.Reset();
                            PerformanceLogger.Logger.LogTimeStamp(TimingTags.ApprovalMessageComplete);
                        }
                    }
                    else
                    {
                        // For credit, response code "008" sends an internal credit void instead of
                        // an update.
                        if (pr.ResponseCode == "008")
                        {
                            InternalCreditVoid(cardData);
                        }
                        else
                        {
                            InternalCreditUpdate(cardData);
                        }
                    }
                }

                // The approved path returns here, so the swiped/MSD Declined message at the end
                // never runs for approvals.
                return;
            }
            else
            {
                // Reached when the host did not approve, or when it approved but the device step
                // did not succeed.
                if (pr.Decision == HostDecision.Declined)
                {
                    // A decline also records the gateway transaction ID in the results, next to
                    // the decline fields.
                    SetDeclinedByHostResultFields(output, cardData, cardData.CardEntryMethod == CardEntryMethods.VoicePost);
                    LibraryManager.Results.AddResult("TRANSACTIONID",
                        XmlResponseUtilities.GetResponseValueByTag(XWebResponseFields.TransactionID, output));

                    var responseText = XmlResponseUtilities.GetResponseValueByTag(XWebResponseFields.ResponseCode, output);


                    // A credit update follows a decline only under all of these conditions: the
                    // transaction is an EMV credit card transaction, it is not an offline capture,
                    // it still wants a follow-up, and its response code is not an error code per
                    // IsErrorResponseCode.
                    if (tran is IEmvTransaction && tran is CreditCardBasedTransaction && !(tran is CreditOfflineCapture) &&
                         tran.SendFollowupTransaction && !IsErrorResponseCode(responseText))
                    {
                        InternalCreditUpdate(cardData);
                    }

                
                    // Codes "075" and "055" select specific pad messages, and any other decline
                    // shows Declined. The branch returns after the pause and reset, skipping the
                    // swiped/MSD message below.
                    if (pr.ResponseCode == "075")
                    {
                        Ppd.ShowMessage(Messages.MaxPinRetries);
                    }
                    else if (pr.ResponseCode == "055")
                    {
                        Ppd.ShowMessage(Messages.InvalidPin);
                    }
                    else
                    {
                        Ppd.ShowMessage(Messages.Declined);
                    }

                    ProcessHelper.ThreadSleep(3000);
                    Ppd.Reset();
                    return;
                }
                else if (pr.Decision != HostDecision.Unknown) //communications failure
                {
                    // Reached for any known decision other than Declined, which includes a host
                    // approval whose device step failed. For debit, the void reason is
                    // AmountCorrection when the device reported WritingConfigurationFailure and
                    // IncompleteTransaction otherwise. ForceAutoDebitKeyChange runs for every
                    // debit case here, even when no void is sent.
                    if (tran is DebitCardBasedTransaction)
                    {
                        if (tran.SendFollowupTransaction || cardData.CardEntryMethod == CardEntryMethods.Swiped)
                        {
                            if (deviceResponseCode == ResponseCodes.WritingConfigurationFailure)
                            {
                                //AMOUNT CORRECTION IN US
                                InternalDebitVoid(cardData, XWebVoidReasonCode.AmountCorrection);
                            }
                            else
                            {
                                InternalDebitVoid(cardData, XWebVoidReasonCode.IncompleteTransaction);
                            }
                        }

                        ForceAutoDebitKeyChange();
                    }
                    else
                    {
                        // Credit gets a void under the same condition as debit, either a wanted
                        // follow-up or a swiped card, but without a reason choice or key change.
                        if (tran.SendFollowupTransaction || (cardData.CardEntryMethod == CardEntryMethods.Swiped))
                        {
                                InternalCreditVoid(cardData);
                        }
                    }

                    // Validation-failed result fields are set for both debit and credit after any
                    // void attempt.
                    SetValidationFailedResultFields(output, cardData, cardData.CardEntryMethod == CardEntryMethods.VoicePost, true);
                }
            }

            // Reached after the void branch or for an Unknown decision. Swiped and contactless MSD
            // cards then get a Declined message, a pause and a pad reset.
            if ((cardData.CardEntryMethod == CardEntryMethods.Swiped) ||
                (cardData.CardEntryMethod == CardEntryMethods.ProximityReaderMsd))
            {
                Ppd.ShowMessage(Messages.Declined);
                ProcessHelper.ThreadSleep(3000);
                Ppd.Reset();
            }
        }

        /// <summary>
        /// Adds "901" to the base set of error response codes; every other code defers to the base
        /// check.
        /// </summary>
        internal override bool IsErrorResponseCode(string responseCode)
        {
            if (responseCode == "901")
            {
                return true;
            }
            else
            {
                return base.IsErrorResponseCode(responseCode);
            }
        }

        /// <summary>
        /// Fills pr from the gateway XML in this order: the host decision from
        /// TransactionSuccessful plus the raw response code, then the processor response code, the
        /// mapped transaction type, the encrypted card data and the host fields.
        /// </summary>
        protected virtual void PrepareProcessorResponseData(TransactionBase tran, string gatewayResponseXml,
            UsEmvCardData cardData, ref UsEmvProcessorResponse pr)
        {
            // The raw response code feeds only the decision. pr.ResponseCode is taken separately
            // from GetGlobalProcessorResponseCode, and that value is what HandleProcessorDecision
            // compares against "008", "075" and "055".
            string responseCode = XmlResponseUtilities.GetResponseValueByTag(XWebResponseFields.ResponseCode, gatewayResponseXml);

            SetUsHostDecision(tran.TransactionSuccessful(responseCode), responseCode, ref pr);

            pr.ResponseCode = GetGlobalProcessorResponseCode(gatewayResponseXml);

            pr.TransactionType = GetTransactionType(tran);
            pr.EncryptedCardData = cardData.EncryptedCardData;

            pr.ApprovalCode = XmlResponseUtilities.GetResponseValueByTag(XWebResponseFields.ApprovalCode, gatewayResponseXml);
            pr.BankResponseCode = XmlResponseUtilities.GetResponseValueByTag(XWebResponseFields.BankResponseCode, gatewayResponseXml);

            pr.IsoResponseCode = XmlResponseUtilities.GetResponseValueByTag(XWebResponseFields.ISOResponseCode, gatewayResponseXml);
            pr.PosSequenceNumber = XmlResponseUtilities.GetResponseValueByTag(XWebResponseFields.POSSequenceNumber, gatewayResponseXml);
            pr.TransactionDate = XmlResponseUtilities.GetResponseValueByTag(XWebResponseFields.LocalDate, gatewayResponseXml);
            pr.TransactionTime = XmlResponseUtilities.GetResponseValueByTag(XWebResponseFields.LocalTime, gatewayResponseXml);

            if (!string.IsNullOrEmpty(pr.TransactionDate))
            {
                // Moves the two characters at index 4 to the front; for example, "ABCDEF" becomes
                // "EFABCD". A non-empty value shorter than six characters makes Substring throw.
                pr.TransactionDate = pr.TransactionDate.Substring(4, 2) + pr.TransactionDate.Substring(0, 4);
            }
        }

        /// <summary>
        /// Maps the requested type to a new US transaction bound to Processor. Any type not listed
        /// yields a null transaction and Failure, which the caller must check before using tran.
        /// </summary>
        protected override InternalTransactionResult GetTransaction(TransactionTypes tranType, SecureCardData cardData, out TransactionBase tran)
        {
            switch (tranType)
            {

                case TransactionTypes.CreditRefund:
                    tran = new CreditReturnUs(Processor);
                    return InternalTransactionResult.Success;

                case TransactionTypes.CreditPurchase:
                    tran = new CreditSaleUs(Processor);
                    return InternalTransactionResult.Success;
                case TransactionTypes.CreditAuth:
                    tran = new CreditAuthUs(Processor);
                    return InternalTransactionResult.Success;
                case TransactionTypes.CreditUpdate:
                    tran = new CreditUpdateUs(Processor);
                    return InternalTransactionResult.Success;
                case TransactionTypes.DebitPurchase:
                    tran = new DebitSaleUs(Processor);
                    return InternalTransactionResult.Success;
                case TransactionTypes.DebitRefund:
                    tran = new DebitReturnUs(Processor);
                    return InternalTransactionResult.Success;
                case TransactionTypes.CreditOfflineCapture:
                    tran = new CreditOfflineCaptureUs(Processor);
                    return InternalTransactionResult.Success;
                case TransactionTypes.BatchSettlemnt:
                    tran = new BatchSettlementUs(Processor);
                    return InternalTransactionResult.Success;
                case TransactionTypes.BatchInquiry:
                    tran = new BatchInquiryUs(Processor);
                    return InternalTransactionResult.Success;
                case TransactionTypes.KeyChange:
                    tran = new DebitKeyChangeUs(Processor);
                    return InternalTransactionResult.Success;
                case TransactionTypes.CreditOnlineCapture:
                    tran = new CreditOnlineCaptureUs(Processor);
                    return InternalTransactionResult.Success;

                case TransactionTypes.CreditVoid:
                    tran = new CreditVoidUs(Processor);
                    return InternalTransactionResult.Success;
                case TransactionTypes.OfflineHealthAuditTransaction:
                    tran = new OfflineHealthAuditTransaction(Processor);
                    return InternalTransactionResult.Success;
                case TransactionTypes.GatewayHealthCheck:
                    tran = new GatewayHealthCheckTransaction(Processor);
                    return InternalTransactionResult.Success;

                case TransactionTypes.AliasCreateTransaction:
                    tran = new AliasCreate(Processor);
                    return InternalTransactionResult.Success;
                case TransactionTypes.AliasDeleteTransaction:
                    tran = new AliasDelete(Processor);
                    return InternalTransactionResult.Success;
                case TransactionTypes.AliasUpdateTransaction:
                    tran = new AliasUpdate(Processor);
                    return InternalTransactionResult.Success;
                case TransactionTypes.AliasLookupTransaction:
                    tran = new AliasLookup(Processor);
                    return InternalTransactionResult.Success;
                case TransactionTypes.EbtSale:
                    tran = new EbtSaleUs(Processor);
                    return InternalTransactionResult.Success;
                case TransactionTypes.EbtReturn:
                    tran = new EbtReturnUs(Processor);
                    return InternalTransactionResult.Success;
                case TransactionTypes.EbtVoucherClear:
                    tran = new EbtVoucherClearUs(Processor);
                    return InternalTransactionResult.Success;
                case TransactionTypes.DebitReversal:
                    tran = new DebitReversalUs(Processor);
                    return InternalTransactionResult.Success;
                default:
                    tran = null;
                    return InternalTransactionResult.Failure;
            }
        }

        /// <summary>
        /// Maps a transaction back to a TransactionTypes value for the processor response. Checks
        /// run in order and the first match wins; anything unmatched maps to KeyChange.
        /// </summary>
        private static TransactionTypes GetTransactionType(TransactionBase tran)
        {
            if (tran is DebitReturnUs || tran is DebitReturnEmvUs)
            {
                return TransactionTypes.DebitRefund;
            }
            else if (tran is EbtReturnUs)
            {
                return TransactionTypes.EbtReturn;
            }
            else if (tran is DebitSaleUs)
            {
                return TransactionTypes.DebitPurchase;
            }
            else if (tran is CreditSale)
            {
                return TransactionTypes.CreditPurchase;
            }
            else if (tran is CreditReturn)
            {
                return TransactionTypes.CreditRefund;
            }
            else if (tran is CreditAuth)
            {
                return TransactionTypes.CreditAuth;
            }
            else if (tran is CreditOfflineCapture)
            {
                return TransactionTypes.CreditOfflineCapture;
            }
            else
            {
                return TransactionTypes.KeyChange;
            }
        }


        /// <summary>
        /// Builds a credit void with reason AmountIncorrect using the same base and specific field
        /// assignment as any request. Field-assignment failures are returned as they are; every
        /// gateway outcome is recorded in the results and returns Success.
        /// </summary>
        protected virtual InternalTransactionResult InternalCreditVoid(UsEmvCardData cardData)
        {
            var tran = new CreditVoidUs(Processor);

            InternalTransactionResult res = AssignBaseFields(tran, cardData);
            if (res != InternalTransactionResult.Success)
            {
                return res;
            }

            res = AssignTranSpecificFields(tran, cardData);
            if (res != InternalTransactionResult.Success)
            {
                return res;
            }

            tran.ReasonCode = XWebVoidReasonCode.AmountIncorrect;

            // Every internal follow-up built in this class sets TransactionGeneration to 1 before
            // sending.
            tran.TransactionGeneration = 1;

            string output;

            if (ProcessTransaction(tran, out output))
            {
                string responseCode = XmlResponseUtilities.GetResponseValueByTag(XWebResponseFields.ResponseCode, output);
                if (tran.TransactionSuccessful(responseCode))
                {
                    SetApprovedResultFields(output, cardData);
                    // An approved void still reports a function failure with the text "Transaction
                    // Reversed", alongside the approved result fields.
                    LibraryManager.Results.ReportFailure("Transaction Reversed", "Function");
                }
                else
                {
                    SetDeclinedByHostResultFields(output, cardData);
                }
            }
            else
            {
                // When ProcessTransaction fails, error results are recorded instead of decline
                // fields.
                SetErrorResults(output, cardData, false, true);
            }

            return InternalTransactionResult.Success;
        }

        /// <summary>
        /// Sends a CreditUpdateUs flagged as an internal update. It returns Success once fields are
        /// assigned, whatever the gateway answered.
        /// </summary>
        protected virtual InternalTransactionResult InternalCreditUpdate(UsEmvCardData cardData)
        {
            var tran = new CreditUpdateUs(Processor);

            InternalTransactionResult res = AssignBaseFields(tran, cardData);
            if (res != InternalTransactionResult.Success)
            {
                return res;
            }

            res = AssignTranSpecificFields(tran, cardData);
            if (res != InternalTransactionResult.Success)
            {
                return res;
            }

            tran.InternalUpdate = true;

            tran.TransactionGeneration = 1;

            string output;
            // The response code is read from output even when processing failed; both must succeed
            // for receipt results, otherwise error results are set.
            bool processSuccess = ProcessTransaction(tran, out output);

            string responseCode = XmlResponseUtilities.GetResponseValueByTag(XWebResponseFields.ResponseCode, output);


            if (processSuccess && tran.TransactionSuccessful(responseCode))
            {
                SetReceiptResult(true, output);
            }
            else
            {
                SetErrorResults(output, cardData, false, true);
            }

            // The signature prompt runs whether or not the update succeeded.
            PromptTransactionSignature(output);

            return InternalTransactionResult.Success;
        }

        /// <summary>
        /// Unlike the other internal follow-ups, this returns Failure when the void is not approved
        /// or not sent, and it records no results when ProcessTransaction itself fails.
        /// </summary>
        protected virtual InternalTransactionResult InternalDebitVoid(UsEmvCardData cardData, XWebVoidReasonCode reason)
        {
            var tran = new DebitVoidUs(Processor);

            InternalTransactionResult res = AssignBaseFields(tran, cardData);
            if (res != InternalTransactionResult.Success)
            {
                return res;
            }

            res = AssignTranSpecificFields(tran, cardData);
            if (res != InternalTransactionResult.Success)
            {
                return res;
            }

            tran.ReasonCode = reason;

            tran.TransactionGeneration = 1;

            string output;

            // Only an approved void sets receipt results, passing false where the updates pass
            // true, and returns Success.
            if (ProcessTransaction(tran, out output))
            {
                string responseCode = XmlResponseUtilities.GetResponseValueByTag(XWebResponseFields.ResponseCode, output);
                if (tran.TransactionSuccessful(responseCode))
                {
                    SetReceiptResult(false, output);
                    return InternalTransactionResult.Success;
                }
                else
                {
                    SetDeclinedByHostResultFields(output, cardData);
                }
            }

            return InternalTransactionResult.Failure;
        }

        /// <summary>
        /// Sends a DebitUpdateUs, setting receipt results on approval and error results otherwise.
        /// It returns Success once fields are assigned, whatever the gateway answered.
        /// </summary>
        protected virtual InternalTransactionResult InternalDebitUpdate(UsEmvCardData cardData, bool isPartialEMV = false)
        {
            var tran = new DebitUpdateUs(Processor);

            InternalTransactionResult res = AssignBaseFields(tran, cardData);
            if (res != InternalTransactionResult.Success)
            {
                return res;
            }

            res = AssignTranSpecificFields(tran, cardData);
            if (res != InternalTransactionResult.Success)
            {
                return res;
            }

            tran.TransactionGeneration = 1;

            string output;
            bool processSuccess = ProcessTransaction(tran, out output);

            string responseCode = XmlResponseUtilities.GetResponseValueByTag(XWebResponseFields.ResponseCode, output);

            if (processSuccess && tran.TransactionSuccessful(responseCode))
            {
                SetReceiptResult(true, output);
            }
            else
            {
                SetErrorResults(output, cardData, false, true);
            }

            return InternalTransactionResult.Success;
        }
    }
}
