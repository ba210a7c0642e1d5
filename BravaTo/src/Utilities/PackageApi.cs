/*
 * Talks to the package update service over REST. It fetches a package's JSON descriptor and
 * downloads package bytes into a temp file. The constructor picks the endpoint and Apigee
 * environment once, then builds the shared REST client from that endpoint. That is why
 * SetEnvironment has to run before the client is created. Each request gets a key and secret for
 * the chosen environment, a freshly generated bearer token, a new request id and a fixed version
 * header. Any status other than 200 is logged and thrown as an exception.
 */
using System;
using System.IO;
using System.Net;
using Common.Utilities.CommonInterfaces;
using Common.Utilities.IocClasses;
using Common.Utilities.Logging;
using Common.Utilities.Security.Data;
using Common.Utilities.Settings;
using Newtonsoft.Json;
using BravaTo.Models;
using BravaTo.Utilities;
using RestSharp;
using RestSharp.Serialization.Json;
using Ioc = Common.Utilities.Ioc.Container;
using IFile = Common.Utilities.CommonInterfaces.IFile;
using Common.Data.Security.JWT;

namespace BravaTo.Utilities
{
    internal class PackageApi : IPackageApi
    {
        private readonly ILogger _logger;
        private readonly IFile _file;
        private readonly IPath _path;
        private readonly Common.Utilities.Settings.ISettings _registrySettings;
        private readonly IBuildFlagTracker _buildFlag;

        private readonly IRestClient _restClient;
        private readonly IAppTokenGenerator _appTokenGenerator;
        private readonly IKeySecretHelper _keySecret;
        /// <summary>
        /// Set only in SetEnvironment and read by both requests to choose credentials; it is
        /// expected to match the host in _endPoint.
        /// </summary>
        private ApigeeEnvironment _environment;
        /// <summary>
        /// Base URL ending in a slash, so relative resources such as packages/{id}/descriptor
        /// append straight onto it.
        /// </summary>
        private string _endPoint;

        public PackageApi()
        {
            _logger = Ioc.Get<ILogger>("LoggerForOEUInstallService");
            _file = Ioc.Get<IFile>();
            _path = Ioc.Get<IPath>();
            _appTokenGenerator = Ioc.Get<IAppTokenGenerator>();
            _keySecret = Ioc.Get<IKeySecretHelper>();
            // The 64-bit registry view is used for the RedirectApigee override value read in
            // SetEnvironment.
            _registrySettings = Ioc.Get<ISettings>("RegistrySettings64");
            _buildFlag = Ioc.Get<IBuildFlagTracker>();

            // Must precede the client creation below, because _endPoint stays null until this call
            // assigns it.
            SetEnvironment();

            IConstructorParameters fileParameters = new ConstructorArguments();
            // The "baseUrl" parameter is handed to the container, which builds the REST client
            // already pointed at the chosen endpoint.
            fileParameters.Parameters.Add("baseUrl", _endPoint);
            _restClient = Ioc.Get<IRestClient>(fileParameters);
        }

        public InstallerPackageDetails GetPackageMetaData(string packageId)
        {
            // For example, packageId "abc" gives packages/abc/descriptor, which is resolved
            // against _endPoint.
            var resource = $"packages/{packageId}/descriptor";
            // A fresh id per call ("EE-" plus a GUID) is sent as X-GP-Request-Id and logged below,
            // so one call can be picked out in the logs.
            string requestId = $"EE-{Guid.NewGuid()}";

            var restRequest = new RestRequest(resource, Method.GET)
            {
                RequestFormat = DataFormat.Json
            };
            // Credentials are fetched again on every call; _environment was fixed in the
            // constructor, so a changed registry value needs a new instance.
            var apiKeyAndToken = _keySecret.ApigeeEnvironmentSelect(_environment);
            // The bearer token is derived from the key string and the secret bytes of the same
            // pair.
            string token = _appTokenGenerator.GenerateAppToken(apiKeyAndToken.Item1, apiKeyAndToken.Item2);
            restRequest.AddHeader("X-GP-Api-Key", apiKeyAndToken.Item1);
            restRequest.AddHeader("Authorization", "Bearer " + token);
            restRequest.AddHeader("X-GP-Request-Id", requestId);
            restRequest.AddHeader("X-GP-Version", "2021-10-07");

            _logger.Log($"Obtaining Package Data...", LoggingLevel.Debug);
            _logger.Log($"Contacting Server :{_restClient.BaseUrl}packages/{packageId}/descriptor", LoggingLevel.Debug);
            _logger.Log($"X-GP-Request-Id   :{requestId}", LoggingLevel.Debug);
            var response = _restClient.Execute(restRequest);
            _logger.Log($"Contacted Server - Status Code:{response?.StatusCode}", LoggingLevel.Debug);

            // Only 200 counts as success; any other status, other 2xx codes included, ends in the
            // generic exception below.
            if (response.StatusCode != HttpStatusCode.OK)
            {
                _logger.Log("Invalid response from Apigee", LoggingLevel.Error);
                throw new Exception("Invalid response from Apigee");
            }

            InstallerPackageDetails metaData;

            // The body is parsed with no null check; a null result still reaches the caller, and
            // VerifyMetaDataSignature then rejects it with "MetaData is null".
            metaData = JsonConvert.DeserializeObject<InstallerPackageDetails>(response.Content);
            _logger.Log($"MetaData signature : {metaData?.signature}", LoggingLevel.Debug);
            _logger.Log($"MetaData package name  : {metaData?.package?.name}", LoggingLevel.Debug);

            return metaData;
        }

        /// <summary>
        /// The URI must be absolute, because its scheme and authority become the base of a separate
        /// client built for this download.
        /// </summary>
        public string DownloadPackage(Uri downloadUri)
        {
            try
            {
                string requestId = $"EE-{Guid.NewGuid()}";
                // The returned path is where the bytes are written; the caller gets it back on
                // success.
                string fileToDownload = _path.GetTempFileName();
                string baseUrl = downloadUri.GetLeftPart(UriPartial.Authority);
                var restRequest = new RestRequest(downloadUri.ToString().Replace(baseUrl,""), Method.GET);

                IConstructorParameters fileParameters = new ConstructorArguments();
                fileParameters.Parameters.Add("baseUrl", baseUrl);
                
                // A separate client is built here because the download host can differ from
                // _endPoint, which the shared client is bound to.
                var restClientDownload = Ioc.Get<IRestClient>(fileParameters);
                // Same credential selection as the metadata request, so the download is signed for
                // the same environment.
                var apiKeyAndToken = _keySecret.ApigeeEnvironmentSelect(_environment);

                string token = _appTokenGenerator.GenerateAppToken(apiKeyAndToken.Item1, apiKeyAndToken.Item2);
                restRequest.RequestFormat = DataFormat.Json;
                restRequest.AddHeader("X-GP-Api-Key", apiKeyAndToken.Item1);
                restRequest.AddHeader("Authorization", "Bearer " + token);
                restRequest.AddHeader("X-GP-Request-Id", requestId);
                restRequest.AddHeader("X-GP-Version", "2021-10-07");

                _logger.Log($"Obtaining Package File...", LoggingLevel.Debug);
                _logger.Log($"Contacting Server :{downloadUri}", LoggingLevel.Debug);
                _logger.Log($"X-GP-Request-Id   :{requestId}", LoggingLevel.Debug);
                // This first request only checks the status; the bytes are fetched by the
                // DownloadData call below, so the server is contacted twice with the same request
                // id.
                var response = restClientDownload.Execute(restRequest);
                _logger.Log($"Contacted Server - Status Code:{response?.StatusCode}", LoggingLevel.Debug);
                if (response.StatusCode != HttpStatusCode.OK)
                {
                    _logger.Log("Invalid response from Apigee - file download", LoggingLevel.Error);
                    // The numeric status (for example 404) is kept in the HttpException so callers
                    // can tell it apart from other failures.
                    throw new System.Web.HttpException(
                        (int)response.StatusCode,
                        $"Error downloading package - Status Code {response.StatusCode}");
                }
                
                _logger.Log($"Contacted Server - Downloading file...", LoggingLevel.Debug);
                var downloadFileAsByteArray = restClientDownload.DownloadData(restRequest);
                _logger.Log($"Contacted Server - File downloaded...", LoggingLevel.Debug);

                _logger.Log($"Downloaded file : {fileToDownload}", LoggingLevel.Debug);
                _logger.Log($"Downloaded file - Saving to Disk...", LoggingLevel.Debug);
                // Overwrites the temp file with the downloaded bytes.
                _file.WriteAllBytes(fileToDownload, downloadFileAsByteArray);
                _logger.Log($"Downloaded file - Saved to Disk.", LoggingLevel.Debug);
                return fileToDownload;
            }
            catch (Exception exception)
            {
                // Every failure inside the try, HttpException included, is logged here and then
                // rethrown with "throw;" so the original stack trace is kept.
                _logger.Log("Error downloading package", LoggingLevel.Error);
                _logger.LogException(exception, false);
                throw;
            }
        }

        /// <summary>
        /// Picks the endpoint and Apigee environment as a pair: production by default, Test for
        /// alpha builds, then the RedirectApigee registry override if that feature is on.
        /// </summary>
        private void SetEnvironment()
        {
            _endPoint = "https://api.updates.example/deployed_apps/";
            _environment = ApigeeEnvironment.Prod;
            if (_buildFlag.IsAlpha)
            {
                _endPoint = "https://api.pit.updates.example/deployed_apps/";
                _environment = ApigeeEnvironment.Test;
            }

            // RedirectApigee debug Flag is set - overwrite apigee environment with registry Value 
            if (Mode.IsFeatureEnabled("RedirectApigee"))
            {
                _logger.Log($"Debug Flag Enabled : RedirectApigee", LoggingLevel.Debug);
                // Upper-casing makes the match case-insensitive ("qa" selects QA). A missing value
                // stays null, matches no case and falls to the PQA1 default.
                string environmentValue =
                    _registrySettings.Read(
                        @"SOFTWARE\TelriLin\FeatureSet\RedirectApigeeUrlEnvironment")?.ToUpper();
                _logger.Log($"Environment value Read  - RedirectApigeeUrlEnvironment:{environmentValue}", LoggingLevel.Debug);
                // Several aliases map to one environment; each case sets both the endpoint and the
                // matching Apigee environment so they stay paired.
                switch (environmentValue)
                {
                    case "DEV":  // Use PQA1 Apigee Environment
                    case "PQA1":
                        _endPoint = "https://api.dev.updates.example/deployed_apps/";
                        _environment = ApigeeEnvironment.PQA1;
                        break;
                    case "SNDBX":  // Use PQA2 Apigee Environment
                    case "PQA2":
                        _endPoint = "https://api-sandbox.dev.updates.example/deployed_apps/";
                        _environment = ApigeeEnvironment.PQA2;
                        break;
                    case "QA":     // Use QA Apigee Environment
                        _endPoint = "https://api.qa.updates.example/deployed_apps/";
                        _environment = ApigeeEnvironment.QA;
                        break;
                    case "PIT":    // Use TEST Apigee Environment
                    case "TEST":
                        _endPoint = "https://api.pit.updates.example/deployed_apps/";
                        _environment = ApigeeEnvironment.Test;
                        break;
                    case "PROD":    // Use PROD Apigee Environment
                        _endPoint = "https://api.updates.example/deployed_apps/";
                        _environment = ApigeeEnvironment.Prod;
                        break;
                    // Covers unknown text and a missing registry value; both land on PQA1 and log
                    // an error.
                    default:
                        _endPoint = "https://api.dev.updates.example/deployed_apps/"; // Default is PQA1
                        _environment = ApigeeEnvironment.PQA1;
                        _logger.LogError("Invalid registry key for token environment feature flag. " +
                                         "Defaulting to PQA1.");

                        break;
                }
                // Logs the values finally chosen, whether they came from the build flag or the
                // override.
                _logger.Log($"Environment value Used : _environment:{_environment}", LoggingLevel.Debug);
                _logger.Log($"Environment value Used : _endPoint:{_endPoint}", LoggingLevel.Debug);
            }
        }


    }
}
