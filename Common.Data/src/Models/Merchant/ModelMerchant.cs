/*
 * Holds one merchant's processor type, registration key, merchant ID and ACH processor value for
 * binding. Each setter stores the value unchecked and raises PropertyChanged with its own property
 * name through Notify, even when the value has not changed.
 */
using System.ComponentModel;

namespace Common.Data.Models.Merchant
{
    public class ModelMerchant :INotifyPropertyChanged
    {
        private Enums.CreditCardProcessorType _merchantType;
        public Enums.CreditCardProcessorType MerchantType
        {
            get { return _merchantType; }
            set
            {
                _merchantType = value;
                Notify("MerchantType");
            }
        }

        private string _regkey;
        public string Regkey
        {
            get { return _regkey; }
            set
            {
                _regkey = value;
                Notify("Regkey");
            }
        }

        private string _merchantId;

        public string MerchantId
        {
            get { return _merchantId; }
            set
            {
                _merchantId = value;
                Notify("MerchantId");
            }
        }

        /// <summary>
        /// Starts as the string "2" rather than null, so a new instance already carries an ACH
        /// processor value. It stays a string and is never parsed here.
        /// </summary>
        private string _achprocessor = "2";

        public string Achprocessor
        {
            get { return _achprocessor; }
            set
            {
                _achprocessor = value;
                Notify("Achprocessor");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Returns without effect when no handler is attached.
        /// </summary>
        private void Notify(string propName)
        {
            if (PropertyChanged != null) { PropertyChanged(this, new PropertyChangedEventArgs(propName)); }
        }
    }
}
