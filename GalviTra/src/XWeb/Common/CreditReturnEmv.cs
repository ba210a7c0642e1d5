/*
 * Adds receipt-only EMV data to a credit return. EmvDataElements is created flagged ReceiptOnly,
 * and its receipt request is appended after the return fields. Validation requires that EmvData
 * exists and passes ValidateReceiptOnlyFields.
 */
using GalviTra.Helper;

namespace GalviTra.XWeb.Common
{
    /// <summary>
    /// Credit Return EMV transaction
    /// </summary>
    public abstract class CreditReturnEmv : CreditReturn, IEmvTransaction
    {
        /// <summary>
        /// constructor
        /// </summary>
        protected CreditReturnEmv()
        {
            EmvData = new EmvDataElements();
            // The flag is set here once; a replacement EmvDataElements assigned later keeps
            // whatever ReceiptOnly value the caller gives it.
            EmvData.ReceiptOnly = true;
        }

        #region IEmvTransaction Members

        public EmvDataElements EmvData { get; set; }

        #endregion

        internal override string GetRequest()
        {
            var request = string.Empty;
            request += base.GetRequest();
            if (EmvData != null)
            {
                request += EmvData.GetReceiptRequest();
            }
            return request;
        }

        internal override bool ValidateRequest(out string errorMsg)
        {
            if (!base.ValidateRequest(out errorMsg))
            {
                return false;
            }

            // GetRequest tolerates a null EmvData, but this check rejects it with the same message
            // as failed receipt fields.
            if (EmvData == null || !EmvData.ValidateReceiptOnlyFields())
            {
                errorMsg = "Invalid ICC Data";
                return false;
            }

            return true;
        }
    }
}
