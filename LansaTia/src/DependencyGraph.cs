/*
 * Registers the LansaTia services in the shared container, then records this assembly's build flag
 * with the build flag tracker. Load binds the services first, and the tracker is then resolved
 * from the same container. Each binding is added only when its interface is not yet bound, so a
 * binding made earlier by other code is kept rather than replaced.
 */
using System;
using System.Reflection;
using Common.Utilities.CommonInterfaces;
using Common.Utilities.Ioc;
using Common.Utilities.IocClasses;
using Common.Utilities.Logging;
using Common.Utilities.Settings;
using LansaTia.MeetInCloud;
using LansaTia.PhoneHome;
using LansaTia.PhoneHomeService;

namespace LansaTia
{
    /// <summary>
    /// Binds the token-set refresh and version report classes (and what they get from the
    /// container), then registers the build flag.
    /// </summary>
    internal static class DependencyGraph
    {
        public static void Load()
        {
            BuildDependencies();
            var name = Assembly.GetExecutingAssembly().GetName().Name;
            BuildFlags buildFlag;
            // The configuration name from the assembly's AssemblyConfigurationAttribute is parsed
            // as a case-sensitive BuildFlags member name, and a name that matches no member falls
            // back to Alpha.
            if (!Enum.TryParse(((AssemblyConfigurationAttribute)Attribute.GetCustomAttribute(Assembly.GetExecutingAssembly(), typeof(AssemblyConfigurationAttribute), false)).Configuration, out buildFlag))
            {
                buildFlag = BuildFlags.Alpha;
            }
            Container.Get<IBuildFlagTracker>().RegisterBuildFlag(name, buildFlag);
        }

        private static void BuildDependencies()
        {
            if (Container.IsNotBound<IRcmTokenSetRetrieval>()) Container.Bind<IRcmTokenSetRetrieval, RcmTokenSetRetrieval>();
            if (Container.IsNotBound<IRcmPhoneHome>()) Container.Bind<IRcmPhoneHome, RcmPhoneHome>();
            if (Container.IsNotBound<IRcmPhoneHomeRequestData>()) Container.Bind<IRcmPhoneHomeRequestData, RcmPhoneHomeRequestData>();
            if (Container.IsNotBound<IRcmPropertyHelper>()) Container.Bind<IRcmPropertyHelper, RcmPropertyHelper>();
            if (Container.IsNotBound<IRcmZipFile>()) Container.Bind<IRcmZipFile, RcmZipFile>();
            if (Container.IsNotBound<IRcmUpdateKeySets>()) Container.Bind<IRcmUpdateKeySets, RcmUpdateKeySets>();
            if (Container.IsNotBound<IRcmPhoneHomeToOeu>()) Container.Bind<IRcmPhoneHomeToOeu, RcmPhoneHomeToOeu>();
            if (Container.IsNotBound<IMeetInCloudHelper>()) Container.Bind<IMeetInCloudHelper, MeetInCloudHelper>();
            // Built with the binding and address RcmPhoneHomeRequestData passes by name.
            if (Container.IsNotBound<IServicePhoneHome>()) Container.Bind<IServicePhoneHome, ServicePhoneHomeClient>();
            // The logger is a singleton bound under the name LoggerForRcm, and the check is by
            // that name, so an unnamed ILogger binding does not stop this one from being added.
            if (Container.IsNotBoundByName<ILogger>("LoggerForRcm")) Container.Bind<ILogger, RcmInstallerLogger>(IocBindingType.Singleton, "LoggerForRcm");
        }
    }
}
