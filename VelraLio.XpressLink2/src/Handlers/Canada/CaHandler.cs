/*
 * Runs Canadian credit and debit card transactions on the pin pad through the XWeb gateway.
 * PrepareForTransaction may first run a debit key change. StartDeviceInteraction reads the card
 * and, for debit, collects the PIN and the request MAC. GetTransaction and the Assign* overrides
 * then build the gateway request from the request parameters and the card data.
 * HandleTransactionResult parses the gateway reply, stores any new keys, has the device validate
 * the reply MAC and show the end state, and sends follow-up update or void transactions. Debit
 * keys and the POS sequence number live in XLSettings under the debit MID, and the auto key-change
 * token is stored as a setting.
 */
using System;
using Common.Data.Utilities;
using Common.Utilities;
using Common.Utilities.Auxiliary;
using Common.Utilities.CommonInterfaces;
using Common.Utilities.Security.Data;
using Common.Utilities.Security.Data.EMV;
using Common.Utilities.Utilities;
using VelraLio.Hardware.PinPad;
using VelraLio.Hardware.PinPad.Devices;
using VelraLio.Hardware.PinPad.Emv;
using VelraLio.Hardware.PinPad.Emv.Canada;
using VelraLio.Hardware.PinPad.Helper;
using VelraLio.Transactions.Helper;
using VelraLio.Transactions.XWeb.Canada;
using VelraLio.Transactions.XWeb.Common;
using VelraLio.XpressLink2.Handlers.Common;
using VelraLio.XpressLink2.Helper;
using VelraLio.XpressLink2.Interfaces;
using VelraLio.XpressLink2.UI.Interfaces;
using Common.Data.Utilities.DeviceUpdateRequest;
using VelraLio.Transactions.XWeb.GatewayHealthCheck;
using VelraLio.Transactions.XWeb.OfflineHealthAudit;
using Utility = VelraLio.XpressLink2.Helper.Utility;

namespace VelraLio.XpressLink2.Handlers.Canada 
{
	/// <summary>
	/// Canadian specialisation of BaseHandler: every override first defers to the base class and
	/// then adds the Canadian debit handling, which needs CaEmvCardData for its MAC, PIN block,
	/// bank account type and preferred language.
	/// </summary>
	internal class CaHandler : BaseHandler
	{
        /// <summary>
        /// Upper bound for the swipe loop in StartDeviceInteraction; only debit and credit
        /// purchases ever use the second attempt.
        /// </summary>
        private const int NumberOfCardReadAttempts = 2;

        /// <summary>
        /// Passes every dependency straight to BaseHandler; the handler keeps no state of its own
        /// beyond what the base class and XLSettings hold.
        /// </summary>
        public CaHandler(IUiFactory uiFactory, 
            IPinPadDevice2 pinPadInterface, 
            IProcessor processor, 
            IProcessHelper processHelper, 
            IDeviceUpdateAppStarter deviceUpdateAppStarter,
            IUpdateRequestUtilities updateRequestUtilities,
            IProcessMonitor processMonitor) 
            : base(uiFactory, pinPadInterface, processor, processHelper, deviceUpdateAppStarter, updateRequestUtilities, processMonitor)
        {
        }

        /// <summary>
        /// Runs the base assignment first and stops on any non-success, so Canadian fields are only
        /// added to a transaction the base class accepted.
        /// </summary>
        protected override InternalTransactionResult AssignTranSpecificFields(TransactionBase tran, SecureCardData cardData)
        {
            InternalTransactionResult result = base.AssignTranSpecificFields(tran, cardData);
            if (result != InternalTransactionResult.Success)
                return result;

            // Do Debit or payICC specific transaction fields here
            if (tran is DebitReversalCa)
            {
                // A reversal needs both REVERSALCODE and TRANSACTIONID in the request parameters;
                // either one missing reports a data validation error and fails the build before
                // anything is sent.
                var parameters = LibraryManager.Parameters;
                // set reason code
                if (parameters.ContainsKey("REVERSALCODE"))
                    (tran as DebitReversalCa).ReasonCode = GetDebitReversalType(parameters["REVERSALCODE"]);
                else
                {
                    // Without a reason code the reversal cannot be built, so the method stops here
                    // and leaves the error in the results for the caller.
                    LibraryManager.Results.ReportDataValidationError("Missing Reversal Code");
                    return InternalTransactionResult.Failure;
                }

                // verify transaction id has been set
                if (!parameters.ContainsKey("TRANSACTIONID"))
                {
                    // TRANSACTIONID is only checked for presence here and is not copied onto the
                    // reversal in this method.
                    LibraryManager.Results.ReportDataValidationError("Missing Transaction ID");
                    return InternalTransactionResult.Failure;
                }
            }

            // If it's not a Debit Transaction we are done in base class
            if (!(tran is ICanadianDebitTransaction)) return InternalTransactionResult.Success;

            // Canadian Debit Specific
            if (tran is DebitSaleCa)
            {
                // AssignValueIfExists writes into the field by ref, so the tip and cash-back
                // fields keep their current values when the TIP or CASHBACKAMOUNT parameter is
                // absent.
                AssignValueIfExists(ref (tran as DebitSaleCa).GratuityAmount, "TIP");
                AssignValueIfExists(ref (tran as DebitSaleCa).CashBackAmount, "CASHBACKAMOUNT");
            }
            // Direct cast: any ICanadianDebitTransaction reaching this point must come with
            // CaEmvCardData, or the cast throws InvalidCastException instead of returning a
            // failure code.
            var ccdd = (CaEmvCardData) cardData;

            // A sale correction carries its own POS sequence number and MAC, taken from the stored
            // sequence counter and from the MAC computed during the device interaction.
            if (tran is DebitSaleCorrectionEmvCa)
            {
                (tran as DebitSaleCorrectionEmvCa).PosSequenceNumber = GetPosSequenceNumber();
                (tran as DebitSaleCorrectionEmvCa).MessageAuthenticationCode = ccdd.MacValue;
            }

            return InternalTransactionResult.Success;
        }

	    /// <summary>
	    /// Adds partial-approval, contactless and Canadian debit fields on top of the base card
	    /// fields; the debit part is skipped unless both the transaction and the card data are
	    /// Canadian debit types.
	    /// </summary>
	    protected internal override InternalTransactionResult AssignCardBasedFields(CardBasedTransaction tran, SecureCardData cardData)
	    {
            InternalTransactionResult result = base.AssignCardBasedFields(tran, cardData);
            if (result != InternalTransactionResult.Success)
                return result;

            // Partial approvals are enabled only when PARTIALAPPROVALSUPPORT exists and parses as
            // true; a missing parameter counts as disabled.
            if (LibraryManager.Parameters.ContainsKey("PARTIALAPPROVALSUPPORT") && Utility.StringToBool(LibraryManager.Parameters["PARTIALAPPROVALSUPPORT"]))
                tran.PartialApprovals = XWebEnablePartialApprovals.Enable;
            else
                tran.PartialApprovals = XWebEnablePartialApprovals.Disable;
            // GetContactlessType reads the type from the card data, while the capability flag
            // below depends only on what the device reports.
            tran.ContactlessType = GetContactlessType(cardData);

            // Filled by SupportsFeature through the out parameter; the device's answer alone
            // decides the contactless capability flag.
            bool contactlessIsSupported;
            // Asks the pin pad whether it can read contactless cards; the answer drives both the
            // capability flag and the partial-approval rule below.
            Ppd.SupportsFeature(Features.ContactlessSupported, out contactlessIsSupported);
            if (contactlessIsSupported)
            {
                tran.ContactlessCapabilities = "TRUE";
                // On a contactless-capable device a credit transaction with partial approvals
                // disabled is rejected before sending; debit is exempt because its partial
                // approvals are forced off further down anyway.
                if ((tran.PartialApprovals == XWebEnablePartialApprovals.Disable) && !(tran is DebitCardBasedTransactionCa))
                {
                    // This failure is reported as RESULT 100 with a message rather than through
                    // ReportDataValidationError.
                    LibraryManager.Results.AddResult("RESULT", "100");
                    LibraryManager.Results.AddResult("RESULTMSG", "Error: Partial approvals must be enabled with contactless devices on Credit Transactions");
                    return InternalTransactionResult.Failure;
                }
            }

            // If it's not a Debit Transaction we are done
            if (!(tran is DebitCardBasedTransactionCa) || !(cardData is CaEmvCardData))
                return InternalTransactionResult.Success;

            // From here both the transaction and the card data are known to be the Canadian debit
            // types, so the casts below cannot fail.
            var sds = (CaEmvCardData)cardData;
            // When DEBUGCORRUPTMACREQUEST is present, a fixed string replaces the card's MAC so
            // the request MAC no longer matches the card data.
            if (LibraryManager.Parameters.ContainsKey("DEBUGCORRUPTMACREQUEST"))
                (tran as DebitCardBasedTransactionCa).CanadianDebitData.MessageAuthenticationCode = "00000000";
            else
                (tran as DebitCardBasedTransactionCa).CanadianDebitData.MessageAuthenticationCode = sds.MacValue;
            (tran as DebitCardBasedTransactionCa).CanadianDebitData.POSSequenceNumber = GetPosSequenceNumber();
            (tran as DebitCardBasedTransactionCa).PinDataBlock = cardData.PinBlock;
            (tran as DebitCardBasedTransactionCa).PartialApprovals = XWebEnablePartialApprovals.Disable;
            // Maps the account chosen on the pin pad to the gateway's account type: Checking
            // becomes Visa_Checking, Savings becomes Visa_Savings, and Unknown or any other value
            // becomes Non_Visa.
            if (sds.BankAccountType == BankAccountTypes.Checking)
                (tran as DebitCardBasedTransactionCa).CanadianDebitData.BankAccountType = XWebDebitAccountType.Visa_Checking;
            else if (sds.BankAccountType == BankAccountTypes.Savings)
                (tran as DebitCardBasedTransactionCa).CanadianDebitData.BankAccountType = XWebDebitAccountType.Visa_Savings;
            else
                (tran as DebitCardBasedTransactionCa).CanadianDebitData.BankAccountType = XWebDebitAccountType.Non_Visa;
            // Reaching here means every debit field was set, including PIN block and POS sequence
            // number read from XLSettings at this moment.
            return InternalTransactionResult.Success;
	    }

        /// <summary>
        /// For debit purchases, refunds and their corrections, checks the stored auto key-change
        /// token and runs a key change before the transaction when it no longer matches.
        /// </summary>
        protected override bool PrepareForTransaction(TransactionTypes tranType, DeviceParameters parameters)
        {
            // The base preparation must succeed first; a false from it aborts without any
            // key-change check.
            if (!base.PrepareForTransaction(tranType, parameters))
                return false;

            // Only the four debit types listed below can trigger the key change; every other type
            // passes straight through.
            switch (tranType)
            {
                // Debit purchases go through the key-change check below.
                case TransactionTypes.DebitPurchase:
                // Debit purchase corrections use the same check.
                case TransactionTypes.DebitPurchaseCorrection:
                // Debit refunds use the same check.
                case TransactionTypes.DebitRefund:
                // Debit refund corrections use the same check.
                case TransactionTypes.DebitRefundCorrection:
                    // Receives the token computed by AutoDebitKeyChangeNeeded so it can be saved
                    // once the key change has succeeded.
                    string autoKeyChangeToken;
                    // AutoDebitKeyChangeNeeded looks at the TRANSACTIONTYPE parameter rather than
                    // tranType, so it only returns true when that parameter is DEBITSALE or
                    // DEBITRETURN.
                    if (AutoDebitKeyChangeNeeded(out autoKeyChangeToken))
                    {
                        // The key change writes its own RESULT entry, which is the only signal
                        // checked here; its InternalTransactionResult return value is not used.
                        DebitKeyChange();
                        // RESULT "0" is taken as success, and the key-change results are cleared
                        // so they do not mix with the results of the transaction that follows.
                        if (LibraryManager.Results.GetResult("RESULT").ToString() == "0")
                        {
                            // Clearing here removes everything the key change reported, so the
                            // coming transaction starts with an empty result set.
                            LibraryManager.Results.ClearAllResults();
                            // Saves the token read before the key change, so the check does not
                            // fire again until the serial number, XWEBID or XWEBTERMINALID change
                            // or a key change is forced.
                            SaveAutoDebitKeyChange(autoKeyChangeToken);
                        }
                        else
                        {
                            // A failed key change aborts the debit transaction and leaves the
                            // key-change results in place for the caller to read.
                            return false;
                        }
                    }
                    // Key-change handling is done for debit types; execution continues to the
                    // common success return.
                    break;
            }

            // Reaching this line means either no key change was needed or it succeeded.
            return true;
        }

        /// <summary>
        /// Maps the requested transaction type to the Canadian XWeb transaction object; each object
        /// is built around the shared Processor.
        /// </summary>
        protected override InternalTransactionResult GetTransaction(TransactionTypes tranType, SecureCardData cardData, out TransactionBase tran)
        {
            // One case per supported type; every successful case leaves tran non-null.
            switch (tranType)
            {
                // Credit refunds become CreditReturnCa.
                case TransactionTypes.CreditRefund:
                    // Built around the shared Processor like every other case below.
                    tran = new CreditReturnCa(Processor);
                    break;
                // Credit purchases become CreditSaleCa.
                case TransactionTypes.CreditPurchase:
                    // Built around the shared Processor.
                    tran = new CreditSaleCa(Processor);
                    break;
                // Credit authorisations become CreditAuthCa.
                case TransactionTypes.CreditAuth:
                    // Built around the shared Processor.
                    tran = new CreditAuthCa(Processor);
                    break;
                // Debit purchases become DebitSaleCa, which AssignTranSpecificFields later fills
                // with tip and cash-back.
                case TransactionTypes.DebitPurchase:
                    // Built around the shared Processor.
                    tran = new DebitSaleCa(Processor);
                    break;
                // Debit refunds become DebitReturnCa.
                case TransactionTypes.DebitRefund:
                    // Built around the shared Processor.
                    tran = new DebitReturnCa(Processor);
                    break;
                // Offline captures become CreditOfflineCaptureCa.
                case TransactionTypes.CreditOfflineCapture:
                    // Built around the shared Processor.
                    tran = new CreditOfflineCaptureCa(Processor);
                    break;
                // Batch settlement requests become BatchSettlementCa.
                case TransactionTypes.BatchSettlemnt:
                    // Built around the shared Processor.
                    tran = new BatchSettlementCa(Processor);
                    break;
                // Batch inquiries become BatchInquiryCa.
                case TransactionTypes.BatchInquiry:
                    // Built around the shared Processor.
                    tran = new BatchInquiryCa(Processor);
                    break;
                // Explicit key-change requests build the same DebitKeyChangeCa type that
                // DebitKeyChange creates.
                case TransactionTypes.KeyChange:
                    // Built around the shared Processor.
                    tran = new DebitKeyChangeCa(Processor);
                    break;
                // Online captures become CreditOnlineCaptureCa.
                case TransactionTypes.CreditOnlineCapture:
                    // Built around the shared Processor.
                    tran = new CreditOnlineCaptureCa(Processor);
                    break;
                // Both DebitVoid and CreditVoid fall through to the same case.
                case TransactionTypes.DebitVoid:
                // Together with DebitVoid, this type produces a DebitVoidCa object.
                case TransactionTypes.CreditVoid:
                    // Built around the shared Processor for both void types.
                    tran = new DebitVoidCa(Processor);
                    break;
                // Debit reversals become DebitReversalCa, which needs REVERSALCODE and
                // TRANSACTIONID parameters in AssignTranSpecificFields.
                case TransactionTypes.DebitReversal:
                    // Built around the shared Processor.
                    tran = new DebitReversalCa(Processor);
                    break;
                // Voids addressed by transaction id become CreditVoidCa.
                case TransactionTypes.CreditVoidByTransactionId:
                    // Built around the shared Processor.
                    tran = new CreditVoidCa(Processor);
                    break;
                // Offline health audit requests come from the shared OfflineHealthAudit namespace,
                // not the Canadian one.
                case TransactionTypes.OfflineHealthAuditTransaction:
                    // Built around the shared Processor.
                    tran = new OfflineHealthAuditTransaction(Processor);
                    break;
                // Gateway health checks come from the shared GatewayHealthCheck namespace.
                case TransactionTypes.GatewayHealthCheck:
                    // Built around the shared Processor.
                    tran = new GatewayHealthCheckTransaction(Processor);
                    break;
                // Alias creation uses the AliasCreate type from the US transaction namespace,
                // named in full here.
                case TransactionTypes.AliasCreateTransaction:
                    // Built around the shared Processor.
                    tran = new Transactions.XWeb.US.AliasCreate(Processor);
                    break;
                // Alias deletion uses the AliasDelete type.
                case TransactionTypes.AliasDeleteTransaction:
                    // Built around the shared Processor.
                    tran = new AliasDelete(Processor);
                    break;
                // Alias updates use the AliasUpdate type.
                case TransactionTypes.AliasUpdateTransaction:
                    // Built around the shared Processor.
                    tran = new AliasUpdate(Processor);
                    break;
                // Alias lookups use the AliasLookup type.
                case TransactionTypes.AliasLookupTransaction:
                    // Built around the shared Processor.
                    tran = new AliasLookup(Processor);
                    break;
                // Any type not listed here is unsupported for Canada.
                default:
                    // The out parameter must be assigned on every path, so unsupported types
                    // return null together with Failure.
                    tran = null;
                    // Callers see Failure and must not use tran.
                    return InternalTransactionResult.Failure;
            }
            // Every listed case reaches this line with tran set.
            return InternalTransactionResult.Success;
        }

        /// <summary>
        /// Ignores publicKey and always succeeds with fresh Canadian EMV parameters; the encryption
        /// key is filled in later, and StartDeviceInteraction rejects parameters still lacking one.
        /// </summary>
        protected override bool GetDeviceSpecificParameters(string publicKey, out DeviceParameters parameters)
        {
            // A new CaEmvParameters object is created on every call, so no parameters carry over
            // from an earlier transaction.
            parameters = new CaEmvParameters();

            // There is no failure path here.
            return true;
        }

        /// <summary>
        /// Drives the pin pad from card entry to PIN and request MAC, returning the device outcome
        /// and the card data that the Assign* overrides and HandleTransactionResult rely on later.
        /// </summary>
        protected override ResponseCodes StartDeviceInteraction(DeviceParameters parameters, out SecureCardData cardData)
        {
            // Holds the outcome of the latest device step and is what the method finally returns.
            ResponseCodes localResponseCode;

            // Defaults to "0.00" when no AMOUNT parameter is given; the PIN prompt and the MAC
            // both use this string.
            string amount;
            if (LibraryManager.Parameters.ContainsKey("AMOUNT"))
                amount = LibraryManager.Parameters["AMOUNT"];
            else
                amount = "0.00";

            // Selects the debit flow the device is told about: purchase for DEBITSALE, refund for
            // any other TRANSACTIONTYPE value.
            TransactionTypes debitTransactionType;
            // Filled by the PIN prompt and the MAC call below.
            string pinBlock = null, macRequest;
            // Stays Unknown unless the debit PIN prompt returns an account choice.
            BankAccountTypes bankAccountType = BankAccountTypes.Unknown;
            // Filled by the PIN prompt with the device serial number.
            string serialNo = null;
            // The tip comes back from the PIN prompt as an int; tipSupportValue tells the prompt
            // whether to ask for one.
            int debitTipAmount = 0, tipSupportValue;

            // Filled by PromptSaleCreditOrDebit with the card type the user chose.
            CardTypes selectedCardType;
            // May replace parameters through ref, which is why the public key check comes only
            // after this call.
            ResponseCodes result = PromptSaleCreditOrDebit(ref parameters, out selectedCardType);
            // Any non-success from the credit/debit prompt ends the interaction with no card data.
            if (result != ResponseCodes.Success)
            {
                // No card data exists yet, so null is returned with the prompt's code.
                cardData = null;
                // Returns the credit/debit prompt's own code unchanged.
                return result;
            }

            // Indexes TRANSACTIONTYPE without a ContainsKey check, so the parameter is expected to
            // be present by now.
            if (LibraryManager.Parameters["TRANSACTIONTYPE"] == "DEBITSALE")
            {
                // A DEBITSALE request drives the device in purchase mode.
                debitTransactionType = TransactionTypes.DebitPurchase;
                // Tips are offered only on sales, through GetTipSupportValue.
                tipSupportValue = GetTipSupportValue();
            }
            else
            {
                // Every other transaction type drives the device in refund mode.
                debitTransactionType = TransactionTypes.DebitRefund;
                // Zero turns the tip prompt off for refunds.
                tipSupportValue = 0;
            }

            // Card data cannot be encrypted without a public key, so the interaction stops with
            // SwipeConflict and null card data.
            if (parameters.PublicEncryptionKey == null)
            {
                // No card data is produced without a key.
                cardData = null;
                // SwipeConflict is used here as the no-key failure code.
                return ResponseCodes.SwipeConflict;
            }

            // The card data starts out holding only the encryption key; the swipe prompt returns
            // the populated object through its out parameter.
            cardData = new CaEmvCardData(parameters.PublicEncryptionKey);

            // Perform Interaction
            localResponseCode = ResponseCodes.SwipeConflict;
            // Retries only on SwipeConflict, and only for debit or credit purchases. For a credit
            // purchase the first attempt's SwipeConflict loops once more, and the second attempt
            // always breaks because i equals NumberOfCardReadAttempts.
            for (int i = 1; i <= NumberOfCardReadAttempts; i++)
            {
                // Passes the current card data in and replaces it with the object the device
                // returns.
                localResponseCode = Ppd.PromptSecureCardSwipe(cardData, out cardData);

                // Any result other than SwipeConflict, the last attempt, or a non-purchase
                // transaction ends the loop at once.
                if (localResponseCode != ResponseCodes.SwipeConflict
                    || i == NumberOfCardReadAttempts
                    || (parameters.TransactionType != TransactionTypes.DebitPurchase
                        && parameters.TransactionType != TransactionTypes.CreditPurchase))
                    break;
            }

            // Called once after the read loop, whatever its outcome, before any manual-entry or
            // PIN prompt.
            SendFinalize();

            // Perform Card Prompt
            if (localResponseCode == ResponseCodes.SwipeConflict && 
                (TransactionUtilities.IsCreditTransaction(parameters.TransactionType)) && parameters.TransactionType == TransactionTypes.CreditPurchase)
            {
                // A credit purchase whose swipes all ended in SwipeConflict falls back to manual
                // card entry on the same card data object.
                localResponseCode = Ppd.PromptSecureManualCardData(0, cardData);
            }

            // Alias create and update accept keyed entry when the swipe timed out.
            if (parameters.TransactionType == TransactionTypes.AliasCreateTransaction ||
                parameters.TransactionType == TransactionTypes.AliasUpdateTransaction)
            {
                // Only a TimeOut result triggers the manual prompt for alias requests.
                if (localResponseCode == ResponseCodes.TimeOut)
                {
                    // Reuses the same card data object for the keyed entry.
                    localResponseCode = Ppd.PromptSecureManualCardData(0, cardData);
                    // The entry method is set to ManuallyEntered after the prompt, whatever the
                    // prompt returned.
                    cardData.CardEntryMethod = CardEntryMethods.ManuallyEntered;
                }
            }

			// card was successfully read
			if (localResponseCode == ResponseCodes.Success)
			{
                // Alias requests need only the encrypted card data, so they return before the MAC
                // and PIN steps.
                if (parameters.TransactionType == TransactionTypes.AliasCreateTransaction ||
                    parameters.TransactionType == TransactionTypes.AliasUpdateTransaction)
				{
                    // Builds the encrypted card data the alias request sends.
                    cardData.GenerateEncryptedSwipe();
                    // Alias requests end here with Success.
                    return ResponseCodes.Success;
				}

                // Filled with the device MID, which is then passed to the MAC calculation below.
                string publicKeyMid;
                // Reads the MID before the debit check; it is read again after a successful PIN
                // prompt.
                Ppd.GetDeviceMid(out publicKeyMid);

				// Cards that fail ValidCardForCaDebitTransaction do not reach the PIN prompt and
				// end with LookupFailure.
				if (ValidCardForCaDebitTransaction(cardData))
				{
					// One prompt collects the PIN block, bank account type, device serial number
					// and tip amount for the chosen debit flow, shown in the card's preferred
					// language.
					localResponseCode = Ppd.PromptSecureCanadianDebitPin(cardData, amount, cardData.PreferredLanguage, debitTransactionType, tipSupportValue, out pinBlock, out bankAccountType, out serialNo, out debitTipAmount);
					// The card data is filled only when the PIN prompt succeeds; any other code is
					// returned unchanged.
					if (localResponseCode == ResponseCodes.Success)
					{
						// The PIN block, account type, serial and tip are kept on the card data
						// because AssignCardBasedFields and AssignTranSpecificFields read them
						// later.
						cardData.PinBlock = pinBlock;
						((CaEmvCardData) cardData).BankAccountType = bankAccountType;
						((CaEmvCardData)cardData).SerialNo = serialNo;
						// The tip is kept in the int form the device returned.
						cardData.TipAmount = debitTipAmount;
                        // Reads the MID again after the PIN prompt and passes it to the MAC
                        // calculation below.
                        Ppd.GetDeviceMid(out publicKeyMid);

                        // The amount used for the MAC includes the tip, so the device MACs the
                        // total being charged rather than the requested AMOUNT.
                        amount = Utility.AddAmounts(amount, debitTipAmount);
                        // Reports the tip on its own by adding it to a zero amount with the same
                        // helper used for the total.
                        LibraryManager.Results.AddResult("TIPAMOUNT", Utility.AddAmounts("0.00", debitTipAmount));
                        // Defaults to "0" when the request carries no CASHBACKAMOUNT parameter, so
                        // the result entry is always written.
                        String cashbackAmount = "0";
                        // Overwrites the default only when CASHBACKAMOUNT exists.
                        AssignValueIfExists(ref cashbackAmount, "CASHBACKAMOUNT");
                        // Echoes the cash-back amount into the results.
                        LibraryManager.Results.AddResult("CASHBACKAMOUNT", cashbackAmount);
                        
                        // Computes the request MAC over the tip-inclusive amount, account type,
                        // current POS sequence number and card data; the call's return value is
                        // not kept.
                        Ppd.GetSecureCanadianDebitMacData(publicKeyMid, debitTransactionType, amount, bankAccountType, GetPosSequenceNumber(), cardData, out macRequest, false);
						// localResponseCode still holds the PIN prompt's Success here, since the
						// MAC call does not assign it.
						if (localResponseCode == ResponseCodes.Success)
						{
							((CaEmvCardData) cardData).MacValue = macRequest;
							// Shows device message "6" in the card's language once the MAC is
							// stored.
							Ppd.CanadianDebitOperation(CanadianDebitOperations.DisplayMessage, cardData.PreferredLanguage, "6", "0");
						}
					}
				}
				else
				{
					// A successfully read card that is not valid for Canadian debit ends the
					// interaction with LookupFailure.
					localResponseCode = ResponseCodes.LookupFailure;
				}
			}
            
            // Returns the last device code set along whichever path ran; card data may be partly
            // filled when it is not Success.
            return localResponseCode;
        }

        /// <summary>
        /// Shows the end state for swiped debit cards, then maps the host decision and the device's
        /// MAC check of the reply to one ResponseCodes value that HandleProcessorDecision reads.
        /// </summary>
        protected virtual ResponseCodes CompleteDeviceInteraction(CaEmvProcessorResponse processorResponse, CaEmvCardData card)
        {
            // Publishes the card data on the results before any other step.
            LibraryManager.Results.ResultsCardData = card;
            // Manage device end state
            if (card.CardEntryMethod == CardEntryMethods.Swiped || card.CardEntryMethod == CardEntryMethods.FallbackSwiped)
            {
                // For swiped and fallback-swiped cards, a decline shows message "38" for 3000 ms
                // and an approval shows "37" for 2000 ms before the device is reset.
                if (processorResponse.Decision == HostDecision.Declined)
                {
                    // Shows message "38" in the card's language for a declined swipe.
                    Ppd.CanadianDebitOperation(CanadianDebitOperations.DisplayMessage, card.PreferredLanguage, "38", "0");
                    // Holds the decline message for 3000 ms before the reset.
                    ProcessHelper.ThreadSleep(3000);

                }
                else if (processorResponse.Decision == HostDecision.Approved)
                {
                    // Shows message "37" in the card's language for an approved swipe.
                    Ppd.CanadianDebitOperation(CanadianDebitOperations.DisplayMessage, card.PreferredLanguage, "37", "0");
                    // Holds the approval message for 2000 ms before the reset.
                    ProcessHelper.ThreadSleep(2000);
                }
                // The reset runs for every swiped card, including decisions that were neither
                // approved nor declined.
                Ppd.Reset();
            }

            // Handle non-debit transactions
            if (processorResponse != null && processorResponse.TransactionType != TransactionTypes.DebitPurchase && processorResponse.TransactionType != TransactionTypes.DebitRefund &&
                 processorResponse.TransactionType != TransactionTypes.DebitRefundCorrection && processorResponse.TransactionType != TransactionTypes.DebitPurchaseCorrection)
            {
                // Credit and other non-debit replies skip the MAC check: a decline becomes
                // EmvOnline and anything else becomes Success.
                if (processorResponse.Decision == HostDecision.Declined)
                    return ResponseCodes.EmvOnline;
                else
                    return ResponseCodes.Success;
            }

            // Handle MAC validation for Debit
            if (processorResponse == null ||
                processorResponse.TransactionDate == null ||
                processorResponse.TransactionDate.Length < 6)
                return ResponseCodes.SwipeConflict;

            // PrepareProcessorResponseData already put the gateway date in the device's order.
            string debitDate = processorResponse.TransactionDate;
            // The debug parameter name here is mixed case, unlike the upper-case
            // DEBUGCORRUPTMACREQUEST used on the request side; when present it replaces the reply
            // MAC with a fixed string.
            if(LibraryManager.Parameters.ContainsKey("DebugCorruptMACResponse"))
            {
                processorResponse.MacValue = "0000000000000000";
            }
            // Filled by the device through the out parameter of the validation call.
            MacValidationResults macValidationResults = default(MacValidationResults);
            
            // Starts as the device's own validation result and may be remapped below.
            ResponseCodes validationResult;
            // The device checks the reply MAC using the keys LoadKeyValues filled in, and takes in
            // any new keys according to the NewFieldKey, NewPinKey and NewMacKey flags.
            validationResult = Ppd.GetCanadianDebitResponseValidation(card.PreferredLanguage,
                processorResponse.MacValue, processorResponse.BalanceEncryption, processorResponse.FieldKey,
                processorResponse.PinKey, processorResponse.MacKey, processorResponse.IsoResponseCode,
                processorResponse.BankResponseCode, "", "", debitDate,
                processorResponse.TransactionTime, processorResponse.TransactionType, processorResponse.ApprovalCode,
                processorResponse.PosSequenceNo, out macValidationResults, processorResponse.NewFieldKey, processorResponse.NewPinKey, processorResponse.NewMacKey);

            // Remaps the result: a decline with a valid MAC becomes EmvOnline; a failed MAC
            // becomes SwipeConflict unless the device already returned ValidationFailed. For
            // example, an approval with MAC Success keeps the device's own code.
            if (processorResponse.Decision == HostDecision.Declined &&
                macValidationResults == MacValidationResults.Success)
                validationResult = ResponseCodes.EmvOnline;
            else if (macValidationResults != MacValidationResults.Success && validationResult != ResponseCodes.ValidationFailed)
                validationResult = ResponseCodes.SwipeConflict;

            // HandleProcessorDecision uses ValidationFailed and SwipeConflict from here to choose
            // the void reason and the swiped flag of the result fields.
            return validationResult;
        }

        /// <summary>
        /// Validates the reply MAC on the device and turns the bank response code into success or
        /// failure, reporting the debit transaction id on one path of the results or the
        /// parameters.
        /// </summary>
        private InternalTransactionResult CompleteCaDebitDeviceInteraction(
            string output, CaEmvProcessorResponse pr, CaEmvCardData cardData, bool transactionSuccessful)
        {
            // Filled by the device through the validation call's out parameter.
            MacValidationResults macValidationResults = default(MacValidationResults);
            // Starts as Failure, so only the explicit success paths below change the outcome.
            InternalTransactionResult localResponseCode = InternalTransactionResult.Failure;
            // Unlike CompleteDeviceInteraction, this makes no null or length check on
            // TransactionDate, which PrepareProcessorResponseData already reordered.
            var debitDate = pr.TransactionDate;
            // Same debug switch as in CompleteDeviceInteraction: the reply MAC is replaced with a
            // fixed string.
            if (LibraryManager.Parameters.ContainsKey("DebugCorruptMACResponse"))
            {
                pr.MacValue = "0000000000000000";
            }

            //Perform Host MAC Validation
		    if (Ppd.GetCanadianDebitResponseValidation(cardData.PreferredLanguage, pr.MacValue,
                pr.BalanceEncryption, pr.FieldKey, pr.PinKey, pr.MacKey, pr.IsoResponseCode, pr.BankResponseCode,
                "", "", debitDate, pr.TransactionTime, pr.TransactionType,
                pr.ApprovalCode, pr.PosSequenceNo, out macValidationResults, 
                pr.NewFieldKey, pr.NewPinKey, pr.NewMacKey) == ResponseCodes.Success
                || !transactionSuccessful)
				{
                    // Entered when the MAC checked out, or when the host already reported the
                    // transaction as unsuccessful, in which case the bank response is shown
                    // whatever the MAC result.
                    if (macValidationResults == MacValidationResults.Success || !transactionSuccessful)
                    {
					    // Lets the device show the bank's answer for the bank and ISO codes it was
					    // given.
					    Ppd.CanadianDebitOperation(CanadianDebitOperations.DisplayBankResponse, cardData.PreferredLanguage, pr.BankResponseCode, pr.IsoResponseCode);
					    // Bank code 899 counts as success only when the reply carries a debit
					    // transaction id; an empty or missing id means failure.
					    if (pr.BankResponseCode == "899")
					    {
                            // Reads the debit transaction id from the raw gateway XML.
                            string debitTransactionId = XmlResponseUtilities.GetResponseValueByTag(XWebResponseFields.Debit_TransactionID, output);
                            // The id must be non-empty for 899 to count as success.
                            if (!String.IsNullOrEmpty(debitTransactionId))
                            {
                                // Marks success for 899 with an id present.
                                localResponseCode = InternalTransactionResult.Success;
                            }
                            else
                            {
                                // Marks failure for 899 without an id.
                                localResponseCode = InternalTransactionResult.Failure;
                            }
					    }
					    else if (pr.BankResponseCode == "000" || pr.BankResponseCode == "001" || pr.BankResponseCode == "002" || pr.BankResponseCode == "003" || pr.BankResponseCode == "004" || pr.BankResponseCode == "005" ||
                            pr.BankResponseCode == "006" || pr.BankResponseCode == "007" || pr.BankResponseCode == "008" || pr.BankResponseCode == "009")
					    {
						    // Bank codes 000 through 009 count as success, and the debit
						    // transaction id is copied into the results.
						    localResponseCode = InternalTransactionResult.Success;
						    // Copies the debit transaction id from the raw XML into the results.
						    LibraryManager.Results.AddResult("TRANSACTIONID", XmlResponseUtilities.GetResponseValueByTag(XWebResponseFields.Debit_TransactionID, output));
					    }
					    else
					    {
						    // Any other bank code fails; the transaction id goes into the
						    // parameters only when the MAC also failed, so a later void can find
						    // it.
						    localResponseCode = InternalTransactionResult.Failure;
						    if (macValidationResults != MacValidationResults.Success)
							    LibraryManager.Parameters.Add("TRANSACTIONID", XmlResponseUtilities.GetResponseValueByTag(XWebResponseFields.Debit_TransactionID, output));
					    }
                    }
                    else if (macValidationResults != MacValidationResults.Success)
					{
						// Reached when the device call succeeded and the host called the
						// transaction successful but the MAC did not validate; a fixed "050"/"06"
						// bank response is shown instead of the host's codes.
						Ppd.CanadianDebitOperation(CanadianDebitOperations.DisplayBankResponse, cardData.PreferredLanguage, "050", "06");
						// Stores the transaction id in the parameters for later use.
						LibraryManager.Parameters.Add("TRANSACTIONID", XmlResponseUtilities.GetResponseValueByTag(XWebResponseFields.Debit_TransactionID, output));
                        // Reports the MAC failure through the validation-failed result fields.
                        SetValidationFailedResultFields(output, cardData, false, true, false);
						// A failed MAC always ends in Failure.
						localResponseCode = InternalTransactionResult.Failure;
					}
				}
				else
				{
					// Host MAC check failed
					LibraryManager.Parameters.Add("TRANSACTIONID", XmlResponseUtilities.GetResponseValueByTag(XWebResponseFields.Debit_TransactionID, output));
                    // The device validation call failed for a transaction the host called
                    // successful, so MAC validation failure is reported.
                    SetValidationFailedResultFields(output, cardData, false, true, false);
					// Failure is the outcome for a failed device validation.
					localResponseCode = InternalTransactionResult.Failure;
				}

            // Success is returned only from the two bank-code paths above.
            return localResponseCode;
        }

        /// <summary>
        /// Non-Canadian-EMV card data goes to the base handling; otherwise the reply is parsed,
        /// keys are stored and loaded, the device finishes, and the host decision is acted on. The
        /// outcome is reported through the results and the method returns Success.
        /// </summary>
        protected override InternalTransactionResult HandleTransactionResult(TransactionBase tran, string output, SecureCardData cardData)
	    {
            // If non canadian emv transaction just do host handling
            if (!(cardData is CaEmvCardData))
                return base.HandleTransactionResult(tran, output, cardData);

            /* Handle Canadian EMV Transaction */
            CaEmvCardData ccdd = ((CaEmvCardData)cardData);

		    //Get Processor(XWeb) Response Data
		    var processorResponse = new CaEmvProcessorResponse();
		    // Must run first: every later step reads the response object this fills in.
		    PrepareProcessorResponseData(tran, output, ccdd, ref processorResponse);
		    // Keys are handled only for Canadian debit transactions.
		    if (tran is ICanadianDebitTransaction)
		    {
		        // Stores any keys the gateway sent before LoadKeyValues fills in the missing ones
		        // from storage; the New*Key flags were already set from the gateway reply alone.
		        SaveReceivedKeyValues(processorResponse);
                // Fills only the keys the gateway left empty, so the device validation always gets
                // a full key set when one has been stored.
                LoadKeyValues(ref processorResponse);
		    }

            // Handle Card End state and MAC Verification
		    var localResponseCode = CompleteDeviceInteraction(processorResponse, ccdd);

		    // Handle host decisions
            HandleProcessorDecision(tran, output, processorResponse, localResponseCode, ccdd);
	        // The outcome reaches the caller through the results written above rather than through
	        // this return value.
	        return InternalTransactionResult.Success;

	    }

		/// <summary>
		/// Copies the gateway reply fields that MAC validation and the decision logic need into pr
		/// and records the host decision.
		/// </summary>
		protected virtual void PrepareProcessorResponseData(TransactionBase tran, string gatewayResponseXml, CaEmvCardData cardData, ref CaEmvProcessorResponse pr)
		{
		    // The original result status decides both the host decision and, through
		    // TransactionSuccessful, whether it counts as success.
		    string status = XmlResponseUtilities.GetResponseValueByTag(XWebResponseFields.OriginalResult, gatewayResponseXml);
			// Records the host decision on pr from the transaction's success check and the raw
			// status.
			SetCaHostDecision(tran.TransactionSuccessful(status), status, ref pr);
            // pr.ResponseCode is what HandleProcessorDecision compares with "008" to choose a
            // credit void over an update.
            pr.ResponseCode = GetGlobalProcessorResponseCode(gatewayResponseXml);
            // Maps the transaction object to a TransactionTypes value; CompleteDeviceInteraction
            // uses this to tell debit from non-debit.
            pr.TransactionType = GetTransactionType(tran);
            // Carries the card's encrypted data onto the response object.
            pr.EncryptedCardData = cardData.EncryptedCardData;
            // The approval code is read from the reply for the MAC validation call.
            pr.ApprovalCode = XmlResponseUtilities.GetResponseValueByTag(XWebResponseFields.ApprovalCode, gatewayResponseXml);
            // The bank response code drives POS sequence updates and the bank-code checks.
            pr.BankResponseCode = XmlResponseUtilities.GetResponseValueByTag(XWebResponseFields.OriginalResponse, gatewayResponseXml);
			// The reply's field key is read here; empty keys are filled later by LoadKeyValues.
			pr.FieldKey = XmlResponseUtilities.GetResponseValueByTag(XWebResponseFields.FieldKey, gatewayResponseXml);
			// The ISO response code is passed to the device validation and the bank-response
			// display.
			pr.IsoResponseCode = XmlResponseUtilities.GetResponseValueByTag(XWebResponseFields.ISOResponseCode, gatewayResponseXml);
			// The reply's MAC key is read here.
			pr.MacKey = XmlResponseUtilities.GetResponseValueByTag(XWebResponseFields.MACKey, gatewayResponseXml);
			// The MAC value the device validates the reply against.
			pr.MacValue = XmlResponseUtilities.GetResponseValueByTag(XWebResponseFields.MessageAuthenticationCode, gatewayResponseXml);
			// The PIN key comes from the reply field Debit_OriginalKey.
			pr.PinKey = XmlResponseUtilities.GetResponseValueByTag(XWebResponseFields.Debit_OriginalKey, gatewayResponseXml);
			// The POS sequence number the host sent back, used by UpdatePosSequenceNumber for bank
			// code 899.
			pr.PosSequenceNo = XmlResponseUtilities.GetResponseValueByTag(XWebResponseFields.Debit_PosSequenceNumber, gatewayResponseXml);
			// Read here in the gateway's order and reordered just below.
			pr.TransactionDate = XmlResponseUtilities.GetResponseValueByTag(XWebResponseFields.GMTTransactionDate, gatewayResponseXml);
			// The transaction time is passed to the device unchanged.
			pr.TransactionTime = XmlResponseUtilities.GetResponseValueByTag(XWebResponseFields.GMTTransactionTime, gatewayResponseXml);
			// The date is reordered here, once, as it is read from the gateway; the device
			// steps take it as it is.
			if (!string.IsNullOrEmpty(pr.TransactionDate))
				pr.TransactionDate = pr.TransactionDate.Substring(4, 2) + pr.TransactionDate.Substring(0, 4);

            // Computed before LoadKeyValues runs, so each flag reflects only whether the gateway
            // reply itself yielded a non-null key.
            pr.NewFieldKey = pr.FieldKey != null;
            // Same null test for the MAC key.
            pr.NewMacKey = pr.MacKey != null;
            // Same null test for the PIN key.
            pr.NewPinKey = pr.PinKey != null;
        }

	    /// <summary>
	    /// Acts on the host decision after the device step: advances the POS sequence, sends any
	    /// follow-up update or void, writes the result fields, forces a key change when needed, and
	    /// finishes the end state for swiped cards.
	    /// </summary>
	    protected virtual void HandleProcessorDecision(TransactionBase tran, string output, CaEmvProcessorResponse pr, ResponseCodes deviceResponseCode, CaEmvCardData cardData)
        {
            // Check if POS Sequence Number needs to be updated
            if (tran is ICanadianDebitTransaction)
                UpdatePosSequenceNumber(TransactionTypes.DebitRefund, pr.BankResponseCode, pr.PosSequenceNo);

            // The transaction id is added only when the parameters do not already have one, since
            // earlier steps may have stored it.
            if (!LibraryManager.Parameters.ContainsKey("TRANSACTIONID"))
                LibraryManager.Parameters.Add("TRANSACTIONID", XmlResponseUtilities.GetResponseValueByTag(XWebResponseFields.Debit_TransactionID, output));

            // Approval needs both the host decision and a Success from the device step.
            if (pr.Decision == HostDecision.Approved && deviceResponseCode == ResponseCodes.Success)
            {
                // Writes the common result fields, flagging manually entered cards.
                SetCommonResults(output, cardData.CardEntryMethod == CardEntryMethods.ManuallyEntered, false);

                // A credit authorisation for zero amount gets no follow-up; for example, an Amount
                // of "0.00" converts to 0 pennies and turns SendFollowupTransaction off.
                if (tran is CreditAuth && StringUtilities.StringAmountToPennies(((CardBasedTransaction)tran).Amount) == 0)
                    tran.SendFollowupTransaction = false;

                // Follow-up transactions run only when the transaction still wants one.
                if (tran.SendFollowupTransaction)
                {
                    // Debit approvals send a debit update.
                    if (tran is DebitCardBasedTransactionCa)
                    {
                        // The update's own success or failure is written to the results; its
                        // return value is not used here.
                        InternalDebitUpdate(cardData);
                        // we need to reset the device here and notify the user of the results.
                        if(cardData.CardEntryMethod == CardEntryMethods.Swiped || cardData.CardEntryMethod == CardEntryMethods.FallbackSwiped)
                        {
                            // Shows message "37" in the card's language.
                            Ppd.CanadianDebitOperation(CanadianDebitOperations.DisplayMessage, cardData.PreferredLanguage, "37", "0");
                            // Holds the message for 2000 ms before the reset.
                            ProcessHelper.ThreadSleep(2000);
                            // This branch returns just below, so the end-state step at the bottom
                            // of the method does not run for approvals.
                            Ppd.Reset();
                        }
                    }
                    else
                    {
                        // Credit approvals with response code "008" are voided; any other code
                        // gets a credit update.
                        if (pr.ResponseCode == "008")
                            InternalCreditVoid(cardData);
                        else
                            InternalCreditUpdate(cardData);
                    }
                }
                // Approved transactions end here.
                return;
            }
            else if (pr.Decision == HostDecision.Declined)
            {
                // Writes the declined result fields, flagging manually entered cards.
                SetDeclinedByHostResultFields(output, cardData, cardData.CardEntryMethod == CardEntryMethods.ManuallyEntered);
                // The debit transaction id goes into the results as well as the parameters.
                LibraryManager.Results.AddResult("TRANSACTIONID", XmlResponseUtilities.GetResponseValueByTag(XWebResponseFields.Debit_TransactionID, output));

                // The original result status decides whether a follow-up update is sent.
                string responseStatus = XmlResponseUtilities.GetResponseValueByTag(XWebResponseFields.OriginalResult, output);
                // Debit declines get a debit update unless the status is an error code.
                if (tran is DebitCardBasedTransactionCa)
                {
                    // Error status codes get no follow-up update.
                    if (!IsErrorResponseCode(responseStatus))
                    {
                        // Sends the debit update for a non-error decline.
                        InternalDebitUpdate(cardData);
                    }

                    // Bank code 877 clears the stored auto key-change token, so the next debit
                    // sale or return runs a key change first.
                    if (pr.BankResponseCode == "877")
                    {
                        // Saves an empty token, which never matches the current one.
                        ForceAutoDebitKeyChange();
                    }
                }
                else
                {
                    // Only EMV credit transactions other than offline captures, still marked for
                    // follow-up, get an update after a decline.
                    if (tran is IEmvTransaction && tran is CreditCardBasedTransaction && !(tran is CreditOfflineCapture) && tran.SendFollowupTransaction)
                    {
                        // Error status codes skip the credit update.
                        if (!IsErrorResponseCode(responseStatus))
                        {
                            // Send Credit update if void and they do not have the error response code
                            InternalCreditUpdate(cardData);
                        }
                    }
                }

                // Set by SupportsFeature to whether the device controls its own messages.
                bool usesDisplay;
                // Asks whether the device supports MessageControl.
                Ppd.SupportsFeature(Features.MessageControl, out usesDisplay);
                // Devices that support MessageControl are sent the fixed "050"/"06" bank response.
                if(usesDisplay)
                    Ppd.CanadianDebitOperation(CanadianDebitOperations.DisplayBankResponse, cardData.PreferredLanguage, "050", "06");
                // Declined transactions end here, so the end-state step below does not run for
                // them.
                return;
            }
            else if (pr.Decision != HostDecision.Approved)
            {
                // Send data status to reverse the Debit Transaction
                if (tran is DebitCardBasedTransactionCa)
                {
                    // If an original sale was not sent, don't perform a DebitVoid
                    if (tran.SendFollowupTransaction)
                    {
                        // A device ValidationFailed voids with the MAC-error reason; any other
                        // non-approval voids as MAC not received.
                        if (deviceResponseCode == ResponseCodes.ValidationFailed)
                        {
                            // Voids for a MAC error the device detected.
                            InternalDebitVoid(cardData, XWebVoidReasonCode.DebitCardMACError);
                        }
                        else
                        {
                            // Voids as MAC not received.
                            InternalDebitVoid(cardData, XWebVoidReasonCode.Mac_NotReceived);
                        }
                    }
                    // After any non-approved debit outcome the stored token is cleared, so keys
                    // are renewed before the next debit sale or return.
                    ForceAutoDebitKeyChange();
                }
                else
                {
                    // If an original sale was not sent, don't perform a CreditVoid
                    if (tran.SendFollowupTransaction)
                    {
                        // Credit transactions are voided only if the original was actually sent.
                        InternalCreditVoid(cardData);
                    }
                }

                // The swiped flag of the result fields is set only when the device step ended in
                // SwipeConflict.
                SetValidationFailedResultFields(output, cardData,
                    cardData.CardEntryMethod == CardEntryMethods.ManuallyEntered, true,
                    deviceResponseCode == ResponseCodes.SwipeConflict);
            }

            // Last Chance to handle destination specific end state
            if (cardData.CardEntryMethod == CardEntryMethods.Swiped || cardData.CardEntryMethod == CardEntryMethods.FallbackSwiped)
            {
                // Reached after the third branch above, or when the host approved but the device
                // step did not succeed; swiped cards then show message "38" for 3000 ms and reset.
                Ppd.CanadianDebitOperation(CanadianDebitOperations.DisplayMessage, cardData.PreferredLanguage, "38", "0");
                // Holds the message for 3000 ms.
                ProcessHelper.ThreadSleep(3000);
                // Resets the pin pad after the message.
                Ppd.Reset();
            }
        }

        /// <summary>
        /// Keeps the base class's classification of error response codes unchanged.
        /// </summary>
        internal override bool IsErrorResponseCode(string responseCode)
        {
            // Defers entirely to the base class.
            return base.IsErrorResponseCode(responseCode);
        }

        /// <summary>
        /// Checked in order and first match wins; any transaction not listed, such as voids,
        /// updates and key changes, maps to KeyChange.
        /// </summary>
        private static TransactionTypes GetTransactionType(TransactionBase tran)
        {
            // Debit returns map to DebitRefund.
            if (tran is DebitReturnCa)
                return TransactionTypes.DebitRefund;
            // Debit sales map to DebitPurchase.
            if (tran is DebitSaleCa)
                return TransactionTypes.DebitPurchase;
            // Credit sales map to CreditPurchase.
            if (tran is CreditSale)
                return TransactionTypes.CreditPurchase;
            // Credit returns map to CreditRefund.
            if (tran is CreditReturn)
                return TransactionTypes.CreditRefund;
            // Credit authorisations map to CreditAuth.
            if (tran is CreditAuth)
                return TransactionTypes.CreditAuth;
            // Offline captures map to CreditOfflineCapture.
            if (tran is CreditOfflineCapture)
                return TransactionTypes.CreditOfflineCapture;

            // CompleteDeviceInteraction therefore treats these fallback types as non-debit and
            // skips the reply MAC check for them.
            return TransactionTypes.KeyChange;
        }

        /// <summary>
        /// Returns the same certification id for every card, including the null card passed by
        /// DebitKeyChange.
        /// </summary>
        protected override string GetEmvCertificationId(SecureCardData card)
        {
            // A fixed id, independent of the card.
            return "XL2V1.0";
        }

        /// <summary>
        /// Writes each non-empty key from the reply to storage under the debit MID; empty or null
        /// keys leave the stored value unchanged.
        /// </summary>
        protected void SaveReceivedKeyValues(CaEmvProcessorResponse pr)
        {
            // An empty or missing PIN key keeps the stored one.
            if (!String.IsNullOrEmpty(pr.PinKey))
            {
                // Stores the PIN key under the debit MID.
                XLSettings.SetPinKey(pr.PinKey, GetDebitMidForDevice());
            }
            // An empty or missing field key keeps the stored one.
            if (!String.IsNullOrEmpty(pr.FieldKey))
            {
                // Stores the field key under the debit MID.
                XLSettings.SetFieldKey(pr.FieldKey, GetDebitMidForDevice());
            }
            // An empty or missing MAC key keeps the stored one.
            if (!String.IsNullOrEmpty(pr.MacKey))
            {
                // Stores the MAC key under the debit MID.
                XLSettings.SetMacKey(pr.MacKey, GetDebitMidForDevice());
            }
        }

        /// <summary>
        /// The reverse of SaveReceivedKeyValues: fills only the keys the reply left empty, from
        /// storage under the debit MID.
        /// </summary>
        protected void LoadKeyValues(ref CaEmvProcessorResponse pr)
        {
            // Keys the gateway sent are kept as they are.
            if (String.IsNullOrEmpty(pr.PinKey))
            {
                // Reads the stored PIN key straight into the response field.
                XLSettings.GetPinKey(out pr.PinKey, GetDebitMidForDevice());
            }
            // Only an empty field key is filled.
            if (String.IsNullOrEmpty(pr.FieldKey))
            {
                // Reads the stored field key into the response field.
                XLSettings.GetFieldKey(out pr.FieldKey, GetDebitMidForDevice());
            }
            // Only an empty MAC key is filled.
            if (String.IsNullOrEmpty(pr.MacKey))
            {
                // Reads the stored MAC key into the response field.
                XLSettings.GetMacKey(out pr.MacKey, GetDebitMidForDevice());
            }
        }

        /// <summary>
        /// Advances or overwrites the stored POS sequence number after a debit or key-change reply.
        /// For example, bank code "899" with "000123" stores "000123", "000" adds one, and "064" or
        /// "898" leave it unchanged.
        /// </summary>
        protected void UpdatePosSequenceNumber(TransactionTypes tranType, string bankResponseCode, string responsePosSequencNo)
        {
            // Fatal Host Error, not recoverable, so we should not modify.
            if (string.IsNullOrEmpty(bankResponseCode) || bankResponseCode == "898")
                return;

            // Only debit purchases, refunds, their corrections and key changes touch the sequence
            // number.
            if (tranType != TransactionTypes.DebitPurchase &&
                tranType != TransactionTypes.DebitRefund &&
                tranType != TransactionTypes.DebitPurchaseCorrection &&
                tranType != TransactionTypes.DebitRefundCorrection &&
                tranType != TransactionTypes.KeyChange)
                return;

            // Key not available or settlement in progress, the host wants the old pos sequence number
            if (bankResponseCode == "064")
                return;

            // 899 is a recoverable error,
            // 000, 002, 004, 006, and 008 are all "approved" trans.
            // 001, 003, 005, 007, and 009 were "declined", but processed.
            if (bankResponseCode == "899" && !String.IsNullOrEmpty(responsePosSequencNo))
                XLSettings.SavePosSequenceNo(responsePosSequencNo, GetDebitMidForDevice());
            else
                XLSettings.IncrementPosSequenceNo(GetDebitMidForDevice());
        }

        /// <summary>
        /// Returns the stored POS sequence number for the debit MID; the debug parameter adds one
        /// once before the read.
        /// </summary>
        protected override string GetPosSequenceNumber()
        {
            // The debug switch works only once, on the first call that finds it.
            if (LibraryManager.Parameters.ContainsKey("DEBUGINCORRECTPOSSEQUENCENO"))
            {
                // Adds one to the stored sequence number before it is read.
                XLSettings.IncrementPosSequenceNo(GetDebitMidForDevice());
                // Removing the parameter means later calls in the same run return the normal
                // value.
                LibraryManager.Parameters.Remove("DEBUGINCORRECTPOSSEQUENCENO");
            }
            // Reads the value from storage on every call.
            return XLSettings.GetPosSequenceNo(GetDebitMidForDevice());
        }

	    /// <summary>
	    /// Forces a key change before the next debit sale or return by storing a token that cannot
	    /// match.
	    /// </summary>
	    public override void ForceAutoDebitKeyChange()
	    {
            // The current token always contains two colons, so it can never equal this empty
            // string and AutoDebitKeyChangeNeeded will return true.
            SaveAutoDebitKeyChange("");
	    }

        /// <summary>
        /// The saved token is what AutoDebitKeyChangeNeeded compares against the current one.
        /// </summary>
        public override void SaveAutoDebitKeyChange(string autoKeyChangeToken)
        {
            // Stores the token as a single setting, not under the debit MID.
            XLSettings.SaveSetting("AutoKeyChangeToken", autoKeyChangeToken);
        }

        /// <summary>
        /// Returns true only for DEBITSALE or DEBITRETURN requests, compared without case, whose
        /// current token differs from the saved one; the out value is the token to save once the
        /// key change succeeds.
        /// </summary>
        public override bool AutoDebitKeyChangeNeeded(out string currentAutoKeyChangeToken)
	    {
	        // Stays empty when there is no TRANSACTIONTYPE parameter, so no key change is needed.
	        string transactionType = "";

            // The saved token is read through a new XpressLinkSettings instance.
            XpressLinkSettings settings = new XpressLinkSettings();
            // TRANSACTIONTYPE is optional here, unlike the direct index used in
            // StartDeviceInteraction.
            if (LibraryManager.Parameters.ContainsKey("TRANSACTIONTYPE"))
                transactionType = LibraryManager.Parameters["TRANSACTIONTYPE"];

            // Loads the token saved by the last key change or by ForceAutoDebitKeyChange.
            string savedAutoKeyChangeToken = settings.LoadSetting("AutoKeyChangeToken");

            // Builds the current token for the caller to save later.
            currentAutoKeyChangeToken = GetCurrentAutoKeyChangeToken();

            // Upper-cases the type, so "debitsale" also matches.
            if (transactionType.ToUpper() == "DEBITSALE" || transactionType.ToUpper() == "DEBITRETURN")
            {
                // Builds the token a second time for the comparison, which reads the device serial
                // number again.
                if (GetCurrentAutoKeyChangeToken() == savedAutoKeyChangeToken)
                    return false;
                // A different token means a key change is needed.
                return true;
            }
            // Any other transaction type needs no key change.
            return false;
	    }

        /// <summary>
        /// Joins the debit serial number, XWEBID and XWEBTERMINALID with colons; for example "S1",
        /// "X" and "T" give "S1:X:T", and missing parameters leave empty parts.
        /// </summary>
        public override string GetCurrentAutoKeyChangeToken()
        {
            // Stays empty without an XWEBID parameter.
            string xwebId = "";
            // Stays empty without an XWEBTERMINALID parameter.
            string xwebTerminalId = "";

            // Filled by the device call below.
            string debitSerialNo;
            // The serial number is trimmed only when the device call succeeds.
            if (Ppd.GetCanadianDebitSerialNo(out debitSerialNo) == ResponseCodes.Success)
            {
                // Trims the serial number the device returned.
                debitSerialNo = debitSerialNo.Trim();
            }
            // Trims the XWEBID value when present.
            if (LibraryManager.Parameters.ContainsKey("XWEBID"))
            {
                // Removes surrounding whitespace from the id.
                xwebId = LibraryManager.Parameters["XWEBID"].Trim();
            }
            // Trims the XWEBTERMINALID value when present.
            if (LibraryManager.Parameters.ContainsKey("XWEBTERMINALID"))
            {
                // Removes surrounding whitespace from the terminal id.
                xwebTerminalId = LibraryManager.Parameters["XWEBTERMINALID"].Trim();
            }
            // A change in any of the three parts changes the token and triggers a key change on
            // the next debit sale or return.
            return debitSerialNo + ":" + xwebId + ":" + xwebTerminalId;
        }

        /// <summary>
        /// Builds and sends a DebitVoidCa for the given reason; Success only when the gateway
        /// accepts the void, and a transport failure returns Failure without writing result fields.
        /// </summary>
        protected virtual InternalTransactionResult InternalDebitVoid(CaEmvCardData cardData, XWebVoidReasonCode reason)
        {
            // The void is built around the shared Processor.
            var tran = new DebitVoidCa(Processor);
            // Fills the common fields first and returns at once on any non-success.
            InternalTransactionResult result = AssignBaseFields(tran, cardData);
            if (result != InternalTransactionResult.Success)
                return result;
            // Fills the Canadian specific fields; a failure here returns before the void is sent.
            result = AssignTranSpecificFields(tran, cardData);
            if (result != InternalTransactionResult.Success)
                return result;
            // Records why the void is sent.
            tran.ReasonCode = reason;

            // Marks the void as a generated follow-up transaction.
            tran.TransactionGeneration = 1;

            // Makes sure the debit block exists, defaulting the account type to Non_Visa.
            if (tran.CanadianDebitData == null)
            {
                // A fresh debit block uses the transaction's certification id.
                tran.CanadianDebitData = new CanadianDebitElements(tran.CertificationId);
                // Non_Visa is the default account type for a new debit block.
                tran.CanadianDebitData.BankAccountType = XWebDebitAccountType.Non_Visa;
            }

            // Uses the card's MAC only when no MAC was set yet, and pairs it with the fixed POS
            // sequence number "100".
            if (String.IsNullOrEmpty(tran.CanadianDebitData.MessageAuthenticationCode))
            {
                // Copies the card's MAC onto the void.
                tran.CanadianDebitData.MessageAuthenticationCode = cardData.MacValue;
                // The fixed "100" goes in only on this path.
                tran.CanadianDebitData.POSSequenceNumber = "100";
            }

            // Filled with the gateway reply by ProcessTransaction.
            string output;
            // ProcessTransaction fills output with the gateway reply.
            if (ProcessTransaction(tran, out output))
            {
                // Reads the original result status from the reply.
                string responseStatus = XmlResponseUtilities.GetResponseValueByTag(XWebResponseFields.OriginalResult, output);
                // The transaction decides whether its status counts as success.
                if (tran.TransactionSuccessful(responseStatus))
                {
                    // Writes receipt results without the first flag set that the update methods
                    // use.
                    SetReceiptResult(false, output);
                    // Success means the gateway accepted the void.
                    return InternalTransactionResult.Success;
                }
                // Any other status writes declined result fields.
                SetDeclinedByHostResultFields(output, cardData, false);
            }
            // Reached after a decline or a failed send.
            return InternalTransactionResult.Failure;
        }

        /// <summary>
        /// Builds and sends a DebitUpdateCa for the card; returns Success whenever the fields could
        /// be assigned, and the update's own outcome is written to the results.
        /// </summary>
        protected virtual InternalTransactionResult InternalDebitUpdate(CaEmvCardData cardData)
	    {
	        // The update is built around the shared Processor.
	        var tran = new DebitUpdateCa(Processor);
		    // Fills the common fields first and returns at once on any non-success.
		    InternalTransactionResult result = AssignBaseFields(tran, cardData);
            if (result != InternalTransactionResult.Success)
	            return result;
            // A failure in the specific fields returns before anything is sent.
            result = AssignTranSpecificFields(tran, cardData);
            if (result != InternalTransactionResult.Success)
                return result;
 
			// Marks the update as a generated follow-up transaction.
			tran.TransactionGeneration = 1;

			// Filled with the gateway reply.
			string output;
            // The reply is parsed below whether or not the send succeeded.
            var success = ProcessTransaction(tran, out output);
			// Finally, set the result.
            var responseStatus = XmlResponseUtilities.GetResponseValueByTag(XWebResponseFields.OriginalResult, output);
		    // Both the send and the status must succeed for receipt results.
		    if (success && tran.TransactionSuccessful(responseStatus))
		    {
                // Writes receipt results for a successful update.
                SetReceiptResult(true, output);
		    }
		    else
		    {
                // Any other outcome writes error results.
                SetErrorResults(output, cardData, false, true);
			}

            // Success means the update was sent, not that it was approved.
            return InternalTransactionResult.Success;
	    }

        /// <summary>
        /// Builds and sends a CreditVoidCa with reason Unknown; returns Success once the fields are
        /// assigned, with the outcome written to the results.
        /// </summary>
        protected virtual InternalTransactionResult InternalCreditVoid(CaEmvCardData cardData)
	    {
            // The void is built around the shared Processor.
            var tran = new CreditVoidCa(Processor);
            // Fills the common fields first and returns at once on any non-success.
            InternalTransactionResult result = AssignBaseFields(tran, cardData);
            if (result != InternalTransactionResult.Success)
                return result;
            // A failure in the specific fields returns before anything is sent.
            result = AssignTranSpecificFields(tran, cardData);
            if (result != InternalTransactionResult.Success)
                return result;
            // Credit voids always carry the Unknown reason.
            tran.ReasonCode = XWebVoidReasonCode.Unknown;
            // Marks the void as a generated follow-up transaction.
            tran.TransactionGeneration = 1;

            // Filled with the gateway reply.
            string output;
            // A failed send writes error results.
            if (ProcessTransaction(tran, out output))
		    {
		        // Reads the original result status from the reply.
		        string responseStatus = XmlResponseUtilities.GetResponseValueByTag(XWebResponseFields.OriginalResult, output);
                // The transaction decides whether its status counts as success.
                if (tran.TransactionSuccessful(responseStatus))
		        {
                    // An accepted void writes approved fields and then reports a failure, so the
                    // caller sees the original transaction as reversed.
                    SetApprovedResultFields(output, cardData);
                    // Reports "Transaction Reversed" after the approved fields.
                    LibraryManager.Results.ReportFailure("Transaction Reversed", "Function");
		        }
                else
                    SetDeclinedByHostResultFields(output, cardData, false);
            }
            else
            {
                // Error results for a failed send.
                SetErrorResults(output, cardData, false, true);
            }


            // Success means the void was attempted, not that it was accepted.
            return InternalTransactionResult.Success;
        }

        /// <summary>
        /// Builds and sends a CreditUpdateCa marked as an internal update, writes the outcome to
        /// the results, and then checks for a signature prompt whatever the outcome.
        /// </summary>
        protected virtual InternalTransactionResult InternalCreditUpdate(CaEmvCardData cardData)
		{
            // The update is built around the shared Processor.
            var tran = new CreditUpdateCa(Processor);
            // Fills the common fields first and returns at once on any non-success.
            InternalTransactionResult result = AssignBaseFields(tran, cardData);
            if (result != InternalTransactionResult.Success)
                return result;
            // A failure in the specific fields returns before anything is sent.
            result = AssignTranSpecificFields(tran, cardData);
            if (result != InternalTransactionResult.Success)
                return result;
			// Flags the update as sent by this handler itself.
			tran.InternalUpdate = true;
            // Marks the update as a generated follow-up transaction.
            tran.TransactionGeneration = 1;

			// Send a CreditUpdate
            string output;
            // The reply is parsed below whether or not the send succeeded.
            var success = ProcessTransaction(tran, out output);

            // Finally, set the result.
            var responseStatus = XmlResponseUtilities.GetResponseValueByTag(XWebResponseFields.OriginalResult, output);
            // Both the send and the status must succeed for receipt results.
            if (success && tran.TransactionSuccessful(responseStatus))
			{
                // Writes receipt results for a successful update.
                SetReceiptResult(true, output);
			}
			else
			{
                // Any other outcome writes error results.
                SetErrorResults(output, cardData, false, true);
            }
            
            //Check if we need to prompt the user for a signature
			PromptTransactionSignature(output);

            // Success means the update was attempted.
            return InternalTransactionResult.Success;
		}

        /// <summary>
        /// Asks the gateway for new debit keys, has the device validate the reply and load them,
        /// stores the keys and the auto key-change token, and writes the results. Any exception
        /// returns Failure.
        /// </summary>
        public override InternalTransactionResult DebitKeyChange()
        {
            // The key-change request is built around the shared Processor.
            var tran = new DebitKeyChangeCa(Processor);
            // Stays SwipeConflict when the send fails, so that path ends in Failure.
            ResponseCodes localResponseCode = ResponseCodes.SwipeConflict;
            // Filled with the gateway reply.
            string gatewayResponse;
            // Filled by the device through the validation call.
            MacValidationResults macValidationResults = default(MacValidationResults);

            // Any exception, including from the date Substring calls, is caught below and turned
            // into Failure.
            try
            {
                // Resets the result code inside the try block.
                localResponseCode = ResponseCodes.SwipeConflict;

                // Setup the base transaction
                AssignBaseFields(tran, null);

                // refresh ppd
                Ppd = new PinPadDevice2();

                // The request declares swiped-card track capabilities.
                tran.TrackCapabilities = GetConfiguredTrackCapabilities(false, CardEntryMethods.Swiped);
                // GetEmvCertificationId ignores its card argument, so null is accepted here.
                tran.CertificationId = GetEmvCertificationId(null);

                // Only a gateway result of "028" lets the key change go on; any other result
                // writes common results and returns Failure.
                if (ProcessTransaction(tran, out gatewayResponse))
                {
                    // Any other gateway result stops the key change.
                    if (XmlResponseUtilities.GetResponseValueByTag(XWebResponseFields.OriginalResult, gatewayResponse) != "028")
                    {
                        // Writes common results without card data.
                        SetCommonResults(gatewayResponse, (SecureCardData)null, false, false);
                        // A gateway result other than "028" ends in Failure.
                        return InternalTransactionResult.Failure;
                    }

                    // Filled with the device MID, which the validation call needs.
                    string mid;
                    // The key change cannot continue without the device MID.
                    localResponseCode = Ppd.GetDeviceMid(out mid);
                    // A failed MID read returns Failure.
                    if (localResponseCode != ResponseCodes.Success)
                        return InternalTransactionResult.Failure;

                    // Raw gateway date, reordered below.
                    string date = XmlResponseUtilities.GetResponseValueByTag(XWebResponseFields.GMTTransactionDate, gatewayResponse);
                    // Raw gateway time; a local fallback is used below if empty.
                    string time = XmlResponseUtilities.GetResponseValueByTag(XWebResponseFields.GMTTransactionTime, gatewayResponse);
                    // Needs at least six characters; for example "031524" becomes "24" + "03" +
                    // "15" = "240315". A shorter value makes Substring throw and the catch returns
                    // Failure.
                    if (!String.IsNullOrEmpty(date))
                    {
                        // Moves the last two characters to the front.
                        date = date.Substring(4, 2) + date.Substring(0, 2) + date.Substring(2, 2);
                    }
                    else
                    {
                        // Without a gateway date, the current UTC time converted to the "Eastern
                        // Standard Time" zone is used, formatted yyMMdd.
                        date = TimeZoneInfo.ConvertTimeBySystemTimeZoneId(DateTime.UtcNow, "Eastern Standard Time").ToString("yyMMdd");
                    }
                    // An empty time also falls back to the converted clock.
                    if (String.IsNullOrEmpty(time))
                    {
                        // Formatted HHmmss from the same zone.
                        time = TimeZoneInfo.ConvertTimeBySystemTimeZoneId(DateTime.UtcNow, "Eastern Standard Time").ToString("HHmmss");
                    }
                    // The PIN key comes from the reply field Debit_OriginalKey.
                    string pinKey = XmlResponseUtilities.GetResponseValueByTag(XWebResponseFields.Debit_OriginalKey, gatewayResponse);
                    // The MAC the device validates the reply against.
                    string macValue = XmlResponseUtilities.GetResponseValueByTag(XWebResponseFields.MessageAuthenticationCode, gatewayResponse);
                    // Field key from the reply.
                    string fieldKey = XmlResponseUtilities.GetResponseValueByTag(XWebResponseFields.FieldKey, gatewayResponse);
                    // MAC key from the reply.
                    string macKey = XmlResponseUtilities.GetResponseValueByTag(XWebResponseFields.MACKey, gatewayResponse);

                    //Key Exchange does not use these values during Response MAC validation.  Required field only.
                    CaEmvProcessorResponse pr = new CaEmvProcessorResponse();
                    // pr is used to store the keys through SaveReceivedKeyValues.
                    pr.FieldKey = XmlResponseUtilities.GetResponseValueByTag(XWebResponseFields.FieldKey, gatewayResponse);
                    // Same MAC key as read above.
                    pr.MacKey = XmlResponseUtilities.GetResponseValueByTag(XWebResponseFields.MACKey, gatewayResponse);
                    // Same PIN key as read above.
                    pr.PinKey = XmlResponseUtilities.GetResponseValueByTag(XWebResponseFields.Debit_OriginalKey, gatewayResponse);
                    // The keys are stored before the device validates them, so they stay stored
                    // even if the device later fails to load them.
                    SaveReceivedKeyValues(pr);
                    
                    // The AuthResponse field is passed in the validation call's second value slot.
                    string response = XmlResponseUtilities.GetResponseValueByTag(XWebResponseFields.AuthResponse, gatewayResponse);
                    // Uses English, fixed codes "00" and "007", the device MID and the KeyChange
                    // type, with all new-key flags false.
                    localResponseCode = Ppd.GetCanadianDebitResponseValidation(
                        Languages.English, macValue, response,
                        fieldKey, pinKey, macKey, "00", "007",
                        null, mid, date, time, TransactionTypes.KeyChange, null, null, out macValidationResults,
                        false, false, false);

                    // Only a successful device validation saves the new token.
                    if (localResponseCode == ResponseCodes.Success)
                    {
                        // Writes the approved result fields without card data.
                        SetApprovedResultFields(gatewayResponse, null);
                        // Saves the current token, so the automatic check in PrepareForTransaction
                        // stops firing.
                        SaveAutoDebitKeyChange(GetCurrentAutoKeyChangeToken());
                    }
                    else
                    {
                        // Reports that the device could not load the keys.
                        LibraryManager.Results.ReportFailure("Device unable to load new keys", "Function");
                    }

                    // Common results are written on both validation outcomes.
                    SetCommonResults(gatewayResponse, (SecureCardData)null, false, false);
                    // BankResponseCode and PosSequenceNo are not set on pr in this method, so this
                    // call gets whatever the new response object holds.
                    UpdatePosSequenceNumber(TransactionTypes.KeyChange, pr.BankResponseCode, pr.PosSequenceNo);
                    // Adds the raw gateway reply to the results.
                    LibraryManager.Results.AddResult("#GatewayResponse", gatewayResponse);
                    // Adds the device result code as text.
                    LibraryManager.Results.AddResult("Results", localResponseCode.ToString());
                }
                else
                {
                    // A failed send writes error results.
                    SetErrorResults(gatewayResponse, null, false, true);
                }

                // Success only when the device validated the reply.
                if (localResponseCode == ResponseCodes.Success)
                    return InternalTransactionResult.Success;

                // Every other outcome is Failure.
                return InternalTransactionResult.Failure;
            }
            catch
            {
                // Any exception ends the key change with Failure and does not add results of its
                // own.
                return InternalTransactionResult.Failure;
            }
        }
	}
}
