/*
 * Represents one gift card transaction detail row with twenty-one text fields, among them card and
 * request types, batch numbers, account data, the amount with balances before and after, date,
 * time and three user parameters. The fields are declared in two comma lists, yet each has its own
 * property and its own notification name. Setters do no conversion, so text such as amounts keeps
 * whatever form the caller supplied.
 */
using System.ComponentModel;
using Common.Utilities;

namespace Common.Data.Models.Reports.Models {
    internal class ModelXGiftTransactionDetail : System.ComponentModel.INotifyPropertyChanged {

        #region Members Variables

        /// <summary>
        /// Declaring the fields in two lists has no effect on behavior; every field starts as null
        /// until its setter runs.
        /// </summary>
        private string _cardType, _reqType, _inputType, _responseCode, _batchNum, _batchRefNum, _transId, _comment;
        private string _account, _accountExp, _amount, _prevBalance, _currBalance, _date, _time, _register, _salesPerson, _userParam1, _userParam2, _userParam3, _xcTransactionId;
             
        #endregion


        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        public string CardType {
            get { return _cardType; }
            set {
                _cardType = value;
                Notify("CardType");
            }
        }
        public string ReqType {
            get { return _reqType; }
            set {
                _reqType = value;
                Notify("ReqType");
            }
        }
        public string InputType {
            get { return _inputType; }
            set {
                _inputType = value;
                Notify("InputType");
            }
        }
        public string ResponseCode {
            get { return _responseCode; }
            set {
                _responseCode = value;
                Notify("ResponseCode");
            }
        }
        public string BatchNum {
            get { return _batchNum; }
            set { 
                _batchNum = value; 
                Notify("BatchNum");
            }
        }
        /// <summary>
        /// BatchRefNum is stored apart from BatchNum, and neither setter touches the other.
        /// </summary>
        public string BatchRefNum {
            get { return _batchRefNum; }
            set {
                _batchRefNum = value;
                Notify("BatchRefNum");
            }
        }
        public string TransId {
            get { return _transId; }
            set {
                _transId = value;
                Notify("TransId");
            }
        }
        public string Comment {
            get { return _comment; }
            set {
                _comment = value;
                Notify("Comment");
            }
        }
        public string Account {
            get { return _account; }
            set {
                _account = value;
                Notify("Account");
            }
        }
        public string AccountExp {
            get { return _accountExp; }
            set {
                _accountExp = value;
                Notify("AccountExp");
            }
        }
        public string Amount {
            get { return _amount; }
            set { 
                _amount = value;
                Notify("Amount");
            }
        }
        /// <summary>
        /// PrevBalance and CurrBalance are stored as given; nothing checks that CurrBalance equals
        /// PrevBalance adjusted by Amount, and as text they cannot be added without parsing.
        /// </summary>
        public string PrevBalance {
            get { return _prevBalance; }
            set {
                _prevBalance = value;
                Notify("PrevBalance");
            }
        }
        public string CurrBalance {
            get { return _currBalance; }
            set {
                _currBalance = value;
                Notify("CurrBalance");
            }
        }
        /// <summary>
        /// Date and Time are kept as two separate strings, so a caller that needs a single moment
        /// must join and parse them itself.
        /// </summary>
        public string Date {
            get { return _date; }
            set {
                _date = value;
                Notify("Date");
            }
        }
        public string Time {
            get { return _time; }
            set {
                _time = value;
                Notify("Time");
            }
        }
        public string Register {
            get { return _register; }
            set {
                _register = value;
                Notify("Register");
            }
        }
        public string SalesPerson {
            get { return _salesPerson; }
            set {
                _salesPerson = value;
                Notify("SalesPerson");
            }
        }
        /// <summary>
        /// The three UserParam properties carry free text with no fixed meaning in this class; each
        /// one notifies under its own numbered name.
        /// </summary>
        public string UserParam1 {
            get { return _userParam1; }
            set {
                _userParam1 = value;
                Notify("UserParam1");
            }
        }
        public string UserParam2 {
            get { return _userParam2; }
            set {
                _userParam2 = value;
                Notify("UserParam2");
            }
        }
        public string UserParam3 {
            get { return _userParam3; }
            set {
                _userParam3 = value;
                Notify("UserParam3");
            }
        }
        public string XcTransactionId {
            get { return _xcTransactionId; }
            set {
                _xcTransactionId = value;
                Notify("XcTransactionId");
            }
        }
        /// <summary>
        /// Raises PropertyChanged for the given name after the setter has stored the value; when
        /// nothing is subscribed the event is null and the call does nothing.
        /// </summary>
        protected void Notify(string propName) {
            if(this.PropertyChanged != null)
                this.PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propName));
        }
    }
}
