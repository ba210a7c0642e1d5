namespace GalviTra.XWeb.Common
{
	/// <summary>
	/// Debit Return
	/// </summary>
	public abstract class DebitReturn : TransactionBase
	{
		/// <summary>
		/// Constructor
		/// </summary>
		protected DebitReturn() {}
	}
}
