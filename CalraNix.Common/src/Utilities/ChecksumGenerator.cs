/*
 * Computes Base64-encoded SHA-256 digests for single files, lists of open streams and whole
 * directory trees. Multi-file digests hash each file, join the per-file Base64 strings in sorted
 * path order, then hash that UTF-8 text once more. Paths only set the order, so they change the
 * result only through ordering. File and directory access goes through the IDirectory and IFile
 * instances resolved from the container.
 */
using Common.Utilities.CommonInterfaces;
using Common.Utilities.Ioc;
using CalraNix.Common.Interfaces.Utilities;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace CalraNix.Common.Utilities
{
    public class ChecksumGenerator : IChecksumGenerator
    {
        private readonly IDirectory _directory;
        private readonly IFile _file;

        public ChecksumGenerator()
        {
            // Both dependencies are resolved once, at construction, and reused by every call.
            _directory = Container.Get<IDirectory>();
            _file = Container.Get<IFile>();
        }

        public string GenerateSha256ForDirectory(string directoryPath)
        {
            var stringBuilder = new StringBuilder();
            // The listing is sorted before hashing so the combined digest does not depend on the
            // order in which files are returned.
            var files = _directory.GetFiles(directoryPath, "*", SearchOption.AllDirectories);

            // Sort files
            System.Array.Sort(files);

            foreach (var file in files)
            {
                using (var fileStream = _file.OpenRead(file))
                {
                    stringBuilder.Append(GenerateSha256ForFileStream(fileStream));
                }
            }

            using (var sha = SHA256.Create())
            {
                // An empty directory still yields a value: the hash of the empty string.
                return System.Convert.ToBase64String(sha.ComputeHash(Encoding.UTF8.GetBytes(stringBuilder.ToString())));
            }
        }

        public string GenerateSha256ForFile(string filePath)
        {
            string hash = null;
            using (var fileStream = _file.OpenRead(filePath))
            {
                hash = GenerateSha256ForFileStream(fileStream);
            }
            return hash;
        }

        public string GenerateSha256ForFileStreams(List<FileStream> fileStreams)
        {
            var stringBuilder = new StringBuilder();

            // Ordering by each stream's Name makes the result independent of the order of the
            // caller's list.
            foreach (var fs in fileStreams.OrderBy(x => x.Name))
            {
                var hash = GenerateSha256ForFileStream(fs);
                stringBuilder.Append(hash);
            }

            using (var sha = SHA256.Create())
            {
                return System.Convert.ToBase64String(sha.ComputeHash(Encoding.UTF8.GetBytes(stringBuilder.ToString())));
            }
        }

        public string GenerateSha256ForFileStream(FileStream fileStream)
        {
            string hash = null;
            using (var sha = SHA256.Create())
            {
                // Rewinding hashes the whole file even after earlier reads, and rewinding again
                // afterwards lets the caller reread it; both need a seekable stream.
                fileStream.Position = 0;
                hash = System.Convert.ToBase64String(sha.ComputeHash(fileStream));
                fileStream.Position = 0;
            }
            return hash;
        }
    }
}
