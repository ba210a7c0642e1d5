namespace VelraLio.Transactions.Helper
{
    /// <summary>
    /// Countries supported by the gateway.
    /// </summary>
    public enum Countries
    {
        /// <summary>
        /// Members carry no explicit values, so Us is 0 and default(Countries), and Canada is 1.
        /// </summary>
        Us,
        Canada,
    }

    /// <summary>
    /// Currencies supported by the gateway.
    /// </summary>
    public enum Currencies
    {
        /// <summary>
        /// USD is 0 and the default, and CAD is 1. The Canadian reversal sets CAD itself.
        /// </summary>
        USD,
        CAD,
    }

    /// <summary>
    /// The kind of receipt requested.
    /// </summary>
    public enum ReceiptType
    {
        /// <summary>
        /// Customer is 0, so an unset ReceiptType means a customer receipt.
        /// </summary>
        Customer,
        Merchant,
        Standard,
    }

    /// <summary>
    /// The type of batch transaction.
    /// </summary>
    public enum XWebBatchTransactionType
    {
        /// <summary>
        /// SETTLEMENT is 0 and the default value.
        /// </summary>
        SETTLEMENT,
        INQUIRY,
    }

    /// <summary>
    /// Whether the card is present.
    /// </summary>
    public enum XWebCardPresent
    {
        /// <summary>
        /// CardPresent is 0, so an unset value states that the card is present.
        /// </summary>
        CardPresent,
        CardNotPresent,
    }

    /// <summary>
    /// The contactless form of the payment.
    /// </summary>
    public enum XWebContactlessType
    {
        /// <summary>
        /// FALSE is 0 and the default. TRUE is 1, and the form types CARD, KEY_FOB and PHONE follow
        /// as 2 to 4.
        /// </summary>
        FALSE,
        TRUE,
        CARD,
        KEY_FOB,
        PHONE,
    }

    /// <summary>
    /// Whether an alias is to be created.
    /// </summary>
    public enum XWebCreateAlias
    {
        /// <summary>
        /// CreateAlias is 0, so an unset value asks for an alias to be created.
        /// </summary>
        CreateAlias,
        DoNotCreateAlias,
    }

    /// <summary>
    /// Whether the customer is present.
    /// </summary>
    public enum XWebCustomerPresent
    {
        /// <summary>
        /// CustomerPresent is 0 and the default value.
        /// </summary>
        CustomerPresent,
        CustomerNotPresent,
    }

    /// <summary>
    /// The account type of a debit card.
    /// </summary>
    public enum XWebDebitAccountType
    {
        /// <summary>
        /// Default is the member with value 2. default(XWebDebitAccountType) is Checking, not
        /// Default.
        /// </summary>
        Checking,
        Savings,
        Default,
        /// <summary>
        /// Canadian Visa Debit account types, sent by name like the others.
        /// </summary>
        Visa_Checking,
        Visa_Savings,
        Non_Visa,
    }

    /// <summary>
    /// Duplicate checking mode.
    /// </summary>
    public enum XWebDuplicateMode
    {
        /// <summary>
        /// CHECKING_ON is 0 and the default value.
        /// </summary>
        CHECKING_ON,
        CHECKING_OFF,
    }

    /// <summary>
    /// Electronic commerce indicator.
    /// </summary>
    public enum XWebECI
    {
        /// <summary>
        /// None is 5. The default value is MOTO.
        /// </summary>
        MOTO,
        Recurring,
        Installment,
        EncryptedMethod,
        NoSecureMethod,
        None,
    }

    /// <summary>
    /// The type of EBT benefit.
    /// </summary>
    public enum XWebEbtType
    {
        FoodStamp,
        CashBenefit,
        Unknown,
    }

    /// <summary>
    /// Whether partial approvals are enabled.
    /// </summary>
    public enum XWebEnablePartialApprovals
    {
        /// <summary>
        /// Enable is 0, so partial approvals are enabled unless set otherwise.
        /// </summary>
        Enable,
        Disable,
    }

    /// <summary>
    /// The gateway function to perform.
    /// </summary>
    public enum XWebFunctionType
    {
        /// <summary>
        /// Unknown is last, with value 11. default(XWebFunctionType) is EmailUserId.
        /// </summary>
        EmailUserId,
        GetReceipt,
        GetReceiptIds,
        GetSecurityQuestions,
        OfflineProcessingAgreement,
        QueryUser,
        ResetPassword,
        SetCompanyNickname,
        SetTerminalNickname,
        UpdateUserCredentials,
        GetCertificationID,
        Unknown,
    }

    /// <summary>
    /// The kind of request header.
    /// </summary>
    public enum XWebHeaderType
    {
        /// <summary>
        /// Both reversal classes shown request the Full header.
        /// </summary>
        Full,
        Limited,
        Function,
    }

    /// <summary>
    /// The industry of the merchant.
    /// </summary>
    public enum XWebIndustry
    {
        /// <summary>
        /// UNDEFINED is 5. The default value is RETAIL.
        /// </summary>
        RETAIL,
        RESTAURANT,
        ECOMMERCE,
        MOTO,
        PETROLEUM,
        UNDEFINED,
    }

    /// <summary>
    /// The language of the transaction.
    /// </summary>
    public enum XWebLanguage
    {
        /// <summary>
        /// English is 0 and the default value.
        /// </summary>
        English,
        French,
    }

    /// <summary>
    /// The format of the receipt.
    /// </summary>
    public enum XWebReceiptFormat
    {
        /// <summary>
        /// Text is 0 and the default value.
        /// </summary>
        Text,
        TEXT_AND_XML,
    }

    /// <summary>
    /// Fields that may be sent in a request.
    /// </summary>
    public enum XWebRequestFields
    {
        /// <summary>
        /// Values follow declaration order. A member added in the middle renumbers every later one,
        /// so append new fields at the end if values are stored or compared as numbers. Names keep
        /// their exact spelling, underscores included, because Enum.ToString and Enum.Parse depend
        /// on it.
        /// </summary>
        AcctNum,
        AdditionalCardData,
        Address,
        AgreementAccepted,
        Alias,
        Amount,
        AuthApprovalCode,
        AuthKey,
        BankAccountType,
        BatchTransactionType,
        BillingAddress1,
        BillingAddress2,
        BillingCity,
        BillingCountry,
        BillingPostalCode,
        BillingState,
        CAKeyVersion,
        CardCode,
        CardPresent,
        CashBackAmount,
        CertificationID,
        CountryCode,
        CreateAlias,
        Contactless,
        ContactlessCapabilities,
        CurrencyCode,
        CustomerComments,
        CustomerEmailAddress,
        CustomerName,
        CustomerPhoneNumber,
        CustomerPresent,
        DestZipCode,
        DeviceEncryptedData,
        DeviceID,
        DriverID,
        DuplicateMode,
        EBTType,
        ECI,
        EmployeeName,
        EmployeeTitle,
        EMV,
        EMVApplicationCryptogram,
        EMVApplicationInterchangeProfile,
        EMVApplicationLabel,
        EMVApplicationPreferredName,
        EMVTransactionStatusInformation,
        EMVApplicationTransactionCounter,
        EMVApplicationVersionNumber,
        EMVCardholderVerificationMethodResults,
        EMVCardSequenceNumber,
        EMVCryptogramCurrencyCode,
        EMVCryptogramInformationData,
        EMVCustomerExclusiveData,
        EMVDedicatedFileName,
        EMVFallback,
        EMVFormFactorIndicator,
        EMVIssuerApplicationData,
        EMVIssuerScriptResults,
        EMVResponseCode,
        EMVTerminalCapabilityProfile,
        EMVTerminalCountryCode,
        EMVTerminalType,
        EMVTerminalVerificationResults,
        EMVTransactionDate,
        EMVTransactionPINData,
        EMVTransactionSequenceCounter,
        EMVTransactionType,
        EMVUnpredictableNumber,
        EnablePartialApprovals,
        EncryptedData,
        ExpDate,
        FleetUserID,
        GratuityAmount,
        IIASAuthorizedAmount,
        IIASRxAmount,
        IIASTransaction,
        Industry,
        InstallmentIndex,
        InstallmentTotal,
        InvoiceNumber,
        Language,
        MessageAuthenticationCode,
        Odometer,
        OfflineDateTime,
        OfflineStatus,
        OfflineStatusDetail,
        OfflineSupport,
        OfflinePinValidated,
        OriginalPurchaseDate,
        OriginalPurchaseTime,
        OTK,
        MerchantEmailAddress,
        Password,
        PinCapabilities,
        PinDataBlock,
        PONumber,
        POSSequenceNumber,
        POSType,
        ProductCode1,
        ProductCode2,
        Quantity1,
        Quantity2,
        ReasonCode,
        ReceiptAddress,
        ReceiptClerk,
        ReceiptCopyLabel,
        ReceiptDuplicate,
        ReceiptFooter,
        ReceiptFormat,
        ReceiptHeader,
        ReceiptLineItems,
        ReceiptMerchantName,
        ReceiptPhone,
        ReceiptPolicy,
        ReceiptSignatureLine,
        ReceiptCardholderName,
        RecurringPaymentDate,
        RecurringPaymentNumber,
        RecurringPlanID,
        ShippingAddress1,
        ShippingAddress2,
        ShippingCity,
        ShippingCountry,
        ShippingDate,
        ShippingPostalCode,
        ShippingState,
        SignatureFormat,
        SignatureImage,
        SoftDescriptor,
        SpecVersion,
        Client_SuppressUi,
        TaxAmount,
        TerminalID,
        Track,
        TrackCapabilities,
        TrackingID,
        TransactionID,
        TransactionType,
        TriggerDatabaseFailureBeforeUpdate,
        TriggerHostRequestFailures,
        TriggerHostResponseFailures,
        ReturnProcessorTransaction,
        UnitPrice1,
        UnitPrice2,
        UpdateAlias,
        UserDefined1,
        UserDefined2,
        UserDefined3,
        UserID,
        ValidateCardBrand,
        ValidateCardType,
        VehicleID,
        VoucherSerialNumber,
        WEXData,
        WEXDepartment,
        WEXJobNumber,
        WEXLicenseNumber,
        WEXPurchaseDeviceNumber,
        XWebID,
        ZipCode,
        ApplicationName,
        ApplicationPassword,
        ApplicationVersion,
        CompanyNickname,
        EmailAddress,
        Function,
        NewPassword,
        NewSecurityAnswer,
        NewSecurityQuestionID,
        ReceiptID,
        ReturnAuthKeys,
        SecurityAnswer,
        TerminalNickname,
        Client_Title,
        OrderID,
        ReceiptTipLine,
        NameOnAccount,
        EntryClass,
        EMVCardholderName,
        Verify,
        ReturnID,
        FrontImage,
        RearImage,
        RawResponse,
        QuickChip,
        MICR,
        DLNumber,
        CheckNumber,
        Client_SuppressUiPrompts,
    }

#if GALVITRA
    // The six enums below are GalviTra's older copies of VelraLio.Transactions' own
    // Helper/XWebResponseFields, XWebTrackCapabilities, XWebTranType, XWebUpdateAlias,
    // XWebValidateCardType and XWebVoidReasonCode; those fuller copies are the ones built.

    /// <summary>
    /// Fields that may be returned in a response.
    /// </summary>
    public enum XWebResponseFields
    {
        /// <summary>
        /// The same rule applies as for the request fields: append new members so existing values
        /// keep their numbers.
        /// </summary>
        AcctNumSource,
        Alias,
        Amount,
        ApprovalCode,
        AVSResponseCode,
        BalanceEncryption,
        BankResponseCode,
        BatchAmount,
        BatchNum,
        CAKeyFileContents,
        CAKeyVersion,
        CardBalance,
        CardBrand,
        CardBrandShort,
        CardCodeResponse,
        CardholderName,
        CardType,
        CommercialCardResponseCode,
        DaysToPasswordExpiration,
        EMVDedicatedFileName,
        EMVIssuerAuthenticationData,
        EMVIssuerScriptTemplate1,
        EMVIssuerScriptTemplate2,
        EMVResponseCode,
        ExpDate,
        FieldKey,
        GratuityAmount,
        InvoiceNumber,
        ISOResponseCode,
        Language,
        LocalDate,
        LocalTime,
        MACKey,
        MaskedAcctNum,
        MessageAuthenticationCode,
        PINKey,
        POSPrompts,
        POSSequenceNumber,
        ProcessorResponse,
        PublicKeyModulus,
        PurchaseRestriction,
        CustomerReceipt,
        MerchantReceipt,
        Receipt,
        ReceiptID,
        CustomerReceiptXml,
        MerchantReceiptXml,
        ReceiptXml,
        RecurringPaymentDate,
        RecurringPaymentNumber,
        ResponseCode,
        ResponseDescription,
        TaxAmount,
        TrackingID,
        TransactionID,
        UserDefined1,
        UserDefined2,
        UserDefined3,
        WEXPurchaseDeviceNumber,
        Address1,
        Address2,
        AuthKey,
        CompanyName,
        CompanyNickname,
        HasSignature,
        Industry,
        MaskedFederalTaxID,
        NumberOfReceipts,
        NumberOfSecurityQuestions,
        NumberOfTerminals,
        ProcessorTID,
        SecurityQuestion,
        SecurityQuestionID,
        SignatureFormat,
        SignatureImage,
        TerminalID,
        TerminalName,
        TerminalNickname,
        TerminalType,
        TransactionType,
        UserRole,
        XWebID,
        GatewayOfflineAmountLimit,
        GatewayStatus,
        OfflineEnrolled,
        OfflineHealthIPAddressess,
        VoiceAuthNumber,
        OfflineVoiceAuthNumber,
        AccountType,
        ApplicationIdentifier,
        ApplicationLabel,
        ApplicationPreferredName,
        AuthorizationAgreement,
        AuthorizationResponseCode,
        BatchNumber,
        CardNumber,
        CashbackAmount,
        Clerk,
        CopyLabel,
        Duplicate,
        EMVTags,
        EntryLegend,
        EntryMethod,
        LineItems,
        MerchantAddress,
        MerchantFooter,
        MerchantHeader,
        MerchantID,
        MerchantName,
        MerchantPhone,
        MerchantPolicy,
        OriginalAuthCode,
        ReceiptNumber,
        SalesTax,
        SequenceNumber,
        SignatureLine,
        SignatureText,
        Subtotal,
        TerminalVerificationResults,
        Tip,
        TotalAmount,
        TransactionDateTime,
        Verbiage,
        ApplicationCryptogram,
        ApplicationTransactionCounter,
        MerchantLineItems,
        OrderId,
        ReturnID,
        TransactionStatusInformation,
        PinVerificationText,
        TransactionReferenceNumber,
        ValidationCode,
        CallIssuer,
    }

    /// <summary>
    /// The card tracks the terminal can read.
    /// </summary>
    public enum XWebTrackCapabilities
    {
        /// <summary>
        /// NONE is 0 and the default value.
        /// </summary>
        NONE,
        TRACK1,
        TRACK2,
        BOTH,
        CHIP,
    }

    /// <summary>
    /// The type of transaction.
    /// </summary>
    public enum XWebTranType
    {
        /// <summary>
        /// Unknown is last, with value 30. default(XWebTranType) is CreditSaleTransaction, not
        /// Unknown.
        /// </summary>
        CreditSaleTransaction,
        CreditAuthTransaction,
        CreditCaptureTransaction,
        CreditVoidTransaction,
        CreditReturnTransaction,
        CreditUpdateTransaction,
        DebitSaleTransaction,
        DebitReturnTransaction,
        /// <summary>
        /// The Canadian reversal sends this type.
        /// </summary>
        DebitVoidTransaction,
        EBTSaleTransaction,
        EBTReturnTransaction,
        EBTVoucherClearTransaction,
        BatchRequestTransaction,
        AliasCreateTransaction,
        AliasUpdate,
        AliasLookup,
        AliasDelete,
        RecurringCreateTransaction,
        RecurringUpdateTransaction,
        RecurringLookupTransaction,
        RecurringCancelTransaction,
        RecurringPaymentsReportTransaction,
        PublicKeyRetrievalTransaction,
        DebitKeyChange,
        BatchTransaction,
        EmvCAKeyRetrievalTransaction,
        DebitUpdateTransaction,
        OfflineHealthAuditTransaction,
        GatewayHealthCheckTransaction,
        BINLookupTransaction,
        Unknown,
    }

    /// <summary>
    /// Whether an alias is to be updated.
    /// </summary>
    public enum XWebUpdateAlias
    {
        /// <summary>
        /// UpdateAlias is 0, so an unset value asks for the alias to be updated.
        /// </summary>
        UpdateAlias,
        DoNotUpdateAlias,
    }

    /// <summary>
    /// The card type to validate against.
    /// </summary>
    public enum XWebValidateCardType
    {
        /// <summary>
        /// None is 6. The default value is VISA.
        /// </summary>
        VISA,
        MasterCard,
        Discover,
        AmericanExpress,
        DinersClub,
        JCB,
        None,
    }

    /// <summary>
    /// The reason for voiding a transaction.
    /// </summary>
    public enum XWebVoidReasonCode
    {
        /// <summary>
        /// Unknown is last, with value 9. default(XWebVoidReasonCode) is
        /// CreditPurchaseCustomerCanceled, so the reversal classes start ReasonCode at Unknown
        /// through an initializer and reject Unknown during validation.
        /// </summary>
        CreditPurchaseCustomerCanceled,
        CreditPurchaseErrorAtTerminalReversal,
        CreditTimeout,
        DebitPurchaseCustomerCanceled,
        DebitRefundCustomerCanceled,
        DebitTimeout,
        DebitCardConcentrator,
        DebitCardMACError,
        DebitCardErrorAtTerminalReversal,
        Unknown,
    }
#endif
}
