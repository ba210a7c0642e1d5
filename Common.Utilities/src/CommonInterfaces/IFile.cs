namespace Common.Utilities.CommonInterfaces
{
  using System.IO;

  /// <summary>
  /// Wraps the System.IO.File calls the code makes, so file access can be replaced in tests.
  /// </summary>
  internal interface IFile
  {
    bool Exists(string path);
    void Delete(string path);
    void Copy(string sourceFileName, string destFileName, bool overwrite);
    byte[] ReadAllBytes(string path);
    string ReadAllText(string path);
    void WriteAllBytes(string path, byte[] bytes);
    /// <summary>
    /// The caller owns the returned stream and has to dispose it.
    /// </summary>
    FileStream Open(string path, FileMode mode, FileAccess access, FileShare share);
    FileStream OpenRead(string path);
    FileStream OpenWrite(string path);
  }
}
