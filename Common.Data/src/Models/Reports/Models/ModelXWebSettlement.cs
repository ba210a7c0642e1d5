/*
 * Holds one settlement report row that pairs an original transaction's text values with their
 * settled counterparts: date and time, clerk, register and amount each appear twice, plus a settle
 * difference amount and a group. Every setter stores its text and then raises PropertyChanged with
 * the property's name, and nothing ties the paired values together.
 */
using System;

namespace Common.Data.Models.Reports.Models {
    internal class ModelXWebSettlement : System.ComponentModel.INotifyPropertyChanged {

        #region Members Variables

        /// <summary>
        /// Fields left unset stay null, since no constructor or initializer gives them a value.
        /// </summary>
        private string _tranType, _account, _expYymm, _cardType, _approvalCode, _dateTime, _settleDateTime;
        private string _clerk, _settleClerk, _register, _settleRegister, _amount, _settleAmount, _settleDiffAmount, _group;

        #endregion


        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        public string TranType {
            get { return _tranType; }
            set { 
                _tranType = value;
                Notify("TranType");
            }
        }
        public string Account {
            get { return _account; }
            set {
                _account = value;
                Notify("Account");
            }
        }
        /// <summary>
        /// Cased ExpYymm here, unlike ExpYyMm in the offline detail model, and the notification
        /// strings differ in the same way.
        /// </summary>
        public string ExpYymm {
            get { return _expYymm; }
            set {
                _expYymm = value;
                Notify("ExpYymm");
            }
        }
        public string CardType {
            get { return _cardType; }
            set {
                _cardType = value;
                Notify("CardType");
            }
        }
        public string ApprovalCode {
            get { return _approvalCode; }
            set {
                _approvalCode = value;
                Notify("ApprovalCode");
            }
        }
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
        public string SettleDateTime {
            get { return _settleDateTime; }
            set {
                _settleDateTime = value;
                Notify("SettleDateTime");
            }
        }
        public string Clerk {
            get { return _clerk; }
            set {
                _clerk = value;
                Notify("Clerk");
            }
        }
        public string SettleClerk {
            get { return _settleClerk; }
            set {
                _settleClerk = value;
                Notify("SettleClerk");
            }
        }
        public string Register {
            get { return _register; }
            set {
                _register = value;
                Notify("Register");
            }
        }
        public string SettleRegister {
            get { return _settleRegister; }
            set {
                _settleRegister = value;
                Notify("SettleRegister");
            }
        }
        public string Amount {
            get { return _amount; }
            set {
                _amount = value;
                Notify("Amount");
            }
        }
        public string SettleAmount {
            get { return _settleAmount; }
            set {
                _settleAmount = value;
                Notify("SettleAmount");
            }
        }
        /// <summary>
        /// SettleDiffAmount is stored, not computed: an Amount of 20.00 and a SettleAmount of 25.00
        /// leave it as last set rather than 5.00 or -5.00.
        /// </summary>
        public string SettleDiffAmount {
            get { return _settleDiffAmount; }
            set {
                _settleDiffAmount = value;
                Notify("SettleDiffAmount");
            }
        }
        public string Group {
            get { return _group; }
            set {
                _group = value;
                Notify("Group");
            }
        }
        /// <summary>
        /// Fires on every assignment, including one that repeats the current value, because no
        /// setter compares the old and new text.
        /// </summary>
        protected void Notify(string propName) {
            if(this.PropertyChanged != null)
                this.PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propName));
        }
    }
}
