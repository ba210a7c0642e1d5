/*
 * Mutable request model for an XpressLink transaction that raises PropertyChanged whenever any
 * property is assigned, so bound views follow each change. Each property is a plain backing field
 * plus a Notify call carrying the property's name as a literal string. Values start at their type
 * defaults (null strings, zero amounts and ids, false TipSupport) except LogLevel, which starts at
 * 1.
 */
using System.ComponentModel;

namespace Common.Data.XpressLink.Requests
{
    internal class ModelXpressLinkTransactionRequest : INotifyPropertyChanged
    {
        #region Notify
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises the event only when at least one handler is attached. The name passed in is a
        /// literal, so renaming a property also requires changing its string in the setter.
        /// </summary>
        private void Notify(string propName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
        }
        #endregion

        public string Address
        {
            get { return _address; }
            // Every setter assigns and then notifies without comparing with the old value, so
            // assigning the same value again still raises PropertyChanged.
            set { _address = value; Notify("Address"); }
        }
        public string AllowDuplicates
        {
            get { return _allowDuplicates; }
            set { _allowDuplicates = value; Notify("AllowDuplicates"); }
        }
        public string AllowKeyedFallback
        {
            get { return _allowKeyedFallback; } 
            set {_allowKeyedFallback = value; Notify("AllowKeyedFallback");}
        }

        /// <summary>
        /// Amount, CashbackAmount and Tip are decimals, unlike the response model, where amounts
        /// are kept as strings.
        /// </summary>
        public decimal Amount
        {
            get { return _amount; } 
            set { _amount = value; Notify("Amount");}
        }

        public string ApprovalCode
        {
            get { return _approvalCode; }
            set {_approvalCode = value; Notify("ApprovalCode");}
        }

        public decimal CashbackAmount
        {
            get { return _cashbackAmount; } 
            set { _cashbackAmount = value; Notify("CashbackAmount");}
        }

        public string Clerk
        {
            get { return _clerk; } 
            set { _clerk = value; Notify("Clerk");}
        }

        public string DefaultLanguage
        {
            get { return _defaultLanguage; } 
            set { _defaultLanguage = value; Notify("DefaultLanguage");}
        }

        public string DisplayCapturedSignature
        {
            get { return _displayCapturedSignature; } 
            set { _displayCapturedSignature = value; Notify("DisplayCapturedSignature");}
        }

        public string EditSetupFilter
        {
            get { return _editSetupFilter; } 
            set { _editSetupFilter = value; Notify("EditSetupFilter");}
        }

        public string InvoiceNo
        {
            get { return _invoiceNo; } 
            set { _invoiceNo = value; Notify("InvoiceNo");}
        }


        /// <summary>
        /// The only field given a starting value; it is declared beside its property rather than
        /// with the other backing fields at the end.
        /// </summary>
        private int _logLevel = 1;

        public int LogLevel
        {
            get { return _logLevel; }
            set { _logLevel = value; Notify("LogLevel"); }
        }

        public string MidType
        {
            get { return _midType; } 
            set { _midType = value; Notify("MidType");}
        }

        public string ReceiptAddress
        {
            get { return _receiptAddress; } 
            set { _receiptAddress = value; Notify("ReceiptAddress");}
        }

        public string ReceiptLineItem
        {
            get { return _receiptLineItem; } 
            set { _receiptLineItem = value; Notify("ReceiptLineItem");}
        }

        public string ReceiptPhone
        {
            get { return _receiptPhone; } 
            set { _receiptPhone = value; Notify("ReceiptPhone");}
        }

        public string ReceiptPolicy
        {
            get { return _receiptPolicy; } 
            set { _receiptPolicy = value; Notify("ReceiptPolicy");}
        }

        public string ReceiptStoreName
        {
            get { return _receiptStoreName; } 
            set { _receiptStoreName = value; Notify("ReceiptStoreName");}
        }

        public string ResultCode
        {
            get { return _resultCode; } 
            set { _resultCode = value; Notify("ResultCode");}
        }

        public string ReceiptFooter
        {
            get { return _receiptFooter; } 
            set { _receiptFooter = value; Notify("ReceiptFooter"); }
        }

        public string ReceiptHeader
        {
            get { return _receiptHeader; } 
            set { _receiptHeader = value; Notify("ReceiptHeader"); }
        }

        public string Supported
        {
            get { return _supported; } 
            set { _supported = value; Notify("Supported"); }
        }

        public string Text
        {
            get { return _text; } 
            set { _text = value; Notify("Text"); }
        }

        public decimal Tip
        {
            get { return _tip; }
            set { _tip = value; Notify("Tip"); } 
        }

        public bool TipSupport
        {
            get { return _tipSupport; }
            set { _tipSupport = value; Notify("TipSupport"); }
        }

        /// <summary>
        /// Held as an int here, whereas ModelXpressLinkTransactionResponse keeps TransactionId as a
        /// string.
        /// </summary>
        public int TransactionId
        {
            get { return _transactionId; } 
            set { _transactionId = value; Notify("TransactionId");}
        }

        public string TransactionType
        {
            get { return _transactionType; } 
            set { _transactionType = value; Notify("TransactionType");}
        }

        /// <summary>
        /// The notification carries only the property name; handlers read the key itself through
        /// this getter.
        /// </summary>
        public string XWebAuthKey
        {
            get { return _xWebAuthKey; }
            set { _xWebAuthKey = value; Notify("XWebAuthKey"); }
        }

        public string XWebId
        {
            get { return _xWebId; } 
            set { _xWebId = value; Notify("XWebId");}
        }

        public string XWebIndustry
        {
            get { return _xWebIndustry; } 
            set { _xWebIndustry = value; Notify("XWebIndustry");}
        }

        public string XWebTerminalId
        {
            get { return _xWebTerminalId; } 
            set { _xWebTerminalId = value; Notify("XWebTerminalId");}
        }

        public string Zip
        {
            get { return _zip; } 
            set { _zip = value; Notify("Zip");}
        }
    
        public string ClientTitle
        {
            get { return _clientTitle; }
            set { _clientTitle = value; Notify("ClientTitle"); }
        }


        // ---------------- Private Members-----------------------------

        private string _address;
        /// <summary>
        /// Backing fields for the properties above; each is changed only through its property
        /// setter, so every change raises PropertyChanged.
        /// </summary>
        private string _allowDuplicates;
        private string _allowKeyedFallback;
        private decimal _amount;
        private string _approvalCode;
        private decimal _cashbackAmount;
        private string _clerk;
        private string _defaultLanguage;
        private string _displayCapturedSignature;
        private string _editSetupFilter;
        private string _invoiceNo;
        private string _midType;
        private string _receiptAddress;
        private string _receiptLineItem;
        private string _receiptPhone;
        private string _receiptPolicy;
        private string _receiptStoreName;
        private string _resultCode;
        private string _receiptFooter;
        private string _receiptHeader;
        private string _supported;
        private string _text;
        private decimal _tip;
        private bool _tipSupport;
        private int _transactionId;
        private string _transactionType;
        private string _xWebAuthKey;
        private string _xWebId;
        private string _xWebIndustry;
        private string _xWebTerminalId;
        private string _zip;
        private string _clientTitle;


    }
}
