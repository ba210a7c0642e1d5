/*
 * Abstract EBT voucher clear base that uses TransactionBase behaviour unchanged.
 */
using Common.Utilities.CommonInterfaces;

namespace VelraLio.Transactions.XWeb.Common
{
    internal abstract class EbtVoucherClear : TransactionBase
    {
        protected EbtVoucherClear(IProcessor processor) : base(processor)
        {
        }
    }
}
