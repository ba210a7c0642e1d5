/*
 * Reports installed applications to a remote phone-home service and records which of them got a
 * reply. SendPhoneHomeToEndPoint turns each ModelPhoneHomeData into an instance through
 * CreateInstance and sends the batch as JSON through the injected or WCF-built client. It then
 * maps each response's numeric type back to its name, completes relative file URLs and stamps
 * LastPhoneHome in the updater database. The shared Accessor.InstanceTypes table of names to
 * numbers serves both directions; it is loaded from the database when empty and refreshed from the
 * service by GetInstanceType when a name is missing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel.Channels;
using System.Web.Script.Serialization;
using Common.PhoneHomeService;
using Common.PhoneHomeService.Implementations.Models.Request.Base;
using Common.PhoneHomeService.Implementations.Models.Request.TelriLinPc;
using Common.PhoneHomeService.Implementations.Models.Request.Updater;
using Common.PhoneHomeService.Implementations.Models.Response;
using Common.PhoneHomeService.Interfaces.Models.Request.Base;
using Common.PhoneHomeService.Interfaces.Models.Response;
using Common.Utilities.Ioc;
using Common.Utilities.Logging;
using Common.Utilities.PhoneHome.Models;
using CalraNix.Common.Accessors;
using CalraNix.Common.Helper;
using CalraNix.Common.Interfaces;
using CalraNix.Common.Models.Utility;
using CalraNix.Common.PhoneHomeService;

namespace CalraNix.Common.Implementations.PhoneHomeSystems
{
    public class PhoneHomeSystemService : IPhoneHomeSystem, IDisposable
    {
        //Below is my Client that will do that talking
        private IServicePhoneHome cl;
        private readonly ILogger _logger;

        public PhoneHomeSystemService() : this(null)
        {
            
        }
        /// <summary>
        /// With no client passed, a ServicePhoneHomeClient is built from the binding and address in
        /// PropertyHelper; passing one in lets a caller supply another implementation.
        /// </summary>
        public PhoneHomeSystemService(IServicePhoneHome servicePhoneHome)
        {
            _logger = Container.Get<ILogger>("CalraNixLogger");

            if (servicePhoneHome == null)
            {
                var binding = PropertyHelper.PhoneHomeServiceBinding();
                var endpointAddress = new System.ServiceModel.EndpointAddress(PropertyHelper.PhoneHomeServiceAddress());
                servicePhoneHome = new ServicePhoneHomeClient(binding, endpointAddress);
                _logger.Log("Phone Home To: " + endpointAddress.Uri, LoggingLevel.Message);
            }

            cl = servicePhoneHome;
        }

        //Phone Home To Endpoint
        public ModelResponse SendPhoneHomeToEndPoint(List<ModelPhoneHomeData> installedApplications)
        {
            // CreateInstance and the response mapping both read the type table, so a null or empty
            // table is loaded from the database before either runs.
            if (Accessor.InstanceTypes == null || !Accessor.InstanceTypes.Any())
            {
                Accessor.InstanceTypes = Accessor.UpdaterDatabase.LoadInstanceTypes();
            }

            var request = new ModelRequest();

            foreach (var installedApplication in installedApplications)
            {
                IInstance inst = CreateInstance(installedApplication);
                if(inst == null) continue;
                request.Instances.Add(inst);
            }

            // When every application was skipped, no service call is made and an empty
            // ModelResponse is returned.
            if (request.Instances.Count == 0)
            {
                _logger.Log("No Instances To Phone Home", LoggingLevel.Message);
                return new ModelResponse();
            }

            var requestJson = new JavaScriptSerializer().Serialize(request);
            _logger.LogMessage("Phone Home Request:");
            _logger.LogMessage(requestJson);

            var stringResponse = cl.PhoneHome(request.GetJsonString()); //Lets get a Response
            var objResponse = stringResponse.JsonStringToObject<ModelResponse>();
            _logger.LogMessage("Phone Home Response:");
            _logger.LogMessage(stringResponse);

            if (objResponse.Responses == null || objResponse.Responses.Count == 0)
            {
                _logger.Log("No Phone Home Responses", LoggingLevel.Warning);
                return objResponse;
            }

            foreach (var responseData in objResponse.Responses)
            {
                //Alias the datas
                var data = responseData;

                // The service returns the type as a number in string form, which is turned back
                // into its name by matching the table's values: with {"ClientUpdater": 3}, a value
                // of "3" becomes "ClientUpdater". An unmatched number yields a default pair whose
                // Key is null, and a non-numeric value makes Convert.ToInt32 throw.
                data.InstanceType = Accessor.InstanceTypes.FirstOrDefault(x => x.Value == Convert.ToInt32(data.InstanceType)).Key;

                //failsafe for url
                if (!string.IsNullOrWhiteSpace(data.FileUrl))
                {
                    // A URL containing "http" anywhere is kept as is; otherwise it is treated as a
                    // file name under the configured file location, so "pkg.zip" becomes that
                    // location plus "/pkg.zip".
                    var tmpFileLocation = data.FileUrl.Contains(@"http") ? data.FileUrl : PropertyHelper.PhoneHomeServiceFileLocation() + @"/" + responseData.FileUrl;
                
                    responseData.FileUrl = tmpFileLocation;
                }

                // Only responses that match a known installed application by type name and all
                // four ids get LastPhoneHome stamped and saved; the rest are skipped.
                var tmpInstApp = Accessor.InstalledApplications.GetInstalledApplicationData(data.InstanceType, data.Id1, data.Id2, data.Id3, data.Id4);

                if (tmpInstApp == null)
                                     continue;

                tmpInstApp.LastPhoneHome = DateTime.Now;
                Accessor.UpdaterDatabase.UpdateInstalledApplication(tmpInstApp);
            }
            return objResponse;
        }

        /// <summary>
        /// Returns null, so the caller skips the application, when its name is not a known instance
        /// type, or, for a ClientUpdater, when its install type is not one either. Integration
        /// information is always sent empty.
        /// </summary>
        private IInstance CreateInstance(ModelPhoneHomeData info)
        {
            var integrationInformation = new ModelIntegrationInformation();

            var innerInstanceType = this.GetInstanceType(info.WhatsPhoningHome);

            if (innerInstanceType == -1)
                return null;

            IInstanceInformation instanceInformation;

            //If the OE!!!
            if (info.WhatsPhoningHome.Contains("TelriLinPC") || info.WhatsPhoningHome.Contains("TelriLinPc"))
            {
                _logger.Log("Instance Information TelriLinPC is getting Phoned Home", LoggingLevel.Message);
                instanceInformation = new ModelInstanceInformationTelriLinPc
                {
                    InstanceId = info.Guid,
                    InstanceVersion = info.ProductVersion,
                    InstallType = info.InstallType,
                    LastSecureTransaction = info.LastSecureTranDts,
                    LastOiTransaction = info.LastOiTranDts,
                    OiTransactionCount = info.OiTranCount,
                    SecureTransactionCount = info.SecureTranCount,
                    XWebConversionConstraints = info.XWebConvConstraints
                };
            }
            //If the Client
            else if (info.WhatsPhoningHome.Contains("ClientUpdater"))
            {
                // For an updater, InstallType is looked up as an instance type name in the same
                // table, and its number is sent as the credentials' type.
                var credentialsInstanceType = this.GetInstanceType(info.InstallType);
                if (credentialsInstanceType == -1)
                    return null;
                _logger.Log("Instance Information Updater is getting Phoned Home", LoggingLevel.Message);
                instanceInformation = new ModelInstanceInformationUpdater
                {
                    InstanceId = info.Guid,
                    InstanceVersion = info.ProductVersion,
                    InstanceTypeOfCredentials = credentialsInstanceType
                };
            }
            //Else Anything else
            else
            {
                instanceInformation = new ModelInstanceInformation
                {
                    InstanceId = info.Guid,
                    InstanceVersion = info.ProductVersion
                };
            }

            // Platform is a fixed value, and MachineName comes from the machine running this code
            // rather than from info.
            IOsInformation osInformation = new ModelOsInformation
            {
                MachineName = Environment.MachineName,
                Platform = "Microsoft",
                Version = info.OsVersion
            };

            return new ModelInstance
            {
                Id1 = info.Id1,
                Id2 = info.Id2,
                Id3 = info.Id3,
                Id4 = info.Id4,
                InstanceInformation = instanceInformation,
                IntegrationInformation = integrationInformation,
                OsInformation = osInformation,
                InstanceType = innerInstanceType
            };
        }

        /// <summary>
        /// Looks up a type name in the cached table. On a miss it replaces the whole table with the
        /// service's list and tries again, saving the new table to the database only if the name is
        /// then found. A name the service also lacks causes this round trip on every call and
        /// returns -1.
        /// </summary>
        private int GetInstanceType(string whatsPhoningHome)
        {
            var instanceTypeFound = -1;
            if (Accessor.InstanceTypes.ContainsKey(whatsPhoningHome))
            {
                instanceTypeFound = Accessor.InstanceTypes[whatsPhoningHome];
                return instanceTypeFound;
            }
            //Reload Instance types this should only happen once hopefully
            Accessor.InstanceTypes = cl.GetInstanceTypes();

            if (Accessor.InstanceTypes.ContainsKey(whatsPhoningHome))
            {
                instanceTypeFound = Accessor.InstanceTypes[whatsPhoningHome];
                Accessor.UpdaterDatabase.SaveInstanceTypes(Accessor.InstanceTypes);
            }
            return instanceTypeFound;
        }
        
       
        public void Dispose()
        {
            cl = null;
            GC.SuppressFinalize(this);
        }
    }
}
