/*
 * Builds the request string for EBT card transactions by appending a full header and then amount,
 * invoice, duplicate mode, card data, receipt, device and contactless fields in a fixed order. The
 * values come from inherited members. TransactionBase.Process validates the request, calls
 * GetRequest and sends the resulting string to the host.
 */
namespace GalviTra.XWeb.Common
{
    using System.Text;
    using GalviTra.Helper;

    /// <summary>
    /// Abstract Class for making debit or credit card-based transactions.
    /// </summary>
    public abstract class EbtCardBasedTransaction : CardBasedTransaction
    {
        /// <summary>
        /// EBT type.
        /// </summary>
        public XWebEbtType EbtType;

        /// <summary>
        /// Initializes a new instance of the <see cref="EbtCardBasedTransaction"/> class.
        /// </summary>
        protected EbtCardBasedTransaction()
        {
        }

        /// <summary>
        /// Returns the XML-based transaction request to be sent to the host.
        /// </summary>
        /// <returns>XML-based transaction request.</returns>
        internal override string GetRequest()
        {
            var request = new StringBuilder();
            // A full header adds industry, PIN and track capabilities, POS type, country and
            // currency. When TrackCapabilities is CHIP and the country is the US or Canada,
            // SpecVersion is XWeb3.6, so CertificationID is included as well.
            request.Append(GetHeader(XWebHeaderType.Full));
            request.Append(TransactionHelper.GetParamValue(XWebRequestFields.Amount, Amount));
            request.Append(TransactionHelper.GetParamValue(XWebRequestFields.InvoiceNumber, InvoiceNumber));
            // DuplicateMode is passed through XWebTypeStrings, so its host string is sent rather
            // than the enum value itself.
            request.Append(TransactionHelper.GetParamValue(XWebRequestFields.DuplicateMode, XWebTypeStrings.GetXWebTypeString(DuplicateMode)));
            request.Append(GetCardData());
            request.Append(TransactionHelper.GetParamValue(XWebRequestFields.ReceiptClerk, ReceiptClerk));
            request.Append(TransactionHelper.GetParamValue(XWebRequestFields.ReceiptHeader, ReceiptHeader));
            request.Append(TransactionHelper.GetParamValue(XWebRequestFields.ReceiptMerchantName, ReceiptMerchantName));
            request.Append(TransactionHelper.GetParamValue(XWebRequestFields.ReceiptAddress, ReceiptAddress));
            request.Append(TransactionHelper.GetParamValue(XWebRequestFields.ReceiptPhone, ReceiptPhone));
            request.Append(TransactionHelper.GetParamValue(XWebRequestFields.ReceiptLineItems, ReceiptLineItems));
            request.Append(TransactionHelper.GetParamValue(XWebRequestFields.ReceiptFooter, ReceiptFooter));
            request.Append(TransactionHelper.GetParamValue(XWebRequestFields.ReceiptPolicy, ReceiptPolicy));
            request.Append(TransactionHelper.GetParamValue(XWebRequestFields.ReceiptCardholderName, ReceiptCardholderName));
            // The format is upper-cased, and an empty value becomes TEXT, because SpecVersion here
            // is XWeb3.5 or XWeb3.6, which is at least 3.4. For example, "xml" is sent as "XML".
            request.Append(TransactionHelper.GetParamValue(XWebRequestFields.ReceiptFormat, GetReceiptFormatForSpec(ReceiptFormat.ToString(), SpecVersion)));
            request.Append(TransactionHelper.GetParamValue(XWebRequestFields.DeviceID, DeviceId));
            request.Append(TransactionHelper.GetParamValue(XWebRequestFields.Contactless, ContactlessType));
            request.Append(TransactionHelper.GetParamValue(XWebRequestFields.ContactlessCapabilities, ContactlessCapabilities));
            return request.ToString();
        }
    }
}
