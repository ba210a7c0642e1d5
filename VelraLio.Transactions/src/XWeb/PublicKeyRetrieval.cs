/*
 * Requests the public key: the request is only the limited header, with the type set to public key
 * retrieval and no other fields added.
 */
using VelraLio.Transactions.Helper;
using VelraLio.Transactions.XWeb.Common;
using Common.Utilities.CommonInterfaces;

namespace VelraLio.Transactions.XWeb
{
    class PublicKeyRetrieval : TransactionBase
    {
        public PublicKeyRetrieval(IProcessor processor) : base(processor)
        {
            TranType = XWebTranType.PublicKeyRetrievalTransaction;
        }

        internal override string GetRequest()
        {
            return GetHeader(XWebHeaderType.Limited);
        }
    }
}
