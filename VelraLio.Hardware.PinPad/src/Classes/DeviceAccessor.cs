/*
 * Exposes one shared instance of each device helper through static properties, all created in the
 * static constructor from container registrations. The UI factory is resolved once and shared by
 * every helper. Constructor arguments are built in two stages: the processor is resolved with a
 * named logger, then passed with the key file helper to resolve the key updater.
 */
using VelraLio.Hardware.PinPad.Interfaces;
using VelraLio.Hardware.PinPad.UI.Interfaces;
using Common.Data.Utilities.CaKeyFileHelper;
using Common.Utilities.CommonInterfaces;
using Common.Utilities.Ioc;
using Common.Utilities.IocClasses;
using Common.Utilities.Logging;

namespace VelraLio.Hardware.PinPad.Classes
{
    /// <summary>
    /// Builds every setup helper once on first access; DeviceSetup receives a key updater whose
    /// processor is given the PinPad logger.
    /// </summary>
    internal static class DeviceAccessor
    {
        /// <summary>
        /// These setters are assembly-visible, so other code can replace an instance after the
        /// static constructor has run.
        /// </summary>
        internal static DeviceInteractions DeviceInteractions { get; set; }
        internal static DeviceLoadForms DeviceLoadForms { get; set; }
        internal static DeviceSetup DeviceSetup { get; set; }
        internal static DeviceSlideShowSetup DeviceSlideShowSetup { get; set; }
        internal static Classes.DeviceUpdate DeviceUpdate { get; set; }
        internal static DeviceUpdateSchedule DeviceUpdateSchedule { get; set; }

        static DeviceAccessor()
        {
            // Loads the dependency registrations before any Container.Get call.
            DependencyGraph.Load();

            var uiFactory = Container.Get <IUiFactory>();
            var uiParams = new ConstructorArguments();
            // The "log" argument selects the logger registered under the name "PinPad".
            uiParams.Parameters.Add("log", Container.Get <GenericLogger>("PinPad"));

            // These parameter names match the CaKeyUpdator constructor's parameters,
            // caKeyFileHelper and processor.
            var keyParams = new ConstructorArguments();
            keyParams.Parameters.Add("caKeyFileHelper", Container.Get <ICaKeyFile>());
            keyParams.Parameters.Add("processor", Container.Get <IProcessor>(uiParams));

            DeviceInteractions = new DeviceInteractions(uiFactory);
            DeviceLoadForms = new DeviceLoadForms(uiFactory);
            // Only DeviceSetup takes the key updater; the other helpers need just the UI factory.
            DeviceSetup = new DeviceSetup(uiFactory, Container.Get<ICaKeyUpdator>(keyParams));
            DeviceSlideShowSetup = new DeviceSlideShowSetup(uiFactory);
            DeviceUpdate = new Classes.DeviceUpdate(uiFactory);
            DeviceUpdateSchedule = new DeviceUpdateSchedule(uiFactory);
        }
    }
}
