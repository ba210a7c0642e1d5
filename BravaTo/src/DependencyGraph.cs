/*
 * Builds the container bindings the service resolves at run time, then records the assembly's
 * build configuration and version with the build flag tracker. Load first runs BuildDependencies.
 * That method calls the shared library's own graph and then binds each interface only when nothing
 * is bound to it yet, so earlier bindings win and repeated Load calls leave them in place. Named
 * bindings supply a composite logger and two message queue utilities, and the installer service is
 * bound as a singleton.
 */
namespace BravaTo
{
    using System;
    using System.Linq;

    using IEzUpdateConfigRead = CalraNix.Common.EzUpdate.IEzUpdateConfigRead;
    using IEzUpdateConfigWrite = CalraNix.Common.EzUpdate.IEzUpdateConfigWrite;
    using ITimeHelper = CalraNix.Common.EzUpdate.ITimeHelper;

    using Common.Utilities.CommonImplementations;
    using Common.Utilities.CommonInterfaces;
    using Common.Utilities.Ioc;
    using Common.Utilities.IocClasses;
    using Common.Utilities.Logging;
    using Common.Utilities.PhoneHome;

    using System.Reflection;

    using Common.Utilities.Settings;

    using global::BravaTo.Models;
    using global::BravaTo.Utilities;

    internal static class DependencyGraph
    {
        /// <summary>
        /// Must be called before anything is fetched from the container; Program.Main calls it, and
        /// the BravaTo constructor calls it again.
        /// </summary>
        public static void Load()
        {
            BuildDependencies();

            // The simple assembly name is the key under which both the build flag and the version
            // information are registered.
            string name = Assembly.GetExecutingAssembly().GetName().Name;

            // A configuration string that does not parse as a BuildFlags value is recorded as
            // Alpha.
            if (!BuildFlags.TryParse(
                    ((AssemblyConfigurationAttribute)Attribute.GetCustomAttribute(Assembly.GetExecutingAssembly(), typeof(AssemblyConfigurationAttribute), false)).Configuration,
                    out BuildFlags flags))
            {
                flags = BuildFlags.Alpha;
            }

            // The tracker is resolved only after BuildDependencies, because the container is
            // populated there.
            var tracker = Container.Get<IBuildFlagTracker>();
            tracker.RegisterBuildFlag(name, flags);

            // This is null when no AssemblyMetadataAttribute has the key SourceRevision, because
            // FirstOrDefault yields null and the conditional access passes it on.
            string firstRevision = Assembly.GetExecutingAssembly()
                ?.GetCustomAttributes<AssemblyMetadataAttribute>()
                ?.FirstOrDefault(
                    a => a.Key == "SourceRevision")?.Value;
            // Four-part version string, such as 1.2.3.4.
            string assemblyVersion = Assembly.GetExecutingAssembly().GetName().Version.ToString(4);

            tracker.RegisterVersionInfo(name, flags, assemblyVersion, firstRevision);
        }

        /// <summary>
        /// This is where we register or bind everything that should be done at once.
        /// </summary>
        private static void BuildDependencies()
        {
            // The shared library's bindings go in first, so the checks below skip any interface it
            // already binds.
            Common.Utilities.DependencyGraph.Load();

            // This name must match the one that BravaTo and EzUpdateConfigInstallService use to
            // fetch the logger.
            if (Container.IsNotBoundByName<ILogger>("LoggerForOEUInstallService"))
            {
                // The composite holds three loggers: a phone-home logger, the Windows event logger
                // and a remote logger.
                var logger = new OEUInstallerServiceLogger();
                var windowsLogger = new WindowsEventLogger();
                var remoteLogger = new OEUInstallerServiceRemoteLogger();
                var compositelogger = new CompositeLogger();

                compositelogger.LogsToUse.Add(logger);
                compositelogger.LogsToUse.Add(windowsLogger);
                compositelogger.LogsToUse.Add(remoteLogger);

                // The composite's level is copied once, at bind time, from the Windows event
                // logger.
                compositelogger.CurrentLevel = windowsLogger.CurrentLevel;

                Container.BindDirect<ILogger>(compositelogger, "LoggerForOEUInstallService");
            }

            // Callers fetch this queue by the name OeuInstallQueue, and its messages use the XML
            // formatter.
            if (Container.IsNotBoundByName<IMessagingUtilities>("OeuInstallQueue"))
            {
                IMessagingUtilities messagingUtilities = new MessagingUtilities(
                    "OeuInstallQueue",
                    MessageFormater.Xml,
                    new MessageQueueImp());
                Container.BindDirect(messagingUtilities, "OeuInstallQueue");
            }

            // Each remaining interface is bound only when it is not already bound. Several
            // implementations resolve their own dependencies from the container in their
            // constructors, so those dependencies must be bound by the time the implementation is
            // first fetched.
            if (Container.IsNotBound<ISignatureVerify>())
            {
                Container.Bind<ISignatureVerify, SignatureVerify>();
            }

            if (Container.IsNotBound<IKeySecretHelper>())
            {
                Container.Bind<IKeySecretHelper, KeySecretHelper>();
            }

            if (Container.IsNotBound<IPackageApi>())
            {
                Container.Bind<IPackageApi, PackageApi>();
            }

            if (Container.IsNotBound<IPackageServices>())
            {
                Container.Bind<IPackageServices, PackageServices>();
            }

            if (Container.IsNotBound<IRsaPublicKeyHelper>())
            {
                Container.Bind<IRsaPublicKeyHelper, RsaPublicKeyHelper>();
            }

            if (Container.IsNotBound<IWinTrust>())
            {
                Container.Bind<IWinTrust, WinTrust>();
            }

            if (Container.IsNotBound<IAuthenticodeHelper>())
            {
                Container.Bind<IAuthenticodeHelper, AuthenticodeHelper>();
            }

            if (Container.IsNotBound<ICabFileHelper>())
            {
                Container.Bind<ICabFileHelper, CabFileHelper>();
            }

            if (Container.IsNotBound<IHashHelper>())
            {
                Container.Bind<IHashHelper, HashHelper>();
            }

            if (Container.IsNotBound<IEzUpdateHandler>())
            {
                Container.Bind<IEzUpdateHandler, EzUpdateHandler>();
            }

            if (Container.IsNotBound<IInstallerService>())
            {
                // Bound as a singleton, so BravaTo and every other caller get the same installer
                // service instance.
                Container.Bind<IInstallerService, InstallerService>(IocBindingType.Singleton);
            }

            if (Container.IsNotBound<IFileInfo>())
            {
                Container.Bind<IFileInfo, FileInfoImp>();
            }

            if (Container.IsNotBound<ITimeHelper>())
            {
                Container.Bind<ITimeHelper, TimeHelper>();
            }

            if (Container.IsNotBound<IAutoUpdateCalculateHelper>())
            {
                Container.Bind<IAutoUpdateCalculateHelper, AutoUpdateCalculateHelper>();
            }

            if (Container.IsNotBound<ITrayAppMessage>())
            {
                Container.Bind<ITrayAppMessage, TrayAppMessage>();
            }

            if (Container.IsNotBound<IEzUpdateConfigRead>())
            {
                Container.Bind<IEzUpdateConfigRead, EzUpdateConfigRead>();
            }

            if (Container.IsNotBound<IEzUpdateConfigWrite>())
            {
                Container.Bind<IEzUpdateConfigWrite, EzUpdateConfigWrite>();
            }

            // The lookup name is "OeuOutgoingQueue", but the queue it opens is "CalraNix",
            // with the text formatter.
            if (Container.IsNotBoundByName<IMessagingUtilities>("OeuOutgoingQueue"))
            {
                IMessagingUtilities messagingUtilities = new MessagingUtilities(
                    "CalraNix",
                    MessageFormater.Text,
                    new MessageQueueImp());
                Container.BindDirect(messagingUtilities, "OeuOutgoingQueue");
            }
        }
    }
}
