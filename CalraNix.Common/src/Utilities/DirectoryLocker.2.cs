/*
 * Opens every file under a directory, recursively, with FileShare.Read, so other opens for writing
 * fail while the locker is alive, and Dispose closes all the streams. An error while opening any
 * file propagates out of the constructor.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace CalraNix.Common.Utilities
{
    public sealed class DirectoryLocker : IDisposable
    {
        private readonly List<FileStream> _lockedStreams;

        public DirectoryLocker(string directoryPath)
        {
            this._lockedStreams = new List<FileStream>();

            foreach (string currentFilePath in Directory.EnumerateFiles(directoryPath, "*", SearchOption.AllDirectories))
            {
                this._lockedStreams.Add(new FileStream(currentFilePath, FileMode.Open, FileAccess.Read, FileShare.Read));
            }
        }

        public void Dispose()
        {
            foreach (FileStream currentFileStream in this._lockedStreams)
            {
                currentFileStream.Close();
            }
        }
    }
}
