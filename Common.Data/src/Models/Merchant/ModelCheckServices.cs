/*
 * Holds one set of check-service settings for binding to a view: on/off flags for the codes Air
 * through Ver, default sale and credit codes, a state string and a check-sale verification flag.
 * Each setter stores its value without validation, then raises PropertyChanged with that
 * property's own name through Notify, even when the new value equals the old one. No property
 * reads or changes another. That means the flags and the default codes can disagree: DefaultSale
 * stays "POP" even while Pop is false.
 */
using System.ComponentModel;

namespace Common.Data.Models.Merchant
{
    public class ModelCheckServices : INotifyPropertyChanged
    {
        /// <summary>
        /// The nine code flags from Air to Ver are never initialized here, so each starts false. A
        /// new instance has no service enabled until a caller sets one.
        /// </summary>
        private bool _air;
        public bool Air
        {
            get { return _air; }
            set
            {
                _air = value;
                Notify("Air");
            }
        }

        private bool _arc;
        public bool Arc
        {
            get { return _arc; }
            set
            {
                _arc = value;
                Notify("Arc");
            }
        }

        private bool _boc;
        public bool Boc
        {
            get { return _boc; }
            set
            {
                _boc = value;
                Notify("Boc");
            }
        }

        private bool _ccd;
        public bool Ccd
        {
            get { return _ccd; }
            set
            {
                _ccd = value;
                Notify("Ccd");
            }
        }

        private bool _pop;
        public bool Pop
        {
            get { return _pop; }
            set
            {
                _pop = value;
                Notify("Pop");
            }
        }

        private bool _ppd;
        public bool Ppd
        {
            get { return _ppd; }
            set
            {
                _ppd = value;
                Notify("Ppd");
            }
        }

        private bool _tel;
        public bool Tel
        {
            get { return _tel; }
            set
            {
                _tel = value;
                Notify("Tel");
            }
        }

        private bool _web;
        public bool Web
        {
            get { return _web; }
            set
            {
                _web = value;
                Notify("Web");
            }
        }

        private bool _ver;
        public bool Ver
        {
            get { return _ver; }
            set
            {
                _ver = value;
                Notify("Ver");
            }
        }

        /// <summary>
        /// Starts as "POP" and is a free string. The setter does not check it against the Pop flag
        /// or any other flag, so any text, null included, is stored and announced.
        /// </summary>
        private string _defaultsale = "POP";

        public string DefaultSale
        {
            get { return _defaultsale; }
            set
            {
                _defaultsale = value;
                Notify("DefaultSale");
            }
        }

        /// <summary>
        /// Starts as "PPD". Like DefaultSale, it is independent of the Ppd flag and is not
        /// validated.
        /// </summary>
        private string _defaultcredit = "PPD";

        public string DefaultCredit
        {
            get { return _defaultcredit; }
            set
            {
                _defaultcredit = value;
                Notify("DefaultCredit");
            }
        }

        /// <summary>
        /// Starts null, because nothing here assigns a default.
        /// </summary>
        private string _state;
        public string State
        {
            get { return _state; }
            set
            {
                _state = value;
                Notify("State");
            }
        }

        /// <summary>
        /// Starts false. It is separate from the Ver flag, so setting one leaves the other
        /// unchanged.
        /// </summary>
        private bool _verifychecksale;
        public bool VerifyCheckSale
        {
            get { return _verifychecksale; }
            set
            {
                _verifychecksale = value;
                Notify("VerifyCheckSale");
            }
        }
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// With no handler attached, PropertyChanged is null and nothing is raised. Properties can
        /// therefore be set before any view subscribes, and nothing fails.
        /// </summary>
        private void Notify(string propName)
        {
            if (PropertyChanged != null) { PropertyChanged(this, new PropertyChangedEventArgs(propName)); }
        }
    }
}
