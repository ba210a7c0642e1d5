using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using System.Net;
using System.IO;
using System.Xml;
using NORNEZA.XLCloud.Helper;
using Common.Utilities.Logging;
using Common.Utilities.Utilities;
#if GALVITRA
using GalviTra;
#endif
using VelraLio.XpressLink2.Helper;

namespace NORNEZA.XLCloud
{
#if GALVITRA
    // GalviTra's older copy of the Client; VelraLio.Transactions builds its own
    // (011 NORNEZA/XLCloud/Client.cs).
    public class Client
    {
        private static Dictionary<string, string> _parameters;
        private static System.Threading.Mutex _mutex;

        /// <summary>
        /// Detects another instance through a machine-wide named mutex. If this call created it,
        /// ownership is released at once, so the mutex only marks existence while the handle stays
        /// open.
        /// </summary>
        public static bool IsAlreadyRunning(bool justChecking)
        {
            bool createdNew;
            _mutex = new System.Threading.Mutex(true, "C81B2BC0-A1A6-4EA4-83DD-BF979405EDD8", out createdNew);

            if (createdNew)
            {
                _mutex.ReleaseMutex();
            }

            // When only checking, the new handle is closed so this call does not itself keep the
            // mutex alive.
            if (justChecking && createdNew)
            {
                _mutex.Close();
            }

            return !createdNew;
        }
        
        /// <summary>
        /// Processes the request and either calls the HPF or does the Submit call for Store and Forward.
        /// </summary>
        /// <returns><remarks>If connecting to the gateway fails, it will return "" with a current implentation.
        /// This may change in the future<br /></remarks></returns>
        /// <param name="parameterString">String containing required parameters</param>
        /// <returns></returns>
        public static string ProcessRequest(string parameterString)
        {
            try
            {
                // Logging starts at full level so that parsing warnings are kept even before
                // Client_LogLevel is read.
                EventLogger.Log.CurrentLevel = LoggingLevel.All;
                string ret;
                string xmlText;

                if (!IsDataClean(parameterString))
                {
                    ret = EventLogger.Log.ClientResponse;
                    return ret;
                }

                // GetParameters drops sensitive card fields and repeats before validation sees the
                // dictionary.
                _parameters = Gateway.GetParameters(parameterString, out xmlText);

                var form = new StatusFormPassThrough();
                if (_parameters.ContainsKey("Client_LogLevel"))
                {
                    int loggingLevel;
                    // A non-numeric level is ignored and the full level stays in effect.
                    if (int.TryParse(_parameters["Client_LogLevel"], out loggingLevel))
                    {
                        EventLogger.Log.CurrentLevel = (LoggingLevel)loggingLevel;
                    }
                }

                string missingFields;

                if (!Gateway.ValidateRequiredFields(_parameters, out missingFields))
                {
                    EventLogger.Log.LogError(missingFields);
                    ret = EventLogger.Log.ClientResponse;
                    return ret;
                }

                // ValidateRequiredFields has already guaranteed Client_Operation is present and
                // non-blank, so the indexer cannot throw here.
                if (_parameters["Client_Operation"] == "HPF")
                {
                    form.ShowHpf(xmlText, _parameters);
                    
                    // For the hosted form, a blank response is treated as the user cancelling, not
                    // as a failure.
                    if (Utility.IsNullOrWhitespace(form.ProcessHandler.GatewayResponse))
                    {
                        EventLogger.Log.LogStatus("Operation cancelled");
                        ret = EventLogger.Log.ClientResponse;
                        return ret;
                    }
                    else
                    {
                        return Utility.FormatXml(form.ProcessHandler.GatewayResponse);
                    }
                }
                if (_parameters["Client_Operation"] == "DTG")
                {
                    form.ShowDtg(xmlText, _parameters);
                    
                    // For the direct route, only null marks failure; an empty reply is still
                    // passed on to formatting.
                    if (form.ProcessHandler.GatewayResponse == null)
                    {
                        return EventLogger.Log.ClientResponse;
                    }

                    return Utility.FormatXml(form.ProcessHandler.GatewayResponse);
                }

                if (_parameters["Client_Operation"] == "OTK")
                {
                    form.ProcessHandler.GetOtk(xmlText, _parameters, out ret);
                }
                else
                {
                    //Not sure how we'd get here, but we have been protected...
                    EventLogger.Log.LogError("No valid client operation specified.");
                    ret = EventLogger.Log.ClientResponse;
                }
                
                return ret;
            }
            catch (Exception ex)
            {
                EventLogger.Log.LogException(ex, true);
                return EventLogger.Log.ClientResponse;
            }
            finally
            {
                // Closing releases the handle kept open by IsAlreadyRunning, so another instance
                // can start after this request.
                if (_mutex != null)
                {
                    _mutex.Close();
                }
            }
            
        }

        /// <summary>
        /// Returns a value from a xml string, providing it contains the xml object. Null if not found. Returns null with an exception.
        /// </summary>
        /// <param name="tagName">The xml tag you are looking for</param>
        /// <param name="xmlText">The source xml to look in</param>
        /// <returns></returns>
        public static string GetValueByTagName(string tagName, string xmlText)
        {
            try
            {
                // Returns only the first matching element's text, searching at any depth.
                EventLogger.Log.Open("GalviTra", LogWrapFrequency.Never);

                var xmlDoc = new XmlDocument();
                xmlDoc.LoadXml(xmlText);

                var workingNodes = xmlDoc.GetElementsByTagName(tagName);

                if (workingNodes.Count == 0)
                {
                    return null;
                }

                return workingNodes[0].InnerText;
            }
            catch (Exception ex)
            {
                EventLogger.Log.LogException(ex, true);
                return null;
            }
        }

        /// <summary>
        /// Checks to make sure the input meets absolute minimum requirments.
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        private static bool IsDataClean(string input)
        {
            if (Utility.IsNullOrWhitespace(input))
            {
                EventLogger.Log.LogError("No input parameters provided");
                return false;
            }
            return true;
        }
    }

#endif

    /// <summary>
    /// This is the gateway wrapper class.
    /// </summary>
    public class Gateway
    {
        /// <summary>
        /// Returns the correct gateway url based on the TestMode registry value.
        /// </summary>
        /// <returns></returns>
        private static string GetGatewayUrl(string port)
        {
            
            string baseUrl = null;

            string testMode = CrossPlatformUtilities.GetRegistryString(RegistryToUse.HKeyLocalMachine, @"Software\XLCloud",
                "TestMode");

            // TestMode picks the host; any value other than Test, Dev or Cert, including a missing
            // value, selects the production host. Dev and Cert add a default port only when the
            // caller gave none.
            if (testMode == "Test")
            {
                baseUrl = "https://test.txn-service.example";
            }
            else if (testMode == "Dev")
            {
                baseUrl = "https://test.txn-service.example";
                if (port == null)
                {
                    port = "27706";
                }
            }
            else if (testMode == "Cert")
            {
                baseUrl = "https://test.txn-service.example";
                if (port == null)
                {
                    port = "25706";
                }
            }
            else
            {
                baseUrl = "https://gw.txn-service.example";
            }

            var urlFromRegistry = CrossPlatformUtilities.GetRegistryString(RegistryToUse.HKeyLocalMachine, @"Software\XLCloud",
                "URL");

            // A registry URL replaces the computed one only if it names the remote-post host, and
            // it then ignores the port.
            if (!string.IsNullOrEmpty(urlFromRegistry) && urlFromRegistry.ToUpper().Contains("REMOTE-POST.EXAMPLE"))
            {
                return urlFromRegistry;
            }

            if (port != null)
            {
                return baseUrl + ":" + port + "/x-chargeweb.dll";
            }

            return baseUrl + "/x-chargeweb.dll";

        }

        private static HashSet<string> _sensitiveFields;

        /// <summary>
        /// Names compare case-insensitively, so /acctnum is removed just like /AcctNum.
        /// </summary>
        private static HashSet<string> SensitiveFields
        {
            get
            {
                if (_sensitiveFields == null)
                {
                    _sensitiveFields = new HashSet<string>(StringComparer.InvariantCultureIgnoreCase);
                    _sensitiveFields.Add("CardCode");
                    _sensitiveFields.Add("Track");
                    _sensitiveFields.Add("AcctNum");
                }
                return _sensitiveFields;
            }
        }
        private HttpWebRequest _gatewayRequest;
        private bool _running;
        private bool _cancel;

        /// <summary>
        /// Stops the current gateway call.
        /// </summary>
        internal void Abort()
        {
            
            // Abort only acts while a post is running and the request is not yet answered; _cancel
            // then keeps the resulting exception out of the error log.
            if (_running && _gatewayRequest != null)
            {
                _gatewayRequest.Abort();
                _cancel = true;
            }
        }

        /// <summary>
        /// Replaces the authentication key in an xml string so it can be logged.
        /// </summary>
        private static string MaskAuthKey(string xml)
        {
            if (string.IsNullOrEmpty(xml))
            {
                return xml;
            }
            // The AuthKey value is masked before logging; other element values are logged as sent.
            return Regex.Replace(xml, "<AuthKey>[^<]*</AuthKey>", "<AuthKey>****</AuthKey>");
        }

        /// <summary>
        /// Posts the information to the gateway
        /// </summary>
        /// <param name="gatewayPostDataString">Complete XML data string</param>
        /// <param name="log">Whether or not to send log events to the event log</param>
        /// <param name="response">Output string</param>
        /// <returns>A logical value indicating whether or not a post was made.</returns>
        internal bool Post(string gatewayPostDataString, string customUrl, bool log, out string response)
        {
            // The log argument is not passed on; this overload always logs and uses the default
            // port.
            return Post(gatewayPostDataString, customUrl, null, true, out response);
        }

        internal bool Post(string gatewayPostDataString, string customUrl, string port, bool log, out string response)
        {
            try
            {
                _running = true;

                string gateway = null;

                // A custom URL is used only if it names the remote-post host; otherwise the
                // registry-based URL applies.
                if (!string.IsNullOrEmpty(customUrl) && customUrl.ToUpper().Contains("REMOTE-POST.EXAMPLE"))
                {
                    gateway = customUrl;
                }
                else
                {
                    gateway = GetGatewayUrl(port);
                }

                _gatewayRequest = (HttpWebRequest)WebRequest.Create(gateway);
                _gatewayRequest.KeepAlive = false;
                _gatewayRequest.Timeout = 60000;
                _gatewayRequest.Method = "POST";

                EventLogger.Log.LogStatus("URL: " + gateway);

                // The body is encoded as ASCII, so any non-ASCII character is sent as '?'.
                var gatewayBytePostData = Encoding.ASCII.GetBytes(gatewayPostDataString);

                //Post back the clients XML to the gateway.
                _gatewayRequest.ContentType = "application/xml";

                //Sets the content length to the length of the clients xml string in bytes
                _gatewayRequest.ContentLength = gatewayBytePostData.Length;

                EventLogger.Log.LogStatus("Response sent: " + Environment.NewLine + Utility.FormatXml(MaskAuthKey(gatewayPostDataString)));

                //Stream object for the gateway reguest
                var gatewayRequestStream = _gatewayRequest.GetRequestStream();

                //Pass the siteXML to the gateway
                gatewayRequestStream.Write(gatewayBytePostData, 0, gatewayBytePostData.Length);

                //Close the stream object.
                gatewayRequestStream.Close();

                //Get the response the gateway.
                var readWebResponse = _gatewayRequest.GetResponse();
                // The request is cleared once a response arrives, so a later Abort has nothing to
                // cancel.
                _gatewayRequest = null;
                gatewayRequestStream = readWebResponse.GetResponseStream();
                
                if (gatewayRequestStream == null)
                {
                    response = null;
                    EventLogger.Log.LogError("Gateway connection failed:  no response stream received.");
                    return false;
                }

                string charset = ((HttpWebResponse)readWebResponse).CharacterSet;
                // The reply is decoded with the server's charset when one is given, or with the
                // system default otherwise.
                Encoding encode = string.IsNullOrWhiteSpace(charset) ? Encoding.Default : Encoding.GetEncoding(charset);
                var gatewayReadStream = new StreamReader(gatewayRequestStream, encode);

                //Report back the response from the gateway
                response = gatewayReadStream.ReadToEnd();

                EventLogger.Log.LogStatus("Response received: " + Environment.NewLine + Utility.FormatXml(response));

                gatewayReadStream.Close();
                gatewayRequestStream.Close();
                EventLogger.Log.LogStatus("Connection to Gateway successful.");
                return true;
            }
            catch (Exception ex)
            {
                if (_cancel)
                {
                    response = null;
                    return false;
                }
                // On failure, response is null and false is returned; exceptions never reach the
                // caller.
                response = null;
                EventLogger.Log.LogException(ex, true);
            }
            finally
            {
                _running = false;
            }

            return false;
        }

        /// <summary>
        /// Returns a dictionary of inputted name/values
        /// </summary>
        /// <param name="parameters">strings containing name value pairs and sent to the client via the command line</param>
        /// <param name="xmlText"></param>
        /// <returns></returns>
        public static Dictionary<string, string> GetParameters(string parameters, out string xmlText)
        {

            var returnDictionary = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);
            var stringBuilder = new StringBuilder();
            var settings = new XmlWriterSettings();
            settings.Indent = true;
            // Write simple elements. The WriteString method
            // expands the entities as it writes the text.
            using (var writer = XmlWriter.Create(stringBuilder, settings))
            {
                writer.WriteStartDocument();
                writer.WriteStartElement("GatewayRequest");

                var items = Utility.SplitOnSpace(parameters);

                foreach (var item in items)
                {
                    //Make sure we don't have a null or empty set
                    if (Utility.IsNullOrWhitespace(item))
                    {
                        EventLogger.Log.LogWarning("Input parameter contains a blank parameter.");
                        continue;
                    }

                    //get the parameter name
                    var paramName = Utility.Before(item, ":").Trim("\" ".ToCharArray());

                    //Get the parameter value
                    var paramValue = Common.Utilities.Utilities.StringUtilities.ConvertStringCharactersFromCustomEscape(Utility.After(item, ":").Trim("\" ".ToCharArray()));

                    //make sure it starts with a parameter character
                    if (!paramName.StartsWith("/"))
                    {
                        EventLogger.Log.LogWarning("Invalid parameter " + paramName);
                        continue;
                    }

                    //Remove the parameter character
                    paramName = paramName.Substring(1, paramName.Length - 1);

                    
                    // For receipt line items, a pipe marks a line break because the input line has
                    // no newlines.
                    if (paramName.ToUpper() == "RECEIPTLINEITEMS")
                    {
                        paramValue = paramValue.Replace("|","\n");
                    }
                    

                    //make sure we don't have empty parameter names, and that we haven't already see the parameter name 
                    if (paramName != string.Empty && !returnDictionary.ContainsKey(paramName))
                    {
                        // Sensitive fields go neither into the dictionary nor into the XML, so the
                        // duplicate check cannot see them.
                        if (SensitiveFields.Contains(paramName))
                        {
                            EventLogger.Log.LogWarning("Field containing sensitive data has been removed: " + paramName);
                            continue;
                        }

                        returnDictionary.Add(paramName, paramValue);

                        // Client_ parameters steer this program and are kept out of the gateway
                        // XML. Every other name becomes an element, so a name that is not a valid
                        // XML name makes the writer throw.
                        if (!paramName.ToUpper().StartsWith("CLIENT_"))
                        {
                            writer.WriteStartElement(paramName.Trim());
                            // The value is escaped first and then written raw, which avoids the
                            // writer escaping it a second time.
                            writer.WriteRaw(new XmlUtilities().ConvertCharactersToXmlEscaped(paramValue.Trim()));
                            writer.WriteEndElement();
                        }

                    }
                    else if (paramName != string.Empty && returnDictionary.ContainsKey(paramName))
                    {
                        EventLogger.Log.LogWarning("Repeated Field ignored: " + paramName);
                    }
                }
                writer.WriteEndElement();
                writer.WriteEndDocument();
            }

            xmlText = stringBuilder.ToString();
            return returnDictionary;
        }

        /// <summary>
        /// Returns a logical value indicating whether or not the data provided by the merchant contains the necessary values.
        /// </summary>
        /// <param name="parameters">Parameters containing a dictionary of the important parameters to be tested</param>
        /// <param name="missingFields">A list of the missing fields above, separated by commas</param>
        /// <returns></returns>
        public static bool ValidateRequiredFields(Dictionary<string, string> parameters, out string missingFields)
        {
            // returnVal here means a field is missing. The names are joined by ", ", and the
            // message is cleared on success.
            missingFields = "Missing required fields: ";
            bool returnVal = false;

            if (!parameters.ContainsKey("Client_Operation") || Utility.IsNullOrWhitespace(parameters["Client_Operation"]))
            {
                returnVal = true;
                missingFields += "Client_Operation";
            }

                      
            // When Function is present, XWebID and TerminalID are not required.
            if (!parameters.ContainsKey("Function"))
            {
                if (!parameters.ContainsKey("XWebID") || Utility.IsNullOrWhitespace(parameters["XWebID"]))
                {
                    if (returnVal)
                    {
                        missingFields += ", ";
                    }
                    returnVal = true;
                    missingFields += "XWebId";
                }
                if (!parameters.ContainsKey("TerminalID") || Utility.IsNullOrWhitespace(parameters["TerminalID"]))
                {
                    if (returnVal)
                    {
                        missingFields += ", ";
                    }
                    missingFields += "TerminalID";
                    returnVal = true;
                }
            }

            if (!parameters.ContainsKey("SpecVersion") || Utility.IsNullOrWhitespace(parameters["SpecVersion"]))
            {
                if (returnVal)
                {
                    missingFields += ", ";
                }
                missingFields += "SpecVersion";
                returnVal = true;
            }

            if (returnVal)
            {
                return false;
            }

            missingFields = string.Empty;
            return true;
        }
    }
}
