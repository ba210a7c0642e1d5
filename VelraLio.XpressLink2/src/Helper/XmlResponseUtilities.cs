/*
 * Pulls the text of the first element with a given name out of an XML response. Both methods do
 * the same work. One takes the name from an XWebResponseFields value's ToString, and the other
 * takes it directly as a string.
 */
using System;
using System.Linq;
using System.Xml;
using VelraLio.Transactions.Helper;

namespace VelraLio.XpressLink2.Helper
{
    internal static class XmlResponseUtilities
    {
        internal static string GetResponseValueByTag(XWebResponseFields tag, string xmlText)
        {
            var strTag = tag.ToString();

            // A cheap substring test skips parsing when the name can't appear anywhere in the
            // text. A hit may still sit inside an attribute or text content, so the element lookup
            // below makes the final decision.
            if (string.IsNullOrWhiteSpace(xmlText) || strTag.Length > xmlText.Length || !xmlText.Contains(strTag))
            {
                return null;
            }

            try
            {
                var response = new XmlDocument { XmlResolver = null };
                response.LoadXml(xmlText);
                var nodes = response.GetElementsByTagName(strTag);
                if (nodes.Count == 0)
                {
                    return null;
                }

                // GetElementsByTagName lists matches in document order. InnerText joins the text
                // of all descendants, so text inside nested elements is included.
                return nodes[0].InnerText;
            }
            catch (Exception exc)
            {
                // Malformed XML is logged and returns null, the same result as a missing tag, so
                // callers can't tell the two cases apart.
                EventLogger.Log.LogException(exc, true);
                return null;
            }
        }

        public static string GetResponseValueByName(string name, string xmlText)
        {
            if (string.IsNullOrWhiteSpace(xmlText) || name.Length > xmlText.Length || !xmlText.Contains(name))
            {
                return null;
            }

            try
            {
                var response = new XmlDocument { XmlResolver = null };
                response.LoadXml(xmlText);
                var nodes = response.GetElementsByTagName(name);
                if (nodes.Count == 0)
                {
                    return null;
                }

                return nodes[0].InnerText;
            }
            catch (Exception exc)
            {
                EventLogger.Log.LogException(exc, true);
                return null;
            }
        }
    }
}
