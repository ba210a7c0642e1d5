/*
 * Builds a US EMV debit return on top of the Canadian debit return class. The constructor adds an
 * empty EMV element set and sets US and USD. GetRequest appends the full EMV request after the
 * base request. ValidateRequest needs the base check to pass and then the EMV chip-field check.
 */
using System.Text;
using GalviTra.Helper;
using GalviTra.XWeb.Canada;
using GalviTra.XWeb.Common;

namespace GalviTra.XWeb.US
{
    public class DebitReturnEmvUs : DebitReturnCa, IEmvTransaction
    {
        public DebitReturnEmvUs()
            : base()
        {
            EmvData = new EmvDataElements();

            // Set Currency and Country
            Country = Countries.Us;
            Currency = Currencies.USD;
        }

        #region IEmvTransaction
        public EmvDataElements EmvData
        { get; set; }
        #endregion

        #region request
        internal override string GetRequest()
        {
            var sb = new StringBuilder();

            // Request
            sb.Append(base.GetRequest());

            // Add EMV Data
            if (EmvData != null)
            {
                sb.Append(EmvData.GetFullRequest());
            }

            return sb.ToString();
        }
        
        internal override bool ValidateRequest(out string errorMsg)
        {
            if (!base.ValidateRequest(out errorMsg))
            {
                return false;
            }
            else
            {
                if (EmvData == null || !EmvData.ValidateChipTransactionFields())
                {
                    // This line runs only after the base has passed, so it overwrites the base's
                    // message. A null EmvData and failing chip fields give the same text.
                    errorMsg = "Missing EMV data";
                    return false;
                }
            }

            return true;
        }
        #endregion
    }
}
