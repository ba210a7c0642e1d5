using System.Text;
using Common.Utilities.Logging;
using NORNEZA.XLCloud.Helper;

namespace VelraLio.Transactions.Helper
{
    /// <summary>
    /// U.S. Debit Elements
    /// </summary>
    internal class UsDebitElements
    {
        /// <summary>
        /// PinDataBlock value
        /// </summary>
        public string PinDataBlock { get; set; }

        /// <summary>
        /// Is EMV PIN Data (On transactions that use a chip)
        /// </summary>
        public bool IsEmvPinData { get; set; }
        /// <summary>
        /// When set, the missing PIN check in ValidateRequest is skipped.
        /// </summary>
        public bool ClessMobileCVMPerformed { get; set; }
        public bool ClessOnlinePinCvmFlag { get; set; }

        /// <summary>
        /// Get Request -- Create the XWeb Request String.
        /// </summary>
        /// <returns>String</returns>
        public virtual string GetRequest()
        {
            var request = new StringBuilder();

            // Chip PIN data goes out through the EMV fields, so the PIN block is sent only for
            // non-chip PIN entry.
            if (IsEmvPinData == false)
            {
                request.Append(
                    TransactionHelper.GetParamValue(
                        XWebRequestFields.PinDataBlock, PinDataBlock));
            }

            return request.ToString();
        }

        /// <summary>
        /// Validate Request -- Validates the fields.
        /// </summary>
        /// <param name="errorMsg">string</param>
        /// <returns>boolean</returns>
        public virtual bool ValidateRequest(out string errorMsg)
        {
            errorMsg = "";

            // PIN is only required for US Debit, US EBT and Canadian Debit
            if (string.IsNullOrWhiteSpace(PinDataBlock) && !ClessMobileCVMPerformed)
            {
                errorMsg = "PIN is Required for Debit Transactions";
                return false;
            }

            return true;
        }
    }
}
