/*
 * Passes a parameter string to the XpressLink2 EMV library and returns its output text; blank
 * input yields an empty string and an exception yields its message and stack trace as the result.
 * CleanData trims raw output to an XLinkEMVResult element, then to a RESPONSE element.
 */
using System;
using VelraLio.XpressLink2;
using NORNEZA.Services.Interfaces;
namespace NORNEZA.Services.Implementations
{

    public class XpressLink2Processor : IXpressLink2Processor
    {
        string _xpressLinkParams;
        string _sessionResults;

        public string Process(string parameters)
        {
            _xpressLinkParams = parameters;
            _sessionResults = String.Empty;
            TalkWithDevice();
            return _sessionResults;
        }

        void TalkWithDevice()
        {
            if (String.IsNullOrWhiteSpace(_xpressLinkParams))
            {
                _sessionResults = "";
                return;
            }

            try
            {

                IXLEmv xl2Processor = new XLEmv();
                xl2Processor.Execute(_xpressLinkParams, out _sessionResults);
            }
            catch (Exception ex)
            {
                _sessionResults = ex.Message + ex.StackTrace;
            }
        }

        internal string CleanData(string uncleanedData)
        {
            // Example: "x<XLinkEMVResult><RESPONSE>1</RESPONSE></XLinkEMVResult>" is cut to the
            // XLinkEMVResult element, then to "<RESPONSE>1</RESPONSE>".
            return CleanData(CleanData(uncleanedData, "XLinkEMVResult"), "RESPONSE");
        }

        string CleanData(string uncleanedData, string tag)
        {
            string startTag = "<" + tag + ">";
            string endTag = "</" + tag + ">";
            if (String.IsNullOrWhiteSpace(uncleanedData))
            {
                return uncleanedData;
            }
            int start = uncleanedData.IndexOf(startTag, StringComparison.Ordinal);
            if (start != -1)
            {
                // The two length adjustments cancel out, so the text is cut to begin at the start
                // tag.
                start -= startTag.Length;
                uncleanedData = uncleanedData.Substring(start + startTag.Length);
                int end = uncleanedData.IndexOf(endTag, StringComparison.Ordinal); 
                // Without an end tag, everything from the start tag on is returned; without a
                // start tag, the input is returned unchanged. Tags match case-sensitively.
                if (end == -1)
                {
                    return uncleanedData;
                }
                end += endTag.Length;
                return uncleanedData.Substring(0, end);
            }
            return uncleanedData;
        }
    }
}
