namespace GalviTra.XWeb.Common
{
    using GalviTra.Helper;

    /// <summary>
    /// Abstract Class for EBT sale transactions.
    /// </summary>
    public abstract class EbtSale : TransactionBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="EbtSale"/> class.
        /// </summary>
        protected EbtSale()
        {
        }
    }
}
