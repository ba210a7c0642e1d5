/*
 * Holds one transaction detail record as a flat set of text properties that a report or bound view
 * can read and edit. Each property wraps a private string field. Its setter stores the value and
 * then calls Notify, which raises PropertyChanged with the property's name so a listener can
 * refresh that one value. No value is parsed, validated or cross-checked, so amounts, dates and
 * codes come back exactly as assigned. A property never set returns null. Properties can be filled
 * in any order, and each assignment fires its own notification.
 */
using System;
using System.ComponentModel;
using System.Resources;

namespace Common.Data.Models.Reports.Models
{
    /// <summary>
    /// Internal to its assembly. Because it implements INotifyPropertyChanged, a consumer that
    /// subscribes to PropertyChanged sees every assignment made through the public setters. A write
    /// made straight to a backing field inside the class would raise no event.
    /// </summary>
    internal class ModelConcordTransactionDetail : INotifyPropertyChanged
    {

        /// <summary>
        /// No backing field has an initializer, so each starts as null. A record that was only
        /// partly filled returns null, not an empty string, for fields never set, and report
        /// formatting must handle that.
        /// </summary>
        private string _storeId;
        private string _applicationId;
        private string _transactionId;
        private string _terminalId;
        private string _transactionType;
        private string _transactionStatus;
        /// <summary>
        /// Date and time are kept as two separate strings with no shared format rule. Nothing
        /// combines them, so a caller that needs a single moment must parse and join both itself.
        /// </summary>
        private string _transactionDate;
        private string _transactionTime;
        private string _referenceNumber;
        private string _cashierNumber;
        /// <summary>
        /// These money fields, like OriginalAmount below, are text rather than decimal. No rounding
        /// or arithmetic happens in this class, and summing them requires parsing first.
        /// </summary>
        private string _transactionAmount;
        private string _salesTaxAmount;
        private string _cashBackAmount;
        /// <summary>
        /// Currency is a separate string and is not attached to any amount field, so an amount
        /// carries no unit of its own.
        /// </summary>
        private string _currency;
        private string _accountNumber;
        /// <summary>
        /// Expiration month and year are stored as separate strings, so a two-digit year and a
        /// four-digit year are both accepted unchanged.
        /// </summary>
        private string _expirationMonth;
        private string _expirationYear;
        private string _ccType;
        private string _routingNumber;
        private string _checkNumber;
        /// <summary>
        /// Billing contact fields are each set independently, and none is copied into the matching
        /// shipping field. Identical billing and shipping data must therefore be assigned twice.
        /// </summary>
        private string _billingName;
        private string _billingAddress;
        private string _billingCity;
        private string _billingState;
        private string _billingPostalCode;
        private string _billingCountry;
        private string _billingPhone;
        private string _billingEmail;
        /// <summary>
        /// The shipping contact fields mirror the billing block one for one, plus _shippingNumber,
        /// which has no billing counterpart.
        /// </summary>
        private string _shippingName;
        private string _shippingAddress;
        private string _shippingCity;
        private string _shippingState;
        private string _shippingPostalCode;
        private string _shippingCountry;
        private string _shippingPhone;
        private string _shippingEmail;
        private string _shippingNumber;
        /// <summary>
        /// The client address is plain text with no format check, so any string is stored as given.
        /// </summary>
        private string _clientIpAddress;
        /// <summary>
        /// These two fields are independent of _transactionId and _transactionAmount. Setting one
        /// pair never touches the other, and no link between them is enforced here.
        /// </summary>
        private string _originalTransactionId;
        private string _originalAmount;
        private string _settlementDate;
        private string _avsResponseCode;
        private string _cvResponseCode;



        #region Events
        /// <summary>
        /// Stays null until the first handler subscribes. Notify checks for that before invoking,
        /// so setters still work on an instance nobody listens to.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Every property follows the same pattern: the field is written first and Notify is called
        /// second. A handler that reads the property back inside the event therefore already sees
        /// the new value. There is no equality check, so assigning the same value again still
        /// raises the event.
        /// </summary>
        public string StoreId
        {
            get { return _storeId; }
            set
            {
                _storeId = value;
                Notify("StoreId");
            }
        }

        public string ApplicationId
        {
            get { return _applicationId; }
            set
            {
                _applicationId = value;
                Notify("ApplicationId");
            }
        }

        public string TransactionId
        {
            get { return _transactionId; }
            set
            {
                _transactionId = value;
                Notify("TransactionId");
            }
        }

        public string TerminalId
        {
            get { return _terminalId; }
            set
            {
                _terminalId = value;
                Notify("TerminalId");
            }
        }

        public string TransactionType
        {
            get { return _transactionType; }
            set
            {
                _transactionType = value;
                Notify("TransactionType");
            }
        }

        public string TransactionStatus
        {
            get { return _transactionStatus; }
            set
            {
                _transactionStatus = value;
                Notify("TransactionStatus");
            }
        }

        public string TransactionDate
        {
            get { return _transactionDate; }
            set
            {
                _transactionDate = value;
                Notify("TransactionDate");
            }
        }

        public string TransactionTime
        {
            get { return _transactionTime; }
            set
            {
                _transactionTime = value;
                Notify("TransactionTime");
            }
        }

        public string ReferenceNumber
        {
            get { return _referenceNumber; }
            set
            {
                _referenceNumber = value;
                Notify("ReferenceNumber");
            }
        }

        public string CashierNumber
        {
            get { return _cashierNumber; }
            set
            {
                _cashierNumber = value;
                Notify("CashierNumber");
            }
        }

        /// <summary>
        /// For example, assigning "12.5" and later reading TransactionAmount returns "12.5", not
        /// "12.50". Any display formatting happens outside this class.
        /// </summary>
        public string TransactionAmount
        {
            get { return _transactionAmount; }
            set
            {
                _transactionAmount = value;
                Notify("TransactionAmount");
            }
        }

        public string SalesTaxAmount
        {
            get { return _salesTaxAmount; }
            set
            {
                _salesTaxAmount = value;
                Notify("SalesTaxAmount");
            }
        }

        public string CashBackAmount
        {
            get { return _cashBackAmount; }
            set
            {
                _cashBackAmount = value;
                Notify("CashBackAmount");
            }
        }

        public string Currency
        {
            get { return _currency; }
            set
            {
                _currency = value;
                Notify("Currency");
            }
        }

        public string AccountNumber
        {
            get { return _accountNumber; }
            set
            {
                _accountNumber = value;
                Notify("AccountNumber");
            }
        }

        public string ExpirationMonth
        {
            get { return _expirationMonth; }
            set
            {
                _expirationMonth = value;
                Notify("ExpirationMonth");
            }
        }

        public string ExpirationYear
        {
            get { return _expirationYear; }
            set
            {
                _expirationYear = value;
                Notify("ExpirationYear");
            }
        }

        public string CcType
        {
            get { return _ccType; }
            set
            {
                _ccType = value;
                Notify("CcType");
            }
        }

        public string RoutingNumber
        {
            get { return _routingNumber; }
            set
            {
                _routingNumber = value;
                Notify("RoutingNumber");
            }
        }

        public string CheckNumber
        {
            get { return _checkNumber; }
            set
            {
                _checkNumber = value;
                Notify("CheckNumber");
            }
        }

        public string BillingName
        {
            get { return _billingName; }
            set
            {
                _billingName = value;
                Notify("BillingName");
            }
        }

        public string BillingAddress
        {
            get { return _billingAddress; }
            set
            {
                _billingAddress = value;
                Notify("BillingAddress");
            }
        }

        public string BillingCity
        {
            get { return _billingCity; }
            set
            {
                _billingCity = value;
                Notify("BillingCity");
            }
        }

        public string BillingState
        {
            get { return _billingState; }
            set
            {
                _billingState = value;
                Notify("BillingState");
            }
        }

        /// <summary>
        /// Postal codes are text, so leading zeros such as those in "01234" survive, which a
        /// numeric type would drop.
        /// </summary>
        public string BillingPostalCode
        {
            get { return _billingPostalCode; }
            set
            {
                _billingPostalCode = value;
                Notify("BillingPostalCode");
            }
        }

        public string BillingCountry
        {
            get { return _billingCountry; }
            set
            {
                _billingCountry = value;
                Notify("BillingCountry");
            }
        }

        public string BillingPhone
        {
            get { return _billingPhone; }
            set
            {
                _billingPhone = value;
                Notify("BillingPhone");
            }
        }

        public string BillingEmail
        {
            get { return _billingEmail; }
            set
            {
                _billingEmail = value;
                Notify("BillingEmail");
            }
        }

        public string ShippingName
        {
            get { return _shippingName; }
            set
            {
                _shippingName = value;
                Notify("ShippingName");
            }
        }

        public string ShippingAddress
        {
            get { return _shippingAddress; }
            set
            {
                _shippingAddress = value;
                Notify("ShippingAddress");
            }
        }

        public string ShippingCity
        {
            get { return _shippingCity; }
            set
            {
                _shippingCity = value;
                Notify("ShippingCity");
            }
        }

        public string ShippingState
        {
            get { return _shippingState; }
            set
            {
                _shippingState = value;
                Notify("ShippingState");
            }
        }

        public string ShippingPostalCode
        {
            get { return _shippingPostalCode; }
            set
            {
                _shippingPostalCode = value;
                Notify("ShippingPostalCode");
            }
        }

        public string ShippingCountry
        {
            get { return _shippingCountry; }
            set
            {
                _shippingCountry = value;
                Notify("ShippingCountry");
            }
        }

        public string ShippingPhone
        {
            get { return _shippingPhone; }
            set
            {
                _shippingPhone = value;
                Notify("ShippingPhone");
            }
        }

        public string ShippingEmail
        {
            get { return _shippingEmail; }
            set
            {
                _shippingEmail = value;
                Notify("ShippingEmail");
            }
        }

        public string ShippingNumber
        {
            get { return _shippingNumber; }
            set
            {
                _shippingNumber = value;
                Notify("ShippingNumber");
            }
        }

        public string ClientIpAddress
        {
            get { return _clientIpAddress; }
            set
            {
                _clientIpAddress = value;
                Notify("ClientIpAddress");
            }
        }

        public string OriginalTransactionId
        {
            get { return _originalTransactionId; }
            set
            {
                _originalTransactionId = value;
                // The string passed to Notify must spell the property name exactly. A listener
                // waiting for "OriginalTransactionId" would not see a misspelled literal, and
                // renaming the property without updating the string silently stops its updates.
                Notify("OriginalTransactionId");
            }
        }

        public string OriginalAmount
        {
            get { return _originalAmount; }
            set
            {
                _originalAmount = value;
                Notify("OriginalAmount");
            }
        }

        /// <summary>
        /// SettlementDate is independent of TransactionDate. The class neither requires it to be
        /// set nor checks how it relates to the transaction date.
        /// </summary>
        public string SettlementDate
        {
            get { return _settlementDate; }
            set
            {
                _settlementDate = value;
                Notify("SettlementDate");
            }
        }

        public string AvsResponseCode
        {
            get { return _avsResponseCode; }
            set
            {
                _avsResponseCode = value;
                Notify("AvsResponseCode");
            }
        }

        public string CvResponseCode
        {
            get { return _cvResponseCode; }
            set
            {
                _cvResponseCode = value;
                Notify("CvResponseCode");
            }
        }

        #endregion

        /// <summary>
        /// Protected rather than private, so a derived class can raise PropertyChanged for its own
        /// properties through the same helper. The name passed in is not checked against any
        /// property; the event is raised with whatever string is given.
        /// </summary>
        protected void Notify(string propName)
        {
            // With no subscribers the delegate field is null and the call is skipped, so no event
            // arguments are allocated.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
            }

        }

    }
}
