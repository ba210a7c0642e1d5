/*
 * Builds the XML Response fragments that VirtualDeviceRecorder stores, one Format method for each
 * recorded device call. Most methods wrap their values in small elements and pass them to one of
 * two FormatResult templates. Both templates give a Response element with a MethodName attribute
 * and a ResponseCode taken from the enum's name; the three-argument form also adds a
 * MethodSpecificData section. Card data and EMV finish responses are written with
 * DataContractSerializer, while GetSupportedFeatures asks a new PinPadDevice2 which Features it
 * supports and builds the seed SupportsFeature entry. Values are inserted by string formatting,
 * and no Sequence attribute is added here, because the recorder assigns it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using System.Xml;
using Common.Utilities.Security.Data;
using Common.Utilities.Security.Data.EMV;
using VelraLio.Hardware.PinPad.Emv;
using VelraLio.Hardware.PinPad.Helper;

namespace VelraLio.Hardware.PinPad.Devices.Virtual
{
    /// <summary>
    /// The virtual device response formatter simply takes a method, input, and output and formats it for the XML
    /// </summary>
    internal class VirtualDeviceResponseFormater
    {
        internal static string GetSupportedFeatures()
        {
            // The features are asked of a newly constructed PinPadDevice2, not of
            // PinPadDevice2.MyPinPad.
            var device = new PinPadDevice2();
            var doc = new StringBuilder();
            var featureList = new List<string>();
            foreach (var item in Enum.GetValues(typeof(Features)).Cast<Features>())
            {
                bool support;
                // Every value of the Features enum is tried, and only those whose out flag comes
                // back true are kept by name.
                device.SupportsFeature(item, out support);
                if (support)
                    featureList.Add(item.ToString());
            }

            // Names are sorted with the default string comparer, so the list order does not depend
            // on the enum's declaration order.
            featureList.Sort();
            // The leading blank line and two-space indentation line this fragment up under
            // DeviceResponses when it is assigned to that element's InnerXml. Like the other seed
            // entries, it carries Sequence All.
            doc.AppendLine();
            doc.AppendLine("  <Response MethodName=\"SupportsFeature\" Sequence=\"All\">");
            doc.AppendLine("    <ResponseCode>Success</ResponseCode>");
            doc.AppendLine("    <MethodSpecificData>");
            doc.AppendLine("      <FeatureList>");
            foreach (var feature in featureList)
            {
                // Only supported features are listed, each with Support True; unsupported ones are
                // left out rather than written as False.
                doc.AppendLine("        <Feature FeatureName=\"" + feature + "\" Support=\"True\" />");
            }
            doc.AppendLine("      </FeatureList>");
            doc.AppendLine("    </MethodSpecificData>");
            doc.AppendLine("  </Response>");

            return doc.ToString();
        }

        /// <summary>
        /// MethodData is placed verbatim inside MethodSpecificData, so it must already be
        /// well-formed XML content. A null MethodData, as FormatInit passes, formats as an empty
        /// string and leaves an empty MethodSpecificData element.
        /// </summary>
        internal static string FormatResult(string MethodName, ResponseCodes result, string MethodData)
        {
            return string.Format(@"  <Response MethodName=""{0}"">
    <ResponseCode>{1}</ResponseCode>
    <MethodSpecificData>
      {2}
    </MethodSpecificData>
  </Response>", MethodName, result, MethodData);
        }

        /// <summary>
        /// This form writes no MethodSpecificData element at all and is used for calls whose only
        /// result is the response code.
        /// </summary>
        internal static string FormatResult(string MethodName, ResponseCodes result)
        {
            return string.Format(@"  <Response MethodName=""{0}"">
    <ResponseCode>{1}</ResponseCode>
  </Response>", MethodName, result);
        }

        /// <summary>
        /// Requires a virtual device generated card data to be used to format it.  In other words, a SecureCardData instance must be created, and will be passed
        /// to this method after being ran through a Virtual device.
        /// </summary>
        /// <param name="cardData"></param>
        /// <returns></returns>
        internal static string SerializeCardData(SecureCardData cardData)
        {
            using (var stringWriter = new StringWriter())
            {
                // Formatting.Indented spreads the serialized object over several indented lines
                // inside the MethodSpecificData section.
                using (var xmlWriter = new XmlTextWriter(stringWriter) { Formatting = Formatting.Indented })
                {
                    // The serializer is built for cardData.GetType(), so a derived instance is
                    // written with its own type's data contract, and a null cardData throws here.
                    var serializer = new DataContractSerializer(cardData.GetType());
                    serializer.WriteObject(xmlWriter, cardData);
                    return stringWriter.GetStringBuilder().ToString();
                }
            }
        }

        internal static string FormatInit(ResponseCodes result)
        {
            // Init passes null data, which gives an empty MethodSpecificData element rather than
            // the two-argument short form.
            return FormatResult("Init", result, null);
        }

        internal static string FormatClose(ResponseCodes result)
        {
            return FormatResult("Close", result, null);
        }

        internal static string FormatPromptDebitOrCredit(ResponseCodes result, CardTypes type)
        {
            // CardTypes is written by its enum name.
            string data = string.Format("<Selection>{0}</Selection>", type);
            return FormatResult("PromptDebitOrCredit", result, data);
        }

        internal static string FormatPromptYesNo(ResponseCodes result, bool selection)
        {
            // The selection is recorded as the text Yes or No, not as a boolean.
            string selectionValue = selection ? "Yes" : "No";
            string data = string.Format("<Selection>{0}</Selection>", selectionValue);
            return FormatResult("PromptYesNo", result, data);
        }

        internal static string FormatPromptCardSwipe(ResponseCodes result, SecureCardData cardData)
        {
            return FormatResult("PromptCardSwipe", result, SerializeCardData(cardData));
        }

        internal static string FormatPromptCardSwipeWithAmount(ResponseCodes result, SecureCardData cardData)
        {
            return FormatResult("PromptCardSwipeWithAmount", result, SerializeCardData(cardData));
        }

        internal static string FormatPromptManualCardData(ResponseCodes result, SecureCardData cardData)
        {
            return FormatResult("PromptManualCardData", result, SerializeCardData(cardData));
        }

        internal static string FormatPromptDebitPin(ResponseCodes result, string pinBlock, string ksn)
        {
            // PinBlock and KSN are adjacent elements on one line inside MethodSpecificData.
            string data = string.Format("<PinBlock>{0}</PinBlock><KSN>{1}</KSN>", pinBlock, ksn);
            return FormatResult("PromptDebitPin", result, data);
        }

        internal static string FormatPromptSignature(ResponseCodes result, string fileName)
        {
            string filePath = string.Format("<FileName>{0}</FileName>", fileName);
            return FormatResult("PromptSignature", result, filePath);
        }

        internal static string FormatDisplayText(ResponseCodes interactionModelResponse)
        {
            return FormatResult("DisplayText", interactionModelResponse);
        }

        internal static string FormatDisplayScrollingText(ResponseCodes interactionModelResponse)
        {
            return FormatResult("DisplayScrollingText", interactionModelResponse);
        }

        internal static string FormatPromptTip(ResponseCodes interactionModelResponse, int amount)
        {
            // The tip is the integer as passed; for example, 250 gives <TipAmount>250</TipAmount>.
            string tipAmount = string.Format("<TipAmount>{0}</TipAmount>", amount.ToString());
            return FormatResult("PromptTip", interactionModelResponse, tipAmount);
        }

        internal static string FormatShowLogo(ResponseCodes interactionModelResponse)
        {
            return FormatResult("ShowLogo", interactionModelResponse);
        }

        internal static string FormatLoadSlides(ResponseCodes interactionModelResponse)
        {
            // The recorded MethodName is PromptLoadSlides.
            return FormatResult("PromptLoadSlides", interactionModelResponse);
        }

        internal static string FormatPromptFleet(ResponseCodes interactionModelResponse, string value)
        {
            string val = string.Format("<Value>{0}</Value>", value);
            return FormatResult("PromptFleet", interactionModelResponse, val);
        }

        internal static string FormatGetDeviceMid(ResponseCodes interactionModelResponse, string mid)
        {
            string val = string.Format("<Mid>{0}</Mid>", mid);
            return FormatResult("GetDeviceMid", interactionModelResponse, val);
        }

        internal static string FormatGetDeviceCreditMid(ResponseCodes interactionModelResponse, string mid)
        {
            // This uses the same Mid element as GetDeviceMid, but the MethodName differs, so the
            // two are numbered separately.
            string val = string.Format("<Mid>{0}</Mid>", mid);
            return FormatResult("GetDeviceCreditMid", interactionModelResponse, val);
        }

        internal static string FormatGetCanadianDebitSerialNo(ResponseCodes interactionModelResponse, string serialNumber)
        {
            string val = string.Format("<SerialNo>{0}</SerialNo>", serialNumber);
            return FormatResult("GetCanadianDebitSerialNo", interactionModelResponse, val);
        }

        internal static string FormatPromptCanadianDebitPin(ResponseCodes interactionModelResponse, string pinBlock, BankAccountTypes bankAccountType, string serialNumber, int tipAmount)
        {
            // Each element except the last ends with a line break and six spaces, matching the
            // indentation of the {2} slot in FormatResult so the four elements line up.
            string val = string.Format("<PinBlock>{0}</PinBlock>\r\n      ", pinBlock);
            val += string.Format("<BankAccountType>{0}</BankAccountType>\r\n      ", bankAccountType.ToString());
            val += string.Format("<SerialNo>{0}</SerialNo>\r\n      ", serialNumber);
            val += string.Format("<TipAmount>{0}</TipAmount>", tipAmount.ToString());
            return FormatResult("PromptCanadianDebitPin", interactionModelResponse, val);
        }

        internal static string FormatCanadianDebitOperation(ResponseCodes interactionModelResponse)
        {
            return FormatResult("CanadianDebitOperation", interactionModelResponse);
        }

        internal static string FormatGetCanadianDebitResponseValidation(ResponseCodes interactionModelResponse, MacValidationResults macResult)
        {
            // MacValidationResults is written by its enum name.
            string val = string.Format("<MacResult>{0}</MacResult>", macResult.ToString());
            return FormatResult("GetCanadianDebitResponseValidation", interactionModelResponse, val);
        }

        internal static string FormatGetCanadianDebitMacData(ResponseCodes interactionModelResponse, string macData)
        {
            string val = string.Format("<MacData>{0}</MacData>", macData);
            return FormatResult("GetCanadianDebitMacData", interactionModelResponse, val);
        }

        internal static string FormatEmvConfigureDevice(ResponseCodes interactionModelResponse)
        {
            return FormatResult("EmvConfigureDevice", interactionModelResponse);
        }

        internal static string FormatDisplayDeviceRebootStatus(ResponseCodes interactionModelResponse)
        {
            return FormatResult("DisplayDeviceRebootStatus", interactionModelResponse);
        }

        internal static string FormatEmvStartTransaction(ResponseCodes interactionModelResponse, EmvCardData cardData)
        {
            // EmvCardData is passed where SecureCardData is expected, and SerializeCardData writes
            // it with its runtime type.
            return FormatResult("EmvStartTransaction", interactionModelResponse, SerializeCardData(cardData));
        }

        internal static string FormatEMVFinishTransaction(ResponseCodes interactionModelResponse, EmvCardResponse cardResponse)
        {
            using (var stringWriter = new StringWriter())
            {
                using (var xmlWriter = new XmlTextWriter(stringWriter) { Formatting = Formatting.Indented })
                {
                    // This is the same serialization as SerializeCardData, applied here to an
                    // EmvCardResponse using its runtime type, and a null cardResponse throws at
                    // GetType.
                    var serializer = new DataContractSerializer(cardResponse.GetType());
                    serializer.WriteObject(xmlWriter, cardResponse);
                    string serializedObj = stringWriter.GetStringBuilder().ToString();
                    return FormatResult("EMVFinishTransaction", interactionModelResponse, serializedObj);
                }
            }
        }

        internal static string FormatQuickChipFinishTransaction(ResponseCodes interactionModelResponse)
        {
            return FormatResult("QuickChipFinishTransaction", interactionModelResponse);
        }

        internal static string FormatEmvGetCapkFileVersion(ResponseCodes interactionModelResponse, string version)
        {
            string val = string.Format("<Version>{0}</Version>", version);
            return FormatResult("EmvGetCapkFileVersion", interactionModelResponse, val);
        }

        internal static string FormatConfirmAmount(ResponseCodes interactionModelResponse, bool value)
        {
            // This uses upper-case YES or NO, unlike PromptYesNo's Yes or No, and leaves a
            // trailing space after the element.
            string val = string.Format("<YesOrNo>{0}</YesOrNo> ", value ? "YES" : "NO");
            return FormatResult("ConfirmAmount", interactionModelResponse, val);
        }

        internal static string FormatPromptMultipleChoiceQuestion(ResponseCodes interactionModelResponse, PinPadDeviceSurveyQuestion question)
        {
            var responses = question.ResponseSelected.ToString();
            string val = string.Format("<Response>{0}</Response>", responses);
            // A single question becomes one Response child element under MethodName
            // PromptMultipleChoiceSurvey, the same name the survey formatter uses. The inner
            // element has no MethodName attribute, so it does not affect the recorder's count.
            return FormatResult("PromptMultipleChoiceSurvey", interactionModelResponse, val);
        }

        internal static string FormatPromptMultipleChoiceSurvey(ResponseCodes interactionModelResponse, List<int> responses)
        {
            // Responses are joined with commas in list order. For example, 2, 0 and 1 give 2,0,1,
            // and an empty list gives an empty Responses element.
            string responseString = string.Join(",", responses);
            string val = string.Format("<Responses>{0}</Responses>", responseString);
            return FormatResult("PromptMultipleChoiceSurvey", interactionModelResponse, val);
        }

        internal static string FormatGetFormVersionFromDevice(ResponseCodes interactionModelResponse, string formVersion)
        {
            string val = string.Format("<FormVersion>{0}</FormVersion>", formVersion);
            return FormatResult("GetFormVersionFromDevice", interactionModelResponse, val);
        }

        internal static string FormatGetRBAVersionFromDevice(ResponseCodes interactionModelResponse, string RBAVersion)
        {
            string val = string.Format("<RBAVersion>{0}</RBAVersion>", RBAVersion);
            // This is recorded as GetRBAVersionFromDevice, the name under which
            // VirtualDeviceRecorder.RecordGetDeviceRBAVersion stores it.
            return FormatResult("GetRBAVersionFromDevice", interactionModelResponse, val);
        }

        internal static string FormatShowMessage(ResponseCodes interactionModelResponse)
        {
            return FormatResult("ShowMessage", interactionModelResponse);
        }

        internal static string FormatGetBatteryStatus(ResponseCodes interactionModelResponse, string batteryStatus, bool chargingStatus)
        {
            string val = string.Format("<BatteryStatus>{0}</BatteryStatus>\r\n      ", batteryStatus);
            // chargingStatus becomes the text True or False.
            val += string.Format("<ChargingStatus>{0}</ChargingStatus>", chargingStatus ? "True" : "False");
            return FormatResult("GetBatteryStatus", interactionModelResponse, val);
        }

        internal static string FormatCashBackPrompt(ResponseCodes interactionModelResponse, EmvParameters emvParameters)
        {
            // The four cash-back values are written in their string forms, one per line, with the
            // same line break and indentation as the other multi-element data.
            string val = string.Format("<CashBackPrompt>{0}</CashBackPrompt>\r\n      ", emvParameters.CashBackPrompt);
            val += string.Format("<CashBackOption1>{0}</CashBackOption1>\r\n      ", emvParameters.CashBackOption1);
            val += string.Format("<CashBackOption2>{0}</CashBackOption2>\r\n      ", emvParameters.CashBackOption2);
            val += string.Format("<CashBackOption3>{0}</CashBackOption3>\r\n      ", emvParameters.CashBackOption3);
            return FormatResult("CashBackPrompt", interactionModelResponse, val);
        }
    }
}
