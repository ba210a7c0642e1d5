/*
 * Sends each eligible installed application's data as XML to a phone-home URL, turns each parsed
 * reply into a response entry, and records the contact time in the updater database.
 * SendPhoneHomeToEndPoint filters and converts each app, passes the XML to PhoneHome for the HTTP
 * POST, then maps the returned upgrade status onto the service's status enum. An app that fails
 * enum parsing, serialization or the request is skipped, so the response can hold fewer entries
 * than the input list. The constructor resolves the logger from the application container.
 */
using Common.PhoneHomeService.Implementations.Models.Response;
using Common.Utilities;
using Common.Utilities.Ioc;
using Common.Utilities.Logging;
using Common.Utilities.PhoneHome.Models;
using CalraNix.Common.Classes;
using CalraNix.Common.Helper;
using CalraNix.Common.Helper.PhoneHome;
using CalraNix.Common.Implementations.PhoneHomeSystems.PhoneHomes;
using CalraNix.Common.Interfaces;
using CalraNix.Common.Models.Utility;
using CalraNix.Common.Utilities;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using ServiceResponseStatus = Common.PhoneHomeService.Helpers.PhoneHomeResponseStatus;

namespace CalraNix.Common.Implementations.PhoneHomeSystems
{
    /// <summary>
    /// Provides methods to phone home to the legacy website.
    /// </summary>
    /// <seealso cref="CalraNix.Common.Interfaces.IPhoneHomeSystem" />
    internal class PhoneHomeSystemLegacy : IPhoneHomeSystem, IDisposable
    {
        /// <summary>
        /// The logger
        /// </summary>
        private ILogger _logger;

        public ModelResponse SendPhoneHomeToEndPoint(List<ModelPhoneHomeData> installedApplications)
        {
            var response = new ModelResponse();

            // Only apps not flagged for manual phone home and with a non-blank Id1 are sent.
            foreach(var app in installedApplications.Where(app => app.ManualPhoneHome == false && !String.IsNullOrWhiteSpace(app.Id1)))
            {
                _logger.Log(app.WhatsPhoningHome, LoggingLevel.Message);

                // WhatsPhoningHome must parse as a WhatsPhoningPhone member; Enum.TryParse also
                // accepts numeric strings. Anything else is logged as a warning and skipped.
                if (!Enum.TryParse<WhatsPhoningPhone>(app.WhatsPhoningHome, out var whatsPhoningPhone))
                {
                    _logger.Log("Unknown application type " + app.WhatsPhoningHome, LoggingLevel.Warning);
                    continue;
                }

                // Replaces the name with its numeric enum value so the serialized XML carries the
                // number; this changes the caller's object, and the lookup further down converts
                // the number back to the name.
                app.WhatsPhoningHome = ((int)whatsPhoningPhone).ToString();

                var phoneHomeResponse = Accessor.XmlUtilities.SeralizeModelToXml(app);

                if (String.IsNullOrWhiteSpace(phoneHomeResponse))
                {
                    _logger.Log("Failed phone home", LoggingLevel.Error);
                    continue;
                }

                var upgradeResponse = PhoneHome(phoneHomeResponse);

                // A null reply means the request or deserialization failed; the app then gets no
                // response entry and no timestamp update.
                if (upgradeResponse == null)
                {
                    continue;
                }

                var data = new ModelResponseData();

                // UpdateId is the string hash of the four ids joined with the upgrade version,
                // e.g. ids "A","B","C","D" and version "2.0" hash "ABCD2.0".
                data.UpdateId = (app.Id1 + app.Id2 + app.Id3 + app.Id4 + upgradeResponse.UpgradeVersion).GetHashCode();
                data.UpdateVersion = upgradeResponse.UpgradeVersion;

                string fileUrl;

                // A filename that already contains Constants.AbsoluteAddress is used as-is;
                // otherwise it is appended to the configured file location with that constant
                // between them.
                if (upgradeResponse.UpgradeFilename.Contains(Constants.AbsoluteAddress))
                {
                    fileUrl = upgradeResponse.UpgradeFilename;
                }
                else
                {
                    fileUrl = PropertyHelper.PhoneHomeFileLocation() + Constants.AbsoluteAddress + upgradeResponse.UpgradeFilename;
                }

                data.FileUrl = fileUrl;
                data.Message = upgradeResponse.UpgradeMessage;

                // Any status other than CritialUpgrade or Message maps to ApplicationOK.
                var phoneHomeResponseResponse = upgradeResponse.UpgradeRequired;

                if (phoneHomeResponseResponse == PhoneHomeResponseStatus.CritialUpgrade)
                {
                    _logger.Log(Constants.AbsoluteAddress, LoggingLevel.Message);
                    data.ResponseStatus = ServiceResponseStatus.CritialUpgrade;
                }
                else if (phoneHomeResponseResponse == PhoneHomeResponseStatus.Message)
                {
                    _logger.Log(Constants.AbsoluteAddress, LoggingLevel.Message);
                    data.ResponseStatus = ServiceResponseStatus.Message;
                }
                else
                {
                    _logger.Log(Constants.AbsoluteAddress, LoggingLevel.Message);
                    data.ResponseStatus = ServiceResponseStatus.ApplicationOK;
                }

                response.Responses.Add(data);

                // Looks up the stored record by type name and the four ids; only when one exists
                // is LastPhoneHome set to local time and saved.
                var installedApp = Accessor.InstalledApplications.GetInstalledApplicationData(((WhatsPhoningPhone)Convert.ToInt32(app.WhatsPhoningHome)).ToString(), app.Id1, app.Id2, app.Id3, app.Id4);

                if (installedApp != null)
                {
                    _logger.Log(Constants.AbsoluteAddress, LoggingLevel.Message);

                    installedApp.LastPhoneHome = DateTime.Now;
                    Accessor.UpdaterDatabase.UpdateInstalledApplication(installedApp);
                }
            }

            return response;
        }

        public void Dispose()
        {
            // No resources are held, so disposal only suppresses finalization.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Posts the XML as the request body with a ten-second timeout and returns the deserialized
        /// reply, or null on any exception.
        /// </summary>
        private static ModelLegacyPhoneHomeResponse PhoneHome(string xmlData)
        {
            var remoteResponseString = String.Empty;
            ModelLegacyPhoneHomeResponse serializeResult = null;

            try
            {
                // Sets TLS 1.2 process-wide for all later ServicePointManager connections, not
                // just this request.
                System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls12;

                var webRequest = (HttpWebRequest)WebRequest.Create(PropertyHelper.PhoneHomeUrl());
                webRequest.KeepAlive = false;
                webRequest.Method = "POST";
                webRequest.ContentType = "application/x-www-form-urlencoded";
                webRequest.Timeout = 10000;

                var queryString = xmlData;
                // ContentLength comes from the encoded byte count, not the string length.
                MemoryStream ms = new MemoryStream(Encoding.Default.GetBytes(queryString));

                webRequest.ContentLength = ms.Length;
                var requestStream = webRequest.GetRequestStream();
                ms.WriteTo(requestStream);
                requestStream.Close();
                ms.Close();

                // Non-success HTTP status codes make GetResponse throw, which the catch below
                // turns into null.
                var webResponse = (HttpWebResponse)webRequest.GetResponse();

                var reader = new StreamReader(webResponse.GetResponseStream());
                remoteResponseString = reader.ReadToEnd();

                serializeResult = Accessor.XmlUtilities.DeseralizeXmlToModel<ModelLegacyPhoneHomeResponse>(remoteResponseString);
            }
            catch (Exception)
            {
                // Every exception, including timeouts, is swallowed without logging.
                return null;
            }

            return serializeResult;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PhoneHomeSystemLegacy"/> class.
        /// </summary>
        public PhoneHomeSystemLegacy()
        {
            _logger = Container.Get<ILogger>(Containers.Application);
        }
    }
}
