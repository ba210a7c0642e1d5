/*
 * Registers the library's default service bindings in the shared Container, then records this
 * assembly's build flag with the IBuildFlagTracker taken from that same container. Each binding is
 * added only when nothing is bound for it yet, so a registration made before Load, such as a test
 * double, is kept. Calling Load again adds no duplicate bindings. Loggers are the exception to
 * plain type binding: three GenericLogger implementations live side by side under separate names.
 */
using Common.Data.Utilities.DeviceUpdateRequest;
using Common.Utilities;
using Common.Utilities.Auxiliary;
using Common.Utilities.CommonImplementations;
using Common.Utilities.CommonInterfaces;
using Common.Utilities.Ioc;
using Common.Utilities.Logging;
using Common.Utilities.Settings;
using Common.Utilities.Utilities;
using System;
using System.Reflection;
using VelraLio.Hardware.PinPad;
using VelraLio.Hardware.PinPad.Helper;
using VelraLio.XpressLink2.Handlers;
using VelraLio.XpressLink2.Helper;
using VelraLio.XpressLink2.UI.Implementations;
using VelraLio.XpressLink2.UI.Interfaces;
using NORNEZA.XLCloud.Helper;
using Common.Data.Utilities.CaKeyFileHelper;

namespace XL2Impl
{
    public static class DependencyGraph
    {
        /// <summary>
        /// Binds first, so services are in place before the build flag is recorded.
        /// </summary>
        public static void Load()
        {
            BuildDependencies();
            // The assembly's simple name is the key under which the build flag is registered, so
            // each assembly calling this records its own flag.
            var newAssemblyConfiguration = Assembly.GetExecutingAssembly().GetName().Name;
            BuildFlags newBuildFlag;
            // Reads the Configuration text of the assembly's AssemblyConfigurationAttribute and
            // parses it as a BuildFlags name; this Enum.TryParse overload is case-sensitive, so
            // the text must match a member's spelling exactly.
            if (!Enum.TryParse<BuildFlags>(((AssemblyConfigurationAttribute)((Attribute.GetCustomAttribute(Assembly.GetExecutingAssembly(), typeof(AssemblyConfigurationAttribute))))).Configuration, out newBuildFlag))
            {
                // Any configuration text that is not a BuildFlags name falls back to Alpha rather
                // than failing startup.
                newBuildFlag = BuildFlags.Alpha;
            }
            // The tracker is resolved from the container at this point, so it must be resolvable
            // when Load runs.
            Container.Get<IBuildFlagTracker>().RegisterBuildFlag(newAssemblyConfiguration, newBuildFlag);

        }

        private static void BuildDependencies()
        {
            // Each check-then-bind leaves an existing binding alone, letting callers override a
            // default by binding their own type before Load.
            if (!Container.IsBound<IUiFactory>()) Container.Bind<IUiFactory, UiFactory>();
            if (!Container.IsBound<IProcessor>()) Container.Bind<IProcessor, EgwProcessor>();
            if (!Container.IsBound<IHandlerFactory>()) Container.Bind<IHandlerFactory, HandlerFactory>();
            if (!Container.IsBound<IServiceUtilities>()) Container.Bind<IServiceUtilities, ServiceUtilities>();
            if (!Container.IsBound<IUpdateRequestUtilities>()) Container.Bind<IUpdateRequestUtilities, UpdateRequestUtilities>();
            if (!Container.IsBound<IXmlUtilities>()) Container.Bind<IXmlUtilities, XmlUtilities>();
            if (!Container.IsBound<IPinPadDevice2>()) Container.Bind<IPinPadDevice2, PinPadDevice2>();
            if (!Container.IsBound<IProcessHelper>()) Container.Bind<IProcessHelper, ProcessUtilities>();
            if (!Container.IsBound<IDeviceUpdateAppStarter>()) Container.Bind<IDeviceUpdateAppStarter, DeviceUpdateAppStarter>();
            if (!Container.IsBound<IDateTimeUtilities>()) Container.Bind<IDateTimeUtilities, DateTimeUtilities>();
            if (!Container.IsBound<ICaKeyFile>()) Container.Bind<ICaKeyFile, CaKeyFile>();

            // Loggers share the GenericLogger type and differ only by name, so each check and bind
            // uses its own name, PinPad, Cloud or Xpress, and the three registrations coexist.
            if (!Container.IsBoundByName<GenericLogger>("PinPad")) Container.Bind<GenericLogger, PinPadDeviceLogger>("PinPad");
            if (!Container.IsBoundByName<GenericLogger>("Cloud")) Container.Bind<GenericLogger, CloudLogger>("Cloud");
            if (!Container.IsBoundByName<GenericLogger>("Xpress")) Container.Bind<GenericLogger, XpressLinkLogger>("Xpress");
        }
    }
}
