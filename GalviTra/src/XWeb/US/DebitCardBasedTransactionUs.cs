/*
 * Serves as the base for US debit card transactions, setting US and USD. It adds the US debit
 * elements and a PIN data block to the inherited card request. GetRequest appends the base fields,
 * then UsDebitData's own request when it is present, then the PIN block. ValidateRequest runs the
 * base check before the US data check. Subclasses call base.GetRequest first and append their own
 * fields after it.
 */
using GalviTra.Helper;
using GalviTra.XWeb.Common;

namespace GalviTra.XWeb.US
{
    public class DebitCardBasedTransactionUs : CardBasedTransaction, IUsDebitTransaction
    {
        #region fields
        public string PinDataBlock = string.Empty;
        #endregion

        public DebitCardBasedTransactionUs()
        {
            UsDebitData = new UsDebitElements();

            // Set Currency and Country
            Country = Countries.Us;
            Currency = Currencies.USD;
        }

        #region IUsDebitTransaction
        public UsDebitElements UsDebitData
        { get; set; }
        #endregion

        #region request
        internal override string GetRequest()
        {
            var fullRequest = string.Empty;

            // base
            fullRequest += base.GetRequest();

            // UsDebitElements
            if (UsDebitData != null)
            {
                fullRequest += UsDebitData.GetRequest();
            }

            // PinDataBlock
            fullRequest += TransactionHelper.GetParamValue(XWebRequestFields.PinDataBlock, PinDataBlock);

            return fullRequest;
        }

        internal override bool ValidateRequest(out string errorMsg)
        {
            // Check base
            if (!base.ValidateRequest(out errorMsg))
            {
                return false;
            }

            // Validate UsDebitElements
            if (UsDebitData == null || !UsDebitData.ValidateRequest(out errorMsg))
            {
                // This replaces any message that UsDebitData.ValidateRequest produced, so a null
                // object and a failed check report the same text.
                errorMsg = "No US Data";
                return false;
            }

            return true;
        }
        #endregion
    }
}
