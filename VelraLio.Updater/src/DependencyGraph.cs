#region

using System;
using System.Reflection;
using Common.Utilities.CommonInterfaces;
using Common.Utilities.Ioc;
using Common.Utilities.Settings;

#endregion

namespace VelraLio.Updater
{
    /// <summary>
    /// Registers any dependencies needed by any Ioc Registered objects
    /// </summary>
    internal static class DependencyGraph
    {
        /// <summary>
        /// Registers dependencies for Updater
        /// Each application that is a hard end point will need to implement these manually
        /// Interfaces and Modules should not call this method.
        /// </summary>
        public static void Load()
        {
            // Build the dependency links
            BuildDependencies();
            var name = Assembly.GetExecutingAssembly().GetName().Name;
            BuildFlags buildFlag;
            // Register the build flag with the tracker
            if (!Enum.TryParse(((AssemblyConfigurationAttribute)Attribute.GetCustomAttribute(Assembly.GetExecutingAssembly(), typeof(AssemblyConfigurationAttribute), false)).Configuration, out buildFlag))
            {
                buildFlag = BuildFlags.Alpha;
            }
            Container.Get<IBuildFlagTracker>().RegisterBuildFlag(name, buildFlag);
        }

        /// <summary>
        /// Builds the dependencies.
        /// </summary>
        static private void BuildDependencies()
        {

        }
    }
}
