/*
 * Posts a telemetry record as JSON to the logger API through one REST client created per instance.
 * Before sending, ApiRequest tags the record with a fresh request id, adds it to the record and
 * also sends it as X-Request-Id. It takes the Referer header from the record's service entry. Any
 * exception while sending is logged and turned into false.
 */
using System;
using System.Linq;
using Common.Utilities.IocClasses;
using Common.Utilities.Ioc;
using Common.Utilities.Logging;
using Common.Utilities.Security;
using Common.Utilities.Telemetry;
using Newtonsoft.Json;
using CalraNix.Common.Helper;
using RestSharp;

namespace CalraNix.Common.Implementations.Telemetry
{
    internal class Telemetry:Interfaces.ITelemetry

    
    {
        private readonly ILogger _logger;
        private readonly IRestClient _restClient;
        public Telemetry()
        {
            _logger = Container.Get<ILogger>("CalraNix_Telemetry");
            // The client and its base URL are fixed when the object is built, so a later change to
            // the logger URL setting applies only to new instances.
            _restClient = Container.Get<IRestClient>(GetConstructorParameters(PropertyHelper.LoggerApiUrl()));

        }
        public bool SendSystemTelemetry(ModelElkData elkData)
        {
            const string logFunctionName = "UpdaterService::SendSystemTelemetry";
            try
            {
                _logger.Log(logFunctionName, LoggingLevel.Debug);
                return ApiRequest(elkData);
            }
            catch (Exception ex)
            {
                _logger.Log(logFunctionName + ex.Message, LoggingLevel.Error);
                return false;
            }
        }


        private IConstructorParameters GetConstructorParameters(string url)
        {
            var parameters = new ConstructorArguments();
            parameters.Parameters.Add("baseUrl", url);
            return parameters;
        }
        private bool ApiRequest(ModelElkData data)
        {
            
            string value;
            const string id = "Id";
            
            // When no entry is labelled service, FirstOrDefault gives null and IndexOf gives -1,
            // so Referer falls back to the text Id.
            var index = data.additional_attributes.what.IndexOf(data.additional_attributes.what.Where(p => p.label == "service").FirstOrDefault());
            if (index >= 0)
            {
              value =  data.additional_attributes.what[index].value;
            }
            else
            {
                 value = id;
            }

            // The id is Id followed by a new GUID. The same string becomes the added entry's value
            // and the X-Request-Id header.
            var guid = "Id" + Guid.NewGuid();
            _logger.Log(id + guid, LoggingLevel.Debug);
            // The entry is added to the caller's own record, so sending the same record twice
            // leaves two Id entries in it.
            data.additional_attributes.what.Add(new ModelElkData.LogValue(){label = id, value = guid});
            
            var elkDataString = JsonConvert.SerializeObject(data);
            var request = new RestRequest(Method.POST);
            request.AddHeader("accept", "application/json");
            request.AddHeader("Content-Length", elkDataString.Length.ToString());
            request.AddHeader("Content-Type", "application/json");
            request.AddHeader("Origin", "swagger");
            request.AddHeader("Referer", value);
            request.AddHeader("X-Request-Id", guid);
            request.AddHeader("Cache-Control", "no-cache");
            request.AddHeader("X-API-KEY", PropertyHelper.LoggerApiKey(_restClient.BaseUrl?.ToString()));
            request.AddParameter("application/json", elkDataString, ParameterType.RequestBody);
            // Success means the service answered 201 Created.
            return _restClient.Execute(request).StatusCode == System.Net.HttpStatusCode.Created;
        }
    }
}
