namespace GalviTra.XWeb.Common
{
	/// <summary>
	/// Debit Return EMV
	/// </summary>
	public abstract class DebitReturnEmv : DebitReturn
	{
		/// <summary>
		/// Constructor
		/// </summary>
		protected DebitReturnEmv() {}
	}
}
