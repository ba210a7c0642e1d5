/*
 * Shares process-wide settings through static settable properties, so every caller reads, and can
 * replace, the same instances.
 */
namespace Common.PhoneHomeService
{
    using BusinessLogic.Implementations.Entity;
    using BusinessLogic.Implementations;
    using BusinessLogic.Interfaces;
    using BusinessLogic.Interfaces.Entity;

    public static class Accessors
    {
        /// <summary>
        /// Stays null until a caller assigns it, because the static constructor gives it no
        /// default.
        /// </summary>
        private static string _databaseConnection;
        public static string DatabaseConnection 
        {
            get { return _databaseConnection; }
            set { _databaseConnection = value; } 
        }

        private static IEntityToModelConverters _entityToModelConverters;
        public static IEntityToModelConverters EntityToModelConverters 
        {
            get { return _entityToModelConverters; }
            set { _entityToModelConverters = value; }
        }

        private static IServiceLogger _serviceLogger;
        public static IServiceLogger ServiceLogger 
        { 
            get { return _serviceLogger; } 
            set { _serviceLogger = value; } 
        }

        /// <summary>
        /// Runs once before the class is first used, so the converter and logger hold default
        /// instances unless a caller later replaces them, including with null.
        /// </summary>
        static Accessors()
        {
            EntityToModelConverters = new EntityToModelConverters();
            ServiceLogger = new ServiceLogger();
        }
    }
}
