/*
 * Sends phone home reports for installed applications to the phone home service and records when
 * each reported application last phoned home. Each application becomes a request instance whose
 * type number comes from the shared Accessor.InstanceTypes map. That map is loaded from the
 * updater database and refreshed from the service when a name is missing. The request goes out as
 * JSON through the service client. In each response entry the numeric type is mapped back to a
 * name, relative file URLs are widened to full addresses, and the matching installed application's
 * LastPhoneHome is stamped and saved.
 */
using Common.PhoneHomeService;
using Common.PhoneHomeService.Implementations.Models.Request.Base;
using Common.PhoneHomeService.Implementations.Models.Request.TelriLinPc;
using Common.PhoneHomeService.Implementations.Models.Request.Updater;
using Common.PhoneHomeService.Implementations.Models.Response;
using Common.PhoneHomeService.Interfaces.Models.Request.Base;
using Common.PhoneHomeService.Helpers;
using Common.Utilities.Ioc;
using Common.Utilities.Logging;
using Common.Utilities.PhoneHome.Models;
using CalraNix.Common.Helper;
using CalraNix.Common.Interfaces;
using CalraNix.Common.PhoneHomeService;
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Channels;
using Common.PhoneHomeService.Interfaces.Models.Response;
using CalraNix.Common.Models.Utility;
using PhoneHomeResponseStatus = Common.PhoneHomeService.Helpers.PhoneHomeResponseStatus;

namespace CalraNix.Common.Implementations.PhoneHomeSystems
{
    public partial class PhoneHomeSystemService : IPhoneHomeSystem, IDisposable
    {
        private IServicePhoneHome _servicePhoneHome;
        private readonly ILogger _logger =
            Container.Get<ILogger>();

        public PhoneHomeSystemService() : this(null)
        {
        }

        /// <summary>
        /// A null client, as from the parameterless constructor, is replaced by a WCF client built
        /// from PropertyHelper's binding and address. A client passed in is used as it is.
        /// </summary>
        public PhoneHomeSystemService(IServicePhoneHome servicePhoneHome)
        {
            if (servicePhoneHome == null)
            {
                Binding basicHttpBinding = PropertyHelper.PhoneHomeServiceBinding();
                EndpointAddress endpointAddress = new EndpointAddress(PropertyHelper.PhoneHomeServiceAddress());
                servicePhoneHome = new ServicePhoneHomeClient(basicHttpBinding, endpointAddress);
                _logger.Log("Using endpoint at: " + endpointAddress.Uri, LoggingLevel.Warning);
            }

            _servicePhoneHome = servicePhoneHome;
        }

        public ModelResponse SendPhoneHomeToEndPoint(List<ModelPhoneHomeData> installedApplications)
        {
            // The type map must be loaded before CreateInstance runs, because GetInstanceType
            // reads it with ContainsKey.
            if (Accessor.InstanceTypes == null || !Accessor.InstanceTypes.Any())
            {
                Accessor.InstanceTypes = Accessor.UpdaterDatabase.LoadInstanceTypes();
            }

            ModelRequest request = new ModelRequest();

            foreach (ModelPhoneHomeData installedApplication in installedApplications)
            {
                // Applications whose name maps to no instance type get null and are left out of
                // the request.
                IInstance instance = CreateInstance(installedApplication);
                if (instance != null)
                {
                    request.Instances.Add(instance);
                }
            }

            // With nothing to report, the service is not called and an empty ModelResponse comes
            // back.
            if (request.Instances.Count == 0)
            {
                _logger.Log("No instances to phone home", LoggingLevel.Warning);
                return new ModelResponse();
            }

            string requestAsJson = request.GetJsonString();

            _logger.LogMessage("Phone Home Sent");
            _logger.LogMessage(requestAsJson);

            string responseAsString = _servicePhoneHome.PhoneHome(requestAsJson);
            ModelResponse response = responseAsString.JsonStringToObject<ModelResponse>();
            
            _logger.LogMessage("Phone Home Received");
            _logger.LogMessage(responseAsString);

            if (response.Responses == null || response.Responses.Count == 0)
            {
                _logger.Log("No responses received", LoggingLevel.Message);
                return response;
            }

            foreach (IResponseData data in response.Responses)
            {
                // Reverse lookup from type number to name: with a map entry of Updater to 3, a
                // response type of 3 becomes Updater. A number with no entry yields the default
                // pair, whose key is null. This step must come before the installed application
                // lookup below, which searches by name.
                data.InstanceType = Accessor.InstanceTypes.FirstOrDefault(x => x.Value == Convert.ToInt32(data.InstanceType)).Key;

                if (!string.IsNullOrWhiteSpace(data.FileUrl) &&
                    (data.ResponseStatus == PhoneHomeResponseStatus.UpdateAvailable ||
                     data.ResponseStatus == PhoneHomeResponseStatus.UpdateRequired))
                {
                    data.FileUrl = data.FileUrl.Contains("http") ?
                        data.FileUrl :
                        PropertyHelper.PhoneHomeServiceFileLocation() + @"\" + data.FileUrl;
                }

                ModelInstalledApplication installedApplication = Accessor.InstalledApplications.GetInstalledApplicationData(
                    data.InstanceType, 
                    data.Id1,
                    data.Id2,
                    data.Id3,
                    data.Id4);

                // Responses with no matching installed application are skipped without error.
                if (installedApplication != null)
                {
                    installedApplication.LastPhoneHome = DateTime.Now;
                    Accessor.UpdaterDatabase.UpdateInstalledApplication(installedApplication);
                }
            }

            return response;
        }

        private IInstance CreateInstance(ModelPhoneHomeData modelPhoneHomeData)
        {
            IIntegrationInformation integrationInformation = new ModelIntegrationInformation();
            // A value of -1 means the name is unknown even after the map was refreshed from the
            // service.
            int productType = GetInstanceType(modelPhoneHomeData.WhatsPhoningHome);

            if (productType == -1)
            {
                return null;
            }

            IInstanceInformation instanceInformation;
            // The PC check comes first, so a name containing both TelriLin PC and Updater is
            // reported as a PC instance.
            if (modelPhoneHomeData.WhatsPhoningHome.Contains("TelriLin PC") ||
                modelPhoneHomeData.WhatsPhoningHome.Contains("TelriLinPC"))
            {
                _logger.Log("Instance is an TelriLin Pc: " + modelPhoneHomeData.WhatsPhoningHome, LoggingLevel.Warning);
                instanceInformation = new ModelInstanceInformationTelriLinPc
                {
                    InstanceId = modelPhoneHomeData.Guid,
                    InstanceVersion = modelPhoneHomeData.ProductVersion,
                    InstallType = modelPhoneHomeData.InstallType,
                    LastSecureTransaction = modelPhoneHomeData.LastSecureTranDts,
                    LastOiTransaction = modelPhoneHomeData.LastOiTranDts,
                    OiTransactionCount = modelPhoneHomeData.OiTranCount,
                    SecureTransactionCount = modelPhoneHomeData.SecureTranCount,
                    XWebConversionConstraints = modelPhoneHomeData.XWebConvConstraints
                };
            }
            else if (modelPhoneHomeData.WhatsPhoningHome.Contains("Updater"))
            {
                // For an updater, the install type must also be a known instance type. Its number
                // is sent as the credentials type, and an unknown one drops the application.
                int credentialsType = GetInstanceType(modelPhoneHomeData.InstallType);
                if (credentialsType == -1)
                {
                    return null;
                }

                _logger.Log("Instance is an Updater: " + modelPhoneHomeData.WhatsPhoningHome, LoggingLevel.Warning);
                instanceInformation = new ModelInstanceInformationUpdater
                {
                    InstanceTypeOfCredentials = credentialsType,
                    InstanceId = modelPhoneHomeData.Guid,
                    InstanceVersion = modelPhoneHomeData.ProductVersion
                };
            }
            else
            {
                instanceInformation = new ModelInstanceInformation
                {
                    InstanceId = modelPhoneHomeData.Guid,
                    InstanceVersion = modelPhoneHomeData.ProductVersion
                };
            }

            // The machine name is taken from the computer running this code, and the platform is
            // always Windows.
            IOsInformation osInformation = new ModelOsInformation
            {
                MachineName = Environment.MachineName,
                Platform = "Windows",
                Version = modelPhoneHomeData.OsVersion
            };

            return new ModelInstance
            {
                Id1 = modelPhoneHomeData.Id1,
                Id2 = modelPhoneHomeData.Id2,
                Id3 = modelPhoneHomeData.Id3,
                Id4 = modelPhoneHomeData.Id4,
                InstanceInformation = instanceInformation,
                IntegrationInformation = integrationInformation,
                OsInformation = osInformation,
                InstanceType = productType
            };
        }

        private int GetInstanceType(string whatsPhoningHome)
        {
            int type = -1;

            // A hit reads the cached map. A miss replaces the whole shared map with the service's
            // list, so each unknown name costs one service call.
            if (Accessor.InstanceTypes.ContainsKey(whatsPhoningHome))
            {
                type = Accessor.InstanceTypes[whatsPhoningHome];
            }
            else
            {
                Accessor.InstanceTypes = _servicePhoneHome.GetInstanceTypes();
                if (Accessor.InstanceTypes.ContainsKey(whatsPhoningHome))
                {
                    type = Accessor.InstanceTypes[whatsPhoningHome];
                    // The refreshed map is saved to the database only when it contains the name;
                    // otherwise the new map stays in memory.
                    Accessor.UpdaterDatabase.SaveInstanceTypes(Accessor.InstanceTypes);
                }
            }

            return type;
        }

        public void Dispose()
        {
            // Only the reference to the client is released.
            _servicePhoneHome = null;
            GC.SuppressFinalize(this);
        }
    }
}
