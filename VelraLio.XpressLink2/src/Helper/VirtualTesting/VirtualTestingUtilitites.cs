/*
 * Reports whether the virtual gateway is on by building a fresh parser and gateway; this is true
 * only when the response file exists.
 */
using Common.Utilities.CommonImplementations;
using Common.Utilities.CommonInterfaces;

namespace VelraLio.XpressLink2.Helper.VirtualTesting
{
  class VirtualTestingUtilitites
  {
    internal static bool VirtualGatewayIsEnabled()
    {
      var commIo = new CommonIo();
      var parser = new VirtualGatewayResponseParser(commIo);
      var gw = new VirtualGateway(parser);
      return gw.IsEnabled();
    }
  }

}
