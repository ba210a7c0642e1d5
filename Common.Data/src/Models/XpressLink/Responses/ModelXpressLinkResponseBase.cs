/*
 * Defines the result fields shared by XpressLink responses, and an XML-mapped EMV transaction
 * result. Both types start in a failure state. The base class defaults to code 9999 with a generic
 * error description, and the transaction response sets Result to 4 in its constructor. Any field
 * the server never supplies therefore leaves an error showing rather than a success. The
 * transaction response is read by XmlSerializer from an XLinkEMVResult root, with each property
 * bound to an upper-case element name.
 */
using System.Xml.Serialization;

namespace Common.Data.Models.XpressLink.Responses
{
    internal class ModelXpressLinkResponseBase
    {
        /// <summary>
        /// Starts at 9999, so a response object that is never filled in reports a failure code
        /// rather than 0.
        /// </summary>
        private int _responseCode = 9999;
        /// <summary>
        /// Non-empty by default, so ResponseDescription returns this text until a caller sets it to
        /// null, empty or whitespace.
        /// </summary>
        private string _responseDescription = "Error Processing Request";
        public int Result { get; set; }
        public string ResultDescription { get; set; }
        public int ResponseCode
        {
            get { return _responseCode;}
            set { _responseCode = value; }
        }
        /// <summary>
        /// Falls back to ResultDescription only when the stored description is blank. For example,
        /// with ResponseDescription set to "" and ResultDescription set to "Declined", the getter
        /// returns "Declined". Left at its default, it returns "Error Processing Request" whatever
        /// ResultDescription holds.
        /// </summary>
        public string ResponseDescription
        {
            get
            {
                if (! string.IsNullOrWhiteSpace(_responseDescription))
                {
                    return _responseDescription;
                }
                return ResultDescription;
            }
            set { _responseDescription = value; }
        }
        public int DaysToPasswordExpiration { get; set; }
    }

    /// <summary>
    /// This class is used to deserialise to response from XpressLink
    /// the name the class is not important, however, all the properties 
    /// must match exactly the element names as specified in the XML output.
    /// The XmlElement attribute maps the properties to the element 
    /// name (best for .NET 2.0)
    /// </summary>
    [System.Serializable()]
    [System.Xml.Serialization.XmlRootAttribute("XLinkEMVResult")]
    public class ModelXpressLinkTransactionResponse
    {
        /// <summary>
        /// Every property except Result is a string, so amounts, dates, expiry parts and flags such
        /// as OFFLINEENROLLED arrive as raw text; any parsing is left to the code that reads this
        /// object.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("APPROVALCODE")]
        public string ApprovalCode { get; set; }

        [System.Xml.Serialization.XmlElementAttribute("APPROVEDAMOUNT")]
        public string ApprovedAmount { get; set; }

        [System.Xml.Serialization.XmlElementAttribute("BATCHNO")]
        public string BatchNo { get; set; }

        [System.Xml.Serialization.XmlElementAttribute("CARDTYPE")]
        public string CardType { get; set; }

        [System.Xml.Serialization.XmlElementAttribute("CONFIGUREDDEVICE")]
        public string ConfiguredDevice { get; set; }

        [System.Xml.Serialization.XmlElementAttribute("CONFIGUREDDEVICENAME")]
        public string ConfiguredDeviceName { get; set; }

        [System.Xml.Serialization.XmlElementAttribute("DATE_TIME")]
        public string DateTime { get; set; }

        [System.Xml.Serialization.XmlElementAttribute("DEBITORCREDIT")]
        public string DebitOrCredit { get; set; }

        [System.Xml.Serialization.XmlElementAttribute("DEVICERESULT")]
        public string DeviceResult { get; set; }

        [System.Xml.Serialization.XmlElementAttribute("EMVTRANSACTION")]
        public string EmvTransaction { get; set; }

        [System.Xml.Serialization.XmlElementAttribute("EXPMONTH")]
        public string ExpMonth { get; set; }

        [System.Xml.Serialization.XmlElementAttribute("EXPYEAR")]
        public string ExpYear { get; set; }

        [System.Xml.Serialization.XmlElementAttribute("FILENAME")]
        public string FileName { get; set; }

        [System.Xml.Serialization.XmlElementAttribute("GATEWAYOFFLINEAMOUNTLIMIT")]
        public string GatewayOfflineAmountLimit { get; set; }

        [System.Xml.Serialization.XmlElementAttribute("GATEWAYSTATUS")]
        public string GatewayStatus { get; set; }

        [System.Xml.Serialization.XmlElementAttribute("LANGUAGE")]
        public string Language { get; set; }

        [System.Xml.Serialization.XmlElementAttribute("MID")]
        public string Mid { get; set; }

        [System.Xml.Serialization.XmlElementAttribute("OFFLINEENROLLED")]
        public string OfflineEnrolled { get; set; }

        [System.Xml.Serialization.XmlElementAttribute("OFFLINEVOICEAUTHNUMBER")]
        public string OfflineVoiceAuthNumber { get; set; }

        [System.Xml.Serialization.XmlElementAttribute("OFFLINEHEALTHIPADDRESSES")]
        public string OfflineHealthIpAddresses { get; set; }

        [System.Xml.Serialization.XmlElementAttribute("RECEIPTTEXT")]
        public string ReceiptText { get; set; }

        /// <summary>
        /// The only integer element, so XmlSerializer must convert the RESULT text to an int. A
        /// missing RESULT element leaves the value set in the constructor in place.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("RESULT")]
        public int Result { get; set; }

        [System.Xml.Serialization.XmlElementAttribute("RESULTMSG")]
        public string ResultMsg { get; set; }

        [System.Xml.Serialization.XmlElementAttribute("SUPPORTED")]
        public string Supported { get; set; }

        [System.Xml.Serialization.XmlElementAttribute("TIPAMOUNT")]
        public string TipAmount { get; set; }

        [System.Xml.Serialization.XmlElementAttribute("TRANSACTIONID")]
        public string TransactionId { get; set; }

        [System.Xml.Serialization.XmlElementAttribute("YESORNO")]
        public string YesOrNo { get; set; }

        public ModelXpressLinkTransactionResponse()
        {
            // Pre-set the result value to a value
            // that would indicate an error to the client to ensure that
            // if the result tag is missing, then an error is delivered
            Result = 4;
        }
    }
}
