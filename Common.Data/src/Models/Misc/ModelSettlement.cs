/*
 * Holds one settlement summary for display: the batch item count, plus counts and amounts for
 * credit and debit purchases and returns. All values are strings, so no arithmetic or totalling
 * happens here. Every setter stores its value, then calls Notify with an empty name instead of its
 * own property name.
 */
using System.ComponentModel;

namespace Common.Data.Models.Misc
{
    public class ModelSettlement : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        private void Notify(string propName)
        {
            if (PropertyChanged != null) { PropertyChanged(this, new PropertyChangedEventArgs(propName)); }
        }

        /// <summary>
        /// Counts start as "0" and amounts as "0.00", so an untouched instance shows zero totals
        /// instead of null.
        /// </summary>
        private string _totalItemsInBatch = "0";
        public string TotalItemsInBatch
        {
            get { return _totalItemsInBatch; }
            set
            {
                _totalItemsInBatch = value;
                // The empty name passed here is the same in every setter, so a listener cannot
                // tell from the name which total changed.
                Notify("");
            }
        }
        /// <summary>
        /// Stored as text. A value such as "abc" is accepted, since nothing parses it.
        /// </summary>
        private string _totalCreditPurchaseCount = "0";
        public string TotalCreditPurchaseCount
        {
            get { return _totalCreditPurchaseCount; }
            set
            {
                _totalCreditPurchaseCount = value;
                Notify("");
            }
        }

        /// <summary>
        /// Amount strings are never formatted here. A caller setting "5" gets "5", not "5.00".
        /// </summary>
        private string _totalCreditPurchaseAmount = "0.00";
        public string TotalCreditPurchaseAmount
        {
            get { return _totalCreditPurchaseAmount; }
            set
            {
                _totalCreditPurchaseAmount = value;
                Notify("");
            }
        }

        private string _totalCreditReturnCount = "0";
        public string TotalCreditReturnCount
        {
            get { return _totalCreditReturnCount; }
            set
            {
                _totalCreditReturnCount = value;
                Notify("");
            }
        }

        private string _totalCreditReturnAmount = "0.00";
        public string TotalCreditReturnAmount
        {
            get { return _totalCreditReturnAmount; }
            set
            {
                _totalCreditReturnAmount = value;
                Notify("");
            }
        }

        /// <summary>
        /// The debit totals mirror the credit totals, with the same defaults and the same
        /// empty-name notification.
        /// </summary>
        private string _totalDebitPurchaseCount = "0";
        public string TotalDebitPurchaseCount
        {
            get { return _totalDebitPurchaseCount; }
            set
            {
                _totalDebitPurchaseCount = value;
                Notify("");
            }
        }

        private string _totalDebitPurchaseAmount = "0.00";
        public string TotalDebitPurchaseAmount
        {
            get { return _totalDebitPurchaseAmount; }
            set
            {
                _totalDebitPurchaseAmount = value;
                Notify("");
            }
        }

        private string _totalDebitReturnCount = "0";
        public string TotalDebitReturnCount
        {
            get { return _totalDebitReturnCount; }
            set
            {
                _totalDebitReturnCount = value;
                Notify("");
            }
        }

        private string _totalDebitReturnAmount = "0.00";
        public string TotalDebitReturnAmount
        {
            get { return _totalDebitReturnAmount; }
            set
            {
                _totalDebitReturnAmount = value;
                Notify("");
            }
        }
    }
}
