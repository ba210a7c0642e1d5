namespace GalviTra.XWeb.Common
{
	/// <summary>
	/// Debit Sale EMV
	/// </summary>
	public abstract class DebitSaleEmv
	{
		/// <summary>
		/// Constructor
		/// </summary>
		protected DebitSaleEmv() {}
	}
}
