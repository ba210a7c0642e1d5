// ReSharper disable once CheckNamespace

namespace VelraLio.Hardware.PinPad.Devices.Virtual
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.IO;
    using System.Linq;
    using System.Runtime.Serialization;
    using System.Text;
    using System.Xml;
    using System.Xml.Linq;

    using Common.Utilities.CommonImplementations;
    using Common.Utilities.CommonInterfaces;
    using Common.Utilities.Security.Data;
    using Common.Utilities.Security.Data.EMV;
    using Common.Utilities.Utilities;

    using Helper;
    using static Helper.Utility;

    /// <summary>
    /// The virtual device.
    /// </summary>
    internal class VirtualDevice : PinPadBaseClass
    {
        #region Fields

        /// <summary>
        /// The name of this device type
        /// </summary>
        public const string DeviceName = "VirtualDevice";
        /// <summary>
        /// Turns the VirtualEmvData block of an EmvStart or EmvFinish response into a model object;
        /// only EmvStartTransaction and EMVFinishTransaction use it.
        /// </summary>
        private readonly Common.Utilities.Utilities.IXmlUtilities _xmlUtilities;
        /// <summary>
        /// Supplies every scripted answer. GetResponseDataForMethod returns the XML text for a
        /// method name and sequence number, and GetResponseCode returns the ResponseCodes value for
        /// the same pair. Methods here pass the same number to both, so the data and the code come
        /// from the same scripted step.
        /// </summary>
        private readonly IVirtualDeviceResponseParser _responseParser;

        /// <summary>
        /// File-system access, used to build the sequence file path and to check that the file
        /// exists before LoadSequences reads it.
        /// </summary>
        private readonly ICommonIo _io;
        /// <summary>
        /// LoadSequences reads the per-method counters from this file and SaveSequences writes them
        /// back. The default constructor builds a path under the common application folder. The
        /// other constructor uses a bare file name, which .NET file APIs resolve against the
        /// current directory.
        /// </summary>
        private readonly string SequenceFileName;

        /// <summary>
        /// The _virtual device settings.
        /// </summary>
        private VirtualDeviceSettings _virtualDeviceSettings;

        #endregion

        /// <summary>
        /// Card from the last successful EmvStartTransaction. That method clears it before parsing
        /// and sets it only once every check has passed. EMVFinishTransaction returns this same
        /// object as FinalCardData and writes the finish tags into it, so the card the caller got
        /// from the start call changes in place.
        /// </summary>
        private EmvCardData _card;

        /// <summary>
        /// Gets or sets the virtual device settings.
        /// </summary>
        public VirtualDeviceSettings VirtualDeviceSettings
        {
            get
            {
                return _virtualDeviceSettings;
            }

            set
            {
                _virtualDeviceSettings = value;
            }
        }

        /// <summary>
        /// Maps a method name to the sequence number its next call will use. A name is missing
        /// until its first call. When the sequence file exists, LoadSequences replaces the whole
        /// dictionary, which discards counts gathered earlier in this instance and carries over
        /// counts from the saved run.
        /// </summary>
        private Dictionary<string, int> methodSequences = new Dictionary<string, int>();

        /// <summary>
        /// Returns the DeviceName constant, which is also a folder name in the default sequence
        /// file path.
        /// </summary>
        internal override string MyDeviceName => DeviceName;

        /// <summary>
        /// Initializes a new instance of the <see cref="VirtualDevice"/> class.
        /// </summary>
        public VirtualDevice()
        {
            // The default constructor creates its own IO, response parser and XML helper, and
            // builds the settings from the same CommonIo instance it stores in _io.
            _io = new CommonIo();

            // The path is the common application folder, then fixed folder names ending in the
            // DeviceName folder, then SavedDeviceSequences.xml.
            SequenceFileName = _io.Path.Combine(
                CrossPlatformUtilities.GetCommonApplicationFolder(),
                "XpressLink2",
                "PinPadDevice",
                DeviceName,
                "SavedDeviceSequences.xml");
            // The parser gets a separate CommonIo instance, not the one stored in _io.
            _responseParser = new VirtualDeviceResponseParser(new CommonIo());
            _xmlUtilities = new XmlUtilities();
            this.VirtualDeviceSettings = new VirtualDeviceSettings(_io);
        }

        /// <summary>
        /// Takes the parser, XML helper and IO from the caller instead of creating them. It does
        /// not assign VirtualDeviceSettings, so that property stays null until a caller sets it,
        /// and the sequence file is the bare relative name assigned below.
        /// </summary>
        public VirtualDevice(IVirtualDeviceResponseParser responseParser, IXmlUtilities xmlUtilities, ICommonIo io)
        {
            _io = io;
            SequenceFileName = "UnitTestDevice.xml";
            _responseParser = responseParser;
            _xmlUtilities = xmlUtilities;
        }

        /// <summary>
        /// Returns the sequence number for this call of methodName and advances the stored counter.
        /// The first call for a name returns 1 and stores 2; each later call returns the stored
        /// value and adds one, giving 1, 2, 3 and so on. Methods here call it before parsing their
        /// response, so a call whose parse fails still uses up its number and the next call reads
        /// the next scripted step. Being virtual, a subclass can supply other numbering.
        /// </summary>
        internal virtual int GetSequenceValueAndIncrement(string methodName)
        {
            var retVal = 1;
            if (methodSequences.ContainsKey(methodName))
            {
                retVal = methodSequences[methodName];
                methodSequences[methodName]++;
            }
            else
            {
                // Stores 2 rather than 1 because this first call has already taken number 1.
                methodSequences.Add(methodName, 2);
            }            
            
            return retVal;
        }


        /// <summary>
        /// Replaces the in-memory counters with the ones saved in the sequence file when the file
        /// exists, and otherwise leaves them alone. Each SavedValue element gives a Method name and
        /// its NextSequence; for example, Method="PromptTip" NextSequence="4" makes the next
        /// PromptTip call use step 4. A non-numeric NextSequence makes Convert.ToInt32 throw, and a
        /// repeated Method name makes Add throw; Init catches neither.
        /// </summary>
        private void LoadSequences()
        {
            if (_io.File.Exists(SequenceFileName))
            {
                // XDocument reads the file by path directly. Only the existence check goes through
                // _io.
                var document = XDocument.Load(SequenceFileName);
                // A new dictionary, so any method not named in the file starts again at 1 on its
                // next call.
                methodSequences = new Dictionary<string, int>();
                foreach (var method in document.Element("SequenceValues")?.Elements("SavedValue"))
                {
                    var methodName = method.Attribute("Method").Value;
                    var nextValue = Convert.ToInt32(method.Attribute("NextSequence").Value);
                    methodSequences.Add(methodName, nextValue);
                }
            }
        }

        /// <summary>
        /// Writes every counter to the sequence file, replacing its contents: a SequenceValues root
        /// with one SavedValue per method, holding the number that method's next call would use.
        /// Close calls this before taking its own number, so the file holds Close's counter as it
        /// was before that call, and the first Close of the next run reuses the same number.
        /// </summary>
        private void SaveSequences()
        {
            var seqValues = new XElement("SequenceValues");
            var document = new XDocument(seqValues);

            foreach (var method in this.methodSequences.Keys)
            {
                var methodValue = new XElement("SavedValue");
                methodValue.Add(new XAttribute("Method", method));
                methodValue.Add(new XAttribute("NextSequence", methodSequences[method]));

                seqValues.Add(methodValue);
            }

            document.Save(SequenceFileName);
        }

        /// <summary>
        /// The test device.
        /// </summary>
        /// <returns>
        /// The <see cref="ResponseCodes"/>.
        /// </returns>
        public override ResponseCodes TestDevice()
        {
            // Runs a full Init then Close. This loads the sequence file, uses one Init step and
            // one Close step, and saves the counters back. Because && short-circuits, Close is
            // skipped when Init does not return Success. Exceptions, such as those from a
            // malformed sequence file, become Failure.
            try
            {
                if (Init() == ResponseCodes.Success && Close() == ResponseCodes.Success)
                {
                    return ResponseCodes.Success;
                }

                return ResponseCodes.Failure;
            }
            catch (Exception)
            {
                return ResponseCodes.Failure;
            }
        }

        /// <summary>
        /// The get device type.
        /// </summary>
        /// <returns>
        /// The <see cref="DeviceTypes"/>.
        /// </returns>
        public override DeviceTypes GetDeviceType()
        {
            // A fixed answer; no sequence number is used and the parser is not consulted.
            return DeviceTypes.VirtualDevice;
        }

        /// <summary>
        /// The init.
        /// </summary>
        /// <returns>
        /// The <see cref="ResponseCodes"/>.
        /// </returns>
        public override ResponseCodes Init()
        {
            // The device is marked initialized before the counters are loaded, so the flag is set
            // even if LoadSequences throws. Loading happens before the Init number is taken, so
            // that number continues from the saved run.
            DeviceInitialized = true;
            LoadSequences();

            var methodSequence = GetSequenceValueAndIncrement("Init");
            return _responseParser.GetResponseCode("Init", methodSequence);
        }

        /// <summary>
        /// The close.
        /// </summary>
        /// <returns>
        /// The <see cref="ResponseCodes"/>.
        /// </returns>
        public override ResponseCodes Close()
        {
            // Clears the flag and saves the counters before taking the Close number; SaveSequences
            // explains how this affects the saved Close counter.
            DeviceInitialized = false;
            SaveSequences();

            var methodSequence = GetSequenceValueAndIncrement("Close");
            return _responseParser.GetResponseCode("Close", methodSequence);
        }

        /// <summary>
        /// The reset.
        /// </summary>
        /// <returns>
        /// The <see cref="ResponseCodes"/>.
        /// </returns>
        public override ResponseCodes Reset()
        {
            // Reset marks the device initialized but does not reload the sequence file, so the
            // counters continue from memory.
            DeviceInitialized = true;

            var methodSequence = GetSequenceValueAndIncrement("Reset");
            return _responseParser.GetResponseCode("Reset", methodSequence);
        }

        /// <summary>
        /// The supports feature.
        /// </summary>
        /// <param name="feature">
        /// The feature.
        /// </param>
        /// <returns>
        /// The <see cref="bool"/>.
        /// </returns>
        public override bool SupportsFeature(Features feature)
        {
            // Reads a scripted feature list such as <FeatureList><Feature FeatureName="Init"
            // Support="true"/></FeatureList> and answers from the entry whose FeatureName equals
            // the enum value's text. Each call uses one SupportsFeature step, so the script must
            // provide a list for every query, in order.
            try
            {
                var methodSequence = GetSequenceValueAndIncrement("SupportsFeature");
                var featureResponse = _responseParser.GetResponseDataForMethod("SupportsFeature", methodSequence);
                XmlDocument featureDoc = new XmlDocument();
                // With XmlResolver set to null, loading does not fetch external DTDs or entities
                // referenced in the scripted XML.
                featureDoc.XmlResolver = null;
                featureDoc.LoadXml(featureResponse);
                // The feature's name is pasted into the XPath, so the FeatureName attribute must
                // match the enum text exactly, including case.
                XmlNodeList featureNodeList = featureDoc.SelectNodes("/FeatureList/Feature[@FeatureName='" + feature + "']");
                // No match and more than one match both mean unsupported, so a duplicated Feature
                // entry turns the feature off instead of picking one of the entries.
                if (featureNodeList == null || featureNodeList.Count != 1)
                {
                    Log.LogMessage("Feature Requested: " + feature + " Supported: False");
                    return false;
                }
                // A matching Feature without a Support attribute also counts as unsupported.
                if (featureNodeList[0].Attributes["Support"] == null)
                {
                    Log.LogMessage("Feature Requested: " + feature + " Supported: False");
                    return false;
                }
                Boolean retVal;
                // bool.TryParse accepts true or false in any letter case. Anything else, such as
                // "yes" or "1", is treated as unsupported.
                if (!Boolean.TryParse(featureNodeList[0].Attributes["Support"].Value, out retVal))
                {
                    retVal = false;
                }
                Log.LogMessage("Feature Requested: " + feature + " Supported: " + retVal);
                return retVal;
            }
            catch (Exception ex)
            {
                // These features are reported as supported when the definition cannot be read
                if (feature == Features.Init
                    || feature == Features.Close
                    || feature == Features.AllDevices
                    || feature == Features.LegacyDevices
                    || feature == Features.EmvDevices
                    || feature == Features.RcmDevices
                    || feature == Features.VelraLioNonEmv
                    || feature == Features.VelraLioEmv
                    || feature == Features.PinPad1Devices
                    || feature == Features.PinPad2Devices)
                {
                    // When the lookup throws, for example because the scripted data is not
                    // well-formed XML, the features listed above are reported as supported and
                    // nothing is logged.
                    return true;
                }

                // Any other feature logs the exception and is reported as unsupported.
                Log.LogError(@"Unable to Feature from XML definition");
                Log.LogError(ex.ToString());
                return false;
            }
        }

        /// <summary>
        /// The display text.
        /// </summary>
        /// <param name="text">
        /// The text.
        /// </param>
        /// <returns>
        /// The <see cref="ResponseCodes"/>.
        /// </returns>
        public override ResponseCodes DisplayText(string text)
        {
            // The text is not shown anywhere; the result is the scripted code for this DisplayText
            // step.
            var methodSequence = GetSequenceValueAndIncrement("DisplayText");
            return _responseParser.GetResponseCode("DisplayText", methodSequence);
        }

        /// <summary>
        /// The prompt debit pin.
        /// </summary>
        /// <param name="title">
        /// The title.
        /// </param>
        /// <param name="cc">
        /// The cc.
        /// </param>
        /// <param name="amount">
        /// The amount.
        /// </param>
        /// <param name="retPinBlock">
        /// The ret pin block.
        /// </param>
        /// <param name="retKey">
        /// The ret key.
        /// </param>
        /// <returns>
        /// The <see cref="ResponseCodes"/>.
        /// </returns>
        public override ResponseCodes PromptDebitPin(string title, SensitiveString cc, string amount, out string retPinBlock, out string retKey)
        {
            // The PIN block and the key come from <PinBlock> and <KSN> elements in the scripted
            // data. Both are found by plain text search, not by XML parsing.
            var methodSequence = GetSequenceValueAndIncrement("PromptDebitPin");
            string responseData = this._responseParser.GetResponseDataForMethod("PromptDebitPin", methodSequence);
            // The outputs start as null so they have a defined value if parsing fails.
            retPinBlock = null;
            retKey = null;
            try
            {
                var pinBlockStartIndex = responseData.IndexOf("<PinBlock>", StringComparison.Ordinal);
                var pinBlockEndIndex = responseData.IndexOf("</PinBlock>", StringComparison.Ordinal);
                var keyStartIndex = responseData.IndexOf("<KSN>", StringComparison.Ordinal);
                var keyEndIndex = responseData.IndexOf("</KSN>", StringComparison.Ordinal);

                // The offsets 10 and 5 are the lengths of "<PinBlock>" and "<KSN>". For
                // "<PinBlock>ABC</PinBlock><KSN>12</KSN>", the PIN block is Substring(10, 13 - 0 -
                // 10) = "ABC" and the key is Substring(29, 31 - 24 - 5) = "12". A missing tag
                // gives an index of -1, which makes the Substring arguments invalid; Substring
                // then throws and the method returns Failure.
                retPinBlock = responseData.Substring(pinBlockStartIndex + 10, pinBlockEndIndex - pinBlockStartIndex - 10);
                // If only this key parse throws, retPinBlock keeps the value set on the line above
                // while the method returns Failure.
                retKey = responseData.Substring(keyStartIndex + 5, keyEndIndex - keyStartIndex - 5);
            }
            catch (Exception ex)
            {
                Log.LogError(@"Unable to Parse PIN Data from XML definition");
                Log.LogError(ex.ToString());
                return ResponseCodes.Failure;
            }

            // On success, the result is the scripted code for the same step, which can itself be a
            // failure code.
            return _responseParser.GetResponseCode("PromptDebitPin", methodSequence);
        }

        /// <summary>
        /// The prompt debit or credit.
        /// </summary>
        /// <param name="cardType">
        /// The card type.
        /// </param>
        /// <returns>
        /// The <see cref="ResponseCodes"/>.
        /// </returns>
        public override ResponseCodes PromptDebitOrCredit(out CardTypes cardType)
        {
            // Parses the scripted text between <Selection> tags as a CardTypes name.
            var methodSequence = GetSequenceValueAndIncrement("PromptDebitOrCredit");
            var selectionData = _responseParser.GetResponseDataForMethod("PromptDebitOrCredit", methodSequence);
            
            CardTypes retValue;
            // Only these two tags are removed, so any other markup around the value stays in the
            // text and makes the parse fail.
            selectionData = selectionData.Replace("<Selection>", "").Replace("</Selection>", "");
            // This overload compares names case-sensitively. A numeric string also parses, even
            // one that matches no declared member.
            if (Enum.TryParse(selectionData, out retValue))
            {
                cardType = retValue;
            }
            else
            {
                Log.LogError(@"Unable to Parse Credit/Debit Selection from XML definition");
                cardType = CardTypes.Undefined;
                // When the parse fails, the scripted response code is never read, but this call's
                // step number is already used up.
                return ResponseCodes.Failure;
            }

            return _responseParser.GetResponseCode("PromptDebitOrCredit", methodSequence);
        }

        /// <summary>
        /// The prompt tip.
        /// </summary>
        /// <param name="tipAmount">
        /// The tip amount.
        /// </param>
        /// <returns>
        /// The <see cref="ResponseCodes"/>.
        /// </returns>
        public override ResponseCodes PromptTip(out int tipAmount)
        {
            // Reads an integer from <TipAmount> tags; for example, <TipAmount>150</TipAmount>
            // gives 150. The value is passed on as it is, with no scaling.
            var methodSequence = GetSequenceValueAndIncrement("PromptTip");
            var tipData = _responseParser.GetResponseDataForMethod("PromptTip", methodSequence);
            int tipAmt;
            tipData = tipData.Replace("<TipAmount>", "");
            tipData = tipData.Replace("</TipAmount>", "");
            // int.TryParse rejects empty text and decimals such as 1.50. Either case returns
            // Failure with tipAmount set to 0.
            if (int.TryParse(tipData, out tipAmt))
            {
                tipAmount = tipAmt;
            }
            else
            {
                Log.LogError(@"Unable to Parse Tip Amount from XML definition");
                tipAmount = 0;
                return ResponseCodes.Failure;
            }

            return _responseParser.GetResponseCode("PromptTip", methodSequence);
        }

        /// <summary>
        /// The prompt card swipe.
        /// </summary>
        /// <param name="cardData">
        /// The card data.
        /// </param>
        /// <returns>
        /// The <see cref="ResponseCodes"/>.
        /// </returns>
        public override ResponseCodes PromptCardSwipe(SecureCardData cardData)
        {
            // Tries three forms of scripted data in this order: a serialized card object, raw
            // track data in <TrackData>, then already encrypted data in <EncryptedData>.
            var methodSequence = GetSequenceValueAndIncrement("PromptCardSwipe");
            var trackDataResponse = _responseParser.GetResponseDataForMethod("PromptCardSwipe", methodSequence);
            try
            {
                // When a serialized SecureCardData or EMV card is found, it is copied into
                // cardData and the method returns straight away, so CardEntryMethod is not set to
                // Swiped on that path. If deserialization throws, GetSerializedCardData returns
                // false and the tag-based parsing below runs instead.
                if (GetSerializedCardData(cardData, trackDataResponse))
                {
                    return _responseParser.GetResponseCode("PromptCardSwipe", methodSequence);
                }

                var trackStartIndex = trackDataResponse.IndexOf("<TrackData>", StringComparison.Ordinal);
                var trackEndIndex = trackDataResponse.IndexOf("</TrackData>", StringComparison.Ordinal);
                var encryptedStartIndex = trackDataResponse.IndexOf("<EncryptedData>", StringComparison.Ordinal);
                var encryptedEndIndex = trackDataResponse.IndexOf("</EncryptedData>", StringComparison.Ordinal);

                // Track data wins when both tags are present. Only the opening tag selects this
                // branch, so a <TrackData> with no closing tag makes Substring throw.
                if (trackStartIndex >= 0)
                {
                    // 11 is the length of "<TrackData>". Whitespace around the track text is
                    // trimmed before parsing.
                    cardData.ParseTrackData(new SensitiveString(trackDataResponse.Substring(trackStartIndex + 11, trackEndIndex - trackStartIndex - 11).Trim()));

                    // Encrypted Stats.
                    cardData.GenerateEncryptedSwipe();
                }
                else if (encryptedStartIndex >= 0)
                {
                    // 15 is the length of "<EncryptedData>". The text is stored after trimming,
                    // with no track parsing and no encryption step.
                    cardData.EncryptedCardData = trackDataResponse.Substring(encryptedStartIndex + 15, encryptedEndIndex - encryptedStartIndex - 15).Trim();
                }
                else
                {
                    // With neither tag present, the swipe still goes ahead with empty encrypted
                    // data, and the scripted response code decides the result.
                    cardData.EncryptedCardData = string.Empty;
                }

                cardData.CardEntryMethod = CardEntryMethods.Swiped;
            }
            catch (Exception ex)
            {
                Log.LogError(@"Unable to Parse Card Data from XML definition");
                Log.LogError(ex.ToString());
                return ResponseCodes.Failure;
            }

            return _responseParser.GetResponseCode("PromptCardSwipe", methodSequence);
        }

        /// <summary>
        /// Creates the card instance for a serialized EMV response, then fills it through
        /// GetSerializedCardData. The card type follows the markers found in the text. The checks
        /// run in order and a later match replaces an earlier one, so text containing both
        /// &lt;EmvCardData and &lt;CaEmvCardData gets a CaEmvCardData. With no EMV marker, cardData
        /// stays null, and when none of the markers appear GetSerializedCardData returns false.
        /// </summary>
        private static bool GetNewSerializedCardData(out EmvCardData cardData,string responseData)
        {
            cardData = null;

            try
            {
                if (responseData.Contains("<EmvCardData"))
                {
                    cardData = new EmvCardData(string.Empty);
                }

                if (responseData.Contains("<UsEmvCardData"))
                {
                    cardData = new UsEmvCardData(string.Empty);
                }

                if (responseData.Contains("<CaEmvCardData"))
                {
                    cardData = new CaEmvCardData(string.Empty);
                }

                return GetSerializedCardData(cardData, responseData);
            }
            catch (Exception ex)
            {
                // Exceptions here, such as those from the card constructors, are logged and
                // reported as false; cardData keeps whatever was assigned before the throw.
                Log.LogError(@"Unable to Get New Serialized Card Data from XML definition");
                Log.LogError(ex.ToString());
                return false;
            }
        }

        /// <summary>
        /// Finds a DataContract-serialized card in the scripted text and copies it into the
        /// existing instance, so callers keep their own cardData reference. The markers are checked
        /// in a fixed order: &lt;SecureCardData, &lt;EmvCardData, &lt;UsEmvCardData,
        /// &lt;CaEmvCardData. The first one found picks the contract type. Returns true after a
        /// copy, and false when no marker is present or when reading or copying throws.
        /// </summary>
        private static bool GetSerializedCardData(SecureCardData cardData, string responseData)
        {
            try
            {
                if (responseData.Contains("<SecureCardData"))
                {
                    DataContractSerializer serializer = new DataContractSerializer(typeof(SecureCardData));
                    // The whole response is read as UTF-8 bytes, so the serialized element must be
                    // the root of the scripted text, in the namespace the data contract expects.
                    // Otherwise ReadObject throws and the method returns false.
                    using (MemoryStream ms = new MemoryStream(Encoding.UTF8.GetBytes(responseData)))
                    {
                        SecureCardData.Copy((SecureCardData)serializer.ReadObject(ms), cardData);
                    }

                    return true;
                }

                if (responseData.Contains("<EmvCardData"))
                {
                    DataContractSerializer serializer = new DataContractSerializer(typeof(EmvCardData));
                    using (MemoryStream ms = new MemoryStream(Encoding.UTF8.GetBytes(responseData)))
                    {
                        EmvCardData.Copy((EmvCardData)serializer.ReadObject(ms), cardData as EmvCardData);
                    }

                    return true;
                }

                if (responseData.Contains("<UsEmvCardData"))
                {
                    DataContractSerializer serializer = new DataContractSerializer(typeof(UsEmvCardData));
                    using (MemoryStream ms = new MemoryStream(Encoding.UTF8.GetBytes(responseData)))
                    {
                        UsEmvCardData.Copy((UsEmvCardData)serializer.ReadObject(ms), cardData as UsEmvCardData);
                    }

                    return true;
                }

                if (responseData.Contains("<CaEmvCardData"))
                {
                    DataContractSerializer serializer = new DataContractSerializer(typeof(CaEmvCardData));
                    using (MemoryStream ms = new MemoryStream(Encoding.UTF8.GetBytes(responseData)))
                    {
                        CaEmvCardData.Copy((CaEmvCardData)serializer.ReadObject(ms), cardData as CaEmvCardData);
                    }

                    return true;
                }
            }
            catch (Exception ex)
            {
                Log.LogError(@"Unable to Serialized Card Data from XML definition");
                Log.LogError(ex.ToString());
                return false;
            }

            // Reached only when none of the four markers appears in the text.
            return false;
        }

        /// <summary>
        /// The prompt manual card data.
        /// </summary>
        /// <param name="promptOption">
        /// The prompt option.
        /// </param>
        /// <param name="cardData">
        /// The card data.
        /// </param>
        /// <returns>
        /// The <see cref="ResponseCodes"/>.
        /// </returns>
        public override ResponseCodes PromptManualCardData(ManualCardEntryOptions promptOption, SecureCardData cardData)
        {
            // Follows the same three-way order as PromptCardSwipe, but finds the tags with
            // ExtractDataFromXMLString and records the entry method as ManuallyEntered.
            var methodSequence = GetSequenceValueAndIncrement("PromptManualCardData");
            var trackDataResponse = _responseParser.GetResponseDataForMethod("PromptManualCardData", methodSequence);
            try
            {
                if (GetSerializedCardData(cardData, trackDataResponse))
                {
                    return _responseParser.GetResponseCode("PromptManualCardData", methodSequence);
                }

                // ExtractDataFromXMLString returns an empty string when the opening tag is
                // missing, so a missing tag falls through to the next branch instead of throwing.
                var trackString = ExtractDataFromXMLString(trackDataResponse, "TrackData");
                var encryptStirng = ExtractDataFromXMLString(trackDataResponse, "EncryptedData");

                if (trackString.Length > 0)
                {
                    cardData.ParseTrackData(new SensitiveString(trackString.Trim()));

                    // Encrypted Stats.
                    cardData.GenerateEncryptedSwipe();
                }
                else if (encryptStirng.Length > 0)
                {
                    cardData.EncryptedCardData = encryptStirng.Trim();
                }
                else
                {
                    cardData.EncryptedCardData = string.Empty;
                }
                
                // Set on every tag path, including the one that leaves the encrypted data empty.
                cardData.CardEntryMethod = CardEntryMethods.ManuallyEntered;
            }
            catch (Exception ex)
            {
                Log.LogError(@"Unable to PromptManualCardData from XML definition");
                Log.LogError(ex.ToString());
                return ResponseCodes.Failure;
            }

            return _responseParser.GetResponseCode("PromptManualCardData", methodSequence);
        }

        /// <summary>
        /// The prompt signature.
        /// </summary>
        /// <param name="title">
        /// The title.
        /// </param>
        /// <param name="retFileName">
        /// The ret file name.
        /// </param>
        /// <param name="displaySignature"></param>
        /// <returns>
        /// The <see cref="ResponseCodes"/>.
        /// </returns>
        public override ResponseCodes PromptSignature(string title, out string retFileName, bool displaySignature)
        {
            // Passes empty display text on, so both signature methods share the "PromptSignature"
            // counter and script; a call to either one advances it.
            return PromptSignatureEx2(title, String.Empty, out retFileName, displaySignature);            
        }

        /// <summary>
        /// The prompt signature.
        /// </summary>
        /// <param name="title">
        /// The title.
        /// </param>
        /// <param name="retFileName">
        /// The ret file name.
        /// </param>
        /// <param name="displaySignature"></param>
        /// <returns>
        /// The <see cref="ResponseCodes"/>.
        /// </returns>
        public override ResponseCodes PromptSignatureEx2(string title, string displayText, out string retFileName, bool displaySignature)
        {
            // The step key is "PromptSignature", not this method's own name.
            var methodSequence = GetSequenceValueAndIncrement("PromptSignature");
            var fileData = _responseParser.GetResponseDataForMethod("PromptSignature", methodSequence);
            // The file name is the scripted text with the <FileName> tags removed, and nothing
            // checks that the file exists. There is no try block here, so an exception from the
            // parser or from Replace reaches the caller.
            retFileName = fileData.Replace("<FileName>", "").Replace("</FileName>", "");

            return _responseParser.GetResponseCode("PromptSignature", methodSequence);
        }

        /// <summary>
        /// The prompt yes no.
        /// </summary>
        /// <param name="text">
        /// The text.
        /// </param>
        /// <param name="title"></param>
        /// <param name="retYesNo">
        /// The ret yes no.
        /// </param>
        /// <returns>
        /// The <see cref="ResponseCodes"/>.
        /// </returns>
        public override ResponseCodes PromptYesNo(string text, string title, out bool retYesNo)
        {
            var methodSequence = GetSequenceValueAndIncrement("PromptYesNo");
            var selectionData = _responseParser.GetResponseDataForMethod("PromptYesNo", methodSequence);
            selectionData = selectionData.Replace("<Selection>", "");
            selectionData = selectionData.Replace("</Selection>", "");

            // Upper-casing makes the match case-insensitive: <Selection>yes</Selection> gives true
            // and <Selection>No</Selection> gives false. Any other text, including a value with
            // spaces around it, logs an error and returns Failure with retYesNo set to false.
            if (selectionData.ToUpper() == "YES")
            {
                retYesNo = true;
            }
            else if (selectionData.ToUpper() == "NO")
            {
                retYesNo = false;
            }
            else
            {
                Log.LogError(@"Unable to Parse Yes/No Selection from XML definition");
                retYesNo = false;
                return ResponseCodes.Failure;
            }

            return _responseParser.GetResponseCode("PromptYesNo", methodSequence);
        }

        /// <summary>
        /// The chip and pin start transaction.
        /// </summary>
        /// <param name="parameters">
        /// The parameters.
        /// </param>
        /// <param name="results">
        /// The results.
        /// </param>
        /// <returns>
        /// The <see cref="ResponseCodes"/>.
        /// </returns>
        public override ResponseCodes EmvStartTransaction(Emv.EmvParameters parameters, out EmvCardData results)
        {
            // Builds the EMV card for a transaction start from one of two scripted forms: a
            // serialized card object, or an <EmvStart> element whose children are read below.
            // Either way the card ends up in _card for EMVFinishTransaction.
            var methodSequence = GetSequenceValueAndIncrement("EmvStartTransaction");
            var responseData = _responseParser.GetResponseDataForMethod("EmvStartTransaction", methodSequence);

            // Both the output and _card start as null, so after a failed start
            // EMVFinishTransaction does not find a card left over from an earlier transaction.
            results = null;
            _card = null;

            try
            {
                // A serialized card is returned and kept as it is; this path needs no track,
                // country or entry-method elements.
                if (GetNewSerializedCardData(out results , responseData))
                {
                    _card = results;
                    return _responseParser.GetResponseCode("EmvStartTransaction", methodSequence);
                }

                var doc = new XmlDocument();
                doc.XmlResolver = null;
                doc.LoadXml(responseData);
                // The paths are relative to the document, so the root must be EmvStart, for
                // example
                // <EmvStart><CardEntryMethod>ProximityReader</CardEntryMethod><CountryCode>840</CountryCode><TrackData>...</TrackData><VirtualEmvData>...</VirtualEmvData></EmvStart>.
                var cardEntryXmlElement = doc.SelectSingleNode("EmvStart/CardEntryMethod");
                if (cardEntryXmlElement == null)
                {
                    // Every exception thrown in this method is caught below, logged and turned
                    // into Failure.
                    throw new Exception("Card Entry Method Not Specified");
                }

                CardEntryMethods cardEntryMethod;
                // Parsed case-insensitively, so text such as "swiped" or "PROXIMITYREADER" is
                // accepted.
                if (!Enum.TryParse(cardEntryXmlElement.InnerText, true, out cardEntryMethod))
                {
                    throw new Exception("Invalid Card Entry Method Specified");
                }

                var countryCodeXmlElement = doc.SelectSingleNode("EmvStart/CountryCode");
                if (countryCodeXmlElement == null)
                {
                    throw new Exception("Country Code Not Specified");
                }

                var countryCode = countryCodeXmlElement.InnerText;

                // Only the exact strings "840" and "124" are accepted. They select UsEmvCardData
                // or CaEmvCardData, each built with the caller's public encryption key. Any other
                // value, including one with spaces around it, throws.
                switch (countryCode)
                {
                    case "840":
                        results = new UsEmvCardData(parameters.PublicEncryptionKey);
                        break;
                    case "124":
                        // The MAC value is found by text search over the whole response, so a
                        // missing <MacData> gives an empty string rather than an error.
                        results = new CaEmvCardData(parameters.PublicEncryptionKey)
                        {
                            MacValue = ExtractDataFromXMLString(responseData, "MacData")
                        };
                        break;
                    default:
                        throw new Exception("Invalid Country Code Specified");
                }

                var trackDataXmlElement = doc.SelectSingleNode("EmvStart/TrackData");
                if (trackDataXmlElement == null)
                {
                    throw new Exception("TrackData Not Specified");
                }

                var trackData = trackDataXmlElement.InnerText;

                // results is already assigned at this point. If this parse or a later step throws,
                // the caller's results output holds this partly built card while the method
                // returns Failure and _card stays null.
                results.ParseTrackData(new SensitiveString(trackData), true);
                results.CardEntryMethod = cardEntryMethod;
                // Encrypted data is filled in only when track parsing left it null. Track text
                // containing | is stored directly as the encrypted data; otherwise
                // GenerateEncryptedSwipe is called.
                if (results.EncryptedCardData == null)
                {
                    if (trackData.Contains("|"))
                    {
                        results.EncryptedCardData = trackData;
                    }
                    else
                    {
                        results.GenerateEncryptedSwipe();
                    }
                }

                // Only contactless entries take EMV tags at start. The card is kept for every
                // entry method, so a later EMVFinishTransaction has a card to update.
                if (cardEntryMethod == CardEntryMethods.ProximityReader)
                {
                    // A contactless start needs a non-blank <VirtualEmvData> child. Its outer XML
                    // is deserialized so that the model receives the VirtualEmvData element
                    // itself.
                    var virtualEmvDataXmlElement = doc.SelectSingleNode("EmvStart/VirtualEmvData");
                    if (virtualEmvDataXmlElement == null || string.IsNullOrWhiteSpace(virtualEmvDataXmlElement.InnerXml))
                    {
                        throw new Exception("EMV Data Not Found");
                    }

                    var virtualEmvData = _xmlUtilities.DeseralizeXmlToModel<VirtualEmvData>(virtualEmvDataXmlElement.OuterXml);

                    if (virtualEmvData == null)
                    {
                        throw new Exception("Unable to parse EMV Data");
                    }

                    // Writes the scripted EMV tags into the new card;
                    // UpdateCardDataWithEmvElements holds the mapping from fields to tags.
                    UpdateCardDataWithEmvElements(virtualEmvData, results);
                }
                // Assigned only after every check has passed.
                _card = results;
            }
            catch (Exception ex)
            {
                Log.LogError(@"Unable to Parse EMV Start Data from XML definition");
                Log.LogError(ex.ToString());
                return ResponseCodes.Failure;
            }

            return _responseParser.GetResponseCode("EmvStartTransaction", methodSequence);
        }

        /// <summary>
        /// Stores value under tag and replaces any earlier value. The old entry is removed first so
        /// that Add never finds the key already present. card must not be null; the caller in this
        /// class checks that.
        /// </summary>
        internal static void UpdateTagData(EmvCardData card, EmvTags tag, byte[] value)
        {
            if (card.Tags.ContainsKey(tag))
            {
                card.Tags.Remove(tag);
            }
            card.Tags.Add(tag, value);
        }

        /// <summary>
        /// Copies every non-blank field of the scripted EMV model onto the card; tags whose fields
        /// are blank keep their values. Most fields are hex text converted by
        /// StringUtilities.GetBytesFromHexString. The application label and the transaction PIN
        /// data are stored as raw string bytes, and the cardholder name goes to Name instead of a
        /// tag. A null model or a null card makes it return without changes. A conversion exception
        /// is not caught here; both callers in this class catch it, and tags written before it
        /// remain.
        /// </summary>
        internal static void UpdateCardDataWithEmvElements(VirtualEmvData tagData, EmvCardData cardData)
        {
            if (tagData == null || cardData == null)
            {
                return;
            }

            if (!string.IsNullOrWhiteSpace(tagData.EMVApplicationCryptogram))
            {
                UpdateTagData(cardData, EmvTags.ApplicationCryptogram,
                              StringUtilities.GetBytesFromHexString(tagData.EMVApplicationCryptogram));
            }

            if (!string.IsNullOrWhiteSpace(tagData.EMVApplicationInterchangeProfile))
            {
                UpdateTagData(cardData, EmvTags.ApplicationInterchangeProfile,
                              StringUtilities.GetBytesFromHexString(tagData.EMVApplicationInterchangeProfile));
            }

            if (!string.IsNullOrWhiteSpace(tagData.EMVApplicationTransactionCounter))
            {
                UpdateTagData(cardData, EmvTags.ApplicationTransactionCounter,
                              StringUtilities.GetBytesFromHexString(tagData.EMVApplicationTransactionCounter));
            }

            if (!string.IsNullOrWhiteSpace(tagData.EMVApplicationVersionNumber))
            {
                UpdateTagData(cardData, EmvTags.ApplicationVersionNumberICC,
                              StringUtilities.GetBytesFromHexString(tagData.EMVApplicationVersionNumber));
            }

            if (!string.IsNullOrWhiteSpace(tagData.EMVCardholderVerificationMethodResults))
            {
                UpdateTagData(cardData, EmvTags.CardholderVerificationMethodCVMResults,
                              StringUtilities.GetBytesFromHexString(tagData.EMVCardholderVerificationMethodResults));
            }

            // The cryptogram currency code field fills the TransactionCurrencyCode tag.
            if (!string.IsNullOrWhiteSpace(tagData.EMVCryptogramCurrencyCode))
            {
                UpdateTagData(cardData, EmvTags.TransactionCurrencyCode,
                              StringUtilities.GetBytesFromHexString(tagData.EMVCryptogramCurrencyCode));
            }

            if (!string.IsNullOrWhiteSpace(tagData.EMVCryptogramInformationData))
            {
                UpdateTagData(cardData, EmvTags.CryptogramInformationData,
                              StringUtilities.GetBytesFromHexString(tagData.EMVCryptogramInformationData));
            }

            if (!string.IsNullOrWhiteSpace(tagData.EMVDedicatedFileName))
            {
                UpdateTagData(cardData, EmvTags.DedicatedFileName,
                              StringUtilities.GetBytesFromHexString(tagData.EMVDedicatedFileName));
            }

            if (!string.IsNullOrWhiteSpace(tagData.EMVIssuerApplicationData))
            {
                UpdateTagData(cardData, EmvTags.IssuerApplicationData,
                              StringUtilities.GetBytesFromHexString(tagData.EMVIssuerApplicationData));
            }

            // The capability profile field fills the TerminalCapabilities tag.
            if (!string.IsNullOrWhiteSpace(tagData.EMVTerminalCapabilityProfile))
            {
                UpdateTagData(cardData, EmvTags.TerminalCapabilities,
                              StringUtilities.GetBytesFromHexString(tagData.EMVTerminalCapabilityProfile));
            }

            if (!string.IsNullOrWhiteSpace(tagData.EMVTerminalCountryCode))
            {
                UpdateTagData(cardData, EmvTags.TerminalCountryCode,
                              StringUtilities.GetBytesFromHexString(tagData.EMVTerminalCountryCode));
            }

            if (!string.IsNullOrWhiteSpace(tagData.EMVTerminalType))
            {
                UpdateTagData(cardData, EmvTags.TerminalType,
                              StringUtilities.GetBytesFromHexString(tagData.EMVTerminalType));
            }

            if (!string.IsNullOrWhiteSpace(tagData.EMVTerminalVerificationResults))
            {
                UpdateTagData(cardData, EmvTags.TerminalVerificationResults,
                              StringUtilities.GetBytesFromHexString(tagData.EMVTerminalVerificationResults));
            }

            if (!string.IsNullOrWhiteSpace(tagData.EMVTransactionDate))
            {
                UpdateTagData(cardData, EmvTags.TransactionDate,
                              StringUtilities.GetBytesFromHexString(tagData.EMVTransactionDate));
            }

            if (!string.IsNullOrWhiteSpace(tagData.EMVTransactionType))
            {
                UpdateTagData(cardData, EmvTags.TransactionType,
                              StringUtilities.GetBytesFromHexString(tagData.EMVTransactionType));
            }

            if (!string.IsNullOrWhiteSpace(tagData.EMVUnpredictableNumber))
            {
                UpdateTagData(cardData, EmvTags.UnpredictableNumber,
                              StringUtilities.GetBytesFromHexString(tagData.EMVUnpredictableNumber));
            }

            if (!string.IsNullOrWhiteSpace(tagData.EMVFormFactorIndicator))
            {
                UpdateTagData(cardData, EmvTags.FormFactorIndicator,
                              StringUtilities.GetBytesFromHexString(tagData.EMVFormFactorIndicator));
            }

            if (!string.IsNullOrWhiteSpace(tagData.EMVCustomerExclusiveData))
            {
                UpdateTagData(cardData, EmvTags.CustomerExclusiveData,
                              StringUtilities.GetBytesFromHexString(tagData.EMVCustomerExclusiveData));
            }

            if (!string.IsNullOrWhiteSpace(tagData.EMVTransactionSequenceCounter))
            {
                UpdateTagData(cardData, EmvTags.TransactionSequenceCounter,
                              StringUtilities.GetBytesFromHexString(tagData.EMVTransactionSequenceCounter));
            }

            // EMVResponseCode fills the AuthorisationResponseCode tag.
            if (!string.IsNullOrWhiteSpace(tagData.EMVResponseCode))
            {
                UpdateTagData(cardData, EmvTags.AuthorisationResponseCode,
                              StringUtilities.GetBytesFromHexString(tagData.EMVResponseCode));
            }

            // Issuer script results go to the InternalIssuerScriptResults tag.
            if (!string.IsNullOrWhiteSpace(tagData.EMVIssuerScriptResults))
            {
                UpdateTagData(cardData, EmvTags.InternalIssuerScriptResults,
                              StringUtilities.GetBytesFromHexString(tagData.EMVIssuerScriptResults));
                
            }

            // The card sequence number fills the ApplicationPrimaryAccountNumberSequenceNumber
            // tag.
            if (!string.IsNullOrWhiteSpace(tagData.EMVCardSequenceNumber))
            {
                UpdateTagData(cardData, EmvTags.ApplicationPrimaryAccountNumberSequenceNumber,
                              StringUtilities.GetBytesFromHexString(tagData.EMVCardSequenceNumber));
            }

            if (!string.IsNullOrWhiteSpace(tagData.EMVApplicationPreferredName))
            {
                UpdateTagData(cardData, EmvTags.ApplicationPreferredName,
                              StringUtilities.GetBytesFromHexString(tagData.EMVApplicationPreferredName));
            }

            // Unlike the preferred name above it, the label is stored as the string's raw bytes
            // and is not decoded from hex.
            if (!string.IsNullOrWhiteSpace(tagData.EMVApplicationLabel))
            {
                UpdateTagData(cardData, EmvTags.ApplicationLabel,
                              StringUtilities.GetRawBytesFromString(tagData.EMVApplicationLabel));
            }

            if (!string.IsNullOrWhiteSpace(tagData.EMVTransactionStatusInformation))
            {
                UpdateTagData(cardData, EmvTags.TransactionStatusInformation,
                                StringUtilities.GetBytesFromHexString(tagData.EMVTransactionStatusInformation));
            }

            // The cardholder name is set on the Name property as a SensitiveString and is not
            // written as a tag.
            if (!string.IsNullOrWhiteSpace(tagData.EMVCardholderName))
            {
                cardData.Name = new SensitiveString(tagData.EMVCardholderName);
            }

            // The PIN data is also stored as raw string bytes, not read as hex.
            if (!string.IsNullOrWhiteSpace(tagData.EMVTransactionPINData))
            {
                UpdateTagData(
                    cardData,
                    EmvTags.TransactionPersonalIdentificationNumber,
                    StringUtilities.GetRawBytesFromString(tagData.EMVTransactionPINData));
            }

            // PinVerified is copied only onto a UsEmvCardData, and it is copied whether or not the
            // script set it, so PinEntrySuccessful takes whatever value the model holds.
            var data = cardData as UsEmvCardData;

            if (data != null)
            {
                data.PinEntrySuccessful = tagData.PinVerified;
            }
        }

        /// <summary>
        /// The emv finish transaction.
        /// </summary>
        /// <param name="processorResponse">
        /// The processor response.
        /// </param>
        /// <param name="cardResponse">
        /// The card response.
        /// </param>
        /// <returns>
        /// The <see cref="ResponseCodes"/>.
        /// </returns>
        public override ResponseCodes EMVFinishTransaction(Emv.EmvProcessorResponse processorResponse, out Emv.EmvCardResponse cardResponse)
        {
            // Completes the EMV flow begun by EmvStartTransaction. A scripted <EmvCardResponse> is
            // deserialized whole and returned without touching _card. Otherwise the VirtualEmvData
            // of the <EmvFinish> element is applied to the card kept from the start call.
            var methodSequence = GetSequenceValueAndIncrement("EMVFinishTransaction");
            var responseData = _responseParser.GetResponseDataForMethod("EMVFinishTransaction", methodSequence);

            // Stays null until one of the two paths builds a response. On Failure it is still
            // null, unless the throw happens after the response is assigned further down.
            cardResponse = null;

            try
            {
                if (responseData.Contains("<EmvCardResponse"))
                {
                    DataContractSerializer serializer = new DataContractSerializer(typeof(Emv.EmvCardResponse));
                    // ReadObject succeeds only if the scripted text has EmvCardResponse as its
                    // root; a failure is caught below and returned as Failure.
                    using (MemoryStream ms = new MemoryStream(Encoding.UTF8.GetBytes(responseData)))
                    {
                        cardResponse = (Emv.EmvCardResponse)serializer.ReadObject(ms);
                    }

                    return _responseParser.GetResponseCode("EMVFinishTransaction", methodSequence);
                }

                var doc = new XmlDocument();
                doc.XmlResolver = null;
                doc.LoadXml(responseData);
                
                // The root must be EmvFinish, and a missing or blank VirtualEmvData child is an
                // error.
                var virtualEmvDataXmlElement = doc.SelectSingleNode("EmvFinish/VirtualEmvData");
                if (virtualEmvDataXmlElement == null || string.IsNullOrWhiteSpace(virtualEmvDataXmlElement.InnerXml))
                {
                    throw new Exception("EMV Data Not Found");
                }

                var virtualEmvData = _xmlUtilities.DeseralizeXmlToModel<VirtualEmvData>(virtualEmvDataXmlElement.OuterXml);

                if (virtualEmvData == null)
                {
                    throw new Exception("Unable to parse EMV Data");
                }

                // FinalCardData is the same object held in _card, so the tags are written into the
                // card the start call returned. If no start succeeded, _card is null,
                // UpdateCardDataWithEmvElements changes nothing, and FinalCardData is null while
                // the scripted code is still returned.
                cardResponse = new Emv.EmvCardResponse { FinalCardData = _card };
                UpdateCardDataWithEmvElements(virtualEmvData, cardResponse.FinalCardData);
                
            }
            catch (Exception ex)
            {
                Log.LogError(@"Unable to Parse EMV Finish Data from XML definition");
                Log.LogError(ex.ToString());
                return ResponseCodes.Failure;
            }

            return _responseParser.GetResponseCode("EMVFinishTransaction",methodSequence);
        }

        /// <summary>
        /// The chip and pin configure device.
        /// </summary>
        /// <returns>
        /// The <see cref="ResponseCodes"/>.
        /// </returns>
        public override ResponseCodes EmvConfigureDevice()
        {
            // Nothing is configured; the call uses one EmvConfigureDevice step and returns its
            // scripted code.
            var methodSequence = GetSequenceValueAndIncrement("EmvConfigureDevice");
            return _responseParser.GetResponseCode("EmvConfigureDevice", methodSequence);
        }

        /// <summary>
        /// The prompt multiple choice question.
        /// </summary>
        /// <param name="question">
        /// The question.
        /// </param>
        /// <returns>
        /// The <see cref="ResponseCodes"/>.
        /// </returns>
        public override ResponseCodes PromptMultipleChoiceQuestion(PinPadDeviceSurveyQuestion question)
        {
            // Reads one integer from <Response> tags into the question; for example,
            // <Response>3</Response> sets ResponseSelected to 3. int.Parse throws on empty or
            // non-numeric text, which is caught and returned as Failure with the question
            // unchanged.
            var methodSequence = GetSequenceValueAndIncrement("PromptMultipleChoiceQuestion");
            var surveyData = _responseParser.GetResponseDataForMethod("PromptMultipleChoiceQuestion", methodSequence);
            try
            {
                surveyData = surveyData.Replace("<Response>", "");
                surveyData = surveyData.Replace("</Response>", "");
                question.ResponseSelected = int.Parse(surveyData);
            }
            catch (Exception ex)
            {
                Log.LogError(@"Unable to parse question response data from XML definition");
                Log.LogError(ex.ToString());
                return ResponseCodes.Failure;
            }

            return _responseParser.GetResponseCode("PromptMultipleChoiceQuestion", methodSequence);
        }

        /// <summary>
        /// The prompt multiple choice survey.
        /// </summary>
        /// <param name="survey">
        /// The survey.
        /// </param>
        /// <returns>
        /// The <see cref="ResponseCodes"/>.
        /// </returns>
        public override ResponseCodes PromptMultipleChoiceSurvey(PinPadDeviceSurvey survey)
        {
            var methodSequence = GetSequenceValueAndIncrement("PromptMultipleChoiceSurvey");
            var surveyData = _responseParser.GetResponseDataForMethod("PromptMultipleChoiceSurvey", methodSequence);
            // The survey is sorted before the responses are applied, so the comma list matches the
            // questions in the order SortList leaves them.
            survey.SortList();
            try
            {
                surveyData = surveyData.Replace("<Responses>", "");
                surveyData = surveyData.Replace("</Responses>", "");

                // Splits on commas and drops empty entries, so <Responses>2,,4</Responses> gives
                // [2, 4]; Convert.ToInt32 accepts spaces around each number. Every entry is
                // converted before any question is touched, so one bad entry fails the whole call
                // and changes no answers.
                var responses = Array.ConvertAll(surveyData.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries), Convert.ToInt32);

                for (int i = 0; i < survey.QuestionList.Count; i++)
                {
                    // Questions after the last response keep their current selection, and extra
                    // responses are ignored. With [2, 4] and three questions, the first two get 2
                    // and 4 and the third is unchanged.
                    if (responses.GetLength(0) > i)
                    {
                        survey.QuestionList[i].ResponseSelected = responses[i];
                    }
                }
            }
            catch (Exception ex)
            {
                Log.LogError(@"Unable to parse survey response data from XML definition");
                Log.LogError(ex.ToString());
                return ResponseCodes.Failure;
            }

            return _responseParser.GetResponseCode("PromptMultipleChoiceSurvey", methodSequence);
        }

        /// <summary>
        /// The get device m id.
        /// </summary>
        /// <param name="mid">
        /// The mid.
        /// </param>
        /// <returns>
        /// The <see cref="ResponseCodes"/>.
        /// </returns>
        public override ResponseCodes GetDeviceMid(out string mid)
        {
            // The MID comes from the device settings, not from the script; only the response code
            // is scripted, and the step is still used up.
            mid = this.MyDeviceSettings.Mid;
            var methodSequence = GetSequenceValueAndIncrement("GetDeviceMid");

            return _responseParser.GetResponseCode("GetDeviceMid", methodSequence);
        }

        /// <summary>
        /// The get device m id.
        /// </summary>
        /// <param name="mid">
        /// The mid.
        /// </param>
        /// <returns>
        /// The <see cref="ResponseCodes"/>.
        /// </returns>
        public override ResponseCodes GetDeviceCreditMid(out string mid)
        {
            // Works like GetDeviceMid, but reads CreditMid and keeps its own counter.
            mid = this.MyDeviceSettings.CreditMid;
            var methodSequence = GetSequenceValueAndIncrement("GetDeviceCreditMid");

            return _responseParser.GetResponseCode("GetDeviceCreditMid", methodSequence);
        }

        /// <summary>
        /// Determine whether image is supported or has errors
        /// </summary>
        /// <param name="path"> Image location </param>
        /// <param name="valid"> Result of image validation </param>
        /// <param name="message"> Message returned </param>
        /// <returns> Result ResponseCode </returns>
        public override ResponseCodes IsValidImage(string path, out bool valid, out string message)
        {
            // Finds <Valid> and <Message> by text search; 7 and 9 are the lengths of those opening
            // tags. For <Valid>true</Valid><Message>ok</Message>, valid is Substring(7, 11 - 0 -
            // 7) = "true" and message is "ok".
            var methodSequence = GetSequenceValueAndIncrement("IsValidImage");

            var stringData =_responseParser.GetResponseDataForMethod("IsValidImage", methodSequence);

            try
            {
                var validStartIndex = stringData.IndexOf("<Valid>", StringComparison.Ordinal);
                var validEndIndex = stringData.IndexOf("</Valid>", StringComparison.Ordinal);
                var messageStartIndex = stringData.IndexOf("<Message>", StringComparison.Ordinal);
                var messageEndIndex = stringData.IndexOf("</Message>", StringComparison.Ordinal);

                // A missing <Valid> means false, and a missing <Message> means an empty string. An
                // opening tag without its closing tag, or a value bool.Parse rejects, throws, and
                // the catch resets both outputs.
                valid = validStartIndex >= 0 ? bool.Parse(stringData.Substring(validStartIndex + 7, validEndIndex - validStartIndex - 7)) : false;
                message = messageStartIndex >= 0 ? stringData.Substring(messageStartIndex + 9, messageEndIndex - messageStartIndex - 9) : String.Empty;
            }
            catch (Exception ex)
            {
                Log.LogError(@"Unable to Parse IsValidImage Data from XML definition");
                Log.LogError(ex.ToString());
                valid = false;
                message = string.Empty;
                return ResponseCodes.Failure;
            }

            return this._responseParser.GetResponseCode("IsValidImage", methodSequence);
        }

        /// <summary>
        /// The is legacy device.
        /// </summary>
        /// <returns>
        /// The <see cref="bool"/>.
        /// </returns>
        public override bool IsLegacyDevice()
        {
            // A fixed answer; no step is used.
            return false;
        }

        /// <summary>
        /// The get form version from device.
        /// </summary>
        /// <param name="formVersion">
        /// The form version.
        /// </param>
        /// <returns>
        /// The <see cref="ResponseCodes"/>.
        /// </returns>
        public override ResponseCodes GetFormVersionFromDevice(out string formVersion)
        {
            // The version is the scripted text with the <FormVersion> tags removed, with no
            // parsing or checking.
            var methodSequence = GetSequenceValueAndIncrement("GetFormVersionFromDevice");
            var formData = _responseParser.GetResponseDataForMethod("GetFormVersionFromDevice", methodSequence);
            formVersion = formData.Replace("<FormVersion>", "").Replace("</FormVersion>", "");
            return _responseParser.GetResponseCode("GetFormVersionFromDevice", methodSequence);
        }

        /// <summary>
        /// The get form version from installation.
        /// </summary>
        /// <param name="formVersion">
        /// The form version.
        /// </param>
        /// <returns>
        /// The <see cref="ResponseCodes"/>.
        /// </returns>
        public override ResponseCodes GetFormVersionFromInstallation(out string formVersion)
        {
            // Same shape as GetFormVersionFromDevice but with its own counter and key, so the two
            // versions can be scripted separately.
            var methodSequence = GetSequenceValueAndIncrement("GetFormVersionFromInstallation");
            var formData = _responseParser.GetResponseDataForMethod("GetFormVersionFromInstallation", methodSequence);
            formVersion = formData.Replace("<FormVersion>", "").Replace("</FormVersion>", "");
            return _responseParser.GetResponseCode("GetFormVersionFromInstallation", methodSequence);
        }


        /// <summary>
        /// The device update.
        /// </summary>
        /// <returns>
        /// The <see cref="ResponseCodes"/>.
        /// </returns>
        public override ResponseCodes DeviceUpdate()
        {
            // No update runs; the call returns only the scripted code for this step.
            var methodSequence = GetSequenceValueAndIncrement("DeviceUpdate");
            return _responseParser.GetResponseCode("DeviceUpdate", methodSequence);
        }

        /// <summary>
        /// The check for device update.
        /// </summary>
        /// <param name="updateIsAvailable">
        /// The update is available.
        /// </param>
        /// <param name="updateIsRequired">
        /// The update is required.
        /// </param>
        /// <returns>
        /// The <see cref="ResponseCodes"/>.
        /// </returns>
        public override ResponseCodes CheckForDeviceUpdate(out bool updateIsAvailable, out bool updateIsRequired)
        {
            // 17 and 16 are the lengths of <UpdateAvailable> and <UpdateRequired>. Each flag is
            // false when its opening tag is missing, so <UpdateAvailable>true</UpdateAvailable> on
            // its own reports an update that is available but not required.
            var methodSequence = GetSequenceValueAndIncrement("CheckForDeviceUpdate");
            var responseData = _responseParser.GetResponseDataForMethod("CheckForDeviceUpdate", methodSequence);

            try
            {
                var availStartIndex = responseData.IndexOf("<UpdateAvailable>", StringComparison.Ordinal);
                var availEndIndex = responseData.IndexOf("</UpdateAvailable>", StringComparison.Ordinal);
                var reqStartIndex = responseData.IndexOf("<UpdateRequired>", StringComparison.Ordinal);
                var reqEndIndex = responseData.IndexOf("</UpdateRequired>", StringComparison.Ordinal);

                updateIsAvailable = availStartIndex >= 0 ? bool.Parse(responseData.Substring(availStartIndex + 17, availEndIndex - availStartIndex - 17)) : false;
                updateIsRequired = reqStartIndex >= 0 ? bool.Parse(responseData.Substring(reqStartIndex + 16, reqEndIndex - reqStartIndex - 16)) : false;
            }
            catch (Exception ex)
            {
                Log.LogError(@"Unable to Parse CheckForDeviceUpdate Data from XML definition");
                Log.LogError(ex.ToString());
                updateIsAvailable = false;
                updateIsRequired = false;
                return ResponseCodes.Failure;
            }

            return _responseParser.GetResponseCode("CheckForDeviceUpdate", methodSequence);
        }

        /// <summary>
        /// The verify connected device.
        /// </summary>
        /// <param name="deviceIsCorrect">
        /// The device is correct.
        /// </param>
        /// <returns>
        /// The <see cref="ResponseCodes"/>.
        /// </returns>
        public override ResponseCodes VerifyConnectedDevice(out bool deviceIsCorrect)
        {
            var methodSequence = GetSequenceValueAndIncrement("VerifyConnectedDevice");
            var stringData = _responseParser.GetResponseDataForMethod("VerifyConnectedDevice", methodSequence);

            try
            {
                // The text between the <DeviceCorrect> tags must be something bool.Parse accepts,
                // such as true or False. Anything else, including an empty element, gives Failure
                // with deviceIsCorrect set to false.
                deviceIsCorrect = Boolean.Parse(stringData.Replace("<DeviceCorrect>", "").Replace("</DeviceCorrect>", ""));
            }
            catch (Exception ex)
            {
                Log.LogError(@"Unable to Parse VerifyConnectedDevice Data from XML definition");
                Log.LogError(ex.ToString());
                deviceIsCorrect = false;
                return ResponseCodes.Failure;
            }
     
            return _responseParser.GetResponseCode("VerifyConnectedDevice", methodSequence);
        }

        /// <summary>
        /// The perform device update.
        /// </summary>
        /// <param name="backgroundWorker">
        /// The background worker.
        /// </param>
        /// <returns>
        /// The <see cref="ResponseCodes"/>.
        /// </returns>
        public override ResponseCodes PerformDeviceUpdate(BackgroundWorker backgroundWorker)
        {
            // The result is only the scripted code for this PerformDeviceUpdate step.
            var methodSequence = GetSequenceValueAndIncrement("PerformDeviceUpdate");
            return _responseParser.GetResponseCode("PerformDeviceUpdate", methodSequence);
        }

        /// <summary>
        /// The copy files to device.
        /// </summary>
        /// <param name="backgroundWorker">
        /// The background worker.
        /// </param>
        /// <returns>
        /// The <see cref="ResponseCodes"/>.
        /// </returns>
        public override ResponseCodes CopyFilesToDevice(BackgroundWorker backgroundWorker)
        {
            // Same pattern, with its own CopyFilesToDevice counter.
            var methodSequence = GetSequenceValueAndIncrement("CopyFilesToDevice");
            return _responseParser.GetResponseCode("CopyFilesToDevice", methodSequence);
        }

        /// <summary>
        /// Verifies the chip and pin CAPK settings.
        /// </summary>
        /// <returns>
        /// The <see cref="ResponseCodes"/>.
        /// </returns>
        public override ResponseCodes VerifyEmvCapkSettings()
        {
            // Returns the scripted code for one VerifyEmvCapkSettings step; no key settings are
            // examined.
            var methodSequence = GetSequenceValueAndIncrement("VerifyEmvCapkSettings");
            return _responseParser.GetResponseCode("VerifyEmvCapkSettings", methodSequence);
        }

        public override ResponseCodes VerifyDeviceForms()
        {
            // Same pattern: uses one VerifyDeviceForms step and returns its scripted code.
            var methodSequence = GetSequenceValueAndIncrement("VerifyDeviceForms");
            return _responseParser.GetResponseCode("VerifyDeviceForms", methodSequence);
        }

        /// <summary>
        /// The display next slide.
        /// </summary>
        /// <returns>
        /// The <see cref="ResponseCodes"/>.
        /// </returns>
        public override ResponseCodes DisplayNextSlide()
        {
            // Each slide-show method keeps its own counter, so a script lists codes separately for
            // DisplayNextSlide, LoadSlides, StartSlideShow, StopSlideShow and UpdateSlideSettings.
            var methodSequence = GetSequenceValueAndIncrement("DisplayNextSlide");
            return _responseParser.GetResponseCode("DisplayNextSlide", methodSequence);
        }

        /// <summary>
        /// The load slides.
        /// </summary>
        /// <returns>
        /// The <see cref="ResponseCodes"/>.
        /// </returns>
        public override ResponseCodes LoadSlides()
        {
            var methodSequence = GetSequenceValueAndIncrement("LoadSlides");
            return _responseParser.GetResponseCode("LoadSlides", methodSequence);
        }

        /// <summary>
        /// The start slide show.
        /// </summary>
        /// <returns>
        /// The <see cref="ResponseCodes"/>.
        /// </returns>
        public override ResponseCodes StartSlideShow()
        {
            var methodSequence = GetSequenceValueAndIncrement("StartSlideShow");
            return _responseParser.GetResponseCode("StartSlideShow", methodSequence);
        }

        /// <summary>
        /// The stop slide show.
        /// </summary>
        /// <returns>
        /// The <see cref="ResponseCodes"/>.
        /// </returns>
        public override ResponseCodes StopSlideShow(bool interuptCurrentSlide = false)
        {
            // interuptCurrentSlide does not change which step or code is used.
            var methodSequence = GetSequenceValueAndIncrement("StopSlideShow");
            return _responseParser.GetResponseCode("StopSlideShow", methodSequence);
        }

        /// <summary>
        /// The update slide settings.
        /// </summary>
        /// <returns>
        /// The <see cref="ResponseCodes"/>.
        /// </returns>
        public override ResponseCodes UpdateSlideSettings()
        {
            var methodSequence = GetSequenceValueAndIncrement("UpdateSlideSettings");
            return _responseParser.GetResponseCode("UpdateSlideSettings", methodSequence);
        }

        public override ResponseCodes PromptCanadianDebitPin(
            SecureCardData cardData,
            string amount,
            Languages language,
            TransactionTypes transactionType,
            int tipSupport,
            out string pinBlock,
            out BankAccountTypes bankAccountType,
            out string serialNo,
            out int tipAmount)
        {
            // Reads four values from the scripted text by tag: PinBlock, BankAccountType, SerialNo
            // and TipAmount. A missing PinBlock or SerialNo comes back empty, but a missing
            // BankAccountType or TipAmount passes an empty string to Enum.Parse or int.Parse,
            // which throws.
            var methodSequence = GetSequenceValueAndIncrement("PromptCanadianDebitPin");
            var responseData = _responseParser.GetResponseDataForMethod("PromptCanadianDebitPin", methodSequence);

            try
            {
                pinBlock = ExtractDataFromXMLString(responseData, "PinBlock");
                // Enum.Parse here is case-sensitive and also accepts a numeric string.
                bankAccountType = (BankAccountTypes)Enum.Parse(
                    typeof(BankAccountTypes),
                    this.ExtractDataFromXMLString(responseData, "BankAccountType"));
                serialNo = ExtractDataFromXMLString(responseData, "SerialNo");
                tipAmount = int.Parse(this.ExtractDataFromXMLString(responseData, "TipAmount"));
            }
            catch (Exception ex)
            {
                Log.LogError("Unable to Parse PromptCanadianDebitPin Data from XML definition");
                Log.LogError(ex.ToString());
                pinBlock = "";
                // On failure, the account type is the cast of -1, which need not be a declared
                // BankAccountTypes member; callers receive it together with Failure.
                bankAccountType = (BankAccountTypes)(-1);
                serialNo = "";
                tipAmount = 0;
                return ResponseCodes.Failure;
            }

            return _responseParser.GetResponseCode("PromptCanadianDebitPin", methodSequence);
        }

        public override ResponseCodes GetCanadianDebitMacData(
            string mid,
            TransactionTypes transactionType,
            string amount,
            BankAccountTypes accountType,
            string posSequenceNo,
            SecureCardData cardData,
            out string macData)
        {
            // The MAC is returned exactly as scripted. A missing <MacData> gives an empty string
            // and still returns the scripted code, because only an unclosed tag throws.
            var methodSequence = GetSequenceValueAndIncrement("GetCanadianDebitMacData");
            var responseData = _responseParser.GetResponseDataForMethod("GetCanadianDebitMacData", methodSequence);
            try
            {
                macData = ExtractDataFromXMLString(responseData, "MacData");
            }
            catch (Exception ex)
            {
                Log.LogError("Unable to Parse GetCanadianDebitMacData Data from XML definition");
                Log.LogError(ex.ToString());
                macData = "";
                return ResponseCodes.Failure;
            }

            return _responseParser.GetResponseCode("GetCanadianDebitMacData", methodSequence);
        }

        public override ResponseCodes CanadianDebitOperation(
            CanadianDebitOperations operation,
            Languages language,
            string value1,
            string value2)
        {
            // The result is only the scripted code for this CanadianDebitOperation step.
            var methodSequence = GetSequenceValueAndIncrement("CanadianDebitOperation");
            return _responseParser.GetResponseCode("CanadianDebitOperation", methodSequence);
        }

        public override ResponseCodes GetCanadianDebitSerialNo(out string serialNo)
        {
            var methodSequence = GetSequenceValueAndIncrement("GetCanadianDebitSerialNo");
            var responseData = _responseParser.GetResponseDataForMethod("GetCanadianDebitSerialNo", methodSequence);
            try
            {
                // Empty when <SerialNo> is missing; only an opening tag without a closing tag
                // reaches the catch.
                serialNo = ExtractDataFromXMLString(responseData, "SerialNo");
            }
            catch (Exception ex)
            {
                Log.LogError("Unable to Parse GetCanadianDebitSerialNo Data from XML definition");
                Log.LogError(ex.ToString());
                serialNo = "";
                return ResponseCodes.Failure;
            }

            return _responseParser.GetResponseCode("GetCanadianDebitSerialNo", methodSequence);
        }

        public override ResponseCodes GetCanadianDebitResponseValidation(
            Languages language,
            string macValue,
            string balanceEncryption,
            string fieldKey,
            string pinKey,
            string macKey,
            string isoResponseCode,
            string bankResponseCode,
            string balance,
            string serialNo,
            string transactionDate,
            string transactionTime,
            TransactionTypes transactionType,
            string approvalCode,
            string posSequenceNo,
            out MacValidationResults macResult,
            bool newFieldKey = false,
            bool newPinKey = false,
            bool newMacKey = false)
        {
            // The outcome is the scripted <MacResult> value, parsed case-sensitively into
            // MacValidationResults; for example, <MacResult>Unsuccessful</MacResult>.
            var methodSequence = GetSequenceValueAndIncrement("GetCanadianDebitResponseValidation");
            var responseData = _responseParser.GetResponseDataForMethod(
                "GetCanadianDebitResponseValidation",
                methodSequence);

            try
            {
                macResult = (MacValidationResults)Enum.Parse(
                    typeof(MacValidationResults),
                    this.ExtractDataFromXMLString(responseData, "MacResult"));
            }
            catch (Exception ex)
            {
                Log.LogError("Unable to Parse GetCanadianDebitResponseValidation Data from XML definition");
                Log.LogError(ex.ToString());
                // A missing or unknown result name falls back to Unsuccessful, returned with
                // Failure.
                macResult = MacValidationResults.Unsuccessful;
                return ResponseCodes.Failure;
            }

            return _responseParser.GetResponseCode("GetCanadianDebitResponseValidation", methodSequence);
        }

        public override ResponseCodes EmvGetCapkFileVersion(out string version)
        {
            var methodSequence = GetSequenceValueAndIncrement("EmvGetCapkFileVersion");
            var responseData = _responseParser.GetResponseDataForMethod("EmvGetCapkFileVersion", methodSequence);
            try
            {
                // The version text is returned unparsed, and is empty if the element is missing.
                version = ExtractDataFromXMLString(responseData, "Version");
            }
            catch (Exception ex)
            {
                Log.LogError("Unable to Parse EmvGetCapkFileVersion Data from XML definition");
                Log.LogError(ex.ToString());
                version = "";
                return ResponseCodes.Failure;
            }

            return _responseParser.GetResponseCode("EmvGetCapkFileVersion", methodSequence);
        }

        public override ResponseCodes EMVUpdateProcessorScript(string scriptId, bool clearFlag, byte[] scriptData)
        {
            // The call uses one EMVUpdateProcessorScript step and returns its scripted code.
            var methodSequence = GetSequenceValueAndIncrement("EMVUpdateProcessorScript");
            return _responseParser.GetResponseCode("EMVUpdateProcessorScript", methodSequence);
        }

        public override ResponseCodes PromptFleet(FleetPrompts prompt, out string value)
        {
            var methodSequence = GetSequenceValueAndIncrement("PromptFleet");
            var responseData = _responseParser.GetResponseDataForMethod("PromptFleet", methodSequence);
            try
            {
                // The same <Value> element answers every fleet prompt type, so a script varies the
                // answers through step order.
                value = ExtractDataFromXMLString(responseData, "Value");
            }
            catch (Exception ex)
            {
                Log.LogError("Unable to Parse PromptFleet Data from XML definition");
                Log.LogError(ex.ToString());
                value = "";
                return ResponseCodes.Failure;
            }

            return _responseParser.GetResponseCode("PromptFleet", methodSequence);
        }

        public override ResponseCodes UpdateLogo()
        {
            // UpdateLogo, LogoTemplate and LoadScript each keep a separate counter and return only
            // their scripted code.
            var methodSequence = GetSequenceValueAndIncrement("UpdateLogo");
            return _responseParser.GetResponseCode("UpdateLogo", methodSequence);
        }

        public override ResponseCodes LogoTemplate()
        {
            var methodSequence = GetSequenceValueAndIncrement("LogoTemplate");
            return _responseParser.GetResponseCode("LogoTemplate", methodSequence);
        }

        public override ResponseCodes LoadScript()
        {
            var methodSequence = GetSequenceValueAndIncrement("LoadScript");
            return _responseParser.GetResponseCode("LoadScript", methodSequence);
        }

        #region LinkPoint 4.0 Changes

        public override ResponseCodes ConfirmAmount(
            Languages language,
            TransactionTypes transactionType,
            int amount,
            out bool yesOrNo)
        {
            var methodSequence = GetSequenceValueAndIncrement("ConfirmAmount");
            var responseData = _responseParser.GetResponseDataForMethod("ConfirmAmount", methodSequence);
            try
            {
                // Matches YES or NO in any letter case. Any other value, including an empty or
                // missing element, throws inside the try and returns Failure with yesOrNo set to
                // false.
                var responseValue = ExtractDataFromXMLString(responseData, "YesOrNo");
                if (responseValue.ToUpper() == "YES")
                {
                    yesOrNo = true;
                }
                else if (responseValue.ToUpper() == "NO")
                {
                    yesOrNo = false;
                }
                else
                {
                    throw new Exception("[" + responseValue + "] value for YesOrNo element is invalid");
                }
            }
            catch (Exception ex)
            {
                Log.LogError("Unable to Parse PromptFleet Data from XML definition");
                Log.LogError(ex.ToString());
                yesOrNo = false;
                return ResponseCodes.Failure;
            }

            return _responseParser.GetResponseCode("ConfirmAmount", methodSequence);
        }

        public override ResponseCodes DisplayScrollingText(string text)
        {
            var methodSequence = GetSequenceValueAndIncrement("DisplayScrollingText");
            return _responseParser.GetResponseCode("DisplayScrollingText", methodSequence);
        }

        public override ResponseCodes PromptCardSwipeWithAmount(
            SecureCardData cardData,
            int amount,
            bool isRefundType,
            bool suppressTap = false)
        {
            // Follows PromptCardSwipe's order, but uses ExtractDataFromXMLString, so a missing tag
            // gives empty text instead of an exception.
            var methodSequence = GetSequenceValueAndIncrement("PromptCardSwipeWithAmount");
            var responseData = _responseParser.GetResponseDataForMethod("PromptCardSwipeWithAmount", methodSequence);
            try
            {
                if (GetSerializedCardData(cardData, responseData))
                {
                    return _responseParser.GetResponseCode("PromptCardSwipeWithAmount", methodSequence);
                }

                var trackDataString = this.ExtractDataFromXMLString(responseData, "TrackData");
                var encryptedDataString = this.ExtractDataFromXMLString(responseData, "EncryptedData");

                // Track Data.
                if (trackDataString.Length > 0)
                {
                    cardData.ParseTrackData(new SensitiveString(trackDataString.Trim()));

                    // Encrypted Stats.
                    cardData.GenerateEncryptedSwipe();
                }
                else if (encryptedDataString.Length > 0)
                {
                    cardData.EncryptedCardData = encryptedDataString.Trim();
                }
                else
                {
                    cardData.EncryptedCardData = string.Empty;
                }

                // The entry method is set to Swiped on every tag path.
                cardData.CardEntryMethod = CardEntryMethods.Swiped;
            }
            catch (Exception ex)
            {
                Log.LogError("Unable to Parse Card Data from XML definition");
                Log.LogError(ex.ToString());
                return ResponseCodes.Failure;
            }

            return _responseParser.GetResponseCode("PromptCardSwipeWithAmount", methodSequence);
        }

        #endregion
        #region LP4.0 Standardization Enhancements

        public override ResponseCodes PromptTip(Languages language, string amount, out int tipAmount)
        {
            // Passes through to PromptTip(out int), so both overloads share the "PromptTip"
            // counter and script.
            return PromptTip(out tipAmount);
        }

        public override ResponseCodes ShowLogo()
        {
            var methodSequence = GetSequenceValueAndIncrement("ShowLogo");
            return _responseParser.GetResponseCode("ShowLogo", methodSequence);
        }

        public override ResponseCodes ShowMessage(MessageUtilities.Messages message)
        {
            var methodSequence = GetSequenceValueAndIncrement("ShowMessage");
            return _responseParser.GetResponseCode("ShowMessage", methodSequence);
        }

        public override ResponseCodes ValidateDevice(
            bool showMessage = true,
            bool skipUpdateValidation = false,
            bool isForDeviceInitialize = false)
        {
            // The validation options do not change the step key; a script answers ValidateDevice
            // calls in order.
            var methodSequence = GetSequenceValueAndIncrement("ValidateDevice");
            return _responseParser.GetResponseCode("ValidateDevice", methodSequence);
        }

        public override ResponseCodes GetBatteryStatus(out string batteryStatus, out bool chargingStatus)
        {
            var methodSequence = GetSequenceValueAndIncrement("GetBatteryStatus");
            var responseData = _responseParser.GetResponseDataForMethod("GetBatteryStatus", methodSequence);
            try
            {
                // BatteryStatus is free text, but ChargingStatus must parse as a bool, so a
                // missing <ChargingStatus> makes bool.Parse throw and the call fails with an empty
                // status.
                batteryStatus = ExtractDataFromXMLString(responseData, "BatteryStatus");
                chargingStatus = bool.Parse(ExtractDataFromXMLString(responseData, "ChargingStatus"));
            }
            catch (Exception ex)
            {
                Log.LogError("Unable to Parse BatteryStatus from XML definition");
                Log.LogError(ex.ToString());
                batteryStatus = "";
                chargingStatus = false;
                return ResponseCodes.Failure;
            }

            return _responseParser.GetResponseCode("GetBatteryStatus", methodSequence);
        }

        #endregion

        #region Helper methods

        /// <summary>
        /// Returns the text between the first &lt;elementName&gt; and the first
        /// &lt;/elementName&gt;, both found by ordinal search. For
        /// "&lt;A&gt;&lt;MacData&gt;12AB&lt;/MacData&gt;&lt;/A&gt;" and "MacData", start is 3 and
        /// end is 16, so Substring(3 + 7 + 2, 16 - 3 - 7 - 2) gives "12AB". A missing opening tag
        /// returns an empty string. A missing closing tag, or one that comes before the opening
        /// tag, makes Substring throw, and callers catch that. An opening tag that carries
        /// attributes does not match.
        /// </summary>
        private string ExtractDataFromXMLString(string xmlData, string elementName)
        {
            var startIndex = xmlData.IndexOf("<" + elementName + ">", StringComparison.Ordinal);
            var endIndex = xmlData.IndexOf("</" + elementName + ">", StringComparison.Ordinal);
            if (startIndex >= 0)
            {
                return xmlData.Substring(
                    startIndex + elementName.Length + 2,
                    endIndex - startIndex - elementName.Length - 2);
            }

            return string.Empty;
        }

        #endregion
    }
}
