namespace Common.Utilities.CommonInterfaces
{
  /// <summary>
  /// Wraps the System.IO.Path calls the code makes, so path and temporary-file handling can be
  /// replaced in tests.
  /// </summary>
  internal interface IPath
  {
    char DirectorySeparatorChar { get; }
    string Combine(params string[] paths);
    string GetDirectoryName(string path);
    string GetFullPath(string path);
    string GetPathRoot(string path);
    char[] GetInvalidFileNameChars();
    char[] GetInvalidPathChars();
    /// <summary>
    /// Returns a random name only; unlike GetTempFileName nothing is created on disk.
    /// </summary>
    string GetRandomFileName();
    /// <summary>
    /// Creates an empty file with a unique name in the temporary folder and returns its full path.
    /// </summary>
    string GetTempFileName();
    string GetTempPath();
  }
}
