namespace GalviTra.XWeb.Common
{
    using System;
    using global::Common.Utilities.Utilities;
    using GalviTra.Helper;
    using GalviTra.XWeb.US;

    /// <summary>
    /// <para>Abstract class for making different types of transactions.</para>
    /// </summary>
    public abstract class TransactionBase
    {
        /// <summary>
        /// Client title (for VAD programs)
        /// </summary>
        public string ClientTitle = string.Empty;

        /// <summary>
        /// Suppress UI on host
        /// </summary>
        public bool SuppressUi;

        /// <summary>
        /// The certification version supported by the client.
        /// </summary>
        public string CertificationID;

        /// <summary>
        /// The XWeb ID for transaction processing.
        /// </summary>
        public string XWebId = string.Empty;

        /// <summary>
        /// The associated AuthKey for processing transactions.
        /// </summary>
        public string AuthKey = string.Empty;

        /// <summary>
        /// The associated OTK for processing transactions.
        /// </summary>
        public string Otk = string.Empty;

        /// <summary>
        /// The associated terminal identifier for processing transactions.
        /// </summary>
        public string TerminalId = string.Empty;

        /// <summary>
        /// Used to turn on the X_DB_One_Shot_Failed Condition before the update of the X_Tran_Data (or equivalent) table for the matching transaction is updated.
        /// </summary>
        public bool DebugTriggerDatabaseFailureBeforeUpdate;

        /// <summary>
        /// The targeted country for processing transactions.
        /// </summary>
        public Countries Country;

        /// <summary>
        /// The default currency for processing transactions.
        /// </summary>
        public Currencies Currency;

        /// <summary>
        /// The type of industry for the merchant being processed.
        /// </summary>
        public XWebIndustry Industry = XWebIndustry.UNDEFINED;

        /// <summary>
        /// Specifies if the terminal device has PIN capabilities.
        /// </summary>
        public bool PinCapable = true;

        /// <summary>
        /// Specifies which type of track data is to be expected: TRACK1, TRACK2 or BOTH.
        /// </summary>
        public XWebTrackCapabilities TrackCapabilities = XWebTrackCapabilities.BOTH;

        /// <summary>
        /// The desired language according to the capabilities of the terminal device.
        /// </summary>
        public XWebLanguage Language;

        /// <summary>
        /// Your UserID in the VelraLio system as provided in the Edit User Information page.
        /// </summary>
        public string UserId = string.Empty;

        /// <summary>
        /// Free-form text for client to track and respond to status updates and logs.
        /// </summary>
        public string TrackingId = "GalviTra";

        /// <summary>
        /// When sent, requests XWeb to send a followup transaction requested in the server response.
        /// </summary>
        public bool SendFollowupTransaction;

        /// <summary>
        /// The URL for processing transactions.
        /// </summary>
        public string CustomUrl;

        /// <summary>
        /// The generation of the current transaction, used to pick the matching ';'-separated debug trigger value.
        /// </summary>
        public int TransactionGeneration;

        /// <summary>
        /// The type of transaction to be processed.
        /// </summary>
        protected XWebTranType TranType = XWebTranType.Unknown;

        /// <summary>
        /// The type of query function to be processed.
        /// </summary>
        protected XWebFunctionType FunctionType = XWebFunctionType.Unknown;

        /// <summary>
        /// The POS terminal type.
        /// </summary>
        protected string PosType = "PC";

        /// <summary>
        /// Indicates what actions the SDK should perform instead of the host, before sending the request.
        /// Format may vary depending on host SDK.
        /// VelraLio SDK format: TRANSPORT_ERR:RESPXSLT_ERR:UNEXPECTED_ERR
        /// </summary>
        public string DebugTriggerHostRequestFailures = string.Empty;

        /// <summary>
        /// Indicates what actions the SDK should perform instead of the host, after receiving the response.
        /// Format may vary depending on host SDK.
        /// VelraLio SDK format: TRANSPORT_ERR:RESPXSLT_ERR:UNEXPECTED_ERR
        /// </summary>
        public string DebugTriggerHostResponseFailures = string.Empty;

        /// <summary>
        /// String value of various XWeb constants.
        /// </summary>
        protected XWebTypeStrings TypeString = new XWebTypeStrings();

        /// <summary>
        /// Defines the current XWeb Spec Version.
        /// </summary>
        protected string SpecVersion
        {
            // Every country-specific branch returns "XWeb3.6". Only a Country other than Us or
            // Canada falls through to "XWeb3.5".
            get
            {
                switch (Country)
                {
                    case Countries.Us:
                        // A Us request whose track capability is CHIP and which is not a
                        // card-based transaction returns 3.6 before the certification ID is
                        // checked.
                        if (!(this is CardBasedTransaction) && TrackCapabilities == XWebTrackCapabilities.CHIP)
                        {
                            return "XWeb3.6";
                        }

                        // Every certification ID, known or not, maps to "XWeb3.6" for Us.
                        switch (CertificationID)
                        {
                            case "XL2V1.0":
                                return "XWeb3.6";
                            case "XL2V1.2":
                                // v1.2 uses XWeb3.6
                                return "XWeb3.6";
                            default:
                                // default to a newer spec version
                                return "XWeb3.6";
                        }

                    case Countries.Canada:
                        switch (CertificationID)
                        {
                            case "XL2V1.0":
                                return "XWeb3.6";

                            case "XL2V1.1":
                                return "XWeb3.6";

                            default:
                                // default to a newer spec version
                                return "XWeb3.6";
                        }
                }

                // The string must keep the form "XWeb" followed by a number.
                // XWebRequestFeildIsSupported and GetReceiptFormatForSpec strip "XWeb" and parse
                // the rest as a double.
                return "XWeb3.5";
            }
        }

        /// <summary>
        /// Returns the XML-based transaction request generated based on the requirements of the various transaction classes which are derived from this class.
        /// </summary>
        /// <returns>XML-based transaction request.</returns>
        internal abstract string GetRequest();

        /// <summary>
        /// Validates the transaction request and some of the base fields for any required criteria.
        /// </summary>
        /// <param name="errorMsg">If this function fails, populated with the reason for failure.</param>
        /// <returns>Success if the transaction request was valid.</returns>
        internal virtual bool ValidateRequest(out string errorMsg)
        {
            // The request is invalid only when both the transaction type and the function type are
            // Unknown. Functions set only FunctionType, and transactions set only TranType.
            if (TranType == XWebTranType.Unknown && FunctionType == XWebFunctionType.Unknown)
            {
                errorMsg = "Unknown transaction or function type.";
                return false;
            }

            // Header checks apply only when TranType is set, so function requests pass them with
            // empty credentials.
            return ValidHeaderFields(out errorMsg);
        }

        /// <summary>
        /// Main function that enables all transactions to be processed through the XWeb Platform. This function will verify that the information being requested is properly formatted before connecting to the host.
        /// </summary>
        /// <param name="output">If Process returns TRUE, this string will be populated by XWeb with the response XML. If Process returns FALSE, this string is populated with the error message explaining the failure of the transaction request.</param>
        /// <returns>
        /// Success if the transaction was proccessed.
        /// </returns>
        public bool Process(out string output)
        {
            string errorMsg;
            // Nothing is sent unless validation passes. On failure, output holds the validation
            // message.
            if (ValidateRequest(out errorMsg))
            {
                var request = GetRequest();
                // Any response that contains a RESPONSECODE element, in any letter case, counts as
                // processed. A declined response therefore still returns true.
                output = NORNEZA.XLCloud.Client.ProcessRequest(request);
                // If output were null, the ToUpper call here would throw.
                if (output.ToUpper().IndexOf("<RESPONSECODE>", StringComparison.Ordinal) > -1)
                {
                    return true;
                }

                // The raw response is replaced by this message, so the host's text is lost when
                // the response has no response code.
                output = "Error communicating with host";
                return false;
            }

            output = errorMsg;
            return false;
        }

        /// <summary>
        /// Generates an XML-based XWeb request header format for sending to the host.
        /// </summary>
        /// <param name="headerType">Each transaction type has its own type of header, defined by XWeb. Defaults to 'Full Header'.</param>
        /// <returns>A formatted header string request.</returns>
        protected string GetHeader(XWebHeaderType headerType)
        {
            var retValue = string.Empty;

            // The spec version is always the first field. It also decides whether CertificationID
            // is sent further down.
            retValue += TransactionHelper.GetParamValue(XWebRequestFields.SpecVersion, SpecVersion);

            if (!string.IsNullOrWhiteSpace(ClientTitle))
            {
                retValue += TransactionHelper.GetParamValue(XWebRequestFields.Client_Title, ClientTitle);
            }

            if (SuppressUi)
            {
                retValue += TransactionHelper.GetParamValue(XWebRequestFields.Client_SuppressUi, SuppressUi);
            }

            // Function headers leave out the credentials, except for OfflineProcessingAgreement.
            // Other functions that need credentials append them again in their own GetRequest.
            if (headerType != XWebHeaderType.Function || FunctionType == XWebFunctionType.OfflineProcessingAgreement)
            {
                retValue += TransactionHelper.GetParamValue(XWebRequestFields.XWebID, XWebId);

                // When AuthKey is set, OTK is never sent, even if it is set as well.
                if (!string.IsNullOrWhiteSpace(AuthKey))
                {
                    // if authkey is present, use it instead of the OTK
                    retValue += TransactionHelper.GetParamValue(XWebRequestFields.AuthKey, AuthKey);
                }
                else
                {
                    retValue += TransactionHelper.GetParamValue(XWebRequestFields.OTK, Otk);
                }

                retValue += TransactionHelper.GetParamValue(XWebRequestFields.TerminalID, TerminalId);
            }

            if (TranType != XWebTranType.Unknown)
            {
                retValue += TransactionHelper.GetParamValue(XWebRequestFields.TransactionType, XWebTypeStrings.GetXWebTypeString(TranType));
            }

            if (FunctionType != XWebFunctionType.Unknown)
            {
                retValue += TransactionHelper.GetParamValue(XWebRequestFields.Function, XWebTypeStrings.GetXWebFunctionString(FunctionType));
            }

            if (headerType == XWebHeaderType.Full)
            {
                if (Industry != XWebIndustry.UNDEFINED)
                {
                    retValue += TransactionHelper.GetParamValue(XWebRequestFields.Industry, XWebTypeStrings.GetXWebTypeString(Industry));
                }

                // Track capabilities default to BOTH and PinCapable defaults to true, so these two
                // fields are sent even when the caller never set them.
                retValue += TransactionHelper.GetParamValue(XWebRequestFields.PinCapabilities, TransactionUtility.BoolToXWebStr(PinCapable));
                retValue += TransactionHelper.GetParamValue(XWebRequestFields.TrackCapabilities, XWebTypeStrings.GetXWebTypeString(TrackCapabilities));
              
                // CertificationID is sent only with CHIP track capability, never for AliasCreate,
                // and only when the spec version is 3.6 or higher.
                if (TrackCapabilities == XWebTrackCapabilities.CHIP && !(this is AliasCreate) && XWebRequestFeildIsSupported(XWebRequestFields.CertificationID, SpecVersion))
                {
                    retValue += TransactionHelper.GetParamValue(XWebRequestFields.CertificationID, CertificationID);
                }
                        
                retValue += TransactionHelper.GetParamValue(XWebRequestFields.POSType, PosType);
                retValue += TransactionHelper.GetParamValue(XWebRequestFields.CountryCode, XWebTypeStrings.GetXWebTypeString(Country));
                retValue += TransactionHelper.GetParamValue(XWebRequestFields.CurrencyCode, XWebTypeStrings.GetXWebTypeString(Currency));
                // The language is sent only for Canada. Us requests never carry it.
                if (Country == Countries.Canada)
                {
                    retValue += TransactionHelper.GetParamValue(XWebRequestFields.Language, XWebTypeStrings.GetXWebTypeString(Language));
                }
            }

            // Function headers leave out UserID and TrackingID. Each function adds UserID itself
            // where it needs it.
            if (headerType == XWebHeaderType.Full || headerType == XWebHeaderType.Limited)
            {
                retValue += TransactionHelper.GetParamValue(XWebRequestFields.UserID, UserId);
                retValue += TransactionHelper.GetParamValue(XWebRequestFields.TrackingID, TrackingId);
            }
            
            // These two client fields are added to every header type, even when CustomUrl is null.
            retValue += TransactionHelper.GetParamValue("Client_Operation", "DTG");

            retValue += TransactionHelper.GetParamValue("Client_CustomURL", this.CustomUrl);

            // add subsequent requests based on generation
            var trigHospFails = this.GetGenerationBasedInformation(this.DebugTriggerHostRequestFailures);
            retValue += TransactionHelper.GetParamValue(XWebRequestFields.TriggerHostRequestFailures, trigHospFails);

            // add subsequent responses based on generation
            var trigDatabaseFails = this.GetGenerationBasedInformation(this.DebugTriggerHostResponseFailures);
            retValue += TransactionHelper.GetParamValue(XWebRequestFields.TriggerHostResponseFailures, trigDatabaseFails);

            // The database-failure trigger is written only when the flag is set. It is never
            // written as false.
            if (this.DebugTriggerDatabaseFailureBeforeUpdate)
            {
                retValue += TransactionHelper.GetParamValue(XWebRequestFields.TriggerDatabaseFailureBeforeUpdate, TransactionUtility.BoolToXWebStr(true));
            }

            return retValue;
        }

        /// <summary>
        /// Gets the value for current transaction generation based on the ';'-separated information for each transaction generation.
        /// </summary>
        /// <param name="requestInfo">The request information.</param>
        /// <returns>The value for current transaction generation</returns>
        private string GetGenerationBasedInformation(string requestInfo)
        {
            // Empty input or a negative generation gives an empty string.
            if (StringUtilities.IsNullOrWhitespace(requestInfo) || this.TransactionGeneration < 0)
            {
                return string.Empty;
            }

            // A value with no ';' applies to every generation unchanged, including generation 0.
            if (!requestInfo.Contains(";"))
            {
                return requestInfo;
            }

            // Empty segments are kept. For example, "A;;C" at generation 1 gives an empty string.
            string[] requestsOfEachGeneration = requestInfo.Split(";".ToCharArray());
            // A generation past the last segment gives an empty string. For example, "A;B" at
            // generation 2.
            if (requestsOfEachGeneration.Length <= this.TransactionGeneration)
            {
                return string.Empty;
            }

            return requestsOfEachGeneration[this.TransactionGeneration];
        }

        /// <summary>
        /// Verifies that the XWeb header fields are valid e.g. they are not null.
        /// </summary>
        /// <param name="errorMsg">If this function returns FALSE, this string is populated with the error message explaining the failure of the call.</param>
        /// <returns>Success if all the fields are valid.</returns>
        protected bool ValidHeaderFields(out string errorMsg)
        {
            // All three credential checks are skipped when TranType is Unknown, which is the case
            // for function requests.
            if (StringUtilities.IsNullOrWhitespace(XWebId) && TranType != XWebTranType.Unknown)
            {
                errorMsg = "Invalid XWebID";
                return false;
            }

            // Either AuthKey or OTK is enough. This matches the header, which sends only one of
            // them.
            if (StringUtilities.IsNullOrWhitespace(AuthKey) && StringUtilities.IsNullOrWhitespace(Otk) && TranType != XWebTranType.Unknown)
            {
                errorMsg = "Invalid AuthKey or OTK";
                return false;
            }

            if (StringUtilities.IsNullOrWhitespace(TerminalId) && TranType != XWebTranType.Unknown)
            {
                errorMsg = "Invalid TerminalID";
                return false;
            }

            errorMsg = string.Empty;
            return true;
        }

        /// <summary>
        /// Defines 'Successful' transactions
        /// </summary>
        /// <param name="responseCode">Response code from the host</param>
        /// <returns>Success if the transaction is 'Successful'.</returns>
        public bool TransactionSuccessful(string responseCode)
        {
            // Codes are compared as exact strings. Leading zeros and surrounding whitespace
            // matter, so "0" or " 000" return false.
            if ((responseCode == "000") ||
                (responseCode == "003") ||
                (responseCode == "004") ||
                (responseCode == "005") ||
                (responseCode == "006") ||
                (responseCode == "007") ||
                (responseCode == "008") ||
                (responseCode == "500") ||
                (responseCode == "011") ||
                (responseCode == "012") ||
                (responseCode == "023") ||
                (responseCode == "025") ||
                (responseCode == "026") ||
                (responseCode == "027") ||
                (responseCode == "028") ||
                (responseCode == "032") ||
                (responseCode == "507"))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Indicates if the XWeb request feild is version specific.
        /// </summary>
        /// <param name="feild">The request feild.</param>
        /// <param name="specVersion">The XWeb spec version.</param>
        /// <returns>
        ///   <see langword="true" /> if the request feild is supported by the spec version; otherwise, <see langword="false" />.
        /// </returns>
        protected static bool XWebRequestFeildIsSupported(XWebRequestFields feild, string specVersion)
        {
            // The parse uses the invariant culture, so "3.6" parses as 3.6 whatever the
            // current culture.
            var version = double.Parse(specVersion.Replace("XWeb", string.Empty), System.Globalization.CultureInfo.InvariantCulture);
            switch (feild)
            {
                case XWebRequestFields.CertificationID:
                    return version >= 3.6;
                case XWebRequestFields.ReceiptFormat:
                    return version >= 3.4;
            }

            // A field with no listed version limit is treated as supported by every spec version.
            return true;
        }

        /// <summary>
        /// Gets the receipt format for XWeb spec.
        /// </summary>
        /// <param name="requestedFormat">The requested format.</param>
        /// <param name="specVersion">The XWeb spec version.</param>
        /// <returns>
        /// The receipt format that matches the XWeb spec.
        /// </returns>
        protected static string GetReceiptFormatForSpec(string requestedFormat, string specVersion)
        {
            var standardizedSpecVersion = double.Parse(specVersion.Replace("XWeb", string.Empty), System.Globalization.CultureInfo.InvariantCulture);
            // A null format is treated as empty, and the comparison ignores letter case.
            var standardizedRequestedFormat = (requestedFormat ?? string.Empty).ToUpper();
            if (standardizedSpecVersion < 3.4)
            {
                // Below spec 3.4, any format that contains XML, such as TEXT_AND_XML, becomes
                // TEXT. An empty format stays empty here.
                return standardizedRequestedFormat.Contains("XML") ? "TEXT" : standardizedRequestedFormat;
            }

            // From spec 3.4 on, an empty format defaults to TEXT. Any other format is sent
            // upper-cased without further checks.
            return string.IsNullOrEmpty(requestedFormat) ? "TEXT" : standardizedRequestedFormat;
        }
    }
}
