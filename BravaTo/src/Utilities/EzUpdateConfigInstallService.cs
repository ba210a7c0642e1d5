/*
 * Adds the service's named logger to the base configuration, assigning it after the base
 * constructor has set the registry store and time helper.
 */
namespace BravaTo.Utilities
{
    using Common.Utilities.Ioc;
    using Common.Utilities.Logging;

    internal abstract class EzUpdateConfigInstallService : EzUpdateConfig
    {
        protected EzUpdateConfigInstallService()
        {
            this.Logger = Container.Get<ILogger>("LoggerForOEUInstallService");
        }
    }
}
