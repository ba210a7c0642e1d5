using GalviTra.Helper;

namespace GalviTra.XWeb.Canada
{
    /// <summary>
    /// Interface for any Canadian debit transaction.
    /// </summary>
    public interface ICanadianDebitTransaction
    {
        /// <summary>
        /// Canadian Debit data that's needed part of the transaction.
        /// </summary>
        CanadianDebitElements CanadianDebitData { get; set; }
    }
}
