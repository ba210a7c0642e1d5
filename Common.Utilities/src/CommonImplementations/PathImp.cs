/*
 * The production IPath; it keeps no state, and its results follow the platform it runs on, such as
 * the separator character.
 */
using Common.Utilities.CommonInterfaces;
using System.IO;

namespace Common.Utilities.CommonImplementations
{
    /// <summary>
    /// Passes every call straight to System.IO.Path with the same arguments, results and
    /// exceptions.
    /// </summary>
    internal class PathImp : IPath
    {
        public char DirectorySeparatorChar
        {
            get { return Path.DirectorySeparatorChar; }
        }

        public string Combine(params string[] paths)
        {
            // A later segment that is rooted replaces everything before it, so on Windows
            // combining a and C:\b yields C:\b.
            return Path.Combine(paths);
        }

        public string GetDirectoryName(string path)
        {
            // Returns null for a null path or for a root such as C:\.
            return Path.GetDirectoryName(path);
        }

        public string GetFullPath(string path)
        {
            // A relative path is resolved against the process's current directory, which can
            // change while the program runs.
            return Path.GetFullPath(path);
        }

        public string GetPathRoot(string path)
        {
            return Path.GetPathRoot(path);
        }

        public char[] GetInvalidFileNameChars()
        {
            return Path.GetInvalidFileNameChars();
        }

        public char[] GetInvalidPathChars()
        {
            return Path.GetInvalidPathChars();
        }

        public string GetRandomFileName()
        {
            return Path.GetRandomFileName();
        }

        public string GetTempFileName()
        {
            return Path.GetTempFileName();
        }

        public string GetTempPath()
        {
            return Path.GetTempPath();
        }
    }
}
