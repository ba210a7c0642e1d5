/*
 * Runs Canadian card transactions on a pin pad by specializing the US EMV handler flow. It picks
 * Canadian XWeb transaction classes by card entry method, fills Canadian debit fields such as POS
 * sequence number, account type and MAC, and adjusts language, device model and response data. The
 * terminal id captured while base fields are assigned is shared state: it keys the stored POS
 * sequence number, which is read when debit fields are filled and updated after the processor's
 * decision. A debit reversal is checked against a gateway lookup of the original amount, and debit
 * refunds start the chip read directly with manual entry disabled.
 */
using Common.Utilities.Logging;
using Common.Utilities.Security;
using Common.Utilities.Security.Data;
using Common.Utilities.Security.Data.EMV;
using Common.Utilities.Utilities;
using System.Globalization;
using VelraLio.Hardware.PinPad;
using VelraLio.Hardware.PinPad.Devices;
using VelraLio.Hardware.PinPad.Emv;
using VelraLio.Hardware.PinPad.Emv.Us;
using VelraLio.Hardware.PinPad.Helper;
using VelraLio.Transactions.Helper;
using VelraLio.Transactions.XWeb.Canada;
using VelraLio.Transactions.XWeb.Common;
using VelraLio.Transactions.XWeb.US;
using VelraLio.XpressLink2.Handlers.US;
using VelraLio.XpressLink2.Helper;
using VelraLio.XpressLink2.Interfaces;
using VelraLio.XpressLink2.UI.Interfaces;
using VelraLio.Transactions.XWeb.GatewayHealthCheck;
using VelraLio.Transactions.XWeb.OfflineHealthAudit;

namespace VelraLio.XpressLink2.Handlers.Canada
{
  /// <summary>
  /// Inherits the US EMV transaction pipeline; the overrides below either extend a base step after
  /// it succeeds or replace it outright for Canadian transaction classes and pinless EMV.
  /// </summary>
  internal class CaEmvNoMacHandler : UsEmvHandler
  {
    /// <summary>
    /// XWeb terminal id copied from the last transaction passed to AssignBaseFields. It keys the
    /// stored POS sequence number, so it stays null until that method has run on this instance.
    /// </summary>
    private string _xWebTerminalId;

    public CaEmvNoMacHandler(IUiFactory uiFactory,
                             IPinPadDevice2 pinPadInterface,
                             global::Common.Utilities.CommonInterfaces.IProcessor processor,
                             global::Common.Utilities.CommonInterfaces.IProcessHelper processHelper,
                             global::Common.Utilities.Auxiliary.IDeviceUpdateAppStarter deviceUpdateAppStarter,
                             global::Common.Data.Utilities.DeviceUpdateRequest.IUpdateRequestUtilities updateRequestUtilities,
                             IProcessMonitor processMonitor)
      : base(uiFactory, pinPadInterface, processor, processHelper, deviceUpdateAppStarter, updateRequestUtilities, processMonitor)
    {
    }

    protected override string GetEmvCertificationId(SecureCardData card)
    {
      // Returns the same fixed certification id for every card; the card argument is not read.
      return "XL2.RBA.7C.1";
    }

    protected override InternalTransactionResult AssignBaseFields(TransactionBase tran, SecureCardData cardData)
    {
      InternalTransactionResult result = base.AssignBaseFields(tran, cardData);

      // Overwrites whatever spec version the base set, and records the terminal id for the
      // sequence-number methods below.
      tran.SpecVersion = "XWeb3.9";
      _xWebTerminalId = tran.TerminalId;

      return result;
    }
    /// <summary>
    /// Extends the base card fields only when the base succeeded; a base failure is passed through
    /// unchanged.
    /// </summary>
    protected internal override InternalTransactionResult AssignCardBasedFields(CardBasedTransaction tran, SecureCardData cardData)
    {
      InternalTransactionResult result = base.AssignCardBasedFields(tran, cardData);
      if (result != InternalTransactionResult.Success)
      {
        return result;
      }

      // Only a Canadian debit transaction built from US EMV card data gets the extra debit fields;
      // every other pairing succeeds with the base fields alone.
      if (!(tran is DebitCardBasedTransactionCa) || !(cardData is UsEmvCardData))
      {
        return InternalTransactionResult.Success;
      }

      (tran as DebitCardBasedTransactionCa).CanadianDebitData.POSSequenceNumber = GetPosSequenceNumber();

      // The POS sequence number has just been read from settings for the current terminal id.
      // Partial approvals are always enabled for these debits.
      var emvCardData = (UsEmvCardData)cardData;
      (tran as DebitCardBasedTransactionCa).PartialApprovals = XWebEnablePartialApprovals.Enable;
      // Maps the card's account type onto the XWeb enum: Checking and Savings map by name, and any
      // other value, including an unset one, falls to Default.
      if (emvCardData.BankAccountType == BankAccountTypes.Checking)
      {
        (tran as DebitCardBasedTransactionCa).CanadianDebitData.BankAccountType = XWebDebitAccountType.Checking;
      }
      else if (emvCardData.BankAccountType == BankAccountTypes.Savings)
      {
        (tran as DebitCardBasedTransactionCa).CanadianDebitData.BankAccountType = XWebDebitAccountType.Savings;
      }
      else
      {
        (tran as DebitCardBasedTransactionCa).CanadianDebitData.BankAccountType = XWebDebitAccountType.Default;
      }

      (tran as DebitCardBasedTransactionCa).CanadianDebitData.MessageAuthenticationCode = "00000000";

      // The MAC field has just been set to a fixed string of eight zeros, so no MAC is computed in
      // this method.
      return InternalTransactionResult.Success;
    }
    /// <summary>
    /// Adds request fields taken straight from the caller's parameters, but only once the base step
    /// has succeeded.
    /// </summary>
    protected override InternalTransactionResult AssignTranSpecificFields(TransactionBase tran, SecureCardData cardData)
    {
      InternalTransactionResult result = base.AssignTranSpecificFields(tran, cardData);
      if (result != InternalTransactionResult.Success)
      {
        return result;
      }

      if (tran is LookupTransaction)
      {
        // The lookup's transaction id comes from the TRANSACTIONID parameter through
        // AssignValueIfExists.
        AssignValueIfExists(ref (tran as LookupTransaction).TransactionId, "TRANSACTIONID");
      }

      // Transactions that are not Canadian debits stop here with success; among Canadian debits
      // only DebitSaleCa receives extra fields.
      if (!(tran is ICanadianDebitTransaction))
      {
        return InternalTransactionResult.Success;
      }
      if (tran is DebitSaleCa)
      {
        // Tip and cash-back are copied from TIP and CASHBACKAMOUNT for debit sales only; refunds
        // and voids get neither.
        AssignValueIfExists(ref (tran as DebitSaleCa).GratuityAmount, "TIP");
        AssignValueIfExists(ref (tran as DebitSaleCa).CashBackAmount, "CASHBACKAMOUNT");
        return InternalTransactionResult.Success;
      }
      return InternalTransactionResult.Success;
    }

    /// <summary>
    /// Fails when the base preparation fails or when the parameters are not US EMV parameters; in
    /// the latter case the base has already run.
    /// </summary>
    protected override bool PrepareForTransaction(TransactionTypes tranType, DeviceParameters parameters)
    {
      if (!base.PrepareForTransaction(tranType, parameters))
      {
        return false;
      }

      if (!(parameters is UsEmvParameters))
      {
        return false;
      }

      (parameters as UsEmvParameters).Language = GetDefaultLanguage();
      (parameters as UsEmvParameters).Model = EmvModel.ValorV22Plus;
      (parameters as UsEmvParameters).TransactionSequenceCounter = XLSettings.GetTransactionSequenceCounter();

      // By this point the language from DEFAULTLANGUAGE, the device model and the stored
      // transaction sequence counter are all set on the parameters.
      return true;
    }
    /// <summary>
    /// Chooses the concrete XWeb transaction class from two tables keyed by transaction type. One
    /// covers no card or a card not read by chip or pinless EMV; the other covers chip and pinless
    /// EMV reads. A type missing from the chosen table yields Failure with tran null, so a
    /// BatchInquiry with chip card data, for example, fails.
    /// </summary>
    protected override InternalTransactionResult GetTransaction(TransactionTypes tranType, SecureCardData cardData, out TransactionBase tran)
    {
      // A null card takes the non-chip table, which also holds the card-less types such as batch,
      // key change, alias, lookup and health transactions.
      if (cardData == null ||
          (cardData.CardEntryMethod != CardEntryMethods.ChipReader && cardData.CardEntryMethod != CardEntryMethods.PinlessEmv))
      {
        switch (tranType)
        {
          case TransactionTypes.CreditUpdate:
            tran = new CreditUpdateCa(Processor);
            return InternalTransactionResult.Success;

          case TransactionTypes.CreditRefund:
            tran = new CreditReturnCa(Processor);
            return InternalTransactionResult.Success;

          case TransactionTypes.CreditPurchase:
            tran = new CreditSaleCa(Processor);
            return InternalTransactionResult.Success;

          case TransactionTypes.CreditAuth:
            tran = new CreditAuthCa(Processor);
            return InternalTransactionResult.Success;

          case TransactionTypes.DebitPurchase:
            tran = new DebitSaleCa(Processor);
            return InternalTransactionResult.Success;

          case TransactionTypes.DebitRefund:
            tran = new DebitReturnCa(Processor);
            return InternalTransactionResult.Success;

          case TransactionTypes.CreditOfflineCapture:
            tran = new CreditOfflineCaptureCa(Processor);
            return InternalTransactionResult.Success;

          case TransactionTypes.BatchSettlemnt:
            tran = new BatchSettlementCa(Processor);
            return InternalTransactionResult.Success;

          case TransactionTypes.BatchInquiry:
            tran = new BatchInquiryCa(Processor);
            return InternalTransactionResult.Success;

          case TransactionTypes.KeyChange:
            tran = new DebitKeyChangeCa(Processor);
            return InternalTransactionResult.Success;

          case TransactionTypes.CreditOnlineCapture:
            tran = new CreditOnlineCaptureCa(Processor);
            return InternalTransactionResult.Success;

          // Both void-by types build the same class here, while the chip table maps them to the
          // EMV void class.
          case TransactionTypes.CreditVoidByRetRef:
          case TransactionTypes.CreditVoidByTransNo:
            tran = new DebitVoidCa(Processor);
            return InternalTransactionResult.Success;

          case TransactionTypes.DebitReversal:
            tran = new DebitVoidEmvCa(Processor);
            return InternalTransactionResult.Success;

          case TransactionTypes.DebitMagstripeReversal:
            tran = new DebitReversalCa(Processor);
            return InternalTransactionResult.Success;

          case TransactionTypes.CreditVoid:
            tran = new CreditVoidCa(Processor);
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
          case TransactionTypes.LookupTransaction:
            tran = new LookupTransaction(Processor);
            return InternalTransactionResult.Success;
          default:
            tran = null;
            return InternalTransactionResult.Failure;
        }
      }

      // tran is cleared up front so the default branch can return Failure without assigning it.
      tran = null;
      switch (tranType)
      {
        case TransactionTypes.CreditRefund:
          tran = new CreditReturnEmvCa(Processor);
          return InternalTransactionResult.Success;

        case TransactionTypes.CreditPurchase:
          tran = new CreditSaleEmvCa(Processor);
          return InternalTransactionResult.Success;

        case TransactionTypes.CreditAuth:
          tran = new CreditAuthEmvCa(Processor);
          return InternalTransactionResult.Success;

        case TransactionTypes.DebitPurchase:
          tran = new DebitSaleEmvCa(Processor);
          return InternalTransactionResult.Success;

        case TransactionTypes.DebitRefund:
          tran = new DebitReturnEmvCa(Processor);
          return InternalTransactionResult.Success;

        case TransactionTypes.DebitReversal:
        case TransactionTypes.CreditVoidByRetRef:
        case TransactionTypes.CreditVoidByTransNo:
          tran = new DebitVoidEmvCa(Processor);
          return InternalTransactionResult.Success;

        case TransactionTypes.CreditOfflineCapture:
          tran = new CreditOfflineCaptureEmvCa(Processor);
          return InternalTransactionResult.Success;

        case TransactionTypes.CreditOnlineCapture:
          tran = new CreditOnlineCaptureEmvCa(Processor);
          return InternalTransactionResult.Success;

        case TransactionTypes.CreditVoid:
          tran = new CreditVoidEmvCa(Processor);
          return InternalTransactionResult.Success;

        // A magstripe reversal builds the same class in both tables.
        case TransactionTypes.DebitMagstripeReversal:
          tran = new DebitReversalCa(Processor);
          return InternalTransactionResult.Success;

        default:
          return InternalTransactionResult.Failure;
      }
    }
    /// <summary>
    /// Reads DEFAULTLANGUAGE and matches it case-insensitively by upper-casing: "french" gives
    /// French and "English" gives English. A missing, empty or other value gives Unknown.
    /// </summary>
    protected override Languages GetDefaultLanguage()
    {
      Languages result = Languages.Unknown;
      string language = "";
      AssignValueIfExists(ref language, "DEFAULTLANGUAGE");

      if (!string.IsNullOrEmpty(language))
      {
        if (language.ToUpper() == "ENGLISH")
        {
          result = Languages.English;
        }
        else if (language.ToUpper() == "FRENCH")
        {
          result = Languages.French;
        }
        else
        {
          result = Languages.Unknown;
        }
      }
      else
      {
        result = Languages.Unknown;
      }

      return result;
    }

    /// <summary>
    /// Takes over only for pinless EMV; any other entry method uses the base completion.
    /// </summary>
    protected override ResponseCodes CompleteDeviceInteraction(UsEmvProcessorResponse processorResponse, UsEmvCardData card, string output)
    {
      if (card.CardEntryMethod != CardEntryMethods.PinlessEmv)
      {
        return base.CompleteDeviceInteraction(processorResponse, card, output);
      }

      ResponseCodes responseCode;
      EmvCardResponse finishResponse;
      // Finishes the transaction on the pin pad first, so the device is closed out even when there
      // is no processor response; the final card data is published before that check.
      responseCode = Ppd.EmvFinishTransaction(processorResponse, out finishResponse);
      LibraryManager.Results.ResultsCardData = finishResponse.FinalCardData;

      if (finishResponse.FinalCardData != null)
      {
        // Final tags from the pin pad replace the card's tags, so later results carry the
        // post-finish values.
        card.Tags = finishResponse.FinalCardData.Tags;
      }

      if (processorResponse == null)
      {
        // With no processor response the result is CardReadNotCompleted, whatever the finish call
        // returned.
        return ResponseCodes.CardReadNotCompleted;
      }

      LibraryManager.Results.ResultsCardData = card;

      // Prompts use the card's preferred language, falling back to the DEFAULTLANGUAGE parameter
      // when the card has none.
      var language = Languages.Unknown;
      if (card != null && card.PreferredLanguage != Languages.Unknown)
      {
        language = card.PreferredLanguage;
      }
      else
      {
        language = GetDefaultLanguage();
      }

      if (processorResponse.Decision == HostDecision.Declined)
      {
        // The 3-second pause runs only when the message was actually shown; the result becomes
        // Decline either way.
        if (Ppd.ShowMessage(MessageUtilities.Messages.Declined, language) == ResponseCodes.Success)
        {
          ProcessHelper.ThreadSleep(3000);
        }

        responseCode = ResponseCodes.Decline;
      }

      // For approvals the finish call's response code is kept. A signature prompt comes before the
      // approved message and its 2-second pause, which the two timestamps bracket.
      if (processorResponse.Decision == HostDecision.Approved)
      {
        if (ShouldPromptForSignature())
        {
          PromptTransactionSignature(output);
        }

        PerformanceLogger.Logger.LogTimeStamp(TimingTags.MiddlewareTranResCannisterWrBegin);
        if (Ppd.ShowMessage(MessageUtilities.Messages.Approved, language) == ResponseCodes.Success)
        {
          ProcessHelper.ThreadSleep(2000);
        }
        PerformanceLogger.Logger.LogTimeStamp(TimingTags.MiddlewareTranResCannisterWrEnd);
      }

      // A decision that is neither declined nor approved returns the finish call's code unchanged.
      return responseCode;
    }
    protected override ResponseCodes PromptSaleCreditOrDebit(ref DeviceParameters parameters, out CardTypes cardtype)
    {
      // Sets the pin pad language before the base prompt, so the credit/debit choice is shown in
      // the configured language.
      Ppd.CurrentLanguage = GetDefaultLanguage();
      return base.PromptSaleCreditOrDebit(ref parameters, out cardtype);
    }

    /// <summary>
    /// Advances or resyncs the stored POS sequence number for the current terminal id after a host
    /// reply.
    /// </summary>
    protected void UpdatePosSequenceNumber(TransactionTypes tranType, string bankResponseCode, string responsePosSequencNo)
    {
      // An empty bank response code, 898, or (further down) 064 leaves the stored number
      // untouched.
      if (string.IsNullOrEmpty(bankResponseCode) || bankResponseCode == "898")
      {
        return;
      }

      // Only debit purchase, refund, void, void-last and key change move the counter.
      if (tranType != TransactionTypes.DebitPurchase && tranType != TransactionTypes.DebitRefund &&
          tranType != TransactionTypes.DebitVoid && tranType != TransactionTypes.DebitVoidLast &&
          tranType != TransactionTypes.KeyChange)
      {
        return;
      }


      if (bankResponseCode == "064")
      {
        return;
      }

      // Code 899 with a returned sequence number stores that number as is, for example "000123".
      // Code 899 without one, or any other code such as 000, increments the stored number for the
      // terminal id.
      if (bankResponseCode == "899" && !string.IsNullOrEmpty(responsePosSequencNo))
      {
        XLSettings.UpdateCanadianDebitPosSequenceNumber(_xWebTerminalId, responsePosSequencNo);
      }
      else
      {
        XLSettings.IncrementPosSequenceNoByXWebTerminalId(_xWebTerminalId);
      }
    }
    /// <summary>
    /// Reads the stored sequence number for the current terminal id. When
    /// DEBUGINCORRECTPOSSEQUENCENO is present, the stored number is incremented first and the flag
    /// removed, so only this call triggers the extra increment.
    /// </summary>
    protected override string GetPosSequenceNumber()
    {
      if (LibraryManager.Parameters.ContainsKey("DEBUGINCORRECTPOSSEQUENCENO"))
      {
        XLSettings.IncrementPosSequenceNoByXWebTerminalId(_xWebTerminalId);
        LibraryManager.Parameters.Remove("DEBUGINCORRECTPOSSEQUENCENO");
      }
      return XLSettings.GetPosSequenceNoByXWebTerminalId(_xWebTerminalId);
    }

    /// <summary>
    /// Debit refunds skip the base start and begin the EMV read directly, with manual entry turned
    /// off and the amount taken from the AMOUNT parameter through StringAmountToPennies; all other
    /// types use the base start.
    /// </summary>
    protected override ResponseCodes StartDeviceInteraction(DeviceParameters parameters, out SecureCardData cardData)
    {
      cardData = null;
      if (parameters.TransactionType == TransactionTypes.DebitRefund)
      {
        Ppd.DisableManualEntry = true;
        parameters.Amount = StringUtilities.StringAmountToPennies(LibraryManager.Parameters["AMOUNT"]);

        EmvCardData emvCardData;
        ResponseCodes responseCode = Ppd.EmvStartTransaction(parameters as UsEmvParameters, out emvCardData);
        cardData = emvCardData;
        return responseCode;
      }
      return base.StartDeviceInteraction(parameters, out cardData);
    }
    /// <summary>
    /// After the base fills the response, the transaction type is set from the concrete Canadian
    /// class, so refund, purchase or reversal is reported accordingly.
    /// </summary>
    protected override void PrepareProcessorResponseData(TransactionBase tran, string gatewayResponseXml, UsEmvCardData cardData, ref UsEmvProcessorResponse pr)
    {
      base.PrepareProcessorResponseData(tran, gatewayResponseXml, cardData, ref pr);
      if (tran is DebitReturnEmvCa)
      {
        pr.TransactionType = TransactionTypes.DebitRefund;
      }
      if (tran is DebitSaleEmvCa)
      {
        pr.TransactionType = TransactionTypes.DebitPurchase;
      }
      if (tran is DebitVoidEmvCa)
      {
        pr.TransactionType = TransactionTypes.DebitReversal;
        if (pr.ResponseCode == "006" && pr.Decision == HostDecision.Approved)
        {
          // For an approved reversal with response code 006, the transaction amount tag is
          // replaced by a fixed two-byte value; removing any existing entry first leaves one value
          // under the tag.
          var transAmount = new byte[] { 0x30, 0x30 };
          if (pr.Tags.ContainsKey(EmvTags.TransactionAmount))
          {
            pr.Tags.Remove(EmvTags.TransactionAmount);
          }

          pr.Tags.Add(EmvTags.TransactionAmount, transAmount);
        }
      }
    }

    /// <summary>
    /// Every Canadian debit transaction reports DebitPurchase to UpdatePosSequenceNumber, so its
    /// type filter always passes for them and only the bank response code decides. The base
    /// decision handling runs afterwards.
    /// </summary>
    protected override void HandleProcessorDecision(TransactionBase tran, string output, UsEmvProcessorResponse pr, ResponseCodes deviceResponseCode, UsEmvCardData cardData)
    {
      if (tran is ICanadianDebitTransaction)
      {
        UpdatePosSequenceNumber(TransactionTypes.DebitPurchase, pr.BankResponseCode, pr.PosSequenceNumber);
      }

      base.HandleProcessorDecision(tran, output, pr, deviceResponseCode, cardData);
    }

    /// <summary>
    /// Only DebitReversal is checked; every other type returns true at once. The original
    /// transaction is looked up through XWeb with credentials from the parameters, and the reversal
    /// is allowed only if the lookup succeeds and its amount matches AMOUNT.
    /// </summary>
    protected override bool CheckForDebitVoidAmount(TransactionTypes tranType)
    {
      if (tranType == TransactionTypes.DebitReversal)
      {
        var lookupTran = new LookupTransaction(Processor);
        AssignValueIfExists(ref lookupTran.XWebId, "XWEBID");
        // XWEBAUTHKEY takes precedence over OTK; if neither is present, the lookup is sent without
        // either.
        if (LibraryManager.Parameters.ContainsKey("XWEBAUTHKEY"))
        {
          AssignValueIfExists(ref lookupTran.AuthKey, "XWEBAUTHKEY");
        }
        else if (LibraryManager.Parameters.ContainsKey("OTK"))
        {
          AssignValueIfExists(ref lookupTran.Otk, "OTK");
        }
        AssignValueIfExists(ref lookupTran.TerminalId, "XWEBTERMINALID");
        AssignValueIfExists(ref lookupTran.TransactionId, "TRANSACTIONID");
        AssignValueIfExists(ref lookupTran.ReferenceOrderID, "REFERENCEORDERID");

        string output;
        double amount;
        try
        {
          // A failed call, a gateway status other than 000, or an exception each set the error
          // results and block the reversal.
          if (!lookupTran.Process(out output))
          {
            SetErrorResults(output);
            return false;
          }
          var gatewayResult = XmlResponseUtilities.GetResponseValueByTag(XWebResponseFields.GatewayValidateStatusCode, output);
          var gatewayMessage = XmlResponseUtilities.GetResponseValueByTag(XWebResponseFields.GatewayValidateStatusMessage, output);
          if (gatewayResult != "000")
          {
            SetErrorResults(gatewayMessage);
            return false;
          }
        }
        catch (System.Exception ex)
        {
          SetErrorResults("Could not find Transaction.\n" + ex.Message);
          return false;
        }

        // Both amounts are read with the invariant culture; if either does not parse, the reversal
        // is blocked.
        if (!double.TryParse(XmlResponseUtilities.GetResponseValueByTag(XWebResponseFields.AuthAmount, output), NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out amount))
        {
          SetErrorResults("Could not read original transaction amount.");
          return false;
        }
        if (LibraryManager.Parameters.ContainsKey("AMOUNT"))
        {
          double result;
          if (!double.TryParse(LibraryManager.Parameters["AMOUNT"], NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out result))
          {
            SetErrorResults("Amount is not valid.");
            return false;
          }
          // The comparison is numeric, so "12.50" and "12.5" match while "12.49" does not;
          // thousands separators such as "1,250.00" are accepted.
          if (amount != result)
          {
            SetErrorResults("Amount does not match original transaction amount.");
            return false;
          }
        }
        else
        {
          // Without AMOUNT, the original amount is added in invariant form (12.5 becomes "12.5"),
          // so later steps that read AMOUNT see it.
          LibraryManager.Parameters.Add("AMOUNT", amount.ToString(CultureInfo.InvariantCulture));
        }
      }
      return true;
    }
  }
}
