namespace GalviTra.XWeb.Common
{
	/// <summary>
	/// Debit Sale
	/// </summary>
	public abstract class DebitSale : TransactionBase
	{
		/// <summary>
		/// Constructor
		/// </summary>
		protected DebitSale() {}
	}
}
