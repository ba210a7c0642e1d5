namespace VelraLio.Hardware.PinPad.Helper
{
    using Devices;

    /// <summary>
    /// A class for bundling and passing device parameters
    /// </summary>
    public class DeviceParameters
    {
        /// <summary>
        /// Format - Trans 3  COR
        /// </summary>
        public TransactionTypes TransactionType;
        /// <summary>
        /// Format - Amount 10  0000000000
        /// The total amount that the customer is being charged.
        /// </summary>
        public int Amount;
        /// <summary>
        /// Format - Tip Support 1  0
        /// </summary>
        public bool TipSupport;
        /// <summary>
        /// Format - Trans 10  0000000000
        /// </summary>
        public int CashBackAmount;
        /// <summary>
        /// Format - Trans A  Y
        /// </summary>
        public string PublicEncryptionKey;
        /// <summary>
        /// Format - A 32  INTEGRATION APPLICATION
        /// Integration app name.
        /// </summary>
        public string INTEGRATIONAPPLICATION;
        /// <summary>
        /// Format - A 1  Y
        /// </summary>
        public ManualCardEntryOptions ManualEntryOption;
        /// <summary>
        /// Format - A 1  Y
        /// </summary>
        public bool CashBackPrompt;
        /// <summary>
        /// The cash back options are kept as strings, separate from the int CashBackAmount.
        /// </summary>
        public string CashBackOption1;
        public string CashBackOption2;
        public string CashBackOption3;
        /// <summary>
        /// Format - A 1  Y
        /// </summary>
        public string CashBackLimit;
        /// <summary>
        /// Amount confirmation is on by default. Every other field starts at its type default:
        /// zero, false or null.
        /// </summary>
        public bool ConfirmAmountEnabled = true;
    }
}
