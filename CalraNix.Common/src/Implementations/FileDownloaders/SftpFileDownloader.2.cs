/*
 * Downloads files over SFTP by splitting a location string into a host and a remote path, then
 * passing them to an ISftpUtilities helper together with the port and credentials fixed at
 * construction. One overload writes the file to a temporary file and reports success as a bool;
 * the other returns a stream or null. Both log the outcome and turn exceptions from the helper
 * into those failure values instead of rethrowing. Both run ParsePath before the helper call.
 */
using System;
using System.IO;

using Common.Utilities.Ioc;
using Common.Utilities.Logging;

using CalraNix.Common.Interfaces.Utilities;
using CalraNix.Common.Utilities;

namespace CalraNix.Common.Implementations.FileDownloaders
{
    internal class SftpFileDownloader : IFileDownloader, IDisposable
    {
        private readonly ILogger _logger = Container.Get<ILogger>();
        private ISftpUtilities _sftpUtilities;

        private readonly int _port;
        private readonly string _userName;
        private readonly string _password;

        /// <summary>
        /// Builds a default SftpUtilities helper; the port defaults to 22, the standard SSH port.
        /// </summary>
        public SftpFileDownloader(string userName, string password, int port = 22) :
            this(new SftpUtilities(), userName, password, port)
        {
        }

        public SftpFileDownloader(ISftpUtilities sftpUtilities, string userName, string password, int port = 22)
        {
            _userName = userName;
            _password = password;
            _port = port;
            _sftpUtilities = sftpUtilities;

        }

        #region IFileDownloader

        public bool DownloadFile(string pathToDownload, out string savedPath)
        {
            // savedPath is set before the input is checked, so callers receive a path even when
            // false is returned. GetTempFileName already returns a full path, and Path.Combine
            // keeps a rooted second argument, so the result is just that temp file.
            savedPath = Path.Combine(Path.GetTempPath(), Path.GetTempFileName());

            // Null or blank input fails before any connection is attempted.
            if (string.IsNullOrWhiteSpace(pathToDownload))
            {
                _logger.Log(ReflectionHelper.Methodinfo(), LoggingLevel.Quiet);
                return false;
            }

            string host, path;
            var test = ParsePath(pathToDownload);
            host = test.Item1;
            path = test.Item2;

            try
            {
                var success = _sftpUtilities.DownloadFile(host, _port, path, savedPath, _userName, _password);
                if (success)
                {
                    _logger.Log(ReflectionHelper.Methodinfo(), LoggingLevel.Debug);
                }
                else
                {
                    _logger.Log(ReflectionHelper.Methodinfo(), LoggingLevel.Quiet);
                }
                return success;
            }
            catch (Exception e)
            {
                _logger.Log(ReflectionHelper.Methodinfo(), LoggingLevel.Quiet);
                _logger.Log(e.Message, LoggingLevel.Quiet);
                return false;
            }

        }

        public Stream DownloadFile(string pathToDownload)
        {
            string host, path;
            Stream stream;

            var test = ParsePath(pathToDownload);
            host = test.Item1;
            path = test.Item2;

            try
            {
                stream = _sftpUtilities.DownloadFileStream(host, _port, path, _userName, _password);
                // An empty stream is treated like a missing one, so callers get either null or a
                // non-empty stream.
                if (stream == null || stream.Length == 0 )
                {
                    _logger.Log(ReflectionHelper.Methodinfo(), LoggingLevel.Quiet);
                    stream = null;
                }
                else
                {
                    _logger.Log(ReflectionHelper.Methodinfo(), LoggingLevel.Debug);

                }
                return stream;
            }
            catch (Exception e)
            {
                _logger.Log(ReflectionHelper.Methodinfo(), LoggingLevel.Quiet);
                _logger.Log(e.Message, LoggingLevel.Quiet);
                stream = null;
            }
            return stream;
        }


        /// <summary>
        /// Clears only the helper reference. Later calls to either overload then fail inside their
        /// try blocks and return false or null.
        /// </summary>
        public void Dispose()
        {
            _sftpUtilities = null;
            GC.SuppressFinalize(this);
        }

        #endregion

        #region Helpers

        private Tuple<string, string> ParsePath(string downloadPath)
        {
            var httpRoot = string.Empty;
            if (!downloadPath.StartsWith("http://")
                && !downloadPath.StartsWith("SFTP://")
                && !downloadPath.StartsWith("sftp://")
                && !downloadPath.StartsWith("Sftp://"))
                httpRoot = "sftp://";

            var uri = new Uri(httpRoot + downloadPath);
            return new Tuple<string, string>(uri.Host, uri.PathAndQuery);
        }
        #endregion


    }

}
