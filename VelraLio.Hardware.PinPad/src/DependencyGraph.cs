/*
 * Registers the PinPad library's interface-to-implementation bindings in the shared IoC container,
 * adding most services only when the container reports them unbound. Implementations registered
 * earlier, such as by the host, are therefore kept. It then records this assembly's build
 * configuration with the build flag tracker. Load must run BuildDependencies first, because the
 * flag step resolves IBuildFlagTracker from the container.
 */
using System.Reflection;
using VelraLio.Hardware.PinPad.Interfaces;

namespace VelraLio.Hardware.PinPad
{
    using Common.Data.Utilities.CaKeyFileHelper;
    using Common.Utilities;
    using Common.Utilities.CommonImplementations;
    using Common.Utilities.CommonInterfaces;
    using Common.Utilities.Ioc;
    using Common.Utilities.IocClasses;
    using Common.Utilities.Logging;
    using Common.Utilities.Settings;
    using Common.Utilities.Utilities;
    using System;
    using System.Reflection;
    using VelraLio.Hardware.PinPad.Classes;
    using VelraLio.Hardware.PinPad.Devices.Serial.Ingenico;
    using VelraLio.Hardware.PinPad.Helper;
    using VelraLio.Hardware.PinPad.Interfaces;
    using VelraLio.Hardware.PinPad.UI.Interfaces;
    using VelraLio.Hardware.PinPad.UI.InterfaceImplementations;

    internal static class DependencyGraph
    {
        public static void Load()
        {
            BuildDependencies();

            #region Build Flags
            // The assembly's simple name is the key under which the build flags are registered.
            var assembly = Assembly.GetExecutingAssembly().GetName().Name;
            // The assembly must carry an AssemblyConfiguration attribute, since its Configuration
            // value is read on the next line without a null check.
            var configuration = (AssemblyConfigurationAttribute)Attribute.GetCustomAttribute(Assembly.GetExecutingAssembly(), typeof(AssemblyConfigurationAttribute), false);
            // The TryParse result is ignored, so a configuration string that names no BuildFlags
            // member leaves buildFlags at its default zero value.
            Enum.TryParse(configuration.Configuration, out BuildFlags buildFlags);
            Container.Get<IBuildFlagTracker>().RegisterBuildFlag(assembly, buildFlags);
            #endregion
        }

        private static void BuildDependencies()
        {
            // Bind BuildFlagTracker
            if (!Container.IsBound<IBuildFlagTracker>())
            {
                // Singleton, so the tracker Load resolves is the same instance every other
                // resolution of IBuildFlagTracker receives.
                Container.Bind<IBuildFlagTracker, BuildFlagTracker>(IocBindingType.Singleton);
            };

            // Bind dependency: ISerialPort
            if (!Container.IsBound<ISerialPort>())
            {
                Container.Bind<ISerialPort, SerialPortExtension>();
            }

            // Bind dependency: BluetoothUtilities
            if (!Container.IsBound<IBluetoothUtilities>())
            {
                // Singleton, so all consumers share one Bluetooth utilities instance.
                Container.Bind<IBluetoothUtilities, BluetoothUtilities>(IocBindingType.Singleton);
            }

            // Bind dependency: IngenicoUtilities
            if (!Container.IsBound<IngenicoUtilities>())
            {
                Container.Bind<IIngenicoUtilities, IngenicoUtilities>(IocBindingType.Singleton);
            }

            // Bind dependency: UiFactory
            if (!Container.IsBound<IUiFactory>())
            {
                Container.Bind<IUiFactory, UiFactory>();
            }

            // Bind dependency: CaKeyUpdator
            if (!Container.IsBound<ICaKeyUpdator>())
            {
                Container.Bind<ICaKeyUpdator, CaKeyUpdator>();
            }

            // Bind dependency: ICaKeyFile
            if (!Container.IsBound<ICaKeyFile>())
            {
                Container.Bind<ICaKeyFile, CaKeyFile>();
            }

            // Bind dependency: IProcessor
            if (!Container.IsBound<IProcessor>())
            {
                // Code that asks for IProcessor receives EgwProcessor unless another processor was
                // bound first.
                Container.Bind<IProcessor, EgwProcessor>();
            }

            // Bind dependency: IManagementObjectSearcher
            if (!Container.IsBound<IManagementObjectSearcher>())
            {
                Container.Bind<IManagementObjectSearcher, ManagementObjectSearcherImp>();
            }

            // Bind dependency: IRegistrySettingsWithSubKeys
            if (!Container.IsBound<IRegistrySettingsWithSubKeys>())
            {
                Container.Bind<IRegistrySettingsWithSubKeys, RegistrySettingsWithSubKeys>();
            }

            // Bind dependency: GenericLogger
            if (!Container.IsBoundByName<GenericLogger>("PinPad"))
            {
                // Bound under the name "PinPad", matching the name checked above, so loggers
                // registered under other names coexist with this one.
                Container.Bind<GenericLogger, PinPadDeviceLogger>("PinPad");
            }
        }
    }
}
