/*
 * Carries one row of an offline transaction detail report as fourteen text fields covering the
 * card, amounts, batch and item numbers, approval codes, times and offline status. Values pass
 * through unchanged, with no parsing or checks, so null and empty text are kept as given. Every
 * setter writes its field and then raises PropertyChanged under the public property name, even
 * when the new value equals the old one.
 */
namespace Common.Data.Models.Reports.Models {
    internal class ModelOfflineTransactionDetail : System.ComponentModel.INotifyPropertyChanged {

        #region Members Variables

        private string _tranType;
        private string _account;
        private string _expYymm;
        private string _cardType;
        private string _resultCode;
        private string _amount;
        private string _origAmount;
        private string _itemNo;
        private string _batchNo;
        private string _approvalCode;
        private string _offlineApprovalCode;
        /// <summary>
        /// Backs the TranDateTime property, and the event carries the name TranDateTime, not
        /// DateTime, so a listener must match on that name.
        /// </summary>
        private string _dateTime;
        private string _offlineDateTime;
        private string _offlineStatus;

        #endregion

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        public string TranType {
            get { return _tranType;}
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
        /// Cased ExpYyMm here, while the settlement model uses ExpYymm; the notification strings
        /// differ in case, so code comparing names must treat them as two different names.
        /// </summary>
        public string ExpYyMm {
            get { return _expYymm; }
            set {
                _expYymm = value;
                Notify("ExpYyMm");
            }
        }
        public string CardType {
            get { return _cardType; }
            set {
                _cardType = value;
                Notify("CardType");
            }
        }
        public string ResultCode {
            get { return _resultCode; }
            set {
                _resultCode = value;
                Notify("ResultCode");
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
        /// OrigAmount is stored apart from Amount, and setting one never changes the other or
        /// raises the other's notice.
        /// </summary>
        public string OrigAmount {
            get { return _origAmount; }
            set {
                _origAmount = value;
                Notify("OrigAmount");
            }
        }
        public string ItemNo {
            get { return _itemNo; }
            set {
                _itemNo = value;
                Notify("ItemNo");
            }
        }
        public string BatchNo {
            get { return _batchNo; }
            set {
                _batchNo = value;
                Notify("BatchNo");
            }
        }
        public string ApprovalCode {
            get { return _approvalCode; }
            set {
                _approvalCode = value;
                Notify("ApprovalCode");
            }
        }
        public string OfflineApprovalCode {
            get { return _offlineApprovalCode; }
            set {
                _offlineApprovalCode = value;
                Notify("OfflineApprovalCode");
            }
        }
        public string TranDateTime {
            get { return _dateTime; }
            set {
                _dateTime = value;
                Notify("TranDateTime");
            }
        }
        public string OfflineDateTime {
            get { return _offlineDateTime; }
            set {
                _offlineDateTime = value;
                Notify("OfflineDateTime");
            }
        }
        public string OfflineStatus {
            get { return _offlineStatus; }
            set {
                _offlineStatus = value;
                Notify("OfflineStatus");
            }
        }
        /// <summary>
        /// Shared by every setter; the string passed must equal the property name exactly, or a
        /// listener watching that property will not receive its name.
        /// </summary>
        protected void Notify(string propName) {
            if(this.PropertyChanged != null)
                this.PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propName));
        }
    }
}
