/*
 * Entry point that takes a raw parameter string, runs one client operation and returns a response
 * string. ProcessRequest rejects empty input, then parses the string into a static parameter
 * dictionary through Gateway and applies an optional log level. After it validates the required
 * fields, it dispatches on Client_Operation to the status window's HPF or DTG path or to the
 * process handler's OTK call. A failure at any step returns the logger's ClientResponse instead of
 * a gateway reply. The finally block closes the mutex that IsAlreadyRunning created, and
 * GetValueByTagName pulls one element's text out of XML.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Security.AccessControl;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using Common.Data.Virtualization;
using Common.Utilities;
using Common.Utilities.Logging;
using NORNEZA.XLCloud.Helper;
using VelraLio.XpressLink2.Helper;

namespace NORNEZA.XLCloud
{
    internal class Client
    {
        /// <summary>
        /// Shared by every call and replaced on each ProcessRequest, so it always holds the most
        /// recently parsed parameters.
        /// </summary>
        private static Dictionary<string, string> _parameters = null;

        private static Mutex _mutex = null;

        public static bool IsAlreadyRunning(bool justChecking)
        {
            bool createdNew;
            // Requests initial ownership of a named system mutex; createdNew is false when a mutex
            // with that name already exists.
            _mutex = new Mutex(true, "C81B2BC0-A1A6-4EA4-83DD-BF979405EDD8", out createdNew);
            // A newly created mutex is released at once, so it only marks that an instance exists.
            // When justChecking is set, the handle is also closed.
            if (createdNew)
                _mutex.ReleaseMutex();
            if (justChecking && createdNew)
                _mutex.Close();
            return !createdNew;
        }

        public static string ProcessRequest(string parameterString)
        {
            Application.EnableVisualStyles();
            string response = null;

            try
            {
                // Logging runs at DebugDetail through input checks and parsing, until a
                // Client_LogLevel parameter replaces the level.
                EventLogger.Log.CurrentLevel = LoggingLevel.DebugDetail;
                if (!IsDataClean(parameterString))
                {
                    response = EventLogger.Log.ClientResponse;
                    return response;
                }
                int level;
                string rawRequest;
                _parameters = Gateway.GetParameters(parameterString, out rawRequest);
                // ok might not seem ideal but works for us.
                if (global::Common.Utilities.Settings.Mode.isDebugSecure)
                {
                    VirtualRecorder.Logger.LogEdgeGatewayRequest(rawRequest);
                }
                // The status form is created before validation, so even failed requests build it.
                var appWindow = new VelraLio.Transactions.StatusFormPassThrough();
                if (_parameters.ContainsKey("Client_LogLevel"))
                    if (Int32.TryParse(_parameters["Client_LogLevel"], out level))
                        EventLogger.Log.CurrentLevel = (LoggingLevel)level;
                string error;
                if (!Gateway.ValidateRequiredFields(_parameters, out error))
                {
                    EventLogger.Log.LogError(error);
                    response = EventLogger.Log.ClientResponse;
                    return response;
                }

                // The indexer throws KeyNotFoundException when Client_Operation is absent, and the
                // catch block below turns that into the logger's response.
                if (_parameters["Client_Operation"] == "HPF")
                {
                    appWindow.ShowHpf(rawRequest, _parameters);
                    // An empty or whitespace gateway response after the HPF window is treated as a
                    // cancelled operation.
                    if (string.IsNullOrWhiteSpace(appWindow.ProcessHandler.GatewayResponse))
                    {
                        EventLogger.Log.LogStatus("Operation cancelled");
                        response = EventLogger.Log.ClientResponse;
                    }
                    else
                    {
                        response = VelraLio.XpressLink2.Helper.Utility.FormatXml(appWindow.ProcessHandler.GatewayResponse);
                    }
                }
                else if (_parameters["Client_Operation"] == "DTG")
                {
                    appWindow.ShowDtg(rawRequest, _parameters);
                    // Unlike HPF, only a null gateway response falls back to the logger; empty
                    // text is passed to FormatXml.
                    response = (appWindow.ProcessHandler.GatewayResponse == null)
                        ? EventLogger.Log.ClientResponse
                        : VelraLio.XpressLink2.Helper.Utility.FormatXml(appWindow.ProcessHandler.GatewayResponse);
                }
                else if (_parameters["Client_Operation"] == "OTK")
                {
                    // OTK fills the response directly through the out parameter.
                    appWindow.ProcessHandler.GetOtk(rawRequest, _parameters, out response);
                }
                else
                {
                    EventLogger.Log.LogError("No valid client operation specified.");
                    response = EventLogger.Log.ClientResponse;
                }
            }
            catch (Exception ex)
            {
                EventLogger.Log.LogException(ex, true);
                response = EventLogger.Log.ClientResponse;
            }
            finally
            {
                if (global::Common.Utilities.Settings.Mode.isDebugSecure)
                {
                    VirtualRecorder.Logger.LogEdgeGatewayResponse(response);
                }
                // Runs after every request, whatever the outcome, and closes the mutex only if
                // IsAlreadyRunning created one.
                if (_mutex != null)
                    _mutex.Close();
            }
            return response;
        }

        public static string GetValueByTagName(string tagName, string xmlText)
        {
            try
            {
                EventLogger.Log.Open("VelraLio.Transactions", LogWrapFrequency.Daily);
                var xmlDoc = new XmlDocument();
                // With no resolver, LoadXml fetches no external DTDs or entities that the text
                // references.
                xmlDoc.XmlResolver = null;
                xmlDoc.LoadXml(xmlText);
                var list = xmlDoc.GetElementsByTagName(tagName);
                // Takes the first matching element anywhere in the document; returns null when
                // nothing matches or when loading throws.
                return list.Count == 0 ? null : list[0].InnerText;
            }
            catch (Exception ex)
            {
                EventLogger.Log.LogException(ex, true);
                return null;
            }
        }

        private static bool IsDataClean(string input)
        {
            // Only emptiness is checked. The logged error becomes the ClientResponse that
            // ProcessRequest returns.
            if (string.IsNullOrWhiteSpace(input))
            {
                EventLogger.Log.LogError("No input parameters provided");
                return false;
            }

            return true;
        }
    }
}
