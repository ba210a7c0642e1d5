/*
 * Registers this assembly's default service bindings in the Ioc container and records its build
 * configuration. It also holds the container bootstrap that finds and runs such a registration
 * class in every assembly. When Container is first touched, its static constructor scans each
 * loaded assembly for a type named after the assembly with a DependencyGraph suffix and calls its
 * static Load by reflection. Assemblies loaded later take the same path through the AssemblyLoad
 * event. Load binds an interface only if nothing is bound to it yet, so the first binding wins and
 * repeated runs change nothing.
 */
using System;
using System.Reflection;
using Common.Utilities.CommonImplementations;
using Common.Utilities.CommonInterfaces;
using Common.Utilities.IocClasses;
using Common.Utilities.Logging;
using Common.Utilities.Settings;
using Common.Utilities.Utilities;

namespace Common.Utilities
{
    /// <summary>
    /// RunBindings finds this class only by its full name, so the assembly's simple name must be
    /// Common.Utilities. If the names differ, the lookup finds nothing and the only trace is a "Not
    /// Found" log line.
    /// </summary>
    internal static class DependencyGraph
    {
        /// <summary>
        /// Bindings are made first so that the IBuildFlagTracker resolved at the end is guaranteed
        /// to be bound.
        /// </summary>
        public static void Load()
        {
            BuildDependencies();

            var name = Assembly.GetExecutingAssembly().GetName().Name;
            BuildFlags bf;
            // The assembly's configuration string is parsed case-sensitively as a BuildFlags
            // member name; any string that names no member falls back to Alpha.
            if (!Enum.TryParse(((AssemblyConfigurationAttribute)Attribute.GetCustomAttribute(Assembly.GetExecutingAssembly(), typeof(AssemblyConfigurationAttribute), false)).Configuration, out bf))
            {
                bf = BuildFlags.Alpha;
            }
            // The flag is stored under the assembly's simple name. With the singleton binding made
            // here or in the Container constructor, every assembly's Load registers into one
            // shared tracker.
            Ioc.Container.Get<IBuildFlagTracker>().RegisterBuildFlag(name, bf);
        }

        /// <summary>
        /// Every binding is guarded by an IsBound or IsBoundByName check, so a binding made
        /// earlier, by another assembly's graph or a test, is kept. Running this again adds
        /// nothing. IConstructorParameters is the one transient binding, so each resolve builds a
        /// new ConstructorArguments.
        /// </summary>
        private static void BuildDependencies()
        {
            if (!Ioc.Container.IsBound<IFile>()) Ioc.Container.Bind<IFile, FileImp>(IocBindingType.Singleton);
            if (!Ioc.Container.IsBound<IDirectory>()) Ioc.Container.Bind<IDirectory, DirectoryImp>(IocBindingType.Singleton);
            if (!Ioc.Container.IsBound<IPath>()) Ioc.Container.Bind<IPath, PathImp>(IocBindingType.Singleton);
            if (!Ioc.Container.IsBound<ICommonIo>()) Ioc.Container.Bind<ICommonIo, CommonIo>(IocBindingType.Singleton);
            if (!Ioc.Container.IsBound<IConstructorParameters>()) Ioc.Container.Bind<IConstructorParameters, ConstructorArguments>(IocBindingType.Transient);
            if (!Ioc.Container.IsBound<IBuildFlagTracker>()) Ioc.Container.Bind<IBuildFlagTracker, BuildFlagTracker>(IocBindingType.Singleton);
            // ISettings has several named bindings and consumers choose one by name, so these
            // names must match the names they ask for. Three of the names map to RegistrySettings.
            if (!Ioc.Container.IsBoundByName<ISettings>("EEPCInstallFolderSettings")) Ioc.Container.Bind<ISettings, RegistrySettings>(IocBindingType.Singleton, "EEPCInstallFolderSettings");

            if (!Ioc.Container.IsBoundByName<ISettings>("RegistrySettings")) Ioc.Container.Bind<ISettings, RegistrySettings>(IocBindingType.Singleton, "RegistrySettings");
            if (!Ioc.Container.IsBoundByName<ISettings>("RegistrySettings64")) Ioc.Container.Bind<ISettings, RegistrySettings>(IocBindingType.Singleton, "RegistrySettings64");
            if (!Ioc.Container.IsBoundByName<ISettings>("Xml")) Ioc.Container.Bind<ISettings, XmlSettings>(IocBindingType.Singleton, "Xml");
            if (!Ioc.Container.IsBoundByName<ISettings>("Shared")) Ioc.Container.Bind<ISettings, SharedUserSettings>(IocBindingType.Singleton, "Shared");
            // No binding type is passed here, so the container's default applies.
            if (!Ioc.Container.IsBound<ISettingsConfiguration>()) Ioc.Container.Bind<ISettingsConfiguration, XmlSettingsConfiguration>();
            // Binds the existing SettingsAccess.Settings object itself rather than a type for the
            // container to construct.
            if (!Ioc.Container.IsBoundByName<ISettings>("SettingsAccess")) Ioc.Container.BindDirect<ISettings>(SettingsAccess.Settings, "SettingsAccess");
            if (!Ioc.Container.IsBound<Utilities.IFileUtilities>()) Ioc.Container.Bind<Utilities.IFileUtilities, FileUtilities>(IocBindingType.Singleton);
            if (!Ioc.Container.IsBound<Logging.IGenericLogger>()) Ioc.Container.Bind<Logging.IGenericLogger, GenericLogger>(IocBindingType.Singleton);
            if (!Ioc.Container.IsBound<IDns>()) Ioc.Container.Bind<IDns, DnsImp>(IocBindingType.Singleton);
        }
    }

    namespace Ioc
    {
    internal static partial class Container
    {
        #region Constructor
        /// <summary>
        /// The static constructor runs once, on first use of Ioc. It subscribes so that assemblies
        /// loaded later are wired, then runs the DependencyGraph of every loaded assembly.
        /// </summary>
        static Container()
        {
            // Logging is on only in debug-secure mode; otherwise CurrentLog is null and every ?.
            // log call below does nothing.
            IocLogger.CurrentLog = Mode.isDebugSecure ? new IocLoggerImp() : null;
            IocLogger.CurrentLog?.WriteToLog("Ioc Constructor - Start");
            // Bound ahead of the scan so that any assembly's Load can register its build flag,
            // even if its own graph does not bind the tracker.
            if (!Container.IsBound<IBuildFlagTracker>()) Container.Bind<IBuildFlagTracker, BuildFlagTracker>(IocBindingType.Singleton);

            // The handler is attached before the existing assemblies are scanned, so an assembly
            // that a Load makes the runtime load during the scan is wired too. It may be handled
            // by both paths; the IsBound guards make running Load twice harmless.
            AppDomain.CurrentDomain.AssemblyLoad += IocAssemblyLoaded;
            foreach (var i in AppDomain.CurrentDomain.GetAssemblies())
            {
                IocLogger.CurrentLog?.WriteToLog($"Ioc Constructor - RunBinding For: {i.FullName}");
                RunBindings(i);
            }
            IocLogger.CurrentLog?.WriteToLog("Ioc Constructor - Complete");
        }
        #endregion

        /// <summary>
        /// Looks for a type named "&lt;simple name&gt;.DependencyGraph"; for example, assembly
        /// Common.Utilities gives Common.Utilities.DependencyGraph. Assembly.GetType returns null
        /// when no such type exists. Exceptions from the lookup are logged and treated as not
        /// found; for a ReflectionTypeLoadException, each loader exception is logged too.
        /// </summary>
        private static void RunBindings(Assembly assembly)
        {
            IocLogger.CurrentLog?.WriteToLog($"Ioc RunBindings - For: {assembly.FullName}");
      
            Type oType;
            try
            {
                var assemblyName = assembly.GetName().Name;
                oType = assembly.GetType($"{assemblyName}.DependencyGraph");
            }
            catch (ReflectionTypeLoadException e)
            {
                IocLogger.CurrentLog?.WriteToLog($"Ioc RunBindings - Exeption: {e}");
                foreach (var i in e.LoaderExceptions)
                {
                    IocLogger.CurrentLog?.WriteToLog($"Ioc RunBindings - Exeption: {i}");
                }
                oType = null;
            }
            catch (Exception e)
            {
                IocLogger.CurrentLog?.WriteToLog($"Ioc RunBindings - Exeption: {e}");
                oType = null;
            }
            if (oType != null)
            {
                IocLogger.CurrentLog?.WriteToLog($"Ioc RunBindings - For: {assembly.FullName} - DependencyGraph Found -  Running Load");
                // Calls the parameterless Load on the found type; an exception thrown inside Load
                // is not caught here.
                oType.InvokeMember("Load", BindingFlags.InvokeMethod, null, oType, new object[] { });
                IocLogger.CurrentLog?.WriteToLog($"Ioc RunBindings - For: {assembly.FullName} - Load - Completed");
            }
            else IocLogger.CurrentLog?.WriteToLog($"Ioc RunBindings - For: {assembly.FullName} - DependencyGraph Not Found");
        }

        /// <summary>
        /// Raised by the runtime for each assembly loaded after the constructor subscribed, so that
        /// assembly's graph runs as soon as it arrives.
        /// </summary>
        private static void IocAssemblyLoaded(object sender, AssemblyLoadEventArgs args)
        {
            IocLogger.CurrentLog?.WriteToLog($"Ioc IocAssemblyLoaded - For: {args.LoadedAssembly.FullName}");
            RunBindings(args.LoadedAssembly);
        }
         
        #region Container
        /// <summary>
        /// Created lazily by Instance and then kept; only InjectForUnitTesting replaces it.
        /// </summary>
        private static IIocContainer _container;
        public static IIocContainer Instance
        {
            get
            {
                if (_container != null)
                {
                    return _container;
                }
                // Debug-secure mode gets the logging variant, matching the logger choice in the
                // static constructor.
                if (Mode.isDebugSecure)
                {
                    _container = new NinjectIocContainerWithLog();
                }
                else
                {
                    _container = new NinjectIocContainer();
                }
                return _container;
            }
        }
        #endregion

        #region UnitTesting
        /// <summary>
        /// The static constructor, with its assembly scan, has already run before this body
        /// executes. This body then disables logging and swaps in the given container, which
        /// Instance returns from then on.
        /// </summary>
        internal static void InjectForUnitTesting(IIocContainer container)
        {
            IocLogger.CurrentLog = null;
            _container = container;
        }
        #endregion

    }
    }
}
