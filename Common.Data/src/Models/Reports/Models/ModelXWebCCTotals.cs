/*
 * Represents one row of a card totals report keyed by card type and transaction type, with count,
 * amount, average and group as text. Each setter saves its value and then raises PropertyChanged
 * under the property's name.
 */
namespace Common.Data.Models.Reports.Models {
    internal class ModelXWebCCTotals : System.ComponentModel.INotifyPropertyChanged {

        #region Members Variables

        private string _cardType;
        private string _tranType;
        private string _count;
        private string _amount;
        private string _average;
        private string _group;

        #endregion


        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        public string CardType {
            get { return _cardType; }
            set {
                _cardType = value;
                Notify("CardType");
            }
        }
        public string TranType {
            get { return _tranType; }
            set {
                _tranType = value;
                Notify("TranType");
            }
        }
        public string Count {
            get { return _count; }
            set {
                _count = value;
                Notify("Count");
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
        /// Average is stored, not computed, so a Count of 4 and an Amount of 100.00 leave it at
        /// whatever text was last set rather than 25.00.
        /// </summary>
        public string Average {
            get { return _average; }
            set {
                _average = value;
                Notify("Average");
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
        /// Invoked only from the setters; when nothing is subscribed the event is null and no event
        /// is raised.
        /// </summary>
        protected void Notify(string propName) {
            if(this.PropertyChanged != null)
                this.PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propName));
        }
    }
}
