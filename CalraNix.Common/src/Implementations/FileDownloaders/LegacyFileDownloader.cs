/*
 * Downloads a URL into a new temporary file through WebClient and reports success as a bool,
 * logging each outcome; the overload that returns a stream is not supported and throws.
 */
using System;
using System.IO;
using System.Net;
using Common.Utilities.Ioc;
using Common.Utilities.Logging;
using CalraNix.Common.Interfaces.Utilities;
using CalraNix.Common.Models.Utility;

namespace CalraNix.Common.Implementations.FileDownloaders
{
    public class LegacyFileDownloader : IFileDownloader, IDisposable
    {
        private readonly ILogger _logger;
        public LegacyFileDownloader()
        {
            _logger = Container.Get<ILogger>("CalraNixLogger");
        }

        public bool DownloadFile(string pathToDownload, out string savedPath)
        {
            bool succeeded;
            // GetTempFileName creates an empty file and returns its full path, so Path.Combine
            // with that rooted second argument yields the same path; savedPath is set even when
            // the URL check below fails.
            var tempFileName = Path.GetTempFileName();
            savedPath = Path.Combine(Path.GetTempPath(), tempFileName);

            if (string.IsNullOrWhiteSpace(pathToDownload))
            {
                _logger.Log("No Url Given", LoggingLevel.Error);
                return false;
            }

            // Any exception from the download, such as a malformed URL or a network error, is
            // logged with its message and becomes a false result.
            try
            {
                var webClient = new WebClient();
                webClient.DownloadFile(pathToDownload, savedPath);
                _logger.Log("Downloaded File Successfully", LoggingLevel.Message);
                succeeded = true;
            }
            catch (Exception e)
            {
                _logger.Log("Error Downloading File", LoggingLevel.Error);
                _logger.Log(e.Message, LoggingLevel.Error);
                succeeded = false;
            }
            return succeeded;
        }

        public Stream DownloadFile(string downloadPath)
        {
            throw new NotSupportedException();
        }

        public void Dispose()
        {
            GC.SuppressFinalize(this);
        }
    }
}
