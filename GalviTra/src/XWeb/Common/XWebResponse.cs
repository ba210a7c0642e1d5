namespace GalviTra.XWeb.Common
{
    /// <summary>
    /// Class for XWeb responses.
    /// </summary>
    internal class XWebResponse
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="XWebResponse"/> class.
        /// </summary>
        public XWebResponse()
        {
        }
    }
}
