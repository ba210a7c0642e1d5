/*
 * Holds one day's gift card totals as text: the date, an overall total and one figure each for
 * issue, multi-issue, redeem, return, adjust and void. Each setter replaces its field and raises
 * PropertyChanged with its property name.
 */
using System;
using System.ComponentModel;

namespace Common.Data.Models.Reports.Models {
    /// <summary>
    /// No access modifier is given, so as a top-level class it defaults to internal, the same reach
    /// as its sibling models.
    /// </summary>
    class ModelXGiftTotalsByDay : System.ComponentModel.INotifyPropertyChanged {

        #region Members Variables

        private string _date;
        private string _total;
        private string _issue;
        private string _multiIssue;
        private string _redeem;
        private string _return;
        private string _adjust;
        private string _void;

        #endregion


        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        public string RptDate {
            get { return _date; }
            set {
                _date = value;
                Notify("RptDate");
            }
        }
        /// <summary>
        /// Total is stored as given and is not computed from the other figures, so nothing keeps it
        /// equal to their sum.
        /// </summary>
        public string Total {
            get { return _total; }
            set {
                _total = value;
                Notify("Total");
            }
        }
        public string Issue {
            get { return _issue; }
            set {
                _issue = value;
                Notify("Issue");
            }
        }
        public string MultiIssue {
            get { return _multiIssue; }
            set {
                _multiIssue = value;
                Notify("MultiIssue");
            }
        }
        public string Redeem {
            get { return _redeem; }
            set {
                _redeem = value;
                Notify("Redeem");
            }
        }
        public string Return {
            get { return _return; }
            set {
                _return = value;
                Notify("Return");
            }
        }
        public string Adjust {
            get { return _adjust; }
            set {
                _adjust = value;
                Notify("Adjust");
            }
        }
        /// <summary>
        /// Return and Void are legal names because C# keywords are lower case, and the underscore
        /// keeps the fields _return and _void legal as well.
        /// </summary>
        public string Void {
            get { return _void; }
            set {
                _void = value;
                Notify("Void");
            }
        }
        protected void Notify(string propName) {
            if(this.PropertyChanged != null)
                this.PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propName));
        }
    }
}
