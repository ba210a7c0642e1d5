/*
 * Holds one totals row of a transaction report: transaction type, card type, count, amount,
 * average and group, all as strings. Each setter stores its value and raises PropertyChanged with
 * its own name through Notify, even if the value is unchanged. No value is computed from another,
 * so a caller must fill every column, Average included. The class is internal, and Notify is
 * protected so a subclass can raise other names.
 */
using System.ComponentModel;

namespace Common.Data.Models.Reports.Models
{
    class ModelXWebTransactionTotals : INotifyPropertyChanged
    {
        /// <summary>
        /// None of these fields is initialized, so every column reads null until set.
        /// </summary>
        private string _tranType;
        private string _cardType;
        private string _count;
        private string _amount;
        private string _average;
        private string _group;

        public event PropertyChangedEventHandler PropertyChanged;

        public string TranType
        {
            get { return _tranType; }
            set
            {
                _tranType = value;
                Notify("TranType");
            }
        }
        public string CardType
        {
            get { return _cardType; }
            set
            {
                _cardType = value;
                Notify("CardType");
            }
        }
        /// <summary>
        /// Stored as text. Nothing checks that it is a number.
        /// </summary>
        public string Count
        {
            get { return _count; }
            set
            {
                _count = value;
                Notify("Count");
            }
        }
        public string Amount
        {
            get { return _amount; }
            set
            {
                _amount = value;
                Notify("Amount");
            }
        }
        /// <summary>
        /// Not derived from Amount and Count. For example, Amount "100.00" with Count "4" leaves
        /// Average null unless a caller sets "25.00".
        /// </summary>
        public string Average
        {
            get { return _average; }
            set
            {
                _average = value;
                Notify("Average");
            }
        }
        /// <summary>
        /// A free string. No grouping or sorting happens in this class.
        /// </summary>
        public string Group
        {
            get { return _group; }
            set
            {
                _group = value;
                Notify("Group");
            }
        }

        /// <summary>
        /// Returns without raising anything when no handler is attached.
        /// </summary>
        protected void Notify(string propName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
            }
        }
    }
}
