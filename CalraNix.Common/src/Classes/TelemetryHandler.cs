/*
 * Sends telemetry records without blocking the caller: SendTelemetryRequest starts a background
 * STA thread that runs GenerateSendTelemetryRequest, which serializes the record to JSON, encrypts
 * it, wraps it in a telemetry reporting-in message and passes it to the messaging utility resolved
 * in the constructor. Errors are logged and never reach the caller.
 */
using System;
using System.Threading;
using Common.Utilities.Ioc;
using Common.Utilities.IocClasses;
using Common.Utilities.Logging;
using Newtonsoft.Json;
using CalraNix.Common.Models.Utility;
using Common.Utilities.PhoneHome;
using Common.Utilities.PhoneHome.Models;
using Common.Utilities.Utilities;

namespace Common.Utilities.Telemetry
{
    public interface ITelemetryHandler : IDisposable
    {
        void SendTelemetryRequest(ModelElkData telemetryData);
        void GenerateSendTelemetryRequest(ModelElkData telemetryData);
    }

    public class TelemetryHandler : ITelemetryHandler
    {
        private readonly ILogger _logger;
        private IMessagingUtilities _messagingUtilities;
        
        public TelemetryHandler()
        {
            _logger = Container.Get<ILogger>();
            // The container resolves IMessagingUtilities with these named arguments: JSON
            // formatting and a non-persistent connection.
            var constructorParameters = new ConstructorArguments();
            constructorParameters.Parameters.Add("hubHost", "hubHost");
            constructorParameters.Parameters.Add("messageFormater", MessageFormater.JSON);
            constructorParameters.Parameters.Add("persistent", false);
            _messagingUtilities = Container.Get<IMessagingUtilities>(constructorParameters);
        }

        public void SendTelemetryRequest(ModelElkData telemetryData)
        {
            // Being a background thread, it won't keep the process alive, and the caller gets no
            // result or exception back.
            var thread = new Thread(() => GenerateSendTelemetryRequest(telemetryData))
            {
                IsBackground = true
            };
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
        }

        //We allow this to be virtual so that we can handle it from unit tests
        public virtual void GenerateSendTelemetryRequest(ModelElkData telemetryData)
        {
            try
            {
                string encryptedData;
                using (var encryption = new EncryptionUtilities())
                {
                    // The serialized JSON, not the model, is encrypted; the extra output value is
                    // discarded.
                    encryptedData = encryption.EncryptStringAes256(JsonConvert.SerializeObject(telemetryData), @"", out _);
                }
                var messagePhoneHomeIn = new ModelMessageReportingIn
                {
                    ReportingInType = ReportingInType.TelemetryAuthRequest,
                    Payload = encryptedData
                };
                // The message type tells the receiver that the payload is encrypted telemetry.
                _messagingUtilities.SendMessage(messagePhoneHomeIn);
                _logger.Log(@"Telemetry request queued", LoggingLevel.DebugDetail);
            }
            catch (Exception e)
            {
                // Only the message text is logged, and the exception is swallowed.
                _logger.Log(e.Message, LoggingLevel.Error);
            }
        }

        public void Dispose()
        {
            // Once this is null, any later send throws inside the try and is only logged.
            _messagingUtilities = null;
            GC.SuppressFinalize(this);
        }
    }
}
