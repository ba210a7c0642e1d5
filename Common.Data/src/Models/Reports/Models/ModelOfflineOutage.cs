/*
 * Holds one offline outage report row as three text values: a time stamp, a status and a
 * description. Each setter stores the value and then calls Notify with the property's name, so
 * PropertyChanged listeners hear of the change only after the field already holds it.
 */
using Common.Utilities;
using System;

namespace Common.Data.Models.Reports.Models {
    internal class ModelOfflineOutage : System.ComponentModel.INotifyPropertyChanged {

        #region Members Variables

        private string _dateTime;
        private string _status;
        private string _description;

        #endregion


        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Inside this class the bare name DateTime means this string property, so the
        /// System.DateTime type has to be written in full here.
        /// </summary>
        public string DateTime {
            get { return _dateTime; }
            set {
                _dateTime = value;
                Notify("DateTime");
            }
        }
        public string Status {
            get { return _status; }
            set {
                _status = value;
                Notify("Status");
            }
        }
        public string Description {
            get { return _description; }
            set {
                _description = value;
                Notify("Description");
            }
        }
        /// <summary>
        /// With no handler attached the event is null and the call does nothing.
        /// </summary>
        protected void Notify(string propName) {
            if(this.PropertyChanged != null)
                this.PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propName));
        }
    }
}
