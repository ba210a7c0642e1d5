using Common.Utilities.Settings;

namespace Common.Utilities.CommonInterfaces
{
    /// <summary>
    /// IsAlpha reflects the build flags registered through RegisterBuildFlag.
    /// </summary>
    internal interface IBuildFlagTracker
    {
        bool IsAlpha { get; }
        void RegisterBuildFlag(string assemblyName, BuildFlags buildFlag);
    }
}
