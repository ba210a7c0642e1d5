/*
 * Declares a contract returning responses by sequence number, plus an enabled check.
 */
using Common.Utilities.Logging;

namespace VelraLio.XpressLink2.Helper.VirtualTesting
{
    internal interface IVirtualGatewayResponseParser
    {
        string GetResponse(int sequence);
        bool IsEnabled();
    }
}
