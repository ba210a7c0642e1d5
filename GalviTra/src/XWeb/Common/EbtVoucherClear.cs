namespace GalviTra.XWeb.Common
{
    using GalviTra.Helper;

    /// <summary>
    /// Abstract Class for EBT voucher clear transactions.
    /// </summary>
    public abstract class EbtVoucherClear : TransactionBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="EbtVoucherClear"/> class.
        /// </summary>
        protected EbtVoucherClear()
        {
        }
    }
}
