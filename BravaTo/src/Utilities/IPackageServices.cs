namespace BravaTo.Utilities
{
    /// <summary>
    /// Starts a package's installer; returns the process id.
    /// </summary>
    internal interface IPackageServices
    {
        int RunPackage(string fileName, string ProcessArguments, string workingDirectory);
    }
}
