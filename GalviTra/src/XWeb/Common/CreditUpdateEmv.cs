using GalviTra.Helper;

namespace GalviTra.XWeb.Common
{
    /// <summary>
    /// Credit Update EMV
    /// </summary>
    public abstract class CreditUpdateEmv : CreditUpdate, IEmvTransaction
    {
        protected CreditUpdateEmv()
        {
            EmvData = new EmvDataElements();
        }

        /// <summary>
        /// Gets or sets the EMV data fields.
        /// </summary>
        /// <value>
        /// The EMV data.
        /// </value>
        public EmvDataElements EmvData { get; set; }
        /// <summary>
        /// GetRequest
        /// </summary>
        /// <returns></returns>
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

            // Returns false without setting its own message, so errorMsg keeps whatever the base
            // validation left.
            if (EmvData == null || !EmvData.ValidateChipTransactionFields())
            {
                return false;
            }
            return true;
        }

    }
}
