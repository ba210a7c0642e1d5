using System.Security;
using System.Xml;
using static VelraLio.Hardware.PinPad.Helper.Utility;

namespace VelraLio.Hardware.PinPad.Devices.Virtual
{
    using System;
    using System.Text;
    using System.Collections.Generic;
    using Common.Utilities.CommonInterfaces;

    /// <summary>
    /// This class will parse the DeviceResponses.xml file. 
    /// A user can view all the supported methods and supported features by viewing the DeviceResponses.xml file. 
    /// Each method will have a response code associated with it.  
    /// Each method can also have one or more data responses associated with it.  
    /// When the method is called, the response code will be returned and all the data provided with it. 
    /// </summary>
    internal class VirtualDeviceResponseParser : IVirtualDeviceResponseParser
    {
        #region Parser Logic

        private readonly ICommonIo _io;
        private readonly string FileName;
        private string _xmlData;
        /// <summary>
        /// The file is read at most once per instance; later edits to DeviceResponses.xml are not
        /// seen until a new parser is created.
        /// </summary>
        private string XmlData => _xmlData ?? (_xmlData = GetXmlData());

        public VirtualDeviceResponseParser(ICommonIo io)
        {
            _io = io;
            FileName = _io.Path.Combine(Common.Utilities.Utilities.CrossPlatformUtilities.GetCommonApplicationFolder(),
                "XpressLink2",
                "PinPadDevice",
                "VirtualDevice",
                "DeviceResponses.xml");
        }

        /// <summary>
        /// Any read failure, not only a missing file, falls through to writing a fresh default file
        /// over the same path.
        /// </summary>
        private string GetXmlData()
        {
            try
            {
                return _io.File.ReadAllText(FileName);
            }
            catch 
            {
                return GenerateDefaultFile(FileName);
            }
        }
        private bool prompted;

        /// <summary>
        /// Builds the default response set, saves it indented, then reads it back so the cached
        /// text matches what is on disk. Returns an empty string on any failure, which makes every
        /// later LoadXml throw and every lookup fall back to its not-found result.
        /// </summary>
        private string GenerateDefaultFile(string fileName)
        {
            try
            {
                var xmlresponses = new XmlDocument();
                var xmlDeclaration = xmlresponses.CreateXmlDeclaration("1.0", "UTF-8", null);
                // DocumentElement is still null here, so the declaration is inserted as the first
                // child of the empty document.
                var root = xmlresponses.DocumentElement;
                xmlresponses.InsertBefore(xmlDeclaration, root);
                // <root>
                XmlElement xmlDeviceResponses = xmlresponses.CreateElement("DeviceResponses");
                // The DeviceResponses element becomes the document root, which is why
                // DocumentElement is non-null further down.
                xmlresponses.AppendChild(xmlDeviceResponses);

                //  <Response MethodName,"SupportsFeature" Sequence="All">
                xmlDeviceResponses.InnerXml = GetDefaultSupportedFeatures();


                //  <Response MethodName="ValidateDevice" Sequence="All">
                XmlElement xmlValidateDevice = xmlresponses.CreateElement("Response");
                xmlValidateDevice.SetAttribute("MethodName", "ValidateDevice");
                xmlValidateDevice.SetAttribute("Sequence", "All");

                //         <ResponseCode>
                xmlValidateDevice.InnerXml = "<ResponseCode>" + ResponseCodes.Success.ToString() + "</ResponseCode>";

                //  <Response MethodName="CheckForDeviceUpdate" Sequence="All">
                XmlElement xmlDeviceUpdates = xmlresponses.CreateElement("Response");
                xmlDeviceUpdates.SetAttribute("MethodName", "CheckForDeviceUpdate");
                xmlDeviceUpdates.SetAttribute("Sequence", "All");

                //         <ResponseCode>
                var xmlDeviceUpdatesResponseCode = "<ResponseCode>" + ResponseCodes.Success.ToString() + "</ResponseCode>";
                //         <MethodSpecificData>
                var xmlDeviceUpdatesMethodSpecificData = "<MethodSpecificData><UpdateAvailable>" + false.ToString() + "</UpdateAvailable><UpdateRequired>" + false.ToString() + "</UpdateRequired></MethodSpecificData>";
                xmlDeviceUpdates.InnerXml = $"{xmlDeviceUpdatesResponseCode}" + $"{xmlDeviceUpdatesMethodSpecificData}";

                //  <Response MethodName="VerifyConnectedDevice" Sequence="All">
                XmlElement xmlVerifyConnectedDevice = xmlresponses.CreateElement("Response");
                xmlVerifyConnectedDevice.SetAttribute("MethodName", "VerifyConnectedDevice");
                xmlVerifyConnectedDevice.SetAttribute("Sequence", "All");

                //         <ResponseCode>
                var xmlVerifyConnectedDeviceResponseCode = "<ResponseCode>" + ResponseCodes.Success.ToString() + "</ResponseCode>";
                //         <MethodSpecificData>
                var xmlVerifyConnectedDeviceMethodSpecificData = "<MethodSpecificData><DeviceCorrect>" + true.ToString() + "</DeviceCorrect></MethodSpecificData>";
                xmlVerifyConnectedDevice.InnerXml = $"{xmlVerifyConnectedDeviceResponseCode}" + $"{xmlVerifyConnectedDeviceMethodSpecificData}";

                //  <Response MethodName="VerifyDeviceForms" Sequence="All">
                XmlElement xmlVerifyDeviceForms = xmlresponses.CreateElement("Response");
                xmlVerifyDeviceForms.SetAttribute("MethodName", "VerifyDeviceForms");
                xmlVerifyDeviceForms.SetAttribute("Sequence", "All");

                //         <ResponseCode>
                var xmlVerifyDeviceFormsResponseCode = "<ResponseCode>" + ResponseCodes.Success.ToString() + "</ResponseCode>";
                
                xmlVerifyDeviceForms.InnerXml = $"{xmlVerifyDeviceFormsResponseCode}";

                //  <Response MethodName="VerifyEmvCapkSettings" Sequence="All">
                XmlElement xmlVerifyCapkSettings = xmlresponses.CreateElement("Response");
                xmlVerifyCapkSettings.SetAttribute("MethodName", "VerifyEmvCapkSettings");
                xmlVerifyCapkSettings.SetAttribute("Sequence", "All");

                //         <ResponseCode>
                var xmlVerifyCapkSettingsResponseCode = "<ResponseCode>" + ResponseCodes.Success.ToString() + "</ResponseCode>";

                xmlVerifyCapkSettings.InnerXml = $"{xmlVerifyCapkSettingsResponseCode}";


                // Setting InnerXml above replaced the root's children with the SupportsFeature
                // response, so the remaining responses are appended after it.
                if (xmlresponses.DocumentElement != null)
                {
                    xmlresponses.DocumentElement.AppendChild(xmlValidateDevice);
                    xmlresponses.DocumentElement.AppendChild(xmlDeviceUpdates);
                    xmlresponses.DocumentElement.AppendChild(xmlVerifyConnectedDevice);
                    xmlresponses.DocumentElement.AppendChild(xmlVerifyDeviceForms);
                    xmlresponses.DocumentElement.AppendChild(xmlVerifyCapkSettings);
                }
                    //</Root>
                    var xVirtualDeviceResponses = new VirtualDeviceRecorder();
                xVirtualDeviceResponses.SaveFormatedXmlToFile(xmlresponses, fileName);
                return _io.File.ReadAllText(fileName);
            }
            catch (Exception ex)
            {
                Log.LogError(ex.ToString());
                return string.Empty;
            }
        }
        /// <summary>
        /// Returns a raw XML fragment with one Feature element per entry, sorted by name so the
        /// generated file has a stable order. The leading blank line and fixed indentation only
        /// affect how the fragment reads before the document is reformatted on save.
        /// </summary>
        internal static string GetDefaultSupportedFeatures()
        {
            var sb = new StringBuilder();
            // Each enum name is written as a FeatureName attribute value, so renaming a Features
            // member changes what the default file offers.
            List<string> featureList = new List<string> { Features.Init.ToString() , Features.Close.ToString() , Features.TestDevice.ToString() , Features.RcmDevices.ToString() };
            featureList.Sort();
            sb.AppendLine();
            sb.AppendLine(@"  <Response MethodName=""SupportsFeature"" Sequence=""All"">");
            sb.AppendLine(@"    <ResponseCode>Success</ResponseCode>");
            sb.AppendLine(@"    <MethodSpecificData>");
            sb.AppendLine(@"      <FeatureList>");
            foreach (string feature in featureList)
            {
                sb.AppendLine(@"        <Feature FeatureName=""" + feature + @""" Support=""True"" />");
            }
            sb.AppendLine(@"      </FeatureList>");
            sb.AppendLine(@"    </MethodSpecificData>");
            sb.AppendLine(@"  </Response>");
            return sb.ToString();
        }

        /// <summary>
        /// This method will parse the xml txt file and find the method in the file that is passed in. 
        /// If a sequence is passed will look for the xml response with the corrected sequence. 
        /// </summary>
        /// <param name="MethodName">Name of the method you want to parse the data for.</param>
        /// <param name="sequence">The sequence number if you only want the data response for that sequence  (So Virtual device can behave differently the 2nd time it is call.</param>
        /// <returns>A string in xml format</returns>
		public string GetResponseDataForMethod(string MethodName, int sequence)
        {
            try
            {
                XmlDocument xmldoc = new XmlDocument();
                xmldoc.LoadXml(XmlData);

                // MethodName is placed straight into the XPath text; a name containing an
                // apostrophe makes the expression invalid and ends in the catch block.
                XmlNodeList responses = xmldoc.SelectNodes("//node()[@MethodName='" + MethodName + "']");
                if (responses == null)
                {
                    return string.Empty;
                }
                // With a single match its Sequence attribute is ignored entirely, so a lone
                // numbered response answers every call.
                if (responses.Count == 1)
                {
                    XmlNode respNode = responses[0].SelectSingleNode("MethodSpecificData");
                    if (respNode != null)
                    {
                        return respNode.InnerXml;
                    }

                }
                XmlNode resp = null;
                // A numbered match returns at once, while an unnumbered or "All" entry is only
                // remembered, and a later one replaces an earlier one. Example: entries "All" and
                // "2" with sequence 2 give the "2" data; sequence 3 gives the "All" data.
                foreach (XmlNode response in responses)
                {
                    XmlAttribute sequenceOfResponse = response.Attributes["Sequence"];

                    // An entry without a Sequence attribute counts the same as "All"; an empty or
                    // blank attribute makes the entry never match.
                    if (sequenceOfResponse == null)
                    {
                        resp = response;
                    }
                    else if (!string.IsNullOrWhiteSpace(sequenceOfResponse.Value))
                    {

                        string responseSequence = sequenceOfResponse.Value;

                        if (responseSequence.ToUpper() == "ALL")
                        {
                            resp = response;
                        }
                        else
                        {
                            int seq;
                            var res = Int32.TryParse(responseSequence, out seq);
                            // A numbered entry that has no MethodSpecificData does not stop the
                            // search, so the fallback entry may still supply data.
                            if (res && seq == sequence)
                            {
                                XmlNode respNode = response.SelectSingleNode("MethodSpecificData");
                                if (respNode != null)
                                {
                                    return respNode.InnerXml;
                                }
                            }
                        }
                    }
                }
                // An empty string is returned both when the method is missing and when its entry
                // has no data, so callers cannot tell the two apart.
                if (resp != null)
                {
                    XmlNode respNode = resp.SelectSingleNode("MethodSpecificData");
                    if (respNode != null)
                    {
                        return respNode.InnerXml;
                    }
                }

                Log.LogError("Virtual Device Method Data Not Found : " + MethodName);
                return string.Empty;
            }
            catch (Exception ex)
            {
                Log.LogError(ex.ToString());
                return string.Empty;
            }
        }

        /// <summary>
        /// Conver the response code string to a responsecode enum.  
        /// Return ResponseCodes.NotSupportedByDevice if it can't be converted.
        /// </summary>
        /// <param name="responseCode"></param>
        /// <returns></returns>
        private ResponseCodes ConvertToResponseCode(string responseCode)
        {
            // The match ignores case, so "success" and "Success" give the same code; unknown text
            // maps to NotSupportedByDevice.
            ResponseCodes rCode;
            if (!Enum.TryParse(responseCode, true, out rCode))
            {
                return ResponseCodes.NotSupportedByDevice;
            }
            return rCode;
        }

        /// <summary>
        /// This method will parse the xml txt file and find the method in the file that is passed in. 
        /// If a sequence is passed will look for the xml response code with the corrected sequence. 
        /// </summary>
        /// <param name="MethodName">Name of the method you want to parse the response code for.</param>
        /// <param name="sequence">The sequence number if you only want the data response for that sequence  (So Virtual device can behave differently the 2nd time it is call.</param>
        /// <returns>A response code</returns>
        public ResponseCodes GetResponseCode(string MethodName, int sequence)
        {
            try
            {
                var xmldoc = new XmlDocument();
                xmldoc.LoadXml(XmlData);

                XmlNodeList responses = xmldoc.SelectNodes("//node()[@MethodName='" + MethodName + "']");
                // Unlike the data lookup, zero matches are checked here, so the not-found path is
                // reached without logging.
                if (responses == null || responses.Count == 0)
                {
                    return ResponseCodes.NotSupportedByDevice;
                }
                if (responses.Count == 1)
                {
                    XmlNode respNode = responses[0].SelectSingleNode("ResponseCode");
                    if (respNode != null)
                    {
                        return ConvertToResponseCode(respNode.InnerText);
                    }
                }
                XmlNode resp = null;
                foreach (XmlNode response in responses)
                {
                    XmlAttribute sequenceOfResponse = response.Attributes["Sequence"];

                    if (sequenceOfResponse == null)
                    {
                        resp = response;
                    }
                    else if (!string.IsNullOrWhiteSpace(sequenceOfResponse.Value))
                    {

                        string responseSequence = sequenceOfResponse.Value;

                        // ToUpper uses the current culture, so the "ALL" comparison may differ
                        // under cultures with special casing rules.
                        if (responseSequence.ToUpper() == "ALL")
                        {
                            resp = response;
                        }
                        else
                        {
                            int seq;
                            var res = Int32.TryParse(responseSequence, out seq);
                            if (res && seq == sequence)
                            {
                                XmlNode resCode = response.SelectSingleNode("ResponseCode");
                                if (resCode != null)
                                {
                                    return ConvertToResponseCode(resCode.InnerText);
                                }
                            }
                        }
                    }
                }
                if (resp != null)
                {
                    XmlNode resCode = resp.SelectSingleNode("ResponseCode");
                    if (resCode != null)
                    {
                        return ConvertToResponseCode(resCode.InnerText);
                    }
                }

                Log.LogError("Virtual Device Response Code Not Found : " + MethodName);
                return ResponseCodes.NotSupportedByDevice;


            }
            catch (Exception ex)
            {
                Log.LogError(ex.ToString());
                return ResponseCodes.NotSupportedByDevice;
            }
        }
		#endregion
	}
}
