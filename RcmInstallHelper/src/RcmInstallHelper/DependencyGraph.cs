/*
 * Registers default bindings in the shared IoC container and records this assembly's build flag.
 * Load calls BuildDependencies first, so IBuildFlagTracker is bound before Load resolves it. Each
 * binding is added only when the type or name is not yet bound, so a binding made earlier in the
 * process keeps priority and repeated Load calls add nothing.
 */
using System;
using System.Reflection;
using Common.Utilities.CommonImplementations;
using Common.Utilities.CommonInterfaces;
using Common.Utilities.Ioc;
using Common.Utilities.IocClasses;
using Common.Utilities.Settings;
using File = Common.Utilities.CommonImplementations.FileImp;

namespace RcmInstallHelper
{
    internal static class DependencyGraph
    {
        public static void Load()
        {
            BuildDependencies();
            var assemblyName = Assembly.GetExecutingAssembly().GetName();

            BuildFlags buildflags;
            // The assembly's configuration string is parsed as a BuildFlags name, and any string
            // that doesn't parse gives Alpha.
            if (!Enum.TryParse(((AssemblyConfigurationAttribute)Attribute.GetCustomAttribute(Assembly.GetExecutingAssembly(), typeof(AssemblyConfigurationAttribute), false)).Configuration, out buildflags))
                buildflags = BuildFlags.Alpha;
            // The flag is recorded under the assembly's short name, not its full name.
            Container.Get<IBuildFlagTracker>().RegisterBuildFlag(assemblyName.Name, buildflags);
        }

        private static void BuildDependencies()
        {
            //Script dependencies 
            if (!Container.IsBound<IFile>())
                Container.Bind<IFile, File>(IocBindingType.Singleton);
            if (!Container.IsBound<IConstructorParameters>() )
                Container.Bind<IConstructorParameters, ConstructorArguments>(IocBindingType.Transient);
            if (!Container.IsBound<IBuildFlagTracker>())
                Container.Bind<IBuildFlagTracker, BuildFlagTracker>(IocBindingType.Singleton);
            // Both names are bound to RegistrySettings as singletons, each under its own name, so
            // callers pick the instance by name.
            if (!Container.IsBoundByName<ISettings>("EEPCInstallFolderSettings"))
                Container.Bind<ISettings, RegistrySettings>(IocBindingType.Singleton, "EEPCInstallFolderSettings");
            if (!Container.IsBoundByName<ISettings>("RegistrySettings"))
                Container.Bind<ISettings, RegistrySettings>(IocBindingType.Singleton, "RegistrySettings");
            if (!Container.IsBoundByName<ISettings>("Xml"))
                Container.Bind<ISettings, XmlSettings>(IocBindingType.Singleton,"Xml");
            if (!Container.IsBoundByName<ISettings>("Shared"))
                Container.Bind<ISettings, SharedUserSettings>(IocBindingType.Singleton, "Shared");
            if (!Container.IsBound<ISettingsConfiguration>())
                Container.Bind<ISettingsConfiguration, XmlSettingsConfiguration>();

            // An existing object, SettingsAccess.Settings, is registered by name instead of
            // letting the container create one.
            if (!Container.IsBoundByName<ISettings>("SettingsAccess"))
                Container.BindDirect(SettingsAccess.Settings, "SettingsAccess");

        }

    }
}
