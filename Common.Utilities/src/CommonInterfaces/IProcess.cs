namespace Common.Utilities.CommonInterfaces
{
  using System.IO;

  /// <summary>
  /// A started process as IProcessHelper.StartNewProcess returns it, so the process can be mocked
  /// in tests.
  /// </summary>
  internal interface IProcess
  {
    int Id { get; }
    /// <summary>
    /// Available only when RedirectStandardInput was set in the start info.
    /// </summary>
    StreamWriter StandardInput { get; }
    void Kill();
  }
}
