/*
 * Runs US EMV card transactions between the pin pad, the gateway and the shared results store.
 * StartDeviceInteraction prompts for the transaction type, applies debit, void and cashback rules
 * and reads the card. GetTransaction and AssignBaseFields then build an EMV gateway transaction
 * from the card's tags. PrepareProcessorResponseData and CompleteDeviceInteraction turn the
 * gateway reply into issuer tags and hand them back to the card. Contactless credit and debit
 * voids and updates are overridden to send their own EMV messages, while other entry methods defer
 * to the base handler. The CA key file version is cached once StartDeviceInteraction has run on an
 * RbaEmv pin pad; until then, AssignBaseFields asks GetCapkFileVersion.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Windows;
using Common.Data.Utilities.DeviceUpdateRequest;
using Common.Utilities.Auxiliary;
using Common.Utilities.CommonInterfaces;
using Common.Utilities.Logging;
using Common.Utilities.Security.Data;
using Common.Utilities.Security.Data.EMV;
using Common.Utilities.Settings;
using Common.Utilities.Utilities;
using VelraLio.Hardware.PinPad.Devices;
using VelraLio.Hardware.PinPad.Devices.Serial.Ingenico.Rba;
using VelraLio.Hardware.PinPad.Emv;
using VelraLio.Hardware.PinPad.Emv.Us;
using VelraLio.Hardware.PinPad.Helper;
using VelraLio.Transactions;
using VelraLio.Transactions.Helper;
using VelraLio.Transactions.XWeb.Common;
using VelraLio.Transactions.XWeb.US;
using VelraLio.XpressLink2.Helper;
using VelraLio.XpressLink2.Interfaces;
using VelraLio.XpressLink2.UI.Interfaces;
using VelraLio.Hardware.PinPad;
using VelraLio.XpressLink2.Handlers.Canada;
using VelraLio.Transactions.XWeb.GatewayHealthCheck;
using VelraLio.Transactions.XWeb.OfflineHealthAudit;
using Utility = VelraLio.XpressLink2.Helper.Utility;

namespace VelraLio.XpressLink2.Handlers.US
{
    using Common = global::Common;

    /// <summary>
    ///     US EMV Handler
    /// </summary>
    internal class UsEmvHandler : UsHandler
    {
        /// <summary>
        /// Set at the end of StartDeviceInteraction only when the pin pad is an RbaEmv.
        /// AssignBaseFields uses it when it is not empty and otherwise falls back to
        /// GetCapkFileVersion.
        /// </summary>
        private string cachedCAKeyFileVersion = "";

        /// <summary>
        /// All dependencies go to the base handler; this class adds no state of its own beyond the
        /// cached CA key version.
        /// </summary>
        public UsEmvHandler(IUiFactory uiFactory, IPinPadDevice2 pinPadInterface, IProcessor processor, IProcessHelper processHelper, IDeviceUpdateAppStarter deviceUpdateAppStarter, IUpdateRequestUtilities updateRequestUtilities, IProcessMonitor processMonitor)
            : base(uiFactory, pinPadInterface, processor, processHelper, deviceUpdateAppStarter, updateRequestUtilities, processMonitor)
        {
        }

        /// <summary>
        /// Only proximity-reader card data gets the EMV void built here. The void result is written
        /// through the result-setting helpers, not through the return value.
        /// </summary>
        protected override InternalTransactionResult InternalCreditVoid(UsEmvCardData cardData)
        {
            // Chip, swiped and manual entries keep the base void behaviour.
            if (cardData.CardEntryMethod != CardEntryMethods.ProximityReader)
            {
                return base.InternalCreditVoid(cardData);
            }

            CreditVoidEmvUs tran = new CreditVoidEmvUs(Processor);
            // Base fields come first so that the EMV data copied from the tags is in place before
            // transaction-specific fields are added. A non-success result from either step is
            // returned as is, and no gateway call is made.
            InternalTransactionResult initResponse = AssignBaseFields(tran, cardData);
            if (initResponse != InternalTransactionResult.Success)
            {
                return initResponse;
            }

            initResponse = AssignTranSpecificFields(tran, cardData);
            if (initResponse != InternalTransactionResult.Success)
            {
                return initResponse;
            }

            // Each of these six tags is copied only when the card data holds it, so an absent tag
            // leaves the transaction field untouched instead of setting it to an empty value.
            if (cardData.Tags.ContainsKey(EmvTags.InternalIssuerScriptResults))
            {
                tran.EMVIssuerScriptResults = Common.Utilities.Utilities.StringUtilities.GetHexString(this.GetTagValue(cardData, EmvTags.InternalIssuerScriptResults));
            }

            if (cardData.Tags.ContainsKey(EmvTags.IssuerApplicationData))
            {
                tran.EMVIssuerApplicationData = Common.Utilities.Utilities.StringUtilities.GetHexString(this.GetTagValue(cardData, EmvTags.IssuerApplicationData));
            }

            if (cardData.Tags.ContainsKey(EmvTags.ApplicationCryptogram))
            {
                tran.EMVApplicationCryptogram = Common.Utilities.Utilities.StringUtilities.GetHexString(this.GetTagValue(cardData, EmvTags.ApplicationCryptogram));
            }

            if (cardData.Tags.ContainsKey(EmvTags.CryptogramInformationData))
            {
                tran.EMVCryptogramInformationData = Common.Utilities.Utilities.StringUtilities.GetHexString(GetTagValue(cardData, EmvTags.CryptogramInformationData));
            }

            if (cardData.Tags.ContainsKey(EmvTags.TerminalVerificationResults))
            {
                tran.EMVTerminalVerificationResults = Common.Utilities.Utilities.StringUtilities.GetHexString(GetTagValue(cardData, EmvTags.TerminalVerificationResults));
            }

            if (cardData.Tags.ContainsKey(EmvTags.TransactionStatusInformation))
            {
                tran.EMVTransactionStastusInformation = Common.Utilities.Utilities.StringUtilities.GetHexString(GetTagValue(cardData, EmvTags.TransactionStatusInformation));
            }

            // A credit void always uses the plain void reason code and generation 1. The debit
            // void below takes its reason from the caller instead.
            tran.ReasonCode = XWebVoidReasonCode.Void;
            tran.TransactionGeneration = 1;
            string transactionResponse;
            // A false result is treated as a communication failure, and the response text is
            // handed to SetErrorResults. A true result is parsed for the response action.
            if (ProcessTransaction(tran, out transactionResponse))
            {
                // A non-empty contactless indicator in the gateway reply sets the entry method to
                // proximity reader on the card data used for the result fields.
                if (!string.IsNullOrEmpty(XmlResponseUtilities.GetResponseValueByTag(XWebResponseFields.ContactlessIndicator, transactionResponse)))
                {
                    cardData.CardEntryMethod = CardEntryMethods.ProximityReader;
                }
                string transactionResult = XmlResponseUtilities.GetResponseValueByTag(XWebResponseFields.ResponseAction, transactionResponse);
                // TransactionSuccessful decides approval from the response action value alone.
                if (tran.TransactionSuccessful(transactionResult))
                {
                    // The approved fields are set first, and then a failure entry labelled
                    // "Transaction Reversed" is added to the results.
                    SetApprovedResultFields(transactionResponse, cardData);
                    LibraryManager.Results.ReportFailure("Transaction Reversed", "Function");
                }
                else
                {
                    // The final argument passed as true is shared with the update and debit paths
                    // that call the same helper.
                    SetDeclinedByHostResultFields(transactionResponse, cardData, true);
                }
            }
            else
            {
                // Both flags are true here, as in every SetErrorResults call in this class.
                SetErrorResults(transactionResponse, cardData, true, true);
            }
            // Success here means only that the void was built and attempted. Approval, decline or
            // error is carried in the result fields.
            return InternalTransactionResult.Success;
        }

        /// <summary>
        /// The proximity-reader credit update is sent as an internal update at generation 1,
        /// carrying the issuer script results in its EmvData.
        /// </summary>
        protected override InternalTransactionResult InternalCreditUpdate(UsEmvCardData cardData)
        {
            // Only contactless entries take the EMV path; all other entry methods keep the base
            // update.
            if (cardData.CardEntryMethod != CardEntryMethods.ProximityReader)
            {
                return base.InternalCreditUpdate(cardData);
            }

            CreditUpdateEmvUs tran = new CreditUpdateEmvUs(Processor);
            InternalTransactionResult initResponse = AssignBaseFields(tran, cardData);
            if (initResponse != InternalTransactionResult.Success)
            {
                return initResponse;
            }

            initResponse = AssignTranSpecificFields(tran, cardData);
            if (initResponse != InternalTransactionResult.Success)
            {
                return initResponse;
            }

            // InternalUpdate and TransactionGeneration are set after the field assignment, so they
            // are not overwritten by it.
            tran.InternalUpdate = true;
            tran.TransactionGeneration = 1;

            // Unlike in the void, the issuer script results go into the EmvData block rather than
            // onto the transaction itself.
            if (cardData.Tags.ContainsKey(EmvTags.InternalIssuerScriptResults))
            {
                tran.EmvData.EMVIssuerScriptResults = Common.Utilities.Utilities.StringUtilities.GetHexString(GetTagValue(cardData, EmvTags.InternalIssuerScriptResults));
            }
            string updateResponse;
            bool success = false;
            // With DebugFailBeforeGatewayCommAfterSecondGenAc set, the gateway is never called and
            // a fixed error text stands in for the response. With the After flag set, the call is
            // made but its reply is blanked and treated as failed. Both flags lead to
            // SetErrorResults.
            if (LibraryManager.Parameters.ContainsKey(XLParam.DebugFailBeforeGatewayCommAfterSecondGenAc))
            {
                updateResponse = "Error Communicating with Host";
            }
            else
            {
                success = ProcessTransaction(tran, out updateResponse);
                if (LibraryManager.Parameters.ContainsKey(XLParam.DebugFailAfterGatewayCommAfterSecondGenAc))
                {
                    updateResponse = "";
                    success = false;
                }
            }
            // Only a completed call, debug flags included, goes on to response parsing.
            if (success)
            {
                string transactionResult = XmlResponseUtilities.GetResponseValueByTag(XWebResponseFields.ResponseAction, updateResponse);
                if (tran.TransactionSuccessful(transactionResult))
                {
                    // An approved update sets only the receipt result, not the full approved
                    // result fields used by the void.
                    SetReceiptResult(true, updateResponse);
                }
                else
                {
                    SetDeclinedByHostResultFields(updateResponse, cardData, true);
                }
            }
            else
            {
                SetErrorResults(updateResponse, cardData, true, true);
            }

            // Prompt for signature if given
            PromptTransactionSignature(updateResponse);
            // The result of the update is reported through the result fields; the method itself
            // returns Success whenever the transaction fields were assigned.
            return InternalTransactionResult.Success;
        }

        /// <summary>
        /// The contactless debit void is the one override here whose return value reflects the
        /// outcome. Only an approved void returns Success.
        /// </summary>
        protected override InternalTransactionResult InternalDebitVoid(UsEmvCardData cardData, XWebVoidReasonCode reason)
        {
            // Non-contactless debit voids go to the base, with the caller's reason passed along.
            if (cardData.CardEntryMethod != CardEntryMethods.ProximityReader)
            {
                return base.InternalDebitVoid(cardData, reason);
            }

            //Clear the form factor tag as it is not required for void transaction
            cardData.Tags[EmvTags.FormFactorIndicator] = null;

            // The form factor tag was set to null above, so GetTagValue returns null for it during
            // field assignment. AssignTranSpecificFields also clears the form factor for DebitVoid
            // transactions.
            DebitVoidEmvUs tran = new DebitVoidEmvUs(Processor);
            InternalTransactionResult initResponse = AssignBaseFields(tran, cardData);
            if (initResponse != InternalTransactionResult.Success)
            {
                return initResponse;
            }

            initResponse = AssignTranSpecificFields(tran, cardData);
            if (initResponse != InternalTransactionResult.Success)
            {
                return initResponse;
            }

            // As in the credit void, each EMV tag is copied only when present in the card's tags.
            if (cardData.Tags.ContainsKey(EmvTags.InternalIssuerScriptResults))
            {
                tran.EMVIssuerScriptResults = Common.Utilities.Utilities.StringUtilities.GetHexString(GetTagValue(cardData, EmvTags.InternalIssuerScriptResults));
            }

            if (cardData.Tags.ContainsKey(EmvTags.IssuerApplicationData))
            {
                tran.EMVIssuerApplicationData = Common.Utilities.Utilities.StringUtilities.GetHexString(GetTagValue(cardData, EmvTags.IssuerApplicationData));
            }

            if (cardData.Tags.ContainsKey(EmvTags.ApplicationCryptogram))
            {
                tran.EMVApplicationCryptogram = Common.Utilities.Utilities.StringUtilities.GetHexString(GetTagValue(cardData, EmvTags.ApplicationCryptogram));
            }

            if (cardData.Tags.ContainsKey(EmvTags.CryptogramInformationData))
            {
                tran.EMVCryptogramInformationData = Common.Utilities.Utilities.StringUtilities.GetHexString(GetTagValue(cardData, EmvTags.CryptogramInformationData));
            }

            if (cardData.Tags.ContainsKey(EmvTags.TerminalVerificationResults))
            {
                tran.EMVTerminalVerificationResults = Common.Utilities.Utilities.StringUtilities.GetHexString(GetTagValue(cardData, EmvTags.TerminalVerificationResults));
            }

            if (cardData.Tags.ContainsKey(EmvTags.TransactionStatusInformation))
            {
                tran.EMVTransactionStastusInformation = Common.Utilities.Utilities.StringUtilities.GetHexString(GetTagValue(cardData, EmvTags.TransactionStatusInformation));
            }

            // The reason code comes from the caller, so different void reasons can reach the
            // gateway.
            tran.ReasonCode = reason;
            tran.TransactionGeneration = 1;
            
            string transactionResponse;
            // No result fields are set on a communication failure here; that case drops through to
            // the Failure return.
            if (ProcessTransaction(tran, out transactionResponse))
            {
                string transactionResult = XmlResponseUtilities.GetResponseValueByTag(XWebResponseFields.ResponseAction, transactionResponse);
                if (tran.TransactionSuccessful(transactionResult))
                {
                    // The approved path returns immediately, so it never reaches the Failure
                    // return below.
                    SetReceiptResult(true, transactionResponse);
                    return InternalTransactionResult.Success;
                }
                else
                {
                    SetDeclinedByHostResultFields(transactionResponse, cardData, true);
                }
            }

            // This is reached both after a host decline, once the decline fields are set, and when
            // ProcessTransaction returns false.
            return InternalTransactionResult.Failure;
        }

        /// <summary>
        /// Partial EMV requests and non-contactless entries use the base update; the base is called
        /// without the partial flag, so it receives the default value.
        /// </summary>
        protected override InternalTransactionResult InternalDebitUpdate(UsEmvCardData cardData, bool isPartialEmv = false)
        {
            if ((cardData.CardEntryMethod != CardEntryMethods.ProximityReader) || isPartialEmv)
            {
                return base.InternalDebitUpdate(cardData);
            }

            //Clear the form factor tag as it is not required for update transaction
            cardData.Tags[EmvTags.FormFactorIndicator] = null;

            // The debit update mirrors the credit update. It does not set InternalUpdate and does
            // not copy issuer script results, and it does not prompt for a signature afterwards.
            DebitUpdateEmvUs tran = new DebitUpdateEmvUs(Processor);
            InternalTransactionResult initResponse = AssignBaseFields(tran, cardData);
            if (initResponse != InternalTransactionResult.Success)
            {
                return initResponse;
            }

            initResponse = AssignTranSpecificFields(tran, cardData);
            if (initResponse != InternalTransactionResult.Success)
            {
                return initResponse;
            }

            // The generation is fixed at 1, as in every EMV message this class builds.
            tran.TransactionGeneration = 1;
            string updateResponse;

            bool success = false;
            // These are the same debug switches as in the credit update: skip the gateway with a
            // fixed error text, or call it and then discard the reply.
            if (LibraryManager.Parameters.ContainsKey(XLParam.DebugFailBeforeGatewayCommAfterSecondGenAc))
            {
                updateResponse = "Error Communicating with Host";
            }
            else
            {
                success = ProcessTransaction(tran, out updateResponse);
                if (LibraryManager.Parameters.ContainsKey(XLParam.DebugFailAfterGatewayCommAfterSecondGenAc))
                {
                    updateResponse = "";
                    success = false;
                }
            }
            if (success)
            {
                string transactionResult = XmlResponseUtilities.GetResponseValueByTag(XWebResponseFields.ResponseAction, updateResponse);
                if (tran.TransactionSuccessful(transactionResult))
                {
                    SetReceiptResult(true, updateResponse);
                }
                else
                {
                    SetDeclinedByHostResultFields(updateResponse, cardData, true);
                }
            }
            else
            {
                SetErrorResults(updateResponse, cardData, true, true);
            }
            // Success is returned whatever the gateway outcome; callers read approval or failure
            // from the results.
            return InternalTransactionResult.Success;
        }

        /// <summary>
        /// Null-safe logging of a card response. The result code is logged as an empty string when
        /// the response or its code is null, and tags are listed only when FinalCardData exists.
        /// </summary>
        private static void LogCardResult(EmvCardResponse cr)
        {
            string resultCode = "";
            if (cr != null)
            {
                if (cr.ResultCode != null)
                {
                    resultCode = cr.ResultCode;
                }
            }
            EventLogger.Log.LogStatus("Result Code: " + resultCode);
            if (cr != null)
            {
                if (cr.FinalCardData != null)
                {
                    // Each tag is written as its name, its printable value and its enum
                    // identifier, separated by tabs.
                    foreach (KeyValuePair<EmvTags, byte[]> kvp in cr.FinalCardData.Tags)
                    {
                        EventLogger.Log.LogStatus(Common.Utilities.Utilities.EmvUtilities.GetNameFromTag(kvp.Key) + "\t\t" +
                                                  Common.Utilities.Utilities.EmvUtilities.GetPrintableValue(kvp.Key, kvp.Value) + "\t\t(" + kvp.Key + "):" + Environment.NewLine);
                    }
                }
            }
        }

        /// <summary>
        /// Maps the gateway's three-character response code to a two-byte authorisation response
        /// code tag for the card. The six listed codes give bytes 48,48, "001" or "002" give 48,49,
        /// and anything else, null included, gives 48,53. For example, "0NC" gives 48,48 and "123"
        /// gives 48,53.
        /// </summary>
        private static void SetProcessorResponseCodeTag(ref UsEmvProcessorResponse pr)
        {
            if (pr.ResponseCode == "000" || 
                pr.ResponseCode == "008" ||
                pr.ResponseCode == "010" ||
                pr.ResponseCode == "0NC" ||
                pr.ResponseCode == "0NE" ||
                pr.ResponseCode == "0P1")             //Approved
            {
                // The three branches differ only in the second byte.
                byte[] complete = new byte[2];
                complete[0] = 48;
                complete[1] = 48;
                // Add is used, not the indexer, so the tag is expected to be absent when this
                // runs; PrepareProcessorResponseData calls this last, after the issuer tags.
                pr.Tags.Add(EmvTags.AuthorisationResponseCode, complete);
            }
            else if (pr.ResponseCode == "001" || pr.ResponseCode == "002")
            {
                byte[] incomplete = new byte[2];
                incomplete[0] = 48;
                incomplete[1] = 49;
                pr.Tags.Add(EmvTags.AuthorisationResponseCode, incomplete);
            }
            else  // Error
            {
                byte[] error = new byte[2];
                error[0] = 48;
                error[1] = 53;
                pr.Tags.Add(EmvTags.AuthorisationResponseCode, error);
            }
        }

        /// <summary>
        /// Returns null when the card data, its tag map or the requested tag is missing. Otherwise
        /// it returns the stored array, which can itself be null, as with the form factor tag
        /// cleared by the contactless debit void and update.
        /// </summary>
        protected byte[] GetTagValue(UsEmvCardData cardData, EmvTags tag)
        {
            if (cardData == null)
            {
                return null;
            }
            if (cardData.Tags == null)
            {
                return null;
            }
            if (!cardData.Tags.ContainsKey(tag))
            {
                return null;
            }
            return cardData.Tags[tag];
        }

        /// <summary>
        /// A null transaction fails before the base is called. The base result is checked before
        /// any EMV data is added, so a base failure leaves the EMV fields unset.
        /// </summary>
        protected override InternalTransactionResult AssignBaseFields(TransactionBase tran, SecureCardData cardData)
        {
            if (tran == null)
            {
                return InternalTransactionResult.Failure;
            }
            // The base fills the common fields; this override only adds EMV-specific data on top
            // of them.
            InternalTransactionResult initResponse = base.AssignBaseFields(tran, cardData);
            if (initResponse != InternalTransactionResult.Success)
            {
                return initResponse;
            }
            // The card application ID is set for any EmvCardData on a card-based transaction, even
            // one that is not an IEmvTransaction.
            if (cardData is EmvCardData && tran is CardBasedTransaction)
            {
                ((CardBasedTransaction)tran).CardAid = Common.Utilities.Utilities.StringUtilities.GetHexString(this.GetTagValue((UsEmvCardData)cardData, EmvTags.DedicatedFileName));
            }
            //only build EMV tran data for EMV transactions
            if (!(tran is IEmvTransaction) || cardData == null || !(cardData is UsEmvCardData))
            {
                // Non-EMV transactions and non-US EMV card data stop after the base fields and the
                // application ID.
                return InternalTransactionResult.Success;
            }
            // In the block below, the currency and country codes have leading '0' characters
            // trimmed from their hex strings, so "0124" becomes "124". Tags missing from the card
            // reach GetHexString as null.
            UsEmvCardData emvCardData = (UsEmvCardData)cardData;
            // The client title, UI suppression flags and custom URL are copied from the library
            // parameters when they exist.
            AssignValueIfExists(ref tran.ClientTitle, XLParam.ClientTitle);
            AssignValueIfExists(ref tran.SuppressUi, XLParam.SuppressUi);
            AssignValueIfExists(ref tran.SuppressUiPrompts, XLParam.SuppressUiPrompts);
            AssignValueIfExists(ref tran.CustomUrl, XLParam.Client_CustomURL);

            // for EMV transactions flagged as ReceiptOnly, the card's cryptogram data is not sent
            if (!(tran as IEmvTransaction).EmvData.ReceiptOnly)
            {
                (tran as IEmvTransaction).EmvData.EMVApplicationCryptogram = Common.Utilities.Utilities.StringUtilities.GetHexString(this.GetTagValue(emvCardData, EmvTags.ApplicationCryptogram));
                (tran as IEmvTransaction).EmvData.EMVApplicationInterchangeProfile = Common.Utilities.Utilities.StringUtilities.GetHexString(this.GetTagValue(emvCardData, EmvTags.ApplicationInterchangeProfile));
                (tran as IEmvTransaction).EmvData.EMVApplicationTransactionCounter = Common.Utilities.Utilities.StringUtilities.GetHexString(this.GetTagValue(emvCardData, EmvTags.ApplicationTransactionCounter));
                (tran as IEmvTransaction).EmvData.EMVApplicationVersionNumber = Common.Utilities.Utilities.StringUtilities.GetHexString(this.GetTagValue(emvCardData, EmvTags.ApplicationVersionNumberICC));
                (tran as IEmvTransaction).EmvData.EMVCardSequenceNumber = Common.Utilities.Utilities.StringUtilities.GetHexString(this.GetTagValue(emvCardData, EmvTags.ApplicationPrimaryAccountNumberSequenceNumber));
                (tran as IEmvTransaction).EmvData.EMVCardholderVerificationMethodResults = Common.Utilities.Utilities.StringUtilities.GetHexString(this.GetTagValue(emvCardData, EmvTags.CardholderVerificationMethodCVMResults));
                (tran as IEmvTransaction).EmvData.EMVCryptogramCurrencyCode = Common.Utilities.Utilities.StringUtilities.GetHexString(this.GetTagValue(emvCardData, EmvTags.TransactionCurrencyCode)).TrimStart("0".ToCharArray());
                (tran as IEmvTransaction).EmvData.EMVCryptogramInformationData = Common.Utilities.Utilities.StringUtilities.GetHexString(this.GetTagValue(emvCardData, EmvTags.CryptogramInformationData));
                (tran as IEmvTransaction).EmvData.EMVIssuerApplicationData = Common.Utilities.Utilities.StringUtilities.GetHexString(this.GetTagValue(emvCardData, EmvTags.IssuerApplicationData));
                (tran as IEmvTransaction).EmvData.EMVTerminalCapabilityProfile = Common.Utilities.Utilities.StringUtilities.GetHexString(this.GetTagValue(emvCardData, EmvTags.TerminalCapabilities));
                (tran as IEmvTransaction).EmvData.EMVTerminalCountryCode = Common.Utilities.Utilities.StringUtilities.GetHexString(this.GetTagValue(emvCardData, EmvTags.TerminalCountryCode)).TrimStart("0".ToCharArray());
                (tran as IEmvTransaction).EmvData.EMVTerminalType = Common.Utilities.Utilities.StringUtilities.GetHexString(this.GetTagValue(emvCardData, EmvTags.TerminalType));
                (tran as IEmvTransaction).EmvData.EMVTerminalVerificationResults = Common.Utilities.Utilities.StringUtilities.GetHexString(this.GetTagValue(emvCardData, EmvTags.TerminalVerificationResults));
                (tran as IEmvTransaction).EmvData.EMVTransactionDate = Common.Utilities.Utilities.StringUtilities.GetHexString(this.GetTagValue(emvCardData, EmvTags.TransactionDate));
                (tran as IEmvTransaction).EmvData.EMVTransactionType = Common.Utilities.Utilities.StringUtilities.GetHexString(this.GetTagValue(emvCardData, EmvTags.TransactionType));
                (tran as IEmvTransaction).EmvData.EMVUnpredictableNumber = Common.Utilities.Utilities.StringUtilities.GetHexString(this.GetTagValue(emvCardData, EmvTags.UnpredictableNumber));
                (tran as IEmvTransaction).EmvData.EMVFormFactorIndicator = Common.Utilities.Utilities.StringUtilities.GetHexString(this.GetTagValue(emvCardData, EmvTags.FormFactorIndicator));
                (tran as IEmvTransaction).EmvData.EMVCustomerExclusiveData = Common.Utilities.Utilities.StringUtilities.GetHexString(this.GetTagValue(emvCardData, EmvTags.CustomerExclusiveData));
            }
            (tran as IEmvTransaction).EmvData.EMVTransactionStatusInformation = Common.Utilities.Utilities.StringUtilities.GetHexString(this.GetTagValue(emvCardData, EmvTags.TransactionStatusInformation));
            // Unlike the cryptogram block above, these optional tags are set only when present, so
            // an existing value on the transaction is not overwritten with an empty one.
            if (emvCardData.Tags.ContainsKey(EmvTags.ApplicationPreferredName))
            {
                (tran as IEmvTransaction).EmvData.EMVApplicationPreferredName = Common.Utilities.Utilities.StringUtilities.GetHexString(this.GetTagValue(emvCardData, EmvTags.ApplicationPreferredName));
            }
            // The label and the authorisation response code use GetPrintableValue instead of hex,
            // so they reach the gateway in their printable form.
            if (emvCardData.Tags.ContainsKey(EmvTags.ApplicationLabel))
            {
                (tran as IEmvTransaction).EmvData.EMVApplicationLabel = Common.Utilities.Utilities.EmvUtilities.GetPrintableValue(EmvTags.ApplicationLabel, emvCardData.Tags[EmvTags.ApplicationLabel]);
            }
            if (emvCardData.Tags.ContainsKey(EmvTags.AuthorisationResponseCode))
            {
                (tran as IEmvTransaction).EmvData.EMVResponseCode = Common.Utilities.Utilities.EmvUtilities.GetPrintableValue(EmvTags.AuthorisationResponseCode, emvCardData.Tags[EmvTags.AuthorisationResponseCode]);
            }
            // The dedicated file name is sent here as EMV data as well as in CardAid above.
            if (emvCardData.Tags.ContainsKey(EmvTags.DedicatedFileName))
            {
                (tran as IEmvTransaction).EmvData.EMVDedicatedFileName = Common.Utilities.Utilities.StringUtilities.GetHexString(this.GetTagValue(emvCardData, EmvTags.DedicatedFileName));
            }

            // The same printable PIN value is stored in the EMV data and, for US debit
            // transactions, also as the debit PIN block, where it is flagged as EMV PIN data.
            if (emvCardData.Tags.ContainsKey(EmvTags.TransactionPersonalIdentificationNumber))
            {
                (tran as IEmvTransaction).EmvData.EMVTransactionPINData = Common.Utilities.Utilities.EmvUtilities.GetPrintableValue(EmvTags.TransactionPersonalIdentificationNumber, emvCardData.Tags[EmvTags.TransactionPersonalIdentificationNumber]);

                if (tran is DebitCardBasedTransactionUs)
                {
                    (tran as DebitCardBasedTransactionUs).UsDebitData.PinDataBlock = Common.Utilities.Utilities.EmvUtilities.GetPrintableValue(EmvTags.TransactionPersonalIdentificationNumber, emvCardData.Tags[EmvTags.TransactionPersonalIdentificationNumber]);
                    (tran as DebitCardBasedTransactionUs).UsDebitData.IsEmvPinData = true;
                }
            }

            // PinVerified is only ever set to true here; a failed PIN entry leaves it at its prior
            // value.
            if (emvCardData.PinEntrySuccessful)
            {
                (tran as IEmvTransaction).EmvData.PinVerified = true;
            }

            // The last name is appended without a separator and only when a first name exists:
            // "AB" and "CD" give "ABCD", and a last name alone is ignored.
            if (emvCardData.Tags.ContainsKey(EmvTags.CardholderFirstName))
            {
                string name = Common.Utilities.Utilities.StringUtilities.GetBytesAsCharString(emvCardData.Tags[EmvTags.CardholderFirstName]);
                if (emvCardData.Tags.ContainsKey(EmvTags.CardholderLastName))
                {
                    name += Common.Utilities.Utilities.StringUtilities.GetBytesAsCharString(emvCardData.Tags[EmvTags.CardholderLastName]);
                }
                (tran as IEmvTransaction).EmvData.EMVCardholderName = name;
            }

            // for the CAKeyVersion, use the version cached from the device, otherwise call GetCapkFileVersion
            (tran as IEmvTransaction).EmvData.CAKeyVersion = (string.IsNullOrEmpty(cachedCAKeyFileVersion) ? GetCapkFileVersion() : cachedCAKeyFileVersion);

            // Every path that reaches the EMV data returns Success; failures come only from a null
            // transaction or the base.
            return InternalTransactionResult.Success;
        }

        /// <summary>
        /// The base runs first and its failure is returned unchanged. The only addition here is
        /// clearing the form factor for debit voids.
        /// </summary>
        protected override InternalTransactionResult AssignTranSpecificFields(TransactionBase tran, SecureCardData cardData)
        {
            InternalTransactionResult initResponse = base.AssignTranSpecificFields(tran, cardData);
            if (initResponse != InternalTransactionResult.Success)
            {
                return initResponse;
            }

            // Both checks are needed because EmvData is reachable only through IEmvTransaction.
            if (tran is DebitVoid && tran is IEmvTransaction)
            {
                (tran as IEmvTransaction).EmvData.EMVFormFactorIndicator = null;
            }
            
            // All other transaction types pass through with the base result.
            return InternalTransactionResult.Success;
        }

        /// <summary>
        /// The base decides on the processor response first; the CA key file results are then read
        /// from the raw gateway output.
        /// </summary>
        protected override void HandleProcessorDecision(TransactionBase tran, string output, UsEmvProcessorResponse pr, ResponseCodes deviceResponseCode, UsEmvCardData cardData)
        {
            base.HandleProcessorDecision(tran, output, pr, deviceResponseCode, cardData);
            SetCaKeyFileResults(output);
        }

        /// <summary>
        /// Adds issuer authentication data, issuer response and issuer script 2 tags, plus the
        /// authorisation response code, to the processor response sent back to the card.
        /// </summary>
        protected override void PrepareProcessorResponseData(TransactionBase tran, string gatewayResponseXml, UsEmvCardData cardData, ref UsEmvProcessorResponse pr)
        {
            base.PrepareProcessorResponseData(tran, gatewayResponseXml, cardData, ref pr);
            // Debit purchase and debit refund skip the entry-method check and always get issuer
            // tags.
            if ((pr.TransactionType != TransactionTypes.DebitPurchase) && (pr.TransactionType != TransactionTypes.DebitRefund))
            {
                // For other types, non-chip and non-contactless entries turn off the follow-up
                // transaction and return before any issuer tags are added.
                switch (cardData.CardEntryMethod)
                {
                    case CardEntryMethods.ProximityReader:
                    case CardEntryMethods.ChipReader:
                        break;
                    default:
                        tran.SendFollowupTransaction = false;
                        return;
                }
                // Chip entries also turn off the follow-up but go on to collect the issuer tags;
                // contactless entries keep the follow-up setting made by the base.
                if (cardData.CardEntryMethod == CardEntryMethods.ChipReader)
                    tran.SendFollowupTransaction = false;
            }
            // GetResponseValueByTag may return null for an absent tag, which the later null checks
            // allow for. The issuer authentication data is added without such a check.
            string issuerAuthDataResult = XmlResponseUtilities.GetResponseValueByTag(XWebResponseFields.IssuerAuthDataResponse, gatewayResponseXml);
            string issuerResponse = XmlResponseUtilities.GetResponseValueByTag(XWebResponseFields.IssuerResponse, gatewayResponseXml);
            string issuerScript2 = XmlResponseUtilities.GetResponseValueByTag(XWebResponseFields.EMVIssuerScriptTemplate2, gatewayResponseXml);

            // A debug parameter that exists with an empty value replaces the issuer response with
            // "00000"; a non-empty value replaces it with that value. Both are later converted
            // from hex like a real reply.
            if (LibraryManager.Parameters.ContainsKey(XLParam.DebugCorruptIssuerScript1))
            {
                string issuerScript1Debug = "";
                this.AssignValueIfExists(ref issuerScript1Debug, XLParam.DebugCorruptIssuerScript1);
                if (string.IsNullOrEmpty(issuerScript1Debug))
                {
                    issuerResponse = "00000";
                }
                else
                {
                    issuerResponse = issuerScript1Debug;
                }
            }
            // The same override rule as above, applied to issuer script template 2.
            if (LibraryManager.Parameters.ContainsKey(XLParam.DebugCorruptIssuerScript2))
            {
                string issuerScript2Debug = "";
                this.AssignValueIfExists(ref issuerScript2Debug, XLParam.DebugCorruptIssuerScript2);
                if (string.IsNullOrEmpty(issuerScript2Debug))
                {
                    issuerScript2 = "00000";
                }
                else
                {
                    issuerScript2 = issuerScript2Debug;
                }
            }

            // Each value is converted from a hex string to bytes before it is stored as a tag.
            pr.Tags.Add(EmvTags.IssuerAuthenticationData, Common.Utilities.Utilities.StringUtilities.GetBytesFromHexString(issuerAuthDataResult));
            if (issuerResponse != null)
            {
                pr.Tags.Add(EmvTags.IssuerResponse, Common.Utilities.Utilities.StringUtilities.GetBytesFromHexString(issuerResponse));
            }
            if (issuerScript2 != null)
            {
                pr.Tags.Add(EmvTags.IssuerScriptTemplate2, Common.Utilities.Utilities.StringUtilities.GetBytesFromHexString(issuerScript2));
            }

            // The response code tag is added last.
            SetProcessorResponseCodeTag(ref pr);

        }

        /// <summary>
        /// Reads the card after the transaction type, debit restrictions, cashback and amounts have
        /// been settled. It returns the device result and caches the CA key file version for
        /// AssignBaseFields.
        /// </summary>
        protected override ResponseCodes StartDeviceInteraction(DeviceParameters parameters, out SecureCardData cardData)
        {
            // Without US EMV parameters, no card is read and EXCEPTION is returned with null card
            // data.
            if (!(parameters is UsEmvParameters))
            {
                // This should never happen
                cardData = null;
                return ResponseCodes.EXCEPTION;
            }
            // exception for Raw Device Data transactions, we wont prompt for cash back, or tran type
            if (parameters.TransactionType == TransactionTypes.RawDeviceDataRequest ||
                parameters.TransactionType == TransactionTypes.ManageParameters)
            {
                // These two types skip all prompts and amount handling and go straight to the base
                // read.
                return base.StartDeviceInteraction(parameters, out cardData);
            }

            CardTypes cardType;
            // The prompt can change the parameters it receives by reference, including the
            // transaction type checked below; a non-success result ends the interaction with no
            // card data.
            ResponseCodes tranTypeResult = this.PromptSaleCreditOrDebit(ref parameters, out cardType); 
            if (tranTypeResult != ResponseCodes.Success)
            {
                cardData = null;
                return tranTypeResult;
            }
            //Manually disable manual entry if we are using PIN debit
            if (TransactionUtilities.IsDebitTransaction(parameters.TransactionType))
            {
                // Manual entry is disabled for debit before UseManualEntryOption runs, so that
                // method leaves debit alone.
                Ppd.DisableManualEntry = true;
            }
            // The check compares runtime type names, so it rejects debit voids for this class and
            // its subclasses unless the type is named like CaEmvNoMacHandler.
            // PrepareForTransaction repeats the same check.
            if (TransactionUtilities.IsVoidTransaction(parameters.TransactionType) &&
                TransactionUtilities.IsDebitTransaction(parameters.TransactionType) &&
                this.GetType().Name != typeof(CaEmvNoMacHandler).Name)
            {
                LibraryManager.Results.ReportFailure("US PIN Debit Void Not supported", "Function");
                cardData = null;
                return ResponseCodes.EXCEPTION;
            }
            // Debit purchase and refund corrections are rejected with their own failure text
            // before any card read.
            if (parameters.TransactionType == TransactionTypes.DebitPurchaseCorrection || parameters.TransactionType == TransactionTypes.DebitRefundCorrection)
            {
                LibraryManager.Results.ReportFailure("US PIN Debit Correction Not supported", "Function");
                cardData = null;
                return ResponseCodes.EXCEPTION;
            }
            // Any non-success cashback result is reported as a cancellation, not a failure.
            InternalTransactionResult cashbackResult = HandleCashBackPrompt(parameters.TransactionType, parameters);
            if (cashbackResult != InternalTransactionResult.Success)
            {
                LibraryManager.Results.ReportCancellation();
                cardData = null;
                return ResponseCodes.EXCEPTION;
            }

            // EBT and debit refunds are read by the base handler. The certified-device marker is
            // forced to FactoryOnly, and the cashback is zeroed when the read fails before it is
            // handled.
            if (TransactionUtilities.IsEbtTransaction(parameters.TransactionType) ||
                parameters.TransactionType == TransactionTypes.DebitRefund
                )
            {
                ResponseCodes ebtResult = base.StartDeviceInteraction(parameters, out cardData);
                if (cardData is UsEmvCardData)
                {
                    // Certification id is not present on the CAPK file
                    // This indicates the Device is on the default CAKey file
                    (cardData as UsEmvCardData).EmvCertifiedDevice = EmvCertifiedDevices.FactoryOnly;
                }
                if (ebtResult != ResponseCodes.Success)
                {
                    parameters.CashBackAmount = 0;
                }
                HandleCashBackAmount(parameters.CashBackAmount);

                return ebtResult;
            }

            // Applied only after the debit checks above, so debit never receives a manual entry
            // option.
            UseManualEntryOption(ref parameters);

            // Amounts are sent before the card read; a failure stops here with no card data.
            ResponseCodes updateAmountResult = UpdateAmounts(parameters);
            if (updateAmountResult != ResponseCodes.Success)
            {
                cardData = null;
                return updateAmountResult;
            }
            ResponseCodes result;
            // In debug-secure mode, card data can be replayed from SavedCardData.xml instead of
            // reading the card, or the freshly read data can be written to that file. The replay
            // path does not call HandleCashBackAmount.
            if (Common.Utilities.Settings.Mode.isDebugSecure)
            {
                // DEBUG - read saved card data from file
                if (LibraryManager.Parameters.ContainsKey(XLParam.DebugUseSavedCardData))
                {
                    result = ResponseCodes.Success;
                    DataContractSerializer ds = new DataContractSerializer(typeof(UsEmvCardData));
                    using (FileStream fs = new FileStream(_debugFilePrefix + "SavedCardData.xml", FileMode.Open))
                    {
                        UsEmvCardData cd = (UsEmvCardData)ds.ReadObject(fs);
                        cardData = cd;
                    }
                }
                else
                {
                    EmvCardData newCardData;
                    // The device call fills newCardData, which is assigned to the out parameter
                    // only after the optional save and the cashback handling.
                    result = Ppd.EmvStartTransaction((parameters as UsEmvParameters), out newCardData);

                    // DEBUG - save card data results to file
                    if (LibraryManager.Parameters.ContainsKey(XLParam.DebugWriteSavedCardData) && newCardData != null)
                    {
                        DataContractSerializer ds = new DataContractSerializer(typeof(UsEmvCardData));
                        using (FileStream fs = new FileStream(_debugFilePrefix + "SavedCardData.xml", FileMode.OpenOrCreate))
                        {
                            ds.WriteObject(fs, newCardData);
                        }
                    }
                    HandleCashBackAmount(parameters.CashBackAmount);

                    cardData = newCardData;
                }
            }
            else
            {
                EmvCardData newCardData;
                // In normal mode the card read, cashback handling and assignment follow the same
                // order as in the debug branch without saving.
                result = Ppd.EmvStartTransaction((parameters as UsEmvParameters), out newCardData);
                HandleCashBackAmount(parameters.CashBackAmount);
                cardData = newCardData;
            }

            // Get the tipAmount from the card without completely accessing the card interface and reprompting for a PIN
            if (cardData is UsEmvCardData)
            {
                // The tip is added to "0.00" so that the reported TIPAMOUNT goes through
                // Utility.AddAmounts rather than being copied raw.
                LibraryManager.Results.AddResult("TIPAMOUNT",
                    (Utility.AddAmounts("0.00", (cardData as UsEmvCardData).TipAmount)));
            }

            // Persist the CA Key File Version from the device
            if (PinPadDevice2.MyPinPad is RbaEmv)
            {
                // This overwrites the cache on every RbaEmv read, so a later AssignBaseFields
                // sends the version from the most recent read.
                cachedCAKeyFileVersion = (PinPadDevice2.MyPinPad as RbaEmv).capkFileVersionFromDevice;
            }

            // The device result is returned even when card data is null.
            return result;
        }

        /// <summary>
        /// Sets the manual entry option only for credit purchase and credit auth, when manual entry
        /// is not disabled and the option parameter exists. Otherwise the parameters are left
        /// untouched.
        /// </summary>
        private void UseManualEntryOption(ref DeviceParameters parameters)
        {
            try
            {
                if (parameters.TransactionType == TransactionTypes.CreditPurchase ||
                parameters.TransactionType == TransactionTypes.CreditAuth)
                {
                    if (!Ppd.DisableManualEntry)
                    {
                        int temp = -1;
                        //verify that the Parameter key exists
                        if (LibraryManager.Parameters.ContainsKey(XLParam.PpdManualEntryOption))
                        {
                            // A failed parse leaves temp at 0, so text such as "abc" falls to the
                            // default case.
                            Int32.TryParse(LibraryManager.Parameters[XLParam.PpdManualEntryOption], out temp);
                            ManualCardEntryOptions manualOption;
                            // 1 maps to Default, 2 to SkipAvs, 3 to SkipExpiry and 4 to UseOption;
                            // any other number, 0 included, also maps to Default.
                            switch (temp)
                            {
                                case 1:
                                    manualOption = ManualCardEntryOptions.Default;
                                    break;
                                case 2:
                                    manualOption = ManualCardEntryOptions.SkipAvs;
                                    break;
                                case 3:
                                    manualOption = ManualCardEntryOptions.SkipExpiry;
                                    break;
                                case 4:
                                    manualOption = ManualCardEntryOptions.UseOption;
                                    break;
                                default:
                                    // Default Behavior - Request Card Verification
                                    manualOption = ManualCardEntryOptions.Default;
                                    break;
                            }
                            parameters.ManualEntryOption = manualOption;
                        }
                    }
                }
            }
            catch (Exception)
            {
                // Any exception is logged and swallowed, leaving the parameters as they were
                // before the call.
                EventLogger.Log.LogError("Error in application - Invalid Manual Entry option.");
            }
        }

        /// <summary>
        /// Sends the processor response to the card and updates the card tags from the card's final
        /// data. SendFinalize runs first, even when the response is null and EXCEPTION is returned.
        /// </summary>
        protected override ResponseCodes CompleteDeviceInteraction(UsEmvProcessorResponse processorResponse, UsEmvCardData card, string output)
        {
            SendFinalize();
            if (processorResponse == null)
            {
                return ResponseCodes.EXCEPTION;
            }
            // Only chip and contactless entries finish through the EMV device call; others go
            // directly to the base.
            if (card.CardEntryMethod != CardEntryMethods.ProximityReader && card.CardEntryMethod != CardEntryMethods.ChipReader)
            {
                return base.CompleteDeviceInteraction(processorResponse, card, output);
            }

            //Check to see if Debug setting for bad issuer data exists.
            if (LibraryManager.Parameters.ContainsKey(XLParam.DebugCorruptIssuerAuthData))
            {
                // With the debug parameter set, existing issuer authentication data is replaced by
                // a new 10-byte array. When the tag is missing, nothing is added.
                byte[] issuerAuthData = new byte[10];

                if (processorResponse.Tags.ContainsKey(EmvTags.IssuerAuthenticationData))
                {
                    processorResponse.Tags.Remove(EmvTags.IssuerAuthenticationData);
                    processorResponse.Tags.Add(EmvTags.IssuerAuthenticationData, issuerAuthData);

                }
            }
            ResponseCodes completeResult;
            EmvCardResponse response;

            // The debug replay and record logic matches StartDeviceInteraction, using
            // SavedCardResponse.xml for the card response.
            if (Common.Utilities.Settings.Mode.isDebugSecure)
            {
                // DEBUG - use saved card results from file instead of calling EmvFinishTransaction
                if (LibraryManager.Parameters.ContainsKey(XLParam.DebugUseSavedCardData))
                {
                    completeResult = ResponseCodes.Success;
                    DataContractSerializer ds = new DataContractSerializer(typeof(EmvCardResponse));
                    using (FileStream fs = new FileStream(_debugFilePrefix + "SavedCardResponse.xml", FileMode.Open))
                    {
                        response = (EmvCardResponse)ds.ReadObject(fs);
                    }
                }
                else
                {
                    completeResult = Ppd.EmvFinishTransaction(processorResponse, out response);

                    // DEBUG - save card results to file
                    if (LibraryManager.Parameters.ContainsKey(XLParam.DebugWriteSavedCardData))
                    {
                        DataContractSerializer ds = new DataContractSerializer(typeof(EmvCardResponse));
                        using (FileStream fs = new FileStream(_debugFilePrefix + "SavedCardResponse.xml", FileMode.OpenOrCreate))
                        {
                            ds.WriteObject(fs, response);
                        }
                    }
                }
            }
            else
            {
                completeResult = Ppd.EmvFinishTransaction(processorResponse, out response);
            }

            // The final card data is published to the results before the entry-method split, and
            // it replaces the card's tag map when present.
            LibraryManager.Results.ResultsCardData = response.FinalCardData;

            if (response.FinalCardData != null)
            {
                card.Tags = response.FinalCardData.Tags;
            }
            // to indicate that this handler has a special handler for contactless
            if (card.CardEntryMethod == CardEntryMethods.ProximityReader)
            {
                // Contactless returns the device result directly; chip entries continue to the
                // base with the updated tags.
                return completeResult;
            }

            return base.CompleteDeviceInteraction(processorResponse, card, output);
        }

        /// <summary>
        /// The base preparation runs first and its failure stops the transaction. The parameters
        /// must be US EMV parameters, which then receive the language, the chip-and-PIN model and
        /// the stored sequence counter.
        /// </summary>
        protected override bool PrepareForTransaction(TransactionTypes tranType, DeviceParameters parameters)
        {
            if (!base.PrepareForTransaction(tranType, parameters))
                return false;
            if (!(parameters is UsEmvParameters))
                return false;
            (parameters as UsEmvParameters).Language = GetDefaultLanguage();
            (parameters as UsEmvParameters).Model = EmvModel.ChipAndPin;
            (parameters as UsEmvParameters).TransactionSequenceCounter = XLSettings.GetTransactionSequenceCounter();

            // This is the same debit void rejection as in StartDeviceInteraction, with the same
            // runtime type name comparison.
            if (TransactionUtilities.IsVoidTransaction(tranType) &&
                TransactionUtilities.IsDebitTransaction(tranType) &&
                this.GetType().Name != typeof(CaEmvNoMacHandler).Name)
            {
                LibraryManager.Results.ReportFailure("US PIN Debit Void Not supported", "Function");
                return false;
            }
            // The parameters are fully set before this returns true.
            return true;
        }

        /// <summary>
        /// Picks an EMV US transaction class for chip and contactless cards. Null card data, other
        /// entry methods and credit auths with a zero amount fall back to the base; for example, an
        /// amount of "0.00" gives 0 pennies.
        /// </summary>
        protected override InternalTransactionResult GetTransaction(TransactionTypes tranType, SecureCardData cardData, out TransactionBase tran)
        {
            // Because of short-circuit evaluation, the amount parameter is read only for credit
            // auth with chip or contactless entry.
            if (cardData == null || ((cardData.CardEntryMethod != CardEntryMethods.ProximityReader && cardData.CardEntryMethod != CardEntryMethods.ChipReader) || (tranType == TransactionTypes.CreditAuth && Common.Utilities.Utilities.StringUtilities.StringAmountToPennies(LibraryManager.Parameters[XLParam.Amount]) == 0)))
            {
                return base.GetTransaction(tranType, cardData, out tran);
            }

            // The out parameter is set to null before the switch, so the default case hands it to
            // the base unset by this method.
            tran = null;
            switch (tranType)
            {
                case TransactionTypes.CreditRefund:
                    tran = new CreditReturnEmvUs(Processor);
                    return InternalTransactionResult.Success;
                case TransactionTypes.CreditPurchase:
                    tran = new CreditSaleEmvUs(Processor);
                    return InternalTransactionResult.Success;
                case TransactionTypes.CreditAuth:
                    tran = new CreditAuthEmvUs(Processor);
                    return InternalTransactionResult.Success;
                case TransactionTypes.DebitPurchase:
                    tran = new DebitSaleEmvUs(Processor);
                    return InternalTransactionResult.Success;
                case TransactionTypes.DebitRefund:
                    tran = new DebitReturnEmvUs(Processor);
                    return InternalTransactionResult.Success;
                case TransactionTypes.CreditOfflineCapture:
                    tran = new CreditOfflineCaptureEmvUs(Processor);
                    return InternalTransactionResult.Success;
                case TransactionTypes.CreditOnlineCapture:
                    tran = new CreditOnlineCaptureEmvUs(Processor);
                    return InternalTransactionResult.Success;
                case TransactionTypes.CreditVoid:
                    tran = new CreditVoidEmvUs(Processor);
                    return InternalTransactionResult.Success;
                // Health audit and health check types get their own transaction classes even on
                // this EMV path.
                case TransactionTypes.OfflineHealthAuditTransaction:
                    tran = new OfflineHealthAuditTransaction(Processor);
                    return InternalTransactionResult.Success;
                case TransactionTypes.GatewayHealthCheck:
                    tran = new GatewayHealthCheckTransaction(Processor);
                    return InternalTransactionResult.Success;
                // Types not listed here, such as debit voids, are built by the base.
                default:
                    return base.GetTransaction(tranType, cardData, out tran);
            }
        }

        /// <summary>
        /// Returns a fixed certification ID for null card data and for cards marked Pre1C3. Other
        /// EMV cards use the base ID, as do non-EMV cards after an error is logged.
        /// </summary>
        protected override string GetEmvCertificationId(SecureCardData card)
        {
            string vantivId = "XL2.RBA.1C.3";
            if (card == null)
            {
                return vantivId;
            }
            // Card data that is not EmvCardData has no certified-device marker, so it cannot be
            // checked for Pre1C3.
            if (!(card is EmvCardData))
            {
                EventLogger.Log.LogError("Error in application - Inavlid Card Data Object");
                return base.GetEmvCertificationId(card);
            }
            var cd = ((EmvCardData) card).EmvCertifiedDevice;
            // EBT and debit refund reads are marked FactoryOnly in StartDeviceInteraction, so they
            // take the base ID.
            if (cd == EmvCertifiedDevices.Pre1C3)
            {
                return vantivId;
            }
            return base.GetEmvCertificationId(card);
        }
    }
}
