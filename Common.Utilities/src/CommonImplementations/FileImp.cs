/*
 * The production IFile, which reaches the real disk; it keeps no state, so one instance may serve
 * every caller.
 */
using Common.Utilities.CommonInterfaces;
using System.IO;

namespace Common.Utilities.CommonImplementations
{
    /// <summary>
    /// Passes every call straight to System.IO.File with the same arguments, results and
    /// exceptions.
    /// </summary>
    internal class FileImp : IFile
    {
        public bool Exists(string path)
        {
            // Returns false, not an exception, for a null or invalid path and for a path that
            // names a folder.
            return File.Exists(path);
        }

        public void Delete(string path)
        {
            // A missing file is not an error here, but a missing folder in the path is.
            File.Delete(path);
        }

        public void Copy(string sourceFileName, string destFileName, bool overwrite)
        {
            // With overwrite false, an existing destination makes Copy throw an IOException.
            File.Copy(sourceFileName, destFileName, overwrite);
        }

        public byte[] ReadAllBytes(string path)
        {
            return File.ReadAllBytes(path);
        }

        public string ReadAllText(string path)
        {
            return File.ReadAllText(path);
        }

        public void WriteAllBytes(string path, byte[] bytes)
        {
            File.WriteAllBytes(path, bytes);
        }

        public FileStream Open(string path, FileMode mode, FileAccess access, FileShare share)
        {
            return File.Open(path, mode, access, share);
        }

        public FileStream OpenRead(string path)
        {
            return File.OpenRead(path);
        }

        public FileStream OpenWrite(string path)
        {
            // Opens an existing file without truncating it, so writing fewer bytes than it held
            // leaves its old tail in place.
            return File.OpenWrite(path);
        }
    }
}
