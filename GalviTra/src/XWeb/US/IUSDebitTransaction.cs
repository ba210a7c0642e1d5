using GalviTra.Helper;

namespace GalviTra.XWeb.US
{
    /// <summary>
    /// Interface for any US debit transaction.
    /// </summary>
    public interface IUsDebitTransaction
    {
        /// <summary>
        /// US Debit data that's needed part of the transaction.
        /// </summary>
        UsDebitElements UsDebitData { get; set; }
    }
}
