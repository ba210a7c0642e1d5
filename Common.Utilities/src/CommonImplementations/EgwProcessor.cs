/*
 * Turns a space-separated list of /Name:value parameters into a GatewayRequest XML document, posts
 * it to a gateway URL and returns the response body as text. ProcessRequest drives the flow.
 * FormatRequest, using SplitOnSpace, Before and After, builds the XML and a case-insensitive
 * parameter dictionary. The Client_ entries of that dictionary choose the URL through GetCustomUrl
 * or GetGatewayUrl, and FormatXml only pretty-prints text for the log. Gateway selection also
 * depends on the stored TestMode setting and on the build flag tracker taken from the Ioc
 * container.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Linq;
using Common.Utilities.CommonInterfaces;
using Common.Utilities.Logging;
using Common.Utilities.Settings;
using System.Text;

namespace Common.Utilities.CommonImplementations
{
    internal class EgwProcessor : IProcessor
    {
        private readonly GenericLogger _log;
        private static HashSet<string> _sensitiveFields;

        public EgwProcessor(GenericLogger log)
        {
            _log = log;
            // The logger is forced to DebugDetail whatever level the caller gave it.
            _log.CurrentLevel = LoggingLevel.DebugDetail;
            // This setting is process-wide, so it applies to every HttpWebRequest created
            // afterward in the application domain, not only to this class's requests.
            System.Net.ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
        }

        public  string ProcessRequest(string request)
        {
            try
            {
                Dictionary<string, string> rawParameters;

                // The dictionary comes back even when the XML is empty. Its lookups ignore case,
                // so client_port and Client_Port are the same key.
                var xmlRequest = FormatRequest(request, out rawParameters);

                // Only blank input yields an empty string here. Input whose fields were all
                // dropped still produces an empty GatewayRequest element, and that element is
                // sent.
                if (string.IsNullOrWhiteSpace(xmlRequest))
                {
                    return string.Empty;
                }

                string url;

                string portValue = null;
                string customURL = null;

                if (rawParameters.ContainsKey("Client_CustomURL"))
                {
                    customURL = rawParameters["Client_CustomURL"];
                }
                if (rawParameters.ContainsKey("Client_Port"))
                {
                    portValue = rawParameters["Client_Port"];
                }

                // A custom URL is honored only when it names the txnhub domain, compared in upper
                // case. Any other custom URL is ignored, and the TestMode setting plus Client_Port
                // decide the address.
                if (!(string.IsNullOrEmpty(customURL)) && customURL.ToUpper().Contains("TXNHUB.EXAMPLE"))
                {


                   url = GetCustomUrl(customURL);
                }
                else
                {
                     url = GetGatewayUrl(portValue);
                }


                _gatewayRequest = (HttpWebRequest)WebRequest.Create(url);
                _gatewayRequest.KeepAlive = false;
                // 60000 ms means GetRequestStream and GetResponse each give up after 60 seconds
                // and throw, which lands in the catch below.
                _gatewayRequest.Timeout = 60000;
                _gatewayRequest.Method = "POST";

                _log.LogStatus("URL: " + url);

                // ASCII encoding turns each non-ASCII character into '?', so ContentLength equals
                // the character count of the XML.
                byte[] sendData = Encoding.ASCII.GetBytes(xmlRequest);
                _gatewayRequest.ContentType = "application/xml";
                _gatewayRequest.ContentLength = sendData.Length;

                // FormatXml returns null for text that does not parse, and then only the label is
                // logged.
                _log.LogStatus("Response sent: " + Environment.NewLine + FormatXml(xmlRequest));
                var dataStream = _gatewayRequest.GetRequestStream();
                dataStream.Write(sendData, 0, sendData.Length);
                dataStream.Close();

                // receive
                var original = _gatewayRequest.GetResponse();
                // GetResponse throws WebException for error statuses and timeouts. The field is
                // cleared once a response exists.
                _gatewayRequest = null;
                dataStream = original.GetResponseStream();
                if (dataStream == null)
                {

                    _log.LogError("Gateway connection failed:  no response stream received.");
                    return string.Empty;
                }

                var characterSet = ((HttpWebResponse)original).CharacterSet;

                // The charset from the response's Content-Type header decides decoding. Without
                // one, the system default code page is used.
                var encoding = string.IsNullOrWhiteSpace(characterSet) ? Encoding.Default : Encoding.GetEncoding(characterSet);

                var reader = new System.IO.StreamReader(dataStream, encoding);
                var response = reader.ReadToEnd();

                _log.LogStatus("Response received: " + Environment.NewLine + FormatXml(response));

                reader.Close();
                dataStream.Close();

                _log.LogStatus("Connection to Gateway successful.");

                return response;
            }
            catch (Exception e)
            {
                // Callers get an empty string for every failure, the same value they get for blank
                // input.
                _log.LogException(e, true);
                return string.Empty;
            }
        }

        /// <summary>
        /// A set of case insensitive fields whose values should never be logged, but may be processed
        /// </summary>
        private static HashSet<string> SensitiveFields
        {
            get
            {
                if (_sensitiveFields == null)
                {
                    // Created on first use. Names match ignoring case, so cardcode or TRACK are
                    // dropped as well.
                    _sensitiveFields = new HashSet<string>(StringComparer.InvariantCultureIgnoreCase) { "CardCode", "Track", "AcctNum" };
                }
                return _sensitiveFields;
            }
        }

        public static string FormatXml(string inputXml)
        {
            string formattedXml;
            try
            {
                var document = new System.Xml.XmlDocument();
                // A null resolver stops parsing from fetching external DTDs or entities.
                document.XmlResolver = null;
                document.Load(new System.IO.StringReader(inputXml));

                var sb = new StringBuilder();
                using (var writer = new System.Xml.XmlTextWriter(new System.IO.StringWriter(sb)))
                {
                    writer.Formatting = System.Xml.Formatting.Indented;
                    // Write the XML into a formatting XmlTextWriter
                    document.Save(writer);
                    formattedXml = sb.ToString();
                }

            }
            catch
            {
                // Any parse failure yields null instead of throwing, so callers that only log the
                // result cannot fail here.
                formattedXml = null;
            }

            return formattedXml;
        }

        /// <summary>
        /// Does the same work as FormatRequest with the outputs swapped: the dictionary is returned
        /// and the XML goes to the out parameter.
        /// </summary>
        internal Dictionary<string, string> GetParameters(string request, out string xmlParameters)
        {
            Dictionary<string, string> parameters;
            xmlParameters = FormatRequest(request, out parameters);
            return parameters;
        }

        /// <summary>
        /// Example: /Amount:10.00 /CardHolderName:"Joe Smith" /Client_Port:29706 splits into three
        /// tokens. Each name loses its leading slash and all three enter the dictionary. Only
        /// Amount and CardHolderName become child elements of GatewayRequest, because Client_
        /// fields steer the request and are not sent.
        /// </summary>
        internal string FormatRequest(string parameters, out Dictionary<string, string> parametersFound)
        {
            // The dictionary is created before the blank check, so callers always get a non-null
            // instance.
            parametersFound = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);
            if (string.IsNullOrWhiteSpace(parameters)) return string.Empty;

            var sb = new StringBuilder();
            var xmlSettings = new System.Xml.XmlWriterSettings();
            xmlSettings.Indent = true;

            using (System.Xml.XmlWriter writer = System.Xml.XmlWriter.Create(sb, xmlSettings))
            {
                writer.WriteStartDocument();
                writer.WriteStartElement("GatewayRequest");
                string name, val;
                foreach (var inputfield in SplitOnSpace(parameters))
                {
                    if (string.IsNullOrWhiteSpace(inputfield))
                    {
                        _log.LogWarning("Input parameter contains a blank parameter.");
                        continue;
                    }
                    name = Before(inputfield, ":").Trim("\" ".ToCharArray());
                    val = Common.Utilities.Utilities.StringUtilities.ConvertStringCharactersFromCustomEscape(After(inputfield, ":").Trim("\" ".ToCharArray()));
                    
                    // Tokens without a leading slash are skipped and never added, even when they
                    // contain a colon.
                    if (!name.StartsWith("/"))
                    {
                        _log.LogWarning("Invalid parameter " + name);
                        continue;
                    }
                    name = name.Substring(1, name.Length - 1);

                    if (name.ToUpper() == "RECEIPTLINEITEMS")
                    {
                        // Pipes in ReceiptLineItems become newline characters in the value that is
                        // sent.
                        val = val.Replace("|", "\n");
                    }


                    // The first occurrence of a name wins. Later ones, in any letter case, are
                    // dropped with a warning. An empty name, from a bare slash, is dropped without
                    // a warning.
                    if (name == "" || parametersFound.ContainsKey(name))
                    {
                        if (name != "" && parametersFound.ContainsKey(name))
                        {
                            _log.LogWarning("Repeated Field ignored: " + name);
                        }
                        continue;
                    }

                    // Sensitive fields are not logged by value, not sent and not kept in the
                    // dictionary.
                    if (SensitiveFields.Contains(name))
                    {
                        _log.LogWarning("Field containing sensitive data has been removed: " + name);
                        continue;
                    }

                    // A field whose value is blank after trimming and unescaping is dropped, so
                    // /Amount: on its own sends nothing.
                    if (string.IsNullOrWhiteSpace(name) || string.IsNullOrWhiteSpace(val))
                    {
                        _log.LogWarning("Field containing empty data has been removed: " + name);
                        continue;
                    }

                    parametersFound.Add(name, val);

                    //don't process the custom inputfields.
                    if (name.ToUpper().StartsWith("CLIENT_")) continue;

                    writer.WriteStartElement(name.Trim());
                    //use raw so the xml data won't be read as escaped xml or other xml items.
                    writer.WriteRaw(new Common.Utilities.Utilities.XmlUtilities().ConvertCharactersToXmlEscaped(val.Trim()));
                    writer.WriteEndElement();
                }
                writer.WriteEndElement();
                writer.WriteEndDocument();
            }
            return sb.ToString();
        }

        /// <summary>
        /// Example: Before("/Amount:10", ":") gives "/Amount". With no match the whole value is
        /// returned, so a token without a colon is treated as all name.
        /// </summary>
        public static string Before(string value, string a)
        {
            // Return substring of everything before `a`.
            if (value == null)
            {
                return null;
            }

            if (a == null)
            {
                return value;
            }

            int posA = value.IndexOf(a, StringComparison.Ordinal);
            if (posA == -1)
            {
                return value;
            }
            return value.Substring(0, posA);
        }

        /// <summary>
        /// Example: After("/A:b:c", ":") gives "b:c". With no match, or a separator at the very
        /// end, the result is empty, and FormatRequest then drops the field as having an empty
        /// value.
        /// </summary>
        public static string After(string value, string a)
        {
            // Returns substring of everything after `a`.
            if (value == null)
            {
                return null;
            }

            if (a == null)
            {
                return value;
            }

            int posA = value.IndexOf(a, StringComparison.Ordinal);
            if (posA == -1)
            {
                return "";
            }
            int adjustedPosA = posA + a.Length;
            if (adjustedPosA >= value.Length)
            {
                return "";
            }
            return value.Substring(adjustedPosA);
        }

        /// <summary>
        /// Splits on spaces, tabs and line breaks outside double quotes. Quote characters toggle
        /// quoting and are not kept. A backslash is dropped and makes the next quote or backslash
        /// literal, but an escaped whitespace character still splits. Example: /Name:"Joe Smith"
        /// gives /Name:Joe Smith. Each piece is trimmed and blank pieces are discarded. A null line
        /// throws.
        /// </summary>
        public static List<string> SplitOnSpace(string line)
        {
            //This handles escaped text to allow for spaces and quotes in text.  i.e.  CardHolderName:Joe\"s Pizza
            var inputQuoted = line.ToCharArray();
            var result = new List<string>();
            var inQuotes = false;
            var escaped = false;
            var current = "";
            foreach (var item in inputQuoted)
            {
                if (item == '"' && inQuotes && !escaped)
                {
                    inQuotes = false;
                    continue;
                }
                if (item == '"' && !escaped)
                {
                    inQuotes = true;
                    continue;
                }
                // The escaped flag lasts for exactly one character, since every other character
                // resets it in the else branch.
                if (item == '\\' && !escaped)
                {
                    escaped = true;
                    continue;
                }
                else
                {
                    escaped = false;
                }
                if (item == ' ' || item == '\t' || item == '\n' || item == '\r')
                {
                    if (inQuotes == false)
                    {
                        if (!string.IsNullOrWhiteSpace(current))
                        {
                            result.Add(current.Trim());
                        }
                        current = "";
                        continue;
                    }
                }
                current += item;

            }
            if (!string.IsNullOrWhiteSpace(current))
            {
                result.Add(current.Trim());
            }

            return result;
        }

        /// <summary>
        /// Holds a request only while ProcessRequest is between creating it and receiving the
        /// response.
        /// </summary>
        HttpWebRequest _gatewayRequest;

        internal static string GetGatewayUrl(string port)
        {

            string gatewayHost = string.Empty;

            var testMode = SettingsAccess.Settings.Read(@"Software\XLCloud\TestMode", Settings.SettingScope.User);
            var isDebug = Settings.Mode.isDebug;

            var portValue = port;

            switch (testMode)
            {
                case "Test":
                    gatewayHost = @"https://test.cardlink.example";
                    break;

                case "PQA1":
                    gatewayHost = @"https://nw-egw01.pqa.txnhub.example";
                    if (portValue == null)
                    {
                        portValue = "29706";
                    }
                    break;

                // PQA2 and Cert share one host and one default port.
                case "PQA2":
                case "Cert":
                    gatewayHost = @"https://nw-egw02.pqa.txnhub.example";
                    if (portValue == null)
                    {
                        portValue = "29706";
                    }
                    break;

                case "PQA3":
                    gatewayHost = @"https://nw-egw-nightly01.pqa.txnhub.example";
                    if (portValue == null)
                    {
                        portValue = "29706";
                    }
                    break;

                case "PQA4":
                    gatewayHost = @"https://nw-egw-nightly02.pqa.txnhub.example";
                    if (portValue == null)
                    {
                        portValue = "29706";
                    }
                    break;

                case "PQA5":
                    gatewayHost = @"https://nw-egw-patch01.pqa.txnhub.example";
                    if (portValue == null)
                    {
                        portValue = "29706";
                    }
                    break;

                case "QA":
                    gatewayHost = @"https://nw-egw01.qa.txnhub.example";
                    if (portValue == null)
                    {
                        portValue = "28706";
                    }
                    break;
                
               


                case "Custom":
                    var customUrl = SettingsAccess.Settings.Read(@"Software\XLCloud\CustomURL", Settings.SettingScope.User);
                    // The stored custom host is used only when Mode.isDebugSecure is set and the
                    // setting is not blank. Otherwise the test host is used.
                    if (Settings.Mode.isDebugSecure && !string.IsNullOrWhiteSpace(customUrl))
                    {
                        gatewayHost = customUrl;
                    }
                    else
                    {
                        gatewayHost = @"https://test.cardlink.example";
                    }
                    
                    break;
                // For any other or missing TestMode, non-debug builds target the production host.
                // An alpha build, as reported by the build flag tracker, is sent to the test host
                // whatever the debug mode.
                default:

                    if (!isDebug)
                    {
                        gatewayHost = @"https://gw.cardlink.example";
                    }

                    
                    if (Ioc.Container.Get<IBuildFlagTracker>().IsAlpha)
                    {
                        gatewayHost = @"https://test.cardlink.example";
                    }

                    break;
            }

            // With no port, the URL uses the default port of its scheme.
            if (portValue == null)
            {
                return gatewayHost + "/x-chargeweb.dll";
            }

            return gatewayHost + ":" + portValue + "/x-chargeweb.dll";
        }


        /// <summary>
        /// Returns the given URL unchanged when it contains the txnhub domain and, for alpha
        /// builds, does not contain the WS.TXNHUB.EXAMPLE/HOSTPAYSERVICE path. Every comparison is
        /// made in upper case. In all other cases it logs an error and returns the error message
        /// text in place of a URL.
        /// </summary>
        internal  string GetCustomUrl(string customUrl)
        {

            if (customUrl.ToUpper().Contains("TXNHUB.EXAMPLE"))

            {
                if (!(Ioc.Container.Get<IBuildFlagTracker>().IsAlpha))
                {
                    return customUrl;
                }
                else//Alpha builds cannot send transactions to production.
                {
                    if (!(customUrl.ToUpper().Contains("WS.TXNHUB.EXAMPLE/HOSTPAYSERVICE")))
                    {
                        return customUrl;
                    }

                }
            }
                _log.LogError("Custom URL Supplied is invalid");
                return "Custom URL Supplied is invalid";
            
           

        }

    }
}
