/*
 * Registers this assembly's build flag with a shared tracker. Load first runs BuildDependencies,
 * which registers nothing here. It then reads the assembly's simple name and its configuration
 * attribute, and passes both to the IBuildFlagTracker resolved from Container.
 */
using System;
using System.Reflection;
using Common.Utilities.Ioc;
using Common.Utilities.CommonInterfaces;
using Common.Utilities.Settings;

namespace VelraLio.Transactions
{
    internal static class DependencyGraph
    {
        public static void Load()
        {
            BuildDependencies();

            var assemblyName = Assembly.GetExecutingAssembly().GetName().Name;
            BuildFlags buildFlag;
            // The assembly's build configuration name becomes the build flag. Names that don't
            // parse map to Alpha.
            if (!Enum.TryParse(((AssemblyConfigurationAttribute)Attribute.GetCustomAttribute(
                           Assembly.GetExecutingAssembly(), typeof(AssemblyConfigurationAttribute))).Configuration,
                   out buildFlag))
                buildFlag = BuildFlags.Alpha;

            // The simple assembly name, without version or culture, is the key the flag is
            // registered under.
            Container.Get<IBuildFlagTracker>().RegisterBuildFlag(assemblyName, buildFlag);
        }

        private static void BuildDependencies()
        {
        }
    }
}
