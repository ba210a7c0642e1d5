/*
 * Declares a response type with no fields and a constructor that does nothing.
 */
namespace VelraLio.Transactions.XWeb.Common
{
    class XWebResponse
    {
        public XWebResponse()
        {
        }
    }
}
