/*
 * Posts a telemetry record as JSON to the logger API and reports whether it was accepted.
 * SendSystemTelemetry wraps SendTelemetry so that any exception is logged and turned into false.
 * SendTelemetry picks the target index, builds a REST client for the logger URL and sends the
 * record with its routing and key headers.
 */
using CalraNix.Common.Helper;
using CalraNix.Common.Interfaces;
using CalraNix.Common.Models.Utility;
using Common.Utilities.IocClasses;
using Common.Utilities.Ioc;
using Common.Utilities.Logging;
using Newtonsoft.Json;
using RestSharp;
using System;
using System.Linq;
using System.Net;

namespace CalraNix.Common.Implementations.Telemetry
{
    internal class Telemetry : ITelemetry
    {
        /// <summary>
        /// This method sends telemetry data to api.
        /// </summary>
        /// <param name="elkData">The elk model that needs to be logged.</param>
        /// <returns>The boolean result.<see langword="true"/> if telemetry is sent successfully; otherwise <see langword="false"/></returns>
        public bool SendSystemTelemetry(ModelElkData elkData)
        {
            ILogger logger;
            var result = false;
            logger = Container.Get<ILogger>();

            try
            {
                logger.Log("sending telemetry to elk started");
                result = SendTelemetry(elkData);
            }
            catch (Exception e)
            {
                logger.Log("send telemetry into elk:  error  - " + e.Message, LoggingLevel.Error);
                result = false;
            }

            return result;
        }

        private IConstructorParameters getUrlParameter(string url)
        {
            var p = new ConstructorArguments();
            p.Parameters.Add("baseUrl", url);
            return p;
        }

        private bool SendTelemetry(ModelElkData elkData)
        {
            string index = $"{CalraNix.Common.Constants.AgentConstants.TelemetryId}";
            // The index defaults to AgentConstants.TelemetryId. An entry labelled exactly Index
            // (case-sensitive) overrides it with its value; if there are several, the first one
            // wins. Any has already guaranteed a match, so indexValue cannot be -1 here.
            if (elkData.additional_attributes.what.Any(p => p.label == "Index"))
            {
                var indexValue = elkData.additional_attributes.what.IndexOf(elkData.additional_attributes.what.Where(p => p.label == "Index").FirstOrDefault());
                if (indexValue >= 0)
                {
                    index = elkData.additional_attributes.what[indexValue].value;
                }
            }
            var jsonData = JsonConvert.SerializeObject(elkData);
            // A new client is resolved on each send, with baseUrl passed as a constructor argument
            // so that it points at LoggerApiUrl.
            var service = Container.Get<IRestClient>(this.getUrlParameter(PropertyHelper.LoggerApiUrl()));
            var request = new RestRequest(Method.POST);

            request.AddHeader("Peer-ServicePoint-PrivateDynIPPool", "-108767728");
            request.AddHeader("Content-Length", jsonData.Length.ToString());
            request.AddHeader("Expect", "100-continue");
            request.AddHeader("Connection", "Keep-Alive");
            request.AddHeader("Host", "elk.example:8011");
            request.AddHeader("Option-IndexName", index);
            request.AddHeader("<header-name>", "<header-value>");
            request.AddHeader("<header-name>", "<header-value>");
            // adding unique delivery key for de-duplication
            request.AddHeader("Option-UniqueDeliveryKey", $"{CalraNix.Common.Constants.AgentConstants.TelemetryId}{Guid.NewGuid()}");
            // The key is chosen from the client's base URL, so the token environment follows the
            // URL the record is actually sent to.
            request.AddHeader("<api-key-header>", PropertyHelper.LoggerApiKey(service.BaseUrl?.ToString()));

            request.AddParameter("application/json", jsonData, ParameterType.RequestBody);
            var agentLogger = service.Execute(request);
            // Only 201 Created counts as success; any other status, including 200, returns false.
            return agentLogger.StatusCode == HttpStatusCode.Created;
        }
    }
}
