using System;
using System.Linq;
using System.Xml.Linq;

namespace Common.Utilities.Utilities
{
    /// <summary>
    /// Reads values out of an EdgeExpress (XpressLink2) request, which comes either as XML
    /// ("&lt;REQUEST&gt;&lt;OTK&gt;abc&lt;/OTK&gt;&lt;/REQUEST&gt;") or in the "/NAME:value" form. Names ignore case.
    /// </summary>
    internal static class EdgeExpressUtilities
    {
        /// <summary>
        /// The gateway (EGW) account of a request: its XWEBID and XWEBTERMINALID, as the offline
        /// receipt prints them ("EGW{XWEBID}.{XWEBTERMINALID}"). A value the request lacks is null.
        /// </summary>
        public static void ParseRequestForEgwCredentials(string request, out string xWebId, out string xWebTerminalId)
        {
            xWebId = ParseEdgeExpressParameter(request, "XWEBID");
            xWebTerminalId = ParseEdgeExpressParameter(request, "XWEBTERMINALID");
        }

        /// <summary>
        /// The value of the first parameter (XML: element anywhere under the root) of that name, or
        /// null when there is none.
        /// </summary>
        public static string ParseEdgeExpressParameter(string request, string parameterName)
        {
            if (string.IsNullOrWhiteSpace(request) || string.IsNullOrWhiteSpace(parameterName))
            {
                return null;
            }

            XDocument doc = null;
            if (new XmlUtilities().StringIsXml(request, ref doc))
            {
                var element = doc.Root.Descendants().FirstOrDefault(e => string.Equals(e.Name.LocalName, parameterName, StringComparison.OrdinalIgnoreCase));
                return element == null ? null : element.Value.Trim();
            }

            string value;
            return ParseXpressLinkFormat.GetParameters(request).TryGetValue(parameterName, out value) ? value : null;
        }
    }
}
