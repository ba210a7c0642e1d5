/*
 * Debit sale base: adds nothing to TransactionBase beyond passing the processor.
 */
using Common.Utilities.CommonInterfaces;

namespace VelraLio.Transactions.XWeb.Common
{
    abstract class DebitSale : TransactionBase
    {
        protected DebitSale(IProcessor processor) : base(processor)
        {
        }
    }
}
