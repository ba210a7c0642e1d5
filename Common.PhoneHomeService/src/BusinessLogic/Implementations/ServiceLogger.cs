/*
 * Implements IServiceLogger with methods for debug, audit, info, warn, error and fatal messages.
 * Each method body is empty, so every call returns without recording anything. Both constructors
 * set the same declaring type.
 */
using Common.PhoneHomeService.BusinessLogic.Interfaces;
using System;
using System.Reflection;

namespace Common.PhoneHomeService.BusinessLogic.Implementations
{
    class ServiceLogger : IServiceLogger
    {
        private readonly Type declaringType;

        public ServiceLogger()
        {
            // Inside a constructor, GetCurrentMethod returns that constructor, so declaringType
            // becomes ServiceLogger itself.
            this.declaringType = MethodBase.GetCurrentMethod().DeclaringType;
        }
        public ServiceLogger(object logger)
        {
            this.declaringType = MethodBase.GetCurrentMethod().DeclaringType;
        }

        public void Debug(object message)
        {
        }

        public void Audit(string message)
        {
        }

        public void Info(object message)
        {
        }

        public void Warn(object message)
        {
        }

        public void Error(object message)
        {
        }

        public void Fatal(object message)
        {
        }
    }
}
