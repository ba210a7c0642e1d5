using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Common.Data.Utilities;
using CaKeyFileHelper = Common.Data.Utilities.CaKeyFileHelper;
using Common.Utilities;
using Common.Utilities.Security.Data;
using Common.Utilities.Security.Data.EMV;
using Common.Utilities.Utilities;
using VelraLio.Hardware.PinPad.Devices.Serial.Verifone.Vx.VxEmvCommands;
using VelraLio.Hardware.PinPad.Emv;
using VelraLio.Hardware.PinPad.Emv.Canada;
using VelraLio.Hardware.PinPad.Helper;
using static VelraLio.Hardware.PinPad.Helper.Utility;


namespace VelraLio.Hardware.PinPad.Devices.Serial.Verifone.Vx
{
    /// <summary>
    /// Abstract Vx device layer that adds EMV support. All device I/O goes through inherited
    /// members such as SendBufferAndPurge, WaitForRawPacket, WaitForSinglePacket,
    /// SendNonSensitiveString and the Canadian debit helpers.
    /// </summary>
    internal abstract class VxEmv : VxDevice
    {
        /// <summary>
        /// Clone of the card data produced by the last EmvStartTransaction. It is set to null at
        /// the start of each call and is set again only when the try block runs to its end. So
        /// after a start that returned early or threw, EMVFinishTransaction finds nothing to match
        /// and fails.
        /// </summary>
        private CaEmvCardData _card;

        /// <summary>
        /// Reports the six EMV and pin pad features this layer adds. Any other feature is answered
        /// by the base device.
        /// </summary>
        public override bool SupportsFeature(Features feature)
        {
            switch (feature)
            {
                case Features.EmvConfigureDevice:
                case Features.EmvStartTransaction:
                case Features.EmvCompleteTransaction:
                case Features.Emv:
                case Features.AllDevices:
                case Features.PinPad2Devices:
                    return true;
            }
            return base.SupportsFeature(feature);
        }

        /// <summary>
        /// Pushes the full EMV configuration in a fixed order. The CAPK file is cleared before the
        /// EST step writes CA keys into it, and then the EST, MVT, EEST and EMVT tables are sent.
        /// Each step runs only if the previous one returned Success, so the returned code is the
        /// first failure or Success.
        /// </summary>
        public override ResponseCodes EmvConfigureDevice()
        {
            try
            {
                var result = EMVCmnd_D12_ClearCAPKFile();

                if (result == ResponseCodes.Success)
                    result = SetupEstTable();
                if (result == ResponseCodes.Success)
                    result = SetupMvtTable();
                if (result == ResponseCodes.Success)
                    result = SetupEestTable();
                if (result == ResponseCodes.Success)
                    result = SetupEmvtTable();

                return result;
            }
            catch (Exception ex)
            {
                // Any exception during configuration is logged and reported as Failure; steps
                // already sent to the device are not undone.
                Log.LogException(ex, true);
                return ResponseCodes.Failure;
            }
        }

        /// <summary>
        /// Runs the card-reading half of a transaction. First it prompts for an inserted card,
        /// repeating while a Canadian chip card does not fit the transaction type. It may then fall
        /// back to swipe or keyed entry, sets the entry method, collects Canadian debit PIN and
        /// account data, and reads chip tags. Finally it computes the debit MAC, encrypts, and
        /// clones the result into _card. The finally block always hands the caller a clone, removes
        /// two sensitive tags from the working object and returns the display to idle.
        /// </summary>
        public override ResponseCodes EmvStartTransaction(EmvParameters parameters, out EmvCardData cardDataIn)
        {
            // Only the Vx805 model is handled. For any other model the out value is null and _card
            // keeps whatever an earlier call left in it, because the reset below has not run yet.
            if (parameters.Model != EmvModel.Vx805)
            {
                cardDataIn = null;
                return ResponseCodes.NotSupportedByDevice;
            }

            var result = ResponseCodes.Failure;
            // The working object for the whole method, built with the caller's public key. The
            // finally block clones it into cardDataIn on every exit, including early returns and
            // exceptions.
            var cardData = new CaEmvCardData(parameters.PublicEncryptionKey);
            // Cleared before any device I/O so that a failed or abandoned start cannot leave older
            // card data for EMVFinishTransaction to match.
            _card = null;
            try
            {
                // Records that chip reading was given up for swipe or keyed entry. It later
                // selects the fallback entry methods and skips the chip tag collection.
                var fallback = false;
                var stayInLoop = true;
                // Repeats the insert prompt until the card is acceptable. The loop ends when the
                // reply produced track 2 data, when the card type is valid for the transaction, or
                // when the prompt was cancelled. Otherwise the operator message is shown for two
                // seconds, the remove-card command is sent and the prompt is sent again. Example:
                // a chip card rejected by IsValidCanadianEmvCardType with result Success loops
                // again, while the same card with result Cancelled leaves the loop.
                while (stayInLoop)
                {
                    result = EMVCmnd_C30_PromptCardInsert(cardData, parameters.TransactionType, parameters.Amount);

                    //If Canadian Card Type is incorrect for transaction, 
                    //then display operating message
                    //then continue to wait for appropriate card
                    if (!cardData.HasTrack2Data())
                    {
                        // Excluding Cancelled here keeps a cancelled prompt from being shown the
                        // wrong-card message and re-prompted.
                        if (!IsValidCanadianEmvCardType(parameters.TransactionType, cardData) && result != ResponseCodes.Cancelled)
                        {
                            //Display operating message and wait
                            CanadianDebitOperation(CanadianDebitOperations.DisplayMessage, cardData.PreferredLanguage, "22",
                                                   "");
                            Thread.Sleep(2000); //Show message for 2 seconds
                            // The remove-card request lets the rejected card come out before the
                            // next C30 prompt is sent.
                            EMVCmnd_I02_RemoveCard();
                        }
                        else
                        {
                            stayInLoop = false;
                        }

                    }
                    else
                    {
                        stayInLoop = false;
                    }

                    //If the transaction was cancelled, it should not be allowed to continue with fallback.
                    if (result == ResponseCodes.Cancelled)
                    {
                        stayInLoop = false;
                    }
                }

                // Whenever track 2 data exists, including the track 2 rebuilt from chip data in
                // C30, the last digit before the '?' end sentinel picks the language. An ending of
                // '1?' gives English and '2?' gives French. Any other ending keeps the language
                // set earlier, for example French chosen from the chip reply.
                if (cardData.HasTrack2Data())
                {
                    if (
                        SecureCardDataInternalValueUtility.GetValue(
                            InternalDataTypeToReturn.Track2, cardData).EndsWith(
                                "1?"))
                    {
                        cardData.PreferredLanguage = Languages.English;
                    }
                    else if (
                        SecureCardDataInternalValueUtility.GetValue(
                            InternalDataTypeToReturn.Track2, cardData).EndsWith(
                                "2?"))
                    {
                        cardData.PreferredLanguage = Languages.French;
                    }
                }


                // A chip read error or an empty candidate list leads to fallback, but only when
                // the caller allows it. Any other failure goes straight to the result check below.
                if (result == ResponseCodes.ErrorReadingChip || result == ResponseCodes.CandidateListEmpty)
                {
                    if (parameters.AllowFallback)
                    {
                        // Reset is called before the device is asked for another entry mode.
                        // Setting fallback here makes every later step treat the data as fallback
                        // entry, even if nothing is read.
                        Reset();
                        fallback = true;
                        // Refund and offline capture only have the card removed and are not asked
                        // for a swipe. The card number check below then usually fails for them,
                        // which leads to keyed entry if it is allowed.
                        if (parameters.TransactionType == TransactionTypes.CreditRefund ||
                            parameters.TransactionType == TransactionTypes.CreditOfflineCapture)
                        {
                            EMVCmnd_I02_RemoveCard();
                        }
                        else
                        {
                            // Other transaction types ask for a swipe, and the swipe result
                            // replaces the chip error code.
                            result = PromptCardSwipe(cardData);
                        }
                        //Check to see if card data looks valid
                        if (!SecureCardData.IsValidAccountNumber(SecureCardDataInternalValueUtility.GetValue(InternalDataTypeToReturn.CcNumber, cardData), true))
                        {
                            cardData.Clear();
                            result = ResponseCodes.InvalidCardNumber;
                            //Show failure message for 2 seconds
                            CanadianDebitOperation(CanadianDebitOperations.DisplayMessage, parameters.Language, "22", "");
                            Thread.Sleep(2000);
                        }

                        // Keyed entry through S16 is the last resort, and every condition must
                        // hold. The result is not Success or track 2 exists; the result is
                        // Failure, Cancelled or InvalidCardNumber; the transaction is a credit
                        // purchase, refund, offline capture or auth; keyed fallback is allowed;
                        // and the POS has not cancelled. Example: a cancelled swipe on a credit
                        // purchase with keyed fallback allowed goes to keyed entry, while any
                        // debit type never does.
                        if ((result != ResponseCodes.Success || cardData.HasTrack2Data()) && 
                            (result == ResponseCodes.Failure || result == ResponseCodes.Cancelled || result == ResponseCodes.InvalidCardNumber) &&
                            (parameters.TransactionType == TransactionTypes.CreditPurchase ||
                            parameters.TransactionType == TransactionTypes.CreditRefund ||
                            parameters.TransactionType == TransactionTypes.CreditOfflineCapture ||
                            parameters.TransactionType == TransactionTypes.CreditAuth) &&
                            parameters.AllowKeyedFallback && 
                            !PcCancelled())
                        {
                            result = EMVCmnd_S16_ObtainCardData(cardData, parameters.Language);
                        }
                    }
                }
                else if (result == ResponseCodes.Cancelled)
                {

                    // A cancelled chip prompt on one of the four credit types also goes straight
                    // to keyed entry, after a Reset, when keyed fallback is allowed and the POS
                    // did not cancel. Debit transactions keep Cancelled and return below.
                    if (parameters.TransactionType == TransactionTypes.CreditPurchase ||
                        parameters.TransactionType == TransactionTypes.CreditRefund ||
                        parameters.TransactionType == TransactionTypes.CreditOfflineCapture ||
                        parameters.TransactionType == TransactionTypes.CreditAuth)
                    {
                        if (parameters.AllowKeyedFallback && !PcCancelled())
                        {
                            Reset();
                            fallback = true;

                            result = EMVCmnd_S16_ObtainCardData(cardData, parameters.Language);
                        }
                    }

                }
               
                
                // Any result other than Success ends the method here. _card stays null, and the
                // finally block still clones whatever was read and resets the prompt.
                if (result != ResponseCodes.Success)
                {
                    return result;
                }

                // Sets the fallback entry method. It is swiped only when track 1, track 2 and a
                // card number are all present, and manual when either track is missing. When both
                // tracks exist but there is no card number, neither branch applies and the entry
                // method keeps its earlier value.
                if (fallback)
                {
                    if (cardData.HasTrack2Data() && cardData.HasTrack1Data() && cardData.HasCardNumber())
                    {
                        cardData.CardEntryMethod = CardEntryMethods.FallbackSwiped;
                    }
                    else if (!cardData.HasTrack2Data() || !cardData.HasTrack1Data())
                    {
                        cardData.CardEntryMethod = CardEntryMethods.FallbackManuallyEntered;
                    }
                }
                else if (cardData.Tags.ContainsKey(EmvTags.PointOfServiceEntryMode))
                {
                    // Without fallback, the first byte of the point-of-service entry mode tag
                    // picks the entry method: 0x02 is swiped, 0x05 is chip and 0x07 is proximity.
                    // Any other value leaves the method unchanged. C30 fills this tag from the
                    // chip reply, or from the three-byte element after the tracks of a magstripe
                    // reply.
                    switch (cardData.Tags[EmvTags.PointOfServiceEntryMode][0])
                    {
                        case 0x02:
                            cardData.CardEntryMethod = CardEntryMethods.Swiped;
                            break;
                        case 0x05:
                            cardData.CardEntryMethod = CardEntryMethods.ChipReader;
                            break;
                        case 0x07:
                            cardData.CardEntryMethod = CardEntryMethods.ProximityReader;
                            break;
                    }
                }

                // A Canadian debit purchase collects the PIN block, account type, serial number
                // and tip in one combined prompt, and tip support comes from the parameters. The
                // argument derived from the entry method is true for every method except chip.
                if (parameters.TransactionType == TransactionTypes.DebitPurchase && this.SupportsFeature(Features.CanadianDebit))
                {
                    result = DisplayCanadianCombinedPrompt(parameters.TransactionType, cardData.PreferredLanguage,
                                                            SecureCardDataInternalValueUtility.GetValue(InternalDataTypeToReturn.CcNumber, cardData),
                                                            parameters.Amount, true, true,
                                                            cardData.CardEntryMethod != CardEntryMethods.ChipReader,
                                                            parameters.TipSupport, true, out cardData.PinBlock,
                                                            out cardData.BankAccountType, out cardData.SerialNo,
                                                            out cardData.TipAmount);
                }
                else if (parameters.TransactionType == TransactionTypes.DebitRefund && this.SupportsFeature(Features.CanadianDebit))
                {
                    // The debit refund uses the same combined prompt, but tip support is always
                    // passed as false.
                    result = DisplayCanadianCombinedPrompt(parameters.TransactionType, cardData.PreferredLanguage,
                                                            SecureCardDataInternalValueUtility.GetValue(InternalDataTypeToReturn.CcNumber, cardData),
                                                            parameters.Amount, true, true,
                                                            cardData.CardEntryMethod != CardEntryMethods.ChipReader, false, true,
                                                            out cardData.PinBlock, out cardData.BankAccountType,
                                                            out cardData.SerialNo, out cardData.TipAmount);

                }

                // A failed or cancelled combined prompt ends the method before any chip tags or
                // MAC are gathered.
                if (result != ResponseCodes.Success)
                {
                    return result;
                }


                // Chip tags are collected only for a chip read without fallback. C32 sends the
                // amounts and returns the first result tags. Then three C36 requests add card,
                // terminal and issuer action tags to cardData.Tags, and each request runs only if
                // the one before succeeded.
                if (!fallback)
                {
                    if (cardData.CardEntryMethod == CardEntryMethods.ChipReader)
                    {
                        // get additional payment card information
                        result = EMVCmnd_C32_GetCardInfo(cardData, parameters.Amount, parameters.TransactionType);
                        if (result == ResponseCodes.Success)
                        {
                            // get pertinent other information
                            var tvl = new TagList("E1");
                            tvl.Add(EmvTags.ApplicationCryptogram);
                            tvl.Add(EmvTags.ApplicationInterchangeProfile);
                            tvl.Add(EmvTags.ApplicationTransactionCounter);
                            tvl.Add(EmvTags.ApplicationVersionNumberICC);
                            tvl.Add(EmvTags.ApplicationPrimaryAccountNumberSequenceNumber);
                            tvl.Add(EmvTags.CardholderVerificationMethodCVMResults);
                            tvl.Add(EmvTags.TransactionCurrencyCode);
                            tvl.Add(EmvTags.DedicatedFileName);
                            tvl.Add(EmvTags.IssuerApplicationData);
                            // If this first C36 batch does not succeed, the later batches, the
                            // signature rule and the TAC lookup are all skipped.
                            result = EMVCmnd_C36_GetEMVTags(tvl, cardData.Tags);

                            if (result == ResponseCodes.Success)
                            {
                                tvl = new TagList("E1");
                                tvl.Add(EmvTags.TerminalCapabilities);
                                tvl.Add(EmvTags.TerminalCountryCode);
                                tvl.Add(EmvTags.TerminalType);
                                tvl.Add(EmvTags.TransactionDate);
                                tvl.Add(EmvTags.TransactionSequenceCounter);
                                tvl.Add(EmvTags.TransactionType);
                                tvl.Add(EmvTags.UnpredictableNumber);
                                tvl.Add(EmvTags.AmountAuthorisedNumeric);
                                tvl.Add(EmvTags.AmountOtherNumeric);
                                result = EMVCmnd_C36_GetEMVTags(tvl, cardData.Tags);
                            }

                            if (result == ResponseCodes.Success)
                            {
                                tvl = new TagList("E1");
                                tvl.Add(EmvTags.AmexTerm144);
                                tvl.Add(EmvTags.IssuerActionCodeDefault);
                                tvl.Add(EmvTags.IssuerActionCodeDenial);
                                tvl.Add(EmvTags.IssuerActionCodeOnline);
                                tvl.Add(EmvTags.AmexTerm310);
                                tvl.Add(EmvTags.AmexTerm347);
                                result = EMVCmnd_C36_GetEMVTags(tvl, cardData.Tags);
                            }

                            if (result == ResponseCodes.Success)
                            {
                                // If C32 left a non-null authorisation response code in the tags,
                                // the result becomes Decline. The signature rule and the TAC
                                // lookup below still run.
                                if (cardData.Tags.ContainsKey(EmvTags.AuthorisationResponseCode) && cardData.Tags[EmvTags.AuthorisationResponseCode] != null)
                                {
                                    result = ResponseCodes.Decline;
                                }

                                // Signature rule: refunds and offline captures always need a
                                // signature. For other types, the first byte of the CVM results
                                // tag is masked, and a signature is required if all bits of 0x1E
                                // (binary 00011110) are set or both bits of 0x03 are set. Example:
                                // 0x1E and 0x1F give true, 0x03 gives true, and 0x02 gives false.
                                // Without the tag the flag keeps its earlier value.
                                if (parameters.TransactionType == TransactionTypes.CreditRefund || parameters.TransactionType == TransactionTypes.CreditOfflineCapture)
                                {
                                    cardData.SignatureRequired = true;
                                }
                                else if (cardData.Tags.ContainsKey(EmvTags.CardholderVerificationMethodCVMResults))
                                {
                                    var cvmResults = cardData.Tags[EmvTags.CardholderVerificationMethodCVMResults][0];
                                    var pinOffline = Convert.ToByte("00011110", 2);
                                    var pinOnline = Convert.ToByte("00000011", 2);
                                    if ((cvmResults & pinOffline) == pinOffline || (cvmResults & pinOnline) == pinOnline)
                                    {
                                        cardData.SignatureRequired = true;
                                    }
                                    else
                                    {
                                        cardData.SignatureRequired = false;
                                    }
                                }
                                // Copies the terminal action codes from the MVT record that
                                // matches the card's AID onto the card data.
                                SetTerminalTacValues(cardData);
                            }
                            // Refund and offline capture never reach C34 or the card removal in
                            // EMVFinishTransaction, so the card is removed here once the chip data
                            // has been read.
                            if( parameters.TransactionType == TransactionTypes.CreditRefund || parameters.TransactionType == TransactionTypes.CreditOfflineCapture)
                                EMVCmnd_I02_RemoveCard();
                        }
                    }
                }

                
                // For Canadian debit, GetCanadianDebitMacData receives the transaction type,
                // amount, account type, POS sequence number and card data, and its result replaces
                // any earlier one, including a Decline. The parameters must be a CaEmvParameters
                // here; otherwise the cast throws and the catch returns Failure.
                if (parameters.TransactionType == TransactionTypes.DebitPurchase || parameters.TransactionType == TransactionTypes.DebitRefund)
                {
                    //Get MAC
                    result = GetCanadianDebitMacData(string.Empty, parameters.TransactionType, parameters.Amount.ToString(), cardData.BankAccountType,
                                                ((CaEmvParameters)parameters).PosSequenceNo, cardData, out cardData.MacValue);
                }
                

                // Runs before the clone below, so whatever it sets on the card data, including the
                // encrypted data that EMVFinishTransaction compares, is in the saved copy.
                cardData.GenerateEncryptedSwipe();

                //Keep a copy of result data from card so that we can match it on the return trip
                _card = cardData.Clone();

                return result;
            }
            catch (Exception ex)
            {
                // The exception is logged and its message is placed on the card data, which the
                // finally block still returns to the caller.
                Log.LogMessage(ex.Message);
                Log.LogMessage(ex.StackTrace);
                cardData.ErrorString = ex.Message;
                result = ResponseCodes.Failure;
                return result;
            }
            finally
            {

                // Runs on every exit path. The caller's copy is cloned first, and only then are
                // the application PAN and track 2 equivalent tags removed from the working object.
                cardDataIn = cardData.Clone();

                CleanseSecureData(cardData);

                // Only a chip read that ends in Failure asks for the card to be removed here.
                // Other outcomes leave removal to later steps or to the caller.
                if (cardData.CardEntryMethod == CardEntryMethods.ChipReader && result == ResponseCodes.Failure)
                {
                    EMVCmnd_I02_RemoveCard();
                }

                // Returns the device to its idle prompt whatever the outcome.
                SetToIdlePrompt(true);
            }
        }

        /// <summary>
        /// Second half of a transaction. It uses the card data saved by EmvStartTransaction and
        /// validates the Canadian debit response. For credit purchase, credit auth and both debit
        /// types it sends C34 so the chip can finish. For those same four types the finally block
        /// removes the card, and it always restores the idle prompt.
        /// </summary>
        public override ResponseCodes EMVFinishTransaction(EmvProcessorResponse processorResponse, out EmvCardResponse cardResponse)
        {
            // command variables
            cardResponse = new EmvCardResponse();

            try
            {
                var result = ResponseCodes.Success;

                // The processor response must carry the same encrypted card data as the saved
                // clone. A null _card (no completed start) or a mismatch fails before any device
                // command is sent. On a match the caller receives a fresh clone, so later steps do
                // not change the saved copy.
                if (_card != null && processorResponse.EncryptedCardData == _card.EncryptedCardData)
                    cardResponse.FinalCardData = _card.Clone();
                else
                {
                    cardResponse.FinalCardData.ErrorString = "Missing or invalid Encrypted Card Data.";
                    return ResponseCodes.Failure;
                }

                // Debit responses are checked against the returned MAC, keys and response fields
                // before anything is sent to the card. The response must be a
                // CaEmvProcessorResponse and FinalCardData a CaEmvCardData; otherwise the casts
                // throw and the catch returns Failure.
                if (processorResponse.TransactionType == TransactionTypes.DebitPurchase || processorResponse.TransactionType == TransactionTypes.DebitRefund)
                {
                    var caResponse = (CaEmvProcessorResponse)processorResponse;
                    result = GetCanadianDebitResponseValidation(cardResponse.FinalCardData.PreferredLanguage, caResponse.MacValue, caResponse.BalanceEncryption,
                                                                caResponse.FieldKey, caResponse.PinKey, caResponse.MacKey, processorResponse.IsoResponseCode,
                                                                processorResponse.BankResponseCode, null, null,
                                                                processorResponse.TransactionDate, processorResponse.TransactionTime, processorResponse.TransactionType,
                                                                processorResponse.ApprovalCode, caResponse.PosSequenceNo, out ((CaEmvCardData)cardResponse.FinalCardData).MacResult,
                                                                caResponse.NewFieldKey, caResponse.NewPinKey, caResponse.NewMacKey);
                    // A failed validation stops the method before C34, but the finally block still
                    // removes the card.
                    if (result != ResponseCodes.Success)
                    {
                        cardResponse.FinalCardData.ErrorString = "Failed Canadian Debit Response Validation";
                        return result;
                    }
                }

                // Only these four types run C34, which also needs the response to be a
                // CaEmvProcessorResponse. Any other type returns Success at this point.
                if (processorResponse.TransactionType == TransactionTypes.CreditPurchase || processorResponse.TransactionType == TransactionTypes.CreditAuth || processorResponse.TransactionType == TransactionTypes.DebitPurchase || processorResponse.TransactionType == TransactionTypes.DebitRefund)
                {
                    result = EMVCmnd_C34_CompleteEMVTrans((CaEmvProcessorResponse)processorResponse, cardResponse);
                }

                return result;
            }
            catch (Exception ex)
            {
                // Exceptions, including failed casts to the Canadian types, become Failure, and
                // the message is placed on the final card data.
                cardResponse.FinalCardData.ErrorString = "Exception: " + ex.Message;
                return ResponseCodes.Failure;
            }
            finally
            {
                // The removal condition matches the C34 condition, so the card is also removed
                // when the method failed early for one of these types.
                if ( processorResponse.TransactionType == TransactionTypes.CreditPurchase
                    || processorResponse.TransactionType == TransactionTypes.CreditAuth
                    || processorResponse.TransactionType == TransactionTypes.DebitPurchase
                    || processorResponse.TransactionType == TransactionTypes.DebitRefund)
                    EMVCmnd_I02_RemoveCard();
                SetToIdlePrompt(true);
            }
        }

        /// <summary>
        /// Uploads issuer script data to the device. Only ids "71" and "72" are accepted, and the
        /// data must be non-null and at most 999 bytes. The id's second character becomes the
        /// script number, so "71" sends 1 and "72" sends 2.
        /// </summary>
        public override ResponseCodes EMVUpdateProcessorScript(string scriptId, bool clearFlag, byte[] scriptData)
        {
            if (scriptData == null || scriptData.Length > 999 || scriptId == null || (scriptId != "72" && scriptId != "71"))
                return ResponseCodes.Failure;

            return EMVCmnd_C25_WriteScriptFile(Byte.Parse(scriptId.Substring(1, 1)), clearFlag, scriptData);
        }

        #region EMV Commands

        /// <summary>
        /// Sends C30 to prompt for a card and turns the reply into card data. A C31 reply with code
        /// 00 is a chip read: tags are parsed and a swipe-style track 2 is rebuilt from the track 2
        /// equivalent tag. Code 21 carries length-prefixed track data. Codes 08, 22 and 42 map to
        /// Cancelled, ErrorReadingChip and CandidateListEmpty. A C33 reply with 00 or 21 gives
        /// Success with nothing parsed, and everything else gives Failure.
        /// </summary>
        private ResponseCodes EMVCmnd_C30_PromptCardInsert(CaEmvCardData cardData, TransactionTypes tranType, int amount)
        {
            // The prompt is always sent in English; the card's preferred language is learned only
            // from the reply.
            const Languages language = Languages.English;

            var payload = new VxEmvCommands.C30Command();
            // If the C30 payload cannot be built, Failure is returned and nothing is sent.
            if (!payload.Initialize(120, language, tranType, amount, false))
                return ResponseCodes.Failure;

            Log.LogMessage("C30: PromptCardInsert");

            // Two binary reply shapes are registered: C31 with its length at offset 6 and U00 with
            // its length at offset 4, each using two length bytes.
            var configurations = new List<SendConfiguration>();
            configurations.Add(new SendConfiguration() { MessageCode = "C31", BinaryResponse = true, LengthOffset = 6, NumberOfLengthBytes = 2 });
            configurations.Add(new SendConfiguration() { MessageCode = "U00", BinaryResponse = true, LengthOffset = 4, NumberOfLengthBytes = 2 });

            SendBufferAndPurge(payload.GetBuffer(), configurations);

            // An empty or whitespace reply within the user prompt wait is treated as Cancelled.
            var response = WaitForRawPacket(UserPromptWaitTime);
            if (SensitiveString.IsNullOrWhitespace(response))
                return ResponseCodes.Cancelled;

            // The code is read with the C31 prefix even when the reply is U00, in which case it
            // comes out empty; it is read again after the second wait.
            var responseCode = EMVResponseCode("C31", response);
            Log.LogMessage(EMVGetResponseDescription("C", responseCode));

            // A U00 reply is answered with an empty message, and the method then waits again for
            // the real reply. An empty second reply is also Cancelled.
            if (response.Contains("U00"))
            {
                const string message = "";

                SendNonSensitiveString(message, true, true, 6, 2);
                response = WaitForRawPacket(UserPromptWaitTime);
                if (SensitiveString.IsNullOrWhitespace(response))
                    return ResponseCodes.Cancelled;
                responseCode = EMVResponseCode("C31", response);
            }

            // The reply type is read from characters 1 and 2, so a C31 reply is handled here and a
            // C33 reply in the else branch.
            if (response.IndexOf("31") == 1)
            {
                if (responseCode == "00")
                {
                    // Tags expected in a chip reply. ParseDataForValues reads them from offset 7
                    // of the reply into cardData.Tags and sets startIndex, which is used below for
                    // the language character.
                    var tvl = new TagList();
                    tvl.Add(EmvTags.ApplicationIdentifierCard);
                    tvl.Add(EmvTags.ApplicationPreferredName);
                    tvl.Add(EmvTags.ApplicationLabel);
                    tvl.Add(EmvTags.ServiceCode);
                    tvl.Add(EmvTags.CardholderName);
                    tvl.Add(EmvTags.Track2EquivalentData);
                    tvl.Add(EmvTags.ApplicationPrimaryAccountNumber);
                    tvl.Add(EmvTags.ApplicationExpirationDate);
                    tvl.Add(EmvTags.ApplicationPrimaryAccountNumberSequenceNumber);
                    tvl.Add(EmvTags.ApplicationEffectiveDate);
                    tvl.Add(EmvTags.IssuerCodeTableIndex);
                    tvl.Add(EmvTags.IssuerCountryCode);
                    tvl.Add(EmvTags.PointOfServiceEntryMode);

                    int startIndex;
                    if (!tvl.ParseDataForValues(7, response, cardData.Tags, out startIndex))
                        return ResponseCodes.Failure;

                    // The cardholder name tag bytes are read as ASCII. The dictionary indexer
                    // requires that the reply included the tag.
                    cardData.Name = new SensitiveString(System.Text.Encoding.ASCII.GetString(cardData.Tags[EmvTags.CardholderName]));

                    // The track 2 equivalent tag is read as hex, and 'D' separates the card number
                    // from a YYMM expiry, a three-digit service code and discretionary data.
                    // Example: '1234D9911101999F' gives index 4, card '1234', year '99', month
                    // '11', service code '101' and discretionary data '999F'.
                    var track = SensitiveString.GetHexString(cardData.Tags[EmvTags.Track2EquivalentData]);
                    var index = track.IndexOf('D');
                    cardData.CcNum = track.Substring(0, index);
                    cardData.ExpMonth = track.Substring(index + 3, 2);
                    cardData.ExpYear = track.Substring(index + 1, 2);
                    SensitiveString serviceCode = track.Substring(index + 5, 3);
                    SensitiveString discretionaryData = new SensitiveString();
                    // Discretionary data exists only when the hex string runs past the service
                    // code, and one trailing 'F' pad is removed, so '999F' becomes '999'.
                    if (track.Length > index + 8)
                    {
                        discretionaryData = track.Substring(index + 8, track.Length - (index + 8));
                        if(discretionaryData.EndsWith("F"))
                            discretionaryData = discretionaryData.Substring(0, discretionaryData.Length - 1);
                    }

                    // Track 2 is rebuilt in swipe format as ;card=YYMM plus the service code,
                    // discretionary data and '?', so the example above becomes
                    // ';1234=9911101999?'. This lets the track 2 checks in EmvStartTransaction
                    // apply to chip reads too.
                    var track2 = new SensitiveString();
                    track2.Append(";");
                    track2.Append(SecureCardDataInternalValueUtility.GetValue(InternalDataTypeToReturn.CcNumber, cardData));
                    track2.Append("=");
                    track2.Append(SecureCardDataInternalValueUtility.GetValue(InternalDataTypeToReturn.ExpYear, cardData));
                    track2.Append(SecureCardDataInternalValueUtility.GetValue(InternalDataTypeToReturn.ExpMonth, cardData));
                    track2.Append(serviceCode);
                    track2.Append(discretionaryData);
                    track2.Append("?");

                    cardData.Track2 = (SensitiveString)track2.Clone();

                    // The character three places after startIndex selects French when it is '2';
                    // otherwise the language set earlier is kept.
                    if (response[startIndex + 3] == '2')
                        cardData.PreferredLanguage = Languages.French;

                    return ResponseCodes.Success;
                }

                // Layout of a code 21 reply from offset 8: a length byte then track 2, one skipped
                // byte, a length byte then track 1, one skipped byte, and a length byte then track
                // 3. An optional entry-mode element may follow. Example: with a track 2 length of
                // 5, track 2 occupies offsets 9 to 13 and the track 1 length is read at 15. A zero
                // length sets that track to null.
                if (responseCode == "21")
                {
                    var index = 8;
                    var len = response[index++];
                    if (len != 0)
                    {
                        // Dots are trimmed from both ends of the track. If the card number and
                        // expiry cannot be parsed, they are still stored, but the method returns
                        // InvalidTrack2.
                        cardData.Track2 = response.Substring(index, len);
                        cardData.Track2 = SecureCardDataInternalValueUtility.GetValue(InternalDataTypeToReturn.Track2, cardData).Trim(".".ToCharArray());
                        SensitiveString card, eyear, emon;
                        if (!GetCardData(SecureCardDataInternalValueUtility.GetValue(InternalDataTypeToReturn.Track2, cardData), out card,out eyear, out emon))
                        {
                            cardData.CcNum = card;
                            cardData.ExpMonth = emon;
                            cardData.ExpYear = eyear;
                            return ResponseCodes.InvalidTrack2;
                        }
                        cardData.CcNum = card;
                        cardData.ExpMonth = emon;
                        cardData.ExpYear = eyear;

                        cardData.TrackData = SecureCardDataInternalValueUtility.GetValue(InternalDataTypeToReturn.Track2, cardData);
                    }
                    else
                    {
                        cardData.Track2 = null;
                    }
                    
                    index += len + 1;
                    len = response[index++];
                    if (len != 0)
                    {
                        // Track 1 supplies the card number and expiry only when track 2 was
                        // absent. In that case a failed parse returns Failure rather than
                        // InvalidTrack2.
                        cardData.Track1 = response.Substring(index, len);
                        cardData.Track1 = SecureCardDataInternalValueUtility.GetValue(InternalDataTypeToReturn.Track1, cardData).Trim(".".ToCharArray());
                        if (!cardData.HasTrack2Data())
                        {
                            SensitiveString card, emon, eyear;
                            if (!GetCardData(SecureCardDataInternalValueUtility.GetValue(InternalDataTypeToReturn.Track1, cardData), out card,out eyear, out emon))
                            {
                                cardData.CcNum = card;
                                cardData.ExpMonth = emon;
                                cardData.ExpYear = eyear;
                                return ResponseCodes.Failure;
                            }
                            cardData.CcNum = card;
                            cardData.ExpMonth = emon;
                            cardData.ExpYear = eyear;

                            cardData.TrackData = SecureCardDataInternalValueUtility.GetValue(InternalDataTypeToReturn.Track1, cardData);
                        }
                    }
                    else
                    {
                        cardData.Track1 = null;
                    }

                    index += len + 1;
                    len = response[index++];
                    if (len != 0)
                    {
                        cardData.Track3 = response.Substring(index, len);
                        cardData.Track3 = SecureCardDataInternalValueUtility.GetValue(InternalDataTypeToReturn.Track3, cardData).Trim(".".ToCharArray());
                    }
                    else
                    {
                        cardData.Track3 = null;
                    }

                    // No byte is skipped after track 3. When at least four characters remain and
                    // they start with 9F 39 01, the next byte is stored as the point-of-service
                    // entry mode tag that EmvStartTransaction uses to pick the entry method.
                    index += len;
                    if (response.Length >= (index + 4) && response[index] == 0x9F && response[index + 1] == 0x39 && response[index + 2] == 0x01)
                    {
                        cardData.Tags.Add(EmvTags.PointOfServiceEntryMode, new[] { (byte)response[index + 3] });
                    }

                    return ResponseCodes.Success;
                }

                // Other C31 codes fall through to Failure at the end.
                if (responseCode == "08")
                    return ResponseCodes.Cancelled;

                if (responseCode == "22")
                    return ResponseCodes.ErrorReadingChip;

                if (responseCode == "42")
                    return ResponseCodes.CandidateListEmpty;
            }
            else if (response.IndexOf("33") == 1)
            {
                // A C33 reply is read again with the C33 prefix. Codes 00 and 21 count as Success,
                // although no card data is parsed from this reply.
                responseCode = EMVResponseCode("C33", response);

                if (responseCode == "00" || responseCode == "21")
                {
                    return ResponseCodes.Success;
                }
            }

            return ResponseCodes.Failure;
        }

        /// <summary>
        /// Sends C32 with the amount and zeroed cash back, misc and tax amounts, a transaction kind
        /// of 2 for refund and offline capture or 0 otherwise, fixed fields, and an empty E1 tag
        /// list. On a C33 reply with code 00 or 21, the result tags are parsed from offset 13 into
        /// cardData.Tags. Only 00 returns Success and 08 returns Cancelled; 21 still parses the
        /// tags but ends as Failure.
        /// </summary>
        private ResponseCodes EMVCmnd_C32_GetCardInfo(CaEmvCardData cardData, int amount, TransactionTypes tranType)
        {
            string responseCode;
            var payload = new GenericCommand("C32", "C1");
            payload.Add(amount);
            payload.Add((int)0);       // zero cash back amt
            payload.Add((int)0);       // zero misc amt
            payload.Add((int)0);       // zero tax amt
            if (tranType == TransactionTypes.CreditRefund || tranType == TransactionTypes.CreditOfflineCapture)
                payload.Add((int)2);    // refund
            else
                payload.Add((int)0);    // purchase
            payload.Add((int)1);       // visa
            payload.Add((int)0);       // ? not used
            payload.Add((int)0);       // zero bill repayment request
            payload.Add((int)0);       // ? not used

            var tvl = new TagList("E1");
            payload.Add(tvl);

            Log.LogMessage("C32: Get Card Info");
            try
            {
                Log.LogMessage("BufferSize=" + payload.BufferSize());

                var buffer = payload.GetBuffer();
                SendBufferAndPurge(buffer, false, true, 6, 2);
                // An empty reply is Cancelled. Exceptions while sending or parsing are logged and
                // give Failure.
                var response = WaitForRawPacket(UserPromptWaitTime);
                if (SensitiveString.IsNullOrWhitespace(response))
                    return ResponseCodes.Cancelled;

                responseCode = EMVResponseCode("C33", response);
                Log.LogMessage(EMVGetResponseDescription("C", responseCode));

                if (response.IndexOf("33") == 1)
                {
                    if (responseCode == "00" || responseCode == "21")
                    {
                        var tvl2 = new TagList("0");
                        tvl2.Add(EmvTags.TerminalVerificationResults);                 // specification states that this is a mandatory tag
                        tvl2.Add(EmvTags.TransactionStatusInformation);
                        tvl2.Add(EmvTags.CryptogramInformationData);
                        tvl2.Add(EmvTags.AuthorisationResponseCode);
                        tvl2.Add(EmvTags.ApplicationCryptogram);
                        tvl2.Add(EmvTags.ApplicationTransactionCounter);

                        int startIndex;
                        // A parse failure returns Failure at once, even for code 00.
                        if (!tvl2.ParseDataForValues(13, response, cardData.Tags, out startIndex))
                            return ResponseCodes.Failure;
                    }
                }
            }
            catch (Exception ex)
            {
                Log.LogException(ex, true);
                return ResponseCodes.Failure;
            }

            if (responseCode == "00")
                return ResponseCodes.Success;

            if (responseCode == "08")
                return ResponseCodes.Cancelled;

            return ResponseCodes.Failure;
        }

        /// <summary>
        /// Sends C21 with a tag-value list and waits up to ten seconds for a single packet. Only
        /// code 00 is Success, and an empty reply is Cancelled.
        /// </summary>
        private ResponseCodes EMVCmnd_C21_UpdateEMVTag(TagValueList tvl)
        {
            Log.LogMessage("C21: Update EMV Tag");

            var payload = new GenericCommand("C21");
            payload.Add(tvl);

            SendBufferAndPurge(payload.GetBuffer(), true);

            var response = WaitForSinglePacket(10000);
            if (SensitiveString.IsNullOrWhitespace(response))
                return ResponseCodes.Cancelled;

            var responseCode = EMVResponseCode("C21", response);
            Log.LogMessage(EMVGetResponseDescription("C", responseCode));

            if (responseCode == "00")
                return ResponseCodes.Success;

            return ResponseCodes.Failure;
        }

        /// <summary>
        /// Fetches a single tag through the list form of C36. The reply must include the tag, since
        /// the dictionary indexer throws for a missing key.
        /// </summary>
        private ResponseCodes EMVCmnd_C36_GetEMVTag(EmvTags tag, out byte[] value)
        {
            var tags = new Dictionary<EmvTags, byte[]>();
            var tvl = new TagList("E1");
            tvl.Add(tag);
            var result = EMVCmnd_C36_GetEMVTags(tvl, tags);
            value = tags[tag];
            return result;
        }

        /// <summary>
        /// Sends C36 with the requested tags and waits up to ten seconds. With code 00 the values
        /// are parsed from offset 9 into outTagsWithValues, and a parse failure gives Failure. Any
        /// other non-empty reply returns Success and adds no values; an empty reply is Cancelled
        /// and an exception gives Failure.
        /// </summary>
        private ResponseCodes EMVCmnd_C36_GetEMVTags(TagList tags, Dictionary<EmvTags, byte[]> outTagsWithValues)
        {
            var payload = new GenericCommand("C36", "E1");
            payload.Add(tags);

            Log.LogMessage("C36: Get Tag Info");
            try
            {
                Log.LogMessage("BufferSize=" + payload.BufferSize());

                SendBufferAndPurge(payload.GetBuffer(), true, true, 6, 2);
                var response = WaitForRawPacket(10000);
                if (SensitiveString.IsNullOrWhitespace(response))
                    return ResponseCodes.Cancelled;

                var responseCode = EMVResponseCode("C36", response);
                int startIndex;
                if (responseCode == "00" && !tags.ParseDataForValues(9, response, outTagsWithValues, out startIndex))
                    return ResponseCodes.Failure;

                Log.LogMessage(EMVGetResponseDescription("C", responseCode));

                return ResponseCodes.Success;
            }
            catch (Exception ex)
            {
                Log.LogException(ex, true);
            }

            return ResponseCodes.Failure;
        }

        /// <summary>
        /// Sends S16 to obtain keyed or swiped card data in the given language. The reply starts
        /// with a two-character code: an empty reply or 03 means Cancelled, and 00 carries data.
        /// count tracks retries after an invalid keyed number, so the prompt is sent at most three
        /// times (count 0, 1 and 2). The failure message is shown for two seconds between tries,
        /// and a third invalid number returns Failure. Any other code returns Failure.
        /// </summary>
        private ResponseCodes EMVCmnd_S16_ObtainCardData(CaEmvCardData cardData, Languages language, int count = 0)
        {
            var result = ResponseCodes.Failure;
            var payload = new VxEmvCommands.S16Command();
            if (!payload.Initialize(language))
                return result;

            SendBufferAndPurge(payload.GetBuffer());

            var response = WaitForRawPacket(UserPromptWaitTime);
            if (SensitiveString.IsNullOrWhitespace(response) || response.Substring(0,2).Equals("03"))
                return ResponseCodes.Cancelled;

            if (response.Substring(0, 2).Equals("00"))
            {
                // The data after the code is split on the 0x1C separator. The first field holds a
                // keyed card number, the second its expiry as YYMM, and the third holds swiped
                // track data when no number was keyed. Example: fields '1234' and '9911' give year
                // '99' and month '11'.
                var data = response.Substring(2, response.Length - 2).Split(new SensitiveString(StringUtilities.ToInternalString('\x1c')));

                if (!SensitiveString.IsNullOrEmpty(data[0]))
                {
                    cardData.CcNum = data[0];
                    cardData.ExpYear = data[1].Substring(0, 2);
                    cardData.ExpMonth = data[1].Substring(2, 2);

                    if (!SecureCardData.IsValidAccountNumber(SecureCardDataInternalValueUtility.GetValue(InternalDataTypeToReturn.CcNumber, cardData), true))
                    {
                        if (count > 1)
                        {
                            return ResponseCodes.Failure;
                        }

                        // The rejected values are cleared before the retry, so a Failure after the
                        // third try leaves no card number stored from this path.
                        cardData.CcNum = null;
                        cardData.ExpMonth = null;
                        cardData.ExpYear = null;
                        //Show failure message for 2 seconds
                        CanadianDebitOperation(CanadianDebitOperations.DisplayMessage, cardData.PreferredLanguage, "22", "");
                        Thread.Sleep(2000);
                        return EMVCmnd_S16_ObtainCardData(cardData, language, count+1);
                    }

                    result = ResponseCodes.Success;
                }
                else
                {
                    // Swiped data is split on '.' into track 2 and then track 1, and the first two
                    // characters of each part are dropped before it is stored. Track 2 sets the
                    // card number and expiry, or InvalidTrack2 if they cannot be parsed. Track 1
                    // is parsed only when no track 2 was stored.
                    var track2 = data[2].Split(new SensitiveString("."));

                    if (!SensitiveString.IsNullOrEmpty(track2[0]))
                    {
                        cardData.Track2 = track2[0].Substring(2, track2[0].Length - 2);

                        SensitiveString cardNo, month, year;
                        if (!GetCardData(SecureCardDataInternalValueUtility.GetValue(InternalDataTypeToReturn.Track2, cardData), out cardNo, out year, out month))
                        {
                            cardData.CcNum = cardNo;
                            cardData.ExpMonth = month;
                            cardData.ExpYear = year;
                            result = ResponseCodes.InvalidTrack2;
                        }
                        else
                        {
                            cardData.CcNum = cardNo;
                            cardData.ExpMonth = month;
                            cardData.ExpYear = year;
                            result = ResponseCodes.Success;
                        }
                    }
                    if (!SensitiveString.IsNullOrEmpty(track2[1]))
                    {
                        cardData.Track1 = track2[1].Substring(2, track2[1].Length - 2);
                        if (!cardData.HasTrack2Data())
                        {
                            SensitiveString cardNo, month, year;
                            if (!GetCardData(SecureCardDataInternalValueUtility.GetValue(InternalDataTypeToReturn.Track1, cardData), out cardNo,out year, out month))
                            {
                                cardData.CcNum = cardNo;
                                cardData.ExpMonth = month;
                                cardData.ExpYear = year;
                                result = ResponseCodes.Failure;
                            }
                            else
                            {
                                result = ResponseCodes.Success;
                            }
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Sends C34 to finish the chip transaction with the processor's decision and a
        /// force-accept byte of 1. Issuer scripts 71 and 72 from the response are uploaded with C25
        /// first. The reply, waited for up to one second, sets cardResponse.ResultCode. Code 00
        /// parses the final tags and returns Decline when the cryptogram information byte is 0,
        /// Success otherwise.
        /// </summary>
        private ResponseCodes EMVCmnd_C34_CompleteEMVTrans(CaEmvProcessorResponse processorResponse, EmvCardResponse cardResponse)
        {
            Log.LogMessage("C34: Complete EMV Trans");

            var payload = new GenericCommand("C34", "C1");
            payload.Add((byte)processorResponse.Decision);
            payload.Add((byte)1);      // force accept

            var tvl = new TagValueList("E1");

            // Script 71 is uploaded before C34 is sent. A failed upload only sets
            // LoadedProcessorScript71 to false and does not stop completion.
            if (processorResponse.Tags.ContainsKey(EmvTags.IssuerScriptTemplate1))
            {
                cardResponse.ReceivedProcessorScript71 = true;
                cardResponse.LoadedProcessorScript71 = EMVUpdateProcessorScript("71", true, processorResponse.Tags[EmvTags.IssuerScriptTemplate1]) == ResponseCodes.Success;
            }

            // this will interrupt the C34 command and issue a C25 command (write load file script)
            if (processorResponse.Tags.ContainsKey(EmvTags.IssuerScriptTemplate2))
            {
                cardResponse.ReceivedProcessorScript72 = true;
                cardResponse.LoadedProcessorScript72 = EMVUpdateProcessorScript("72", true, processorResponse.Tags[EmvTags.IssuerScriptTemplate2]) == ResponseCodes.Success;
            }

            // Only the authorisation response code and the issuer authentication data are passed
            // back to the card in the E1 list, and each only when the processor sent it.
            if (processorResponse.Tags.ContainsKey(EmvTags.AuthorisationResponseCode))
                tvl.Add(EmvTags.AuthorisationResponseCode, processorResponse.Tags[EmvTags.AuthorisationResponseCode]);
            if (processorResponse.Tags.ContainsKey(EmvTags.IssuerAuthenticationData))
                tvl.Add(EmvTags.IssuerAuthenticationData, processorResponse.Tags[EmvTags.IssuerAuthenticationData]);

            payload.Add(tvl);
            SendBufferAndPurge(payload.GetBuffer(), true, true, 6, 2);
            var response = WaitForRawPacket(1000);
            if (SensitiveString.IsNullOrWhitespace(response))
                return ResponseCodes.Cancelled;

            var responseCode = EMVResponseCode("C34", response);
            // The raw code is kept on the response for every outcome, including failures.
            cardResponse.ResultCode = responseCode;
            Log.LogMessage(EMVGetResponseDescription("C", responseCode));

            // For codes 22, 24 and 99, when characters 6 and 7 are not '00', the four characters
            // from position 7 are upper-cased and matched against a fixed table to fill
            // ExtendedDescription. Example: '0068' gives CARD_BLOCKED. Codes not in the table
            // leave the description unset.
            if (responseCode == "22" || responseCode == "24" || responseCode == "99")
            {
                if (!response.Substring(6, 2).Equals("00"))
                {
                    var vxCode = response.Substring(7, 4).ToString().ToUpper();
                    if (vxCode == "0091")
                        cardResponse.ExtendedDescription = "BAD_ICC_RESPONSE";
                    else if (vxCode == "006B")
                        cardResponse.ExtendedDescription = "CHIP_ERROR";
                    else if (vxCode == "009D")
                        cardResponse.ExtendedDescription = "NO_ATR";
                    else if (vxCode == "009E")
                        cardResponse.ExtendedDescription = "INVALID_ATR";
                    else if (vxCode == "006D")
                        cardResponse.ExtendedDescription = "APPL_NOT_AVAILABLE";
                    else if (vxCode == "0095")
                        cardResponse.ExtendedDescription = "USE_MAG_CARD";
                    else if (vxCode == "9999")
                        cardResponse.ExtendedDescription = "EMV_FAILURE";
                    else if (vxCode == "0068")
                        cardResponse.ExtendedDescription = "CARD_BLOCKED";
                    else if (vxCode == "0069")
                        cardResponse.ExtendedDescription = "APPL_BLOCKED";
                    else if (vxCode == "6283")
                        cardResponse.ExtendedDescription = "E_APP_BLOCKED";
                    else if (vxCode == "006C")
                        cardResponse.ExtendedDescription = "BAD_DATA_FORMAT";
                    else if (vxCode == "0070")
                        cardResponse.ExtendedDescription = "ICC_DATA_MISSING";
                    else if (vxCode == "009C")
                        cardResponse.ExtendedDescription = "TAG_NOT_SUPPORTED";
                    else if (vxCode == "910E")
                        cardResponse.ExtendedDescription = "E_WRONG_FUNCTION_CODE";
                }
            }

            // On success the final tags are parsed from offset 7 into FinalCardData.Tags, and a
            // parse failure gives Failure.
            if (responseCode == "00")
            {
                var tvl2 = new TagList();
                tvl2.Add(EmvTags.TerminalVerificationResults); // specification states that this is a mandatory tag
                tvl2.Add(EmvTags.TransactionStatusInformation);
                tvl2.Add(EmvTags.CryptogramInformationData);
                tvl2.Add(EmvTags.AuthorisationResponseCode);
                tvl2.Add(EmvTags.ApplicationCryptogram);
                tvl2.Add(EmvTags.ApplicationTransactionCounter);
                tvl2.Add(EmvTags.IssuerApplicationData);

                int startIndex;
                if (!tvl2.ParseDataForValues(7, response, cardResponse.FinalCardData.Tags, out startIndex))
                    return ResponseCodes.Failure;

                var i = startIndex + 1;
                for (var j = 0; j < 5; j++)
                {
                    if (i >= response.Length || response[i] != 0xC2)
                        break;
                    i++;
                    var len = response[i++];
                    if (len > 0)
                        i += len;
                }
                // The cryptogram information data must be present, non-null and exactly one byte
                // long; otherwise the result is Failure.
                if (!cardResponse.FinalCardData.Tags.ContainsKey(EmvTags.CryptogramInformationData) || cardResponse.FinalCardData.Tags[EmvTags.CryptogramInformationData] == null || cardResponse.FinalCardData.Tags[EmvTags.CryptogramInformationData].Length != 1)
                    return ResponseCodes.Failure;

                if (cardResponse.FinalCardData.Tags[EmvTags.CryptogramInformationData][0] == 0)
                    return ResponseCodes.Decline;
                return ResponseCodes.Success;
            }

            // A reply without the C34 prefix gives an empty code and CommunicationError. Any other
            // code is Failure.
            if (string.IsNullOrEmpty(responseCode))
                return ResponseCodes.CommunicationError;
            return ResponseCodes.Failure;
        }

        /// <summary>
        /// Parses a track string with SecureCardData and returns its card number and expiry. The
        /// out values are filled even when parsing fails. The return value is true only for
        /// CardDataParseResult.Success, and an exception is logged and gives empty values and
        /// false.
        /// </summary>
        private static bool GetCardData(SensitiveString track,out SensitiveString cardNumber, out SensitiveString expYear, out SensitiveString expMonth)
        {
            try
            {
                var sensData = new SecureCardData((string)null);
                var result = sensData.ParseTrackData(track, false);
                cardNumber =
                    SecureCardDataInternalValueUtility.GetValue(InternalDataTypeToReturn.CcNumber, sensData);
                expMonth = SecureCardDataInternalValueUtility.GetValue(InternalDataTypeToReturn.ExpMonth, sensData);
                expYear = SecureCardDataInternalValueUtility.GetValue(InternalDataTypeToReturn.ExpYear, sensData);

                return result == CardDataParseResult.Success;
            }
            catch (Exception ex)
            {
                Log.LogException(ex, false);
                cardNumber = new SensitiveString();
                expMonth = new SensitiveString();
                expYear = new SensitiveString();
                return false;
            }
        }
        
        /// <summary>
        /// Sends an empty framed message as the remove-card request and waits up to 60 seconds for
        /// any packet. It reports Success whatever comes back, and every caller ignores its result.
        /// </summary>
        private ResponseCodes EMVCmnd_I02_RemoveCard()
        {
            Log.LogMessage("I02: Remove Card");
            SendNonSensitiveString(string.Empty, true);
            WaitForSinglePacket(60000);
            return ResponseCodes.Success;
        }

        #endregion

        #region some variables that are not command

        /// <summary>
        /// Creates the EST table and then loads records 0 through 4. For each record, the RID
        /// returned by D15 is used to load that scheme's CA keys with D11. After the first failure
        /// the remaining iterations do nothing, and the AIDEST records are sent with D13 only if
        /// all five records succeeded.
        /// </summary>
        private ResponseCodes SetupEstTable()
        {
            var result = EMVCmnd_D16_CreateTable(EmvTables.EST);

            if (result == ResponseCodes.Success)
            {
                for (var i = 0; i < 5; i++)
                {
                    string rid;
                    if (result == ResponseCodes.Success)
                    {
                        result = EMVCmnd_D15_UpdateESTTable(i, out rid);
                        if (result == ResponseCodes.Success)
                            result = EMVCmnd_D11_CreateCAPKFile(rid);
                    }
                }
                if (result == ResponseCodes.Success)
                    result = EMVCmnd_D13_UpdateAIDESTTable();
            }

            return result;

        }

        /// <summary>
        /// Creates the MVT table and then sends all of its rows.
        /// </summary>
        private ResponseCodes SetupMvtTable()
        {
            var result = EMVCmnd_D16_CreateTable(EmvTables.MVT);

            if (result == ResponseCodes.Success)
                result = EMVCmnd_D14_UpdateMVTTable();

            return result;
        }

        /// <summary>
        /// Creates the EEST table and then sends all of its rows.
        /// </summary>
        private ResponseCodes SetupEestTable()
        {
            var result = EMVCmnd_D16_CreateTable(EmvTables.EEST);

            if (result == ResponseCodes.Success)
                result = EMVCmnd_D17_UpdateEESTTable();

            return result;
        }

        /// <summary>
        /// EMVT setup sends the EMVT rows, then initialises the contactless reader with D18 and
        /// sets the additional EMV flags with D25, each only after the previous step succeeded.
        /// </summary>
        private ResponseCodes SetupEmvtTable()
        {
            var result = EMVCmnd_D16_CreateTable(EmvTables.EMVT);

            if (result == ResponseCodes.Success)
                result = EMVCmnd_D19_UpdateEMVTTable();

            if (result == ResponseCodes.Success)
                result = EMVCmnd_D18_InitCTLSReader();

            if (result == ResponseCodes.Success)
                result = EMVCmnd_D25_SetAdditionalEMVInfo();

            return result;
        }

        /// <summary>
        /// Sends a fixed D12 command framed by STX and ETX and waits for one packet. Code 00 is
        /// Success, no reply is Cancelled, and anything else is Failure.
        /// </summary>
        private ResponseCodes EMVCmnd_D12_ClearCAPKFile()
        {
            const string cmd = "\u0002D1200\u0003";

            Log.LogMessage("D12: Clear CAPK File");
            SendNonSensitiveString(cmd, true);

            var result = WaitForSinglePacket();
            if (SensitiveString.IsNullOrWhitespace(result))
                return ResponseCodes.Cancelled;

            var responseCode = EMVResponseCode("D12", result);
            Log.LogMessage(EMVGetResponseDescription("D", responseCode));

            if (responseCode == "00")
                return ResponseCodes.Success;

            return ResponseCodes.Failure;
        }

        /// <summary>
        /// Counts the rows of the named table in the local setup database and announces the table
        /// to the device with D16, giving the table's enum number and the row count. A missing
        /// count row or any exception gives Failure.
        /// </summary>
        private ResponseCodes EMVCmnd_D16_CreateTable(EmvTables table)
        {
            try
            {
                var dbFilename = GetDbFileName();
                var sql = new SimpleSqlite(dbFilename);

                sql.PrepareAndExecute("select count(*) from " + table);
                if (!sql.Fetch())
                {
                    sql.Close();
                    return ResponseCodes.Failure;
                }

                // The count is zero-padded to at least three digits: 7 rows become '007', while
                // 1234 rows stay '1234'. With a table value of 2 and 7 rows, the command text
                // between STX and ETX is 'D1602007'.
                var count = sql.GetInt32(0).ToString().PadLeft(3, '0');

                Log.LogMessage("D16: Create Table " + table);
                SendNonSensitiveString("\u0002D160" + (int)table + count + "\u0003", true);

                var result = WaitForSinglePacket();
                if (SensitiveString.IsNullOrWhitespace(result))
                    return ResponseCodes.Cancelled;

                var responseCode = EMVResponseCode("D16", result);
                Log.LogMessage(EMVGetResponseDescription("D", responseCode));

                if (responseCode == "00")
                    return ResponseCodes.Success;

                return ResponseCodes.Failure;
            }
            catch (Exception ex)
            {
                Log.LogException(ex, true);
                return ResponseCodes.Failure;
            }
        }

        /// <summary>
        /// Loads one EST record by number with D15. The RID is returned only when the device
        /// replied. Success needs code 00, and a missing row, a payload that fails to build or an
        /// empty reply all give Failure.
        /// </summary>
        private ResponseCodes EMVCmnd_D15_UpdateESTTable(int recordNum, out string rid)
        {
            rid = "";
            var payload = new VxEmvCommands.D15Command();
            var sql = new SimpleSqlite(GetDbFileName());
            // RECORDNUM is matched as text with a leading '0', so record 3 is looked up as '03'.
            sql.PrepareAndExecute("select * from EST where RECORDNUM = '0" + recordNum + "'");
            var responseCode = "";
            if (sql.Fetch())
            {
                Log.LogMessage("D15: Update EST Table: VISA");
                if (payload.Initialize(
                        sql.GetString("RecordNum"),
                        (ulong)sql.GetInt32("NbrOfTransactions"),
                        sql.GetString("SchemeLabel"),
                        sql.GetString("RID"),
                        sql.GetString("CSNList"),
                        (ulong)sql.GetInt32("EMVTableRecord"),
                        sql.GetString("CSNListFile")))
                {
                    SendBufferAndPurge(payload.GetBuffer());

                    var result = WaitForSinglePacket();
                    if (!SensitiveString.IsNullOrWhitespace(result))
                    {
                        rid = sql.GetString("RID");

                        responseCode = EMVResponseCode("D15", result);
                        Log.LogMessage(EMVGetResponseDescription("D", responseCode));
                    }
                }
            }

            sql.Close();

            if (responseCode == "00")
                return ResponseCodes.Success;

            return ResponseCodes.Failure;
        }

        /// <summary>
        /// Sends every MVT row in record order, one D14 per row, with the payload built from the
        /// row's columns and integer flags compared with 1. It stops at the first row whose payload
        /// fails to build or whose reply code is not 00. An empty table leaves the code empty, so
        /// the result is Failure. An empty reply returns Cancelled at once.
        /// </summary>
        private ResponseCodes EMVCmnd_D14_UpdateMVTTable()
        {
            var responseCode = "";
            var payload = new VxEmvCommands.D14Command();

            var sql = new SimpleSqlite(GetDbFileName());
            sql.PrepareAndExecute("select * from MVT order by recordnum");
            while (sql.Fetch())
            {
                responseCode = "";
                if (!payload.Initialize(sql.GetString("RecordNum"), sql.GetInt32("SchemeReference"), sql.GetInt32("IssuerReference"), sql.GetInt32("TRMDataPresent") == 1,
                                   sql.GetInt32("EMVTargetRSPercent"), sql.GetInt32("EMVFloorLimit"), sql.GetInt32("EMVRSThreshold"), sql.GetInt32("EMVMaxTargetRSPercent"), sql.GetInt32("MerchantForcedOnlineFlag") == 1,
                                   sql.GetInt32("BlackListedCardSupportFlag") == 1, sql.GetInt32("EMVFallbackAllowed") == 1, sql.GetString("EMVTACDefault"), sql.GetString("EMVTACDenial"), sql.GetString("EMVTACOnline"),
                                   sql.GetString("DefaultTDOL"), sql.GetString("DefaultDDOL"), sql.GetInt32("NextRecord"), sql.GetInt32("EMVAutoSelectAppln") == 1,
                                   sql.GetString("EMVTermCountryCode"), sql.GetString("EMVTermCurrencyCode"), sql.GetString("EMVTermCapabilities"), sql.GetString("EMVTermAddCapabilities"), sql.GetString("EMVTermType"),
                                   sql.GetString("EMVMerchantCategoryCode"), sql.GetString("EMVTerminalCategoryCode"), sql.GetString("EMVTerminalID"), sql.GetString("EMVMerchantID"), sql.GetString("EMVAcquirerID"),
                                   sql.GetString("EMVTermCAPKIndex"), sql.GetString("EMVPINBypassFlag") == "1", sql.GetString("EMVPINTimeout"), sql.GetString("EMVPINFormat"), sql.GetString("EMVPINScriptNum"),
                                   sql.GetString("EMVPINMacroNum"), sql.GetString("EMVPINDerivKeyFlag"), sql.GetString("EMVPINDerivMacroNum"), sql.GetInt32("EMVCardStatDispFlag") == 1, sql.GetInt32("EMVTermCurExp"),
                                   sql.GetInt32("IssAcqflag") == 1, sql.GetInt32("NoDisplaySupportFlag") == 1, sql.GetInt32("ModifyCandListFlag") == 1))
                {
                    break;
                }

                var bufffer = payload.GetBuffer();
                Log.LogMessage("D14: Update MVT Table");
                SendBufferAndPurge(bufffer);

                var result = WaitForSinglePacket();
                if (SensitiveString.IsNullOrWhitespace(result))
                    return ResponseCodes.Cancelled;
                responseCode = EMVResponseCode("D14", result);
                if (responseCode != "00")
                    break;
                Log.LogMessage(EMVGetResponseDescription("D", responseCode));
            }

            if (responseCode == "00")
                return ResponseCodes.Success;

            return ResponseCodes.Failure;
        }

        /// <summary>
        /// Sends the AIDEST table with D13 using the same pattern: one packet per row in record
        /// order, with Success only if the last row processed got 00. PartialNameFlag counts as
        /// true only for the text 'T'.
        /// </summary>
        private ResponseCodes EMVCmnd_D13_UpdateAIDESTTable()
        {
            var responseCode = "";
            var payload = new VxEmvCommands.D13Command();

            var sql = new SimpleSqlite(GetDbFileName());
            sql.PrepareAndExecute("select * from AIDEST order by recordnum");
            while (sql.Fetch())
            {
                responseCode = "";
                if (!payload.Initialize(sql.GetString("RecordNum"), sql.GetString("AIDNumber"), sql.GetString("SupportedAID"), sql.GetString("PartialNameFlag") == "T", sql.GetString("TermAVN"), sql.GetString("TermAVN2nd"), sql.GetString("RecommendAIDName")))
                {
                    break;
                }

                var buffer = payload.GetBuffer();
                Log.LogMessage("D13: Update AID Table");
                SendBufferAndPurge(buffer);

                var result = WaitForSinglePacket();
                if (SensitiveString.IsNullOrWhitespace(result))
                    return ResponseCodes.Cancelled;
                responseCode = EMVResponseCode("D13", result);
                Log.LogMessage(EMVGetResponseDescription("D", responseCode));
                if (responseCode != "00")
                {
                    break;
                }
            }

            sql.Close();

            if (responseCode == "00")
                return ResponseCodes.Success;

            return ResponseCodes.Failure;
        }

        /// <summary>
        /// Sends the EEST table with D17 using the same pattern. Here the flag columns are integers
        /// compared with 1, and an empty table or a payload that fails to build gives Failure.
        /// </summary>
        private ResponseCodes EMVCmnd_D17_UpdateEESTTable()
        {
            var responseCode = "";
            var payload = new VxEmvCommands.D17Command();

            var sql = new SimpleSqlite(GetDbFileName());
            sql.PrepareAndExecute("select * from EEST order by recordnum");
            while (sql.Fetch())
            {
                responseCode = "";
                if (!payload.Initialize(sql.GetString("RecordNum"), sql.GetString("SupportedAID"), sql.GetString("EMVRec"), sql.GetString("MaxAIDLength"), sql.GetString("ApplicationFlow"), sql.GetInt32("PartialName") == 1, sql.GetInt32("AcctSelFlag") == 1, sql.GetInt32("CTLSEnableFlag") == 1, sql.GetString("TransactionScheme")))
                {
                    break;
                }

                var buffer = payload.GetBuffer();
                Log.LogMessage("D17: Update EST Table");
                SendBufferAndPurge(buffer);

                var result = WaitForSinglePacket();
                if (SensitiveString.IsNullOrWhitespace(result))
                    return ResponseCodes.Cancelled;
                responseCode = EMVResponseCode("D17", result);
                Log.LogMessage(EMVGetResponseDescription("D", responseCode));
                if (responseCode != "00")
                {
                    break;
                }
            }

            if (responseCode == "00")
                return ResponseCodes.Success;

            return ResponseCodes.Failure;
        }

        /// <summary>
        /// Sends every EMVT row with D19. Unlike the other table loaders, the code starts at '00',
        /// so an empty table is Success. After a reply that is not 00, the remaining rows are still
        /// fetched but not sent, and the result is Failure.
        /// </summary>
        private ResponseCodes EMVCmnd_D19_UpdateEMVTTable()
        {
            var responseCode = "00";
            var payload = new VxEmvCommands.D19Command();
            var sql = new SimpleSqlite(GetDbFileName());
            sql.PrepareAndExecute("select * from EMVT order by recordnum");
            while (sql.Fetch())
            {
                if (responseCode == "00")
                {
                    // The payload object is shared across rows, so it is cleared before each row's
                    // setters run.
                    payload.Clear();

                    payload.Set_RecordNum(sql.GetString("RecordNum"));
                    payload.SetContactlessGroupName(sql.GetString("CTLSGroupName"));
                    payload.SetContactlessFlrLimit(sql.GetString("CTLSFlrLimit"));
                    payload.SetContactlessCvmLimit(sql.GetString("CTLSCVMLimit"));
                    payload.SetContactlessTranLimit(sql.GetString("CTLSTranLimit"));
                    payload.SetContactlessTacDefault(sql.GetString("CTLSTACDefault"));
                    payload.SetContactlessTacDenial(sql.GetString("CTLSTACDenial"));
                    payload.SetContactlessTacOnline(sql.GetString("CTLSTACOnline"));
                    payload.SetContactlessVisaTtq(sql.GetString("CTLSVISATTQ"));
                    payload.SetContactlessMvtIndex(sql.GetString("CTLSMVTIndex"));
                    payload.SetContactlessTermCapabilities(sql.GetString("CTLSTermCapabilities"));
                    payload.SetContactlessTermAddCapabilities(sql.GetString("CTLSTermAddCapabilities"));
                    payload.SetContactlessCountryCode(sql.GetString("CTLSCountryCode"));
                    payload.SetContactlessCurrencyCode(sql.GetString("CTLSCurrencyCode"));

                    var buffer = payload.GetBuffer();
                    Log.LogMessage("D19: Update EMVT Table");
                    SendBufferAndPurge(buffer);

                    var result = WaitForSinglePacket();
                    if (SensitiveString.IsNullOrWhitespace(result))
                        return ResponseCodes.Cancelled;
                    responseCode = EMVResponseCode("D19", result);
                    Log.LogMessage(EMVGetResponseDescription("D", responseCode));
                }
            }

            if (responseCode == "00")
                return ResponseCodes.Success;

            return ResponseCodes.Failure;
        }

        /// <summary>
        /// Loads every CA public key for one RID from the CA key database with D11. A RID with no
        /// key rows leaves the code empty and gives Failure, which stops the EST loop in
        /// SetupEstTable.
        /// </summary>
        private ResponseCodes EMVCmnd_D11_CreateCAPKFile(string rid)
        {
            // The RID is checked against the hex-digit pattern before it is placed into the query
            // text; a RID that fails the check is Failure.
            if (!StringUtilities.ValidateFormat(rid, true, @"^[0-9|A-F]+$", 10))
            {
                return ResponseCodes.Failure;
            }

            string responseCode = "";
            var payload = new VxEmvCommands.D11Command();

            var sql = new SimpleSqlite(GetCaKeyFileDbFileName());
            sql.PrepareAndExecute("select * from CAKEY where rid = '" + rid + "'");
            while (sql.Fetch())
            {
                responseCode = "";
                var expiryDate = sql.GetString("ExpiryDate");

                // ExpiryDate is rearranged by taking characters 6-7, 4-5 and 2-3 in that order, so
                // 'aabbccdd' becomes 'ddccbb'. The stored value must be at least eight characters
                // long, or Substring throws.
                expiryDate = expiryDate.Substring(6, 2) + expiryDate.Substring(4, 2) + expiryDate.Substring(2, 2);

                if (!payload.Initialize(sql.GetString("RID"), sql.GetString("PKIndex"), sql.GetString("Modulus"), sql.GetString("Exponent"), sql.GetString("Hash"), expiryDate))
                {
                    break;
                }

                var buffer = payload.GetBuffer();
                Log.LogMessage("D11: Create CAPK File");
                SendBufferAndPurge(buffer, true);

                var result = WaitForSinglePacket();
                if (SensitiveString.IsNullOrWhitespace(result))
                    return ResponseCodes.Cancelled;
                responseCode = EMVResponseCode("D11", result);
                Log.LogMessage(EMVGetResponseDescription("D", responseCode));

                if (responseCode != "00")
                {
                    break;
                }
            }
            sql.Close();

            if (responseCode == "00")
                return ResponseCodes.Success;

            return ResponseCodes.Failure;
        }

        /// <summary>
        /// Sends the contactless reader settings from each CTLS row with D18, waiting up to ten
        /// seconds for each reply. An empty table, a payload that fails to build or a code other
        /// than 00 gives Failure.
        /// </summary>
        private ResponseCodes EMVCmnd_D18_InitCTLSReader()
        {
            var responseCode = "";

            var sql = new SimpleSqlite(GetDbFileName());
            sql.PrepareAndExecute("select * from CTLS");
            var payload = new VxEmvCommands.D18Command();

            while (sql.Fetch())
            {
                responseCode = "";

                Log.LogMessage("D18: Update EST Table");
                if (
                    !payload.Initialize(sql.GetString("BelowFloorLimitTermCapabilities"),
                                        sql.GetString("AboveFloorLimitTermCapabilities"), sql.GetString("FloorLimit")))
                {
                    break;
                }

                SendBufferAndPurge(payload.GetBuffer(), true);

                var result = WaitForSinglePacket(10000);
                if (SensitiveString.IsNullOrWhitespace(result))
                    return ResponseCodes.Cancelled;
                responseCode = EMVResponseCode("D18", result);
                Log.LogMessage(EMVGetResponseDescription("D", responseCode));
                if (responseCode != "00")
                {
                    break;
                }
            }

            if (responseCode == "00")
                return ResponseCodes.Success;

            return ResponseCodes.Failure;
        }

        /// <summary>
        /// Sends D25 with four fixed flags. A payload that fails to build, or any code other than
        /// 00, gives Failure.
        /// </summary>
        private ResponseCodes EMVCmnd_D25_SetAdditionalEMVInfo()
        {
            var responseCode = "";
            Log.LogMessage("D25: Update EMVT Table");
            var payload = new VxEmvCommands.D25Command();
            if (payload.Initialize(true, false, true, false))
            {
                SendBufferAndPurge(payload.GetBuffer(), true);

                var result = WaitForSinglePacket();
                if (SensitiveString.IsNullOrWhitespace(result))
                    return ResponseCodes.Cancelled;
                responseCode = EMVResponseCode("D25", result);
                Log.LogMessage(EMVGetResponseDescription("D", responseCode));
            }

            if (responseCode == "00")
                return ResponseCodes.Success;

            return ResponseCodes.Failure;
        }

        /// <summary>
        /// Extracts the two-character response code. With an empty command it takes characters 1-2
        /// when the reply is longer than three characters. Otherwise the reply must start with the
        /// command and characters 3-4 are returned, so a reply starting 'C3100' with command 'C31'
        /// gives '00'. A null argument or a prefix mismatch gives an empty string, which no caller
        /// treats as Success.
        /// </summary>
        private static string EMVResponseCode(string command, SensitiveString response)
        {
            if (command == null || response == null)
                return "";

            if (command == "" && response.Length > 3)
                return response.Substring(1, 2).ToString();

            if (response.StartsWith(command))
                return response.Substring(3, 2).ToString();

            return "";
        }

        private static string EMVGetResponseDescription(string commandType, string responseCode)
        {
            if (commandType.ToUpper() == "C")
            {
                switch (responseCode)
                {
                    case "00":
                        return "Operation successful";
                    case "01":
                        return "Invalid command code Packet (CXX) not recognized";
                    case "02":
                        return "Invalid data format One or more packets are invalid.";
                    case "03":
                        return "Response has more packets. The resultant packet has more than 512 bytes. The remaining contents will be immediately sent in an additional packet.";
                    case "04":
                        return "Previous step missing. Some mandatory step for the required task was not performed.";
                    case "05":
                        return "INVALID CONFIG";
                    case "06":
                        return "TIMEOUT";
                    case "07":
                        return "TIMER ERROR";
                    case "08":
                        return "CANCELLED";
                    case "09":
                        return "COMM FAILURE";
                    case "10":
                        return "CHIP READER FAIILURE";
                    case "20":
                        return "USE CHIP READER";
                    case "21":
                        return "USE MAG STRIPE";
                    case "22":
                        return "CHIP ERROR";
                    case "23":
                        return "CARD REMOVED";
                    case "24":
                        return "CARD BLOCKED";
                    case "25":
                        return "CARD NOT SUPPORTED";
                    case "26":
                        return "INVALID APP";
                    case "27":
                        return "DO ABSENT";
                    case "28":
                        return "DO REPEAT";
                    case "29":
                        return "INVALID PIN";
                    case "30":
                        return "PIN LAST CHANCE";
                    case "31":
                        return "PIN RETRYLIMIT";
                    case "32":
                        return "TLVCOLLECTION FULL";
                    case "33":
                        return "TLVFORMAT";
                    case "34":
                        return "INVALID PDOL";
                    case "35":
                        return "INVALID CDOL";
                    case "36":
                        return "INVALID TDOL";
                    case "37":
                        return "INVALID DDOL";
                    case "38":
                        return "INVALID SDOL";
                    case "39":
                        return "AID LIST FULL";
                    case "40":
                        return "PSE NOT FOUND";
                    case "41":
                        return "ICC DATA MISSING";
                    case "42":
                        return "CANDIDATELIST EMPTY";
                    case "43":
                        return "APDU FORMAT";
                    case "44":
                        return "HASH FAILED";
                    case "45":
                        return "BAD TRACK2";
                    case "46":
                        return "CERTIFICATE EXPIRED";
                    case "47":
                        return "DIFF AVN ERR";
                    case "48":
                        return "SERVICE NOT ALLOWED";
                    case "49":
                        return "APP NOTYET EFFECTIVE";
                    case "50":
                        return "APP EXPIRED";
                    case "51":
                        return "LOWER LMT EXCEED";
                    case "52":
                        return "UPPER LMT EXCEED";
                    case "53":
                        return "CVM FAILED";
                    case "54":
                        return "UNRECOGNIZED CVM";
                    case "55":
                        return "BAD DATA FORMAT";
                    case "56":
                        return "BAD HASHALGO";
                    case "57":
                        return "BAD IPKALGO";
                    case "58":
                        return "INVALID LENGTH";
                    case "59":
                        return "TAG NOTFOUND";
                    case "60":
                        return "INVALID OFFSET";
                    case "61":
                        return "BAD COMMAND";
                    case "62":
                        return "TAG ALREADY PRESENT";
                    case "63":
                        return "READ RECORD FAILED";
                    case "64":
                        return "EXPLICIT SELEC REQD";
                    case "65":
                        return "COND NOT SATISFIED";
                    case "66":
                        return "CSN FAILURE";
                    case "67":
                        return "BAD SLOT";
                    case "68":
                        return "BAD LEN";
                    case "69":
                        return "NO MEM";
                    case "70":
                        return "CAPK ERROR";
                    case "71":
                        return "PIN CONFIG ERR";
                    case "72":
                        return "EST TAB ERR";
                    case "73":
                        return "MVT TAB ERR";
                    case "74":
                        return "SCRIPT ERROR";
                    case "75":
                        return "LOG ERROR";
                    case "76":
                        return "COMBINED DDA AC GEN REQD";
                    case "77":
                        return "COMBINED DDA AC GEN FAILED";
                    case "78":
                        return "CARD INSERTED";
                    case "91":
                        return "RESP CODE CARD UNAVAIL";
                    case "97":
                        return "UNRECOG RETURN";
                    case "98":
                        return "UNEXPECTED RETURN";
                    case "99":
                        return "FAIL";
                }
                return "Unsuccessful";
            }

            if (commandType.ToUpper() == "D")
            {
                switch (responseCode)
                {
                    case "00":
                        return "Operation successful";
                    case "02":
                        return "Invalid data format One or more packets are invalid.";
                    case "04":
                        return "Error opening table";
                    case "05":
                        return "Error reading table";
                    case "06":
                        return "Error writing to a table";
                    case "07":
                        return "Error closing table";
                    case "08":
                        return "Error in table record. The file containing the table data is corrupt or has invalid data.";
                    case "09":
                        return "Table filename duplication. The table filename is already registered and has an associated table ID.";
                    case "10":
                        return "Invalid table ID (present in D10 and D16 commands only)";
                }
                return "Unsuccessful";
            }

            if (commandType.ToUpper() == "S")
            {
                switch (responseCode)
                {
                    case "00":
                        return "Successful, data follows";
                    case "01":
                        return "Unsuccessful, no data";
                    case "02":
                        return "Timed out";
                    case "03":
                        return "CANCEL key was pressed";
                    case "04":
                        return "CORR key was pressed";
                    case "06":
                        return "Invalid Account Number Length";
                }
                return "Unsuccessful";
            }


            if (commandType.ToUpper() == "I")
            {
                switch (responseCode)
                {
                    case "00":
                        return "Successful, card removed";
                    case "01":
                        return "Unsuccessful";
                    case "02":
                        return "Card Removed - MSR read error";
                }
                return "Unsuccessful";
            }

            switch (responseCode)
            {
                case "00":
                    return "Success";
            }


            return "Unsuccessful";
        }

        /// <summary>
        /// The setup database is EMVDeviceSetup.xdb in the folder of the assembly that defines this
        /// object's runtime type, joined with a backslash.
        /// </summary>
        private string GetDbFileName()
        {
            return Path.GetDirectoryName(System.Reflection.Assembly.GetAssembly(GetType()).Location) + "\\EMVDeviceSetup.xdb";
        }

        /// <summary>
        /// CA keys come from a separate database whose file name CaKeyFileHelper supplies.
        /// </summary>
        private string GetCaKeyFileDbFileName()
        {
            return CaKeyFileHelper.CaKeyFile.GetDbFileName();
        }

        /// <summary>
        /// Sends C25 to write issuer script data under the given script number; clearFlag is not
        /// passed on. Success needs code 00, and an empty reply is Cancelled.
        /// </summary>
        private ResponseCodes EMVCmnd_C25_WriteScriptFile(byte scriptId, bool clearFlag, byte[] scriptData)
        {
            Log.LogMessage("C25: Write Script File");

            var payload = new VxEmvCommands.C25Command();
            if (!payload.Initialize(scriptId, scriptData)) return ResponseCodes.Failure;

            SendBufferAndPurge(payload.GetBuffer());

            var response = WaitForSinglePacket();
            if (SensitiveString.IsNullOrWhitespace(response))
                return ResponseCodes.Cancelled;

            var responseCode = EMVResponseCode("C25", response);
            Log.LogMessage((EMVGetResponseDescription("C", responseCode)));

            if (responseCode == "00")
                return ResponseCodes.Success;

            return ResponseCodes.Failure;
        }

        /// <summary>
        /// Looks up the terminal action codes for the card's AID. The AID tag is turned into hex,
        /// and the first AIDEST row whose supportedaid is a prefix of it gives a record number; for
        /// example, supportedaid 'ABCD' matches AID 'ABCD01'. The MVT row with that record number
        /// supplies the default, denial and online codes. With no AID tag, no match or no MVT row,
        /// the card's values are left as they were.
        /// </summary>
        private void SetTerminalTacValues(CaEmvCardData cardData)
        {
            if (!cardData.Tags.ContainsKey(EmvTags.ApplicationIdentifierCard))
                return;

            var aid = StringUtilities.GetHexString(cardData.Tags[EmvTags.ApplicationIdentifierCard]);

            var sql = new SimpleSqlite(GetDbFileName());
            sql.PrepareAndExecute("select supportedaid, recordnum from aidest");
            string record = null;
            while (sql.Fetch())
            {
                if (aid.StartsWith(sql.GetString(0)))
                {
                    record = sql.GetString(1);
                    break;
                }
            }
            // The first command is closed before the same connection runs the MVT query; on the
            // no-match path the connection is closed at once.
            sql.CloseCommand();
            if (record == null)
            {
                sql.Close();
                return;
            }

            sql.PrepareAndExecute("select emvtacdefault, emvtacdenial, emvtaconline  from mvt where recordnum = '" + record + "'");
            if (sql.Fetch())
            {
                cardData.TerminalTacDefault = sql.GetString(0);
                cardData.TerminalTacDenial = sql.GetString(1);
                cardData.TerminalTacOnline = sql.GetString(2);
            }
            sql.CloseCommand();

            sql.Close();
        }

        /// <summary>
        /// Removes the application PAN and track 2 equivalent tags from the working card data. The
        /// card number and track fields set elsewhere are not touched.
        /// </summary>
        private static void CleanseSecureData(CaEmvCardData cardData)
        {
            if (cardData.Tags.ContainsKey(EmvTags.ApplicationPrimaryAccountNumber))
                cardData.Tags.Remove(EmvTags.ApplicationPrimaryAccountNumber);

            if(cardData.Tags.ContainsKey(EmvTags.Track2EquivalentData))
                cardData.Tags.Remove(EmvTags.Track2EquivalentData);

        }
        #endregion

    }
}
