// Stands in for the XWeb gateway's account functions (the "Function" requests of VelraLio.Transactions'
// XWeb/Functions classes: QueryUser, GetReceipt, GetReceiptIDs, GetSecurityQuestions,
// ResetPassword, EmailUserID, SetCompanyNickname, SetTerminalNickname, UpdateUserCredentials,
// OfflineProcessingAgreement). They are answered from what the stand-in keeps: the users named on
// its command line, the terminals (XWebID, TerminalID, AuthKey) that sent it transactions, the
// nicknames and credentials set through it, and the receipts of its transactions. Success is
// ResponseCode 200, as VelraLio.XpressLink2's FunctionHandler reads it; failures are 8xx.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;

namespace Stubs.Gateway
{
    internal class User
    {
        public string UserId;
        public string Password;
        public string XWebId;
        public string Email = "";
        public string SecurityQuestionId = "";
        public string SecurityAnswer = "";
        public DateTime PasswordSet = DateTime.Now;
    }

    internal class Accounts
    {
        private const string Success = "200";
        private const string InvalidUser = "801";
        private const string NotFound = "808";
        private const string NotAllowed = "810";
        private const int PasswordDays = 90;

        private static readonly string[] SecurityQuestions =
        {
            "What is the name of your first pet?",
            "In what city were you born?",
            "What was the make of your first car?"
        };

        private readonly Gateway _gateway;
        private readonly Dictionary<string, User> _users = new Dictionary<string, User>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, Dictionary<string, string>> _terminals = new Dictionary<string, Dictionary<string, string>>();
        private readonly Dictionary<string, string> _terminalNicknames = new Dictionary<string, string>();
        private readonly Dictionary<string, string> _companyNicknames = new Dictionary<string, string>();
        private readonly HashSet<string> _offlineEnrolled = new HashSet<string>();
        private readonly Random _random = new Random();
        private Dictionary<string, string> _request;

        public Accounts(Gateway gateway)
        {
            _gateway = gateway;
        }

        /// <summary>Adds a user given as USERID:PASSWORD:XWEBID[:EMAIL].</summary>
        public void AddUser(string spec)
        {
            var parts = spec.Split(':');
            if (parts.Length < 3)
            {
                throw new ArgumentException("A user is USERID:PASSWORD:XWEBID[:EMAIL]: " + spec);
            }
            _users[parts[0]] = new User { UserId = parts[0], Password = parts[1], XWebId = parts[2], Email = parts.Length > 3 ? parts[3] : "" };
        }

        /// <summary>Keeps a terminal that sent a transaction, with the auth key it used.</summary>
        public void SeeTerminal(string xwebId, string terminalId, string authKey)
        {
            Dictionary<string, string> terminals;
            if (!_terminals.TryGetValue(xwebId, out terminals))
            {
                _terminals[xwebId] = terminals = new Dictionary<string, string>();
            }
            if (!terminals.ContainsKey(terminalId) || authKey != "")
            {
                terminals[terminalId] = authKey;
            }
        }

        public Reply Function(string function, Dictionary<string, string> request)
        {
            _request = request;
            switch (function)
            {
                case "QueryUser":
                    return Authenticated(user =>
                    {
                        Dictionary<string, string> terminals;
                        _terminals.TryGetValue(user.XWebId, out terminals);
                        terminals = terminals ?? new Dictionary<string, string>();
                        var reply = Expiring(new Reply(Success, "Success"), user).Add("UserRole", "Administrator")
                            .Add("XWebID", user.XWebId).Add("CompanyNickname", Nickname(_companyNicknames, user.XWebId))
                            .Add("NumberOfTerminals", terminals.Count.ToString(CultureInfo.InvariantCulture));
                        var n = 0;
                        foreach (var terminal in terminals.OrderBy(t => t.Key))
                        {
                            n++;
                            reply.Add("TerminalID" + n, terminal.Key)
                                .Add("TerminalNickname" + n, Nickname(_terminalNicknames, user.XWebId + "|" + terminal.Key));
                            if (Field("ReturnAuthKeys").ToUpper() == "TRUE")
                            {
                                reply.Add("AuthKey" + n, terminal.Value);
                            }
                        }
                        return reply;
                    });

                case "GetReceipt":
                    return Receipts((xwebId, user) =>
                    {
                        var transaction = Field("ReceiptID") != ""
                            ? _gateway.Transactions.FirstOrDefault(t => t.ReceiptId == Field("ReceiptID"))
                            : Field("TransactionID") != ""
                                ? _gateway.Find(Field("TransactionID"))
                                : _gateway.Transactions.Where(t => Field("OrderID") != "" && t.OrderId == Field("OrderID")).OrderBy(t => t.Time).LastOrDefault();
                        if (transaction == null || transaction.XWebId != xwebId || transaction.Receipt == null)
                        {
                            return new Reply(NotFound, "Receipt not found");
                        }
                        var reply = Expiring(new Reply(Success, "Success"), user).Add("TransactionID", transaction.Id)
                            .Add("ReceiptID", transaction.ReceiptId).Add("Receipt", transaction.Receipt);
                        return Field("ReceiptFormat").ToUpper().Contains("XML") ? reply.Add(_gateway.ReceiptXml(transaction)) : reply;
                    });

                case "GetReceiptIDs":
                    return Receipts((xwebId, user) =>
                    {
                        var transaction = _gateway.Find(Field("TransactionID"));
                        if (transaction == null || transaction.XWebId != xwebId)
                        {
                            return new Reply(NotFound, "Transaction not found");
                        }
                        var receipts = _gateway.Transactions.Where(t => (t.Id == transaction.Id || t.ParentId == transaction.Id) && t.Receipt != null)
                            .OrderBy(t => t.Id).ToList();
                        var reply = Expiring(new Reply(Success, "Success"), user).Add("NumberOfReceipts", receipts.Count.ToString(CultureInfo.InvariantCulture));
                        for (var i = 0; i < receipts.Count; i++)
                        {
                            reply.Add("ReceiptID" + (i + 1), receipts[i].ReceiptId)
                                .Add("TransactionType" + (i + 1), Gateway.Label(receipts[i].Type))
                                .Add("HasSignature" + (i + 1), "FALSE");
                        }
                        return reply;
                    });

                case "GetSecurityQuestions":
                {
                    User user;
                    if (!_users.TryGetValue(Field("UserID"), out user))
                    {
                        return new Reply(InvalidUser, "Unknown UserID");
                    }
                    var reply = new Reply(Success, "Success").Add("NumberOfSecurityQuestions", SecurityQuestions.Length.ToString(CultureInfo.InvariantCulture));
                    for (var i = 0; i < SecurityQuestions.Length; i++)
                    {
                        reply.Add("SecurityQuestion" + (i + 1), SecurityQuestions[i]);
                    }
                    return reply.Add("SecurityQuestionID", user.SecurityQuestionId);
                }

                case "ResetPassword":
                {
                    User user;
                    if (!_users.TryGetValue(Field("UserID"), out user))
                    {
                        return new Reply(InvalidUser, "Unknown UserID");
                    }
                    if (user.SecurityAnswer == "" || !string.Equals(user.SecurityAnswer, Field("SecurityAnswer"), StringComparison.OrdinalIgnoreCase))
                    {
                        return new Reply(NotAllowed, "Security answer does not match");
                    }
                    user.Password = "Tmp" + _random.Next(100000, 999999).ToString(CultureInfo.InvariantCulture) + "!";
                    user.PasswordSet = DateTime.Now.AddDays(-PasswordDays);
                    return new Reply(Success, "A temporary password was sent to " + (user.Email != "" ? user.Email : "the user"));
                }

                case "EmailUserID":
                    return _users.Values.Any(u => u.Email != "" && string.Equals(u.Email, Field("EmailAddress"), StringComparison.OrdinalIgnoreCase))
                        ? new Reply(Success, "User ID sent to " + Field("EmailAddress"))
                        : new Reply(NotFound, "No user has that email address");

                case "SetCompanyNickname":
                    return Authenticated(user =>
                    {
                        _companyNicknames[user.XWebId] = Field("CompanyNickname");
                        return Expiring(new Reply(Success, "Success"), user);
                    });

                case "SetTerminalNickname":
                    return Authenticated(user =>
                    {
                        Dictionary<string, string> terminals;
                        if (!_terminals.TryGetValue(user.XWebId, out terminals) || !terminals.ContainsKey(Field("TerminalID")))
                        {
                            return new Reply(NotFound, "Terminal not found");
                        }
                        _terminalNicknames[user.XWebId + "|" + Field("TerminalID")] = Field("TerminalNickname");
                        return Expiring(new Reply(Success, "Success"), user);
                    });

                case "UpdateUserCredentials":
                    return Authenticated(user =>
                    {
                        if (Field("NewSecurityQuestionID") != "")
                        {
                            int id;
                            if (!int.TryParse(Field("NewSecurityQuestionID"), out id) || id < 1 || id > SecurityQuestions.Length || Field("NewSecurityAnswer") == "")
                            {
                                return new Reply(NotAllowed, "Invalid security question or answer");
                            }
                            user.SecurityQuestionId = Field("NewSecurityQuestionID");
                            user.SecurityAnswer = Field("NewSecurityAnswer");
                        }
                        if (Field("NewPassword") != "")
                        {
                            if (Field("NewPassword") == user.Password)
                            {
                                return new Reply(NotAllowed, "The new password must differ from the old one");
                            }
                            user.Password = Field("NewPassword");
                            user.PasswordSet = DateTime.Now;
                        }
                        return Expiring(new Reply(Success, "Success"), user);
                    });

                case "OfflineProcessingAgreement":
                {
                    Dictionary<string, string> terminals;
                    string authKey;
                    if (!_terminals.TryGetValue(Field("XWebID"), out terminals) || !terminals.TryGetValue(Field("TerminalID"), out authKey) || authKey != Field("AuthKey"))
                    {
                        return new Reply(InvalidUser, "Invalid XWebID, AuthKey or TerminalID");
                    }
                    var key = Field("XWebID") + "|" + Field("TerminalID");
                    if (Field("AgreementAccepted").ToUpper() == "TRUE")
                    {
                        _offlineEnrolled.Add(key);
                    }
                    else
                    {
                        _offlineEnrolled.Remove(key);
                    }
                    return new Reply(Success, "Success").Add("OfflineEnrolled", _offlineEnrolled.Contains(key) ? "TRUE" : "FALSE");
                }

                default:
                    return new Reply("815", "Unsupported function: " + function);
            }
        }

        private string Field(string name)
        {
            string value;
            return _request.TryGetValue(name, out value) ? value : "";
        }

        /// <summary>Runs the function for the user whose UserID and Password match.</summary>
        private Reply Authenticated(Func<User, Reply> function)
        {
            User user;
            if (!_users.TryGetValue(Field("UserID"), out user) || user.Password != Field("Password")
                || (Field("XWebID") != "" && Field("XWebID") != user.XWebId))
            {
                return new Reply(InvalidUser, "Invalid UserID or Password");
            }
            return function(user);
        }

        /// <summary>Receipts are read by a user (UserID and Password) or by a terminal that sent transactions (XWebID, TerminalID and its AuthKey).</summary>
        private Reply Receipts(Func<string, User, Reply> function)
        {
            if (Field("UserID") != "")
            {
                return Authenticated(user => function(user.XWebId, user));
            }
            Dictionary<string, string> terminals;
            string authKey;
            if (!_terminals.TryGetValue(Field("XWebID"), out terminals) || !terminals.TryGetValue(Field("TerminalID"), out authKey) || authKey != Field("AuthKey"))
            {
                return new Reply(InvalidUser, "Invalid XWebID, AuthKey or TerminalID");
            }
            return function(Field("XWebID"), null);
        }

        private static Reply Expiring(Reply reply, User user)
        {
            if (user == null)
            {
                return reply;
            }
            var days = Math.Max(0, PasswordDays - (int)(DateTime.Now - user.PasswordSet).TotalDays);
            return reply.Add("DaysToPasswordExpiration", days.ToString(CultureInfo.InvariantCulture));
        }

        private static string Nickname(Dictionary<string, string> nicknames, string key)
        {
            string nickname;
            return nicknames.TryGetValue(key, out nickname) ? nickname : null;
        }
    }
}
