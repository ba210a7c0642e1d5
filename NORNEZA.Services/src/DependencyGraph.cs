/*
 * Load registers the file and HTTP utility bindings in the shared Container. It then reads this
 * assembly's name and build configuration and records them as a build flag with the
 * IBuildFlagTracker resolved from the Container.
 */
using Common.Utilities.CommonImplementations;
using Common.Utilities.CommonInterfaces;
using Common.Utilities.Ioc;
using Common.Utilities.IocClasses;
using Common.Utilities.Settings;
using Common.Utilities.Utilities;
using System.Reflection;

namespace NORNEZA.Services
{
    internal static class DependencyGraph
    {
        public static void Load()
        {
            BuildDependencies();

            // The assembly's simple name is the key under which the build flag is registered.
            var buildType = Assembly.GetExecutingAssembly().GetName().Name;

            BuildFlags flag;
            // Configuration text that does not parse as a BuildFlags name falls back to Alpha.
            if (!System.Enum.TryParse(((AssemblyConfigurationAttribute)System.Attribute.GetCustomAttribute(Assembly.GetExecutingAssembly(), typeof(AssemblyConfigurationAttribute), false)).Configuration, out flag))
                flag = BuildFlags.Alpha;

            var buildFlagTracker = Container.Get<IBuildFlagTracker>(null);
            buildFlagTracker.RegisterBuildFlag(buildType, flag);
        }


        #region "Dependency Graph"
        private static void BuildDependencies()
        {
             
            if (!Container.IsBound<IFile>())
            Container.Bind<IFile, FileImp>(IocBindingType.Singleton);
            if (!Container.IsBound<IFile>())
            Container.Bind<IFile, FileImp>(IocBindingType.Singleton);
            // This binding has no IsBound check in front of it, so every call to BuildDependencies
            // makes it again.
            Container.Bind<IHttpUtilities, HttpUtilities>(IocBindingType.Transient);
             
        }
        #endregion
    }
}
