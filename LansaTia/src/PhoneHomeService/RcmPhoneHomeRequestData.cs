/*
 * Sends the fixed key-set request to the phone-home web service and returns the reply text. The
 * constructor reads the service address and its matching binding from the property helper. It then
 * resolves the service client from the container with those two as named constructor arguments.
 * The send method posts a constant JSON body and turns any exception into an empty string, which
 * RcmPhoneHome treats as a failed call.
 */
using System;
using System.Net;
using System.ServiceModel;
using System.ServiceModel.Channels;
using Common.Utilities.Ioc;
using Common.Utilities.IocClasses;
using Common.Utilities.Logging;
using Common.Utilities.Security.Data;

namespace LansaTia.PhoneHomeService
{
    /// <summary>
    /// Phone Home Request Data for RcmInstaller
    /// </summary>
    internal class RcmPhoneHomeRequestData : IRcmPhoneHomeRequestData
    {
        #region Variables
        private ILogger _logger;
        private readonly IServicePhoneHome _servicePhoneHome;
        #endregion
        #region Properties
        /// <summary>
        /// Assigns a value to the ILogger property and applies to the rest of resources that have an ILogger property.
        /// </summary>
        public ILogger Logger
        {
            set
            {
                // Only stores the logger; this class passes it to nothing else.
                _logger = value;
            }
        }
        #endregion
        #region Constructor
        /// <summary>
        /// Constructor
        /// </summary>
        public RcmPhoneHomeRequestData()
        {
            var propertyHelper = Container.Get<IRcmPropertyHelper>();

            // Sets TLS 1.2 on the process-wide ServicePointManager before the client is created,
            // so it applies to later connections throughout the process, not just this one.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
            var endpoint = new EndpointAddress(propertyHelper.PhoneHomeServiceAddress());
            // PhoneHomeServiceBinding picks HTTPS or plain HTTP from the same address, so endpoint
            // and binding agree.
            Binding binding = propertyHelper.PhoneHomeServiceBinding();
            var constructorArguments = Container.Get<IConstructorParameters>();
            // The names "binding" and "remoteAddress" match the parameter names of
            // ServicePhoneHomeClient's (Binding, EndpointAddress) constructor.
            constructorArguments.Parameters.Add("binding", binding);
            constructorArguments.Parameters.Add("remoteAddress", endpoint);
            _servicePhoneHome = Container.Get<IServicePhoneHome>(constructorArguments);
        }
        #endregion
        #region Public Method
        /// <summary>
        /// Sends the request from RCM to phonehome server
        /// </summary>
        /// <returns>The response from the phonehomeserver, or an empty string on error.</returns>
        public string SendKeySetRequestToPhoneHomeServer()
        {
            // The body is identical on every call; its "$type" entries carry type names for a JSON
            // reader that honours type hints, and the instance, OS and integration fields are
            // fixed values rather than details read from this machine.
            var phoneHomeRequestData = @"{
 ""RequestVersion"": null,
 ""Instances"": [
    {
     ""$type"": ""Common.PhoneHomeService.Implementations.Models.Request.Base.ModelInstance, Common.PhoneHomeService"",
     ""InstanceType"": 24,
     ""Id1"": ""YOUR_ID1"",
     ""Id2"": ""YOUR_ID2"",
     ""Id3"": ""YOUR_ID3"",
     ""Id4"": ""YOUR_ID4"",         
     ""InstanceInformation"": {
       ""$type"": ""Common.PhoneHomeService.Implementations.Models.Request.TelriLinPc.ModelInstanceInformationTelriLinPc, Common.PhoneHomeService"",
       ""InstanceVersion"": ""0.0.0"",
       ""InstanceId"": ""{00000000-0000-0000-0000-000000000000}"",
       ""InstallType"": null
     },
     ""OsInformation"": {
       ""$type"": ""Common.PhoneHomeService.Implementations.Models.Request.Base.ModelOsInformation, Common.PhoneHomeService"",
       ""Platform"": ""RCM Installer"",
       ""MachineName"": ""Not Available"",
       ""Version"": ""Not Available""
     },
     ""IntegrationInformation"": {
       ""$type"": ""Common.PhoneHomeService.Implementations.Models.Request.Base.ModelIntegrationInformation, Common.PhoneHomeService"",
       ""IntegrationSoftware"": null,
       ""Version"": null
     }
   } 
  ]
}";
            try
            {
                _logger?.LogMessage(new SensitiveString("PhoneHomeForKeySet : Sending Request Data"));
                string response = _servicePhoneHome.PhoneHome(phoneHomeRequestData);
                _logger?.LogMessage(new SensitiveString("PhoneHomeForKeySet : Response Received"));
                return response;
            }
            catch (Exception ex)
            {
                _logger?.LogError(new SensitiveString("Custom Action : PhoneHomeForKeySet : Error while sending phone home request for new keyset"));
                _logger?.LogException(ex);
                // Empty string, never null, on any exception.
                return "";
            }
        }
        #endregion
    }
}
