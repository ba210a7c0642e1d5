namespace GalviTra.XWeb.Common
{
    using GalviTra.Helper;

    /// <summary>
    /// Class for getting public key for certification
    /// </summary>
    public class PublicKeyRetrieval : TransactionBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="PublicKeyRetrieval"/> class.
        /// </summary>
        public PublicKeyRetrieval()
        {
            this.TranType = XWebTranType.PublicKeyRetrievalTransaction;
        }

        /// <summary>
        /// Get headers of request
        /// </summary>
        /// <returns>request message</returns>
        internal override string GetRequest()
        {
            // The request is only the limited header. The transaction type set in the constructor
            // is the only thing that tells the host what to do.
            return this.GetHeader(XWebHeaderType.Limited);
        }
    }
}
