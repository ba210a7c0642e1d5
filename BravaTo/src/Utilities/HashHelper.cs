/*
 * Hashes every file in an unpacked package folder with MD5, SHA-512 and SHA3-512 and renders the
 * results as one JSON array string. CalculateFolderHashes walks the folder, skips the signature
 * files and calls CalculateFileHash for each remaining file, adding one JSON object per file.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using Common.Utilities;
using Common.Utilities.CommonInterfaces;
using Common.Utilities.Ioc;
using Common.Utilities.Logging;
using Common.Utilities.Security.Data;
using Org.BouncyCastle.Crypto.Digests;

namespace BravaTo.Utilities
{
    internal class HashHelper : IHashHelper
    {
        private readonly IFile _file;
        private readonly IDirectory _directory;
        private readonly ILogger _logger;
        private readonly MD5 _md5;

        public HashHelper()
        {
            _md5 = MD5.Create();
            _file = Container.Get<IFile>(null);
            _directory = Container.Get<IDirectory>(null);
            _logger = Container.Get<ILogger>("LoggerForOEUInstallService");
        }

        /// <summary>
        /// Example: a folder C:\t\p holding bin\a.dll gives
        /// [{"name":"bin\\a.dll","MD5":"…","SHA2":"…","SHA3":"…"}], and an empty folder gives []. A
        /// missing folder throws, while a failure hashing any file returns null.
        /// </summary>
        public string CalculateFolderHashes(string directoryPath)
        {
            var json = "";
            if (!_directory.Exists(directoryPath))
            {
                _logger.LogError("Directory of update files not found");
                throw new InvalidDataException("Directory of update files not found");
            }

            var allFiles = _directory.GetFiles(directoryPath, "*", SearchOption.AllDirectories);
            // Sorting fixes the order of the entries, so the same content gives the same string on
            // each run.
            Array.Sort(allFiles);
            foreach (var file in allFiles)
            {
                var fileName = Path.GetFileName(file);

                // Both signature files are excluded from the list by exact file name, in any
                // subfolder.
                if (fileName == "Signature.dat" || fileName == "Signature.json")
                    continue;

                try
                {
                    var hash = CalculateFileHash(file);

                    //Add JSON (names relative to the package folder, with Windows' separators under Mono too)

                    json = json + "{\"name\":\"" + $"{file.Replace(directoryPath, "").Replace('/', '\\').TrimStart('\\').Replace("\\", "\\\\")}" + "\"," +
                           "\"MD5\":\"" + $"{hash[0]}" + "\"," +
                           "\"SHA2\":\"" + $"{hash[1]}" + "\"," +
                           "\"SHA3\":\"" + $"{hash[2]}" + "\"},";
                }
                catch
                {
                    _logger.Log("Error computing hashes", LoggingLevel.Error);
                    return null;
                }
            }

            // The trailing comma left by the last entry is trimmed before the list is wrapped in
            // brackets.
            json = "[" + $"{json.TrimEnd(',')}" + "]";
            return json;
        }


        /// <summary>
        /// Returns lowercase hex strings without dashes, in the order MD5 (32 chars), SHA-512 (128)
        /// and SHA3-512 (128). The whole file is read into memory first.
        /// </summary>
        public string[] CalculateFileHash(string file)
        {
            var fileBytes = _file.ReadAllBytes(file);

            //MD5
            string md5Hash = BitConverter.ToString(_md5.ComputeHash(fileBytes))
                .Replace("-", "")
                .ToLowerInvariant();

            //SHA-2 (SHA512)
            string sha2Hash = BitConverter.ToString(HashAlgorithm.Create("SHA512").ComputeHash(fileBytes))
                .Replace("-", "")
                .ToLowerInvariant();

            //SHA-3 (Keccak)
            var digest = new Sha3Digest(512);
            digest.BlockUpdate(fileBytes, 0, fileBytes.Length);
            // A 512-bit digest is 64 bytes, matching this buffer.
            var result = new byte[64];
            digest.DoFinal(result, 0);

            string sha3Hash = BitConverter.ToString(result);
            sha3Hash = sha3Hash.Replace("-", "")
                .ToLowerInvariant();

            return new string[]

                {md5Hash, sha2Hash, sha3Hash};
        }
    }
}
