/*
 * Records pin pad method results as XML Response elements appended to recorder files. Each Record
 * method turns its arguments into a Response fragment through VirtualDeviceResponseFormater. It
 * then hands that fragment to UpdateXmlDefinition, which writes it first to the default file under
 * the common application folder and then to the file named by VirtualRecorder.Logger. For each
 * file, the whole document is loaded, or created with a DeviceResponses root seeded with fixed
 * Success responses marked Sequence All. The new element is numbered by how many nodes already
 * carry its MethodName, and the document is saved back indented. Nothing is written while the
 * active device is a VirtualDevice, errors inside the update are logged instead of thrown, and one
 * shared instance is reached through Recorder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using Common.Data.Virtualization;
using Common.Utilities.CommonImplementations;
using Common.Utilities.CommonInterfaces;
using Common.Utilities.Logging;
using Common.Utilities.Security.Data;
using Common.Utilities.Security.Data.EMV;
using Common.Utilities.Utilities;
using VelraLio.Hardware.PinPad.Emv;
using VelraLio.Hardware.PinPad.Helper;

namespace VelraLio.Hardware.PinPad.Devices.Virtual
{
    /// <summary>
    /// The virtual device recorder class handles all the logging of data for the virtual device.  The class therefore performs the following duties:
    /// - Create data reponse elements to be recorded
    /// - Store records in XML format within an XML file
    /// </summary>
    internal class VirtualDeviceRecorder
    {
        /// <value>
        /// Physical location of the file
        /// </value>
        private readonly string FileName;

        /// <value>
        /// The Recorder operating in this class instance
        /// </value>
        static VirtualDeviceRecorder _recorder;

        // Used to refer to the same instance of the VirtualDeviceRecorder class from VirtualDevice class
        /// <summary>
        /// Used to refer to the same instance of the VirtualDeviceRecorder class from VirtualDevice class
        /// </summary>
        internal static VirtualDeviceRecorder Recorder
        {
            // Created on the first read and reused afterwards, so every caller of Recorder shares
            // one FileName and one CommonIo instance.
            get { return _recorder ?? (_recorder = new VirtualDeviceRecorder()); }
        }

        /// <summary>
        /// File-system access used to build FileName and to check whether a recorder file already
        /// exists before loading it.
        /// </summary>
        private readonly ICommonIo _io;

        /// <summary>
        /// Builds the default recorder path from the common application folder, three nested folder
        /// names and DeviceResponseRecorder.xml. The file itself is not touched here;
        /// UpdateXmlDefinition creates it on the first write.
        /// </summary>
        public VirtualDeviceRecorder()
        {
            _io = new CommonIo();
            FileName = _io.Path.Combine(new[]
            {
                CrossPlatformUtilities.GetCommonApplicationFolder(),
                "XpressLink2",
                "PinPadDevice",
                "VirtualDevice",
                "DeviceResponseRecorder.xml"
            });
        }

        // The XmlWriter can provide a formatted display of the created XML
        /// <summary>
        /// The XmlWriter can provide a formatted display of the created XML
        /// </summary>
        /// <param name="doc"></param>
        /// <param name="fileName"></param>
        internal void SaveFormatedXmlToFile(XmlDocument doc, string fileName)
        {
            // Indent = true writes child elements on their own lines, nested by depth, instead of
            // one continuous line.
            var formatXml = new XmlWriterSettings { Indent = true };
            // XmlWriter.Create opens fileName for writing and replaces any existing content, so
            // the document passed in must already hold every earlier record as well as the new
            // one.
            XmlWriter writer = XmlWriter.Create(fileName, formatXml);
            doc.Save(writer);
            // Close flushes the output and releases the file, which the next UpdateXmlDefinition
            // pass reloads from disk.
            writer.Close();
            writer.Dispose();
        }

        /// <summary>
        /// Opens the existing XML record (or creates the file if it does not exist) and updates it with the new method responses that are executed.
        /// </summary>
        /// <param name="responseXml"></param>
        internal void UpdateXmlDefinition(string responseXml)
        {
            // The same fragment goes to two files in turn. Each file is loaded, numbered and saved
            // on its own, so their Sequence values can differ when their contents differ. A
            // failure on the first file is logged inside the overload and does not stop the write
            // to the second.
            UpdateXmlDefinition(responseXml, FileName);
            UpdateXmlDefinition(responseXml, Common.Data.Virtualization.VirtualRecorder.Logger.PinPadDeviceRecoderFileName);
        }

        /// <summary>
        /// Appends one Response to fileName in a fixed order: skip when the virtual device is
        /// active, load or create the document, parse responseXml, number it by its MethodName,
        /// import it under the root, then rewrite the whole file. responseXml must be a single
        /// well-formed element carrying a MethodName attribute, as FormatResult produces.
        /// </summary>
        internal void UpdateXmlDefinition(string responseXml, string fileName)
        {

            // When the active pin pad is itself the VirtualDevice, nothing is recorded, so records
            // come only from a non-virtual device.
            if (PinPadDevice2.MyPinPad is VirtualDevice)
                return;

            // Every failure below is caught and logged, including malformed responseXml, a missing
            // MethodName attribute or an I/O error. Callers never see the exception, and that
            // record is simply missing from this file.
            try
            {
                // With XmlResolver set to null, the document does not resolve external resources
                // such as DTDs while loading.
                var doc = new XmlDocument { XmlResolver = null };
                if (_io.File.Exists(fileName))
                {
                    // An existing file is loaded whole; it must already be well-formed XML, or the
                    // load throws and the new record is only logged.
                    doc.Load(fileName);
                }
                else
                {
                    // A new file starts with an XML 1.0, UTF-8 declaration. DocumentElement is
                    // still null at this point, so InsertBefore with a null reference node appends
                    // the declaration as the document's first child.
                    XmlDeclaration xmldecl = doc.CreateXmlDeclaration("1.0", "UTF-8", null);
                    XmlElement root = doc.DocumentElement;
                    doc.InsertBefore(xmldecl, root);

                    // Create Device Responses element
                    XmlElement deviceresponses = doc.CreateElement("DeviceResponses");
                    // DeviceResponses becomes the root element, and its content is replaced by the
                    // SupportsFeature response built from the features reported by a
                    // PinPadDevice2.
                    doc.AppendChild(deviceresponses);
                    deviceresponses.InnerXml = VirtualDeviceResponseFormater.GetSupportedFeatures();

                    // Each seed response is built detached, marked Sequence All with a Success
                    // code, and appended below in this order after the SupportsFeature entry.
                    XmlElement validatedevice = doc.CreateElement("Response");
                    validatedevice.SetAttribute("MethodName", "ValidateDevice");
                    validatedevice.SetAttribute("Sequence", "All");
                    validatedevice.InnerXml = "<ResponseCode>Success</ResponseCode>";

                    XmlElement updatedevice = doc.CreateElement("Response");
                    updatedevice.SetAttribute("MethodName", "CheckForDeviceUpdate");
                    updatedevice.SetAttribute("Sequence", "All");
                    updatedevice.InnerXml = "<ResponseCode>Success</ResponseCode>" +
                                            "<MethodSpecificData><UpdateAvailable>False</UpdateAvailable>" +
                                            "<UpdateRequired>False</UpdateRequired></MethodSpecificData>";

                    XmlElement verifyconnecteddevice = doc.CreateElement("Response");
                    verifyconnecteddevice.SetAttribute("MethodName", "VerifyConnectedDevice");
                    verifyconnecteddevice.SetAttribute("Sequence", "All");
                    verifyconnecteddevice.InnerXml = "<ResponseCode>Success</ResponseCode><MethodSpecificData><DeviceCorrect>True</DeviceCorrect></MethodSpecificData>";

                    XmlElement verifyDeviceForms = doc.CreateElement("Response");
                    verifyDeviceForms.SetAttribute("MethodName", "VerifyDeviceForms");
                    verifyDeviceForms.SetAttribute("Sequence", "All");
                    verifyDeviceForms.InnerXml = "<ResponseCode>Success</ResponseCode>";

                    XmlElement verifyCapkSettings = doc.CreateElement("Response");
                    verifyCapkSettings.SetAttribute("MethodName", "VerifyEmvCapkSettings");
                    verifyCapkSettings.SetAttribute("Sequence", "All");
                    verifyCapkSettings.InnerXml = "<ResponseCode>Success</ResponseCode>";

                    // DocumentElement is the DeviceResponses root appended above, so on this path
                    // the seed responses are always attached.
                    if (doc.DocumentElement != null)
                    {
                        doc.DocumentElement.AppendChild(validatedevice);
                        doc.DocumentElement.AppendChild(updatedevice);
                        doc.DocumentElement.AppendChild(verifyconnecteddevice);
                        doc.DocumentElement.AppendChild(verifyDeviceForms);
                        doc.DocumentElement.AppendChild(verifyCapkSettings);
                    }

                    // The seeded file is written before the new record is parsed, so a later
                    // failure in this call still leaves a valid seeded file on disk.
                    SaveFormatedXmlToFile(doc, fileName);  // outputs the file with native XML for readability

                }

                var serializedResponse = new XmlDocument { XmlResolver = null };
                // LoadXml throws on malformed input, and the catch below turns that into a log
                // entry.
                serializedResponse.LoadXml(responseXml);

                if (serializedResponse.DocumentElement == null)
                    throw new Exception("Invalid XML Provided for Method");

                // Attributes["MethodName"] is null when the attribute is absent, and reading Value
                // then throws into the catch.
                string methodName = serializedResponse.DocumentElement.Attributes["MethodName"].Value;

                // Calculate the sequence of the new node
                var responseCollection = doc.SelectNodes("//node()[@MethodName='" + methodName + "']");
                // The count covers every node anywhere in the document with the same MethodName,
                // seed entries included. Example: a file holding two PromptYesNo records gives
                // Count 2, so the new one gets Sequence 3. The first recorded ValidateDevice gets
                // 2, because its Sequence All seed already matches.
                int sequence = 1;

                if (responseCollection != null)
                {
                    // A count of 0 leaves sequence at 1, so the first recorded call of a method is
                    // numbered 1.
                    if (responseCollection.Count > 0)
                        sequence = responseCollection.Count + 1;
                }

                // Any Sequence attribute already on the fragment is overwritten with the computed
                // number.
                serializedResponse.DocumentElement.SetAttribute("Sequence", sequence.ToString());

                // ImportNode with deep set to true copies the element and its whole subtree into
                // doc. A node owned by serializedResponse cannot be appended to another
                // XmlDocument directly.
                if (serializedResponse.DocumentElement != null && doc.DocumentElement != null)
                    doc.DocumentElement.AppendChild(doc.ImportNode(serializedResponse.DocumentElement, true));

                // The whole document, with the earlier records plus the new one, is rewritten to
                // fileName.
                SaveFormatedXmlToFile(doc, fileName);

            }
            catch (Exception ex)
            {
                // Only the exception text is logged, and the method returns normally to the Record
                // method.
                Helper.Utility.Log.LogError(ex.ToString());
            }
        }

        /// <summary>
        /// Each Record method formats its arguments with the matching VirtualDeviceResponseFormater
        /// method and sends the fragment to both recorder files through UpdateXmlDefinition.
        /// </summary>
        internal void RecordInit(ResponseCodes result)
        {
            UpdateXmlDefinition(VirtualDeviceResponseFormater.FormatInit(result));
        }

        public void RecordClose(ResponseCodes result)
        {
            UpdateXmlDefinition(VirtualDeviceResponseFormater.FormatClose(result));
        }

        internal void RecordPromptDebitOrCredit(ResponseCodes result, CardTypes type)
        {
            UpdateXmlDefinition(VirtualDeviceResponseFormater.FormatPromptDebitOrCredit(result, type));
        }

        /// <summary>
        /// cardData is serialized by its runtime type inside the formatter. A null cardData throws
        /// there, before UpdateXmlDefinition and its catch are reached.
        /// </summary>
        public void RecordPromptCardSwipe(ResponseCodes result, SecureCardData cardData)
        {
            UpdateXmlDefinition(VirtualDeviceResponseFormater.FormatPromptCardSwipe(result, cardData));
        }

        public void RecordPromptCardSwipeWithAmount(ResponseCodes result, SecureCardData cardData)
        {
            UpdateXmlDefinition(VirtualDeviceResponseFormater.FormatPromptCardSwipeWithAmount(result, cardData));
        }


        public void RecordPromptManualCardData(ResponseCodes result, SecureCardData cardData)
        {
            UpdateXmlDefinition(VirtualDeviceResponseFormater.FormatPromptManualCardData(result, cardData));
        }

        public void RecordPromptYesNo(ResponseCodes result, bool selection)
        {
            UpdateXmlDefinition(VirtualDeviceResponseFormater.FormatPromptYesNo(result, selection));
        }

        // PromptDebitPin has additional data members than the basic method.
        public void RecordPromptDebitPin(ResponseCodes result, string pinBlock, string ksn)
        {
            // pinBlock and ksn are written as element text exactly as passed.
            UpdateXmlDefinition(VirtualDeviceResponseFormater.FormatPromptDebitPin(result, pinBlock, ksn));
        }

        public void RecordPromptSignature(ResponseCodes result, string fileName)
        {
            // Only the fileName string is recorded, not the contents of the signature file.
            UpdateXmlDefinition(VirtualDeviceResponseFormater.FormatPromptSignature(result, fileName));
        }

        public void RecordDisplayText(ResponseCodes interactionModelResponse)
        {
            UpdateXmlDefinition(VirtualDeviceResponseFormater.FormatDisplayText(interactionModelResponse));
        }

        public void RecordDisplayScrollingText(ResponseCodes interactionModelResponse)
        {
            UpdateXmlDefinition(VirtualDeviceResponseFormater.FormatDisplayScrollingText(interactionModelResponse));
        }

        public void RecordPromptTip(ResponseCodes interactionModelResponse, int amount)
        {
            UpdateXmlDefinition(VirtualDeviceResponseFormater.FormatPromptTip(interactionModelResponse, amount));
        }

        public void RecordShowLogo(ResponseCodes interactionModelResponse)
        {
            UpdateXmlDefinition(VirtualDeviceResponseFormater.FormatShowLogo(interactionModelResponse));
        }

        public void RecordLoadSlides(ResponseCodes interactionModelResponse)
        {
            // This is recorded under MethodName PromptLoadSlides, so that is the name its Sequence
            // is counted against.
            UpdateXmlDefinition(VirtualDeviceResponseFormater.FormatLoadSlides(interactionModelResponse));
        }

        public void RecordPromptFleet(ResponseCodes interactionModelResponse, string value)
        {
            UpdateXmlDefinition(VirtualDeviceResponseFormater.FormatPromptFleet(interactionModelResponse, value));
        }

        public void RecordGetDeviceMid(ResponseCodes interactionModelResponse, string mid)
        {
            UpdateXmlDefinition(VirtualDeviceResponseFormater.FormatGetDeviceMid(interactionModelResponse, mid));
        }

        public void RecordGetDeviceCreditMid(ResponseCodes interactionModelResponse, string mid)
        {
            UpdateXmlDefinition(VirtualDeviceResponseFormater.FormatGetDeviceCreditMid(interactionModelResponse, mid));
        }

        public void RecordGetCanadianDebitSerialNo(ResponseCodes interactionModelResponse, string serialNumber)
        {
            UpdateXmlDefinition(VirtualDeviceResponseFormater.FormatGetCanadianDebitSerialNo(interactionModelResponse, serialNumber));
        }

        public void RecordPromptCanadianDebitPin(ResponseCodes interactionModelResponse, string pinBlock, BankAccountTypes bankAccountType, string serialNumber, int tipAmount)
        {
            UpdateXmlDefinition(VirtualDeviceResponseFormater.FormatPromptCanadianDebitPin(interactionModelResponse, pinBlock, bankAccountType, serialNumber, tipAmount));
        }

        public void RecordCanadianDebitOperation(ResponseCodes interactionModelResponse)
        {
            UpdateXmlDefinition(VirtualDeviceResponseFormater.FormatCanadianDebitOperation(interactionModelResponse));
        }

        public void RecordGetCanadianDebitResponseValidation(ResponseCodes interactionModelResponse, MacValidationResults macResult)
        {
            UpdateXmlDefinition(VirtualDeviceResponseFormater.FormatGetCanadianDebitResponseValidation(interactionModelResponse, macResult));
        }

        public void RecordGetCanadianDebitMacData(ResponseCodes interactionModelResponse, string macData)
        {
            UpdateXmlDefinition(VirtualDeviceResponseFormater.FormatGetCanadianDebitMacData(interactionModelResponse, macData));
        }

        public void RecordEmvConfigureDevice(ResponseCodes interactionModelResponse)
        {
            UpdateXmlDefinition(VirtualDeviceResponseFormater.FormatEmvConfigureDevice(interactionModelResponse));
        }

        public void RecordDisplayDeviceRebootStatus(ResponseCodes interactionModelResponse)
        {
            UpdateXmlDefinition(VirtualDeviceResponseFormater.FormatDisplayDeviceRebootStatus(interactionModelResponse));
        }

        public void RecordEmvStartTransaction(ResponseCodes interactionModelResponse, EmvCardData cardData)
        {
            // The EmvCardData goes to the formatter's SecureCardData serializer, which writes it
            // using its runtime type.
            UpdateXmlDefinition(VirtualDeviceResponseFormater.FormatEmvStartTransaction(interactionModelResponse, cardData));
        }

        public void RecordEMVFinishTransaction(ResponseCodes interactionModelResponse, EmvCardResponse cardResponse)
        {
            // The card response is serialized with DataContractSerializer inside the formatter
            // before it is recorded; a null cardResponse throws there.
            UpdateXmlDefinition(VirtualDeviceResponseFormater.FormatEMVFinishTransaction(interactionModelResponse, cardResponse));
        }

        public void RecordQuickChipFinishTransaction(ResponseCodes interactionModelResponse)
        {
            UpdateXmlDefinition(VirtualDeviceResponseFormater.FormatQuickChipFinishTransaction(interactionModelResponse));
        }

        public void RecordEmvGetCapkFileVersion(ResponseCodes interactionModelResponse, string version)
        {
            UpdateXmlDefinition(VirtualDeviceResponseFormater.FormatEmvGetCapkFileVersion(interactionModelResponse, version));
        }

        public void RecordConfirmAmount(ResponseCodes interactionModelResponse, bool yesOrNo)
        {
            UpdateXmlDefinition(VirtualDeviceResponseFormater.FormatConfirmAmount(interactionModelResponse, yesOrNo));
        }

        /// <summary>
        /// A Request to display a single multiple choice question with a response.
        /// </summary>
        /// <param name="interactionModelResponse"></param>
        /// <param name="question">The question holding the response selected</param>
        public void RecordPromptMultipleChoiceQuestion(ResponseCodes interactionModelResponse, PinPadDeviceSurveyQuestion question)
        {
            // A single question is recorded under MethodName PromptMultipleChoiceSurvey, so single
            // questions and full surveys share one Sequence count.
            UpdateXmlDefinition(VirtualDeviceResponseFormater.FormatPromptMultipleChoiceQuestion(interactionModelResponse, question));
        }

        /// <summary>
        /// Request to display a survey (or list of multiple choice questions)
        /// </summary>
        /// <param name="interactionModelResponse"></param>
        /// <param name="survey">The survey whose questions hold the responses selected, in sequential order</param>
        public void RecordPromptMultipleChoiceSurvey(ResponseCodes interactionModelResponse, PinPadDeviceSurvey survey)
        {
            // Only each question's ResponseSelected index is kept, in QuestionList order; three
            // questions answered 2, 0 and 1 give the list 2, 0, 1. survey and QuestionList are
            // dereferenced here, outside UpdateXmlDefinition's try, so a null one throws to the
            // caller.
            var responses = new List<int>();
            foreach (PinPadDeviceSurveyQuestion question in survey.QuestionList)
            {
                responses.Add(question.ResponseSelected);
            }

            UpdateXmlDefinition(VirtualDeviceResponseFormater.FormatPromptMultipleChoiceSurvey(interactionModelResponse, responses));
        }

        public void RecordGetFormVersionFromDevice(ResponseCodes interactionModelResponse, string formVersion)
        {
            UpdateXmlDefinition(VirtualDeviceResponseFormater.FormatGetFormVersionFromDevice(interactionModelResponse, formVersion));
        }

        public void RecordGetDeviceRBAVersion(ResponseCodes interactionModelResponse, string RBAVersion)
        {
            // This is recorded under MethodName GetRBAVersionFromDevice, not GetDeviceRBAVersion.
            UpdateXmlDefinition(VirtualDeviceResponseFormater.FormatGetRBAVersionFromDevice(interactionModelResponse, RBAVersion));
        }

        public void RecordShowMessage(ResponseCodes interactionModelResponse)
        {
            UpdateXmlDefinition(VirtualDeviceResponseFormater.FormatShowMessage(interactionModelResponse));
        }

        public void RecordGetBatteryStatus(ResponseCodes interactionModelResponse, string batteryStatus, bool chargingStatus)
        {
            // chargingStatus is written as the text True or False next to the battery status
            // string.
            UpdateXmlDefinition(VirtualDeviceResponseFormater.FormatGetBatteryStatus(interactionModelResponse, batteryStatus, chargingStatus));
        }

        public void RecordCashBackPrompt(ResponseCodes interactionModelResponse, EmvParameters emvParameters)
        {
            // Only the cash-back prompt and its three options are taken from emvParameters; a null
            // emvParameters throws in the formatter before UpdateXmlDefinition runs.
            UpdateXmlDefinition(VirtualDeviceResponseFormater.FormatCashBackPrompt(interactionModelResponse, emvParameters));
        }
    }
}
