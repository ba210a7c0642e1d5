/*
 * Describes one line of a gift activity report with six text values: account, date, time, clerk,
 * request type and amount. Setters store the value first and only then raise PropertyChanged, so a
 * handler that reads the property back gets the new value.
 */
using System.ComponentModel;

namespace Common.Data.Models.Reports.Models {
    internal class ModelXGiftActivity : System.ComponentModel.INotifyPropertyChanged {

        #region Members Variables

        private string _account;
        private string _date;
        private string _time;
        private string _clerk;
        private string _reqType;
        private string _amount;

        #endregion


        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        public string Account {
            get { return _account; }
            set {
                _account = value;
                Notify("Account");
            }
        }
        /// <summary>
        /// Backed by _date but announced as RptDate; RptTime and _time follow the same pattern.
        /// </summary>
        public string RptDate {
            get { return _date; }
            set {
                _date = value;
                Notify("RptDate");
            }
        }
        public string RptTime {
            get { return _time; }
            set {
                _time = value;
                Notify("RptTime");
            }
        }
        public string Clerk {
            get { return _clerk; }
            set {
                _clerk = value;
                Notify("Clerk");
            }
        }
        public string ReqType {
            get { return _reqType; }
            set {
                _reqType = value;
                Notify("ReqType");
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
        /// With no handlers attached this raises nothing, so values set before anyone subscribes
        /// produce no event, and a listener that attaches later must read the current values
        /// itself.
        /// </summary>
        protected void Notify(string propName) {
            if(this.PropertyChanged != null)
                this.PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propName));
        }
    }
}
