/*
 * Adds this assembly's container bindings, then reads the assembly's configuration attribute and
 * records it as a build flag under the assembly's simple name. Load runs BuildDependencies first.
 * Each binding is added only when its interface is still unbound, so repeated Load calls keep
 * existing bindings.
 */
using Common.Data.Security;
using Common.Data.Security.JWT;
using Common.Data.Utilities;
using Common.Utilities;
using Common.Utilities.CommonInterfaces;
using Common.Utilities.Ioc;
using Common.Utilities.IocClasses;
using Common.Utilities.Settings;

using System;
using System.Reflection;


namespace Common.Data
{
    static class DependencyGraph
    {
        public static void Load()
        {
            BuildDependencies();

            string dllName = new AssemblyName(Assembly.GetExecutingAssembly().FullName).Name;

            var ca = (AssemblyConfigurationAttribute)Attribute.GetCustomAttribute(
                Assembly.GetExecutingAssembly(),
                typeof(AssemblyConfigurationAttribute),
                inherit: false);

            string config = ca.Configuration;

            if (!Enum.TryParse(config, out BuildFlags flags))
            {
                // A configuration name that Enum.TryParse cannot match to a BuildFlags member is
                // recorded as Alpha rather than failing.
                flags = BuildFlags.Alpha;
            }

            var x = Container.Get<IBuildFlagTracker>();

            x.RegisterBuildFlag(dllName, flags);
        }

        private static void BuildDependencies()
        {
            // Transient bindings give each Get call its own instance, unlike the singleton vault
            // below.
            if (Container.IsNotBound<ISimpleSqlite>()) Container.Bind<ISimpleSqlite, SimpleSqlite>(IocBindingType.Transient);
            // One vault per process, so a refresh after a new token set is seen by every holder.
            if (Container.IsNotBound<ITokenVault>()) Container.Bind<ITokenVault, TokenVault>(IocBindingType.Singleton);
            if (Container.IsNotBound<IPlatformToken>()) Container.Bind<IPlatformToken, PlatformToken>(IocBindingType.Transient);
            if (Container.IsNotBound<IAppTokenGenerator>()) Container.Bind<IAppTokenGenerator, AppTokenGenerator>(IocBindingType.Transient);
        }
    }
}
