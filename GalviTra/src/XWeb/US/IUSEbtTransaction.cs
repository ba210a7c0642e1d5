using GalviTra.Helper;

namespace GalviTra.XWeb.US
{
    /// <summary>
    /// Interface for any US Ebt transaction.
    /// </summary>
    public interface IUsEbtTransaction
    {
        /// <summary>
        /// US Ebt data that's needed part of the transaction.
        /// </summary>
        UsEbtElements UsEbtData { get; set; }
    }
}
