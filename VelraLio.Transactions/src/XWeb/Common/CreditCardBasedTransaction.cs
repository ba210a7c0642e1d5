/*
 * Adds credit-card fields to a card-based request. GetRequest starts from the base request, then
 * adds the presence flags, an ECI when the card is not present, an alias-creation flag, and
 * shipping, purchase-order, address, invoice and zip fields that are sent only when non-empty.
 * GetCardData picks one card source by priority: alias, then device-encrypted data, then
 * RSA-encrypted data. IsCardPresent and GetEci are virtual, so subclasses can override how
 * presence and ECI are decided.
 */
using VelraLio.Transactions.Helper;
using VelraLio.Transactions.XWeb.Common;
using Common.Utilities.CommonInterfaces;

namespace VelraLio.Transactions.XWeb.Common
{
    abstract class CreditCardBasedTransaction : CardBasedTransaction
    {
        /// <summary>
        /// Read only when no Alias is set and the transaction is not a return type; GetRequest
        /// combines it with the API version.
        /// </summary>
        public bool CreateAlias;
        public string Alias;
        public bool PurchaseCard;
        public bool Recurring;
        public string Address = "";
        public string InvoiceNumber = "";
        public string ZipCode = "";
        public string DestZipCode = "";
        public string ShippingDate = "";
        public string PoNumber = "";
        
        protected CreditCardBasedTransaction(IProcessor processor) : base(processor)
        {
        }

        internal override string GetRequest()
        {
            var requestString = base.GetRequest();
            // The customer-present and card-present flags are sent together and always carry the
            // same value. An ECI is looked at only when the card is not present.
            if(IsCardPresent())
            {
                requestString += TransactionHelper.GetParamValue(XWebRequestFields.CustomerPresent, TransactionUtility.BoolToXWebStr(true));
                requestString += TransactionHelper.GetParamValue(XWebRequestFields.CardPresent, TransactionUtility.BoolToXWebStr(true));
            }
            else
            {
                requestString += TransactionHelper.GetParamValue(XWebRequestFields.CustomerPresent, TransactionUtility.BoolToXWebStr(false));
                requestString += TransactionHelper.GetParamValue(XWebRequestFields.CardPresent, TransactionUtility.BoolToXWebStr(false));
                requestString += GetEci();
            }

            // Example: with no alias, not a return, API 2.0 or later and CreateAlias false, it
            // sends CreateAlias FALSE. With an older API version, or CreateAlias true, it sends
            // TRUE. With an alias set, or for a return, no CreateAlias field is sent.
            if(string.IsNullOrEmpty(Alias) && !IsReturnTypeTransaction)
            {
                if(APIVersion >= APIVersions.API_2_0 && !CreateAlias)
                    requestString += TransactionHelper.GetParamValue(XWebRequestFields.CreateAlias, TransactionUtility.BoolToXWebStr(false));
                else
                    requestString += TransactionHelper.GetParamValue(XWebRequestFields.CreateAlias, TransactionUtility.BoolToXWebStr(true));
            }

            // Shipping date and PO number go through their formatters. The other optional fields
            // are sent as given.
            if(!string.IsNullOrEmpty(ShippingDate))
                requestString += TransactionHelper.GetParamValue(XWebRequestFields.ShippingDate, TransactionFormat.FormatShippingDate(ShippingDate));

            if(!string.IsNullOrEmpty(PoNumber))
                requestString += TransactionHelper.GetParamValue(XWebRequestFields.PONumber, TransactionFormat.FormatPoNumber(PoNumber));

            if(!string.IsNullOrEmpty(DestZipCode))
                requestString += TransactionHelper.GetParamValue(XWebRequestFields.DestZipCode, DestZipCode);

            if(!string.IsNullOrEmpty(Address))
                requestString += TransactionHelper.GetParamValue(XWebRequestFields.Address, Address);

            if(!string.IsNullOrEmpty(InvoiceNumber))
                requestString += TransactionHelper.GetParamValue(XWebRequestFields.InvoiceNumber, InvoiceNumber);

            if(!string.IsNullOrEmpty(ZipCode))
                requestString += TransactionHelper.GetParamValue(XWebRequestFields.ZipCode, ZipCode);

            return requestString;
        }

        protected override string GetCardData()
        {
            // An alias wins even when encrypted data is also set. With no source set, the card
            // data is an empty string.
            if(!string.IsNullOrEmpty(Alias))
                return TransactionHelper.GetParamValue(XWebRequestFields.Alias, Alias);

            if(DeviceEncryptedData != "")
                return TransactionHelper.GetParamValue(XWebRequestFields.DeviceEncryptedData, DeviceEncryptedData);

            if(XWebRsaEncryptedData != "")
                return TransactionHelper.GetParamValue(XWebRequestFields.EncryptedData, XWebRsaEncryptedData);

            return "";
        }

        protected virtual string GetEci()
        {
            // The recurring case takes priority over the restaurant MOTO case. Outside these two
            // cases no ECI field is sent.
            if(Recurring)
                return TransactionHelper.GetParamValue(XWebRequestFields.ECI, XWebTypeStrings.GetXWebTypeString(XWebECI.Recurring));
            if(Industry == XWebIndustry.RESTAURANT && !PhysicalCardPresent)
                return TransactionHelper.GetParamValue(XWebRequestFields.ECI, XWebTypeStrings.GetXWebTypeString(XWebECI.MOTO));
            return "";
        }

        protected virtual bool IsCardPresent()
        {
            // Both the physical-card flag and the TransactionValidate check on industry, recurring
            // and alias must hold.
            return PhysicalCardPresent && TransactionValidate.IsCCPresent(Industry, Recurring, Alias);                
        }
    }
}
