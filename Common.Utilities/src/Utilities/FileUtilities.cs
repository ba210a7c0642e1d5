/*
 * Provides file deletion that first overwrites the file's contents, and a file-version lookup that
 * falls back to a fixed text instead of throwing.
 */
using System.Security.AccessControl;
using System.Security.Principal;
using System.IO;
using System;
using System.Diagnostics;

namespace Common.Utilities.Utilities
{
    internal class FileUtilities : IFileUtilities
    {
        #region Implementation of IFileUtilities

        /// <summary>
        /// Overwrites the file with same-length alternating bytes starting at zero, e.g. a 5-byte
        /// file becomes 00 01 00 01 00, then deletes it; read, write or delete errors propagate,
        /// otherwise it returns true.
        /// </summary>
        public bool DeleteFile(string inFile)
        {
            var readAllBytes = File.ReadAllBytes(inFile);
            var bytes = new byte[readAllBytes.Length];
            int i = 0;
            foreach (var readAllByte in readAllBytes)
            {
                if (i > 0)
                {
                    if (bytes[i - 1] == 0)
                    {
                        bytes[i] = 1;
                    } else
                    {
                        bytes[i] = 0;
                    }
                }
                else
                {
                    bytes[i] = 0;
                }
                i++;
            }
            File.WriteAllBytes(inFile, bytes);
            File.Delete(inFile);
            return true;
        }

        public string GetFileVersionInfo(string path)
        {
            // Null, blank or unreadable paths all yield "Unknown Version".
            if (string.IsNullOrWhiteSpace(path))
                return "Unknown Version";
            try
            {
                return FileVersionInfo.GetVersionInfo(path).FileVersion;
            }
            catch (Exception)
            {
                return "Unknown Version";
            }
        }
        #endregion
    }
}
