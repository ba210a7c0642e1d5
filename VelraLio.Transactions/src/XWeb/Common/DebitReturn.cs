/*
 * Debit return base: adds nothing to TransactionBase beyond passing the processor.
 */
using Common.Utilities.CommonInterfaces;

namespace VelraLio.Transactions.XWeb.Common
{
    abstract class DebitReturn : TransactionBase
    {
        protected DebitReturn(IProcessor processor) : base(processor)
        {
        }
    }
}
