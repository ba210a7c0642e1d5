/*
 * Builds the shared request body for card transactions in a fixed order: amount, invoice,
 * duplicate mode, card data, receipt fields from TransactionWithReciept, then device, contactless,
 * order ID and EMV fields. Subclasses override the virtual hooks GetCardData,
 * GetContactlessMsdAidName and GetFallback to change single fields without rebuilding the list.
 * GetRequest also writes EMVTransaction as a side effect, so after a call the field holds the
 * value that was sent. Validation adds a required amount on top of the base checks, except for
 * debit voids.
 */
#region

using System.Text;
using Common.Utilities.CommonInterfaces;
using VelraLio.Transactions.Helper;

#endregion

namespace VelraLio.Transactions.XWeb.Common
{
    internal abstract class CardBasedTransaction : TransactionWithReciept
    {
        public string DeviceId;
        public bool EmvFallback;
        public bool EMVTransaction;
        public string ContactlessCapabilities;
        public string FormFactorIndicator;

        /// <summary>
        /// Kept as text: ValidateRequest checks it, and GetRequest sends it as given without
        /// reformatting.
        /// </summary>
        public string Amount = "";
        public string InvoiceNumber = "";
        public XWebDuplicateMode DuplicateMode = XWebDuplicateMode.CHECKING_OFF;
        public string DeviceEncryptedData = "";
        public string XWebRsaEncryptedData = "";
        public string CardAid = "";
        public XWebReceiptFormat ReceiptFormat = XWebReceiptFormat.TEXT_AND_XML;
        public bool PhysicalCardPresent = true;
        public string ContactlessType = "";
        public XWebEnablePartialApprovals PartialApprovals = XWebEnablePartialApprovals.Disable;

        protected CardBasedTransaction(IProcessor processor) : base(processor)
        {
        }

        internal override string GetRequest()
        {
            var request = new StringBuilder();
            request.Append(GetHeader(XWebHeaderType.Full));
            request.Append(TransactionHelper.GetParamValue(XWebRequestFields.Amount, Amount));
            request.Append(TransactionHelper.GetParamValue(XWebRequestFields.InvoiceNumber, InvoiceNumber));
            request.Append(TransactionHelper.GetParamValue(XWebRequestFields.DuplicateMode,
                XWebTypeStrings.GetXWebTypeString(DuplicateMode)));
            request.Append(GetCardData());
            request.Append(GetContactlessMsdAidName());
            // The receipt clerk, header, footer and related fields built by TransactionWithReciept
            // are inserted at this point in the body.
            request.Append(base.GetRequest());
            request.Append(TransactionHelper.GetParamValue(XWebRequestFields.ReceiptFormat,
                GetReceiptFormatForSpec(ReceiptFormat.ToString(), SpecVersion)));
            request.Append(TransactionHelper.GetParamValue(XWebRequestFields.DeviceID, DeviceId));
            request.Append(TransactionHelper.GetParamValue(XWebRequestFields.Contactless, ContactlessType));
            request.Append(TransactionHelper.GetParamValue(XWebRequestFields.ContactlessCapabilities,
                ContactlessCapabilities));
            request.Append(TransactionHelper.GetParamValue(XWebRequestFields.OrderID, OrderID));
            // The partial-approval field is sent only when enabled. When disabled it is left out
            // instead of being sent as a disabled value.
            if (PartialApprovals == XWebEnablePartialApprovals.Enable)
                request.Append(TransactionHelper.GetParamValue(XWebRequestFields.EnablePartialApprovals,
                    XWebTypeStrings.GetXWebTypeString(XWebEnablePartialApprovals.Enable)));

            // Types implementing IEmvTransaction force the flag on, and otherwise EmvFallback
            // forces it off. If neither applies, the value set by the caller is kept.
            if (this is IEmvTransaction)
                EMVTransaction = true;
            else if (EmvFallback)
                EMVTransaction = false;
            request.Append(TransactionHelper.GetParamValue(XWebRequestFields.EMV,
                TransactionUtility.BoolToXWebStr(EMVTransaction)));
            request.Append(GetFallback());

            request.Append(TransactionHelper.GetParamValue(XWebRequestFields.EMVFormFactorIndicator, FormFactorIndicator));

            return request.ToString();
        }


        /// <summary>
        /// Adds EMVFallback only when TrackCapabilities is CHIP. For any other capability the field
        /// is omitted entirely.
        /// </summary>
        protected virtual string GetFallback()
        {
            if (TrackCapabilities == XWebTrackCapabilities.CHIP)
                return TransactionHelper.GetParamValue(XWebRequestFields.EMVFallback,
                    TransactionUtility.BoolToXWebStr(EmvFallback));
            return "";
        }


        /// <summary>
        /// Device-encrypted data wins over RSA-encrypted data when both are set. With both empty,
        /// no card field is emitted.
        /// </summary>
        protected virtual string GetCardData()
        {
            if (DeviceEncryptedData != "")
                return TransactionHelper.GetParamValue(XWebRequestFields.DeviceEncryptedData, DeviceEncryptedData);
            if (XWebRsaEncryptedData != "")
                return TransactionHelper.GetParamValue(XWebRequestFields.EncryptedData, XWebRsaEncryptedData);
            return "";
        }

        protected virtual string GetContactlessMsdAidName()
        {
            return TransactionHelper.GetParamValue(XWebRequestFields.EMVDedicatedFileName, CardAid);
        }


        /// <summary>
        /// Runs the base checks first. A DebitVoidTransaction then succeeds without an amount, and
        /// every other type needs IsValidAmount to accept Amount or fails with Invalid Amount.
        /// </summary>
        internal override bool ValidateRequest(out string errorMsg)
        {
            if (!base.ValidateRequest(out errorMsg)) return false;
            if (TranType == XWebTranType.DebitVoidTransaction) return true; // amount is not required for void txn
            if (!TransactionValidate.IsValidAmount(Amount, false))
            {
                errorMsg = "Invalid Amount";
                return false;
            }

            return true;
        }
    }
}
