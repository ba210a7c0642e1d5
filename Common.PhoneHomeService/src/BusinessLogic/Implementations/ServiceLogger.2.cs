/*
 * Sends log messages to log4net behind IServiceLogger. Each level method makes one Log call with
 * no exception, passing ServiceLogger's type as the stack boundary so log4net reports the caller's
 * location rather than this wrapper. Both constructors first load log4net settings from the
 * application configuration.
 */
using System;
using System.Reflection;

using log4net;
using log4net.Config;

using LoggerLevel = log4net.Core.Level;
using LoggerType = log4net.Core.ILogger;

using Common.PhoneHomeService.BusinessLogic.Interfaces;

namespace Common.PhoneHomeService.BusinessLogic.Implementations
{
    class ServiceLogger : IServiceLogger
    {
        private readonly LoggerType _logger;
        private readonly Type _declaringType;

        public ServiceLogger()
        {
            XmlConfigurator.Configure();
            _declaringType = MethodBase.GetCurrentMethod().DeclaringType;
            _logger = LogManager.GetLogger(_declaringType).Logger;
        }

        /// <summary>
        /// Uses the given logger instead of one from LogManager.
        /// </summary>
        public ServiceLogger(LoggerType logger)
        {
            XmlConfigurator.Configure();
            _declaringType = MethodBase.GetCurrentMethod().DeclaringType;
            _logger = logger;
        }

        public void Debug(object message)
        {
            _logger.Log(_declaringType, LoggerLevel.Debug, message, null);
        }

        public void Audit(string message)
        {
            // Custom AUDIT level at 50500 sits between log4net's Info (40000) and Warn (60000), so
            // a Warn threshold hides audits while an Info threshold shows them.
            _logger.Log(_declaringType, new LoggerLevel(50500,"AUDIT"), message, null);
        }

        public void Info(object message)
        {
            _logger.Log(_declaringType, LoggerLevel.Info, message, null);
        }

        public void Warn(object message)
        {
            _logger.Log(_declaringType, LoggerLevel.Warn, message, null);
        }

        public void Error(object message)
        {
            _logger.Log(_declaringType, LoggerLevel.Error, message, null);
        }

        public void Fatal(object message)
        {
            _logger.Log(_declaringType, LoggerLevel.Fatal, message, null);
        }
    }
}
