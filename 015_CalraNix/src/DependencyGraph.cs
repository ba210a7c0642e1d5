using System;
using System.Reflection;
using Common.Utilities.CommonInterfaces;
using Common.Utilities.Ioc;
using Common.Utilities.IocClasses;
using Common.Utilities.Logging;
using Common.Utilities.PhoneHome;
using Common.Utilities.Settings;
using CalraNix.Common.Classes;

namespace CalraNix
{
    /// <summary>
    /// Registers container bindings and records this assembly's build configuration with the build
    /// flag tracker.
    /// </summary>
    internal static class DependencyGraph
    {
        public static void Load()
        {
            BuildDependencies();

            var assemblyName = Assembly.GetExecutingAssembly().GetName().Name;
            var configuration = (AssemblyConfigurationAttribute)Attribute.GetCustomAttribute(Assembly.GetExecutingAssembly(), typeof(AssemblyConfigurationAttribute), false);

            BuildFlags buildFlag;
            // A configuration name that is not a BuildFlags member falls back to the enum's
            // default value.
            if (!Enum.TryParse(configuration.Configuration, out buildFlag))
                buildFlag = default(BuildFlags);

            Container.Get<IBuildFlagTracker>(null).RegisterBuildFlag(assemblyName, buildFlag);
        }

        private static void BuildDependencies()
        {
            // Each binding is added only when the name is unbound, so repeated Load calls keep the
            // first binding.
            if (Container.IsNotBoundByName<ILogger>("LoggerForOeu"))
                Container.Bind<ILogger, OEULogger>(IocBindingType.Singleton, "LoggerForOeu");

            if (Container.IsNotBoundByName<ISettings>("MachineSettings"))
                Container.Bind<ISettings, XmlSettings>(IocBindingType.Singleton, "MachineSettings");

            // Both IMachineInfo bindings share the interface and are told apart only by name.
            if (Container.IsNotBoundByName<IMachineInfo>("MachineFingerPrint"))
                Container.Bind<IMachineInfo, MachineFingerPrint>(IocBindingType.Singleton, "MachineFingerPrint");

            if (Container.IsNotBoundByName<IMachineInfo>("MachineOS"))
                Container.Bind<IMachineInfo, MachineOS>(IocBindingType.Singleton, "MachineOS");
        }
    }
}
