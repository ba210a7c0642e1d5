/*
 * Groups the file, directory and path abstractions behind ICommonIo so callers can inject
 * substitutes. Any abstraction not supplied is created on first read of its property and reused
 * afterwards.
 */
using System.IO;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using Common.Utilities.CommonInterfaces;

namespace Common.Utilities.CommonImplementations
{
    internal class CommonIo : ICommonIo
    {
        private IFile _file;
        private IDirectory _directory;
        private IPath _path;

        /// <summary>
        /// A null argument makes its property build and cache the default implementation on first
        /// read.
        /// </summary>
        public CommonIo(IFile file, IDirectory directory, IPath path)
        {
            _file = file;
            _directory = directory;
            _path = path;
        }

        /// <summary>
        /// Default implementations of the interfaces using the default System.IO
        /// implementations
        /// </summary>
        public CommonIo()
        {
        }

        public IFile File
        {
            get { return _file ?? (_file = new FileImp()); }
        }

        public IDirectory Directory
        {
            get { return _directory ?? (_directory = new DirectoryImp()); }
        }

        public IPath Path
        {
            get { return _path ?? (_path = new PathImp()); }
        }
    }
}
