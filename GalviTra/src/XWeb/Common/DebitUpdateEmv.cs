using GalviTra.Helper;

namespace GalviTra.XWeb.Common
{
    /// <summary>
    /// Debit Update EMV class
    /// </summary>
    public abstract class DebitUpdateEmv : DebitUpdate, IEmvTransaction
    {
        protected DebitUpdateEmv()
        {
            EmvData = new EmvDataElements();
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

        /// <summary>
        /// GetRequest
        /// </summary>
        /// <returns>string</returns>       
        internal override string GetRequest()
        {
            var request = string.Empty;

            request += base.GetRequest();

            if (EmvData != null)
            {
                request += EmvData.GetFullRequest();
            }

            return request;

        }

        /// <summary>
        /// ValidateRequest
        /// </summary>
        /// <param name="errorMsg"></param>
        /// <returns></returns>
        internal override bool ValidateRequest(out string errorMsg)
        {
            if (!base.ValidateRequest(out errorMsg))
            {
                return false;
            }

            // Returns false without an error message of its own, so errorMsg keeps whatever the
            // base validation left.
            if (EmvData == null || !EmvData.ValidateChipTransactionFields())
            {
                return false;
            }
            return true;
        }

    }
}
