/*
 * Holds one row of a check transaction report: transaction type, routing and account numbers,
 * check number, amount, response code, clerk, receipt, date and time, all as text. Setters store
 * the value and then raise PropertyChanged with the property's name.
 */
using System.ComponentModel;

namespace Common.Data.Models.Reports.Models {
    internal class ModelXWebChecks : System.ComponentModel.INotifyPropertyChanged {

        #region Members Variables

        private string _tranType;
        private string _routing;
        private string _account;
        private string _checkNo;
        private string _amount;
        private string _responseCode;
        private string _clerk;
        private string _receipt;
        private string _date;
        private string _time;

        #endregion


        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        public string TranType {
            get { return _tranType; }
            set {
                _tranType = value;
                Notify("TranType");
            }
        }
        /// <summary>
        /// Routing, Account and CheckNo are strings, so a value such as 000123 keeps its leading
        /// zeros, which a numeric type would drop.
        /// </summary>
        public string Routing {
            get { return _routing; }
            set {
                _routing = value;
                Notify("Routing");
            }
        }
        public string Account {
            get { return _account; }
            set {
                _account = value;
                Notify("Account");
            }
        }
        public string CheckNo {
            get { return _checkNo; }
            set {
                _checkNo = value;
                Notify("CheckNo");
            }
        }
        public string Amount {
            get { return _amount; }
            set {
                _amount = value;
                Notify("Amount");
            }
        }
        public string ResponseCode {
            get { return _responseCode; }
            set {
                _responseCode = value;
                Notify("ResponseCode");
            }
        }
        public string Clerk {
            get { return _clerk; }
            set {
                _clerk = value;
                Notify("Clerk");
            }
        }
        public string Receipt {
            get { return _receipt; }
            set {
                _receipt = value;
                Notify("Receipt");
            }
        }
        /// <summary>
        /// Date and Time are separate strings; combining them into one moment is left to the
        /// caller, and no format is enforced here.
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
        /// <summary>
        /// Raises PropertyChanged synchronously for the named property; a handler that throws
        /// passes the exception out through the setter after the field has already changed.
        /// </summary>
        protected void Notify(string propName) {
            if(this.PropertyChanged != null)
                this.PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propName));
        }
    }
}
