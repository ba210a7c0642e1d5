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
        /// <summary>
        /// Registers the build flag as RegisterBuildFlag does and keeps the assembly's version and
        /// its informational metadata.
        /// </summary>
        void RegisterVersionInfo(string assemblyName, BuildFlags buildFlag, string version, string metadata);
    }
}
