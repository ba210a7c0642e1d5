/*
 * Holds one transaction detail row as text columns for binding: transaction and card data,
 * approval and offline fields, check and fleet fields, and local date and time. Every property
 * except LineNum is a string, so nothing here parses, formats or validates values. Each setter
 * stores its value and raises PropertyChanged through Notify, even when the value is unchanged.
 * Several raised names differ from the property names, such as "Date" for RptDate and "CustomerID"
 * for CustomerId, so code that reacts to the raised name must use the raised spelling. The class
 * is internal, and Notify is protected, so a subclass can raise its own names.
 */
using System.ComponentModel;

namespace Common.Data.Models.Reports.Models
{
    class ModelXWebTransactionDetail : INotifyPropertyChanged
    {
        /// <summary>
        /// Backing fields for the string properties below. None is initialized, so a new row
        /// reports null in every column until it is filled.
        /// </summary>
        private string _fileVersion;
        private string _tranType;
        private string _cardEntryType;
        private string _account;
        private string _exp;
        private string _verbiage;
        private string _itemNum;
        private string _batchNum;
        private string _batchAmount;
        private string _date;
        private string _time;
        private string _actionCode;
        private string _approvalCode;
        private string _offlineApprovalCode;
        private string _offlineDateTime;
        private string _approvedAmount;
        private string _approvedAmount2;
        private string _trackData;
        private string _receiptNo;
        private string _customerId;
        private string _stateCode;
        private string _shiftId;
        private string _clerkId;
        private string _authChar;
        private string _authTransId;
        private string _avsResult;
        private string _cvv2Result;
        private string _customClerk;
        private string _customRcpt;
        private string _customRegister;
        private string _posEntryMode;
        private string _marketData;
        private string _merchantType;
        private string _merchantId;
        private string _bankId;
        private string _routingData;
        private string _acquirerRefData;
        private string _reversalNumber;
        private string _xAccount;
        private string _ccType;
        private string _debitAccountType;
        private string _debitReferenceNum;
        private string _debitTraceNum;
        private string _micr;
        private string _checkAccountNo;
        private string _checkRoutingData;
        private string _checkCheckNo;
        private string _xcTransactionId;
        private string _iias;
        private string _iiasRxAmt;
        private string _afd;
        private string _tipAmount;
        private string _accountAlias;
        private string _purchaseCard;
        private string _fleetProducts;
        private string _fleetDriverId;
        private string _fleetVehicleId;
        private string _fleetOdomoter;
        private string _fleetIdNo;
        private string _fleetProdRestrictions;
        private string _fleetPromptCodes;
        private string _offlineTran;
        private string _offlineStatus;
        private string _origAmount;
        private string _emvTransaction;
        private string _printedReceipt;

        /// <summary>
        /// Stays null while no handler is attached, and Notify then does nothing.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// This setter raises its own name, "FileVersion". The name is the only key a listener
        /// gets.
        /// </summary>
        public string FileVersion
        {
            get { return _fileVersion; }
            set
            {
                _fileVersion = value;
                Notify("FileVersion");
            }
        }
        /// <summary>
        /// Stored as text. Nothing here maps it to a typed transaction kind.
        /// </summary>
        public string TranType
        {
            get { return _tranType; }
            set
            {
                _tranType = value;
                Notify("TranType");
            }
        }
        public string CardEntryType
        {
            get { return _cardEntryType; }
            set
            {
                _cardEntryType = value;
                Notify("CardEntryType");
            }
        }
        /// <summary>
        /// Stored exactly as given. No masking or trimming happens here.
        /// </summary>
        public string Account
        {
            get { return _account; }
            set
            {
                _account = value;
                Notify("Account");
            }
        }
        public string Exp
        {
            get { return _exp; }
            set
            {
                _exp = value;
                Notify("Exp");
            }
        }
        public string Verbiage
        {
            get { return _verbiage; }
            set
            {
                _verbiage = value;
                Notify("Verbiage");
            }
        }
        public string ItemNum
        {
            get { return _itemNum; }
            set
            {
                _itemNum = value;
                Notify("ItemNum");
            }
        }
        /// <summary>
        /// BatchNum and BatchAmount are separate strings, and neither is derived from the other.
        /// </summary>
        public string BatchNum
        {
            get { return _batchNum; }
            set
            {
                _batchNum = value;
                Notify("BatchNum");
            }
        }
        public string BatchAmount
        {
            get { return _batchAmount; }
            set
            {
                _batchAmount = value;
                Notify("BatchAmount");
            }
        }
        /// <summary>
        /// Exposed as RptDate but backed by _date, and the event raised is "Date", not "RptDate".
        /// The LocalDate property further down uses its own field and is not touched here.
        /// </summary>
        public string RptDate
        {
            get { return _date; }
            set
            {
                _date = value;
                Notify("Date");
            }
        }
        /// <summary>
        /// Exposed as RptTime but backed by _time, and it raises "Time". LocalTime is a separate
        /// field.
        /// </summary>
        public string RptTime
        {
            get { return _time; }
            set
            {
                _time = value;
                Notify("Time");
            }
        }
        public string ActionCode
        {
            get { return _actionCode; }
            set
            {
                _actionCode = value;
                Notify("ActionCode");
            }
        }
        /// <summary>
        /// ApprovalCode and OfflineApprovalCode are independent. Setting one never clears or copies
        /// the other.
        /// </summary>
        public string ApprovalCode
        {
            get { return _approvalCode; }
            set
            {
                _approvalCode = value;
                Notify("ApprovalCode");
            }
        }
        public string OfflineApprovalCode
        {
            get { return _offlineApprovalCode; }
            set
            {
                _offlineApprovalCode = value;
                Notify("OfflineApprovalCode");
            }
        }
        /// <summary>
        /// Kept as a single string. It is not split into date and time the way RptDate and RptTime
        /// are.
        /// </summary>
        public string OfflineDateTime
        {
            get { return _offlineDateTime; }
            set
            {
                _offlineDateTime = value;
                Notify("OfflineDateTime");
            }
        }
        /// <summary>
        /// ApprovedAmount and ApprovedAmount2 are separate strings. No sum or comparison is made
        /// here.
        /// </summary>
        public string ApprovedAmount
        {
            get { return _approvedAmount; }
            set
            {
                _approvedAmount = value;
                Notify("ApprovedAmount");
            }
        }
        public string ApprovedAmount2
        {
            get { return _approvedAmount2; }
            set
            {
                _approvedAmount2 = value;
                Notify("ApprovedAmount2");
            }
        }
        public string TrackData
        {
            get { return _trackData; }
            set
            {
                _trackData = value;
                Notify("TrackData");
            }
        }
        public string ReceiptNo
        {
            get { return _receiptNo; }
            set
            {
                _receiptNo = value;
                Notify("ReceiptNo");
            }
        }
        /// <summary>
        /// Raises "CustomerID", with upper-case ID, not the property's own spelling. ShiftId,
        /// ClerkId, AuthTransId, MerchantId, BankId and the fleet ID properties follow the same
        /// pattern.
        /// </summary>
        public string CustomerId
        {
            get { return _customerId; }
            set
            {
                _customerId = value;
                Notify("CustomerID");
            }
        }
        public string StateCode
        {
            get { return _stateCode; }
            set
            {
                _stateCode = value;
                Notify("StateCode");
            }
        }
        /// <summary>
        /// Raises "ShiftID".
        /// </summary>
        public string ShiftId
        {
            get { return _shiftId; }
            set
            {
                _shiftId = value;
                Notify("ShiftID");
            }
        }
        /// <summary>
        /// Raises "ClerkID".
        /// </summary>
        public string ClerkId
        {
            get { return _clerkId; }
            set
            {
                _clerkId = value;
                Notify("ClerkID");
            }
        }
        public string AuthChar
        {
            get { return _authChar; }
            set
            {
                _authChar = value;
                Notify("AuthChar");
            }
        }
        /// <summary>
        /// Raises "AuthTransID".
        /// </summary>
        public string AuthTransId
        {
            get { return _authTransId; }
            set
            {
                _authTransId = value;
                Notify("AuthTransID");
            }
        }
        /// <summary>
        /// Raises "AVSResult" in upper case.
        /// </summary>
        public string AvsResult
        {
            get { return _avsResult; }
            set
            {
                _avsResult = value;
                Notify("AVSResult");
            }
        }
        /// <summary>
        /// Raises "CVV2Result".
        /// </summary>
        public string Cvv2Result
        {
            get { return _cvv2Result; }
            set
            {
                _cvv2Result = value;
                Notify("CVV2Result");
            }
        }
        public string CustomClerk
        {
            get { return _customClerk; }
            set
            {
                _customClerk = value;
                Notify("CustomClerk");
            }
        }
        public string CustomRcpt
        {
            get { return _customRcpt; }
            set
            {
                _customRcpt = value;
                Notify("CustomRcpt");
            }
        }
        public string CustomRegister
        {
            get { return _customRegister; }
            set
            {
                _customRegister = value;
                Notify("CustomRegister");
            }
        }
        /// <summary>
        /// Raises "POSEntryMode".
        /// </summary>
        public string PosEntryMode
        {
            get { return _posEntryMode; }
            set
            {
                _posEntryMode = value;
                Notify("POSEntryMode");
            }
        }
        public string MarketData
        {
            get { return _marketData; }
            set
            {
                _marketData = value;
                Notify("MarketData");
            }
        }
        /// <summary>
        /// A plain string here. The merchant model's MerchantType is an enum, so values must be
        /// converted when moving between the two.
        /// </summary>
        public string MerchantType
        {
            get { return _merchantType; }
            set
            {
                _merchantType = value;
                Notify("MerchantType");
            }
        }
        /// <summary>
        /// Raises "MerchantID".
        /// </summary>
        public string MerchantId
        {
            get { return _merchantId; }
            set
            {
                _merchantId = value;
                Notify("MerchantID");
            }
        }
        /// <summary>
        /// Raises "BankID".
        /// </summary>
        public string BankId
        {
            get { return _bankId; }
            set
            {
                _bankId = value;
                Notify("BankID");
            }
        }
        public string RoutingData
        {
            get { return _routingData; }
            set
            {
                _routingData = value;
                Notify("RoutingData");
            }
        }
        public string AcquirerRefData
        {
            get { return _acquirerRefData; }
            set
            {
                _acquirerRefData = value;
                Notify("AcquirerRefData");
            }
        }
        public string ReversalNumber
        {
            get { return _reversalNumber; }
            set
            {
                _reversalNumber = value;
                Notify("ReversalNumber");
            }
        }
        /// <summary>
        /// XAccount is separate from Account. Setting either leaves the other as it was.
        /// </summary>
        public string XAccount
        {
            get { return _xAccount; }
            set
            {
                _xAccount = value;
                Notify("XAccount");
            }
        }
        /// <summary>
        /// Raises "CCType".
        /// </summary>
        public string CcType
        {
            get { return _ccType; }
            set
            {
                _ccType = value;
                Notify("CCType");
            }
        }
        public string DebitAccountType
        {
            get { return _debitAccountType; }
            set
            {
                _debitAccountType = value;
                Notify("DebitAccountType");
            }
        }
        public string DebitReferenceNum
        {
            get { return _debitReferenceNum; }
            set
            {
                _debitReferenceNum = value;
                Notify("DebitReferenceNum");
            }
        }
        public string DebitTraceNum
        {
            get { return _debitTraceNum; }
            set
            {
                _debitTraceNum = value;
                Notify("DebitTraceNum");
            }
        }
        /// <summary>
        /// Raises "MICR".
        /// </summary>
        public string Micr
        {
            get { return _micr; }
            set
            {
                _micr = value;
                Notify("MICR");
            }
        }
        /// <summary>
        /// The three check properties raise names with an underscore: "Check_AccountNo",
        /// "Check_RoutingData" and "Check_CheckNo".
        /// </summary>
        public string CheckAccountNo
        {
            get { return _checkAccountNo; }
            set
            {
                _checkAccountNo = value;
                Notify("Check_AccountNo");
            }
        }
        public string CheckRoutingData
        {
            get { return _checkRoutingData; }
            set
            {
                _checkRoutingData = value;
                Notify("Check_RoutingData");
            }
        }
        public string CheckCheckNo
        {
            get { return _checkCheckNo; }
            set
            {
                _checkCheckNo = value;
                Notify("Check_CheckNo");
            }
        }
        /// <summary>
        /// Raises "XCTransactionID".
        /// </summary>
        public string XcTransactionId
        {
            get { return _xcTransactionId; }
            set
            {
                _xcTransactionId = value;
                Notify("XCTransactionID");
            }
        }
        /// <summary>
        /// IIAS and IIASRxAmt raise names that match their property names exactly.
        /// </summary>
        public string IIAS
        {
            get { return _iias; }
            set
            {
                _iias = value;
                Notify("IIAS");
            }
        }
        public string IIASRxAmt
        {
            get { return _iiasRxAmt; }
            set
            {
                _iiasRxAmt = value;
                Notify("IIASRxAmt");
            }
        }
        public string AFD
        {
            get { return _afd; }
            set
            {
                _afd = value;
                Notify("AFD");
            }
        }
        /// <summary>
        /// A string with no arithmetic here. It is not added to ApprovedAmount or OrigAmount.
        /// </summary>
        public string TipAmount
        {
            get { return _tipAmount; }
            set
            {
                _tipAmount = value;
                Notify("TipAmount");
            }
        }
        public string AccountAlias
        {
            get { return _accountAlias; }
            set
            {
                _accountAlias = value;
                Notify("AccountAlias");
            }
        }
        public string PurchaseCard
        {
            get { return _purchaseCard; }
            set
            {
                _purchaseCard = value;
                Notify("PurchaseCard");
            }
        }
        public string FleetProducts
        {
            get { return _fleetProducts; }
            set
            {
                _fleetProducts = value;
                Notify("FleetProducts");
            }
        }
        /// <summary>
        /// Raises "FleetDriverID".
        /// </summary>
        public string FleetDriverId
        {
            get { return _fleetDriverId; }
            set
            {
                _fleetDriverId = value;
                Notify("FleetDriverID");
            }
        }
        /// <summary>
        /// Raises "FleetVehicleID".
        /// </summary>
        public string FleetVehicleId
        {
            get { return _fleetVehicleId; }
            set
            {
                _fleetVehicleId = value;
                Notify("FleetVehicleID");
            }
        }
        /// <summary>
        /// The property and the raised name are both spelled FleetOdomoter, so they match.
        /// </summary>
        public string FleetOdomoter
        {
            get { return _fleetOdomoter; }
            set
            {
                _fleetOdomoter = value;
                Notify("FleetOdomoter");
            }
        }
        /// <summary>
        /// Raises "FleetIDNo".
        /// </summary>
        public string FleetIdNo
        {
            get { return _fleetIdNo; }
            set
            {
                _fleetIdNo = value;
                Notify("FleetIDNo");
            }
        }
        public string FleetProdRestrictions
        {
            get { return _fleetProdRestrictions; }
            set
            {
                _fleetProdRestrictions = value;
                Notify("FleetProdRestrictions");
            }
        }
        public string FleetPromptCodes
        {
            get { return _fleetPromptCodes; }
            set
            {
                _fleetPromptCodes = value;
                Notify("FleetPromptCodes");
            }
        }
        /// <summary>
        /// OfflineTran and OfflineStatus are plain strings, not flags. Any text is stored.
        /// </summary>
        public string OfflineTran
        {
            get { return _offlineTran; }
            set
            {
                _offlineTran = value;
                Notify("OfflineTran");
            }
        }
        public string OfflineStatus
        {
            get { return _offlineStatus; }
            set
            {
                _offlineStatus = value;
                Notify("OfflineStatus");
            }
        }
        /// <summary>
        /// Kept apart from ApprovedAmount, so the original and approved figures can differ.
        /// </summary>
        public string OrigAmount
        {
            get { return _origAmount; }
            set
            {
                _origAmount = value;
                Notify("OrigAmount");
            }
        }

        /// <summary>
        /// A string, not a bool, so its content is whatever the caller supplies.
        /// </summary>
        public string EMVTransaction
        {
            get { return _emvTransaction; }
            set
            {
                _emvTransaction = value;
                Notify("EMVTransaction");
            }
        }
        public string PrintedReceipt
        {
            get { return _printedReceipt; }
            set
            {
                _printedReceipt = value;
                Notify("PrintedReceipt");
            }
        }

        /// <summary>
        /// The only non-string property. It defaults to 0 and takes any int, including negative
        /// numbers.
        /// </summary>
        private int _LineNum;
        public int LineNum
        {
            get { return _LineNum; }
            set
            {
                _LineNum = value;
                Notify("LineNum");
            }
        }


        /// <summary>
        /// Independent of RptDate. Each keeps its own field and raises its own name.
        /// </summary>
        private string _localDate;
        public string LocalDate
        {
            get { return _localDate; }
            set
            {
                _localDate = value;
                Notify("LocalDate");
            }
        }

        /// <summary>
        /// Independent of RptTime, in the same way.
        /// </summary>
        private string _localTime;
        public string LocalTime
        {
            get { return _localTime; }
            set
            {
                _localTime = value;
                Notify("LocalTime");
            }
        }

        /// <summary>
        /// Protected rather than private, so a subclass can raise names for its own properties. It
        /// does nothing when no handler is attached.
        /// </summary>
        protected void Notify(string propName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
            }
        }
    }
}
