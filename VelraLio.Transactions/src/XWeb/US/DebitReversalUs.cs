/*
 * Debit reversal, sent exactly like a US debit void. Only validation is overridden here, rejecting
 * an Unknown reason code or a blank transaction ID once the DebitVoidUs checks have passed.
 */
namespace VelraLio.Transactions.XWeb.US
{
    using VelraLio.Transactions.Helper;
    using global::Common.Utilities.CommonInterfaces;

	internal class DebitReversalUs : DebitVoidUs
	{
        public DebitReversalUs(IProcessor processor) : base(processor)
        {
        }

		internal override bool ValidateRequest(out string errorMsg)
		{
			if (!base.ValidateRequest(out errorMsg))
            {
				return false;
            }
            if (ReasonCode == XWebVoidReasonCode.Unknown)
            {
                errorMsg = "Invalid ReasonCode";
                return false;
            }
            if (string.IsNullOrWhiteSpace(TransactionId))
            {
                errorMsg = "Invalid TransactionID";
                return false;
            }
            return true;
        }
    }
}
