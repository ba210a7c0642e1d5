/*
 * Runs Canadian card transactions that were read from a chip, and sends every other entry method
 * back to the CaHandler base logic. PrepareForTransaction fills the EMV device parameters first.
 * StartDeviceInteraction then asks the customer to choose credit or debit, handles cashback and
 * starts the EMV session on the pin pad. GetTransaction and AssignBaseFields build the gateway
 * message, copying card tags into it as hex strings. After the gateway replies,
 * PrepareProcessorResponseData turns the issuer data into tags, and CompleteDeviceInteraction
 * hands those tags to the device to finish and copies the final tags back onto the card. Keys in
 * LibraryManager.Parameters that start with DEBUG can inject failures or replay card data saved in
 * XML files.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using Common.Data.Utilities.DeviceUpdateRequest;
using Common.Utilities.Auxiliary;
using Common.Utilities.CommonInterfaces;
using Common.Utilities.Security.Data;
using Common.Utilities.Security.Data.EMV;
using Common.Utilities.Settings;
using Common.Utilities.Utilities;
using VelraLio.Hardware.PinPad;
using VelraLio.Hardware.PinPad.Devices;
using VelraLio.Hardware.PinPad.Emv;
using VelraLio.Hardware.PinPad.Emv.Canada;
using VelraLio.Hardware.PinPad.Helper;
using VelraLio.Transactions.Helper;
using VelraLio.Transactions.XWeb.Canada;
using VelraLio.Transactions.XWeb.Common;
using VelraLio.XpressLink2.Helper;
using VelraLio.XpressLink2.Interfaces;
using VelraLio.XpressLink2.UI.Interfaces;
using VelraLio.Transactions.XWeb.GatewayHealthCheck;
using VelraLio.Transactions.XWeb.OfflineHealthAudit;
using Utility = VelraLio.XpressLink2.Helper.Utility;

namespace VelraLio.XpressLink2.Handlers.Canada
{
    /// <summary>
    /// Most overrides check the card entry method first and call the CaHandler version when the
    /// card was not read by chip. The response handling also keeps debit purchases and refunds on
    /// the EMV path whatever the entry method.
    /// </summary>
    internal class CaEmvHandler : CaHandler
    {
        /// <summary>
        /// Holds no state of its own; every dependency is passed straight to CaHandler.
        /// </summary>
        public CaEmvHandler(IUiFactory uiFactory, IPinPadDevice2 pinPadInterface, IProcessor processor, IProcessHelper processHelper,
      IDeviceUpdateAppStarter deviceUpdateAppStarter, IUpdateRequestUtilities updateRequestUtilities,
      IProcessMonitor processMonitor)
      : base(uiFactory, pinPadInterface, processor, processHelper, deviceUpdateAppStarter, updateRequestUtilities,
          processMonitor)
    {
    }

    /// <summary>
    /// Builds and sends a chip credit void. Fields are filled in order: base fields, then
    /// transaction-specific fields, then the EMV tags below, and the first failed step returns its
    /// result without sending anything. Once the message is sent, the method returns Success
    /// whatever the gateway said; the outcome is recorded only through the result-setting calls.
    /// </summary>
    protected override InternalTransactionResult InternalCreditVoid(CaEmvCardData cardData)
    {
      if (cardData.CardEntryMethod != CardEntryMethods.ChipReader)
      {
        return base.InternalCreditVoid(cardData);
      }

      var transaction = new CreditVoidEmvCa(Processor);

      // Calls the override further down, which copies the card's EMV tags into EmvData when the
      // transaction implements IEmvTransaction.
      InternalTransactionResult result = AssignBaseFields(transaction, cardData);

      if (result != InternalTransactionResult.Success)
      {
        return result;
      }

      result = AssignTranSpecificFields(transaction, cardData);

      if (result != InternalTransactionResult.Success)
      {
        return result;
      }

      // These tags are set directly on the void object rather than through EmvData, and each is
      // copied only when the card holds it, so a missing tag leaves that field unset.
      if (cardData.Tags.ContainsKey(EmvTags.InternalIssuerScriptResults))
      {
        transaction.EMVIssuerScriptResults = StringUtilities.GetHexString(GetTagValue(cardData, EmvTags.InternalIssuerScriptResults));
      }

      if (cardData.Tags.ContainsKey(EmvTags.IssuerApplicationData))
      {
        transaction.EMVIssuerApplicationData = StringUtilities.GetHexString(GetTagValue(cardData, EmvTags.IssuerApplicationData));
      }

      if (cardData.Tags.ContainsKey(EmvTags.ApplicationCryptogram))
      {
        transaction.EMVApplicationCryptogram = StringUtilities.GetHexString(GetTagValue(cardData,
          EmvTags.ApplicationCryptogram));
      }

      if (cardData.Tags.ContainsKey(EmvTags.CryptogramInformationData))
      {
        transaction.EMVCryptogramInformationData = StringUtilities.GetHexString(GetTagValue(cardData,
          EmvTags.CryptogramInformationData));
      }

      if (cardData.Tags.ContainsKey(EmvTags.TerminalVerificationResults))
      {
        transaction.EMVTerminalVerificationResults = StringUtilities.GetHexString(GetTagValue(cardData,
          EmvTags.TerminalVerificationResults));
      }

      if (cardData.Tags.ContainsKey(EmvTags.TransactionStatusInformation))
      {
        transaction.EMVTransactionStastusInformation = StringUtilities.GetHexString(GetTagValue(cardData,
          EmvTags.TransactionStatusInformation));
      }

      // Credit voids built here always carry the CreditTimeout reason and generation 1, unlike the
      // debit void, which takes its reason from the caller.
      transaction.ReasonCode = XWebVoidReasonCode.CreditTimeout;
      transaction.TransactionGeneration = 1;

      string gatewayResponseXml;

      if (ProcessTransaction(transaction, out gatewayResponseXml))
      {
        string cardHolderName = XmlResponseUtilities.GetResponseValueByTag(XWebResponseFields.CardholderName,
          gatewayResponseXml);

        if (!string.IsNullOrEmpty(cardHolderName))
        {
          cardData.CardEntryMethod = CardEntryMethods.ChipReader;
        }

        string transactionStatus = XmlResponseUtilities.GetResponseValueByTag(XWebResponseFields.AuthStatus, gatewayResponseXml);

        // An approved void is still reported to the results as a failure with the text
        // "Transaction Reversed", after the approved fields have been recorded.
        if (transaction.TransactionSuccessful(transactionStatus))
        {
          SetApprovedResultFields(gatewayResponseXml, cardData);
          LibraryManager.Results.ReportFailure("Transaction Reversed", "Function");
        }
        else
        {
          SetDeclinedByHostResultFields(gatewayResponseXml, cardData, true);
        }
      }
      else
      {
        // Runs when ProcessTransaction returns false; the response text may hold an error message
        // rather than XML.
        SetErrorResults(gatewayResponseXml, cardData,true,true);
      }

      return InternalTransactionResult.Success;
    }

    /// <summary>
    /// Builds and sends the follow-up update for a chip credit. It marks the message as an internal
    /// update and puts the issuer script results into EmvData. The DEBUG keys below can force the
    /// error branch on either side of the gateway call, and the signature prompt runs last on every
    /// path.
    /// </summary>
    protected override InternalTransactionResult InternalCreditUpdate(CaEmvCardData cardData)
    {
      if (cardData.CardEntryMethod != CardEntryMethods.ChipReader)
      {
        return base.InternalCreditUpdate(cardData);
      }

      var transaction = new CreditUpdateEmvCa(Processor);

      InternalTransactionResult result = AssignBaseFields(transaction, cardData);

      if (result != InternalTransactionResult.Success)
      {
        return result;
      }

      result = AssignTranSpecificFields(transaction, cardData);

      if (result != InternalTransactionResult.Success)
      {
        return result;
      }

      // The flag is set after the field assignment so that AssignTranSpecificFields cannot
      // overwrite it.
      transaction.InternalUpdate = true;

      transaction.TransactionGeneration = 1;

      if (cardData.Tags.ContainsKey(EmvTags.InternalIssuerScriptResults))
      {
        transaction.EmvData.EMVIssuerScriptResults = StringUtilities.GetHexString(GetTagValue(cardData, EmvTags.InternalIssuerScriptResults));
      }

      string responseXml;

      bool isTransactionSuccessful = false;

      //HACK Simulate failure after second gen AC has been generated, but before gateway communication.
      if (LibraryManager.Parameters.ContainsKey("DEBUGFAILBEFOREGATEWAYCOMMAFTER2NDGENAC"))
      {
        // When the DEBUGFAILBEFOREGATEWAYCOMMAFTER2NDGENAC key exists, the gateway is never
        // contacted. isTransactionSuccessful stays false, so this text reaches SetErrorResults.
        responseXml = "Error Communicating with Host";
      }
      else
      {
        // With DEBUGFAILAFTERGATEWAYCOMMAFTER2NDGENAC present, the gateway is contacted but its
        // reply is thrown away and the call is treated as failed.
        isTransactionSuccessful = ProcessTransaction(transaction, out responseXml);

        //HACK Simulate failure after second gen AC has been generated after gateway communication.
        if (LibraryManager.Parameters.ContainsKey("DEBUGFAILAFTERGATEWAYCOMMAFTER2NDGENAC"))
        {
          responseXml = "";
          isTransactionSuccessful = false;
        }
      }
      

      if (isTransactionSuccessful)
      {
        string transactionStatus = XmlResponseUtilities.GetResponseValueByTag(XWebResponseFields.AuthStatus, responseXml);

        if (transaction.TransactionSuccessful(transactionStatus))
        {
          // On approval, only the receipt result is set; the credit void also calls
          // SetApprovedResultFields at this point.
          SetReceiptResult(true, responseXml);
        }
        else
        {
          SetDeclinedByHostResultFields(responseXml, cardData, true);
        }
      }
      else
      {
        SetErrorResults(responseXml, cardData, true, true);
      }

      // Runs on approval, decline and error alike, with whatever responseXml holds at this point,
      // which can be an empty string under the debug key.
      PromptTransactionSignature(responseXml);

      return InternalTransactionResult.Success;
    }

    /// <summary>
    /// Builds and sends a chip debit void using the reason code from the caller. It copies the same
    /// optional tags as the credit void and makes sure Canadian debit data with a MAC is attached.
    /// Unlike the credit paths, it returns Success only when the host approves; a decline or a
    /// failed send returns Failure.
    /// </summary>
    protected override InternalTransactionResult InternalDebitVoid(CaEmvCardData cardData, XWebVoidReasonCode reason)
    {
      if (cardData.CardEntryMethod != CardEntryMethods.ChipReader)
      {
        return base.InternalDebitVoid(cardData, reason);
      }

      var transaction = new DebitVoidEmvCa(Processor);

      InternalTransactionResult result = AssignBaseFields(transaction, cardData);

      if (result != InternalTransactionResult.Success)
      {
        return result;
      }

      result = AssignTranSpecificFields(transaction, cardData);

      if (result != InternalTransactionResult.Success)
      {
        return result;
      }

      if (cardData.Tags.ContainsKey(EmvTags.InternalIssuerScriptResults))
      {
        transaction.EMVIssuerScriptResults = StringUtilities.GetHexString(GetTagValue(cardData,
          EmvTags.InternalIssuerScriptResults));
      }

      if (cardData.Tags.ContainsKey(EmvTags.IssuerApplicationData))
      {
        transaction.EMVIssuerApplicationData = StringUtilities.GetHexString(GetTagValue(cardData,
          EmvTags.IssuerApplicationData));
      }

      if (cardData.Tags.ContainsKey(EmvTags.ApplicationCryptogram))
      {
        transaction.EMVApplicationCryptogram = StringUtilities.GetHexString(GetTagValue(cardData,
          EmvTags.ApplicationCryptogram));
      }

      if (cardData.Tags.ContainsKey(EmvTags.CryptogramInformationData))
      {
        transaction.EMVCryptogramInformationData = StringUtilities.GetHexString(GetTagValue(cardData,
          EmvTags.CryptogramInformationData));
      }

      if (cardData.Tags.ContainsKey(EmvTags.TerminalVerificationResults))
      {
        transaction.EMVTerminalVerificationResults = StringUtilities.GetHexString(GetTagValue(cardData,
          EmvTags.TerminalVerificationResults));
      }

      if (cardData.Tags.ContainsKey(EmvTags.TransactionStatusInformation))
      {
        transaction.EMVTransactionStastusInformation = StringUtilities.GetHexString(GetTagValue(cardData,
          EmvTags.TransactionStatusInformation));
      }

      transaction.ReasonCode = reason;

      transaction.TransactionGeneration = 1;

      // Add essential debit tags.
      if (transaction.CanadianDebitData == null)
      {
        // Account type is forced to checking.
        // Canada debit requires a Message Authentication Code (MAC).
        // If reversing sale use MAC from sale.
        transaction.CanadianDebitData = new CanadianDebitElements(transaction.CertificationId);
        transaction.CanadianDebitData.BankAccountType = XWebDebitAccountType.Checking;
      }

      // An existing MAC is left as it is. Only when the MAC is empty are both the MAC from the
      // card data and the fixed POS sequence number "100" filled in, so the sequence number stays
      // unchanged whenever a MAC was already present.
      if (string.IsNullOrEmpty(transaction.CanadianDebitData.MessageAuthenticationCode))
      {
        transaction.CanadianDebitData.MessageAuthenticationCode = cardData.MacValue;
        transaction.CanadianDebitData.POSSequenceNumber = "100";
      }
      
      string gatewayResponseXml;

      if (ProcessTransaction(transaction, out gatewayResponseXml))
      {
        string transactionStatus = XmlResponseUtilities.GetResponseValueByTag(XWebResponseFields.AuthStatus, gatewayResponseXml);

        if (transaction.TransactionSuccessful(transactionStatus))
        {
          SetReceiptResult(true, gatewayResponseXml);

          return InternalTransactionResult.Success;
        }

        // A decline records the host's result fields but still falls through to Failure.
        SetDeclinedByHostResultFields(gatewayResponseXml, cardData, true);
      }

      // A failed send also reaches this line, and in that case this method records no error
      // results.
      return InternalTransactionResult.Failure;
    }

    /// <summary>
    /// Follow-up update for chip debit. It uses the same DEBUG fault injection and result handling
    /// as the credit update. It copies no issuer script results, sets no InternalUpdate flag and
    /// does not prompt for a signature.
    /// </summary>
    protected override InternalTransactionResult InternalDebitUpdate(CaEmvCardData cardData)
    {
      if (cardData.CardEntryMethod != CardEntryMethods.ChipReader)
      {
        return base.InternalDebitUpdate(cardData);
      }
      var transaction = new DebitUpdateEmvCa(Processor);

      InternalTransactionResult result = AssignBaseFields(transaction, cardData);

      if (result != InternalTransactionResult.Success)
      {
        return result;
      }

      result = AssignTranSpecificFields(transaction, cardData);

      if (result != InternalTransactionResult.Success)
      {
        return result;
      }

      transaction.TransactionGeneration = 1;

      string responseXml;

      bool isTransactionSuccessful = false;

      //HACK Simulate failure after second gen AC has been generated, but before gateway communication.
      if (LibraryManager.Parameters.ContainsKey("DEBUGFAILBEFOREGATEWAYCOMMAFTER2NDGENAC"))
      {
        // Same as the credit update: the gateway is skipped and the error branch runs with this
        // text.
        responseXml = "Error Communicating with Host";
      }
      else
      {
        isTransactionSuccessful = ProcessTransaction(transaction, out responseXml);

        //HACK Simulate failure after second gen AC has been generated after gateway communication.
        if (LibraryManager.Parameters.ContainsKey("DEBUGFAILAFTERGATEWAYCOMMAFTER2NDGENAC"))
        {
          responseXml = "";
          isTransactionSuccessful = false;
        }
      }

      if (isTransactionSuccessful)
      {
        string transactionStatus = XmlResponseUtilities.GetResponseValueByTag(XWebResponseFields.AuthStatus, responseXml);

        if (transaction.TransactionSuccessful(transactionStatus))
        {
          SetReceiptResult(true, responseXml);
        }
        else
        {
          SetDeclinedByHostResultFields(responseXml, cardData, true);
        }
      }
      else
      {
        SetErrorResults(responseXml, cardData, true, true);
      }

      // Returns Success on every path once the fields are assigned, including decline and error.
      return InternalTransactionResult.Success;
    }

    /// <summary>
    /// Logs the result code, written as empty when the response or its code is null. Then, if final
    /// card data exists, it logs one line per tag with its name, printable value and tag key. A
    /// null response produces only the result-code line.
    /// </summary>
    private static void LogCardResult(EmvCardResponse cr)
    {
      string resultCode = "";

      if (cr != null && cr.ResultCode != null)
      {
        resultCode = cr.ResultCode;
      }

      EventLogger.Log.LogStatus("Result Code: " + resultCode);

      if (cr != null && cr.FinalCardData != null)
      {
        foreach (var tag in cr.FinalCardData.Tags)
        {
          EventLogger.Log.LogStatus(EmvUtilities.GetNameFromTag(tag.Key) + "\t\t" +
                                    EmvUtilities.GetPrintableValue(tag.Key, tag.Value) + "\t\t(" +
                                    tag.Key + "):" + Environment.NewLine);
        }
      }
    }

    /// <summary>
    /// Adds a two-byte TransactionResult tag chosen from the three-character processor code. The
    /// six codes in the first list get the first value, "001" and "002" get the second, and any
    /// other code, including null, gets the third. For example, "0NE" maps to the first value and
    /// "051" to the third.
    /// </summary>
    private static void SetProcessorResponseCodeTag(ref CaEmvProcessorResponse pr)
    {
      byte[] data;
      if (pr.ResponseCode == "000" || pr.ResponseCode == "008" || pr.ResponseCode == "010" ||
          pr.ResponseCode == "0NC" || pr.ResponseCode == "0NE" || pr.ResponseCode == "0P1")
      {
        data = new byte[] { 0x30, 0x30 };
        pr.Tags.Add(EmvTags.TransactionResult, data);
      }
      else if (pr.ResponseCode == "001" || pr.ResponseCode == "002")
      {
        data = new byte[] { 0x30, 0x31 };
        pr.Tags.Add(EmvTags.TransactionResult, data);
      }
      else
      {
        data = new byte[] { 0x30, 0x35 };
        pr.Tags.Add(EmvTags.TransactionResult, data);
      }
    }

    /// <summary>
    /// Returns null instead of throwing when the card, its tag dictionary or the requested tag is
    /// missing.
    /// </summary>
    protected byte[] GetTagValue(CaEmvCardData cardData, EmvTags tag)
    {
      return (cardData == null || cardData.Tags == null || !cardData.Tags.ContainsKey(tag)) ? null : cardData.Tags[tag];
    }

    /// <summary>
    /// Calls the base method first, then adds EMV data only when the transaction implements
    /// IEmvTransaction and the card is CaEmvCardData; otherwise it returns Success with only the
    /// base fields set. A null transaction fails before the base is called. The CA key file version
    /// is always added as the last step on the EMV path.
    /// </summary>
    protected override InternalTransactionResult AssignBaseFields(TransactionBase tran, SecureCardData cardData)
    {
      if (tran == null)
      {
        return InternalTransactionResult.Failure;
      }

      InternalTransactionResult result = base.AssignBaseFields(tran, cardData);

      if (result != InternalTransactionResult.Success)
      {
        return result;
      }

      if (!(tran is IEmvTransaction) || cardData == null || !(cardData is CaEmvCardData))
      {
        return InternalTransactionResult.Success;
      }

      var card = (CaEmvCardData)cardData;

      // These four values are filled from entries named by these keys, and only when the entries
      // exist.
      AssignValueIfExists(ref tran.ClientTitle, "CLIENTTITLE");
      AssignValueIfExists(ref tran.SuppressUi, "SUPPRESSUI");
      AssignValueIfExists(ref tran.CustomUrl, "CLIENT_CUSTOMURL");
      AssignValueIfExists(ref tran.SuppressUiPrompts, "SUPPRESSUIPROMPTS");

        // The cryptogram-related tags are skipped for receipt-only data, but the transaction
        // status information is copied either way. Leading zeros are stripped from the currency
        // and country codes, so a hex value of "0124" becomes "124".
        if (!(tran as IEmvTransaction).EmvData.ReceiptOnly)
        {
          (tran as IEmvTransaction).EmvData.EMVApplicationCryptogram = StringUtilities.GetHexString(GetTagValue(card, EmvTags.ApplicationCryptogram));
          (tran as IEmvTransaction).EmvData.EMVApplicationInterchangeProfile = StringUtilities.GetHexString(GetTagValue(card, EmvTags.ApplicationInterchangeProfile));
          (tran as IEmvTransaction).EmvData.EMVApplicationTransactionCounter = StringUtilities.GetHexString(GetTagValue(card, EmvTags.ApplicationTransactionCounter));
          (tran as IEmvTransaction).EmvData.EMVApplicationVersionNumber = StringUtilities.GetHexString(GetTagValue(card, EmvTags.ApplicationVersionNumberICC));
          (tran as IEmvTransaction).EmvData.EMVCardSequenceNumber = StringUtilities.GetHexString(GetTagValue(card, EmvTags.ApplicationPrimaryAccountNumberSequenceNumber));
          (tran as IEmvTransaction).EmvData.EMVCardholderVerificationMethodResults = StringUtilities.GetHexString(GetTagValue(card, EmvTags.CardholderVerificationMethodCVMResults));
          (tran as IEmvTransaction).EmvData.EMVCryptogramCurrencyCode = StringUtilities.GetHexString(GetTagValue(card, EmvTags.TransactionCurrencyCode)).TrimStart("0".ToCharArray());
          (tran as IEmvTransaction).EmvData.EMVCryptogramInformationData = StringUtilities.GetHexString(GetTagValue(card, EmvTags.CryptogramInformationData));
          (tran as IEmvTransaction).EmvData.EMVIssuerApplicationData = StringUtilities.GetHexString(GetTagValue(card, EmvTags.IssuerApplicationData));
          (tran as IEmvTransaction).EmvData.EMVTerminalCapabilityProfile = StringUtilities.GetHexString(GetTagValue(card, EmvTags.TerminalCapabilities));
          (tran as IEmvTransaction).EmvData.EMVTerminalCountryCode = StringUtilities.GetHexString(GetTagValue(card, EmvTags.TerminalCountryCode)).TrimStart("0".ToCharArray());
          (tran as IEmvTransaction).EmvData.EMVTerminalType = StringUtilities.GetHexString(GetTagValue(card, EmvTags.TerminalType));
          (tran as IEmvTransaction).EmvData.EMVTerminalVerificationResults = StringUtilities.GetHexString(GetTagValue(card, EmvTags.TerminalVerificationResults));
          (tran as IEmvTransaction).EmvData.EMVTransactionDate = StringUtilities.GetHexString(GetTagValue(card, EmvTags.TransactionDate));
          (tran as IEmvTransaction).EmvData.EMVTransactionType = StringUtilities.GetHexString(GetTagValue(card, EmvTags.TransactionType));
          (tran as IEmvTransaction).EmvData.EMVUnpredictableNumber = StringUtilities.GetHexString(GetTagValue(card, EmvTags.UnpredictableNumber));
          (tran as IEmvTransaction).EmvData.EMVFormFactorIndicator = StringUtilities.GetHexString(GetTagValue(card, EmvTags.FormFactorIndicator));
          (tran as IEmvTransaction).EmvData.EMVCustomerExclusiveData = StringUtilities.GetHexString(GetTagValue(card, EmvTags.CustomerExclusiveData));
        }

        (tran as IEmvTransaction).EmvData.EMVTransactionStatusInformation = StringUtilities.GetHexString(GetTagValue(card, EmvTags.TransactionStatusInformation));

      // The application label is converted to printable text, while the preferred name is sent as
      // hex.
      if (card.Tags.ContainsKey(EmvTags.ApplicationLabel))
      {
        (tran as IEmvTransaction).EmvData.EMVApplicationLabel = EmvUtilities.GetPrintableValue(EmvTags.ApplicationLabel, card.Tags[EmvTags.ApplicationLabel]);
      }

      if (card.Tags.ContainsKey(EmvTags.ApplicationPreferredName))
      {
        (tran as IEmvTransaction).EmvData.EMVApplicationPreferredName = StringUtilities.GetHexString(GetTagValue(card, EmvTags.ApplicationPreferredName));
      }

      // The response code is taken from the card's TransactionResult tag when present;
      // SetProcessorResponseCodeTag adds that tag to processor responses.
      if (card.Tags.ContainsKey(EmvTags.TransactionResult))
      {
        (tran as IEmvTransaction).EmvData.EMVResponseCode = EmvUtilities.GetPrintableValue(EmvTags.TransactionResult, card.Tags[EmvTags.TransactionResult]);
      }

      if (card.Tags.ContainsKey(EmvTags.DedicatedFileName))
      {
        (tran as IEmvTransaction).EmvData.EMVDedicatedFileName = StringUtilities.GetHexString(GetTagValue(card, EmvTags.DedicatedFileName));
      }

      // The extended name is appended with no separator, so byte text "ABC" plus extended "DEF"
      // gives "ABCDEF". The extended name is ignored when the main name tag is absent.
      if (card.Tags.ContainsKey(EmvTags.CardholderName))
      {
        string name = StringUtilities.GetBytesAsCharString(card.Tags[EmvTags.CardholderName]);

        if (card.Tags.ContainsKey(EmvTags.CardholderNameExtended))
        {
          name += StringUtilities.GetBytesAsCharString(card.Tags[EmvTags.CardholderNameExtended]);
        }

        (tran as IEmvTransaction).EmvData.EMVCardholderName = name;
      }

      (tran as IEmvTransaction).EmvData.CAKeyVersion = GetCapkFileVersion(); 

      return InternalTransactionResult.Success;
    }
   
    /// <summary>
    /// Runs the base decision handling first, then records the CA key file results taken from the
    /// raw gateway output.
    /// </summary>
    protected override void HandleProcessorDecision(TransactionBase tran, string output, CaEmvProcessorResponse pr, ResponseCodes deviceResponseCode, CaEmvCardData cardData)
    {
      base.HandleProcessorDecision(tran, output, pr, deviceResponseCode, cardData);

      SetCaKeyFileResults(output);
    }

    /// <summary>
    /// Runs the base preparation first. For chip cards, and for debit purchases and refunds with
    /// any entry method, it then turns the gateway's issuer data from hex into response tags. Every
    /// other case turns off the follow-up transaction and adds no tags.
    /// </summary>
    protected override void PrepareProcessorResponseData(TransactionBase tran, string gatewayResponseXml, CaEmvCardData cardData, ref CaEmvProcessorResponse pr)
    {
      base.PrepareProcessorResponseData(tran, gatewayResponseXml, cardData, ref pr);

      // For example, a swiped DebitPurchase continues below, while a swiped CreditPurchase stops
      // here with no follow-up.
      if (cardData.CardEntryMethod != CardEntryMethods.ChipReader && pr.TransactionType != TransactionTypes.DebitPurchase && pr.TransactionType != TransactionTypes.DebitRefund)
      {
        tran.SendFollowupTransaction = false;

        return;
      }
     
      string issuerAuthData = XmlResponseUtilities.GetResponseValueByTag(XWebResponseFields.EMVIssuerAuthenticationData,
          gatewayResponseXml);
      string issuerScriptOne = XmlResponseUtilities.GetResponseValueByTag(XWebResponseFields.EMVIssuerScriptTemplate1,
          gatewayResponseXml);
      string issuerScriptTwo = XmlResponseUtilities.GetResponseValueByTag(XWebResponseFields.EMVIssuerScriptTemplate2,
          gatewayResponseXml);

      //HACK Manipulates issuer script tags so terminal will generate a second gen AC failure.
      if (LibraryManager.Parameters.ContainsKey("DEBUGCORRUPTISSUERSCRIPT1"))
      {
        // If the debug key exists with an empty value, the fixed string "00000" is used; otherwise
        // the key's own value replaces the issuer's script 1.
        string tempItem = "";

        AssignValueIfExists(ref tempItem, "DEBUGCORRUPTISSUERSCRIPT1");

        if (String.IsNullOrEmpty(tempItem))
        {
          issuerScriptOne = "00000";
        }
        else
        {
          issuerScriptOne = tempItem;
        }
      }

      if (LibraryManager.Parameters.ContainsKey("DEBUGCORRUPTISSUERSCRIPT2"))
      {
        // Same as the script 1 handling above, applied to issuer script 2.
        string tempItem = "";
        AssignValueIfExists(ref tempItem, "DEBUGCORRUPTISSUERSCRIPT2");

        if (String.IsNullOrEmpty(tempItem))
        {
          issuerScriptTwo = "00000";
        }
        else
        {
          issuerScriptTwo = tempItem;
        }
      }

      // Issuer authentication data is added without a check, while each script template is added
      // only when the response held one.
      pr.Tags.Add(EmvTags.IssuerAuthenticationData, StringUtilities.GetBytesFromHexString(issuerAuthData));

      if (issuerScriptOne != null)
      {
        pr.Tags.Add(EmvTags.IssuerScriptTemplate1, StringUtilities.GetBytesFromHexString(issuerScriptOne));
      }

      if (issuerScriptTwo != null)
      {
        pr.Tags.Add(EmvTags.IssuerScriptTemplate2, StringUtilities.GetBytesFromHexString(issuerScriptTwo));
      }

      // The transaction result tag is added after the issuer tags, using the response code already
      // set on pr.
      SetProcessorResponseCodeTag(ref pr);
    }

    /// <summary>
    /// Prompts the customer and starts the EMV session, then publishes the sequence number, account
    /// type and tip amount to the results. The parameters must be CaEmvParameters, or it returns
    /// CommunicationError with null card data. The PIN update and certificate types skip the
    /// prompts and go straight to the base method.
    /// </summary>
    protected override ResponseCodes StartDeviceInteraction(DeviceParameters parameters, out SecureCardData cardData)
    {
      if (!(parameters is CaEmvParameters))
      {
        cardData = null;
        return ResponseCodes.CommunicationError;
      }

      if (parameters.TransactionType == TransactionTypes.IccPinUpdate || parameters.TransactionType == TransactionTypes.IccGetCertificate)
      {
        return base.StartDeviceInteraction(parameters, out cardData);
      }

      // The prompt receives the parameters by ref, so they may be replaced before the lines below
      // read them.
      ResponseCodes promptResult = PromptSaleCreditOrDebit(ref parameters, out CardTypes cardType);

      if (promptResult != ResponseCodes.Success)
      {
        cardData = null;
        return promptResult;
      }

      // A failed cashback prompt is reported as a cancellation but returned as CommunicationError.
      if (HandleCashBackPrompt(parameters.TransactionType, parameters) !=
          InternalTransactionResult.Success)
      {
        LibraryManager.Results.ReportCancellation();
        cardData = null;
        return ResponseCodes.CommunicationError;
      }

      ResponseCodes emvResult;
 
      // In debug secure mode, card data can be replayed from the saved XML file or written to it
      // after a live read.
      if (Mode.isDebugSecure)
      {
        if (LibraryManager.Parameters.ContainsKey("DEBUGUSESAVEDCARDDATA"))
        {
          emvResult = ResponseCodes.Success;
          // The replay path never calls HandleCashBackAmount, unlike both live paths.
          var ds = new DataContractSerializer(typeof (CaEmvCardData));
          using (var stream = new FileStream(@"" + _debugFilePrefix + "SavedCardData.xml", FileMode.Open))
          {
            var savedCardData = (CaEmvCardData) ds.ReadObject(stream);

            // Replayed debit purchases need a new MAC. The device identifier is read first, and
            // the MAC is then computed into savedCardData.MacValue. Each call overwrites
            // emvResult, so a failure in either one becomes the return value.
            if (parameters.TransactionType == TransactionTypes.DebitPurchase)
            {
              string debugSerial;
              emvResult = Ppd.GetDeviceMid(out debugSerial);
              if (emvResult == ResponseCodes.Success)
              {
                emvResult = Ppd.GetSecureCanadianDebitMacData(debugSerial,
                  (parameters as CaEmvParameters).TransactionType, (parameters as CaEmvParameters).Amount.ToInternalString(),
                  savedCardData.BankAccountType, (parameters as CaEmvParameters).PosSequenceNo, savedCardData,
                  out savedCardData.MacValue, true);
              }
            }

            cardData = savedCardData;
          }
        }
        else
        {
          EmvCardData testCardData;
          emvResult = Ppd.EmvStartTransaction(parameters as CaEmvParameters, out testCardData);

          // The card data is saved only when the device returned some, regardless of emvResult.
          if (LibraryManager.Parameters.ContainsKey("DEBUGWRITESAVEDCARDDATA") && testCardData != null)
          {
            var ds = new DataContractSerializer(typeof (CaEmvCardData));
            using (var stream = new FileStream(@"" + _debugFilePrefix + "SavedCardData.xml", FileMode.OpenOrCreate))
            {
              ds.WriteObject(stream, testCardData);
            }
          }

          HandleCashBackAmount(parameters.CashBackAmount);

          cardData = testCardData;
        }
      }
      else
      {
        EmvCardData card;
        emvResult = Ppd.EmvStartTransaction(parameters as CaEmvParameters, out card);

        HandleCashBackAmount(parameters.CashBackAmount);

        cardData = card;
      }

      // The results below are added whether or not the device interaction succeeded.
      if ((parameters as CaEmvParameters).PosSequenceNo != null)
      {
        LibraryManager.Results.AddResult("#PosSequenceNo",
          (parameters as CaEmvParameters).PosSequenceNo);
      }

      if (cardData is CaEmvCardData && (cardData as CaEmvCardData).BankAccountType != BankAccountTypes.Unknown)
      {
        LibraryManager.Results.AddResult("#BankAccountType", (cardData as CaEmvCardData).BankAccountType);
      }

      if (cardData is CaEmvCardData)
      {
        // Whenever the card is CaEmvCardData, the tip is added to "0.00", so TIPAMOUNT is always
        // written for such cards.
        LibraryManager.Results.AddResult("TIPAMOUNT",
          Utility.AddAmounts("0.00", (cardData as CaEmvCardData).TipAmount));
      }

      return emvResult;
    }

    /// <summary>
    /// Sends the processor's answer to the pin pad so it can finish the EMV session, then copies
    /// the final tags onto the card. SendFinalize runs first on every path, even when
    /// processorResponse is null and the method returns CommunicationError.
    /// </summary>
    protected override ResponseCodes CompleteDeviceInteraction(CaEmvProcessorResponse processorResponse,
      CaEmvCardData card)
    {      
      SendFinalize();

      if (processorResponse == null)
      {
        return ResponseCodes.CommunicationError;
      }

      // Same routing as in PrepareProcessorResponseData: only chip cards and debit purchases or
      // refunds go on to the EMV finish.
      if (card.CardEntryMethod != CardEntryMethods.ChipReader && processorResponse.TransactionType != TransactionTypes.DebitPurchase && processorResponse.TransactionType != TransactionTypes.DebitRefund)
      {
        return base.CompleteDeviceInteraction(processorResponse, card);
      }

      //HACK Simulate a bad MAC value being delivered back to the PPD.
      if (LibraryManager.Parameters.ContainsKey("DEBUGCORRUPTMACRESPONSE") && !String.IsNullOrEmpty(processorResponse.MacValue))
      {
        // Only a MAC that is already present is replaced with sixteen zero characters.
        processorResponse.MacValue = "0000000000000000";
      }

      ResponseCodes emvResult;
      EmvCardResponse response;

      //HACK Simulating issuer authentication data being corrupted such that the second gen AC fails by passing in incorrect data.
      if (LibraryManager.Parameters.ContainsKey("DEBUGCORRUPTISSUERAUTHDATA"))
      {
        // Ten zero bytes replace the issuer authentication data, but only when that tag exists;
        // otherwise nothing is added.
        var customTemplate = new byte[10];

        if (processorResponse.Tags.ContainsKey(EmvTags.IssuerAuthenticationData))
        {
          processorResponse.Tags.Remove(EmvTags.IssuerAuthenticationData);

          processorResponse.Tags.Add(EmvTags.IssuerAuthenticationData, customTemplate);
        }
      }

      if (Mode.isDebugSecure)
      {
        if (LibraryManager.Parameters.ContainsKey("DEBUGUSESAVEDCARDDATA"))
        {
          emvResult = ResponseCodes.Success;
          // The saved response is replayed and given the live processor MAC, so the MAC matches
          // the current transaction.
          var ds = new DataContractSerializer(typeof (EmvCardResponse));
          using (var stream = new FileStream(@"" + _debugFilePrefix + "SavedCardResponse.xml", FileMode.Open))
          {
            response = (EmvCardResponse) ds.ReadObject(stream);
            (response.FinalCardData as CaEmvCardData).MacValue = processorResponse.MacValue;
          }
        }
        else
        {
          emvResult = Ppd.EmvFinishTransaction(processorResponse, out response);

          if (LibraryManager.Parameters.ContainsKey("DEBUGWRITESAVEDCARDDATA"))
          {
            var ds = new DataContractSerializer(typeof (EmvCardResponse));
            using (var stream = new FileStream(@"" + _debugFilePrefix + "SavedCardResponse.xml", FileMode.OpenOrCreate))
            {
              ds.WriteObject(stream, response);
            }
          }
        }
      }
      else
      {
        emvResult = Ppd.EmvFinishTransaction(processorResponse, out response);
      }

      // The final card data goes to the results before the null check.
      LibraryManager.Results.ResultsCardData = response.FinalCardData;

      if (response.FinalCardData != null)
      {
        // Assigning the dictionary makes the card share the final response's tag collection rather
        // than hold a copy.
        card.Tags = response.FinalCardData.Tags;
      }

      return emvResult;
    }

    /// <summary>
    /// Base preparation must succeed, and the parameters must be CaEmvParameters, or it returns
    /// false before anything is set. Every EMV transaction gets the default language, the Ipp350
    /// model and the next transaction sequence counter from settings.
    /// </summary>
    protected override bool PrepareForTransaction(TransactionTypes tranType, DeviceParameters parameters)
    {
      if (!base.PrepareForTransaction(tranType, parameters))
      {
        return false;
      }

      if (!(parameters is CaEmvParameters))
      {
        return false;
      }

      (parameters as CaEmvParameters).Language = GetDefaultLanguage();
      (parameters as CaEmvParameters).Model = EmvModel.Ipp350;

      // Only these six debit types request a POS sequence number; for any other type it is left as
      // it is.
      if (tranType == TransactionTypes.DebitRefund || tranType == TransactionTypes.DebitPurchase ||
          tranType == TransactionTypes.DebitReversal ||
          tranType == TransactionTypes.DebitVoid ||
          tranType == TransactionTypes.DebitAuthorizationCompletion ||
          tranType == TransactionTypes.DebitAuthorizationCompletionForot)
      {
        (parameters as CaEmvParameters).PosSequenceNo = GetPosSequenceNumber();
      }

      (parameters as CaEmvParameters).TransactionSequenceCounter = XLSettings.GetTransactionSequenceCounter();

      return true;
    }

    /// <summary>
    /// Chip and fallback-swiped cards get Canadian EMV transaction classes; a null card or any
    /// other entry method uses the base method. An unsupported type returns Failure with tran left
    /// null. Reversal and void share DebitVoidEmvCa, and the update messages are not created here,
    /// because the Internal*Update methods build them directly.
    /// </summary>
    protected override InternalTransactionResult GetTransaction(TransactionTypes tranType, SecureCardData cardData, out TransactionBase tran)
    {
      // If the card was neither read by chip nor by chip fallback, use the base transaction.
      if (cardData == null || (cardData.CardEntryMethod != CardEntryMethods.ChipReader && cardData.CardEntryMethod != CardEntryMethods.FallbackSwiped))
      {
        return base.GetTransaction(tranType, cardData, out tran);
      }

      // Clear out any state.
      tran = null;

      switch (tranType)
      {
        case TransactionTypes.CreditRefund:
          tran = new CreditReturnEmvCa(Processor);
          break;
        case TransactionTypes.CreditPurchase:
          tran = new CreditSaleEmvCa(Processor);
          break;
        case TransactionTypes.CreditAuth:
          tran = new CreditAuthEmvCa(Processor);
          break;
        case TransactionTypes.DebitPurchase:
          tran = new DebitSaleEmvCa(Processor);
          break;
        case TransactionTypes.DebitRefund:
          tran = new DebitReturnEmvCa(Processor);
          break;
        case TransactionTypes.DebitReversal:
        case TransactionTypes.DebitVoid:
          tran = new DebitVoidEmvCa(Processor);
          break;
        case TransactionTypes.CreditOfflineCapture:
          tran = new CreditOfflineCaptureEmvCa(Processor);
          break;
        case TransactionTypes.CreditOnlineCapture:
          tran = new CreditOnlineCaptureEmvCa(Processor);
          break;
        case TransactionTypes.CreditVoid:
          tran = new CreditVoidEmvCa(Processor);
          break;
        case TransactionTypes.OfflineHealthAuditTransaction:
          tran = new OfflineHealthAuditTransaction(Processor);
          break;
        case TransactionTypes.GatewayHealthCheck:
          tran = new GatewayHealthCheckTransaction(Processor);
          break;
        default:
          return InternalTransactionResult.Failure;
      }

      return InternalTransactionResult.Success;
    }

    /// <summary>
    /// Builds "XL2V1." followed by one digit for the certified device. Ingenico150 gives "XL2V1.1"
    /// and Pax900 gives "XL2V1.2". A null card, non-EMV card data, Ingenico350 and any other device
    /// all give "XL2V1.0".
    /// </summary>
    protected override string GetEmvCertificationId(SecureCardData card)
    {
      string certIdBase = "XL2V1.";
      
      if (card == null)
      {
        return certIdBase + "0";
      }
      
      if (!(card is EmvCardData))
      {
        return certIdBase + "0";
      }
      
      switch (((EmvCardData) card).EmvCertifiedDevice)
      {
        case EmvCertifiedDevices.Ingenico350:
          certIdBase += "0";
          break;
        case EmvCertifiedDevices.Ingenico150:
          certIdBase += "1";
          break;
        case EmvCertifiedDevices.Pax900:
          certIdBase += "2";
          break;
        default:
          certIdBase += "0";
          break;
      }

      return certIdBase;
    }
  }
}
