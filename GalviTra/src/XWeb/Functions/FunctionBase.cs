namespace GalviTra.XWeb.Functions
{
    using GalviTra.Helper;
    using GalviTra.XWeb.Common;

    /// <summary>
    /// Class for Query Functions.
    /// </summary>
    public class FunctionBase : TransactionBase
    {
        /// <summary>
        /// Password for processing transactions.
        /// </summary>
        public string Password;

        /// <summary>
        /// Initializes a new instance of the <see cref="FunctionBase"/> class.
        /// </summary>
        public FunctionBase()
        {
        }

        /// <summary>
        /// Get XML-based request message
        /// </summary>
        /// <returns>XML-based request message</returns>
        internal override string GetRequest()
        {
            // The default request is only the function header, without credentials. Subclasses
            // append their own fields after it.
            return GetHeader(XWebHeaderType.Function);
        }
    }
}
