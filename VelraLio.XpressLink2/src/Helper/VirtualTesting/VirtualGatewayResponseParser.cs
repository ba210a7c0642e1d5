/*
 * Supplies canned gateway responses for virtual testing from GatewayResponses.xml in the
 * XpressLink2 VirtualGateway folder. The file text is cached after the first read, and each
 * request selects the GatewayResponse node that matches its sequence number.
 */
using Common.Utilities.CommonInterfaces;
using Common.Utilities.Utilities;
using System;
using System.Xml;

namespace VelraLio.XpressLink2.Helper.VirtualTesting
{
  internal class VirtualGatewayResponseParser : IVirtualGatewayResponseParser
  {
    private readonly ICommonIo _io;
    private string _xmlData;
    private readonly String FileName;

    private string XmlData
    {
      // Read on first use and cached; if reading throws, nothing is cached and the next access
      // tries again.
      get { return _xmlData ?? (_xmlData = _io.File.ReadAllText(FileName)); }
    }

    public VirtualGatewayResponseParser(ICommonIo io)
    {
      _io = io;
      FileName = _io.Path.Combine(CrossPlatformUtilities.GetCommonApplicationFolder(), "XpressLink2", "VirtualGateway", "GatewayResponses.xml");
    }
    public string GetResponse(int sequence)
    {
      try
      { 
        var doc = new XmlDocument();
        doc.LoadXml(XmlData);  // Will throw if doc not found or if malformed XML
        var nodeList = doc.SelectNodes("ResponseList/GatewayResponse");
        if (nodeList == null || nodeList.Count == 0)
        {
          EventLogger.Log.LogError("Virtual Gateway Data Not Found");
          return String.Empty;  
        }
        EventLogger.Log.LogMessage("Virtual Gateway Data Used - Sequence Number : " + sequence);
        // Sequence 1 returns the first node; a number past the node count fails and lands in the
        // catch, which returns empty.
        return nodeList[sequence - 1].OuterXml;  // Passed in sequence number starts with 1, Node List starts with zero
      }
      catch (Exception ex)
      {
        EventLogger.Log.LogError(ex.ToString());
        return String.Empty;  
      }

    }

    public bool IsEnabled()
    {
      return _io.File.Exists(FileName);
    }
  }
}
