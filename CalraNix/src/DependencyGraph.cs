/*
 * Registers the program's services in the shared IoC container, then records this assembly's build
 * configuration with the build-flag tracker resolved from that container. Each binding is guarded
 * by an "is not bound" check, so bindings made earlier are kept and Load can run again without
 * duplicates. Most services are bound by name, and consumers must ask for the same name; for
 * example, the notification popup asks for "LoggerForOeu".
 */
using System;
using System.Reflection;
using Common.Utilities.CommonImplementations;
using Common.Utilities.CommonInterfaces;
using Common.Utilities.Ioc;
using Common.Utilities.IocClasses;
using Common.Utilities.Logging;
using Common.Utilities.PhoneHome;
using Common.Utilities.Settings;
using CalraNix.Common;
using CalraNix.Common.Classes;
using CalraNix.Common.EzUpdate;

namespace CalraNix
{
    internal static class DependencyGraph
    {
        public static void Load()
        {
            BuildDependencies();

            var assemblyName = Assembly.GetExecutingAssembly().GetName().Name;
            // The attribute must be present on the assembly, or reading its Configuration below
            // would fail on a null.
            var configuration = (AssemblyConfigurationAttribute)Attribute.GetCustomAttribute(Assembly.GetExecutingAssembly(), typeof(AssemblyConfigurationAttribute), false);

            BuildFlags buildFlag;
            // When the configuration text does not parse as a BuildFlags member, the enum's
            // default value is recorded instead.
            if (!Enum.TryParse(configuration.Configuration, out buildFlag))
                buildFlag = default(BuildFlags);

            Container.Get<IBuildFlagTracker>(null).RegisterBuildFlag(assemblyName, buildFlag);
        }

        private static void BuildDependencies()
        {
            // Singleton binding: every request for this name gets the same logger instance.
            if (Container.IsNotBoundByName<ILogger>("LoggerForOeu"))
                Container.Bind<ILogger, OEULogger>(IocBindingType.Singleton, "LoggerForOeu");

            if (Container.IsNotBoundByName<ISettings>("MachineSettings"))
                Container.Bind<ISettings, XmlSettings>(IocBindingType.Singleton, "MachineSettings");

            // Two IMachineInfo implementations are bound under different names, so a request must
            // name the one it needs.
            if (Container.IsNotBoundByName<IMachineInfo>("MachineFingerPrint"))
                Container.Bind<IMachineInfo, MachineFingerPrint>(IocBindingType.Singleton, "MachineFingerPrint");

            if (Container.IsNotBoundByName<IMachineInfo>("MachineOS"))
                Container.Bind<IMachineInfo, MachineOS>(IocBindingType.Singleton, "MachineOS");

            // MessageHandler reads the updater's outgoing queue, the one the installer service also
            // sends to, and answers on the service's incoming queue, as PhoneHomeHandler sends there.
            if (Container.IsNotBoundByName<IMessagingUtilities>("OeuOutgoingQueue"))
                Container.BindDirect<IMessagingUtilities>(new MessagingUtilities(Constants.MessageQueueOutgoing, MessageFormater.Text, new MessageQueueImp()), "OeuOutgoingQueue");

            // Unlike the outgoing queue, this one uses the default formatter and passes an extra
            // false argument; both instances are created once and bound directly.
            if (Container.IsNotBoundByName<IMessagingUtilities>("OeuIncomingQueue"))
                Container.BindDirect<IMessagingUtilities>(new MessagingUtilities(Constants.MessageQueueIncoming, MessageFormater.Default, new MessageQueueImp(), false), "OeuIncomingQueue");

            // The auto-update settings. EzUpdateConfig asks for its settings under a hidden name,
            // empty here (README, Hidden strings): the shared settings are bound under it.
            if (Container.IsNotBoundByName<ISettings>(""))
                Container.BindDirect(SettingsAccess.Settings, "");

            // These bindings have no name, so consumers resolve them by interface type alone.
            if (Container.IsNotBound<ITimeHelper>())
                Container.Bind<ITimeHelper, TimeHelper>();

            if (Container.IsNotBound<IEzUpdateConfigRead>())
                Container.Bind<IEzUpdateConfigRead, EzUpdateConfigRead>();

            if (Container.IsNotBound<IEzUpdateConfigWrite>())
                Container.Bind<IEzUpdateConfigWrite, EzUpdateConfigWrite>();
        }
    }
}
