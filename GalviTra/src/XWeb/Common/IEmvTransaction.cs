using GalviTra.Helper;

namespace GalviTra.XWeb.Common
{
    /// <summary>
    /// Interface for any EMV transaction.
    /// </summary>
    public interface IEmvTransaction
    {
        /// <summary>
        /// EMV data that's needed part of the transaction.
        /// </summary>
        EmvDataElements EmvData { get; set; }
    }
}
