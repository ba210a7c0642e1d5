/*
 * Downloads a file over SFTP, either into a temporary file or as a stream. Each call splits the
 * given path into a host and a remote path. It then passes them, together with port 22 and the
 * credentials from PropertyHelper, to the container-supplied ISftpUtilities, which shares this
 * class's logger. Errors during the transfer are logged and returned as false or null instead of
 * being thrown.
 */
using System;
using System.IO;
using Common.Utilities;
using Common.Utilities.CommonInterfaces;
using Common.Utilities.Ioc;
using Common.Utilities.Logging;
using Common.Utilities.Security.Data;
using CalraNix.Common.Helper;
using CalraNix.Common.Interfaces.Utilities;


namespace CalraNix.Common.Implementations.FileDownloaders
{
	internal class SftpFileDownloader : IFileDownloader, IDisposable
	{
		private ILogger _logger;
		private ISftpUtilities _utilities;
		private readonly int _sshPort;

		public SftpFileDownloader()
		{
			_logger = Container.Get<ILogger>("");

			_sshPort = 22;
			_utilities = Container.Get<ISftpUtilities>();
			_utilities.Logger = _logger;
		}

		public bool DownloadFile(string pathToDownload, out string savedPath)
		{
			// The out path is set before the input check, so the caller gets a value on every
			// return path.
			savedPath = Path.Combine(Path.GetTempPath(), Path.GetTempFileName());
			if (!string.IsNullOrWhiteSpace(pathToDownload))
			{
				string host;
				string filenameToDownload;
				(host, filenameToDownload) = ParseDownloadPath(pathToDownload);
				try
				{
					var result = _utilities.DownloadFile(host, _sshPort, filenameToDownload, savedPath, PropertyHelper.PhoneHomeServiceFileUsername(), PropertyHelper.PhoneHomeServiceFilePassword());
					if (result)
						_logger.Log("", LoggingLevel.DebugDetail);
					else
						_logger.Log("", LoggingLevel.Warning);

					return result;
				}
				catch (Exception ex)
				{
					_logger.Log("", LoggingLevel.Warning);
					_logger.Log(ex.Message, LoggingLevel.Warning);
					return false;
				}
			}
			else
			{
				_logger.Log("", LoggingLevel.Warning);
				return false;
			}
		}

		public Stream DownloadFile(string pathToDownload)
		{
			Stream streamFile = null;

			(string host, string file) = ParseDownloadPath(pathToDownload);
			try
			{
				var downloaded = _utilities.DownloadFileStream(host, _sshPort, file, PropertyHelper.PhoneHomeServiceFileUsername(), PropertyHelper.PhoneHomeServiceFilePassword());

				// A null or zero-length stream counts as a failure, so callers only need to check
				// for null.
				if (downloaded != null && downloaded.Length != 0)
				{
					_logger.Log("", LoggingLevel.DebugDetail);
					streamFile = downloaded;
				}
				else
				{
					_logger.Log("", LoggingLevel.Warning);
					streamFile = null;
				}
			}
			catch (Exception ex)
			{
				_logger.Log("", LoggingLevel.Warning);
				_logger.Log(ex.Message, LoggingLevel.Warning);
				streamFile = null;
			}

			return streamFile;
		}

		public void Dispose()
		{
			// Dropping the reference is the only cleanup; the utilities object is not disposed
			// here.
			_utilities = null;

			GC.SuppressFinalize(this);
		}

		private Tuple<string, string> ParseDownloadPath(string downloadPath)
		{
			string prefix;

			// Paths that already start with one of these four prefixes are parsed unchanged; any
			// other path gets the fixed prefix first so that Uri can parse it.
			if (downloadPath.StartsWith("")
				|| downloadPath.StartsWith("")
				|| downloadPath.StartsWith("")
				|| downloadPath.StartsWith(""))
				prefix = string.Empty;
			else
				prefix = "";

			var uri = new Uri(prefix + downloadPath);
			// PathAndQuery keeps any query text as part of the remote file path.
			return new Tuple<string, string>(uri.Host, uri.PathAndQuery);
		}
	}
}
