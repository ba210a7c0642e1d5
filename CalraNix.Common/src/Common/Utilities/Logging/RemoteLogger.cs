using System;
using System.Threading;
using CalraNix.Common.Interfaces;
using Common.Utilities.Ioc;
using Common.Utilities.Security.Data;
using Common.Utilities.Telemetry;

namespace Common.Utilities.Logging
{
    /// <summary>
    /// The updater's remote log: a message within CurrentLevel (errors, unless set otherwise) goes to
    /// the logger API through the updater's telemetry client, in the background, labelled with the
    /// program's name and version as GetName and GetVersion give them, its level and its text.
    /// </summary>
    internal abstract class RemoteLogger : ILogger
    {
        public LoggingLevel CurrentLevel { get; set; } = LoggingLevel.Error;

        internal abstract string GetName();

        internal abstract string GetVersion();

        public void Log(string message, LoggingLevel level = LoggingLevel.Message)
        {
            if (level <= CurrentLevel)
            {
                Send(message, level);
            }
        }

        public void Log(SensitiveString message, LoggingLevel level = LoggingLevel.Message)
        {
            Log(message?.ToString(), level);
        }

        public bool LogMessage(string message)
        {
            Log(message);
            return true;
        }

        public bool LogMessage(SensitiveString message)
        {
            return LogMessage(message?.ToString());
        }

        public bool LogError(string message)
        {
            Log(message, LoggingLevel.Error);
            return true;
        }

        public bool LogError(SensitiveString message)
        {
            return LogError(message?.ToString());
        }

        public bool LogException(Exception ex, bool critical = false)
        {
            Log(ex.ToString(), LoggingLevel.Error);
            return true;
        }

        private void Send(string message, LoggingLevel level)
        {
            var data = new ModelElkData();
            data.additional_attributes.what.Add(new ModelElkData.LogValue { label = "service", value = GetName() });
            data.additional_attributes.what.Add(new ModelElkData.LogValue { label = "version", value = GetVersion() });
            data.additional_attributes.what.Add(new ModelElkData.LogValue { label = "level", value = level.ToString() });
            data.additional_attributes.what.Add(new ModelElkData.LogValue { label = "message", value = message });
            ThreadPool.QueueUserWorkItem(_ =>
            {
                try
                {
                    Container.Get<ITelemetry>().SendSystemTelemetry(data);
                }
                catch (Exception)
                {
                    // The remote log is best effort: the local logs hold the message.
                }
            });
        }
    }
}
