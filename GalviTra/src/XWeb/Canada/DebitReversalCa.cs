using System.Text;
using Common.Utilities.Utilities;
using GalviTra.Helper;
using GalviTra.XWeb.Common;
using GalviTra.XWeb.US;

namespace GalviTra.XWeb.Canada
{
    /// <summary>
    /// A reversal of a canadian debit card transaction. This will cancel the transaction as if it never occurred.
    /// </summary>
    public class DebitReversalCa : TransactionBase
    {
        /// <summary>
        /// ID of the transaction to be voided.
        /// </summary>
        public string TransactionId = string.Empty;

        /// <summary>
        /// The reason for the void. Used for statistical purposes.
        /// </summary>
        public XWebVoidReasonCode ReasonCode = XWebVoidReasonCode.Unknown;

        /// <summary>
        /// Construct a new instance of CanadianDebitReversal.
        /// </summary>
        public DebitReversalCa()
        {
            // The constructor fixes the type, country and currency, so this request always goes
            // out as a Canadian debit void in CAD. Callers set only TransactionId and ReasonCode.
            TranType = XWebTranType.DebitVoidTransaction;
            Country = Countries.Canada;
            Currency = Currencies.CAD;
        }

        /// <summary>
        /// Overridden from TransactionBase. Gathers and formats the data contained in this object related to
        /// the request to the server.
        /// </summary>
        /// <returns></returns>
        internal override string GetRequest()
        {
            StringBuilder request = new StringBuilder();

            // The full header is written first, and the two reversal parameters are appended after
            // it.
            request.Append(GetHeader(XWebHeaderType.Full));

            request.Append(TransactionHelper.GetParamValue(XWebRequestFields.TransactionID, TransactionId));
            // The reason code is turned into a string through XWebTypeStrings, not through the
            // enum's own name.
            request.Append(TransactionHelper.GetParamValue(XWebRequestFields.ReasonCode,
                                                           XWebTypeStrings.GetXWebTypeString(ReasonCode)));

            return request.ToString();
        }

        /// <summary>
        /// Overridden from TransactionBase. Validates the information stored in the object's fields.
        /// </summary>
        /// <param name="errorMsg">Any error messages that are encountered during validation.</param>
        /// <returns>Returns true if the information is valid, false if not.</returns>
        internal override bool ValidateRequest(out string errorMsg)
        {
            // Base checks run first. If they fail, their message is returned unchanged and the
            // checks below are skipped.
            if (!base.ValidateRequest(out errorMsg))
            {
                return false;
            }
            // Unknown is the field's starting value, so a reason must be chosen before the request
            // is valid.
            if (ReasonCode == XWebVoidReasonCode.Unknown)
            {
                errorMsg = "Invalid ReasonCode";
                return false;
            }
            // Null, empty and whitespace-only IDs are rejected. The ID's format is not checked.
            if (StringUtilities.IsNullOrWhitespace(TransactionId))
            {
                errorMsg = "Invalid TransactionID";
                return false;
            }
            return true;
        }
    }
}
