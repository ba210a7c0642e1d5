/*
 * Lists the local ports on which TCP listeners are currently active.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using Common.Utilities.CommonInterfaces;

namespace Common.Utilities.CommonImplementations
{
    internal class PortUtilities : IPortUtilities
    {
        public List<int> GetCurrentPortsInUse()
        {
            var tcpListeners = IPGlobalProperties.GetIPGlobalProperties().GetActiveTcpListeners();
            // A port listened on through both IPv4 and IPv6 appears twice in the list.
            return tcpListeners.Select(p => p.Port).ToList();
        }
    }
}
