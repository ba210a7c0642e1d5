/*
 * The production IDirectory: code handed this object reaches the real disk, while a test can hand
 * in its own IDirectory. It keeps no state, so one instance can be shared.
 */
using System.Collections.Generic;
using Common.Utilities.CommonInterfaces;
using System.IO;

namespace Common.Utilities.CommonImplementations
{
    /// <summary>
    /// Passes every call straight to System.IO.Directory with the same arguments, results and
    /// exceptions.
    /// </summary>
    internal class DirectoryImp : IDirectory
    {
        public bool Exists(string path)
        {
            // Returns false, not an exception, when the path is null, empty, invalid or
            // unreadable.
            return Directory.Exists(path);
        }

        public DirectoryInfo CreateDirectory(string path)
        {
            return Directory.CreateDirectory(path);
        }

        public void Delete(string path, bool recursive)
        {
            // With recursive false, a folder that still holds files or subfolders makes Delete
            // throw an IOException.
            Directory.Delete(path, recursive);
        }

        public string[] GetFiles(string path, string searchPattern, SearchOption searchOption)
        {
            return Directory.GetFiles(path, searchPattern, searchOption);
        }

        public IEnumerable<string> EnumerateFiles(string path, string searchPattern, SearchOption searchOption)
        {
            return Directory.EnumerateFiles(path, searchPattern, searchOption);
        }
    }
}
