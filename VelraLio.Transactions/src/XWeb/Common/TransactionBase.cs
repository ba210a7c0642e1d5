/*
 * Holds the settings shared by every XWeb request, turns them into the request header, and runs a
 * request through validate, build, send and response check. Derived classes set TranType or
 * FunctionType, override GetRequest, and usually extend ValidateRequest by calling the base
 * version first. Process calls ValidateRequest, then GetRequest, then hands the string to the
 * injected IProcessor. SpecVersion is worked out from Country and CertificationId on first read
 * and then cached; GetHeader uses it to decide which fields to send. UpdateTransaction is the
 * shared base for requests that act on an earlier transaction by ID.
 */
using System;
using Common.Utilities;
using Common.Utilities.CommonInterfaces;
using Common.Utilities.Logging;
using VelraLio.Transactions.Helper;
using VelraLio.Transactions.XWeb.Canada;
using VelraLio.Transactions.XWeb.US;

namespace VelraLio.Transactions.XWeb.Common
{
    internal abstract class TransactionBase
    {
        /// <summary>
        /// Receives the finished request string in Process.
        /// </summary>
        protected readonly IProcessor Processor;

        #region common xweb fields

        private string _certificationId;
        /// <summary>
        /// GetHeader writes PosType, PinCapable and TrackCapabilities only into the Full header;
        /// TrackingId goes into both the Full and Limited headers.
        /// </summary>
        internal string PosType = "PC";
        public string ClientTitle = "";
        public string XWebId = "";
        public string AuthKey = "";
        public string Otk = "";
        public string TerminalId = "";
        /// <summary>
        /// Left out of the Full header while it is UNDEFINED.
        /// </summary>
        public XWebIndustry Industry = XWebIndustry.UNDEFINED;
        public bool PinCapable = true;
        public XWebTrackCapabilities TrackCapabilities = XWebTrackCapabilities.BOTH;

        /// <summary>
        /// Cache behind SpecVersion; empty means it has not been computed yet.
        /// </summary>
        private string _specVersion;
        public bool SuppressUi = false;
        public bool SuppressUiPrompts = false;
        public string UserId = "";
        public string TrackingId = "VelraLio.Transactions";
        #endregion

        #region debug settings
        public bool DebugTriggerDatabaseFailureBeforeUpdate = false;
        #endregion

        #region To Be Replaced As XWeb Development Continues
        /// <summary>
        /// A derived class must set at least one of these or ValidateRequest fails; each known
        /// value adds its own header field.
        /// </summary>
        protected XWebTranType TranType = XWebTranType.Unknown;
        protected XWebFunctionType FunctionType = XWebFunctionType.Unknown;
        #endregion

        #region Client Properties
        public Countries Country;
        public Currencies Currency;
        public XWebLanguage Language;
        public bool SendFollowupTransaction = false;
        public string CustomUrl = "";
        public bool DebugReturnProcessorTransaction = false;
        /// <summary>
        /// Semicolon-separated, one entry per TransactionGeneration; see
        /// GetGenerationBasedInformation.
        /// </summary>
        public string DebugTriggerHostRequestFailures = "";
        public string DebugTriggerHostResponseFailures = "";
        public APIVersions APIVersion = APIVersions.NONE;
        /// <summary>
        /// Index into the semicolon-separated debug trigger lists; a negative value suppresses the
        /// triggers.
        /// </summary>
        public int TransactionGeneration = 0;
        #endregion

        #region Type String Properties
        protected XWebTypeStrings TypeString = new XWebTypeStrings();
        #endregion

        public string OrderID = "";
        public string ReferenceOrderID = "";

        #region Constructor
        protected TransactionBase(IProcessor processor)
        {
            Processor = processor;
        }
        #endregion

        internal abstract string GetRequest();

        #region SpecVersion and CertificationID
        /// <summary>
        /// Computed on first read when empty and then kept, so Country and CertificationId must be
        /// set before anything reads it. Changing them later does not recompute it. Assigning a
        /// value skips the computation.
        /// </summary>
        public string SpecVersion
        {
            get
            {
                if (string.IsNullOrEmpty(_specVersion))
                    getSpecVersion();
                return _specVersion;
            }
            set { _specVersion = value; }
        }
        public string CertificationId
        {
            get
            {
                return _certificationId;
            }
            // Besides storing the value, copies it into CanadianDebitData when this is a
            // DebitCardBasedTransactionCa whose CanadianDebitData is not null, so both carry the
            // same ID.
            set
            {
                _certificationId = value;
                if (this is DebitCardBasedTransactionCa)
                {
                    if (((DebitCardBasedTransactionCa)this).CanadianDebitData != null)
                        ((DebitCardBasedTransactionCa)this).CanadianDebitData.CertificationId = value;
                }
            }
        }
        /// <summary>
        /// For the US, CertificationId XL2.RBA.1C.2 or XL2.RBA.1C.3 gives XWeb3.10 and every other
        /// ID gives XWeb3.6. Canada always gets XWeb3.6, and any other country gets XWeb3.5. This
        /// matters because GetHeader sends CertificationID only from 3.6 up, so other countries
        /// never send it unless SpecVersion is assigned directly.
        /// </summary>
        private void getSpecVersion()
        {
            switch (Country)
            {
                case Countries.Us:
                    if (!(this is CardBasedTransaction))
                    {
                        var trackCabailities = TrackCapabilities;
                        if (trackCabailities == XWebTrackCapabilities.CHIP)
                            _specVersion = "XWeb3.6";
                    }
                    switch (CertificationId)
                    {
                        case "XL2V1.0":
                            _specVersion = "XWeb3.6";
                            break;
                        case "XL2V1.2":
                            _specVersion = "XWeb3.6";
                            break;
                        case "XL2.RBA.1C.2":
                        case "XL2.RBA.1C.3":
                            _specVersion = "XWeb3.10";
                            break;
                        default: //XL2V1.1
                            _specVersion = "XWeb3.6";
                            break;
                    }
                    break;
                case Countries.Canada:
                    switch (CertificationId)
                    {
                        case "XL2V1.0":
                            _specVersion = "XWeb3.6";
                            break;
                        case "XL2V1.1":
                            _specVersion = "XWeb3.6";
                            break;
                        default: //XL2V1.2
                            _specVersion = "XWeb3.6";
                            break;
                    }
                    break;
                default:
                    _specVersion = "XWeb3.5";
                    break;
            }
        }
        #endregion

        #region Request Methods
        /// <summary>
        /// Requires a transaction or function type, then runs the credential checks in
        /// ValidHeaderFields; derived overrides call this first and then add their own rules.
        /// </summary>
        internal virtual bool ValidateRequest(out string errorMsg)
        {
            if (TranType == XWebTranType.Unknown && FunctionType == XWebFunctionType.Unknown)
            {
                errorMsg = "Unknown transaction or function type.";
                return false;
            }
            return ValidHeaderFields(out errorMsg);
        }

        /// <summary>
        /// Returns true only when validation passes and the reply contains &lt;RESPONSECODE&gt;,
        /// matched without regard to case by upper-casing the reply; on success, output holds the
        /// raw reply. A null reply, or one without that tag, is replaced by a fixed host
        /// communication error. A validation failure returns its message in output without calling
        /// the processor.
        /// </summary>
        public bool Process(out string output)
        {
            if (ValidateRequest(out var validationResult))
            {
                var request = GetRequest();

                // Timestamps bracket the processor call for performance logging.
                global::Common.Utilities.Logging.PerformanceLogger.Logger.LogTimeStamp(TimingTags.ProcessorProcessRequest);

                output = Processor.ProcessRequest(request);

                global::Common.Utilities.Logging.PerformanceLogger.Logger.LogTimeStamp(TimingTags.ProcessorResponseParsed);

                if ((output?.ToUpper().IndexOf("<RESPONSECODE>", StringComparison.Ordinal) ?? -1) > -1)
                    return true;

                output = "Error communicating with host";

                return false;
            }

            output = validationResult;
            return false;
        }

        /// <summary>
        /// Builds the leading fields according to the header type. Function headers skip XWebID,
        /// credentials and TerminalID, except for OfflineProcessingAgreement. Full adds industry,
        /// capabilities, certification, POS type, country, currency and, for Canada, language. Full
        /// and Limited add UserID and TrackingID, and client and debug fields follow for every
        /// type.
        /// </summary>
        protected string GetHeader(XWebHeaderType headerType)
        {
            var request = "";
            request += TransactionHelper.GetParamValue(XWebRequestFields.SpecVersion, SpecVersion);

            if (!string.IsNullOrWhiteSpace(ClientTitle))
                request += TransactionHelper.GetParamValue(XWebRequestFields.Client_Title, ClientTitle);

            if (SuppressUi)
                request += TransactionHelper.GetParamValue(XWebRequestFields.Client_SuppressUi, SuppressUi);

            if (SuppressUiPrompts)
                request += TransactionHelper.GetParamValue(XWebRequestFields.Client_SuppressUiPrompts, SuppressUiPrompts);

            if (headerType != XWebHeaderType.Function ||
                FunctionType == XWebFunctionType.OfflineProcessingAgreement)
            {
                request += TransactionHelper.GetParamValue(XWebRequestFields.XWebID, XWebId);
                // AuthKey takes precedence and OTK is sent only when AuthKey is blank; this
                // matches ValidHeaderFields, which accepts either one.
                if (!string.IsNullOrWhiteSpace(AuthKey))
                    request += TransactionHelper.GetParamValue(XWebRequestFields.AuthKey, AuthKey);
                else
                    request += TransactionHelper.GetParamValue(XWebRequestFields.OTK, Otk);
                request += TransactionHelper.GetParamValue(XWebRequestFields.TerminalID, TerminalId);
            }

            if (TranType != XWebTranType.Unknown)
                request += TransactionHelper.GetParamValue(XWebRequestFields.TransactionType,
                    XWebTypeStrings.GetXWebTypeString(TranType));

            if (FunctionType != XWebFunctionType.Unknown)
                request += TransactionHelper.GetParamValue(XWebRequestFields.Function,
                    XWebTypeStrings.GetXWebFunctionString(FunctionType));

            if (headerType == XWebHeaderType.Full)
            {
                if (Industry != XWebIndustry.UNDEFINED)
                    request += TransactionHelper.GetParamValue(XWebRequestFields.Industry,
                        XWebTypeStrings.GetXWebTypeString(Industry));
                request += TransactionHelper.GetParamValue(XWebRequestFields.PinCapabilities,
                    TransactionUtility.BoolToXWebStr(PinCapable));

                request += TransactionHelper.GetParamValue(XWebRequestFields.TrackCapabilities,
                    XWebTypeStrings.GetXWebTypeString(TrackCapabilities));

                // CertificationID is left out for AliasCreate and for spec versions below 3.6. For
                // example, the XWeb3.5 given to a country other than the US or Canada leaves it
                // out.
                if (!(this is AliasCreate) &&
                    XWebRequestFeildIsSupported(XWebRequestFields.CertificationID, SpecVersion))
                {
                    request += TransactionHelper.GetParamValue(XWebRequestFields.CertificationID, CertificationId);
                }

                request += TransactionHelper.GetParamValue(XWebRequestFields.POSType, PosType);
                request += TransactionHelper.GetParamValue(XWebRequestFields.CountryCode,
                    XWebTypeStrings.GetXWebTypeString(Country));
                request += TransactionHelper.GetParamValue(XWebRequestFields.CurrencyCode,
                    XWebTypeStrings.GetXWebTypeString(Currency));
                if (Country == Countries.Canada)
                    request += TransactionHelper.GetParamValue(XWebRequestFields.Language,
                        XWebTypeStrings.GetXWebTypeString(Language));
            }

            if (headerType == XWebHeaderType.Full || headerType == XWebHeaderType.Limited)
            {
                request += TransactionHelper.GetParamValue(XWebRequestFields.UserID, UserId);
                request += TransactionHelper.GetParamValue(XWebRequestFields.TrackingID, TrackingId);
            }

            // Client level fields
            request += TransactionHelper.GetParamValue("Client_Operation", "DTG");
            request += TransactionHelper.GetParamValue("Client_CustomURL", CustomUrl);

            // Each debug trigger list is cut down to the entry for this TransactionGeneration
            // before it is sent.
            var requestInfo = GetGenerationBasedInformation(DebugTriggerHostRequestFailures);

            request += TransactionHelper.GetParamValue(XWebRequestFields.TriggerHostRequestFailures, requestInfo);

            requestInfo = GetGenerationBasedInformation(DebugTriggerHostResponseFailures);

            request += TransactionHelper.GetParamValue(XWebRequestFields.TriggerHostResponseFailures, requestInfo);

            if(DebugTriggerDatabaseFailureBeforeUpdate)
                request += TransactionHelper.GetParamValue(XWebRequestFields.TriggerDatabaseFailureBeforeUpdate, TransactionUtility.BoolToXWebStr(true));

            // Needs both the global secure debug mode and this request's own flag.
            if (global::Common.Utilities.Settings.Mode.isDebugSecure && DebugReturnProcessorTransaction)
                request += TransactionHelper.GetParamValue(XWebRequestFields.ReturnProcessorTransaction, true);

            return request;
        }

        /// <summary>
        /// Picks this generation's trigger from a semicolon-separated list. Example: "A;B;C" with
        /// generation 1 gives "B", and with generation 3 gives an empty string. A list without a
        /// semicolon is returned whole for any generation of zero or more. Blank input or a
        /// negative generation gives an empty string.
        /// </summary>
        private string GetGenerationBasedInformation(string requestInfo)
        {
            if (string.IsNullOrWhiteSpace(requestInfo) || TransactionGeneration < 0)
                return "";

            if (!requestInfo.Contains(";"))
                return requestInfo;

            var triggers = requestInfo.Split(";".ToCharArray());

            return triggers.Length <= TransactionGeneration ? "" : triggers[TransactionGeneration];
        }

        /// <summary>
        /// These checks apply only when TranType is known, so a function-only request passes with
        /// no XWebID, AuthKey, OTK or TerminalID. AuthKey and OTK are alternatives, and either one
        /// is enough.
        /// </summary>
        protected bool ValidHeaderFields(out string errorMsg)
        {
            if (string.IsNullOrWhiteSpace(XWebId) && TranType != XWebTranType.Unknown)
            {
                errorMsg = "Invalid XWebID";
                return false;
            }

            if (string.IsNullOrWhiteSpace(AuthKey) && string.IsNullOrWhiteSpace(Otk) && TranType != XWebTranType.Unknown)
            {
                errorMsg = "Invalid AuthKey or OTK";
                return false;
            }

            if (string.IsNullOrWhiteSpace(TerminalId) && TranType != XWebTranType.Unknown)
            {
                errorMsg = "Invalid TerminalID";
                return false;
            }

            errorMsg = "";
            return true;
        }
        #endregion

        #region Helper Methods
        /// <summary>
        /// Compares the exact code string against a fixed list of approved or accepted codes.
        /// Anything else counts as unsuccessful, including null, empty, or a code with extra
        /// whitespace.
        /// </summary>
        public bool TransactionSuccessful(string responseCode)
        {
            if (responseCode != "000" && //Approved
                responseCode != "003" && //Approved, valid ID
                responseCode != "004" && //Paid with Rewards
                responseCode != "005" && //Partial Approval
                responseCode != "006" && //Paid with Rewards and Partial Approval
                responseCode != "007" && //Cash Benefits Approved
                responseCode != "008" && //Cash Benefits Partial Approval
                responseCode != "500" && //Arc Accepted
                responseCode != "011" && //Batch Out of Balance
                responseCode != "012" && //Store and Forward Accepted
                responseCode != "023" && //Not Submitted
                responseCode != "025" && //Offline Approved
                responseCode != "026" && //Paid with Rewards and Offline Approved
                responseCode != "027" && //EBT Offline Approved
                responseCode != "028" && //EBT Voucher Approved
                responseCode != "032" && //Fallback
                responseCode != "507") //VoucherReady
                return false;
            return true;
        }
        /// <summary>
        /// Parses a spec string such as XWeb3.6 by upper-casing it, removing XWEB and splitting on
        /// the dot, which gives major 3 and minor 6. A null spec, a parse error or a missing minor
        /// part is caught and returns false. Major above 3 supports every field and major below 3
        /// supports none. At major 3, CertificationID needs minor 6 or more and ReceiptFormat needs
        /// minor 4 or more, while other fields are supported; XWeb3.10 parses as minor 10, so it
        /// supports both.
        /// </summary>
        protected static bool XWebRequestFeildIsSupported(XWebRequestFields field, string specVersion)
        {
            int majorVersion = 0, minorVersion = 0;
            try
            {
                var arrVersion = specVersion.ToUpper().Replace("XWEB", "").Split('.');
                majorVersion = int.Parse(arrVersion[0]);
                minorVersion = int.Parse(arrVersion[1]);
            }
            catch
            {
                return false;
            }

            if (majorVersion > 3)
                return true;
            else if (majorVersion == 3)
                switch (field)
                {
                    case XWebRequestFields.CertificationID:
                        if (minorVersion < 6)
                            return false;
                        break;
                    case XWebRequestFields.ReceiptFormat:
                        if (minorVersion < 4)
                            return false;
                        break;
                }
            else
                return false;
            return true;
        }

        /// <summary>
        /// Upper-cases the requested format and falls back to TEXT only where XML is not available.
        /// Example: TEXT_AND_XML with XWeb3.5 returns TEXT_AND_XML, but with XWeb3.3 it returns
        /// TEXT. An empty request or a spec that cannot be parsed also returns TEXT.
        /// </summary>
        protected static string GetReceiptFormatForSpec(string requestedFormat, string specVersion)
        {
            const string errorReturn = "TEXT";
            if (string.IsNullOrEmpty(requestedFormat))
                return errorReturn;
            requestedFormat = requestedFormat.ToUpper();
            int majorVersion = 0, minorVersion = 0;
            try
            {
                var arrVersion = specVersion.ToUpper().Replace("XWEB", "").Split('.');
                majorVersion = int.Parse(arrVersion[0]);
                minorVersion = int.Parse(arrVersion[1]);
            }
            catch
            {
                return errorReturn;
            }
            if (majorVersion < 3 || (majorVersion == 3 && minorVersion < 4))
            {
                if (requestedFormat.Contains("XML"))
                    return errorReturn;
                return requestedFormat;
            }
            return requestedFormat;
        }

        protected bool IsReturnTypeTransaction
        {
            get
            {
                return TranType == XWebTranType.CreditReturnTransaction
                    || TranType == XWebTranType.DebitReturnTransaction
                    || TranType == XWebTranType.EBTReturnTransaction;
            }
        }
        #endregion
    }

    /// <summary>
    /// Base for requests that refer to an earlier transaction. GetRequest sends the Full header,
    /// duplicate mode, TransactionId, a receipt format adjusted for the spec version and a receipt
    /// copy label. ValidateRequest requires either TransactionId or ReferenceOrderID.
    /// </summary>
    internal abstract class UpdateTransaction : TransactionBase
    {
        #region Constructors
        protected UpdateTransaction(IProcessor processor)
            : base(processor)
        { }
        #endregion

        #region xml fields
        public XWebDuplicateMode DuplicateMode = XWebDuplicateMode.CHECKING_OFF;
        public string TransactionId = "";
        public String ReceiptCopyLabel;
        /// <summary>
        /// Passed through GetReceiptFormatForSpec, so with a spec below 3.4 it is sent as TEXT.
        /// </summary>
        public XWebReceiptFormat ReceiptFormat = XWebReceiptFormat.TEXT_AND_XML;
        #endregion xml fields

        #region ToXml Methods
        internal override string GetRequest()
        {
            var request = "";
            request += GetHeader(XWebHeaderType.Full);

            request += TransactionHelper.GetParamValue(XWebRequestFields.DuplicateMode,
                XWebTypeStrings.GetXWebTypeString(DuplicateMode));
            request += TransactionHelper.GetParamValue(XWebRequestFields.TransactionID, TransactionId);
            request += TransactionHelper.GetParamValue(XWebRequestFields.ReceiptFormat, GetReceiptFormatForSpec(ReceiptFormat.ToString(), SpecVersion));
            request += TransactionHelper.GetParamValue(XWebRequestFields.ReceiptCopyLabel, ReceiptCopyLabel);
            return request;
        }

        internal override bool ValidateRequest(out string errorMsg)
        {
            if (!base.ValidateRequest(out errorMsg))
                return false;

            if (string.IsNullOrWhiteSpace(TransactionId) && string.IsNullOrWhiteSpace(ReferenceOrderID))
            {
                errorMsg = "TRANSACTIONID or REFERENCEORDERID is required";
                return false;
            }
            return true;
        }
        #endregion
    }
}
