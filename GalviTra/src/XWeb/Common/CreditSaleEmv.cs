using GalviTra.Helper;

namespace GalviTra.XWeb.Common
{
    /// <summary>
    /// Credit Sale EMV transaction
    /// </summary>
    public abstract class CreditSaleEmv : CreditSale, IEmvTransaction
    {
        /// <summary>
        /// Chip sale. It requests a follow-up transaction, and its request carries full EMV data
        /// including PIN data.
        /// </summary>
        protected CreditSaleEmv()
        {
            EmvData = new EmvDataElements();
            SendFollowupTransaction = true;
        }

        /// <summary>
        /// GetRequest
        /// </summary>
        /// <returns>string</returns>
        internal override string GetRequest()
        {
            var ret = new System.Text.StringBuilder();
            ret.Append(base.GetRequest());
            if (EmvData != null)
            {
                ret.Append(EmvData.GetFullRequestWithPinData());
            }
            return ret.ToString();
        }
        /// <summary>
        /// ValidateRequest
        /// </summary>
        /// <param name="errorMsg"></param>
        /// <returns>bool</returns>
        internal override bool ValidateRequest(out string errorMsg)
        {
            if (!base.ValidateRequest(out errorMsg)) { return false; }
            // Fails when EmvData is null or the chip transaction fields are incomplete, and sets
            // an error message.
            if (EmvData == null || !EmvData.ValidateChipTransactionFields())
            {
                errorMsg = "Missing EMV data";
                return false;
            }

            return true;

        }
        #region IEmvTransaction Members

        /// <summary>
        /// Gets or sets the EMV data fields.
        /// </summary>
        /// <value>
        /// The EMV data.
        /// </value>
        public EmvDataElements EmvData { get; set; }

        #endregion
    }
}
