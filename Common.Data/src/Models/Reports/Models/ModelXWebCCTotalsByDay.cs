/*
 * Holds one day of card totals as one text figure per card column, from all cards through the
 * individual brands and fleet cards to PayPal. No figure is computed from another: every column is
 * set on its own and announces only its own name through PropertyChanged. The class only holds
 * data; setters replace the stored text and notify, and reading a property never changes state.
 */
namespace Common.Data.Models.Reports.Models {
    internal class ModelXWebCCTotalsByDay : System.ComponentModel.INotifyPropertyChanged {

        #region Members Variables

        /// <summary>
        /// Date is the row key, while ModelXWebCCTotalsByMid keeps the same card columns but is
        /// keyed by Mid instead.
        /// </summary>
        private string _date;
        private string _allCards;
        private string _visaMc;
        private string _visaMcDisc;
        private string _visa;
        private string _mc;
        private string _discover;
        private string _amex;
        private string _diners;
        private string _debit;
        private string _jcb;
        private string _fleet;
        private string _fleetOne;
        private string _fleetWide;
        private string _fuelMan;
        private string _voyager;
        private string _wex;
        private string _payPal;

        #endregion


        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        public string Date {
            get { return _date; }
            set {
                _date = value;
                Notify("Date");
            }
        }
        /// <summary>
        /// AllCards is not derived from the brand columns; setting Visa to 10.00 and Mc to 5.00
        /// leaves AllCards as it was rather than 15.00.
        /// </summary>
        public string AllCards {
            get { return _allCards; }
            set {
                _allCards = value;
                Notify("AllCards");
            }
        }
        /// <summary>
        /// VisaMc and VisaMcDisc are stored separately from Visa and Mc, and none of these setters
        /// updates the combined columns.
        /// </summary>
        public string VisaMc {
            get { return _visaMc; }
            set {
                _visaMc = value;
                Notify("VisaMc");
            }
        }
        public string VisaMcDisc {
            get { return _visaMcDisc; }
            set {
                _visaMcDisc = value;
                Notify("VisaMcDisc");
            }
        }
        public string Visa {
            get { return _visa; }
            set {
                _visa = value;
                Notify("Visa");
            }
        }
        public string Mc {
            get { return _mc; }
            set {
                _mc = value;
                Notify("Mc");
            }
        }
        public string Discover {
            get { return _discover; }
            set {
                _discover = value;
                Notify("Discover");
            }
        }
        public string Amex {
            get { return _amex; }
            set {
                _amex = value;
                Notify("Amex");
            }
        }
        public string Diners {
            get { return _diners; }
            set {
                _diners = value;
                Notify("Diners");
            }
        }
        public string Debit {
            get { return _debit; }
            set {
                _debit = value;
                Notify("Debit");
            }
        }
        public string Jcb {
            get { return _jcb; }
            set {
                _jcb = value;
                Notify("Jcb");
            }
        }
        /// <summary>
        /// Fleet is its own column; FleetOne, FleetWide, FuelMan, Voyager and Wex are stored
        /// independently and do not roll up into it.
        /// </summary>
        public string Fleet {
            get { return _fleet; }
            set {
                _fleet = value;
                Notify("Fleet");
            }
        }
        public string FleetOne {
            get { return _fleetOne; }
            set {
                _fleetOne = value;
                Notify("FleetOne");
            }
        }
        public string FleetWide {
            get { return _fleetWide; }
            set {
                _fleetWide = value;
                Notify("FleetWide");
            }
        }
        public string FuelMan {
            get { return _fuelMan; }
            set {
                _fuelMan = value;
                Notify("FuelMan");
            }
        }
        public string Voyager {
            get { return _voyager; }
            set {
                _voyager = value;
                Notify("Voyager");
            }
        }
        public string Wex {
            get { return _wex; }
            set {
                _wex = value;
                Notify("Wex");
            }
        }
        public string PayPal {
            get { return _payPal; }
            set {
                _payPal = value;
                Notify("PayPal");
            }
        }
        /// <summary>
        /// Each name string passed here must match its property exactly, since the event gives
        /// listeners only that string to tell what changed.
        /// </summary>
        protected void Notify(string propName) {
            if(this.PropertyChanged != null)
                this.PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propName));
        }
    }
}
