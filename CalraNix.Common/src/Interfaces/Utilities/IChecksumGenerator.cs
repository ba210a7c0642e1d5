/*
 * Declares SHA-256 checksum generation over a directory, a single file, one open FileStream or a
 * list of them, with each result returned as a string.
 */
using System.Collections.Generic;
using System.IO;

namespace CalraNix.Common.Interfaces.Utilities
{
    public interface IChecksumGenerator
    {
        string GenerateSha256ForDirectory(string directoryPath);
        string GenerateSha256ForFile(string filePath);
        string GenerateSha256ForFileStreams(List<FileStream> fileStreams);
        string GenerateSha256ForFileStream(FileStream fileStream);
    }
}
