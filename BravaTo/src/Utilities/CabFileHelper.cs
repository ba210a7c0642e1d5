/*
 * Extracts a cabinet archive into a folder and reports success as a boolean.
 */
namespace BravaTo.Utilities
{
    using System;

    using Microsoft.Deployment.Compression;
    using Microsoft.Deployment.Compression.Cab;

    internal class CabFileHelper : ICabFileHelper
    {
        public bool UnPack(string filePath, string destinationFolder)
        {
            try
            {
                ArchiveInfo cab = new CabInfo(filePath);
                cab.Unpack(destinationFolder);

                return true;
            }
            catch (Exception)
            {
                // Every exception, whether from opening or unpacking, becomes false, so callers
                // cannot tell a missing file from a damaged one.
                return false;
            }
        }
    }
}
