namespace GalviTra.XWeb.Common
{
    using GalviTra.Helper;

    /// <summary>
    /// Abstract Class for EBT return transactions.
    /// </summary>
    public abstract class EbtReturn : TransactionBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="EbtReturn"/> class.
        /// </summary>
        protected EbtReturn()
        {
        }
    }
}
