/*
 * Extends the debit void for chip cards. The constructor sets CHIP track capability and creates
 * EmvDataElements, and GetRequest appends its full EMV request after every debit void field.
 * Validation keeps all debit void checks and adds a requirement that EmvData exists and passes
 * ValidateChipTransactionFields.
 */
using GalviTra.Helper;

namespace GalviTra.XWeb.Common
{
    /// <summary>
    /// Debit Void EMV
    /// </summary>
    public abstract class DebitVoidEmv : DebitVoid, IEmvTransaction
    {
        public string EMVIssuerScriptResults = string.Empty;
        public string EMVIssuerApplicationData = string.Empty;
        public string EMVApplicationCryptogram = string.Empty;
        public string EMVCryptogramInformationData = string.Empty;
        public string EMVTerminalVerificationResults = string.Empty;
        public string EMVTransactionStastusInformation = string.Empty;

        /// <summary>
        /// Constructor
        /// </summary>
        protected DebitVoidEmv()
        {
            // Sets the inherited track capability to chip before any request is built.
            TrackCapabilities = XWebTrackCapabilities.CHIP;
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
            var ret = new System.Text.StringBuilder();
            ret.Append(base.GetRequest());
            // A null EmvData yields the debit void request alone, but ValidateRequest rejects it.
            if (EmvData != null)
            {
                ret.Append(EmvData.GetFullRequest());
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
            // Base failures keep their own message; only the EMV check reports "Missing EMV data".
            if (EmvData == null || !EmvData.ValidateChipTransactionFields())
            {
                errorMsg = "Missing EMV data";
                return false;
            }

            return true;

        }
    }
}
