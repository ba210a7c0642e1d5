using System;
using System.IO;
using System.IO.Compression;
using Common.Utilities.Logging;

namespace LansaTia.PhoneHomeService
{
    /// <summary>
    /// Used to manage zip files
    /// </summary>
    internal class RcmZipFile : IRcmZipFile
    {
        #region Variables
        private ILogger _logger;
        #endregion
        #region Properties
        /// <summary>
        /// Assigns a value to the ILogger property and applies to the rest of resources that have an ILogger property.
        /// </summary>
        public ILogger Logger
        {
            set
            {
                _logger = value;
            }
        }
        #endregion
        #region Public

        /// <summary>
        /// Searches for a specific file and extracts it to another destination
        /// </summary>
        /// <param name="zipFileName">name of the file that will be searched</param>
        /// <param name="destinationFile">where the file will be extracted to</param>
        /// <param name="fileToExtractFromZip">Name of the file that will be extracted</param>
        /// <returns>True upon success, false otherwise.</returns>
        public bool ExtractFileFromZip(string zipFileName, string destinationFile, string fileToExtractFromZip)
        {
            try
            {
                // Make sure that the destination folder exists
                string destinationDirectory = Path.GetDirectoryName(destinationFile);
                // ExtractToFile does not create missing folders, so the destination folder is made
                // first.
                if (!Directory.Exists(destinationDirectory))
                {
                    Directory.CreateDirectory(destinationDirectory);
                }
                
                // The using block closes the archive on every path, including the early returns.
                using (ZipArchive archive = System.IO.Compression.ZipFile.OpenRead(zipFileName))
                {
                    // find the file in the archive
                    ZipArchiveEntry entry = archive.GetEntry(fileToExtractFromZip);

                    // Extract to wherever we need it.
                    if (entry != null)
                    {
                        // Overwrite is required because the destination is a temporary file that
                        // GetTempFileName already created. Without it, ExtractToFile would throw.
                        entry.ExtractToFile(destinationFile, true);
                        return true;
                    }

                    // A missing entry counts as a failure, but it is not logged here.
                    return false;
                }
            }
            catch (Exception ex)
            {
                // Any error while opening or extracting, such as a corrupt archive, is logged and
                // reported as false.
                _logger?.LogException(ex);
                return false;
            }
        }
        #endregion
    }
}
