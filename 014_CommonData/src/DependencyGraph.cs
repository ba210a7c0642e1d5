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
                flags = BuildFlags.Alpha;
            }

            var x = Container.Get<IBuildFlagTracker>();

            x.RegisterBuildFlag(dllName, flags);
        }

        private static void BuildDependencies()
        {
            if (Container.IsNotBound<ISimpleSqlite>()) Container.Bind<ISimpleSqlite, SimpleSqlite>(IocBindingType.Transient);
        }
    }
}
