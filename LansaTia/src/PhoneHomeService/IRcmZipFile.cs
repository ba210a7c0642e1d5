using Common.Utilities.Logging;

namespace LansaTia.PhoneHomeService
{
    /// <summary>
    /// Extracts one file from a zip archive.
    /// </summary>
    internal interface IRcmZipFile
    {
        ILogger Logger { set; }

        bool ExtractFileFromZip(string zipFileName, string destinationFile, string fileToExtractFromZip);
    }
}
