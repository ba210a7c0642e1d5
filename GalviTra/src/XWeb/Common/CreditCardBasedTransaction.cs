/*
 * Builds the shared credit-card request body that the sale, return and capture classes extend.
 * GetRequest starts from the base card request and then adds the presence flags, an ECI code, an
 * alias-creation request and the optional order fields. IsCardPresent and GetEci are virtual hooks
 * that decide the presence branch, and GetCardData picks one card source by a fixed precedence.
 * Subclasses call base.GetRequest first and append after it, so these parameters always come
 * before their own.
 */
using GalviTra.Helper;

namespace GalviTra.XWeb.Common
{
    public abstract class CreditCardBasedTransaction : CardBasedTransaction
    {
        public string Address = string.Empty;
        /// <summary>
        /// When set, this alias is sent as the card data, and the CreateAlias request is no longer
        /// added.
        /// </summary>
        public string Alias;
        public string DestZipCode = string.Empty;
        public string InvoiceNumber = string.Empty;
        public bool PurchaseCard;
        public string PoNumber = string.Empty;
        public bool Recurring;
        public string ShippingDate = string.Empty;
        public string ZipCode = string.Empty;

        protected CreditCardBasedTransaction()
        {
        }

        internal override string GetRequest()
        {
            var request = base.GetRequest();

            // Customer presence and card presence are always sent as a matching pair. ECI is only
            // considered on the not-present path, so it never goes with a present card.
            if (IsCardPresent())
            {
                request += TransactionHelper.GetParamValue(XWebRequestFields.CustomerPresent, TransactionUtility.BoolToXWebStr(true));
                request += TransactionHelper.GetParamValue(XWebRequestFields.CardPresent, TransactionUtility.BoolToXWebStr(true));
            }
            else
            {
                request += TransactionHelper.GetParamValue(XWebRequestFields.CustomerPresent, TransactionUtility.BoolToXWebStr(false));
                request += TransactionHelper.GetParamValue(XWebRequestFields.CardPresent, TransactionUtility.BoolToXWebStr(false));
                request += GetEci();
            }

            // An empty or null Alias asks for one to be created. Once Alias is set, it travels as
            // card data instead (see GetCardData).
            if (string.IsNullOrEmpty(Alias))
            {
                request += TransactionHelper.GetParamValue(XWebRequestFields.CreateAlias, TransactionUtility.BoolToXWebStr(true));
            }
            // Each optional field below is appended only when it is non-empty. ShippingDate and
            // PoNumber are reformatted first, and the others are sent as given.
            if (!string.IsNullOrEmpty(ShippingDate))
            {
                request += TransactionHelper.GetParamValue(XWebRequestFields.ShippingDate, TransactionFormat.FormatShippingDate(ShippingDate));
            }

            if (!string.IsNullOrEmpty(PoNumber))
            {
                request += TransactionHelper.GetParamValue(XWebRequestFields.PONumber, TransactionFormat.FormatPoNumber(PoNumber));
            }
            if (!string.IsNullOrEmpty(DestZipCode))
            {
                request += TransactionHelper.GetParamValue(XWebRequestFields.DestZipCode, DestZipCode);
            }
            if (!string.IsNullOrEmpty(Address))
            {
                request += TransactionHelper.GetParamValue(XWebRequestFields.Address, Address);
            }
            if (!string.IsNullOrEmpty(InvoiceNumber))
            {
                request += TransactionHelper.GetParamValue(XWebRequestFields.InvoiceNumber, InvoiceNumber);
            }
            if (!string.IsNullOrEmpty(ZipCode))
            {
                request += TransactionHelper.GetParamValue(XWebRequestFields.ZipCode, ZipCode);
            }
            return request;
        }

        /// <summary>
        /// The precedence is Alias first, then DeviceEncryptedData, then XWebRsaEncryptedData, and
        /// only the first match is returned. With Alias "A1" and device data both set, only Alias
        /// is sent. The two encrypted fields are compared against the empty string rather than
        /// checked for null. The result is empty when none applies.
        /// </summary>
        protected override string GetCardData()
        {
            if (!string.IsNullOrEmpty(Alias))
            {
                return TransactionHelper.GetParamValue(XWebRequestFields.Alias, Alias);
            }

            if (DeviceEncryptedData != string.Empty)
            {
                return TransactionHelper.GetParamValue(XWebRequestFields.DeviceEncryptedData, DeviceEncryptedData);
            }

            if (XWebRsaEncryptedData != string.Empty)
            {
                return TransactionHelper.GetParamValue(XWebRequestFields.EncryptedData, XWebRsaEncryptedData);
            }

            return string.Empty;
        }

        /// <summary>
        /// Yields the recurring ECI parameter only when Recurring is set, and nothing otherwise.
        /// Subclasses may override it.
        /// </summary>
        protected virtual string GetEci()
        {
            if (Recurring)
            {
                return TransactionHelper.GetParamValue(XWebRequestFields.ECI, XWebTypeStrings.GetXWebTypeString(XWebECI.Recurring));
            }
            return string.Empty;
        }

        /// <summary>
        /// The card counts as present only when PhysicalCardPresent is true and
        /// TransactionValidate.IsCCPresent agrees for the current Industry, Recurring flag and
        /// Alias.
        /// </summary>
        protected virtual bool IsCardPresent()
        {
            return PhysicalCardPresent && TransactionValidate.IsCCPresent(Industry, Recurring, Alias);
        }
    }
}
