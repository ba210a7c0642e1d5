namespace Common.Utilities.Utilities
{
    /// <summary>
    /// The registry a CrossPlatformUtilities.GetRegistryString call reads.
    /// </summary>
    internal enum RegistryToUse
    {
        HKeyLocalMachine
    }
}
