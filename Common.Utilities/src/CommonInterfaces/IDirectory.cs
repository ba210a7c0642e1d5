namespace Common.Utilities.CommonInterfaces
{
  using System.Collections.Generic;
  using System.IO;

  /// <summary>
  /// Wraps the System.IO.Directory calls the code makes, so folder access can be replaced in
  /// tests.
  /// </summary>
  internal interface IDirectory
  {
    bool Exists(string path);
    /// <summary>
    /// Creates every missing folder along the path; an existing folder is left as it is.
    /// </summary>
    DirectoryInfo CreateDirectory(string path);
    void Delete(string path, bool recursive);
    string[] GetFiles(string path, string searchPattern, SearchOption searchOption);
    /// <summary>
    /// Yields the names lazily, while GetFiles reads the whole list first.
    /// </summary>
    IEnumerable<string> EnumerateFiles(string path, string searchPattern, SearchOption searchOption);
  }
}
