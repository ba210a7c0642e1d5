/*
 * Builds a fixed-width plain-text payment receipt from the shared LibraryManager.Parameters
 * request values and LibraryManager.Results response values. GetReceipt runs the steps in order:
 * SetLanguageResource picks the culture and loads localized labels, GetHeader, GetBody and
 * GetFooter copy and format data into the public fields, and RenderReceipt turns those fields into
 * text kept in ReceiptText. The Get steps read labels through the ResourceManager, so it must be
 * loaded first. The language switch changes the current thread's cultures, which also govern
 * amount formatting, and GetReceipt switches back to English afterwards. The Get and render
 * methods return null, and their output lives in the fields.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Resources;
using System.Text;
using System.Threading;

namespace VelraLio.XpressLink2.Helper
{
    /// <summary>
    /// Holds one receipt's content in public fields. Several fields are only overwritten when their
    /// source key or result is present, so reusing an instance can carry values over from a
    /// previous receipt.
    /// </summary>
    class Receipt
    {
        #region Receipt properties

        #region Header

        public string MerchantName = String.Empty;
        public string MerchantAddress = String.Empty;
        public string MerchantPhoneNumber = String.Empty;

        public string Header1 = String.Empty;
        public string Header2 = String.Empty;

        #endregion

        #region Body

        /// <summary>
        /// Body fields pair a printed label (Key) with its data (Value); both start empty, and
        /// RenderReceipt skips most pairs whose Value is blank.
        /// </summary>
        public KeyValuePair<string, string> MerchantId = new KeyValuePair<string, string>(String.Empty, String.Empty);
        public KeyValuePair<string, string> ReceiptLineItem = new KeyValuePair<string, string>(String.Empty, String.Empty);
        public KeyValuePair<string, string> BatchNumber = new KeyValuePair<string, string>(String.Empty, String.Empty);
        public KeyValuePair<string, string> TransactionId = new KeyValuePair<string, string>(String.Empty, String.Empty);
        public KeyValuePair<string, string> ReceiptNumber = new KeyValuePair<string, string>(String.Empty, String.Empty);
        public KeyValuePair<string, string> TerminalId = new KeyValuePair<string, string>(String.Empty, String.Empty);
        public KeyValuePair<string, string> EmployeeNumber = new KeyValuePair<string, string>(String.Empty, String.Empty);

        public KeyValuePair<string, string> TransactionType = new KeyValuePair<string, string>(String.Empty, String.Empty);
        public KeyValuePair<string, string> TransactionDateTime = new KeyValuePair<string, string>(String.Empty, String.Empty);
        public KeyValuePair<string, string> CardType = new KeyValuePair<string, string>(String.Empty, String.Empty);
        public KeyValuePair<string, string> CardHolderName = new KeyValuePair<string, string>(String.Empty, String.Empty);
        public KeyValuePair<string, string> CardNumber = new KeyValuePair<string, string>(String.Empty, String.Empty);
        public KeyValuePair<string, string> CardExpiryDate = new KeyValuePair<string, string>(String.Empty, String.Empty);
        public KeyValuePair<string, string> CardSwipeIndicator = new KeyValuePair<string, string>(String.Empty, String.Empty);
        public KeyValuePair<string, string> AppovalCode = new KeyValuePair<string, string>(String.Empty, String.Empty);
        /// <summary>
        /// Set from ReceiptUtilities in GetBody; RenderReceipt puts it and a space before the
        /// balance, tax and total amounts.
        /// </summary>
        public string CurrencyIndicator = String.Empty;
        public KeyValuePair<string, string> SubTotal = new KeyValuePair<string, string>(String.Empty, String.Empty);
        public KeyValuePair<string, string> Tip = new KeyValuePair<string, string>(String.Empty, String.Empty);
        public KeyValuePair<string, string> CashBack = new KeyValuePair<string, string>(String.Empty, String.Empty);
        public KeyValuePair<string, string> TotalAmount = new KeyValuePair<string, string>(String.Empty, String.Empty);
        public KeyValuePair<string, string> SalesTax = new KeyValuePair<string, string>(String.Empty, String.Empty);
        public KeyValuePair<string, string> CardBalace = new KeyValuePair<string, string>(String.Empty, String.Empty);
        public KeyValuePair<string, string> ResponseDescription = new KeyValuePair<string, string>(String.Empty, String.Empty);

        public KeyValuePair<string, string> PinVerified = new KeyValuePair<string, string>(String.Empty, String.Empty);
        public KeyValuePair<string, string> CardHolderSignature = new KeyValuePair<string, string>(String.Empty, String.Empty);

        /// <summary>
        /// Taken from the RECEIPTPRINTTIPLINE parameter in GetBody; when true, RenderReceipt prints
        /// a subtotal with blank tip and total lines to fill in by hand instead of the plain total.
        /// </summary>
        public bool ShowTipLine = false;
        public string Industry = String.Empty;
        public string IssueTo = String.Empty;
        #endregion
        public string Footer1 = String.Empty;
        public string Footer2 = String.Empty;
        public string Footer3 = String.Empty;
        public string ResultCode = String.Empty;
        public string AuthorizationAgreement = String.Empty;
        public string ReceiptPolicy = String.Empty;
        /// <summary>
        /// Column count passed to every Center and Wrap call when rendering, and to the centred
        /// signature line built in GetFooter.
        /// </summary>
        public int ReceiptWidth = 40;
        /// <summary>
        /// Replaced by GetReceipt before each render; SetLanguageResource matches it
        /// case-insensitively.
        /// </summary>
        public string Language = "English";
        /// <summary>
        /// Null until SetLanguageResource runs; every localized label in the Get steps and
        /// RenderReceipt is read through it.
        /// </summary>
        public ResourceManager ResourceManager;

        #endregion

        #region Multi Lingual Functions
        /// <summary>
        /// Loads the embedded Localization resources and maps Language to a culture: English gives
        /// en-US, French gives fr-CA, and any other value falls back to en-US. Both the UI culture,
        /// which ResourceManager.GetString uses by default, and the formatting culture of the
        /// current thread are replaced, so later number and date formatting on this thread follows
        /// the receipt language.
        /// </summary>
        public void SetLanguageResource()
        {
            ResourceManager = new ResourceManager("VelraLio.XpressLink2.Resources.Localization", Assembly.GetExecutingAssembly());
            Thread.CurrentThread.CurrentUICulture = Thread.CurrentThread.CurrentCulture;
            String _language ;

            switch (Language.ToUpper())
            {
                case "ENGLISH":
                    _language = "en-US";
                    break;
                case "FRENCH":
                    _language = "fr-CA";
                    break;
                default:                       
                    _language = "en-US";
                    break;
            }

            Thread.CurrentThread.CurrentUICulture = new CultureInfo(_language);
            Thread.CurrentThread.CurrentCulture = new CultureInfo(_language);
        }

        /// <summary>
        /// Runs the full pipeline and returns the rendered text. The order matters: the resources
        /// must exist before the Get steps read labels, and RenderReceipt reads what the Get steps
        /// stored.
        /// </summary>
        internal string GetReceipt()
        {
            Language = ReceiptUtilities.GetReceiptLanguage();
            SetLanguageResource();

            // Each step reads the shared static Parameters and Results, which are also passed in
            // as the arguments.
            GetHeader(LibraryManager.Parameters, LibraryManager.Results);
            GetBody(LibraryManager.Parameters, LibraryManager.Results);
            GetFooter(LibraryManager.Parameters, LibraryManager.Results);
            RenderReceipt();

            // Puts the thread back on en-US so code running after the receipt on this thread does
            // not keep the receipt's culture; when the language is English the culture is already
            // en-US.
            if (Language.ToUpper() != "ENGLISH")
            {
                Language = "English";
                SetLanguageResource();
            }

            // Filled by RenderReceipt; the return value of RenderReceipt itself is always null.
            return ReceiptText;
        }

        /// <summary>
        /// Writes the header, the body pairs and the footer into ReceiptText and returns null. Each
        /// pair is printed as its label padded to 20 columns followed by the value, then wrapped to
        /// ReceiptWidth: a 7-character label gets 13 spaces, so every value starts in column 21.
        /// Most pairs with a blank Value are skipped, but the merchant ID and date/time lines
        /// always print.
        /// </summary>
        internal virtual string RenderReceipt()
        {
            StringBuilder sb = new StringBuilder();
            if (!string.IsNullOrEmpty(MerchantName))
                sb.AppendLine(Common.Utilities.Utilities.StringUtilities.Center(MerchantName, ReceiptWidth));

            if (!string.IsNullOrEmpty(MerchantAddress))
                sb.AppendLine(Common.Utilities.Utilities.StringUtilities.Center(MerchantAddress, ReceiptWidth));

            if (!string.IsNullOrEmpty(MerchantPhoneNumber))
                sb.AppendLine(Common.Utilities.Utilities.StringUtilities.Center(MerchantPhoneNumber, ReceiptWidth));

            // Blank line between the merchant block and the body.
            sb.AppendLine();
            // Printed even when no merchant ID was set, in which case the line holds only padding.
            sb.AppendLine(Common.Utilities.Utilities.StringUtilities.Wrap(MerchantId.Key + Common.Utilities.Utilities.StringUtilities.GetPadding(20 - MerchantId.Key.Length) + MerchantId.Value, ReceiptWidth));

            if (!string.IsNullOrEmpty(BatchNumber.Value.Trim()))
                sb.AppendLine(Common.Utilities.Utilities.StringUtilities.Wrap(BatchNumber.Key + Common.Utilities.Utilities.StringUtilities.GetPadding(20 - BatchNumber.Key.Length) + BatchNumber.Value, ReceiptWidth));

            if (!string.IsNullOrEmpty(TransactionId.Value.Trim()))
                sb.AppendLine((Common.Utilities.Utilities.StringUtilities.Wrap(TransactionId.Key + Common.Utilities.Utilities.StringUtilities.GetPadding(20 - TransactionId.Key.Length) + TransactionId.Value, ReceiptWidth)));

            if (!string.IsNullOrEmpty(ReceiptNumber.Value.Trim()))
                sb.AppendLine(Common.Utilities.Utilities.StringUtilities.Wrap(ReceiptNumber.Key + Common.Utilities.Utilities.StringUtilities.GetPadding(20 - ReceiptNumber.Key.Length) + ReceiptNumber.Value, ReceiptWidth));

            if (!string.IsNullOrEmpty(TransactionType.Value.Trim()))
                sb.AppendLine(Common.Utilities.Utilities.StringUtilities.Wrap(TransactionType.Key + Common.Utilities.Utilities.StringUtilities.GetPadding(20 - TransactionType.Key.Length) + TransactionType.Value, ReceiptWidth));

            if (!string.IsNullOrEmpty(EmployeeNumber.Value.Trim()))
                sb.AppendLine(Common.Utilities.Utilities.StringUtilities.Wrap(EmployeeNumber.Key + Common.Utilities.Utilities.StringUtilities.GetPadding(20 - EmployeeNumber.Key.Length) + EmployeeNumber.Value, ReceiptWidth));

            sb.AppendLine(Common.Utilities.Utilities.StringUtilities.Wrap(TransactionDateTime.Key + Common.Utilities.Utilities.StringUtilities.GetPadding(20 - TransactionDateTime.Key.Length) + TransactionDateTime.Value, ReceiptWidth));

            // A card type of UNKNOWN, in any letter case, is suppressed like a blank one.
            if (CardType.Value.ToUpper() != "UNKNOWN" && !string.IsNullOrEmpty(CardType.Value.Trim()))
                sb.AppendLine(Common.Utilities.Utilities.StringUtilities.Wrap(CardType.Key + Common.Utilities.Utilities.StringUtilities.GetPadding(20 - CardType.Key.Length) + CardType.Value, ReceiptWidth));

            if (!string.IsNullOrEmpty(CardNumber.Value.Trim()))
                sb.AppendLine(Common.Utilities.Utilities.StringUtilities.Wrap(CardNumber.Key + Common.Utilities.Utilities.StringUtilities.GetPadding(20 - CardNumber.Key.Length) + CardNumber.Value, ReceiptWidth));

            if (!string.IsNullOrEmpty(CardSwipeIndicator.Value.Trim()))
                sb.AppendLine(Common.Utilities.Utilities.StringUtilities.Wrap(CardSwipeIndicator.Key + Common.Utilities.Utilities.StringUtilities.GetPadding(20 - CardSwipeIndicator.Key.Length) + CardSwipeIndicator.Value, ReceiptWidth));

            // Checked without trimming, so a whitespace-only approval code still prints; GetBody
            // only sets this pair when the result code is "0".
            if (!string.IsNullOrEmpty(AppovalCode.Value))
                sb.AppendLine(Common.Utilities.Utilities.StringUtilities.Wrap(AppovalCode.Key + Common.Utilities.Utilities.StringUtilities.GetPadding(20 - AppovalCode.Key.Length) + AppovalCode.Value, ReceiptWidth));

            // Amount lines insert the currency indicator and a space between the padding and the
            // already formatted value.
            if (!string.IsNullOrEmpty(CardBalace.Value.Trim()))
                sb.AppendLine(Common.Utilities.Utilities.StringUtilities.Wrap(CardBalace.Key + Common.Utilities.Utilities.StringUtilities.GetPadding(20 - CardBalace.Key.Length) + CurrencyIndicator + " " + CardBalace.Value, ReceiptWidth));

            if (!string.IsNullOrEmpty(SalesTax.Value.Trim()))
                sb.AppendLine(Common.Utilities.Utilities.StringUtilities.Wrap(SalesTax.Key + Common.Utilities.Utilities.StringUtilities.GetPadding(20 - SalesTax.Key.Length) + CurrencyIndicator + " " + SalesTax.Value, ReceiptWidth));

            // The tip layout prints the known total as the subtotal and leaves underscores for the
            // tip and final total; the subtotal and tip labels come straight from the resources
            // rather than from the pairs.
            if (ShowTipLine)
            {
                sb.AppendLine(Common.Utilities.Utilities.StringUtilities.Wrap(ResourceManager.GetString("Subtotal") + Common.Utilities.Utilities.StringUtilities.GetPadding(20 - ResourceManager.GetString("Subtotal").Length) + CurrencyIndicator + " " + TotalAmount.Value, ReceiptWidth));
                sb.AppendLine();
                sb.AppendLine(Common.Utilities.Utilities.StringUtilities.Wrap(ResourceManager.GetString("Tip") + Common.Utilities.Utilities.StringUtilities.GetPadding(20 - ResourceManager.GetString("Tip").Length) + "__________", ReceiptWidth));
                sb.AppendLine();
                sb.AppendLine(Common.Utilities.Utilities.StringUtilities.Wrap(TotalAmount.Key + Common.Utilities.Utilities.StringUtilities.GetPadding(20 - TotalAmount.Key.Length) + "__________", ReceiptWidth));
            }
            else if (!string.IsNullOrEmpty(TotalAmount.Value.Trim()))
            {
                sb.AppendLine();
                sb.AppendLine(Common.Utilities.Utilities.StringUtilities.Wrap(TotalAmount.Key + Common.Utilities.Utilities.StringUtilities.GetPadding(20 - TotalAmount.Key.Length) + CurrencyIndicator + " " + TotalAmount.Value, ReceiptWidth));
            }

            sb.AppendLine();
            // The approved, cancelled or declined wording is always printed, centred and without
            // its label.
            sb.AppendLine(Common.Utilities.Utilities.StringUtilities.Center(ResponseDescription.Value, ReceiptWidth));
            sb.AppendLine();

            // The signature Value already holds the centred underline, a newline and the
            // cardholder label; GetFooter sets it on approval only.
            if (!string.IsNullOrEmpty(CardHolderSignature.Value.Trim()))
            {
                sb.AppendLine(Common.Utilities.Utilities.StringUtilities.Center(CardHolderSignature.Key + CardHolderSignature.Value, ReceiptWidth));
            }

            // Appended as is, because GetFooter already wrapped it to ReceiptWidth.
            if (!string.IsNullOrEmpty(AuthorizationAgreement.Trim()))
                sb.AppendLine(AuthorizationAgreement);

            if (!string.IsNullOrEmpty(ReceiptPolicy.Trim()))
                sb.AppendLine(Common.Utilities.Utilities.StringUtilities.Center(ReceiptPolicy, ReceiptWidth));

            // The result is published through the property, not through the return value.
            ReceiptText = sb.ToString();
            return null;
        }

        /// <summary>
        /// Copies merchant details and the batch, transaction, clerk, invoice, merchant ID and
        /// transaction-type pairs into the fields, returning null. Presence is tested on
        /// LibraryManager.Parameters but values are read from input, so the two must be the same
        /// dictionary, as GetReceipt passes them.
        /// </summary>
        internal virtual string GetHeader(Dictionary<string, string> input, XpressLinkResults results)
        {
            Header1 = String.Empty;
            Header2 = String.Empty;

            if (LibraryManager.Parameters.ContainsKey("RECEIPTSTORENAME"))
            {
                MerchantName = input["RECEIPTSTORENAME"];
            }
            if (LibraryManager.Parameters.ContainsKey("XWEBINDUSTRY"))
            {
                Industry = input["XWEBINDUSTRY"];
            }
            if (LibraryManager.Parameters.ContainsKey("RECEIPTADDRESS"))
            {
                MerchantAddress = input["RECEIPTADDRESS"];
            }
            if (LibraryManager.Parameters.ContainsKey("RECEIPTPHONE"))
            {
                MerchantPhoneNumber = input["RECEIPTPHONE"];
            }

            // Batch and transaction ID are always overwritten from the results; the transaction ID
            // label is a fixed English string, not a resource.
            BatchNumber = new KeyValuePair<string, string>(ResourceManager.GetString("BatchNumber"), LibraryManager.Results.GetResult("BATCHNO").ToString());
            TransactionId = new KeyValuePair<string, string>("Trans ID", LibraryManager.Results.GetResult("TRANSACTIONID").ToString());

            if (input.ContainsKey("CLERK"))
            {
                EmployeeNumber = new KeyValuePair<string, string>(ResourceManager.GetString("Employee"), input["CLERK"]);
            }
            if (LibraryManager.Parameters.ContainsKey("INVOICENO"))
            {
                ReceiptNumber = new KeyValuePair<string, string>(ResourceManager.GetString("ReceiptNumber"), input["INVOICENO"]);
            }

            // Without TRANSACTIONTYPE, both the merchant ID and transaction type keep their
            // previous values, empty on a new instance.
            if (LibraryManager.Parameters.ContainsKey("TRANSACTIONTYPE"))
            {
                MerchantId = new KeyValuePair<string, string>(ResourceManager.GetString("MerchantId"), ReceiptUtilities.GetMerchantId(input["TRANSACTIONTYPE"]));

                // Matched case-insensitively: for example DebitReturnVoid becomes DEBITRETURNVOID
                // and maps to the PurchaseVoid text, while any unlisted type is printed exactly as
                // given.
                switch (input["TRANSACTIONTYPE"].ToUpper())
                {
                    case "CREDITAUTH":
                        TransactionType = new KeyValuePair<string, string>("Trans Type", ResourceManager.GetString("PurchasePreAuthorized"));
                        break;

                    case "CREDITSALE":
                    case "DEBITSALE":
                        TransactionType = new KeyValuePair<string, string>("Trans Type", ResourceManager.GetString("Purchase"));
                        break;

                    case "CREDITVOID":
                    case "DEBITSALEVOID":
                    case "DEBITRETURNVOID":
                        TransactionType = new KeyValuePair<string, string>("Trans Type", ResourceManager.GetString("PurchaseVoid"));
                        break;

                    case "CREDITRETURN":
                    case "DEBITRETURN":
                        TransactionType = new KeyValuePair<string, string>("Trans Type", ResourceManager.GetString("PurchaseReturn"));
                        break;

                    case "CREDITONLINECAPTURE":
                        TransactionType = new KeyValuePair<string, string>("Trans Type", ResourceManager.GetString("PreAuthCompletion"));
                        break;

                    case "CREDITOFFLINECAPTURE":
                        TransactionType = new KeyValuePair<string, string>("Trans Type", ResourceManager.GetString("Force"));
                        break;

                    case "CREDITUPDATE":
                        TransactionType = new KeyValuePair<string, string>("Trans Type", ResourceManager.GetString("Update"));
                        break;

                    default:
                        TransactionType = new KeyValuePair<string, string>("Trans Type", input["TRANSACTIONTYPE"]);
                        break;
                }
            }

            return null;
        }

        /// <summary>
        /// Fills the card, amount, result, date and balance pairs from the results, falling back to
        /// the ACCOUNT result for the card number and to the AMOUNT parameter for the total, and
        /// returns null.
        /// </summary>
        internal virtual string GetBody(Dictionary<string, string> input, XpressLinkResults results)
        {
            var cardData = LibraryManager.Results.ResultsCardData;

            if (cardData != null)
            {
                // The entry method's enum name is compared in upper case; a name not listed leaves
                // the entry-method pair unchanged, so on a new instance it stays empty and is not
                // printed.
                switch (cardData.CardEntryMethod.ToString().ToUpper())
                {
                    case "SWIPED":
                        CardSwipeIndicator = new KeyValuePair<string, string>(ResourceManager.GetString("EntryMethod"), ResourceManager.GetString("Swiped"));
                        break;

                    case "MANUALLYENTERED":
                        CardSwipeIndicator = new KeyValuePair<string, string>(ResourceManager.GetString("EntryMethod"), ResourceManager.GetString("Manual"));
                        break;

                    case "PROXIMITYREADER":
                        CardSwipeIndicator = new KeyValuePair<string, string>(ResourceManager.GetString("EntryMethod"), ResourceManager.GetString("Proximity"));
                        break;

                    case "CHIPREADER":
                        CardSwipeIndicator = new KeyValuePair<string, string>(ResourceManager.GetString("EntryMethod"), ResourceManager.GetString("Chip"));
                        break;

                    case "FALLBACKSWIPED":
                        CardSwipeIndicator = new KeyValuePair<string, string>(ResourceManager.GetString("EntryMethod"), ResourceManager.GetString("SwipedFallback"));
                        break;

                    case "FALLBACKMANUALLYENTERED":
                        CardSwipeIndicator = new KeyValuePair<string, string>(ResourceManager.GetString("EntryMethod"), ResourceManager.GetString("ManualFallback"));
                        break;
                }

                CardType = new KeyValuePair<string, string>(ResourceManager.GetString("CardType"), cardData.CardType);

                CardNumber = new KeyValuePair<string, string>(ResourceManager.GetString("CardNumber"), cardData.MaskedCardData.ToString());
            }

            // Runs when there is no card data or its masked number is blank; the ACCOUNT result is
            // then shown as the card number.
            if (string.IsNullOrEmpty(CardNumber.Value.Trim()))
            {
                CardNumber = new KeyValuePair<string, string>(ResourceManager.GetString("CardNumber"), LibraryManager.Results.GetResult("ACCOUNT").ToString());
            }

            CurrencyIndicator = ReceiptUtilities.GetCurrencyCodeIndicator();

            // Payment Instrument
            decimal parseTrxTotal; // Put total transaction amount here
            // enGB holds the en-US culture and is used only to parse incoming amounts, while enUS
            // holds the thread's UI culture set by SetLanguageResource and is used to format them.
            // So "1234.50" parses to 1234.50 and prints as $1,234.50 under en-US, or with a comma
            // decimal separator under fr-CA.
            var enGB = CultureInfo.CreateSpecificCulture("en-US");
            CultureInfo enUS = Thread.CurrentThread.CurrentUICulture;

            // The approved amount wins over the requested AMOUNT parameter; if parsing fails,
            // TryParse leaves 0, so the receipt shows a zero amount rather than throwing.
            if (!string.IsNullOrEmpty(LibraryManager.Results.GetResult("APPROVEDAMOUNT").ToString()))
            {
                Decimal.TryParse(results.GetResult("APPROVEDAMOUNT").ToString(), NumberStyles.Currency, enGB, out parseTrxTotal);
                TotalAmount = new KeyValuePair<string, string>(ResourceManager.GetString("TotalAmount"), String.Format(enUS, "{0:C}", parseTrxTotal));
            }
            else if (input.ContainsKey("AMOUNT"))
            {
                Decimal.TryParse(input["AMOUNT"], NumberStyles.Currency, enGB, out parseTrxTotal);
                TotalAmount = new KeyValuePair<string, string>(ResourceManager.GetString("TotalAmount"), String.Format(enUS, "{0:C}", parseTrxTotal));
            }

            ShowTipLine = LibraryManager.GetBooleanParameterValue("RECEIPTPRINTTIPLINE");
            ResultCode = LibraryManager.Results.GetResult("RESULT").ToString();

            // Result "0" means approved and "3" cancelled; every other code, including an empty
            // one, gets the declined wording.
            switch (ResultCode)
            {
                case "0":
                    ResponseDescription = new KeyValuePair<string, string>(ResourceManager.GetString("ResponseDescription"), ResourceManager.GetString("ApprovedVerbiage"));
                    break;
                case "3":
                    ResponseDescription = new KeyValuePair<string, string>(ResourceManager.GetString("ResponseDescription"), ResourceManager.GetString("CancelledVerbiage"));
                    break;
                default:
                    ResponseDescription = new KeyValuePair<string, string>(ResourceManager.GetString("ResponseDescription"), ResourceManager.GetString("DeclinedVerbiage"));
                    break;
            }

            if (LibraryManager.Results.GetResult("RESULT").ToString() == "0")
            {
                AppovalCode = new KeyValuePair<string, string>(ResourceManager.GetString("Author"), LibraryManager.Results.GetResult("APPROVALCODE").ToString());
            }

            // The label is the Date resource, a slash, then the Time resource.
            String dateTime = String.Format("{0}/{1}", ResourceManager.GetString("Date"), ResourceManager.GetString("Time"));

            // Without a DATE_TIME result the local clock is used in year-month-day 24-hour form;
            // otherwise ReceiptUtilities converts the returned value.
            TransactionDateTime = string.IsNullOrEmpty(LibraryManager.Results.GetResult("DATE_TIME").ToString().Trim())
                                    ? new KeyValuePair<string, string>(dateTime, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"))
                                    : new KeyValuePair<string, string>(dateTime, ReceiptUtilities.ConvertXL2DateTimeToReceiptDateTime(LibraryManager.Results.GetResult("DATE_TIME").ToString()));

            decimal cardBalance, taxAmount;

            // Balance and tax labels are fixed English strings; the balance is set only when the
            // result dictionary holds CARDBALANCE.
            if (results.ResultsDictionary.ContainsKey("CARDBALANCE"))
            {
                Decimal.TryParse(results.GetResult("CARDBALANCE").ToString(), NumberStyles.Currency, enGB, out cardBalance);

                CardBalace = new KeyValuePair<string, string>("Card Balance", String.Format(enUS, "{0:C}", cardBalance));
            }

            if (LibraryManager.Parameters.ContainsKey("TAXAMOUNT"))
            {
                Decimal.TryParse(input["TAXAMOUNT"], NumberStyles.Currency, enGB, out taxAmount);
                SalesTax = new KeyValuePair<string, string>("Sales Tax", String.Format(enUS, "{0:C}", taxAmount));
            }
            else
            {
                // Explicitly blanked so a tax value left from an earlier receipt is not printed.
                SalesTax = new KeyValuePair<string, string>("Sales Tax", String.Empty);
            }

            if (LibraryManager.Parameters.ContainsKey("RECEIPTLINEITEMS"))
            {
                ReceiptLineItem = new KeyValuePair<string, string>("", input["RECEIPTLINEITEMS"]);
            }

            // The tip is formatted even when TIPAMOUNT is missing or unparsable, giving a zero
            // amount.
            decimal parsedTipAmount = new decimal();
            Decimal.TryParse(results.GetResult("TIPAMOUNT").ToString(), NumberStyles.Currency, enGB, out parsedTipAmount);
            Tip = new KeyValuePair<string, string>(ResourceManager.GetString("Tip"), String.Format(enUS, "{0:C}", parsedTipAmount));


            return null;
        }

        /// <summary>
        /// On an approved result ("0") builds the signature block and the wrapped authorization
        /// text; otherwise those fields keep their previous values, empty on a new instance. The
        /// receipt policy is copied when its parameter is present. Returns null.
        /// </summary>
        internal virtual string GetFooter(Dictionary<string, string> input, XpressLinkResults results)
        {
            var cardData = LibraryManager.Results.ResultsCardData;

            if (LibraryManager.Results.GetResult("RESULT").ToString() == "0")
            {
                // A 36-underscore signature line, centred within ReceiptWidth.
                string blankSign = Common.Utilities.Utilities.StringUtilities.Center("____________________________________", ReceiptWidth);
                string userSign = ResourceManager.GetString("CardholderSignature");

                // RenderReceipt prints Key and Value together, giving an X before the underline
                // and the localized cardholder label on the next line.
                CardHolderSignature = new KeyValuePair<string, string>("X", String.Format("{0}\n{1}", blankSign, userSign));

                AuthorizationAgreement = Common.Utilities.Utilities.StringUtilities.Wrap(ResourceManager.GetString("AuthorizationAgreement"), ReceiptWidth);
            }

            if (LibraryManager.Parameters.ContainsKey("RECEIPTPOLICY"))
            {
                ReceiptPolicy = input["RECEIPTPOLICY"];
            }

            return null;
        }

        /// <summary>
        /// Set by RenderReceipt or an override of it; GetReceipt returns this value.
        /// </summary>
        protected internal string ReceiptText { get; protected set; }

        #endregion
    }
}
