/*
 * Forwards each call to a single WebClient so callers can depend on IWebClient.
 */
using Common.Utilities.CommonInterfaces;
using System.IO;
using System.Net;

namespace Common.Utilities.CommonImplementations
{
    internal class WebClientImp : IWebClient
    {
        WebClient _webClient;

        public WebClientImp()
        {
            _webClient = new WebClient();
        }

        public WebHeaderCollection ResponseHeaders
        {
            // Holds the headers of the most recent response, for example the one opened by
            // OpenRead.
            get { return _webClient.ResponseHeaders; }
        }

        public Stream OpenRead(string address)
        {
            return _webClient.OpenRead(address);
        }

        public void DownloadFile(string address, string fileName)
        {
            _webClient.DownloadFile(address, fileName);
        }

        public void Dispose()
        {
            _webClient.Dispose();
            // After the field is nulled, any further call on this instance throws
            // NullReferenceException.
            _webClient = null;
        }
    }
}
