namespace BravaTo.Utilities
{
    /// <summary>
    /// The hash list (JSON) of the files of an unpacked package.
    /// </summary>
    internal interface IHashHelper
    {
        string CalculateFolderHashes(string directoryPath);
    }
}
