namespace CalraNix.Common.Utilities
{
    using System;
    using System.IO;
    using Interfaces.Utilities;
    using global::Common.Utilities.CommonImplementations;
    using global::Common.Utilities.CommonInterfaces;

    /// <summary>
    /// Represents all methods and properties for performing SFTP operations.
    /// </summary>
    internal class SftpUtilities : ISftpUtilities
    {
        /// <summary>
        /// Created lazily from the first call's host, port and credentials and then kept; later
        /// calls reuse it and ignore their own connection arguments until something sets it back to
        /// null.
        /// </summary>
        internal ISftpClient Sftp;
        public global::Common.Utilities.Logging.ILogger Logger { get; set; }
        private readonly IFile file;

        public SftpUtilities()
            : this(new FileImp())
        {
        }

        public SftpUtilities(IFile file)
        {
            this.file = file;
        }

        public SftpUtilities(ISftpClient sftpClient)
            : this(sftpClient, new FileImp())
        {
        }

        public SftpUtilities(ISftpClient sftpClient, IFile file)
        {
            Sftp = sftpClient;
            this.file = file;
        }

        /// <summary>
        /// Test credentials.
        /// </summary>
        /// <param name="host">The SFTP/FTP URI.</param>
        /// <param name="port">The SFTP/FTP port.</param>
        /// <param name="userName">The SFTP/FTP user name.</param>
        /// <param name="password">The SFTP/FTP password.</param>
        /// <returns>true if sftp credentials are valid, otherwise it returns false.</returns>
        public bool TestCredentials(string host, int port, string userName, string password)
        {
            // Starts false and is set to true only after both Connect and Disconnect complete
            // without throwing.
            var returnType = false;

            Sftp = new SftpClientAdapter(host, port, userName, password);

            try
            {
                Sftp.Connect();
                Sftp.Disconnect();

                // Clearing the client after a successful check means the next call builds a new
                // client from its own arguments, so credentials tested here are never reused by
                // later transfers.
                Sftp = null;

                returnType = true;
            }
            catch
            {
                // Cleared on failure too, so a client built from bad credentials is not kept for
                // later calls.
                Sftp = null;

                returnType = false;
            }

            return returnType;
        }

        /// <summary>
        /// Download an SFTP in the form of a stream. 
        /// This method will use a shared SFTP client across multiple
        /// calls and is more efficient with performing SFTP transfers.
        /// </summary>
        /// <param name="host">The host.</param>
        /// <param name="port">The port.</param>
        /// <param name="file">The file.</param>
        /// <param name="userName">The user name.</param>
        /// <param name="password">The password.</param>
        /// <returns>The downloaded data, or null if the download failed.</returns>
        public Stream DownloadFileStream(string host, int port, string file, string userName, string password)
        {
            Stream returnType;

            // Only builds a client when none exists, so a client passed to the constructor or left
            // by an earlier call is used as is.
            if (Sftp == null)
                Sftp = new SftpClientAdapter(host, port, userName, password);

            try
            {
                var ms = new MemoryStream();

                Sftp.Connect();
                Sftp.DownloadFile(file, ms);
                Sftp.Disconnect();

                // Rewinds the stream so the caller reads from the first downloaded byte rather
                // than from the end.
                ms.Position = 0;

                returnType = ms;
            }
            catch (Exception)
            {
                // Any failure, including on connect or during the transfer, gives null; the client
                // is disconnected on this path.
                DisconnectQuietly();
                returnType = null;
            }

            return returnType;
        }

        /// <summary>
        /// Downloads a file using the specified host, port, file path, user name and password. The file
        /// will be saved to the path given by the specified method parameters.
        /// </summary>
        /// <param name="host">The host.</param>
        /// <param name="port">The port.</param>
        /// <param name="file">The file.</param>
        /// <param name="pathToSaveFile">The path to save file.</param>
        /// <param name="userName">Name of the user.</param>
        /// <param name="password">The password.</param>
        /// <returns>true if the download succeeded, otherwise false.</returns>
        public bool DownloadFile(string host, int port, string file, string pathToSaveFile, string userName, string password)
        {
            var returnType = true;

            try
            {
                if (Sftp == null)
                    Sftp = new SftpClientAdapter(host, port, userName, password);

                Sftp.Connect();

                // The local stream is closed before Disconnect, so the file is flushed even if
                // Disconnect then throws; in that case the file is complete on disk but false is
                // still returned.
                using (var fileStream = this.file.OpenWrite(pathToSaveFile))
                    Sftp.DownloadFile(file, fileStream);

                Sftp.Disconnect();
            }
            catch (Exception)
            {
                // A failure after OpenWrite may leave a partial local file in place.
                DisconnectQuietly();
                returnType = false;
            }

            return returnType;
        }

        /// <summary>
        /// Uploads a file using the specified host, port, sourceData, destinationFile, userName and password.
        /// </summary>
        /// <param name="host">The host.</param>
        /// <param name="port">The port.</param>
        /// <param name="sourceData">The source data.</param>
        /// <param name="destinationFile">The destination file.</param>
        /// <param name="userName">Name of the user.</param>
        /// <param name="password">The password.</param>
        /// <returns>true if the upload succeeded, otherwise false.</returns>
        public bool UploadFile(string host, int port, byte[] sourceData, string destinationFile, string userName, string password)
        {
            var returnType = true;

            try
            {
                if (Sftp == null)
                    Sftp = new SftpClientAdapter(host, port, userName, password);

                // Wraps the given bytes without copying them into a new buffer; a null array
                // throws here and is reported as false.
                var decompressedStream = new MemoryStream(sourceData);

                Sftp.Connect();
                Sftp.UploadFile(decompressedStream, destinationFile);
                Sftp.Disconnect();
            }
            catch (Exception)
            {
                DisconnectQuietly();
                returnType = false;
            }

            return returnType;
        }

        /// <summary>
        /// Uploads the file based upon the specified host, port, sourceFile, destinationFile, userName and password.
        /// This method will use a shared SFTP client across multiple
        /// calls and is more efficient with performing SFTP transfers.
        /// </summary>
        /// <param name="host">The host.</param>
        /// <param name="port">The port.</param>
        /// <param name="sourceFile">The source file.</param>
        /// <param name="destinationFile">The destination file.</param>
        /// <param name="userName">Name of the user.</param>
        /// <param name="password">The password.</param>
        /// <returns>true if the upload succeeded, otherwise false.</returns>
        public bool UploadFile(string host, int port, string sourceFile, string destinationFile, string userName, string password)
        {
            var returnType = true;
            FileStream decompressedStream = null;

            try
            {
                if (Sftp == null)
                    Sftp = new SftpClientAdapter(host, port, userName, password);

                Sftp.Connect();

                // Opened after Connect, so a missing source file is only found once the connection
                // is already open.
                decompressedStream = new FileStream(sourceFile, FileMode.Open);
                Sftp.UploadFile(decompressedStream, destinationFile);

                Sftp.Disconnect();
            }
            catch (Exception)
            {
                DisconnectQuietly();
                returnType = false;
            }
            finally
            {
                // The finally block closes the source file whether the upload succeeded or failed;
                // it stays null if the failure came before the file was opened.
                if (decompressedStream != null)
                    decompressedStream.Dispose();
            }

            return returnType;
        }

        /// <summary>
        /// Deletes the file located at the path using the specified host, port, path, user name and password.
        /// </summary>
        /// <param name="host">The host.</param>
        /// <param name="port">The port.</param>
        /// <param name="path">The path.</param>
        /// <param name="userName">Name of the user.</param>
        /// <param name="password">The password.</param>
        /// <returns>true if the delete succeeded, otherwise false.</returns>
        public bool DeleteFile(string host, int port, string path, string userName, string password)
        {
            var returnType = true;

            try
            {
                if (Sftp == null)
                    Sftp = new SftpClientAdapter(host, port, userName, password);

                Sftp.Connect();
                Sftp.DeleteFile(path);
                Sftp.Disconnect();

            }
            catch
            {
                DisconnectQuietly();
                returnType = false;
            }

            return returnType;
        }

        private void DisconnectQuietly()
        {
            try
            {
                if (Sftp != null)
                    Sftp.Disconnect();
            }
            catch
            {
            }
        }
    }
}
