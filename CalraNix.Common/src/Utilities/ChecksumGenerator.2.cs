/*
 * Computes Base64-encoded SHA-256 checksums for one stream, one file, a list of open streams, or
 * every file under a directory. GenerateSha256ForFileStream hashes the content, and the other
 * methods supply streams to it. When there are several files, they hash the joined per-file
 * results a second time. File and directory access goes through IDirectory and IFile, which are
 * taken from the IoC container at construction.
 */
using CalraNix.Common.Interfaces.Utilities;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Common.Utilities.CommonInterfaces;
using Common.Utilities.Ioc;

namespace CalraNix.Common.Utilities
{
    public class ChecksumGenerator : IChecksumGenerator
    {
        private readonly IDirectory _directoryContainer;
        private readonly IFile _fileContainer;

        public ChecksumGenerator()
        {
            this._directoryContainer = Container.Get<IDirectory>();
            this._fileContainer = Container.Get<IFile>();
        }

        public string GenerateSha256ForDirectory(string directoryPath)
        {
            FileStream currentFileStream = null;
            string combinedHashString;
            StringBuilder filePathsAndHashesBuilder = new StringBuilder();
            string[] allFilePaths = this._directoryContainer.GetFiles(directoryPath, "*", SearchOption.AllDirectories);

            // Sorting makes the result independent of the order in which GetFiles returns paths.
            Array.Sort(allFilePaths);

            foreach (string currentFilePath in allFilePaths)
            {
                currentFileStream = this._fileContainer.OpenRead(currentFilePath);

                using (currentFileStream)
                {
                    // Only the content hash is appended, not the path, so a renamed file changes
                    // the result only if its sort position changes.
                    filePathsAndHashesBuilder.Append(this.GenerateSha256ForFileStream(currentFileStream));
                }
            }

            using (SHA256 computer = SHA256.Create())
            {
                // Hashes the UTF-8 bytes of the joined 44-character Base64 strings; with no files,
                // this is the hash of zero bytes.
                combinedHashString = Convert.ToBase64String(computer.ComputeHash(Encoding.UTF8.GetBytes(filePathsAndHashesBuilder.ToString())));
            }

            return combinedHashString;
        }

        public string GenerateSha256ForFile(string filePath)
        {
            string hash;

            using (FileStream file = this._fileContainer.OpenRead(filePath))
            {
                hash = this.GenerateSha256ForFileStream(file);
            }

            return hash;
        }

        public string GenerateSha256ForFileStreams(List<FileStream> fileStreams)
        {
            StringBuilder filePathsAndHashesBuilder = new StringBuilder();
            string combinedHashString;

            // Ordering by name makes the list order irrelevant, and these streams are left open
            // for the caller.
            foreach (FileStream currentFile in fileStreams.OrderBy(x => x.Name))
            {
                filePathsAndHashesBuilder.Append(this.GenerateSha256ForFileStream(currentFile));
            }

            using (SHA256 computer = SHA256.Create())
            {
              combinedHashString = Convert.ToBase64String(computer.ComputeHash(Encoding.UTF8.GetBytes(filePathsAndHashesBuilder.ToString())));
            }

            return combinedHashString;
        }

        public string GenerateSha256ForFileStream(FileStream fileStream)
        {
            string hash;

            using (SHA256 computer = SHA256.Create())
            {
                // Rewinding before and after hashes the whole stream regardless of earlier reads
                // and leaves it ready for reuse, so the stream must be seekable.
                fileStream.Position = 0;
                hash = Convert.ToBase64String(computer.ComputeHash(fileStream));
                fileStream.Position = 0;
            }

            return hash;
        }

    }
}
