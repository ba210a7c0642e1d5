/*
 * Contract that produces SHA-256 checksums as strings from a directory path, a file path, one open
 * FileStream or a list of FileStreams.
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
