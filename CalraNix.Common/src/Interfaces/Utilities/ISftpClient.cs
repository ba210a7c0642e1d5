/*
 * Declares two SFTP contracts. ISftpClient is connection-oriented and copies between remote paths
 * and streams that the caller supplies. The internal ISftpUtilities takes host, port and
 * credentials on every call, returns a success flag or a stream, and exposes an assignable logger.
 */
using System.IO;

namespace CalraNix.Common.Interfaces.Utilities
{
    public interface ISftpClient
    {
        void Connect();
        void Disconnect();
        bool IsConnected();
        void DownloadFile(string path, Stream output);
        void UploadFile(Stream input, string path);
        void DeleteFile(string path);
    }

    internal interface ISftpUtilities
    {
        global::Common.Utilities.Logging.ILogger Logger { get; set; }
        bool TestCredentials(string host, int port, string userName, string password);
        bool DownloadFile(string host, int port, string file, string pathToSaveFile, string userName, string password);
        Stream DownloadFileStream(string host, int port, string file, string userName, string password);
        bool UploadFile(string host, int port, string sourceFile, string destinationFile, string userName, string password);
        /// <summary>
        /// This overload uploads an in-memory byte array instead of reading a local source file.
        /// </summary>
        bool UploadFile(string host, int port, byte[] sourceData, string destinationFile, string userName, string password);
        bool DeleteFile(string host, int port, string path, string userName, string password);
    }
}
