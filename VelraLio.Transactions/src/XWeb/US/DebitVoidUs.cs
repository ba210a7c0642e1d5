/*
 * Builds a US debit void without reusing the DebitVoid request. It sends the full header,
 * transaction ID, invoice number, device, user-defined, signature and receipt fields, and the
 * reason code. Validation, after the DebitVoid checks, requires a known reason code and a
 * non-blank transaction ID.
 */
namespace VelraLio.Transactions.XWeb.US
{
    using System.Text;
    using VelraLio.Transactions.Helper;
    using VelraLio.Transactions.XWeb.Common;
    using global::Common.Utilities.CommonInterfaces;

    internal class DebitVoidUs : DebitVoid, IUsDebitTransaction
    {
        public UsDebitElements UsDebitData { get; set; }

        public DebitVoidUs(IProcessor processor) : base(processor)
        {
            TranType = XWebTranType.DebitVoidTransaction;
            Country = Countries.Us;
            Currency = Currencies.USD;
        }

        internal override string GetRequest()
        {
            var request = new StringBuilder();
            // base.GetRequest is not called, so only the fields listed in this method are sent for
            // a US debit void or reversal.
            request.Append(GetHeader(XWebHeaderType.Full));
            request.Append(TransactionHelper.GetParamValue(XWebRequestFields.TransactionID, TransactionId));
            request.Append(TransactionHelper.GetParamValue(XWebRequestFields.InvoiceNumber, InvoiceNumber));
            // ReceiptFormat is sent only when the current SpecVersion supports that field, and
            // then as its upper-case name.
            if (XWebRequestFeildIsSupported(XWebRequestFields.ReceiptFormat, SpecVersion))
            {
                request.Append(TransactionHelper.GetParamValue(XWebRequestFields.ReceiptFormat, ReceiptFormat.ToString().ToUpper()));
            }
            request.Append(TransactionHelper.GetParamValue(XWebRequestFields.DeviceID, DeviceId));
            request.Append(TransactionHelper.GetParamValue(XWebRequestFields.UserDefined1, UserDefined1));
            request.Append(TransactionHelper.GetParamValue(XWebRequestFields.UserDefined2, UserDefined2));
            request.Append(TransactionHelper.GetParamValue(XWebRequestFields.UserDefined3, UserDefined3));
            // The signature image field is passed on even when empty; only the format field below
            // depends on it.
            request.Append(TransactionHelper.GetParamValue(XWebRequestFields.SignatureImage, SignatureImage));
            // The format field goes with the image only when an image is present, and its value is
            // always PNG.
            if (!string.IsNullOrEmpty(SignatureImage))
            {
                request.Append(TransactionHelper.GetParamValue(XWebRequestFields.SignatureFormat, "PNG"));
            }
            request.Append(TransactionHelper.GetParamValue(XWebRequestFields.ReceiptSignatureLine, ReceiptSignatureLine));
            request.Append(TransactionHelper.GetParamValue(XWebRequestFields.ReceiptCopyLabel, ReceiptCopyLabel));
            request.Append(TransactionHelper.GetParamValue(XWebRequestFields.ReceiptDuplicate, ReceiptDuplicate));
            // The reason code is sent in its XWebTypeStrings form. Unknown never reaches the
            // processor, because ValidateRequest rejects it.
            request.Append(TransactionHelper.GetParamValue(XWebRequestFields.ReasonCode, XWebTypeStrings.GetXWebTypeString(ReasonCode)));
            return request.ToString();
        }

        internal override bool ValidateRequest(out string errorMsg)
        {
            if (!base.ValidateRequest(out errorMsg))
            {
                return false;
            }

            // Checked after the DebitVoid rules, so a base failure is reported before a reason
            // code or transaction ID problem.
            if (ReasonCode == XWebVoidReasonCode.Unknown)
            {
                errorMsg = "Invalid ReasonCode";
                return false;
            }
            if (string.IsNullOrWhiteSpace(TransactionId))
            {
                errorMsg = "Invalid TransactionID";
                return false;
            }

            return true;
        }
    }
}
