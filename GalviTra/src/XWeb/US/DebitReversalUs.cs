using Common.Utilities.Utilities;
using GalviTra.Helper;
using GalviTra.XWeb.Common;

namespace GalviTra.XWeb.US
{
    /// <summary>
    /// Used for voiding a previously executed debit card transaction. This is the preferred method
    /// over DebitReturn in the event of an unintentional transaction.
    /// </summary>
    public class DebitReversalUs : DebitVoidUs
    {
        /// <summary>
        /// Construct a new instance of DebitReversalUs.
        /// </summary>
        public DebitReversalUs()
        {
        }

        /// <summary>
        /// Overridden from TransactionBase. Validates the information stored in the object's fields.
        /// </summary>
        /// <param name="errorMsg">Any error messages that are encountered during validation.</param>
        /// <returns>Returns true if the information is valid, false if not.</returns>
        internal override bool ValidateRequest(out string errorMsg)
        {
            // The DebitVoidUs checks run first, and their error message passes through unchanged.
            if (!base.ValidateRequest(out errorMsg))
            {
                return false;
            }
            // Only the first failing check's message is reported. Unknown is rejected, so a real
            // reason must be chosen.
            if (ReasonCode == XWebVoidReasonCode.Unknown)
            {
                errorMsg = "Invalid ReasonCode";
                return false;
            }
            // An ID made only of whitespace fails here as well as a null or empty one.
            if (StringUtilities.IsNullOrWhitespace(TransactionId))
            {
                errorMsg = "Invalid TransactionID";
                return false;
            }
            return true;
        }
    }
}
