/*
 * Disposable part of WebClient: read a URL as a stream, download a URL to a file, and inspect the
 * headers of the last response.
 */
namespace Common.Utilities.CommonInterfaces
{
  using System;
  using System.IO;
  using System.Net;
  using System.Security.Permissions;

  // ReSharper disable once InconsistentNaming
  internal interface IWebClient : IDisposable
  {
    WebHeaderCollection ResponseHeaders { get; }

    Stream OpenRead(string address);

    void DownloadFile(string address, string fileName);
  }
}
