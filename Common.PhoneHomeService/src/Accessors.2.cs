using System.Linq;

using Common.PhoneHomeService.BusinessLogic.Implementations;
using Common.PhoneHomeService.BusinessLogic.Implementations.Entity;
using Common.PhoneHomeService.BusinessLogic.Interfaces;
using Common.PhoneHomeService.BusinessLogic.Interfaces.Entity;
using Common.PhoneHomeService.Helpers;

namespace Common.PhoneHomeService
{
    /// <summary>
    /// Process-wide settings. The static constructor fills the converters and the logger, but
    /// DatabaseConnection stays null until a caller assigns it.
    /// </summary>
    public static class Accessors
    {
        // Accessors 'objects' defined here are used when manually calling from a .NET app
        public static string DatabaseConnection { get; set; }
        /// <summary>
        /// The public setters let a caller swap in another converter or logger after the defaults
        /// are built.
        /// </summary>
        public static IEntityToModelConverters EntityToModelConverters { get; set; }
        public static IServiceLogger ServiceLogger { get; set; }

        // Constructor to make sure that the Accessors are setup when the project starts
        static Accessors()
        {
            {
                //Model Converters
                EntityToModelConverters = new EntityToModelConverters();
                // Logger
                ServiceLogger = new ServiceLogger();
            }
        }
    }
}
