/*
 * Adds Canadian debit fields and a PIN block to a card-based transaction. GetRequest appends the
 * CanadianDebitElements parameters after the base request, then the PIN block. ValidateRequest
 * runs the base checks first and only then requires the Canadian data to exist and pass its own
 * validation. DebitReturnCa builds on this request.
 */
using GalviTra.Helper;
using GalviTra.XWeb.Common;

namespace GalviTra.XWeb.Canada
{
    /// <summary>
    /// Base class for Canadian Debit Card Based Transactions
    /// </summary>
    public class DebitCardBasedTransactionCa : CardBasedTransaction, ICanadianDebitTransaction
    {
        /// <summary>
        /// Data for Canadian debit transaction
        /// </summary>
        public CanadianDebitElements CanadianDebitData { get; set; }

        /// <summary>
        /// value
        /// </summary>
        public string PinDataBlock = string.Empty;

        /// <summary>
        /// Create a Canadian Debit Transaction
        /// </summary>
        public DebitCardBasedTransactionCa()
        {
            // Set here so a new transaction starts with debit data. The public setter can still
            // assign null, which GetRequest skips and ValidateRequest rejects.
            CanadianDebitData = new CanadianDebitElements();

            Country = Countries.Canada;
            Currency = Currencies.CAD;
        }

        internal override string GetRequest()
        {
            string _secureString = string.Empty;

            _secureString += base.GetRequest();

            if (CanadianDebitData != null)
            {
                _secureString += CanadianDebitData.GetRequest();
            }
            _secureString += TransactionHelper.GetParamValue(XWebRequestFields.PinDataBlock, this.PinDataBlock);

            return _secureString;
        }

        internal override bool ValidateRequest(out string errorMsg)
        {
            if (!base.ValidateRequest(out errorMsg))
            {
                return false;
            }

            if (CanadianDebitData == null || !CanadianDebitData.ValidateRequest(out errorMsg))
            {
                errorMsg = "No Canadian Data";
                return false;
            }

            return true;
        }
    }
}
