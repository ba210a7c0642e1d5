/*
 * HTTP contract where Post and Get return a success bool and pass the response body back through
 * an out parameter, plus a file download to a destination path.
 */
namespace Common.Utilities.CommonInterfaces {
  internal interface IHttpCommunication
  {
    bool Post(string dataToSend, string endPointAddress, ContentType contentType, out string response);

    bool Get(string dataToSend, string endPointAddress, ContentType contentType, out string response);

    string unwrapResponse(string response);

    bool DownloadFile(string url, string destination, bool shortcutDownload);
  }
}
