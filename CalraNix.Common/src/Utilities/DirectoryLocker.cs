/*
 * Keeps every file under a directory tree open for reading with FileShare.Read. Other handles can
 * then read those files but not write them until Dispose closes each stream.
 */
using System.Collections.Generic;
using System.IO;

namespace CalraNix.Common.Utilities
{
    public sealed class DirectoryLocker : System.IDisposable
    {
        readonly List<FileStream> streams = new List<FileStream>();

        public DirectoryLocker(string directoryPath)
        {
            foreach (string file in Directory.EnumerateFiles(directoryPath, "*", SearchOption.AllDirectories))
            {
                streams.Add(new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.Read));
            }
        }

        public void Dispose()
        {
            foreach (var fileStream in streams)
            {
                fileStream.Dispose();
            }
        }
    }
}
