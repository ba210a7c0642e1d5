/*
 * Registers the host's service implementations in the shared IoC container, then records the
 * running build's configuration flag. Load must run before anything is resolved from the
 * container. It first binds each interface to its Windows implementation, skipping any interface
 * that is already bound so earlier registrations win. It then reads the assembly's configuration
 * attribute, turns it into a BuildFlags value and hands it, with the assembly name, to the
 * build-flag tracker.
 */
using NORNEZA.Services.Host.Dependancies;
using NORNEZA.Services.Host.Helpers;
using NORNEZA.Services.Host.Interfaces;
using NORNEZA.Services.Implementations;
using NORNEZA.Services.Interfaces;
using Common.Utilities;
using Common.Utilities.Auxiliary;
using Common.Utilities.CommonImplementations;
using Common.Utilities.CommonInterfaces;
using Common.Utilities.Ioc;
using Common.Utilities.IocClasses;
using Common.Utilities.Settings;
using Common.Utilities.Utilities;
using System;
using System.Reflection;


namespace NORNEZA.Services.Host
{
    internal static class DependencyGraph
    {
        /// <summary>
        /// Resolving IBuildFlagTracker at the end only works because BuildDependencies has just
        /// bound it, so the order of the two steps matters.
        /// </summary>
        public static void Load()
        {
            BuildDependencies();

            var appName = Assembly.GetExecutingAssembly().GetName().Name;
            var assemblyConfigAttribute = (AssemblyConfigurationAttribute)Attribute.GetCustomAttribute(Assembly.GetExecutingAssembly(), typeof(AssemblyConfigurationAttribute), false);
            var configuration = BuildFlags.Alpha;

            // Enum.TryParse is case-sensitive here, so the configuration string must exactly match
            // a BuildFlags member name. Any other value falls back to Alpha.
            if (!Enum.TryParse(assemblyConfigAttribute.Configuration, out configuration))
            {
                // A failed parse sets the out value to the enum's zero value, so Alpha is assigned
                // again explicitly rather than relying on that default.
                configuration = BuildFlags.Alpha;
            }

            Container.Get<IBuildFlagTracker>().RegisterBuildFlag(appName, configuration);
        }

        /// <summary>
        /// Each check-then-bind pair leaves an existing binding untouched, so an implementation
        /// bound beforehand is never replaced. Bindings made without a binding type use the
        /// container's default lifetime.
        /// </summary>
        private static void BuildDependencies()
        {
            if (!Container.IsBound<IPortUtilities>())
            {
                Container.Bind<IPortUtilities, PortUtilities>();
            }

            if (!Container.IsBound<IHttpUtilities>())
            {
                Container.Bind<IHttpUtilities, HttpUtilities>();
            }

            if (!Container.IsBound<IFileUtilities>())
            {
                Container.Bind<IFileUtilities, FileUtilities>();
            }

            if (!Container.IsBound<IRcmSettings>())
            {
                Container.Bind<IRcmSettings, WindowsRcmSettings>();
            }

            if (!Container.IsBound<IUserInterface>())
            {
                Container.Bind<IUserInterface, WindowsFormsUserInterface>();
            }

            if (!Container.IsBound<IRcmServiceHost>())
            {
                // Singleton: the tray form starts the host and the controller restarts and stops it, so
                // both must hold the same one.
                Container.Bind<IRcmServiceHost, RcmServiceHost>(IocBindingType.Singleton);
            }

            if (!Container.IsBound<IPrebuiltTransactions>())
            {
                Container.Bind<IPrebuiltTransactions, PrebuiltTransactions>();
            }

            if (!Container.IsBound<IRcmController>())
            {
                Container.Bind<IRcmController, WindowsRcmController>();
            }

            if (!Container.IsBound<IProcessHelper>())
            {
                Container.Bind<IProcessHelper, ProcessUtilities>();
            }

            if (!Container.IsBound<IDeviceUpdateAppStarter>())
            {
                Container.Bind<IDeviceUpdateAppStarter, DeviceUpdateAppStarter>();
            }

            if (!Container.IsBound<IBuildFlagTracker>())
            {
                // Singleton, so the flag that Load registers stays on the same instance that every
                // later resolution of IBuildFlagTracker returns.
                Container.Bind<IBuildFlagTracker, BuildFlagTracker>(IocBindingType.Singleton);
            }

            if (!Container.IsBound<IRcmDnsAwareness>())
            {
                Container.Bind<IRcmDnsAwareness, RcmDnsAwareness>();
            }

            if (!Container.IsBound<IRcmWebServiceSetup>())
            {
                Container.Bind<IRcmWebServiceSetup, RcmWebServiceSetup>();
            }
        }
    }
}
