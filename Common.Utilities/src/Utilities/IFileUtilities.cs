/*
 * Deletes a file, reporting success as a bool, and reads a file's version info as a string.
 */
namespace Common.Utilities.Utilities
{
    internal interface IFileUtilities
    {
        bool DeleteFile(string inFile);
        string GetFileVersionInfo(string path);
    }
}
