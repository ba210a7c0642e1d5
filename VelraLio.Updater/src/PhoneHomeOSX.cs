/*
 * Sends phone-home records to a WCF phone-home service as one JSON request. Each
 * ModelPhoneHomeData becomes a ModelInstance with ID, app and OS details. The service's
 * instance-type table is loaded first, so the reply's numeric type can be turned back into its
 * name. The caller can supply its own IServicePhoneHome, or pass only an address to get an HTTPS
 * client.
 */
using CalraNix.Common;
using CalraNix.Common.Interfaces;
using CalraNix.Common.Models.Utility;
using CalraNix.Common.PhoneHomeService;
using System;
using System.Collections.Generic;
using System.Linq;
using Common.PhoneHomeService;
using Common.PhoneHomeService.Implementations.Models.Response;
using Common.PhoneHomeService.Interfaces.Models.Request.Base;
using Common.PhoneHomeService.Interfaces.Models.Response;
using Common.PhoneHomeService.Implementations.Models.Request.TelriLinPc;
using System.ServiceModel;
using Common.PhoneHomeService.Implementations.Models.Request.Base;

namespace VelraLio.Updater
{
    public class PhoneHomeOSX
        : IPhoneHomeSystem, IDisposable
    {
        public PhoneHomeOSX(string serviceAddress)
            : this(null, serviceAddress)
        {
        }

        /// <summary>
        /// A null service builds a ServicePhoneHomeClient over BasicHttpsBinding, so the address
        /// needs an https scheme; when a service is given, the address is not used.
        /// </summary>
        public PhoneHomeOSX(IServicePhoneHome servicePhoneHome, string serviceAddress)
        {
            if (servicePhoneHome == null)
            {
                var binding = new BasicHttpsBinding();
                var address = new EndpointAddress(serviceAddress);
                servicePhoneHome = new ServicePhoneHomeClient(binding, address);
            }

            _service = servicePhoneHome;
        }

        /// <summary>
        /// Never returns null; an unset or null value reads as an empty string.
        /// </summary>
        public string ClientIp
        {
            get { return _clientIp ?? string.Empty; }
            set { _clientIp = value; }
        }

        /// <summary>
        /// Loads the instance-type table into the shared Accessor first. It skips the call and
        /// returns an empty response when no instance was built. Only the first reply entry has its
        /// InstanceType mapped from number to key: a value of 3 becomes the key whose value is 3,
        /// or the default when none matches.
        /// </summary>
        public ModelResponse SendPhoneHomeToEndPoint(List<ModelPhoneHomeData> installedApplications)
        {
            Accessor.InstanceTypes = _service.GetInstanceTypes();

            var request = new ModelRequest();

            foreach (var data in installedApplications)
            {
                IInstance instance = BuildRequestInstance(data);
                if (instance != null)
                {
                    request.Instances.Add(instance);
                }
            }

            if(request.Instances.Count == 0)
            {
                return new ModelResponse();
            }

            request.ClientIp = ClientIp;
            request.GetJsonString();
            ModelResponse response = _service.PhoneHome(
                request.GetJsonString()
            ).JsonStringToObject<ModelResponse>();

            if (response.Responses == null || response.Responses.Count == 0)
                return response;

            IResponseData repData = response.Responses[0];

            repData.InstanceType = Accessor.InstanceTypes.FirstOrDefault(x => x.Value == Convert.ToInt32(repData.InstanceType)).Key;

            return response;
        }

        private IInstance BuildRequestInstance(ModelPhoneHomeData data)
        {
            // Switch on Installer Type
            IInstanceInformation instanceInformation;
            IIntegrationInformation integrationInformation = new ModelIntegrationInformation();

            // WhatsPhoningHome values 1 to 7 get the extended record with transaction counts and
            // dates; any other value gets only ID and version. A non-numeric value throws from
            // Convert.
            if (Convert.ToInt32(data.WhatsPhoningHome) >= 1 && Convert.ToInt32(data.WhatsPhoningHome) <= 7)
            {
                instanceInformation = new ModelInstanceInformationTelriLinPc
                {
                    InstanceId = string.IsNullOrWhiteSpace(data.Guid) ? "" : data.Guid,
                    InstanceVersion = data.ProductVersion,
                    InstallType = data.InstallType,
                    LastSecureTransaction = data.LastSecureTranDts,
                    LastOiTransaction = data.LastOiTranDts, 
                    OiTransactionCount= data.OiTranCount,
                    SecureTransactionCount = data.SecureTranCount,
                    XWebConversionConstraints= data.XWebConvConstraints
                };
            }
            else
            {
                instanceInformation = new ModelInstanceInformation
                {
                    InstanceId = string.IsNullOrWhiteSpace(data.Guid) ? "" : data.Guid,
                    InstanceVersion = data.ProductVersion
                };
            }

            // The platform is always reported as MacOSX, whatever machine runs this.
            IOsInformation osInfo = new ModelOsInformation
            {
                MachineName = System.Environment.MachineName,
                Platform = System.PlatformID.MacOSX.ToString(),
                Version = data.OsVersion
            };

            // Blank Id2, Id3 and Guid values become empty strings, Id4 is always empty, and
            // InstanceType carries the raw number.
            return new ModelInstance
            {
                Id1 = data.Id1,
                Id2 = string.IsNullOrWhiteSpace(data.Id2) ? "" : data.Id2,
                Id3 = string.IsNullOrWhiteSpace(data.Id3) ? "" : data.Id3,
                Id4 = "",
                InstanceInformation = instanceInformation,
                IntegrationInformation = integrationInformation,
                OsInformation = osInfo,
                InstanceType = Convert.ToInt32(data.WhatsPhoningHome)
            };
        }

        /// <summary>
        /// Only drops the service reference, so this object cannot send after Dispose.
        /// </summary>
        public void Dispose()
        {
            _service = null;
            GC.SuppressFinalize(this);
        }
        private CalraNix.Common.PhoneHomeService.IServicePhoneHome _service;
        private string _clientIp;
    }
}
