using GalviTra.Helper;


namespace GalviTra.XWeb.Common
{
    /// <summary>
    /// This is the BINLookup Transaction
    /// </summary>
    public class BINLookup : CreditCardBasedTransaction
    {
        /// <summary>
        /// The Constructor initalizes the transaction type to BINLookup
        /// </summary>
        public BINLookup()
        {
            TranType = XWebTranType.BINLookupTransaction;
        }

        /// <summary>
        /// Returns the Transaction Request as a string
        /// </summary>
        /// <returns></returns>
        internal override string GetRequest()
        {
            // A BIN lookup sends only the full header and the card data.
            string returnString = string.Empty;
            returnString += GetHeader(XWebHeaderType.Full);
            returnString += GetCardData();

            return returnString;
        }

        //Checks that the transaction has everything it needs to make a request.
        internal override bool ValidateRequest(out string errorMsg)
        {
            // Always reports the request as valid; no field is checked here.
            errorMsg = string.Empty;
            return true;
        }
    }
}
