/*
 * Wraps an SSH.NET SftpClient behind the ISftpClient interface and passes each call straight to
 * the wrapped client. The constructor only configures host, port and password authentication.
 * Connect must be called before any transfer or delete, and the settable SftpClient property lets
 * the wrapped client be replaced.
 */
using CalraNix.Common.Interfaces.Utilities;
using Renci.SshNet;
using System.IO;
using ISftpClient = CalraNix.Common.Interfaces.Utilities.ISftpClient;

namespace CalraNix.Common.Utilities
{
    public partial class SftpClientAdapter : ISftpClient
    {
        #region Properties & Data Members

        private SftpClient _sftpClient;
        public SftpClient SftpClient
        {
            get => this._sftpClient;
            set => this._sftpClient = value;
        }

        #endregion

        #region Constructors

        public SftpClientAdapter(string host, int port, string username, string password)
        {
            this.SftpClient = new SftpClient(host, port, username, password);
        }

        #endregion

        #region Methods

        public void Connect()
        {
            this.SftpClient.Connect();
        }

        public bool IsConnected()
        {
            return this.SftpClient.IsConnected;
        }

        /// <summary>
        /// Checking IsConnected first makes calling Disconnect on an unconnected client a no-op.
        /// </summary>
        public void Disconnect()
        {
            if (this.IsConnected())
            {
                this.SftpClient.Disconnect();
            }
        }

        /// <summary>
        /// The remote file's content is written into the output stream supplied by the caller.
        /// </summary>
        public void DownloadFile(string path, Stream output)
        {
            this.SftpClient.DownloadFile(path, output);
        }

        public void UploadFile(Stream input, string path)
        {
            this.SftpClient.UploadFile(input, path);
        }

        public void DeleteFile(string path)
        {
            this.SftpClient.DeleteFile(path);
        }

        #endregion
    }
}
