// Stands in for the XWeb payment gateway's transaction processing. It reads the GatewayRequest
// that Common.Utilities' EgwProcessor makes of VelraLio.Transactions' "/Field:value" requests (one element per
// field, Client_* fields left out) and answers with a GatewayResponse whose elements carry the
// names VelraLio.Transactions' XWebResponseFields gives them, as VelraLio.XpressLink2's handlers read them.
//
// What it does: a sale, auth, debit or EBT sale is approved (ResponseCode 000, a new 12-digit
// TransactionID, an approval code) when the card number passes the Luhn check and the amount is
// positive, and declined otherwise (001). Debit and EBT need a PIN block. Approved transactions are
// kept: capture, return, void, update and lookup must name one (TransactionID or OrderID); an
// unknown one is an error. Sales, captures and returns of a terminal go into its open batch, which
// inquiry sums and settlement closes. Aliases are kept for create, lookup, update and delete;
// checks are approved when the routing number passes the ABA checksum. Canadian requests
// (CountryCode 124) also get the result as OriginalResult and the ID as Debit_TransactionID. Fields
// it does not use are ignored. EMVCAKeyRetrieval hands out the EMV CA key file it was given
// (--cakeys), read anew for each request, with ResponseCode 29 as VelraLio.Hardware.PinPad's CaKeyUpdator reads it.
// Errors use 8xx codes: VelraLio.XpressLink2 treats 8xx as host declines and keeps the reply of 806-808, 810, 811
// and 813-817, which are the ones used here.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;

namespace Stubs.Gateway
{
    /// <summary>A transaction the gateway answered.</summary>
    internal class Transaction
    {
        public string Id;
        public string Type;
        public string XWebId;
        public string TerminalId;
        public string OrderId;
        public string ApprovalCode;
        public bool Approved;
        public bool Voided;
        public bool Captured;
        public decimal Amount;
        public decimal Tip;
        public decimal Returned;
        public string ParentId;
        public int Batch;
        public Card Card;
        public string EntryMethod;
        public BankAccount Account;
        public string ReceiptId;
        public string Receipt;
        public DateTime Time;

        /// <summary>Credit, Debit, EBT or Check, from the XWeb transaction type.</summary>
        public string Family
        {
            get { return Gateway.FamilyOf(Type); }
        }
    }

    /// <summary>The reply: ResponseCode and ResponseDescription first, then the other fields in order.</summary>
    internal class Reply
    {
        private readonly List<XElement> _fields = new List<XElement>();

        public Reply(string code, string description)
        {
            Add("ResponseCode", code).Add("ResponseDescription", description);
        }

        public string Code
        {
            get { return (string)_fields[0]; }
        }

        /// <summary>The value of a field of the reply, or null.</summary>
        public string Get(string name)
        {
            return _fields.Where(f => f.Name == name).Select(f => (string)f).FirstOrDefault();
        }

        /// <summary>Adds a field; empty values are left out, as the gateway sends no empty fields.</summary>
        public Reply Add(string name, string value)
        {
            if (!string.IsNullOrEmpty(value))
            {
                _fields.Add(new XElement(name, value));
            }
            return this;
        }

        public Reply Add(XElement element)
        {
            _fields.Add(element);
            return this;
        }

        public string ToXml()
        {
            return "<?xml version=\"1.0\" encoding=\"utf-8\"?>" + Environment.NewLine + new XElement("GatewayResponse", _fields);
        }
    }

    internal class Gateway
    {
        private const string Approved = "000";
        private const string Declined = "001";
        private const string InvalidCardData = "806";
        private const string InvalidAmount = "807";
        private const string UnknownTransaction = "808";
        private const string NotAllowed = "810";
        private const string UnknownAlias = "811";
        private const string InvalidCredentials = "813";
        private const string PinRequired = "814";
        private const string Unsupported = "815";

        private static readonly CultureInfo Invariant = CultureInfo.InvariantCulture;

        private readonly object _lock = new object();
        private readonly Random _random = new Random();
        private readonly Cards _cards = new Cards();
        private readonly Dictionary<string, Transaction> _transactions = new Dictionary<string, Transaction>();
        private readonly Dictionary<string, KeyValuePair<string, Card>> _aliases = new Dictionary<string, KeyValuePair<string, Card>>();
        private readonly Dictionary<string, KeyValuePair<string, BankAccount>> _checkAliases = new Dictionary<string, KeyValuePair<string, BankAccount>>();
        private readonly Dictionary<string, int> _openBatches = new Dictionary<string, int>();
        private long _lastId = 100000000000;
        private Dictionary<string, string> _request;

        public readonly Accounts Accounts;

        /// <summary>Prints each request and reply whole.</summary>
        public bool Verbose;

        /// <summary>The EMV CA key file: a "GP_CAKey version" line, then RID,index,expiry,modulus,exponent,hash lines.</summary>
        public string CaKeyFile;

        public Gateway()
        {
            Accounts = new Accounts(this);
        }

        /// <summary>Answers one posted GatewayRequest.</summary>
        public string Process(string body)
        {
            Dictionary<string, string> request;
            try
            {
                request = XDocument.Parse(body).Root.Elements()
                    .GroupBy(e => e.Name.LocalName, StringComparer.OrdinalIgnoreCase)
                    .ToDictionary(g => g.Key, g => g.First().Value.Trim(), StringComparer.OrdinalIgnoreCase);
            }
            catch (Exception)
            {
                return new Reply("800", "Invalid request format").ToXml();
            }

            lock (_lock)
            {
                _request = request;
                var reply = Field("Function") == "EMVCAKeyRetrieval" ? CaKeys()
                    : Field("Function") != "" ? Accounts.Function(Field("Function"), request) : Transaction(Field("TransactionType"));
                if (Field("CountryCode") == "124")
                {
                    // Canadian replies carry the result and the transaction ID under the names
                    // VelraLio.XpressLink2's Canadian handlers read them by.
                    reply.Add("OriginalResult", reply.Code).Add("Debit_TransactionID", reply.Get("TransactionID"));
                }
                Console.WriteLine("{0} {1} -> {2}", DateTime.Now.ToString("HH:mm:ss", Invariant),
                    Field("Function") != "" ? Field("Function") : Field("TransactionType"), reply.Code);
                if (Verbose)
                {
                    Console.WriteLine(body + Environment.NewLine + reply.ToXml());
                }
                return reply.ToXml();
            }
        }

        private Reply CaKeys()
        {
            if (CaKeyFile == null || !File.Exists(CaKeyFile))
            {
                return new Reply(UnknownTransaction, "No CA key file");
            }
            return new Reply("29", "CA key file retrieved").Add("CAKeyFileContents", File.ReadAllText(CaKeyFile));
        }

        internal static string FamilyOf(string type)
        {
            if (type.StartsWith("Debit"))
            {
                return "Debit";
            }
            if (type.StartsWith("EBT"))
            {
                return "EBT";
            }
            return type.StartsWith("Check") ? "Check" : "Credit";
        }

        internal IEnumerable<Transaction> Transactions
        {
            get { return _transactions.Values; }
        }

        internal Transaction Find(string id)
        {
            Transaction transaction;
            return id != null && _transactions.TryGetValue(id, out transaction) ? transaction : null;
        }

        private string Field(string name)
        {
            string value;
            return _request.TryGetValue(name, out value) ? value : "";
        }

        private Reply Transaction(string type)
        {
            if (Field("XWebID") == "" || Field("TerminalID") == "" || (Field("AuthKey") == "" && Field("OTK") == ""))
            {
                return Stamp(new Reply(InvalidCredentials, "Invalid XWebID, AuthKey or TerminalID"));
            }
            Accounts.SeeTerminal(Field("XWebID"), Field("TerminalID"), Field("AuthKey"));

            switch (type)
            {
                case "PublicKeyRetrievalTransaction":
                    return Stamp(new Reply(Approved, "Public key retrieved").Add("PublicKeyModulus", _cards.Modulus));
                case "CreditSaleTransaction":
                case "CreditAuthTransaction":
                case "DebitSaleTransaction":
                case "EBTSaleTransaction":
                case "EBTVoucherClearTransaction":
                    return Purchase(type);
                case "CreditReturnTransaction":
                case "DebitReturnTransaction":
                case "EBTReturnTransaction":
                    return Field("TransactionID") != "" || Field("OrderID") != "" ? ReturnOf(type) : Purchase(type);
                case "CreditCaptureTransaction":
                    return Capture();
                case "CreditVoidTransaction":
                case "DebitVoidTransaction":
                    return Void(type);
                case "CreditUpdateTransaction":
                case "DebitUpdateTransaction":
                    return Update(type);
                case "LookupTransaction":
                case "TransactionStatusUpdate":
                    return Lookup();
                case "BatchRequestTransaction":
                    return Batch(Field("BatchTransactionType") == "SETTLEMENT");
                case "AliasCreateTransaction":
                case "AliasLookupTransaction":
                case "AliasUpdateTransaction":
                case "AliasDeleteTransaction":
                    return AliasTransaction(type);
                case "BINLookupTransaction":
                    return BinLookup();
                case "CheckSaleTransaction":
                case "CheckCreditTransaction":
                case "CheckVerificationTransaction":
                    return Check(type);
                case "CheckAliasCreateTransaction":
                case "CheckAliasLookupTransaction":
                case "CheckAliasDeleteTransaction":
                    return CheckAlias(type);
                case "GatewayHealthCheckTransaction":
                    return Stamp(new Reply(Approved, "Gateway online"));
                case "OfflineHealthAuditTransaction":
                    return Stamp(Field("OfflineStatus") == ""
                        ? new Reply(NotAllowed, "OfflineStatus is required")
                        : new Reply(Approved, "Offline health audit recorded"));
                default:
                    return Stamp(new Reply(Unsupported, "Unsupported transaction type: " + type));
            }
        }

        #region Card transactions

        /// <summary>Sales, auths, debit/EBT sales, voucher clears and returns that carry their own card.</summary>
        private Reply Purchase(string type)
        {
            Card card;
            var error = ReadCard(out card);
            if (error != null)
            {
                return error;
            }
            decimal amount;
            if (!decimal.TryParse(Field("Amount"), NumberStyles.Number, Invariant, out amount))
            {
                return Stamp(new Reply(InvalidAmount, "Invalid Amount"));
            }
            if ((FamilyOf(type) == "Debit" || FamilyOf(type) == "EBT") && type != "EBTVoucherClearTransaction" && Field("PinDataBlock") == "")
            {
                return Stamp(new Reply(PinRequired, "PIN is required"));
            }

            var transaction = Keep(type, amount, card);
            // Any card that passes the Luhn check is approved when the amount is positive. The
            // decision never depends on the issuer, the account's balance, its limit or the expiry
            // date, unlike a real gateway, where the card's issuer approves or declines the
            // authorization.
            if (!card.PassesLuhn || amount <= 0)
            {
                return Stamp(CardFields(new Reply(Declined, "Declined"), transaction));
            }

            Approve(transaction);
            var reply = CardFields(new Reply(Approved, "Approved"), transaction);
            if (type.StartsWith("Credit") && !type.StartsWith("CreditReturn") && Field("CreateAlias").ToUpper() == "TRUE")
            {
                reply.Add("Alias", NewAlias(card));
            }
            return Stamp(WithReceipt(reply, transaction));
        }

        /// <summary>A return of an approved sale, named by TransactionID or OrderID, up to what is left of it.</summary>
        private Reply ReturnOf(string type)
        {
            var family = FamilyOf(type);
            var parent = Referenced();
            if (parent == null)
            {
                return Stamp(new Reply(UnknownTransaction, "Transaction not found"));
            }
            if (!parent.Approved || parent.Voided || parent.Family != family || !IsSale(parent.Type))
            {
                return Stamp(new Reply(NotAllowed, "Transaction cannot be returned"));
            }
            decimal amount;
            if (!decimal.TryParse(Field("Amount"), NumberStyles.Number, Invariant, out amount))
            {
                amount = parent.Amount - parent.Returned;
            }
            if (amount <= 0 || amount > parent.Amount - parent.Returned)
            {
                return Stamp(new Reply(InvalidAmount, "Return amount exceeds the amount left to return"));
            }

            var transaction = Keep(type, amount, parent.Card);
            transaction.ParentId = parent.Id;
            transaction.EntryMethod = parent.EntryMethod;
            Approve(transaction);
            parent.Returned += amount;
            return Stamp(WithReceipt(CardFields(new Reply(Approved, "Approved"), transaction), transaction));
        }

        private Reply Capture()
        {
            var auth = Referenced();
            if (auth == null)
            {
                return Stamp(new Reply(UnknownTransaction, "Transaction not found"));
            }
            if (auth.Type != "CreditAuthTransaction" || !auth.Approved || auth.Voided || auth.Captured)
            {
                return Stamp(new Reply(NotAllowed, "Transaction cannot be captured"));
            }
            decimal amount;
            if (!decimal.TryParse(Field("Amount"), NumberStyles.Number, Invariant, out amount))
            {
                amount = auth.Amount;
            }
            if (amount <= 0)
            {
                return Stamp(new Reply(InvalidAmount, "Invalid Amount"));
            }

            var transaction = Keep("CreditCaptureTransaction", amount, auth.Card);
            transaction.ParentId = auth.Id;
            transaction.EntryMethod = auth.EntryMethod;
            transaction.ApprovalCode = auth.ApprovalCode;
            Approve(transaction);
            auth.Captured = true;
            return Stamp(WithReceipt(CardFields(new Reply(Approved, "Approved"), transaction), transaction));
        }

        /// <summary>Voids an approved transaction of the same family that is not voided and not settled yet.</summary>
        private Reply Void(string type)
        {
            var target = Referenced();
            if (target == null)
            {
                return Stamp(new Reply(UnknownTransaction, "Transaction not found"));
            }
            if (!target.Approved || target.Voided || target.Family != FamilyOf(type) || IsSettled(target))
            {
                return Stamp(new Reply(NotAllowed, "Transaction cannot be voided"));
            }

            target.Voided = true;
            var parent = Find(target.ParentId);
            if (parent != null && IsReturn(target.Type))
            {
                parent.Returned -= target.Amount;
            }
            if (parent != null && target.Type == "CreditCaptureTransaction")
            {
                parent.Captured = false;
            }
            var transaction = Keep(type, target.Amount, target.Card);
            transaction.ParentId = target.Id;
            transaction.EntryMethod = target.EntryMethod;
            Approve(transaction);
            transaction.Batch = 0;
            return Stamp(WithReceipt(CardFields(new Reply(Approved, "Approved"), transaction), transaction));
        }

        /// <summary>Changes the amount or tip of an open approved transaction; an internal update carries neither and only confirms it.</summary>
        private Reply Update(string type)
        {
            var target = Referenced();
            if (target == null)
            {
                return Stamp(new Reply(UnknownTransaction, "Transaction not found"));
            }
            if (!target.Approved || target.Voided || target.Family != FamilyOf(type) || IsSettled(target))
            {
                return Stamp(new Reply(NotAllowed, "Transaction cannot be updated"));
            }
            decimal amount, tip;
            if (Field("Amount") != "")
            {
                if (!decimal.TryParse(Field("Amount"), NumberStyles.Number, Invariant, out amount) || amount <= 0)
                {
                    return Stamp(new Reply(InvalidAmount, "Invalid Amount"));
                }
                target.Amount = amount;
            }
            if (decimal.TryParse(Field("GratuityAmount"), NumberStyles.Number, Invariant, out tip))
            {
                target.Tip = tip;
            }
            if (Field("InvoiceNumber") != "" || Field("Amount") != "" || Field("GratuityAmount") != "")
            {
                target.Receipt = ReceiptText(target);
            }
            return Stamp(WithReceipt(CardFields(new Reply(Approved, "Approved"), target), target));
        }

        private Reply Lookup()
        {
            var target = Referenced();
            if (target == null)
            {
                return Stamp(new Reply(UnknownTransaction, "Transaction not found"));
            }
            var reply = target.Approved ? new Reply(Approved, "Approved") : new Reply(Declined, "Declined");
            reply.Add("TransactionType", target.Type);
            return Stamp(CardFields(reply, target).Add("AuthStatus", target.Voided ? "Voided" : target.Approved ? "Approved" : "Declined"));
        }

        /// <summary>The open batch of the terminal: the sum of its sales and captures less its returns, none voided.</summary>
        private Reply Batch(bool settle)
        {
            var key = Field("XWebID") + "|" + Field("TerminalID");
            var number = OpenBatch(key);
            var items = _transactions.Values.Where(t => t.XWebId == Field("XWebID") && t.TerminalId == Field("TerminalID")
                                                        && t.Batch == number && t.Approved && !t.Voided).ToList();
            var total = items.Where(t => IsSale(t.Type)).Sum(t => t.Amount) - items.Where(t => IsReturn(t.Type)).Sum(t => t.Amount);
            if (settle)
            {
                _openBatches[key] = number + 1;
            }
            return Stamp(new Reply(Approved, settle ? "Batch settled" : "Batch inquiry")
                .Add("BatchNum", number.ToString(Invariant))
                .Add("BatchAmount", total.ToString("0.00", Invariant)));
        }

        private Reply BinLookup()
        {
            Card card;
            var error = ReadCard(out card);
            if (error != null)
            {
                return error;
            }
            return Stamp(new Reply(card.PassesLuhn ? Approved : Declined, card.PassesLuhn ? "Approved" : "Declined")
                .Add("CardBrand", card.Brand).Add("CardType", card.Brand));
        }

        #endregion

        #region Aliases

        private Reply AliasTransaction(string type)
        {
            if (type == "AliasCreateTransaction")
            {
                Card card;
                var error = ReadCard(out card, false);
                if (error != null)
                {
                    return error;
                }
                if (!card.PassesLuhn)
                {
                    return Stamp(new Reply(Declined, "Declined").Add("MaskedAcctNum", card.Masked));
                }
                return Stamp(AliasFields(new Reply(Approved, "Alias created"), NewAlias(card), card));
            }

            var alias = Field("Alias");
            KeyValuePair<string, Card> kept;
            if (!_aliases.TryGetValue(alias, out kept) || kept.Key != Field("XWebID"))
            {
                return Stamp(new Reply(UnknownAlias, "Alias not found"));
            }
            switch (type)
            {
                case "AliasLookupTransaction":
                    return Stamp(AliasFields(new Reply(Approved, "Alias found"), alias, kept.Value));
                case "AliasDeleteTransaction":
                    _aliases.Remove(alias);
                    return Stamp(new Reply(Approved, "Alias deleted").Add("Alias", alias));
                default:
                    var card = kept.Value;
                    if (Field("EncryptedData") != "")
                    {
                        var error = ReadCard(out card, false);
                        if (error != null)
                        {
                            return error;
                        }
                        if (!card.PassesLuhn)
                        {
                            return Stamp(new Reply(Declined, "Declined").Add("MaskedAcctNum", card.Masked));
                        }
                    }
                    if (Field("ExpDate") != "")
                    {
                        card = new Card { Number = card.Number, Name = card.Name, Source = card.Source, ExpDate = Field("ExpDate") };
                    }
                    _aliases[alias] = new KeyValuePair<string, Card>(kept.Key, card);
                    return Stamp(AliasFields(new Reply(Approved, "Alias updated"), alias, card));
            }
        }

        private string NewAlias(Card card)
        {
            var alias = "AL" + NextId();
            _aliases[alias] = new KeyValuePair<string, Card>(Field("XWebID"), card);
            return alias;
        }

        private static Reply AliasFields(Reply reply, string alias, Card card)
        {
            return reply.Add("Alias", alias).Add("MaskedAcctNum", card.Masked).Add("ExpDate", card.ExpDate)
                .Add("CardBrand", card.Brand).Add("CardType", card.Brand).Add("CardholderName", card.Name);
        }

        #endregion

        #region Checks

        /// <summary>Check sale, credit or verification: the account comes encrypted or as a check alias; the routing number must pass the ABA checksum.</summary>
        private Reply Check(string type)
        {
            BankAccount account;
            var error = ReadBankAccount(out account);
            if (error != null)
            {
                return error;
            }
            decimal amount;
            if (!decimal.TryParse(Field("Amount"), NumberStyles.Number, Invariant, out amount) || amount <= 0)
            {
                return Stamp(new Reply(InvalidAmount, "Invalid Amount").Add("ProcessorResponse", InvalidAmount));
            }

            var transaction = Keep(type, amount, null);
            transaction.Account = account;
            if (!account.RoutingNumberIsValid)
            {
                return Stamp(new Reply(InvalidCardData, "Invalid routing or account number").Add("ProcessorResponse", InvalidCardData)
                    .Add("TransactionID", transaction.Id).Add("MaskedAcctNum", account.Masked));
            }
            Approve(transaction);
            transaction.Batch = 0;
            var reply = new Reply(Approved, "Approved").Add("ProcessorResponse", Approved)
                .Add("TransactionID", transaction.Id).Add("ApprovalCode", transaction.ApprovalCode)
                .Add("Amount", amount.ToString("0.00", Invariant)).Add("ApprovedAmount", amount.ToString("0.00", Invariant))
                .Add("MaskedAcctNum", account.Masked).Add("OrderID", transaction.OrderId);
            if (type == "CheckSaleTransaction" && Field("CreateAlias").ToUpper() == "TRUE")
            {
                reply.Add("Alias", NewCheckAlias(account));
            }
            return Stamp(WithReceipt(reply, transaction));
        }

        private Reply CheckAlias(string type)
        {
            if (type == "CheckAliasCreateTransaction")
            {
                BankAccount account;
                var error = ReadBankAccount(out account);
                if (error != null)
                {
                    return error;
                }
                if (!account.RoutingNumberIsValid)
                {
                    return Stamp(new Reply(InvalidCardData, "Invalid routing or account number").Add("ProcessorResponse", InvalidCardData));
                }
                return Stamp(new Reply(Approved, "Alias created").Add("ProcessorResponse", Approved)
                    .Add("Alias", NewCheckAlias(account)).Add("MaskedAcctNum", account.Masked));
            }

            KeyValuePair<string, BankAccount> kept;
            if (!_checkAliases.TryGetValue(Field("Alias"), out kept) || kept.Key != Field("XWebID"))
            {
                return Stamp(new Reply(UnknownAlias, "Alias not found").Add("ProcessorResponse", UnknownAlias));
            }
            if (type == "CheckAliasDeleteTransaction")
            {
                _checkAliases.Remove(Field("Alias"));
                return Stamp(new Reply(Approved, "Alias deleted").Add("ProcessorResponse", Approved).Add("Alias", Field("Alias")));
            }
            return Stamp(new Reply(Approved, "Alias found").Add("ProcessorResponse", Approved)
                .Add("Alias", Field("Alias")).Add("MaskedAcctNum", kept.Value.Masked));
        }

        private string NewCheckAlias(BankAccount account)
        {
            var alias = "CK" + NextId();
            _checkAliases[alias] = new KeyValuePair<string, BankAccount>(Field("XWebID"), account);
            return alias;
        }

        private Reply ReadBankAccount(out BankAccount account)
        {
            account = null;
            if (Field("Alias") != "")
            {
                KeyValuePair<string, BankAccount> kept;
                if (!_checkAliases.TryGetValue(Field("Alias"), out kept) || kept.Key != Field("XWebID"))
                {
                    return Stamp(new Reply(UnknownAlias, "Alias not found").Add("ProcessorResponse", UnknownAlias));
                }
                account = kept.Value;
                return null;
            }
            var clear = _cards.Decrypt(Field("EncryptedData"));
            account = clear == null ? null : Cards.ReadBankAccount(clear);
            if (account == null)
            {
                return Stamp(new Reply(InvalidCardData, "Account data could not be read").Add("ProcessorResponse", InvalidCardData)
                    .Add("PublicKeyModulus", clear == null && Field("EncryptedData") != "" ? _cards.Modulus : null));
            }
            return null;
        }

        #endregion

        #region Helpers

        /// <summary>
        /// The card of the request: an alias of this XWebID, or the encrypted card data. Data that
        /// can't be decrypted is answered with the current public key modulus, which the client keeps
        /// for its next request.
        /// </summary>
        private Reply ReadCard(out Card card, bool aliasAllowed = true)
        {
            card = null;
            KeyValuePair<string, Card> kept;
            if (aliasAllowed && Field("Alias") != "")
            {
                if (!_aliases.TryGetValue(Field("Alias"), out kept) || kept.Key != Field("XWebID"))
                {
                    return Stamp(new Reply(UnknownAlias, "Alias not found"));
                }
                card = kept.Value;
                return null;
            }
            if (Field("EncryptedData") == "")
            {
                return Stamp(new Reply(InvalidCardData, Field("DeviceEncryptedData") != ""
                    ? "Device encrypted card data is not supported"
                    : "Card data is required"));
            }
            var clear = _cards.Decrypt(Field("EncryptedData"));
            if (clear == null)
            {
                return Stamp(new Reply(InvalidCardData, "Card data could not be decrypted").Add("PublicKeyModulus", _cards.Modulus));
            }
            card = Cards.ReadCard(clear);
            return card == null ? Stamp(new Reply(InvalidCardData, "Card data could not be read")) : null;
        }

        /// <summary>The transaction named by TransactionID, else by OrderID (the latest of that order).</summary>
        private Transaction Referenced()
        {
            if (Field("TransactionID") != "")
            {
                var found = Find(Field("TransactionID"));
                return found != null && found.XWebId == Field("XWebID") ? found : null;
            }
            return Field("OrderID") == ""
                ? null
                : _transactions.Values.Where(t => t.OrderId == Field("OrderID") && t.XWebId == Field("XWebID") && t.ParentId == null)
                    .OrderBy(t => t.Time).LastOrDefault();
        }

        private Transaction Keep(string type, decimal amount, Card card)
        {
            decimal tip;
            decimal.TryParse(Field("GratuityAmount"), NumberStyles.Number, Invariant, out tip);
            var transaction = new Transaction
            {
                Id = NextId(), Type = type, XWebId = Field("XWebID"), TerminalId = Field("TerminalID"),
                OrderId = Field("OrderID"), Amount = amount, Tip = tip, Card = card, Time = DateTime.Now
            };
            transaction.EntryMethod = card == null ? null
                : Field("Contactless") == "TRUE" ? "Contactless"
                : Field("EMV") == "TRUE" ? "Inserted"
                : card.Source == "Manual" ? "Keyed" : "Swiped";
            _transactions[transaction.Id] = transaction;
            return transaction;
        }

        private void Approve(Transaction transaction)
        {
            transaction.Approved = true;
            // The approval code is a random six-digit number made here (100000 to 999998, since
            // Random.Next excludes its upper bound), whereas in a real authorization the code
            // comes from the card's issuer. A capture keeps its auth's code because the line above
            // set it before this runs.
            transaction.ApprovalCode = transaction.ApprovalCode ?? _random.Next(100000, 999999).ToString(Invariant);
            transaction.Batch = transaction.Type == "CreditAuthTransaction" ? 0 : OpenBatch(transaction.XWebId + "|" + transaction.TerminalId);
            transaction.ReceiptId = NextId();
            transaction.Receipt = ReceiptText(transaction);
        }

        private int OpenBatch(string key)
        {
            int number;
            if (!_openBatches.TryGetValue(key, out number))
            {
                number = _openBatches[key] = 1;
            }
            return number;
        }

        private bool IsSettled(Transaction transaction)
        {
            return transaction.Batch != 0 && transaction.Batch != OpenBatch(transaction.XWebId + "|" + transaction.TerminalId);
        }

        private static bool IsSale(string type)
        {
            return type == "CreditSaleTransaction" || type == "CreditCaptureTransaction" || type == "DebitSaleTransaction"
                   || type == "EBTSaleTransaction" || type == "EBTVoucherClearTransaction";
        }

        private static bool IsReturn(string type)
        {
            return type == "CreditReturnTransaction" || type == "DebitReturnTransaction" || type == "EBTReturnTransaction";
        }

        private string NextId()
        {
            return (++_lastId).ToString(Invariant);
        }

        private Reply CardFields(Reply reply, Transaction transaction)
        {
            var amount = transaction.Amount.ToString("0.00", Invariant);
            reply.Add("TransactionID", transaction.Id)
                .Add("ApprovalCode", transaction.Approved ? transaction.ApprovalCode : null)
                .Add("Amount", amount)
                .Add("ApprovedAmount", transaction.Approved ? amount : null)
                .Add("GratuityAmount", transaction.Tip != 0 ? transaction.Tip.ToString("0.00", Invariant) : null)
                .Add("OrderID", transaction.OrderId)
                .Add("BatchNum", transaction.Batch != 0 ? transaction.Batch.ToString(Invariant) : null);
            if (transaction.Card != null)
            {
                reply.Add("MaskedAcctNum", transaction.Card.Masked).Add("ExpDate", transaction.Card.ExpDate)
                    .Add("CardBrand", transaction.Card.Brand).Add("CardType", transaction.Card.Brand)
                    .Add("AcctNumSource", Field("EMV") == "TRUE" ? null : transaction.Card.Source).Add("CardholderName", transaction.Card.Name);
            }
            return reply;
        }

        /// <summary>The receipt, when the request names a receipt format: its text, and with TEXT_AND_XML its fields.</summary>
        private Reply WithReceipt(Reply reply, Transaction transaction)
        {
            var format = Field("ReceiptFormat").ToUpper();
            if (format == "")
            {
                return reply;
            }
            reply.Add("ReceiptID", transaction.ReceiptId);
            if (Field("ReceiptCopyLabel").ToUpper() == "BOTH")
            {
                reply.Add("MerchantReceipt", transaction.Receipt + "MERCHANT COPY" + Environment.NewLine)
                    .Add("CustomerReceipt", transaction.Receipt + "CUSTOMER COPY" + Environment.NewLine);
            }
            else
            {
                reply.Add("Receipt", transaction.Receipt + (Field("ReceiptCopyLabel") != "" ? Field("ReceiptCopyLabel") + Environment.NewLine : ""));
            }
            if (format.Contains("XML"))
            {
                reply.Add(ReceiptXml(transaction));
            }
            return reply;
        }

        internal XElement ReceiptXml(Transaction transaction)
        {
            var fields = new XElement("ReceiptXml",
                new XElement("TransactionType", Label(transaction.Type)),
                new XElement("TransactionDateTime", transaction.Time.ToString("MM/dd/yyyy HH:mm:ss", Invariant)),
                new XElement("TotalAmount", transaction.Amount.ToString("0.00", Invariant)),
                new XElement("ReceiptNumber", transaction.ReceiptId),
                new XElement("TransactionID", transaction.Id));
            Action<string, string> add = (name, value) =>
            {
                if (!string.IsNullOrEmpty(value))
                {
                    fields.Add(new XElement(name, value));
                }
            };
            add("CardNumber", transaction.Card != null ? transaction.Card.Masked : transaction.Account != null ? transaction.Account.Masked : null);
            add("CardBrand", transaction.Card != null ? transaction.Card.Brand : null);
            add("EntryMethod", transaction.EntryMethod);
            add("Tip", transaction.Tip != 0 ? transaction.Tip.ToString("0.00", Invariant) : null);
            add("MerchantName", Field("ReceiptMerchantName"));
            add("MerchantAddress", Field("ReceiptAddress"));
            add("MerchantPhone", Field("ReceiptPhone"));
            add("MerchantHeader", Field("ReceiptHeader"));
            add("MerchantFooter", Field("ReceiptFooter"));
            add("MerchantPolicy", Field("ReceiptPolicy"));
            add("Clerk", Field("ReceiptClerk"));
            add("CopyLabel", Field("ReceiptCopyLabel").ToUpper() == "BOTH" ? null : Field("ReceiptCopyLabel"));
            add("LineItems", Field("ReceiptLineItems"));
            return fields;
        }

        /// <summary>The text receipt of a transaction, with the merchant lines the request gave.</summary>
        private string ReceiptText(Transaction transaction)
        {
            var text = new StringBuilder();
            foreach (var line in new[] { Field("ReceiptMerchantName"), Field("ReceiptAddress"), Field("ReceiptPhone"), Field("ReceiptHeader") })
            {
                if (line != "")
                {
                    text.AppendLine(line);
                }
            }
            text.AppendLine(Label(transaction.Type).ToUpper());
            text.AppendLine(transaction.Time.ToString("MM/dd/yyyy HH:mm:ss", Invariant));
            if (transaction.Card != null)
            {
                text.AppendLine(transaction.Card.Brand + " " + transaction.Card.Masked + " (" + transaction.EntryMethod + ")");
            }
            if (transaction.Account != null)
            {
                text.AppendLine("Account " + transaction.Account.Masked);
            }
            if (Field("ReceiptLineItems") != "")
            {
                text.AppendLine(Field("ReceiptLineItems"));
            }
            if (transaction.Tip != 0)
            {
                text.AppendLine("Tip: " + transaction.Tip.ToString("0.00", Invariant));
            }
            text.AppendLine("Amount: " + transaction.Amount.ToString("0.00", Invariant));
            text.AppendLine("Approval Code: " + transaction.ApprovalCode);
            text.AppendLine("Transaction ID: " + transaction.Id);
            if (Field("ReceiptClerk") != "")
            {
                text.AppendLine("Clerk: " + Field("ReceiptClerk"));
            }
            foreach (var line in new[] { Field("ReceiptFooter"), Field("ReceiptPolicy") })
            {
                if (line != "")
                {
                    text.AppendLine(line);
                }
            }
            return text.ToString();
        }

        /// <summary>"CreditSaleTransaction" → "Credit Sale".</summary>
        internal static string Label(string type)
        {
            var name = type.EndsWith("Transaction") ? type.Substring(0, type.Length - "Transaction".Length) : type;
            var label = new StringBuilder();
            for (var i = 0; i < name.Length; i++)
            {
                if (i > 0 && char.IsUpper(name[i]) && char.IsLower(name[i - 1]))
                {
                    label.Append(' ');
                }
                label.Append(name[i]);
            }
            return label.ToString();
        }

        /// <summary>The gateway's local date (MMDDYY) and time (HHMMSS), which every reply carries.</summary>
        private static Reply Stamp(Reply reply)
        {
            var now = DateTime.Now;
            return reply.Add("LocalDate", now.ToString("MMddyy", Invariant)).Add("LocalTime", now.ToString("HHmmss", Invariant));
        }

        #endregion
    }
}
