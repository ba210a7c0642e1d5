/*
 * Exposes pin pad operations as static, parameter-driven commands. Each public method reads named
 * inputs from LibraryManager.Parameters, calls one shared device object, writes outputs to
 * LibraryManager.Results and reports the device response through TrackResult, which also supplies
 * the method's bool return. Every method that reads Ppd uses the same lazily created device, and a
 * test can replace it through InjectForUnitTesting. Many prompt methods check required inputs with
 * XLParam.VerifyRequiredFields first, set the display language from parameters before prompting,
 * and close the device, or only its COM port, once the device call returns.
 */
namespace VelraLio.XpressLink2.Handlers
{
    using System;
    using System.Linq;
    using System.Reflection;

    using VelraLio.Hardware.PinPad;
    using VelraLio.Hardware.PinPad.Devices;

    using VelraLio.XpressLink2.Helper;

    using global::Common.Utilities.Utilities;

    using global::Common.Utilities.Security.Data;


    
    /// <summary>
    /// Holds no instance state; every member is static, so the device object and the flags set on
    /// it are shared by all calls.
    /// </summary>
    internal class PinPadDeviceHandler
    {
        /// <summary>
        /// Shared device instance, null until Ppd is first read or a test injects one. Methods call
        /// _ppd.Close directly only after reading Ppd earlier in the same method, which guarantees
        /// the field is set by then.
        /// </summary>
        private static IPinPadDevice2 _ppd;

        private static IPinPadDevice2 Ppd
        {
            // Lazy creation: the first read builds a PinPadDevice2 and caches it, so later reads,
            // including those after Close, reuse that same object instead of building another.
            get { return _ppd ?? (_ppd = new PinPadDevice2()); }
        }

        #region Unit Test Stuff
        
        /// <summary>
        /// Because Ppd creates a device only when _ppd is null, an injected fake is used by every
        /// later call; injecting null makes the next Ppd read build a real device again.
        /// </summary>
        internal static void InjectForUnitTesting(IPinPadDevice2 pinPadDevice2)
        {
            _ppd = pinPadDevice2;
        }

        /// <summary>
        /// Goes through Ppd, so calling this before any device method also creates the device.
        /// </summary>
        internal static void SetPpdSuppression(bool suppress)
        {
            // set the UI suppression to desired state
            Ppd.SuppressStatusUi = suppress;
        }

        internal static void SetPpdPromptSuppression(bool suppress)
        {
            // set the UI suppression to desired state
            Ppd.SuppressUiPrompts = suppress;
        }

        #endregion

        #region PinPadDeviceMethods

        public static bool EmvEditSetup()
        {
            // Opens the editor for the EMV settings feature only, then closes the device; Close's
            // own response is discarded and only the edit result is reported.
            ResponseCodes response = Ppd.EditSetup(Features.EmvSettings);
            _ppd.Close();

            // MethodBase.GetCurrentMethod().Name supplies the calling method's name, e.g.
            // EmvEditSetup, as the label the result is reported under.
            return TrackResult(MethodBase.GetCurrentMethod().Name, response);
        }

        public static bool EditSetup()
        {
            ResponseCodes response;
            string filter = "";

            // A supplied EDITSETUPFILTER wins even when it is empty; without the key the name of
            // Features.Countdown is used. An empty filter selects the unfiltered EditSetup
            // overload below.
            if (LibraryManager.Parameters.ContainsKey("EDITSETUPFILTER"))
            {
                filter = LibraryManager.Parameters["EDITSETUPFILTER"];
            }
            else
            {
                filter = Features.Countdown.ToString();
            }
            if (!string.IsNullOrEmpty(filter))
            {
                // Starts as InvalidData so a filter naming no Features member is reported as a
                // failure without touching the device. Matching is case-insensitive on the enum
                // name, e.g. "emvsettings" selects Features.EmvSettings.
                response = ResponseCodes.InvalidData;
                foreach (Features feature in Enum.GetValues(typeof(Features)))
                {
                    if (feature.ToString().ToUpper() == filter.ToUpper())
                    {
                        response = Ppd.EditSetup(feature);
                        break;
                    }
                }
            }
            else
            {
                response = Ppd.EditSetup();
            }
            _ppd.Close();
            return TrackResult(MethodBase.GetCurrentMethod().Name, response);
        }

        public static bool GetConfiguredDevice()
        {
            DeviceTypes deviceType;
            ResponseCodes response = Ppd.GetConfiguredDevice(out deviceType);
            // deviceType is recorded whatever the response, so CONFIGUREDDEVICE is only meaningful
            // when the tracked result is Success.
            LibraryManager.Results.AddResult("CONFIGUREDDEVICE", deviceType.ToString());

            return TrackResult(MethodBase.GetCurrentMethod().Name, response);
        }

        public static bool ClearDeviceName()
        {
            string responseName;
            ResponseCodes response = Ppd.ClearDeviceName(out responseName);
            LibraryManager.Results.AddResult("CONFIGUREDDEVICE", responseName);

            return TrackResult(MethodBase.GetCurrentMethod().Name, response);
        }

        public static bool GetDeviceName()
        {
            string responseName;
            ResponseCodes response = Ppd.GetDeviceName(out responseName);
            LibraryManager.Results.AddResult("CONFIGUREDDEVICENAME", responseName);

            return TrackResult(MethodBase.GetCurrentMethod().Name, response);
        }

        public static bool GetDeviceSerialNumber()
        {
            string serialNumber;
            ResponseCodes response = Ppd.GetDeviceSerialNo(out serialNumber);
            LibraryManager.Results.AddResult("SERIALNUMBER", serialNumber);

            return TrackResult(MethodBase.GetCurrentMethod().Name, response);
        }

        public static bool GetRBAVersion()
        {
            string rbaVersion;
            ResponseCodes response = Ppd.DebugGetRBAVersion(out rbaVersion);
            LibraryManager.Results.AddResult("RBAVERSION", rbaVersion);

            return TrackResult(MethodBase.GetCurrentMethod().Name, response);
        }

        public static bool GetCAKeyFileVersion()
        {
            string capkVersion = string.Empty;
            ResponseCodes response = Ppd.EmvGetCapkFileVersion(out capkVersion);
            LibraryManager.Results.AddResult("CAKEYVERSION", capkVersion);

            return TrackResult(MethodBase.GetCurrentMethod().Name, response);
        }

        public static bool GetDeviceMid()
        {
            // Any MIDTYPE other than CREDIT, compared after upper-casing, falls back to the debit
            // MID, including an unknown value such as "gift".
            string midType = "DEBIT";
            if (LibraryManager.Parameters.ContainsKey("MIDTYPE"))
            {
                midType = LibraryManager.Parameters["MIDTYPE"].ToUpper();
            }
            string mid;
            ResponseCodes response;
            if (midType == "CREDIT")
            {
                response = Ppd.GetDeviceCreditMid(out mid);
            }
            else
            {
                response = Ppd.GetDeviceMid(out mid);
            }
            LibraryManager.Results.AddResult("MID", mid);

            return TrackResult(MethodBase.GetCurrentMethod().Name, response);
        }

        public static bool SupportsFeature()
        {
            // verify required fields
            if (!XLParam.VerifyRequiredFields(
                   MethodBase.GetCurrentMethod().Name,
                   new[] { "SUPPORTED" }))
            {
                return false;
            }
            // SUPPORTED must match a Features name case-insensitively, and only the matching
            // member is queried on the device. On Success the flag is stored and a readable
            // description goes out as the extended text; DataNotAvailable returns with "Invalid
            // Supported Feature".
            if (LibraryManager.Parameters.ContainsKey("SUPPORTED") &&
                !String.IsNullOrWhiteSpace(LibraryManager.Parameters["SUPPORTED"]))
            {
                foreach (Features feature in Enum.GetValues(typeof(Features)))
                {
                    if (LibraryManager.Parameters["SUPPORTED"].ToUpper() == feature.ToString().ToUpper())
                    {
                        bool supported;
                        ResponseCodes response = Ppd.SupportsFeature(feature, out supported);
                        if (response == ResponseCodes.Success)
                        {
                            LibraryManager.Results.AddResult("SUPPORTED",
                                Utility.BoolToString(supported));
                            string extendedDescription;
                            if (supported)
                            {
                                extendedDescription = "Supported By Device";
                            }
                            else
                            {
                                 extendedDescription = "Not Supported By Device";
                            }
                            return TrackResult(MethodBase.GetCurrentMethod().Name, response, extendedDescription);
                        }
                        if (response == ResponseCodes.DataNotAvailable)
                        {
                            return TrackResult(MethodBase.GetCurrentMethod().Name, response,
                                "Invalid Supported Feature");
                        }
                        TrackResult(MethodBase.GetCurrentMethod().Name, ResponseCodes.Cancelled);
                    }
                }
            }
            // Reached when SUPPORTED is blank or names no Features member; reported as InvalidData
            // with the same description.
            return TrackResult(MethodBase.GetCurrentMethod().Name, ResponseCodes.InvalidData,
                "Invalid Supported Feature");
        }

        public static bool PromptDebitOrCredit()
        {
            // Language comes from the LANGUAGE parameter; GetDefaultLanguage decides the value
            // used when it is missing or unrecognised.
            Ppd.CurrentLanguage = GetDefaultLanguage();

            CardTypes cardType;
            ResponseCodes response = Ppd.PromptDebitOrCredit(out cardType);
            if (response == ResponseCodes.Success)
            {
                // Any card type other than Credit is reported as D, so DEBITORCREDIT holds one of
                // two letters, and is written only on Success.
                if (cardType == CardTypes.Credit)
                    {
                        LibraryManager.Results.AddResult("DEBITORCREDIT", "C");
                    }
                else
                    {
                        LibraryManager.Results.AddResult("DEBITORCREDIT", "D");
                    }
            }
            _ppd.Close();
            return TrackResult(MethodBase.GetCurrentMethod().Name, response);
        }

        public static bool GetResultMessage()
        {
            // verify required fields
            if (!XLParam.VerifyRequiredFields(
                    MethodBase.GetCurrentMethod().Name,
                    new[] { "RESULTCODE" }))
            {
                return false;
            }
            int resultCode;
            // A non-numeric RESULTCODE, e.g. "abc", still adds an empty RESULTMSG so the key
            // exists, then is reported as InvalidData.
            if (!int.TryParse(LibraryManager.Parameters["RESULTCODE"], out resultCode))
            {
                LibraryManager.Results.AddResult("RESULTMSG", "");
                const ResponseCodes responseError = ResponseCodes.InvalidData;
                return TrackResult(MethodBase.GetCurrentMethod().Name, responseError, 
                    "Invalid Field Format: RESULTCODE");
            }
            // The parsed integer is cast straight to ResponseCodes. Since no device response is
            // involved, the method reports Success whenever parsing succeeds, and the message
            // serves both as RESULTMSG and as the success description.
            string message = Ppd.GetResultMessage((ResponseCodes)resultCode);
            LibraryManager.Results.AddResult("RESULTMSG", message);
            const ResponseCodes response = ResponseCodes.Success;
            return TrackResult(MethodBase.GetCurrentMethod().Name, response, message);
        }

        public static bool PromptYesNo()
        {
            // verify required fields
            if (!XLParam.VerifyRequiredFields(
                    MethodBase.GetCurrentMethod().Name,
                    new[] { "TEXT" }))
            {
                return false;
            }

            Ppd.CurrentLanguage = GetDefaultLanguage();
            // TITLE is optional and defaults to empty; TEXT was checked above.
            string title = string.Empty;
            if (LibraryManager.Parameters.ContainsKey("TITLE"))
            {
                title = LibraryManager.Parameters["TITLE"];
            }
            bool yesNo;
            ResponseCodes response = Ppd.PromptYesNoEx(LibraryManager.Parameters["TEXT"], title, out yesNo);
            
            // YESORNO is written only on Success, as Y or N.
            if (response == ResponseCodes.Success)
            {
                if (yesNo)
                {
                    LibraryManager.Results.AddResult("YESORNO", "Y");
                }
                else
                {
                    LibraryManager.Results.AddResult("YESORNO", "N");
                }
            }
            _ppd.Close();
            return TrackResult(MethodBase.GetCurrentMethod().Name, response);
        }

        public static bool PromptSignature()
        {
            string signature;
            // verify required fields
            //   All fields are required
            if (!XLParam.VerifyRequiredFields(
                    MethodBase.GetCurrentMethod().Name,
                    new[] { "TITLE", "DISPLAYCAPTUREDSIGNATURE" }))
            {
                return false;
            }
            // DISPLAYCAPTUREDSIGNATURE is converted by Utility.StringToBool; TITLE is required,
            // while TEXT and the file name are optional and default to empty below.
            bool displaySignature = Utility.StringToBool(LibraryManager.Parameters["DISPLAYCAPTUREDSIGNATURE"]);

            string fileName;
            string text;

            // Bitmap is the default; only a case-insensitive PNG selects Png, and any other value
            // keeps Bmp.
            SignatureFileFormat fileFormat = SignatureFileFormat.Bmp;
            if (LibraryManager.Parameters.ContainsKey("SIGNATUREFILEFORMAT") && 
                (LibraryManager.Parameters["SIGNATUREFILEFORMAT"].ToUpper() == SignatureFileFormat.Png.ToString().ToUpper()))
            {
                fileFormat = SignatureFileFormat.Png;
            }

            // RETURNSIGNATUREFORMAT is matched after upper-casing; unrecognised values leave the
            // FilePath default in place.
            ReturnSignatureFormat returnFormat = ReturnSignatureFormat.FilePath;
            if (LibraryManager.Parameters.ContainsKey("RETURNSIGNATUREFORMAT"))
            {
                switch (LibraryManager.Parameters["RETURNSIGNATUREFORMAT"].ToUpper())
                {
                    case "BASE64":
                        returnFormat = ReturnSignatureFormat.Base64;
                        break;
                    case "FILEPATH_BASE64":
                        returnFormat = ReturnSignatureFormat.FilePath_And_Base64;
                        break;
                }
            }
            
            if (LibraryManager.Parameters.ContainsKey("SIGNATUREFILENAME"))
            {
                fileName = LibraryManager.Parameters["SIGNATUREFILENAME"];
            }
            else
            {
                fileName = string.Empty;
            }
            
            if (LibraryManager.Parameters.ContainsKey("TEXT"))
            {
                text = LibraryManager.Parameters["TEXT"];
            }
            else
            {
                text = string.Empty;
            }
            
            // fileName goes by ref, so the device call can replace the name passed in, and
            // SIGNATUREFILENAME reports the value it holds afterwards. The three signature results
            // are written only on Success.
            ResponseCodes response = Ppd.PromptSignatureEx2(
                LibraryManager.Parameters["TITLE"], 
                text,
                displaySignature, 
                fileFormat, 
                returnFormat,
                ref fileName, 
                out signature);
            
            if (response == ResponseCodes.Success)
            {
                LibraryManager.Results.AddResult("SIGNATUREFILENAME", fileName);
                LibraryManager.Results.AddResult("SIGNATUREFORMAT", fileFormat.ToString().ToUpper());
                LibraryManager.Results.AddResult("SIGNATUREIMAGE", signature);
            }
            _ppd.Close();
            return TrackResult(MethodBase.GetCurrentMethod().Name, response);
        }

        public static bool DisplayText()
        {
            // verify required fields
            if (!XLParam.VerifyRequiredFields(
                    MethodBase.GetCurrentMethod().Name,
                    new[] { "TEXT" }))
            {
                return false;
            }

            // Unlike the prompt methods, no Close follows this call.
            var response = Ppd.DisplayText(LibraryManager.Parameters["TEXT"]);
            return TrackResult(MethodBase.GetCurrentMethod().Name, response);
        }

        public static bool DisplayScrollingText()
        {
            // verify required fields
            if (!XLParam.VerifyRequiredFields(
                    MethodBase.GetCurrentMethod().Name,
                    new[] { "TEXT" }))
            {
                return false;
            }

            var response = Ppd.DisplayScrollingText(LibraryManager.Parameters["TEXT"]);
            return TrackResult(MethodBase.GetCurrentMethod().Name, response);
        }

        public static bool PromptMultipleChoiceQuestion()
        {
            // verify required fields
            if (!XLParam.VerifyRequiredFields(
                    MethodBase.GetCurrentMethod().Name,
                    new[] { "PPDXMLINPUT" }))
            {
                return false;
            }
            int selectedResponse;
            // Close runs before the result is stored. SELECTEDRESPONSE is added whatever the
            // response, so on failure it holds whatever the device call left in the out value.
            ResponseCodes response = Ppd.PromptMultipleChoiceQuestion(LibraryManager.Parameters["PPDXMLINPUT"], out selectedResponse);
            _ppd.Close();
            LibraryManager.Results.AddResult("SELECTEDRESPONSE", selectedResponse);
            return TrackResult(MethodBase.GetCurrentMethod().Name, response);
        }

        public static bool PromptMultipleChoiceSurvey()
        {
            // verify required fields
            if (!XLParam.VerifyRequiredFields(
                    MethodBase.GetCurrentMethod().Name,
                    new[] { "PPDXMLINPUT" }))
            {
                return false;
            }
            string selectedResponse;
            // Same order as the question prompt: close first, then store SELECTEDRESPONSE
            // regardless of the response.
            ResponseCodes response = Ppd.PromptMultipleChoiceSurvey(
                LibraryManager.Parameters["PPDXMLINPUT"], out selectedResponse);
            _ppd.Close();
            LibraryManager.Results.AddResult("SELECTEDRESPONSE", selectedResponse);
            return TrackResult(MethodBase.GetCurrentMethod().Name, response);
        }

        public static bool PpdApplyDeviceConfiguration()
        {
            // verify required fields
            if (!XLParam.VerifyRequiredFields(
                   MethodBase.GetCurrentMethod().Name,
                   new[] { "PPDXMLINPUT" }))
            {
                return false;
            }
            // PPDXMLINPUT is handed to the device as is; this method only checks that it is
            // present.
            var response = Ppd.ApplyDeviceConfiguration(LibraryManager.Parameters["PPDXMLINPUT"]);
            _ppd.Close();
            return TrackResult(MethodBase.GetCurrentMethod().Name, response);
        }


        public static bool PromptTip()
        {
            // Language is set before the required-field check, so it applies to both branches
            // below.
            Ppd.CurrentLanguage = GetDefaultLanguage();
            ResponseCodes response;
            int tip;
            // Missing AMOUNT or LANGUAGE is not an error here. It selects the plain tip prompt
            // instead of returning false.
            if (!XLParam.VerifyRequiredFields(
                    MethodBase.GetCurrentMethod().Name,
                    new[] { "AMOUNT", "LANGUAGE" }))
            {
                // no parameters, assume it is a prompt only
                response = Ppd.PromptTip(out tip);
            }
            else
            {
                Languages language;
                // LANGUAGE must be the integer form of French to select French; anything else,
                // including the word FRENCH, gives English. GetDefaultLanguage accepts both forms
                // for the display language set above.
                if (LibraryManager.Parameters["LANGUAGE"] == ((int)Languages.French).ToInternalString())
                {
                    language = Languages.French;
                }
                else
                {
                    language = Languages.English;
                }
                String amount = LibraryManager.Parameters["AMOUNT"];
                response = Ppd.PromptTipEx(language, amount, out tip);
            }
            if (response == ResponseCodes.Success)
            {
                // The tip is stored as an integer string through ToInternalString, and only on
                // Success.
                LibraryManager.Results.AddResult("TIPAMOUNT", tip.ToInternalString());
            }
            _ppd.Close();
            return TrackResult(MethodBase.GetCurrentMethod().Name, response);
        }
             

        public static bool PromptFleet()
        {
            // verify required fields
            if (!XLParam.VerifyRequiredFields(
                    MethodBase.GetCurrentMethod().Name,
                    new[] { "PROMPTFLEETCODE" }))
            {
                return false;
            }
            FleetPrompts fleetPrompt;
            // Exact string match on 0 to 3. Values such as "01" or a padded " 1" fall through to
            // the failure branch.
            if (LibraryManager.Parameters["PROMPTFLEETCODE"] == "0")
            {
                fleetPrompt = FleetPrompts.DisplayVehicleNumberDriverIDPromptFuelOdometer;
            }
            else if (LibraryManager.Parameters["PROMPTFLEETCODE"] == "1")
            {
                fleetPrompt = FleetPrompts.DisplayVehicleNumberPromptDriverIdPromptFuelOdometer;
            }
            else if (LibraryManager.Parameters["PROMPTFLEETCODE"] == "2")
            {
                fleetPrompt = FleetPrompts.PromptVehicleNumberDriverIDDisplayFuelOdometer;
            }
            else if (LibraryManager.Parameters["PROMPTFLEETCODE"] == "3")
            {
                fleetPrompt = FleetPrompts.DisplayVehicleNumberDriverIDDisplayFuelOdometer;
            }
            else
            {
                // Reports failure directly rather than through TrackResult. No device call or
                // Close happens on this path.
                LibraryManager.Results.ReportFailure(
                    "Invalid Fleet Prompt Code", MethodBase.GetCurrentMethod().Name);
                return false;
            }

            string fleetResult;
            ResponseCodes response = Ppd.PromptFleet(fleetPrompt, out fleetResult);
            if (response == ResponseCodes.Success)
            {
                LibraryManager.Results.AddResult("PROMPTFLEETRESULT", fleetResult);
            }
            _ppd.Close();
            return TrackResult(MethodBase.GetCurrentMethod().Name, response);
        }

        #endregion
        
        #region Framework Functions
        
        /// <summary>
        /// Maps a device response to a report. Success reports with the optional extended text and
        /// returns true. Cancelled, TimeOut or TipNotSupported, and DataNotAvailable become generic
        /// codes 1, 3 and 5, returning whatever ReportGenericResponse returns. Every other response
        /// reports a failure with the extended text, which may be null, and returns false.
        /// </summary>
        private static bool TrackResult(string methodName, ResponseCodes response, string extendedDescription = null)
        {
            switch (response)
            {
                case ResponseCodes.Success:
                {
                    LibraryManager.Results.ReportSuccess(methodName, extendedDescription);
                    return true;
                }
                case ResponseCodes.Cancelled:
                    return LibraryManager.Results.ReportGenericResponse("1", methodName);
                case ResponseCodes.TimeOut:
                case ResponseCodes.TipNotSupported:
                    return LibraryManager.Results.ReportGenericResponse("3", methodName);
                case ResponseCodes.DataNotAvailable:
                    return LibraryManager.Results.ReportGenericResponse("5", methodName);
                default:
                {
                    LibraryManager.Results.ReportFailure(extendedDescription, methodName);
                    return false;
                }
            }
        }

        #endregion

        #region IPinPadDeviceMethods
        
        /// <summary>
        /// Returns false without writing anything to LibraryManager.Results.
        /// </summary>
        public static bool Init()
        {
            // This function is not supported in PPDE2
            // Logging library returns this as false to the caller
            return false;
        }

        public static bool Close()
        {
            // Reports Close's own response; the cached object stays in _ppd and is reused by the
            // next call.
            var response = Ppd.Close();
            return TrackResult(MethodBase.GetCurrentMethod().Name, response);
        }
        
        public static bool Reset()
        {
            // Reset's response is reported; the response of the Close that follows is discarded.
            var response = Ppd.Reset();
            _ppd.Close();
            return TrackResult(MethodBase.GetCurrentMethod().Name, response);
        }

        public static bool PromptCardSwipe()
        {
            Ppd.CurrentLanguage = GetDefaultLanguage();
            // Contactless reading is enabled before each swipe prompt, alongside the language.
            Ppd.ContactlessMode = ContactlessMode.Enabled;
           
            String track1;
            String track2;
            String track3;
            String pan;
            String name;
            String expMonth;
            String expYear;
            String encyrptedData;
            String cardType;
            String additionalDetails;

            ResponseCodes response;
            // With AMOUNT, the amount is converted by StringAmountToPennies and passed with the
            // DISPLAYREFUND flag to the Extended2 call with an unknown transaction type. Without
            // AMOUNT the plain Extended call is used. Both fill the same out values.
            if (LibraryManager.Parameters.ContainsKey("AMOUNT"))
            {
                int transactionAmount = StringUtilities.StringAmountToPennies(LibraryManager.Parameters["AMOUNT"]);
                bool isRefund = LibraryManager.GetBooleanParameterValue("DISPLAYREFUND");
                response = Ppd.PromptCardSwipeExtended2(null, out track1, out track2, out track3, out name,
                    out pan, out expMonth, out expYear,
                    out encyrptedData, out cardType, out additionalDetails, transactionAmount, isRefund, TransactionTypes.Unknown);
            }
            else
            {
                response = Ppd.PromptCardSwipeExtended(null, out track1, out track2, out track3, out name,
                    out pan, out expMonth, out expYear,
                    out encyrptedData, out cardType, out additionalDetails);
            }
            
            if (response == ResponseCodes.Success)
            {
                // Of the out values, only track 1, PAN, expiry and additionalDetails are written
                // to Results.
                LibraryManager.Results.AddResult("TRACK", track1);
                LibraryManager.Results.AddResult("ACCOUNT", pan);
                LibraryManager.Results.AddResult("EXPMONTH", expMonth);
                LibraryManager.Results.AddResult("EXPYEAR", expYear);

                // cardType is a string compared against CardEntryMethods names; a value matching
                // none of the three, including empty, is reported as Swiped.
                if (cardType == CardEntryMethods.ChipReader.ToString())
                {
                    LibraryManager.Results.AddResult("EntryType", "Chip");
                }
                else if (cardType == CardEntryMethods.ManuallyEntered.ToString() || cardType == CardEntryMethods.ManuallyEntered.ToString())
                {
                    LibraryManager.Results.AddResult("EntryType", "Keyed");
                }
                else if (cardType == CardEntryMethods.ProximityReader.ToString() || cardType == CardEntryMethods.ProximityReader.ToString())
                {
                    LibraryManager.Results.AddResult("EntryType", "Proximity");
                }
                else
                {
                    LibraryManager.Results.AddResult("EntryType", "Swiped");
                }

                LibraryManager.Results.AddResult("CardAdditionalDetails", additionalDetails);
            }
            
            // Only the COM port is closed here, not the full Close used after most other prompts.
            _ppd.CloseComPort();
            return TrackResult(MethodBase.GetCurrentMethod().Name, response);
        }

        public static bool PromptManualCardData()
        {
            // verify required fields
            if (!XLParam.VerifyRequiredFields(
                    MethodBase.GetCurrentMethod().Name,
                    new[] { "MANUALENTRYOPTION" }))
            {
                return false;
            }
            
            Ppd.CurrentLanguage = GetDefaultLanguage();

            int entryOption;
            // A non-numeric MANUALENTRYOPTION becomes 0 rather than causing a failure.
            if (!Int32.TryParse(LibraryManager.Parameters["MANUALENTRYOPTION"], out entryOption))
            {
                entryOption = 0;
            }

            string cardType;
            String track1;
            String track2;
            String track3;
            String pan;
            String name;
            String expMonth;
            String expYear;

            ResponseCodes response = Ppd.PromptManualCardData(entryOption, out track1, out track2, out track3,
                out name, out pan, out expMonth, out expYear, out cardType);

            if (response == ResponseCodes.Success)
            {
                LibraryManager.Results.AddResult("TRACK", track1);
                LibraryManager.Results.AddResult("ACCOUNT", pan);
                LibraryManager.Results.AddResult("EXPMONTH", expMonth);
                LibraryManager.Results.AddResult("EXPYEAR", expYear);
            }
            
            _ppd.CloseComPort();

            return TrackResult(MethodBase.GetCurrentMethod().Name, response);
        }

        /// <summary>
        /// Resolves LANGUAGE to English or French, accepting the word in any case or the enum's
        /// integer as a string. Missing, empty or unrecognised input returns the cast value -1,
        /// which callers assign to CurrentLanguage unchanged.
        /// </summary>
        protected static Languages GetDefaultLanguage()
        {
            Languages language = (Languages)(-1);
            string str = "";

            if (LibraryManager.Parameters.ContainsKey("LANGUAGE"))
            {
                str = LibraryManager.Parameters["LANGUAGE"];
            }

            if (!string.IsNullOrEmpty(str))
            {
                if (str.ToUpper() == "ENGLISH" || str == ((int)Languages.English).ToInternalString())
                {
                    language = Languages.English;
                }
                else if (str.ToUpper() == "FRENCH" || str == ((int)Languages.French).ToInternalString())
                {
                    language = Languages.French;
                }
            }

            return language;
        }

        public static bool PromptSecureCardSwipe()
        {
            // Get the RSA Asymetric key from the token server on KEK xml load
            Functions.FunctionHandler _fh = new Functions.FunctionHandler();
            String rsaKeys;
            // The RSA key is fetched before the device is touched. If the fetch fails, this method
            // never reads Ppd.
            if (_fh.GetRsaKey(out rsaKeys))
            {
                // Create a secure card data object
                SecureCardData cardData = new SecureCardData(rsaKeys);
                Ppd.CurrentLanguage = GetDefaultLanguage();
                Ppd.ContactlessMode = ContactlessMode.Enabled;

                // Prompt for a secure card swipe 
                ResponseCodes response = Ppd.PromptSecureCardSwipe(cardData, out cardData);

                if (response == ResponseCodes.Success)
                {
                    // secure card format
                    cardData.GenerateEncryptedSwipe();
                    LibraryManager.Results.AddResult("EncryptedData", cardData.EncryptedCardData);
                    LibraryManager.Results.AddResult("MaskedCardNumber", cardData.MaskedCardData);
                    LibraryManager.Results.AddResult("CARDTYPE", cardData.CardType);
                    LibraryManager.Results.AddResult("ServiceCode", cardData.ServiceCode);
                }
                return TrackResult(MethodBase.GetCurrentMethod().Name, response);
            }
            // _ppd can still be null here if no earlier call created the device, because this
            // branch does not go through Ppd.
            if (_ppd != null)
            {
                _ppd.Close();
            }
            // A failed key lookup is reported as InvalidData.
            return TrackResult(MethodBase.GetCurrentMethod().Name, ResponseCodes.InvalidData);
        }

        public static bool PromptDebitPin()
        {
            // verify required fields
            if (!XLParam.VerifyRequiredFields(
                   MethodBase.GetCurrentMethod().Name,
                   new[] { "ACCOUNT", "AMOUNT" }))
            {
                return false;
            }
            
            String pinBlock;
            String pinKey;
            // ACCOUNT and AMOUNT are passed as raw strings. PINBLOCK and PINKEY are written only
            // on Success.
            ResponseCodes response = Ppd.PromptDebitPin(LibraryManager.Parameters["ACCOUNT"], LibraryManager.Parameters["AMOUNT"], out pinBlock, out pinKey);
            if (response == ResponseCodes.Success)
            {
                LibraryManager.Results.AddResult("PINBLOCK", pinBlock);
                LibraryManager.Results.AddResult("PINKEY", pinKey);
            }
            _ppd.Close();
            return TrackResult(MethodBase.GetCurrentMethod().Name, response);
        }

        #endregion
    }
}
