using Common.Utilities.CommonImplementations;
using Common.Utilities.CommonInterfaces;
using Common.Utilities.Utilities;
using System;

namespace VelraLio.XpressLink2.Helper.VirtualTesting
{
  /// <summary>
  /// Test processor that ignores the request content and answers with recorded responses in call
  /// order.
  /// </summary>
  class VirtualGateway : IProcessor  
  {
    private readonly IVirtualGatewayResponseParser _parser;
    private int _sequenceNumber;

    public VirtualGateway(IVirtualGatewayResponseParser parser)
    {
      _parser = parser;
      _sequenceNumber = 0;  // First response will be sequence number 1 
    }

    public String ProcessRequest(String request)
    {
      // Incremented before the lookup, so the first call reads sequence 1; each instance counts on
      // its own.
      _sequenceNumber++;
      // parse the request so that we can isolate the original raw request, in case an http header was included before processing it.
      string gwRequestParameters;
      // Used only to strip any HTTP header for the log; the recorded response does not depend on
      // it.
      NORNEZA.XLCloud.Gateway.GetParameters(request, out gwRequestParameters);
      EventLogger.Log.LogStatus("Virtual Request sent: " + Environment.NewLine + Utility.FormatXml(gwRequestParameters));
      var virtualResponse = _parser.GetResponse(_sequenceNumber);  
      EventLogger.Log.LogStatus("Virtual Response received: " + Environment.NewLine + Utility.FormatXml(virtualResponse));
      return virtualResponse;
    }

    public bool IsEnabled()
    {
      // Any failure while checking is reported as disabled, so callers fall back to the real
      // processor.
      try
      {
        return _parser.IsEnabled();
      }
      catch (Exception)
      {
        EventLogger.Log.LogError("Unable to Validate Virtual Gateway Status");
        return false;
      }
    }
  }
}
