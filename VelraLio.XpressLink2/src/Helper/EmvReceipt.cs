/*
 * Builds a printable EMV card payment receipt in two phases. GetHeader, GetBody and GetFooter copy
 * values from the caller's input dictionary, the per-call results object and the shared
 * LibraryManager.Results into label/value pairs, some held in private fields here and others in
 * base-class members. RenderReceipt then lays those pairs out into ReceiptText. The three Get
 * methods return null, so their only output is the state they leave on the instance. Labels are
 * read from ResourceManager, which GetHeader loads, so GetHeader has to run before GetBody and
 * GetFooter, and all three before RenderReceipt.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading;
using Common.Utilities.Security.Data;
using Common.Utilities.Security.Data.EMV;
using Common.Utilities.Utilities;

namespace VelraLio.XpressLink2.Helper
{
    /// <summary>
    /// Receipt subclass that keeps the chip-specific pairs in private fields and uses base-class
    /// members for the general lines, such as merchant, amounts and signature. Every private pair
    /// starts as two empty strings. This lets RenderReceipt call Trim, ToUpper and Length on them
    /// without null checks when GetBody or GetFooter skip a field because its tag or input is
    /// absent.
    /// </summary>
    internal class EmvReceipt : Receipt
    {

        #region Overriden Methods
        /// <summary>
        /// Fills the merchant block and the identifier lines printed near the top. Each optional
        /// input key is copied only when present, so a missing key leaves the earlier value in
        /// place. ToString is called directly on each GetResult value, so these calls rely on the
        /// lookups for BATCHNO and TRANSACTIONID returning an object.
        /// </summary>
        internal override string GetHeader(Dictionary<string, string> input, XpressLinkResults results)
        {
            // The language and resource set must be loaded first, because every label below is
            // read from ResourceManager.
            this.Language = ReceiptUtilities.GetReceiptLanguage();
            SetLanguageResource();

            // Merchant name, address and phone are each optional. RenderReceipt centres each one
            // on its own line and skips it when it is empty, so leaving a key out removes that
            // line.
            if (input.ContainsKey("RECEIPTSTORENAME"))
            {
                this.MerchantName = input["RECEIPTSTORENAME"];
            }

            if (input.ContainsKey("RECEIPTADDRESS"))
            {
                this.MerchantAddress = input["RECEIPTADDRESS"];
            }

            if (input.ContainsKey("RECEIPTPHONE"))
            {
                this.MerchantPhoneNumber = input["RECEIPTPHONE"];
            }

            // The batch number comes from the shared LibraryManager.Results, not from the results
            // argument that TransactionId uses below, so the two can reflect different result
            // sets.
            this.BatchNumber = new KeyValuePair<string, string>(
                this.ResourceManager.GetString("BatchNumber"), 
                LibraryManager.Results.GetResult("BATCHNO").ToString());


            // The check is on LibraryManager.Parameters, but the value is read from input. If the
            // key exists in the first but not in input, a KeyNotFoundException is thrown.
            if (LibraryManager.Parameters.ContainsKey("INVOICENO"))
            {
                // ReceiptNumber is only assigned inside this branch. When it is skipped,
                // RenderReceipt falls back on the base-class value and prints the line only if
                // that value is not blank.
                this.ReceiptNumber = new KeyValuePair<string, string>(
                    this.ResourceManager.GetString("ReceiptNumber"),
                    input["INVOICENO"]);
            }

            // RenderReceipt prints this line only when the value is non-empty, with no Trim. A
            // transaction id made only of spaces would still print.
            this.TransactionId = new KeyValuePair<string, string>(
                this.ResourceManager.GetString("TransactionId"),
                results.GetResult("TRANSACTIONID").ToString());            

            // The clerk value is printed as the employee line. Without a CLERK key the line is
            // omitted, as long as the base default is blank.
            if (input.ContainsKey("CLERK"))
            {
                this.EmployeeNumber = new KeyValuePair<string, string>(
                    this.ResourceManager.GetString("Employee"), 
                    input["CLERK"]);
            }

            // Header2 is assigned before Header1 here, but RenderReceipt prints Header1 first. The
            // order of these two assignments has no effect on the output.
            if (input.ContainsKey("RECEIPTHEADER2"))
            {
                this.Header2 = input["RECEIPTHEADER2"];
            }

            if (input.ContainsKey("RECEIPTHEADER1"))
            {
                this.Header1 = input["RECEIPTHEADER1"];
            }

            // No text is returned. The receipt text is only produced when RenderReceipt reads the
            // fields set here.
            return null;
        }

        /// <summary>
        /// Fills the card, transaction type, amount, result, date, sequence and account lines.
        /// Values come from three places: input keys, the results argument, and
        /// LibraryManager.Results. RESULT, DATE_TIME, ACCOUNT and the APPROVEDAMOUNT presence check
        /// use the shared LibraryManager.Results. The chip summary fields are set only when card
        /// data exists, but the amount, result and date lines are set in every case.
        /// </summary>
        internal override string GetBody(Dictionary<string, string> input, XpressLinkResults results)
        {
            // Declared as the EmvCardData base type so that both the Canadian and the US branch
            // can assign to it and the code below can read CardType, Tags and the entry method the
            // same way.
            EmvCardData cardData;
            // ResultsCardData is treated as either Canadian or US chip data. Any other non-null
            // type makes the US cast throw an InvalidCastException. A null value passes through
            // both casts and skips the card block.
            if (results.ResultsCardData is CaEmvCardData)
            {
                cardData = (CaEmvCardData)results.ResultsCardData;
            }
            else
            {
                cardData = (UsEmvCardData)results.ResultsCardData;
            }


            // When cardData is null, this whole block is skipped. Card type, entry method, AID,
            // the tag summary and the application name then stay at their defaults and are hidden
            // or printed blank by RenderReceipt.
            if (cardData != null)
            {
                // TRANSACTIONTYPE is read here without a ContainsKey check, so it must be present
                // whenever card data exists. Debit sale and return always print "Debit", whatever
                // card type the card data reports.
                if (input["TRANSACTIONTYPE"].ToUpper() == "DEBITSALE" || input["TRANSACTIONTYPE"].ToUpper() == "DEBITRETURN")
                {
                    // The literal "Debit" is not looked up in ResourceManager, so it prints in
                    // English whatever receipt language was loaded.
                    this._cardType = new KeyValuePair<string, string>(this.ResourceManager.GetString("CardType"), "Debit");
                }
                else
                {
                    // The card type reported by the card data is printed as given. RenderReceipt
                    // hides it when it is blank or reads "UNKNOWN".
                    this._cardType = new KeyValuePair<string, string>(
                        this.ResourceManager.GetString("CardType"),
                        cardData.CardType);
                }

                // The masked number is taken from cardData.MaskedCardData through ToString. If
                // that returns a blank string, the ACCOUNT fallback after this block replaces it.
                this.CardNumber = new KeyValuePair<string, string>(
                    this.ResourceManager.GetString("CardNumber"),
                    cardData.MaskedCardData.ToString());

                // Only chip and contactless reads turn on the chip diagnostic block in
                // RenderReceipt. An entry method not listed here leaves CardSwipeIndicator as it
                // was.
                switch (cardData.CardEntryMethod.ToString().ToUpper())
                {
                    // The swiped, manual and fallback cases only set the entry-method label. They
                    // leave _printEmvOfflineData as it is, so on a fresh instance the chip
                    // diagnostic block stays off for these entries.
                    case "SWIPED":
                        this.CardSwipeIndicator = new KeyValuePair<string, string>(
                            this.ResourceManager.GetString("EntryMethod"),
                            this.ResourceManager.GetString("Swiped"));
                        break;
                    case "MANUALLYENTERED":
                        this.CardSwipeIndicator = new KeyValuePair<string, string>(
                            this.ResourceManager.GetString("EntryMethod"),
                            this.ResourceManager.GetString("Manual"));
                        break;
                    case "PROXIMITYREADER":
                        this.CardSwipeIndicator = new KeyValuePair<string, string>(
                            this.ResourceManager.GetString("EntryMethod"),
                            this.ResourceManager.GetString("Proximity"));
                        // A contactless read turns on the diagnostic block. RenderReceipt prints
                        // that block only when _responseCode is not "0".
                        _printEmvOfflineData = true;
                        break;
                    case "CHIPREADER":
                        this.CardSwipeIndicator = new KeyValuePair<string, string>(
                             this.ResourceManager.GetString("EntryMethod"),
                            this.ResourceManager.GetString("Chip"));
                        // A contact chip read turns on the diagnostic block in the same way as the
                        // proximity case above.
                        _printEmvOfflineData = true;
                        break;
                    // The fallback cases print their own resource labels, so a fallback swipe or
                    // manual entry can be told apart from a normal one on the receipt.
                    case "FALLBACKSWIPED":
                         this.CardSwipeIndicator = new KeyValuePair<string, string>(
                            this.ResourceManager.GetString("EntryMethod"),
                            this.ResourceManager.GetString("SwipedFallback"));
                        break;
                     case "FALLBACKMANUALLYENTERED":
                         this.CardSwipeIndicator = new KeyValuePair<string, string>(
                            this.ResourceManager.GetString("EntryMethod"),
                            this.ResourceManager.GetString("ManualFallback"));
                        break;
                }

                // Each summary tag is turned into text by EmvUtilities.GetPrintableValue, given
                // both the tag id and its raw value, so the printed form depends on the tag. A tag
                // missing from cardData.Tags leaves its field as two empty strings, and
                // RenderReceipt then skips that line.
                if (cardData.Tags.ContainsKey(EmvTags.ApplicationIdentifierCard))
                {
                     // The key is the fixed text "AID", not a resource string, so this label does
                     // not change with the receipt language. The same is true of ATC, AC, TVR and
                     // TSI below.
                     _applicationIdentifier = new KeyValuePair<string, string>("AID",
                        EmvUtilities.GetPrintableValue(EmvTags.ApplicationIdentifierCard, cardData.Tags[EmvTags.ApplicationIdentifierCard]));
                }
                else
                {
                     // When the card data has no AID tag, the AID comes from the DEDICATEDFILENAME
                     // result instead.
                     _applicationIdentifier = new KeyValuePair<string, string>("AID", results.GetResult("DEDICATEDFILENAME").ToString());
                }

                // ATC has no fallback source. If the card data lacks this tag, no ATC line is
                // printed.
                if (cardData.Tags.ContainsKey(EmvTags.ApplicationTransactionCounter))
                {
                     _applicationTransactionCounter = new KeyValuePair<string, string>("ATC",
                        EmvUtilities.GetPrintableValue(EmvTags.ApplicationTransactionCounter, cardData.Tags[EmvTags.ApplicationTransactionCounter]));
                }

                // This AC summary line and the "Tag 9F26:" diagnostic line in GetFooter are built
                // from the same tag, so a declined chip receipt can show the cryptogram twice.
                if (cardData.Tags.ContainsKey(EmvTags.ApplicationCryptogram))
                {
                     _applicationCryptogram = new KeyValuePair<string, string>("AC",
                        EmvUtilities.GetPrintableValue(EmvTags.ApplicationCryptogram, cardData.Tags[EmvTags.ApplicationCryptogram]));
                }

                // The TVR value is printed both here, in the summary, and under "Tag 95:" in the
                // diagnostic block when that block is printed.
                if (cardData.Tags.ContainsKey(EmvTags.TerminalVerificationResults))
                {
                     _terminalVerificationResults = new KeyValuePair<string, string>("TVR",
                        EmvUtilities.GetPrintableValue(EmvTags.TerminalVerificationResults, cardData.Tags[EmvTags.TerminalVerificationResults]));
                }

                // TSI appears only in the summary. GetFooter reads no diagnostic tag for it.
                if (cardData.Tags.ContainsKey(EmvTags.TransactionStatusInformation))
                {
                     _transactionStatusInformation = new KeyValuePair<string, string>("TSI",
                        EmvUtilities.GetPrintableValue(EmvTags.TransactionStatusInformation, cardData.Tags[EmvTags.TransactionStatusInformation]));
                }

                // The "ResponseCode" line shows the printable value of the issuer authentication
                // data tag, which is the same tag printed as "Tag 9F10" in the diagnostic block.
                if (cardData.Tags.ContainsKey(EmvTags.IssuerAuthenticationData))
                {
                     // Unlike the fixed tag keys above, this label is a resource string, so it
                     // follows the receipt language.
                     _issuerResponseCode = new KeyValuePair<string, string>(this.ResourceManager.GetString("ResponseCode"),
                        EmvUtilities.GetPrintableValue(EmvTags.IssuerAuthenticationData, cardData.Tags[EmvTags.IssuerAuthenticationData]));
                }

                if (cardData.Tags.ContainsKey(EmvTags.ApplicationPreferredNameOrLabel))
                {
                    // The preferred name is read first. Its printed value decides whether the
                    // label tag below is used.
                    _applicationPreferredNameOrLabel =
                        EmvUtilities.GetPrintableValue(EmvTags.ApplicationPreferredNameOrLabel,
                                                                    cardData.Tags[EmvTags.ApplicationPreferredNameOrLabel]);
                }

                // The preferred name is tried first. The application label is used only when the
                // preferred name is missing or prints as empty.
                if (string.IsNullOrEmpty(_applicationPreferredNameOrLabel) && cardData.Tags.ContainsKey(EmvTags.ApplicationLabel))
                {
                    // Worked example: a preferred-name tag that prints as an empty string,
                    // together with an application label tag, ends with the label's printed text
                    // in _applicationPreferredNameOrLabel.
                    _applicationPreferredNameOrLabel =
                        EmvUtilities.GetPrintableValue(EmvTags.ApplicationLabel,
                                                                    cardData.Tags[EmvTags.ApplicationLabel]);
                }
            }
            // When the card data gives no masked number, the ACCOUNT result is printed instead.
            // This check runs even when cardData is null, so CardNumber must not have a null Value
            // at this point.
            if (string.IsNullOrEmpty(this.CardNumber.Value.Trim()))
            {
                // The fallback reads ACCOUNT from the shared LibraryManager.Results. It replaces
                // the key as well as the value, so the label is reset to the CardNumber resource
                // string.
                this.CardNumber = new KeyValuePair<string, string>(
                    this.ResourceManager.GetString("CardNumber"),
                    LibraryManager.Results.GetResult("ACCOUNT").ToString());
            }

            // The line items are stored with an empty key. RenderReceipt appends the value as is,
            // without padding, centring or wrapping to ReceiptWidth.
            if (input.ContainsKey("RECEIPTLINEITEMS"))
            {
                this.ReceiptLineItem = new KeyValuePair<string, string>(
                    "",
                    input["RECEIPTLINEITEMS"]);
            }

            // This block checks for TRANSACTIONTYPE, but the card block above already read the key
            // without a check whenever card data was present.
            if (input.ContainsKey("TRANSACTIONTYPE"))
            {
                string transactionType = input["TRANSACTIONTYPE"];

                // The merchant id depends on the transaction type through
                // ReceiptUtilities.GetMerchantId, so MerchantId is only set when a transaction
                // type is given.
                this.MerchantId = new KeyValuePair<string, string>(
                    this.ResourceManager.GetString("MerchantId"), 
                    ReceiptUtilities.GetMerchantId(transactionType));

                // Matching is done on the upper-cased text, so "debitsale" and "DebitSale" both
                // reach the Purchase case. The default case prints the input string in its
                // original letter case as the transaction type value.
                switch (transactionType.ToUpper())
                {
                    case "CREDITAUTH":
                        this.TransactionType = new KeyValuePair<string, string>(this.ResourceManager.GetString("TransactionType"), this.ResourceManager.GetString("PurchasePreAuthorized"));
                        break;
                    case "CREDITSALE":
                    case "DEBITSALE":
                        this.TransactionType = new KeyValuePair<string, string>(this.ResourceManager.GetString("TransactionType"), this.ResourceManager.GetString("Purchase"));
                        break;
                    // Credit voids and both kinds of debit void share the PurchaseVoid label, so
                    // the receipt does not show which kind of payment was voided.
                    case "CREDITVOID":
                    case "DEBITSALEVOID":
                    case "DEBITRETURNVOID":
                        this.TransactionType = new KeyValuePair<string, string>(this.ResourceManager.GetString("TransactionType"), this.ResourceManager.GetString("PurchaseVoid"));
                        break;
                    case "CREDITRETURN":
                    case "DEBITRETURN":
                        this.TransactionType = new KeyValuePair<string, string>(this.ResourceManager.GetString("TransactionType"), this.ResourceManager.GetString("PurchaseReturn"));
                        break;
                    // Online capture prints as a pre-auth completion, while offline capture prints
                    // as a force. These are two distinct resource labels.
                    case "CREDITONLINECAPTURE":
                        this.TransactionType = new KeyValuePair<string, string>(this.ResourceManager.GetString("TransactionType"), this.ResourceManager.GetString("PreAuthCompletion"));
                        break;
                    case "CREDITOFFLINECAPTURE":
                        this.TransactionType = new KeyValuePair<string, string>(this.ResourceManager.GetString("TransactionType"), this.ResourceManager.GetString("Force"));
                        break;
                    case "CREDITUPDATE":
                        this.TransactionType = new KeyValuePair<string, string>(this.ResourceManager.GetString("TransactionType"), this.ResourceManager.GetString("Update"));
                        break;
                    default:
                        this.TransactionType = new KeyValuePair<string, string>(this.ResourceManager.GetString("TransactionType"), transactionType);
                        break;
                }
            }

            // The indicator is printed in front of each amount. An empty indicator changes the
            // spacing of the total line, as described in RenderReceipt.
            this.CurrencyIndicator = ReceiptUtilities.GetCurrencyCodeIndicator();

            // Parsing always uses the fixed en-US culture, whatever the machine locale is. For
            // example, "$1,234.56" parses as 1234.56 under NumberStyles.Currency.
            var cultureInfo = CultureInfo.CreateSpecificCulture("en-US");
            // Formatting uses the thread's UI culture, so the same value 12.5 prints as "$12.50"
            // under en-US but as "12,50 $" under fr-CA.
            var currentCulture = System.Threading.Thread.CurrentThread.CurrentUICulture;

            decimal tip;
            // Amounts from results are parsed with en-US currency rules but printed in the current
            // UI culture. If parsing fails, the amount is left at 0, so a bad tip or cashback
            // value is simply not printed.
            decimal.TryParse(results.GetResult("TIPAMOUNT").ToString(), NumberStyles.Currency, cultureInfo, out tip);
            // Only positive tips are printed. A zero or negative parsed tip leaves Tip at its
            // earlier value, and RenderReceipt prints the line only when that value is non-empty.
            if (tip > 0)
            {
                this.Tip = new KeyValuePair<string, string>(
                    this.ResourceManager.GetString("Tip"),
                    String.Format(currentCulture, "{0:C}", tip));
            }

            decimal cashback;
            // Cashback follows the same parse-and-print rule as the tip. A value of 0 leaves the
            // CashBack line and the subtotal logic below switched off.
            decimal.TryParse(results.GetResult("CASHBACKAMOUNT").ToString(), NumberStyles.Currency, cultureInfo, out cashback);
            if (cashback > 0)
            {
                this.CashBack = new KeyValuePair<string, string>(
                    this.ResourceManager.GetString("Cashback"),
                    String.Format(currentCulture, "{0:C}", cashback));
            }

            // total starts at 0. If APPROVEDAMOUNT is present but cannot be parsed, the total line
            // still prints, showing 0 in the current culture's currency format, such as "$0.00".
            decimal total = default(decimal);
            // APPROVEDAMOUNT takes priority over the requested AMOUNT. If neither is present,
            // TotalAmount keeps whatever value it already had.
            if (!string.IsNullOrEmpty(LibraryManager.Results.GetResult("APPROVEDAMOUNT").ToString()))
            {
                // The presence check above reads APPROVEDAMOUNT from LibraryManager.Results, while
                // this parse reads it from the results argument. The printed value therefore comes
                // from the results argument.
                decimal.TryParse(results.GetResult("APPROVEDAMOUNT").ToString(), System.Globalization.NumberStyles.Currency, cultureInfo, out total);
                this.TotalAmount = new KeyValuePair<string, string>(this.ResourceManager.GetString("Total"), String.Format(currentCulture, "{0:C}", total));
                
            }
            else if (input.ContainsKey("AMOUNT"))
            {
                // AMOUNT is used only when APPROVEDAMOUNT is empty in the shared results. It is
                // parsed with the same en-US currency rules.
                decimal.TryParse(input["AMOUNT"], System.Globalization.NumberStyles.Currency, cultureInfo, out total);
                this.TotalAmount = new KeyValuePair<string, string>(this.ResourceManager.GetString("Total"),
                                                                    String.Format(currentCulture, "{0:C}", total));
            }

            // The subtotal line and the "TotalAmount" label appear only when a tip or cashback was
            // printed. Otherwise the total keeps the shorter "Total" label.
            if (!string.IsNullOrEmpty(this.Tip.Value) || !string.IsNullOrEmpty(this.CashBack.Value))
            {
                // Inside this branch, the subtotal prints under the "Amount" label. It appears
                // only when SUBTOTAL is given and a tip or cashback line exists.
                if (input.ContainsKey("SUBTOTAL"))
                {
                    decimal subtotal = default(decimal);

                    decimal.TryParse(input["SUBTOTAL"], System.Globalization.NumberStyles.Currency, cultureInfo, out subtotal);
                    this.SubTotal = new KeyValuePair<string, string>(this.ResourceManager.GetString("Amount"), String.Format(currentCulture, "{0:C}", subtotal));
                }

                // Only the label is swapped. The value already formatted above is kept, so the
                // amount on the total line does not change.
                this.TotalAmount = new KeyValuePair<string, string>(this.ResourceManager.GetString("TotalAmount"), this.TotalAmount.Value);
            }

            // ResultCode is read from LibraryManager.Results. The result code that gates the
            // diagnostic block is read separately from the results argument further down.
            ResultCode = LibraryManager.Results.GetResult("RESULT").ToString();
            // A result of "0" means approved and "3" means cancelled. Every other code, including
            // an empty one, prints as declined.
            switch (ResultCode)
            {
                case "0":
                    this.ResponseDescription = new KeyValuePair<string, string>(
                        string.Empty,
                        this.ResourceManager.GetString("ApprovedVerbiage"));
                    break;
                case "3":
                    this.ResponseDescription = new KeyValuePair<string, string>(
                        string.Empty,
                        this.ResourceManager.GetString("CancelledVerbiage"));
                    break;
                default:
                    this.ResponseDescription = new KeyValuePair<string, string>(
                        string.Empty,
                        this.ResourceManager.GetString("DeclinedVerbiage"));
                    break;
            }

            // Only approved results get an approval code. RenderReceipt prints that line only when
            // the value is non-empty, so a blank APPROVALCODE on approval also hides it.
            if (LibraryManager.Results.GetResult("RESULT").ToString() == "0")
            {
                this.AppovalCode = new KeyValuePair<string, string>(
                    this.ResourceManager.GetString("Author"),
                    results.GetResult("APPROVALCODE").ToString());
            }

            // This copy of RESULT comes from the results argument. RenderReceipt compares it with
            // "0" to decide whether to print the chip diagnostic block.
            _responseCode = new KeyValuePair<string, string>("", results.GetResult("RESULT").ToString());

            // If the gateway gives no date and time, the local clock is used in a fixed yyyy-MM-dd
            // HH:mm:ss format, so the printed time may differ from the host's time.
            this.TransactionDateTime = string.IsNullOrEmpty(results.GetResult("DATE_TIME").ToString().Trim())
                ? new KeyValuePair<string, string>(
                    this.ResourceManager.GetString("Date") + "/" + this.ResourceManager.GetString("Time"),
                    DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"))
                : new KeyValuePair<string, string>(
                    this.ResourceManager.GetString("Date") + "/" + this.ResourceManager.GetString("Time"),
                    ReceiptUtilities.ConvertXL2DateTimeToReceiptDateTime(
                        LibraryManager.Results.GetResult("DATE_TIME").ToString()));

            // Bank and ISO response codes are stored with empty keys.
            _bankResponseCode = new KeyValuePair<string, string>("", results.GetResult("BANKRESPONSECODE").ToString());
            _isoResponseCode = new KeyValuePair<string, string>("", results.GetResult("ISORESPONSECODE").ToString());
            // The raw POS sequence number is stored here. RenderReceipt adds the fixed "001001"
            // prefix and the trailing "0" when printing.
            _sequenceNumber = new KeyValuePair<string, string>(this.ResourceManager.GetString("SequenceNumber"),
                                                               results.GetResult("#PosSequenceNo").ToString());

            BankAccountTypes accountType;
            // When parsing fails, accountType stays at the enum's default value. Its name is never
            // blank, so the check below always passes, and a value with no matching case leaves
            // the account line empty.
            Enum.TryParse<BankAccountTypes>(results.GetResult("#BankAccountType").ToString(), out accountType);

            if (!string.IsNullOrWhiteSpace(accountType.ToString()))
            {
                // Only the Checking, Savings and Default members have a label. Any other parsed
                // member leaves _accountSelection empty, and RenderReceipt then skips the account
                // line.
                switch (accountType)
                {
                    case BankAccountTypes.Checking:
                        _accountSelection = new KeyValuePair<string, string>(this.ResourceManager.GetString("AccountType"), this.ResourceManager.GetString("AccountTypeChecking"));
                        break;
                    case BankAccountTypes.Savings:
                        _accountSelection = new KeyValuePair<string, string>(this.ResourceManager.GetString("AccountType"), this.ResourceManager.GetString("AccountTypeSavings"));
                        break;
                    case BankAccountTypes.Default:
                        _accountSelection = new KeyValuePair<string, string>(this.ResourceManager.GetString("AccountType"), this.ResourceManager.GetString("AccountTypeDefault"));
                        break;
                }
            }

            // As with GetHeader, the method returns null, and RenderReceipt builds the text later
            // from the state set here.
            return null;
        }

        /// <summary>
        /// Sets the footer text, the chip diagnostic tag fields, the signature or no-signature
        /// line, the PIN-verified line and the receipt policy. The diagnostic tags are read on
        /// every call with card data, but RenderReceipt prints them only under the conditions it
        /// checks. Footer and policy input keys are copied whatever the card data is.
        /// </summary>
        internal override string GetFooter(Dictionary<string, string> input, XpressLinkResults results)
        {
            // This is a direct cast, so any card data type other than EmvCardData throws here.
            // Null skips the whole chip section.
            var cardData = (EmvCardData)results.ResultsCardData;

            // RenderReceipt prints Footer1 and Footer2 centred at the very end, after the
            // diagnostic block, and skips either one when it is empty.
            if (input.ContainsKey("RECEIPTFOOTER1"))
            {
                this.Footer1 = input["RECEIPTFOOTER1"];
            }

            if (input.ContainsKey("RECEIPTFOOTER2"))
            {
                this.Footer2 = input["RECEIPTFOOTER2"];
            }

            // Everything in this block is skipped for a null cardData. The diagnostic fields then
            // stay as two empty strings, and the signature and PIN lines keep their base values.
            if (cardData != null)
            {
                // Each diagnostic key is a literal "Tag xx:" string naming the tag, not a resource
                // string, so these lines are the same in every receipt language.
                if (cardData.Tags.ContainsKey(EmvTags.ApplicationCryptogram))
                {
                    this._tag9F26 = new KeyValuePair<string, string>(
                        "Tag 9F26:",
                        EmvUtilities.GetPrintableValue(
                            EmvTags.ApplicationCryptogram,
                            cardData.Tags[EmvTags.ApplicationCryptogram]));
                }

                if (cardData.Tags.ContainsKey(EmvTags.CryptogramInformationData))
                {
                    this._tag9F27 = new KeyValuePair<string, string>(
                        "Tag 9F27:",
                        EmvUtilities.GetPrintableValue(
                            EmvTags.CryptogramInformationData,
                            cardData.Tags[EmvTags.CryptogramInformationData]));
                }

                if (cardData.Tags.ContainsKey(EmvTags.CardholderVerificationMethodCVMResults))
                {
                    this._tag9F34 = new KeyValuePair<string, string>(
                        "Tag 9F34:",
                        EmvUtilities.GetPrintableValue(EmvTags.CardholderVerificationMethodCVMResults,
                                                       cardData.Tags[EmvTags.CardholderVerificationMethodCVMResults]));
                }

                if (cardData.Tags.ContainsKey(EmvTags.IssuerAuthenticationData))
                {
                    this._tag9F10 = new KeyValuePair<string, string>(
                        "Tag 9F10:",
                        EmvUtilities.GetPrintableValue(EmvTags.IssuerAuthenticationData,
                                                       cardData.Tags[EmvTags.IssuerAuthenticationData]));
                }

                // ATC is read again here under its tag label, separately from the "ATC" summary
                // pair that GetBody set from the same tag.
                if (cardData.Tags.ContainsKey(EmvTags.ApplicationTransactionCounter))
                {
                    this._tag9F36 = new KeyValuePair<string, string>(
                        "Tag 9F36:",
                        EmvUtilities.GetPrintableValue(EmvTags.ApplicationTransactionCounter,
                                                       cardData.Tags[EmvTags.ApplicationTransactionCounter]));
                }

                if (cardData.Tags.ContainsKey(EmvTags.TerminalVerificationResults))
                {
                    this._tag95 = new KeyValuePair<string, string>(
                        "Tag 95:",
                        EmvUtilities.GetPrintableValue(EmvTags.TerminalVerificationResults,
                                                       cardData.Tags[EmvTags.TerminalVerificationResults]));
                }

                if (cardData.Tags.ContainsKey(EmvTags.TransactionType))
                {
                    this._tag9C = new KeyValuePair<string, string>(
                        "Tag 9C:",
                        EmvUtilities.GetPrintableValue(EmvTags.TransactionType,
                                                       cardData.Tags[EmvTags.TransactionType]));
                }

                if (cardData.Tags.ContainsKey(EmvTags.AmountAuthorisedNumeric))
                {
                    this._tag9F03 = new KeyValuePair<string, string>(
                        "Tag 9F03:",
                        EmvUtilities.GetPrintableValue(EmvTags.AmountAuthorisedNumeric,
                                                       cardData.Tags[EmvTags.AmountAuthorisedNumeric]));
                }

                if (cardData.Tags.ContainsKey(EmvTags.ApplicationInterchangeProfile))
                {
                    this._tag82 = new KeyValuePair<string, string>(
                        "Tag 82:",
                        EmvUtilities.GetPrintableValue(EmvTags.ApplicationInterchangeProfile,
                                                       cardData.Tags[EmvTags.ApplicationInterchangeProfile]));
                }

                if (cardData.Tags.ContainsKey(EmvTags.TerminalCountryCode))
                {
                    this._tag9F1A = new KeyValuePair<string, string>(
                        "Tag 9F1A:",
                        EmvUtilities.GetPrintableValue(EmvTags.TerminalCountryCode,
                                                       cardData.Tags[EmvTags.TerminalCountryCode]));
                }

                if (cardData.Tags.ContainsKey(EmvTags.ApplicationPrimaryAccountNumberSequenceNumber))
                {
                    this._tag5F34 = new KeyValuePair<string, string>(
                        "Tag 5F34:",
                        EmvUtilities.GetPrintableValue(EmvTags.ApplicationPrimaryAccountNumberSequenceNumber,
                                                       cardData.Tags[EmvTags.ApplicationPrimaryAccountNumberSequenceNumber]));
                }

                if (cardData.Tags.ContainsKey(EmvTags.UnpredictableNumber))
                {
                    this._tag9F37 = new KeyValuePair<string, string>(
                        "Tag 9F37:",
                        EmvUtilities.GetPrintableValue(EmvTags.UnpredictableNumber,
                                                       cardData.Tags[EmvTags.UnpredictableNumber]));
                }

                // The three TAC pairs come from properties of the card data rather than from its
                // tag dictionary. An empty property gives two empty strings, which
                // RenderEmvReceiptItem turns into an empty string.
                this._tacDefault = !string.IsNullOrEmpty(cardData.TerminalTacDefault)
                                    ? new KeyValuePair<string, string>("TAC:", cardData.TerminalTacDefault)
                                    : new KeyValuePair<string, string>("", "");

                this._tacDenial = !string.IsNullOrEmpty(cardData.TerminalTacDenial)
                                    ? new KeyValuePair<string, string>("TACd:", cardData.TerminalTacDenial)
                                    : new KeyValuePair<string, string>("", "");

                this._tacOnline = !string.IsNullOrEmpty(cardData.TerminalTacOnline)
                                    ? new KeyValuePair<string, string>("TACo:", cardData.TerminalTacOnline)
                                    : new KeyValuePair<string, string>("", "");

                // The 9F0D, 9F0E and 9F0F action codes are read from the card's tags. They can
                // differ from the TAC properties above, and both sets are printed.
                if (cardData.Tags.ContainsKey(EmvTags.TerminalActionCodeDefault))
                {
                    this._tag9F0D = new KeyValuePair<string, string>(
                        "Tag 9F0D:",
                        EmvUtilities.GetPrintableValue(EmvTags.TerminalActionCodeDefault,
                                                       cardData.Tags[EmvTags.TerminalActionCodeDefault]));
                }

                if (cardData.Tags.ContainsKey(EmvTags.TerminalActionCodeDenial))
                {
                    this._tag9F0E = new KeyValuePair<string, string>(
                        "Tag 9F0E:",
                        EmvUtilities.GetPrintableValue(EmvTags.TerminalActionCodeDenial,
                                                       cardData.Tags[EmvTags.TerminalActionCodeDenial]));
                }

                if (cardData.Tags.ContainsKey(EmvTags.TerminalActionCodeOnline))
                {
                    this._tag9F0F = new KeyValuePair<string, string>(
                        "Tag 9F0F:",
                        EmvUtilities.GetPrintableValue(EmvTags.TerminalActionCodeOnline,
                                                       cardData.Tags[EmvTags.TerminalActionCodeOnline]));
                }

                // Tag 50 is read into _tag50 here. The diagnostic list in RenderReceipt does not
                // include it.
                if (cardData.Tags.ContainsKey(EmvTags.ApplicationLabel))
                {
                    this._tag50 = new KeyValuePair<string, string>(
                        "Tag 50:",
                        EmvUtilities.GetPrintableValue(EmvTags.ApplicationLabel,
                                                       cardData.Tags[EmvTags.ApplicationLabel]));
                }

                // The signature line and authorization agreement print only for approved results
                // that require a signature. In every other case, "no signature required" is
                // printed instead.
                if (cardData.SignatureRequired && LibraryManager.Results.GetResult("RESULT").ToString() == "0")
                {
                    // The underscore run is centred within ReceiptWidth to form the signature
                    // line, with the translated caption placed under it.
                    string printLine = StringUtilities.Center(
                        "____________________________________", ReceiptWidth);
                    string signatureText = this.ResourceManager.GetString("CardholderSignature");

                    // The value holds two lines joined by "\n" rather than Environment.NewLine,
                    // with the key "X" marking where to sign.
                    this.CardHolderSignature = new KeyValuePair<string, string>(
                        "X",
                        String.Format("{0}\n{1}", printLine, signatureText));

                    // The agreement is wrapped to ReceiptWidth, and a newline is added at the end.
                    // RenderReceipt prints it only when the trimmed text is not empty.
                    this.AuthorizationAgreement = StringUtilities.Wrap(
                        this.ResourceManager.GetString("AuthorizationAgreement"),
                        ReceiptWidth) + Environment.NewLine;
                }
                else
                {
                    // The else branch sets no AuthorizationAgreement, so the agreement keeps its
                    // base value for declined results or cards that need no signature.
                    this.CardHolderSignature = new KeyValuePair<string, string>(
                        string.Empty, 
                        StringUtilities.Center(
                            this.ResourceManager.GetString("NoSignatureRequired"), 
                            ReceiptWidth));
                }

                // The PIN-verified line is only possible with US chip data.
                if (cardData is UsEmvCardData && (cardData as UsEmvCardData).PinEntrySuccessful)
                {
                    // PinVerified is set only when the US card data reports a successful PIN
                    // entry. Otherwise it keeps its base value.
                    this.PinVerified = new KeyValuePair<string, string>(
                        string.Empty,
                        StringUtilities.Center(
                            this.ResourceManager.GetString("PinVerifiedText"),
                            ReceiptWidth));                    
                }
            }

            // The policy text is copied whether or not card data exists. RenderReceipt centres it
            // after the authorization agreement.
            if (input.ContainsKey("RECEIPTPOLICY"))
            {
                this.ReceiptPolicy = input["RECEIPTPOLICY"];
            }

            return null;
        }

        /// <summary>
        /// Builds the receipt text from the fields set in GetHeader, GetBody and GetFooter, so
        /// those must run first. The result is stored in ReceiptText, and the method returns null.
        /// </summary>
        internal override string RenderReceipt()
        {
            // The builder collects lines in a fixed order: headers, merchant block, detail lines,
            // amounts, application name, response text, agreement, policy, the optional diagnostic
            // block, then footers.
            StringBuilder receipt = new StringBuilder();

            // Each header and merchant line is centred on its own line and left out when empty, so
            // the block shrinks to fit the values given.
            if (!string.IsNullOrEmpty(this.Header1))
            {
                receipt.AppendLine(StringUtilities.Center(this.Header1, this.ReceiptWidth));
            }

            if (!string.IsNullOrEmpty(this.Header2))
            {
                receipt.AppendLine(StringUtilities.Center(this.Header2, this.ReceiptWidth));
            }

            if (!string.IsNullOrEmpty(this.MerchantName))
            {
                receipt.AppendLine(StringUtilities.Center(this.MerchantName, this.ReceiptWidth));
            }

            if (!string.IsNullOrEmpty(this.MerchantAddress))
            {
                receipt.AppendLine(StringUtilities.Center(this.MerchantAddress, this.ReceiptWidth));
            }

            if (!string.IsNullOrEmpty(this.MerchantPhoneNumber))
            {
                receipt.AppendLine(StringUtilities.Center(this.MerchantPhoneNumber, this.ReceiptWidth));
            }

            // A blank line separates the merchant block from the detail lines. The merchant id
            // line that follows has no emptiness check, so it prints whatever MerchantId holds,
            // even when GetBody never set it.
            receipt.AppendLine();
            // Every key/value line pads the key to 20 columns, so values start in column 21. A key
            // longer than 20 characters would make GetPadding receive a negative count.
            receipt.AppendLine(
                StringUtilities.Wrap(
                    this.MerchantId.Key +
                        StringUtilities.GetPadding(20 - this.MerchantId.Key.Length) +
                        this.MerchantId.Value,
                    this.ReceiptWidth));
            // This check has no Trim, unlike the receipt number check below, so a transaction id
            // made only of spaces still gets a line.
            if (!string.IsNullOrEmpty(this.TransactionId.Value))
            {
                receipt.AppendLine(
                    StringUtilities.Wrap(
                        this.TransactionId.Key +
                            StringUtilities.GetPadding(20 - this.TransactionId.Key.Length) +
                            this.TransactionId.Value,
                        this.ReceiptWidth));
            }
            // ReceiptNumber and EmployeeNumber are set only when their inputs are present. These
            // checks depend on the base class giving them non-null default values, since Trim is
            // called on Value directly.
            if (!string.IsNullOrEmpty(this.ReceiptNumber.Value.Trim()))
            {
                receipt.AppendLine(
                    StringUtilities.Wrap(
                        this.ReceiptNumber.Key +
                            StringUtilities.GetPadding(20 - this.ReceiptNumber.Key.Length) +
                            this.ReceiptNumber.Value, 
                        this.ReceiptWidth));
            }
            if (!string.IsNullOrEmpty(this.EmployeeNumber.Value.Trim()))
            {
                receipt.AppendLine(
                    StringUtilities.Wrap(
                        this.EmployeeNumber.Key +
                             StringUtilities.GetPadding(20 - this.EmployeeNumber.Key.Length) +
                             this.EmployeeNumber.Value,
                        this.ReceiptWidth));
            }
            // The transaction type line always prints, even when GetBody found no TRANSACTIONTYPE
            // and left the base default in place.
            receipt.AppendLine(
                StringUtilities.Wrap(
                     this.TransactionType.Key +
                     StringUtilities.GetPadding(20 - this.TransactionType.Key.Length) +
                     this.TransactionType.Value,
                     this.ReceiptWidth));
            // Worked example: the key is the Date and Time resource strings joined by "/", padded
            // to 20 columns, followed by either the converted gateway time or the local yyyy-MM-dd
            // HH:mm:ss time.
            if (!string.IsNullOrEmpty(this.TransactionDateTime.Value.Trim()))
            {
                receipt.AppendLine(
                    StringUtilities.Wrap(
                         this.TransactionDateTime.Key +
                         StringUtilities.GetPadding(20 - this.TransactionDateTime.Key.Length) +
                         this.TransactionDateTime.Value,
                         this.ReceiptWidth));
            }
            // A card type of "UNKNOWN" in any letter case is hidden, the same way an empty card
            // type is.
            if (_cardType.Value.ToUpper() != "UNKNOWN" && !string.IsNullOrEmpty(_cardType.Value.Trim()))
            {
                receipt.AppendLine(
                    StringUtilities.Wrap(
                         this._cardType.Key +
                         StringUtilities.GetPadding(20 - this._cardType.Key.Length) +
                         this._cardType.Value,
                         this.ReceiptWidth));
            }
            // The card number line uses the masked number or the ACCOUNT fallback chosen in
            // GetBody, and is hidden only when both are blank.
            if (!string.IsNullOrEmpty(this.CardNumber.Value.Trim()))
            {
                receipt.AppendLine(
                    StringUtilities.Wrap(
                         this.CardNumber.Key +
                         StringUtilities.GetPadding(20 - this.CardNumber.Key.Length) +
                         this.CardNumber.Value,
                         this.ReceiptWidth));
            }
            // The entry-method line has no emptiness check. It prints even for a payment with no
            // card data, using the base default of CardSwipeIndicator.
            receipt.AppendLine(
                StringUtilities.Wrap(
                     this.CardSwipeIndicator.Key +
                     StringUtilities.GetPadding(20 - this.CardSwipeIndicator.Key.Length) +
                     this.CardSwipeIndicator.Value,
                     this.ReceiptWidth));
            // GetBody sets AppovalCode only when RESULT is "0", so this line appears only on
            // approved receipts with a non-empty approval code.
            if (!string.IsNullOrEmpty(this.AppovalCode.Value))
            {
                receipt.AppendLine(
                    StringUtilities.Wrap(
                         this.AppovalCode.Key +
                         StringUtilities.GetPadding(20 - this.AppovalCode.Key.Length) +
                         this.AppovalCode.Value,
                         this.ReceiptWidth));
            }
            // The sequence number prints as "001001", then the POS sequence number left-padded
            // with zeros to 3 digits, then "0". For example, 7 prints as 0010010070. PadLeft does
            // not cut longer values, so 1234 prints as 00100112340.
            if (!string.IsNullOrEmpty(_sequenceNumber.Value.Trim()))
            {
                receipt.AppendLine(
                    StringUtilities.Wrap(
                        _sequenceNumber.Key +
                        StringUtilities.GetPadding(20 - _sequenceNumber.Key.Length) +
                        "001001" + _sequenceNumber.Value.PadLeft(3, '0') + "0",
                        this.ReceiptWidth));
            }
            // The account line appears only when GetBody matched Checking, Savings or Default for
            // the bank account type.
            if (!string.IsNullOrEmpty(_accountSelection.Value.Trim()))
            {
                receipt.AppendLine(
                    StringUtilities.Wrap(
                        _accountSelection.Key +
                        StringUtilities.GetPadding(20 - _accountSelection.Key.Length) +
                        _accountSelection.Value,
                        this.ReceiptWidth));
            }
            // The AID, ATC, AC, TVR, TSI and response-code summary lines are each printed only
            // when the value set in GetBody is non-blank after Trim.
            if (!string.IsNullOrEmpty(_applicationIdentifier.Value.Trim()))
            {
                receipt.AppendLine(
                    StringUtilities.Wrap(
                        _applicationIdentifier.Key +
                        StringUtilities.GetPadding(20 - _applicationIdentifier.Key.Length) +
                        _applicationIdentifier.Value,
                        this.ReceiptWidth));
            }
            if (!string.IsNullOrEmpty(_applicationTransactionCounter.Value.Trim()))
            {
                receipt.AppendLine(
                    StringUtilities.Wrap(
                        _applicationTransactionCounter.Key +
                        StringUtilities.GetPadding(20 - _applicationTransactionCounter.Key.Length) +
                        _applicationTransactionCounter.Value,
                        this.ReceiptWidth));
            }
            if (!string.IsNullOrEmpty(_applicationCryptogram.Value.Trim()))
            {
                receipt.AppendLine(
                    StringUtilities.Wrap(
                        _applicationCryptogram.Key +
                        StringUtilities.GetPadding(20 - _applicationCryptogram.Key.Length) +
                        _applicationCryptogram.Value,
                        this.ReceiptWidth));
            }
            if (!string.IsNullOrEmpty(_terminalVerificationResults.Value.Trim()))
            {
                receipt.AppendLine(
                    StringUtilities.Wrap(
                        _terminalVerificationResults.Key +
                        StringUtilities.GetPadding(20 - _terminalVerificationResults.Key.Length) +
                        _terminalVerificationResults.Value,
                        this.ReceiptWidth));
            }
            if (!string.IsNullOrEmpty(_transactionStatusInformation.Value.Trim()))
            {
                receipt.AppendLine(
                    StringUtilities.Wrap(
                        _transactionStatusInformation.Key +
                        StringUtilities.GetPadding(20 - _transactionStatusInformation.Key.Length) +
                        _transactionStatusInformation.Value,
                        this.ReceiptWidth));
            }
            // The ResponseCode line is the printable issuer authentication data set in GetBody,
            // not the RESULT code.
            if (!string.IsNullOrEmpty(_issuerResponseCode.Value.Trim()))
            {
                receipt.AppendLine(
                    StringUtilities.Wrap(
                        _issuerResponseCode.Key +
                        StringUtilities.GetPadding(20 - _issuerResponseCode.Key.Length) +
                        _issuerResponseCode.Value,
                        this.ReceiptWidth));
            }
            // A blank line separates the detail lines from the line items and amounts.
            receipt.AppendLine();

            // spaceCount is the length of the longest formatted amount. Each amount is then
            // left-padded to that length, so all amounts line up on the right. For example,
            // "$5.00" and "$105.00" give spaceCount 7, so "$5.00" gets 2 spaces of padding.
            int spaceCount =
                (new[] 
                    { 
                        (string.IsNullOrEmpty(this.SubTotal.Value) ? 0 : this.SubTotal.Value.Length),
                        (string.IsNullOrEmpty(this.Tip.Value) ? 0 : this.Tip.Value.Length),
                        (string.IsNullOrEmpty(this.CashBack.Value) ? 0 : this.CashBack.Value.Length),
                        (string.IsNullOrEmpty(this.TotalAmount.Value) ? 0 : this.TotalAmount.Value.Length)
                    }).Max();

            // Line items are appended verbatim, so any line breaks or layout inside
            // RECEIPTLINEITEMS are kept, and long lines are not wrapped.
            if (!string.IsNullOrEmpty(this.ReceiptLineItem.Value.Trim()))
            {
                receipt.AppendLine(this.ReceiptLineItem.Value);
            }

            // Format layout: key, padding to 20 columns, currency indicator, one space, then the
            // value left-padded to spaceCount. For example, with key "Amount" (6 characters), 14
            // spaces follow the key.
            if (!string.IsNullOrEmpty(this.SubTotal.Value))
            {
                receipt.AppendLine(
                     StringUtilities.Wrap(
                    String.Format(
                        "{0}{1}{2} {3}",
                        this.SubTotal.Key,
                        StringUtilities.GetPadding(20 - this.SubTotal.Key.Length),
                        this.CurrencyIndicator,
                        StringUtilities.GetPadding(spaceCount - this.SubTotal.Value.Length) +
                        this.SubTotal.Value), this.ReceiptWidth));
            }

            // The tip line uses the same layout as the subtotal, so its amount lines up on the
            // right with the other amounts.
            if (!string.IsNullOrEmpty(this.Tip.Value))
            {
                receipt.AppendLine(StringUtilities.Wrap(
                    String.Format(
                        "{0}{1}{2} {3}",
                        this.Tip.Key,
                        StringUtilities.GetPadding(20 - this.Tip.Key.Length),
                        this.CurrencyIndicator,
                        StringUtilities.GetPadding(spaceCount - this.Tip.Value.Length) +
                        this.Tip.Value), this.ReceiptWidth));
            }

            // The cashback line follows the same layout and is printed only when GetBody stored a
            // positive cashback amount.
            if (!string.IsNullOrEmpty(this.CashBack.Value))
            {
                receipt.AppendLine(StringUtilities.Wrap(
                    String.Format(
                        "{0}{1}{2} {3}",
                        this.CashBack.Key,
                        StringUtilities.GetPadding(20 - this.CashBack.Key.Length),
                        this.CurrencyIndicator,
                        StringUtilities.GetPadding(spaceCount - this.CashBack.Value.Length) +
                        this.CashBack.Value), this.ReceiptWidth));
            }

            // On the total line the currency indicator and its trailing space are left out when
            // the indicator is empty. The subtotal, tip and cashback lines always print the
            // indicator followed by a space. With an empty indicator, the total therefore sits one
            // column further left than the other amounts.
            receipt.AppendLine(
                StringUtilities.Wrap(
                     this.TotalAmount.Key +
                     StringUtilities.GetPadding(20 - this.TotalAmount.Key.Length) +
                     (string.IsNullOrEmpty(this.CurrencyIndicator)
                        ? String.Format("")
                        : String.Format("{0} ", this.CurrencyIndicator)) +
                     StringUtilities.GetPadding(spaceCount - this.TotalAmount.Value.Length) +
                     this.TotalAmount.Value, this.ReceiptWidth));
            // A blank line separates the amounts from the application name and response text.
            receipt.AppendLine();
            // An application name of "UNKNOWN" in any letter case is hidden.
            if (_applicationPreferredNameOrLabel.ToUpper() != "UNKNOWN" && !string.IsNullOrEmpty(_applicationPreferredNameOrLabel.Trim()))
            {
                receipt.AppendLine(StringUtilities.Center(
                    String.Format("{0}", _applicationPreferredNameOrLabel).Trim(),
                    this.ReceiptWidth));
            }
            receipt.AppendLine();
            // The response text is upper-cased and centred. It has no emptiness check, so a blank
            // line is printed when ResponseDescription is empty.
            receipt.AppendLine(StringUtilities.Center(
                String.Format("{0}", this.ResponseDescription.Value.ToUpper()),
                this.ReceiptWidth));
            receipt.AppendLine();
            // Trim is called on AuthorizationAgreement directly, so this check relies on the base
            // class giving it a non-null default when GetFooter did not set it.
            if (!string.IsNullOrEmpty(this.AuthorizationAgreement.Trim()))
            {
                receipt.AppendLine(
                    StringUtilities.Center(this.AuthorizationAgreement, this.ReceiptWidth));
            }
            if (!string.IsNullOrEmpty(this.ReceiptPolicy))
            {
                receipt.AppendLine(
                    StringUtilities.Center(this.ReceiptPolicy, this.ReceiptWidth));
            }

            // The chip diagnostic block prints only when the result code is not "0" and the card
            // was read by chip or contactless. Only those two entry methods set
            // _printEmvOfflineData, so swiped and manual payments never show this block, even when
            // they are declined.
            if (_responseCode.Value != "0" && _printEmvOfflineData)
            {
                // A blank line and a centred, translated heading come before the diagnostic tag
                // lines.
                receipt.AppendLine();
                receipt.AppendLine(StringUtilities.Center(this.ResourceManager.GetString("EmvOfflineData"), this.ReceiptWidth));
                // The order of these lines sets the printed order of the diagnostic tags, which
                // differs from the order in which GetFooter reads them. _tag50 is read in
                // GetFooter but is not listed here.
                receipt.AppendLine(RenderEmvReceiptItem(this._tag82));
                receipt.AppendLine(RenderEmvReceiptItem(this._tag95));
                receipt.AppendLine(RenderEmvReceiptItem(this._tag5F34));
                receipt.AppendLine(RenderEmvReceiptItem(this._tag9F03));
                receipt.AppendLine(RenderEmvReceiptItem(this._tag9F1A));
                receipt.AppendLine(RenderEmvReceiptItem(this._tag9F26));
                receipt.AppendLine(RenderEmvReceiptItem(this._tag9F27));
                receipt.AppendLine(RenderEmvReceiptItem(this._tag9F34));
                receipt.AppendLine(RenderEmvReceiptItem(this._tag9F36));
                receipt.AppendLine(RenderEmvReceiptItem(this._tag9F37));
                receipt.AppendLine(RenderEmvReceiptItem(this._tag9F10));
                // The three TAC lines use the terminal's configured action codes. The 9F0D, 9F0E
                // and 9F0F lines below use the values the card returned, so both sets can appear
                // together.
                receipt.AppendLine(RenderEmvReceiptItem(this._tacDefault));
                receipt.AppendLine(RenderEmvReceiptItem(this._tacDenial));
                receipt.AppendLine(RenderEmvReceiptItem(this._tacOnline));
                receipt.AppendLine(RenderEmvReceiptItem(this._tag9F0D));
                receipt.AppendLine(RenderEmvReceiptItem(this._tag9F0E));
                receipt.AppendLine(RenderEmvReceiptItem(this._tag9F0F));
                receipt.AppendLine(RenderEmvReceiptItem(this._tag9C));
            }

            // Footers come last, after the diagnostic block, so on declined chip receipts they
            // follow the tag dump.
            if (!string.IsNullOrEmpty(this.Footer1))
            {
                receipt.AppendLine(StringUtilities.Center(this.Footer1, this.ReceiptWidth));
            }

            if (!string.IsNullOrEmpty(this.Footer2))
            {
                receipt.AppendLine(StringUtilities.Center(this.Footer2, this.ReceiptWidth));
            }

            // The finished text is stored in ReceiptText, and the method returns null like the Get
            // methods.
            ReceiptText = receipt.ToString();
            return null;
        }

        /// <summary>
        /// Formats one diagnostic tag as a 20-column label followed by its value. An empty value
        /// gives an empty string, so a tag that was never read still adds a blank line in
        /// RenderReceipt, because AppendLine is called for every tag. Each continuation line is
        /// indented 20 spaces so values stay in the value column.
        /// </summary>
        private string RenderEmvReceiptItem(KeyValuePair<string, string> tag)
        {
            // The value is compared with string.Empty, not IsNullOrEmpty, so this relies on the
            // fields starting as empty strings rather than null.
            if (tag.Value != string.Empty)
            {
                // The value is trimmed but the key is not. For example, "Tag 95:" has 7
                // characters, so 13 spaces of padding follow it and the value starts in column 21.
                string printLine = tag.Key +
                                   StringUtilities.GetPadding(20 - tag.Key.Length) +
                                   tag.Value.Trim();
                // A line that fits within ReceiptWidth is returned as it is, with no further
                // wrapping.
                if (printLine.Length <= this.ReceiptWidth)
                {
                    return printLine;
                }

                // Worked example with ReceiptWidth 40 and a 70-character line: the first 40
                // characters are kept, and the remaining 30 get a 20-space indent to make a
                // 50-character line. That line is still too long, so its first 40 characters are
                // printed and the last 10 get another 20-space indent, making a 30-character final
                // line.
                string temp = printLine.Substring(0, this.ReceiptWidth);
                // Each pass removes ReceiptWidth characters and adds 20, so the loop only ends
                // when ReceiptWidth is greater than 20. A smaller width would make every pass
                // longer than the one before.
                while (printLine.Length > this.ReceiptWidth)
                {
                    // The loop keeps cutting off the first ReceiptWidth characters of what is left
                    // and indents the rest by 20 spaces.
                    printLine = StringUtilities.GetPadding(20) + printLine.Substring(this.ReceiptWidth);
                    temp = temp + Environment.NewLine +
                           (printLine.Length <= this.ReceiptWidth ? printLine : printLine.Substring(0, this.ReceiptWidth));
                }
                // The assembled lines are passed through StringUtilities.Wrap one more time with
                // the same width before being returned.
                return StringUtilities.Wrap(temp, this.ReceiptWidth);
            }

            // A tag with an empty value gives an empty string, which RenderReceipt still appends
            // as a blank line.
            return string.Empty;
        }
        #endregion

        #region Properties

        private KeyValuePair<string, string> _amount = new KeyValuePair<string, string>(string.Empty, string.Empty);
        /// <summary>
        /// Each pair holds a printed label and its value. GetBody fills the summary pairs, and
        /// GetFooter fills the "Tag xx:" and TAC pairs.
        /// </summary>
        private KeyValuePair<string, string> _applicationIdentifier = new KeyValuePair<string, string>(string.Empty, string.Empty);
        /// <summary>
        /// This is a plain string rather than a pair. RenderReceipt centres it without a label and
        /// hides it when blank or "UNKNOWN".
        /// </summary>
        private string _applicationPreferredNameOrLabel = string.Empty;
        private KeyValuePair<string, string> _cardType = new KeyValuePair<string, string>(string.Empty, string.Empty);
        private KeyValuePair<string, string> _bankResponseCode = new KeyValuePair<string, string>(string.Empty, string.Empty);
        private KeyValuePair<string, string> _isoResponseCode = new KeyValuePair<string, string>(string.Empty, string.Empty);
        private KeyValuePair<string, string> _issuerResponseCode = new KeyValuePair<string, string>(string.Empty, string.Empty);
        /// <summary>
        /// Holds the RESULT value from the results argument. Its Value decides, together with
        /// _printEmvOfflineData, whether the diagnostic block is printed.
        /// </summary>
        private KeyValuePair<string, string> _responseCode = new KeyValuePair<string, string>(string.Empty, string.Empty);
        /// <summary>
        /// The raw POS sequence number. The fixed prefix and suffix are added only at print time.
        /// </summary>
        private KeyValuePair<string, string> _sequenceNumber = new KeyValuePair<string, string>(string.Empty, string.Empty);
        private KeyValuePair<string, string> _accountSelection = new KeyValuePair<string, string>(string.Empty, string.Empty);
        /// <summary>
        /// The terminal's own action codes, taken from card data properties. Their keys become
        /// "TAC:", "TACd:" and "TACo:" when a value is present.
        /// </summary>
        private KeyValuePair<string, string> _tacDefault = new KeyValuePair<string, string>(string.Empty, string.Empty);
        private KeyValuePair<string, string> _tacDenial = new KeyValuePair<string, string>(string.Empty, string.Empty);
        private KeyValuePair<string, string> _tacOnline = new KeyValuePair<string, string>(string.Empty, string.Empty);
        /// <summary>
        /// Fields named after EMV tags hold "Tag xx:" label/value pairs filled by GetFooter for the
        /// diagnostic block.
        /// </summary>
        private KeyValuePair<string, string> _tag50 = new KeyValuePair<string, string>(string.Empty, string.Empty);
        private KeyValuePair<string, string> _tag5F34 = new KeyValuePair<string, string>(string.Empty, string.Empty);
        private KeyValuePair<string, string> _tag82 = new KeyValuePair<string, string>(string.Empty, string.Empty);
        private KeyValuePair<string, string> _tag8A = new KeyValuePair<string, string>(string.Empty, string.Empty);
        private KeyValuePair<string, string> _tag95 = new KeyValuePair<string, string>(string.Empty, string.Empty);
        private KeyValuePair<string, string> _tag9C = new KeyValuePair<string, string>(string.Empty, string.Empty);
        private KeyValuePair<string, string> _tag9F03 = new KeyValuePair<string, string>(string.Empty, string.Empty);
        private KeyValuePair<string, string> _tag9F0D = new KeyValuePair<string, string>(string.Empty, string.Empty);
        private KeyValuePair<string, string> _tag9F0E = new KeyValuePair<string, string>(string.Empty, string.Empty);
        private KeyValuePair<string, string> _tag9F0F = new KeyValuePair<string, string>(string.Empty, string.Empty);
        private KeyValuePair<string, string> _tag9F10 = new KeyValuePair<string, string>(string.Empty, string.Empty);
        private KeyValuePair<string, string> _tag9F1A = new KeyValuePair<string, string>(string.Empty, string.Empty);
        private KeyValuePair<string, string> _tag9F26 = new KeyValuePair<string, string>(string.Empty, string.Empty);
        private KeyValuePair<string, string> _tag9F27 = new KeyValuePair<string, string>(string.Empty, string.Empty);
        private KeyValuePair<string, string> _tag9F34 = new KeyValuePair<string, string>(string.Empty, string.Empty);
        private KeyValuePair<string, string> _tag9F36 = new KeyValuePair<string, string>(string.Empty, string.Empty);
        private KeyValuePair<string, string> _tag9F37 = new KeyValuePair<string, string>(string.Empty, string.Empty);
        private KeyValuePair<string, string> _terminalVerificationResults = new KeyValuePair<string, string>(string.Empty, string.Empty);
        private KeyValuePair<string, string> _transactionStatusInformation = new KeyValuePair<string, string>(string.Empty, string.Empty);
        private KeyValuePair<string, string> _applicationTransactionCounter = new KeyValuePair<string, string>(string.Empty, string.Empty);
        private KeyValuePair<string, string> _applicationCryptogram = new KeyValuePair<string, string>(string.Empty, string.Empty);
        /// <summary>
        /// Starts as false. Only the chip and proximity cases in GetBody set it to true, and no
        /// code in this class sets it back to false.
        /// </summary>
        private bool _printEmvOfflineData;
        #endregion	
    }
}
