/*
 * Abstract EBT return base that uses TransactionBase behaviour unchanged.
 */
using Common.Utilities.CommonInterfaces;

namespace VelraLio.Transactions.XWeb.Common
{
    internal abstract class EbtReturn : TransactionBase
    {
        protected EbtReturn(IProcessor processor) : base(processor)
        {
        }
    }
}
