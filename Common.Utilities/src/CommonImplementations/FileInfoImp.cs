/*
 * Wraps a FileInfo for one file name behind IFileInfo.
 */
using Common.Utilities.CommonInterfaces;
using System.IO;

namespace Common.Utilities.CommonImplementations
{
    internal class FileInfoImp : IFileInfo
    {
        FileInfo _fileInfo;

        public FileInfoImp(string fileName)
        {
            _fileInfo = new FileInfo(fileName);
        }

        public long Length
        {
            // Reading Length for a file that does not exist throws FileNotFoundException.
            get { return _fileInfo.Length; }
        }
    }
}
