/*
 * Holds the outcome of one check-reading operation as bindable properties: a status code and
 * message, the device name, routing, account and check numbers with the _micr text, both sides of
 * the check, the franking and endorsing options, and an amount. Each setter stores its value and
 * then raises PropertyChanged with the property name. Nothing is parsed, validated or derived from
 * another field.
 */
using System.ComponentModel;

namespace Common.Data.Models.TransactionProcessing
{
    internal class ModelCheckReaderTransaction : INotifyPropertyChanged
    {
        #region Private Data
        /// <summary>
        /// _resultCode defaults to 0 and _resultMessage to null. The two are set independently, so
        /// nothing keeps the message consistent with the code.
        /// </summary>
        private int _resultCode;
        private string _resultMessage;
        private string _deviceName;
        private string _routingNumber;
        private string _accountNumber;
        private string _checkNumber;
        /// <summary>
        /// _micr is held alongside _routingNumber, _accountNumber and _checkNumber. Setting one
        /// neither splits into nor rebuilds the others.
        /// </summary>
        private string _micr;
        private bool _micrReader;
        /// <summary>
        /// Both sides of the check are stored as strings, and the class places no limit on their
        /// length.
        /// </summary>
        private string _frontOfCheck;
        private string _backOfCheck;
        /// <summary>
        /// _franking and _frankCheck are two separate flags, while _endorsing is a flag and
        /// _endorseCheck a string. Each is set independently of its partner.
        /// </summary>
        private bool _franking;
        private bool _frankCheck;
        private bool _endorsing;
        private string _endorseCheck;
        /// <summary>
        /// The amount is text, so "25.00" and "25" are kept as different values and no arithmetic
        /// happens here.
        /// </summary>
        private string _amount;
        #endregion

        #region Events
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Private, so only this class's setters can raise the event. It does nothing when no
        /// handler is attached.
        /// </summary>
        private void Notify(string propName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
            }

        }
        #endregion



        /// <summary>
        /// Each property writes the field before notifying, so a handler reading the property
        /// during the event sees the new value. Reassigning an equal value still raises the event.
        /// </summary>
        public int ResultCode
        {
            get { return _resultCode; }
            set
            {
                _resultCode = value;
                Notify("ResultCode");
            }
        }

        public string ResultMessage
        {
            get { return _resultMessage; }
            set
            {
                _resultMessage = value;
                Notify("ResultMessage");
            }
        }

        public string DeviceName
        {
            get { return _deviceName; }
            set
            {
                _deviceName = value;
                Notify("DeviceName");
            }
        }

        public string RoutingNumber
        {
            get { return _routingNumber; }
            set
            {
                _routingNumber = value;
                Notify("RoutingNumber");
            }
        }

        public string AccountNumber
        {
            get { return _accountNumber; }
            set
            {
                _accountNumber = value;
                Notify("AccountNumber");
            }
        }

        public string CheckNumber
        {
            get { return _checkNumber; }
            set
            {
                _checkNumber = value;
                Notify("CheckNumber");
            }
        }

        public string Micr
        {
            get { return _micr; }
            set
            {
                _micr = value;
                Notify("Micr");
            }
        }

        public bool MicrReader
        {
            get { return _micrReader; }
            set
            {
                _micrReader = value;
                Notify("MicrReader");
            }
        }

        public string FrontOfCheck
        {
            get { return _frontOfCheck; }
            set
            {
                _frontOfCheck = value;
                Notify("FrontOfCheck");
            }
        }

        public string BackOfCheck
        {
            get { return _backOfCheck; }
            set
            {
                _backOfCheck = value;
                Notify("BackOfCheck");
            }
        }


        public bool Franking
        {
            get { return _franking; }
            set
            {
                _franking = value;
                Notify("Franking");
            }
        }

        public bool FrankCheck
        {
            get { return _frankCheck; }
            set
            {
                _frankCheck = value;
                Notify("FrankCheck");
            }
        }

        public bool Endorsing
        {
            get { return _endorsing; }
            set
            {
                _endorsing = value;
                Notify("Endorsing");
            }
        }

        public string EndorseCheck
        {
            get { return _endorseCheck; }
            set
            {
                _endorseCheck = value;
                Notify("EndorseCheck");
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

    }
}
