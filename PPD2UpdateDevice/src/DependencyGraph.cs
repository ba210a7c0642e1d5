namespace PPD2UpdateDevice
{
    using System;
    using System.Reflection;
    using Common.Utilities;
    using Settings = Common.Utilities.Settings;
    using Ioc = Common.Utilities.Ioc;
    using Common.Utilities.CommonInterfaces;

    internal static class DependencyGraph
    {
        /// <summary>
        /// Load object build dependencies
        /// </summary>
        public static void Load()
        {
            BuildDependencies();

            // RegisterBuildFlag
            string assemblyName = Assembly.GetExecutingAssembly().GetName().Name;
            // Falls back to Alpha when the assembly configuration string does not match a
            // Settings.BuildFlags name, so a custom build configuration still registers a flag.
            Settings.BuildFlags flag;
            if (!Enum.TryParse(((AssemblyConfigurationAttribute)Attribute.GetCustomAttribute(Assembly.GetExecutingAssembly(), typeof(AssemblyConfigurationAttribute), false)).Configuration, out flag))
            {
                flag = Settings.BuildFlags.Alpha;
            }

            // Registers this assembly's flag with the tracker resolved from the container; the
            // container must already supply IBuildFlagTracker.
            IBuildFlagTracker buildTracker = Ioc.Container.Get<IBuildFlagTracker>();
            buildTracker.RegisterBuildFlag(assemblyName, flag);
        }

        /// <summary>
        /// Sets how dependencies are built
        /// </summary>
        private static void BuildDependencies()
        {
        }
    }
}
