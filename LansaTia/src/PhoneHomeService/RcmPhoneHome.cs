/*
 * Downloads a new token-set package and applies it. PhoneHomeForKeySet sends a request to the
 * phone-home service and reads the first entry of the JSON reply. It joins that entry's file name
 * to the token-set base address, downloads the archive through a REST client, extracts
 * NewSettings.xdb and hands that file to the key-set updater. Every failure is logged and reported
 * as false rather than thrown, and both working temp files are removed in the finally block
 * whatever the outcome.
 */
using System;
using System.Net;
using System.Web;
using Common.Utilities.CommonInterfaces;
using Common.Utilities.Ioc;
using Common.Utilities.IocClasses;
using Common.Utilities.Logging;
using Common.Utilities.Security.Data;
using Common.Utilities.Settings;
using Common.Utilities.Utilities;
using Newtonsoft.Json;
using LansaTia.MeetInCloud;
using RestSharp;

namespace LansaTia.PhoneHomeService
{
    /// <summary>
    /// Give phone home support to RCM installer
    /// </summary>
    internal class RcmPhoneHome : IRcmPhoneHome
    {
        #region Variables
        private ILogger _logger;
        private readonly IRcmPropertyHelper _propertyHelper;
        private readonly IPath _path;
        private readonly IRcmPhoneHomeRequestData _phsRequestData;
        private readonly IFile _file;
        private readonly IRcmZipFile _zipFile;
        private readonly IRcmUpdateKeySets _updateKeySets;
        #endregion
        #region Properties
        /// <summary>
        /// Assigns a value to the ILogger property and applies to the rest of resources that have an ILogger property.
        /// </summary>
        public ILogger Logger
        {
            // Setting the logger also sets it on the zip, update and request-data helpers, so it
            // must be assigned before PhoneHomeForKeySet for their failures to be logged.
            set
            {
                _logger = value;
                _zipFile.Logger = _logger;
                _updateKeySets.Logger = _logger;
                _phsRequestData.Logger = _logger;
            }
        }
        #endregion
        #region Constructor
        /// <summary>
        /// Constructor
        /// </summary>
        public RcmPhoneHome()
        {
            // All collaborators come from the container; none of them has a logger until the
            // Logger property is set.
            _file = Container.Get<IFile>();
            _path = Container.Get<IPath>();
            _zipFile = Container.Get<IRcmZipFile>();
            _updateKeySets = Container.Get<IRcmUpdateKeySets>();
            _propertyHelper = Container.Get<IRcmPropertyHelper>();
            _phsRequestData = Container.Get<IRcmPhoneHomeRequestData>();
        }
        #endregion
        #region Public Methods

        /// <summary>
        /// Public method to phone home for token set.
        /// </summary>
        /// <returns></returns>
        public bool PhoneHomeForKeySet()
        {
            _logger?.LogMessage(new SensitiveString("Start  : PhoneHomeForKeySet"));
            // Stays false on every early return and on exceptions; only a completed UpdateKeySet
            // call can set it, and the finally block uses it to choose the success or failure log
            // line.
            var returnValue = false;
            string downloadedFileName = string.Empty;
            // Create a temporary file that will hold the downloaded zip archive.
            string temporary7ZipFileName = _path.GetTempFileName();
            // Create another temporary file that will hold the xdb extracted from the zip archive
            string temporaryXdbFileName = _path.GetTempFileName();
            // Both temp file names are taken outside the try, so the finally block can delete them
            // on every path.
            try
            {
                _logger?.LogMessage(new SensitiveString("PhoneHomeForKeySet : Starting Phone Home Process"));
                string response = _phsRequestData.SendKeySetRequestToPhoneHomeServer();
                // The request helper returns an empty string when its call throws, so empty and
                // null both mean the service could not be reached.
                if (string.IsNullOrEmpty(response))
                {
                    _logger?.LogError(new SensitiveString("PhoneHomeForKeySet : Failed to communicate with Phone Home Service"));
                    return false;
                }
                _logger?.LogMessage(new SensitiveString("PhoneHomeForKeySet : Response Received - Parsing FileName"));
                RcmPhoneHomeResponseModel parsedResponse = JsonConvert.DeserializeObject<RcmPhoneHomeResponseModel>(response);

                // Only the first response entry is used; a reply with a missing or empty Responses
                // list throws here and ends in the catch block with false.
                if (parsedResponse.Responses[0].ResponseStatus == PhoneHomeResponseStatus.No)
                {
                    _logger?.LogMessage(new SensitiveString("PhoneHomeForKeySet : There are no updates available from PhoneHome Server for Keyset"));
                    return false;
                }

                // FileUrl is treated as a suffix that is appended to the token-set base address
                // below.
                downloadedFileName = parsedResponse.Responses[0].FileUrl;

                if (downloadedFileName == null)
                {
                    _logger?.LogMessage(new SensitiveString("PhoneHomeForKeySet : Invalid Response Received from PhoneHome Server, no fileUrl"));
                     return false;
                }

                _logger?.LogMessage(new SensitiveString($"PhoneHomeForKeySet : Response Received - FileName: {StringUtilities.Mask(new SensitiveString(downloadedFileName), 10, true, '*')}"));

                // Plain string concatenation, so the base address must carry its own trailing
                // separator; the built-in default ends in '/'.
                var url = _propertyHelper.TokenSetAddress() + downloadedFileName;

                // The full download address is written to the log only when secure debug mode is
                // on.
                _logger?.LogMessage(
                    new SensitiveString(Mode.isDebugSecure ? $"PhoneHomeForKeySet : Initiating package Download {url}" : "PhoneHomeForKeySet : Initiating package Download"));

                string temp7zipFile;
                if (!DownloadData(url, out temp7zipFile))
                {
                    _logger?.LogError(new SensitiveString("PhoneHomeForKeySet : Failed to download package"));
                    return false;
                }

                // The downloaded file is copied over the pre-made temp file, so the finally block,
                // which only knows that name, deletes the package copy.
                _file.Copy(temp7zipFile, temporary7ZipFileName, true);

                _logger?.LogMessage(new SensitiveString("PhoneHomeForKeySet : Download Complete"));

                // Only the entry named NewSettings.xdb is extracted; an archive without it fails
                // here.
                if (!_zipFile.ExtractFileFromZip(temporary7ZipFileName, temporaryXdbFileName, "NewSettings.xdb"))
                {
                    _logger?.LogError(new SensitiveString("PhoneHomeForKeySet : Failure to unzip."));
                    return false;
                }

                returnValue = _updateKeySets.UpdateKeySet(temporaryXdbFileName);
                return returnValue;
            }
            catch (Exception ex)
            {
                _logger?.LogError(new SensitiveString("PhoneHomeForKeySet : Exception"));
                _logger?.LogException(ex);
                return false;
            }
            finally
            {
                if (_file.Exists(temporary7ZipFileName))
                {
                    _file.Delete(temporary7ZipFileName);
                }

                if (_file.Exists(temporaryXdbFileName))
                {
                    _file.Delete(temporaryXdbFileName);
                }

                if (returnValue)
                {
                    _logger?.LogMessage(new SensitiveString("Finish : PhoneHomeForKeySet successful"));
                }
                else
                {
                    _logger?.LogError(new SensitiveString("Finish : PhoneHomeForKeySet failed"));
                }
            }
        }

        #endregion
        #region Private Methods
        /// <summary>
        /// Function to download Token Set
        /// </summary>
        /// <param name="url">URL of Token Set</param>
        /// <param name="fileName">File to which data is stored</param>
        /// <returns></returns>
        private bool DownloadData(string url, out string fileName)
        {
            try
            {
                var path = new Uri(url);
                var targetFileName = _path.GetTempFileName();
                // GetLeftPart(UriPartial.Authority) keeps scheme, host and port; removing that
                // from the full address leaves the path and query, because the REST client is
                // built with the base and the request carries only the resource.
                var baseUrl = path.GetLeftPart(UriPartial.Authority);
                var request = new RestRequest(path.ToString().Replace(baseUrl, ""), Method.GET);
                IConstructorParameters constructorParamters = new ConstructorArguments();
                constructorParamters.Parameters.Add("baseUrl", baseUrl);
                // The client is resolved from the container with a constructor argument named
                // baseUrl.
                var client = Container.Get<IRestClient>(constructorParamters);

                request.AddHeader("Accept", "*/*");
                _logger?.Log(new SensitiveString($"Obtaining Package File..."), LoggingLevel.Debug);
                _logger?.Log(new SensitiveString($"Contacting Server :{path}"), LoggingLevel.Debug);
                // This first request only checks the status; the file bytes come from a second
                // request, DownloadData, made with the same request object.
                var response = client.Execute(request);
                _logger?.Log(new SensitiveString($"Contacted Server - Status Code:{response?.StatusCode}"), LoggingLevel.Debug);
                // Any status other than 200 OK is raised as an HttpException, which the catch
                // below turns into a false result with fileName set to null.
                if (response?.StatusCode != HttpStatusCode.OK)
                {
                    _logger?.Log(new SensitiveString($"Invalid response from Apigee - file download"), LoggingLevel.Error);
                    throw new HttpException((int) response.StatusCode,
                            $"Error downloading package - Status Code {response.StatusCode}");
                }
                _logger?.Log(new SensitiveString($"Contacted Server - Downloading file..."), LoggingLevel.Debug);
                var file = client.DownloadData(request);
                _logger?.Log(new SensitiveString($"Contacted Server - File downloaded..."), LoggingLevel.Debug);
                _logger?.Log(new SensitiveString($"Downloaded file : {targetFileName}"), LoggingLevel.Debug);
                _logger?.Log(new SensitiveString("Downloaded file - Saving to Disk..."), LoggingLevel.Debug);
                // Bytes go to a fresh temp file whose name is returned through fileName for the
                // caller to copy.
                _file.WriteAllBytes(targetFileName, file);
                _logger?.Log(new SensitiveString("Downloaded file - Saved to Disk."), LoggingLevel.Debug);

                fileName = targetFileName;

                return true;
            }
            catch (Exception ex)
            {
                _logger?.Log(new SensitiveString("Error downloading package"), LoggingLevel.Error);
                _logger?.LogException(ex, false);
                fileName = null;
                return false;
            }
        }
        #endregion
    }
}
