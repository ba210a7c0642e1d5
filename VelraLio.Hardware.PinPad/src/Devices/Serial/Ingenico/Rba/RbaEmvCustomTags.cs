/*
 * Numeric RBA EMV tag identifiers. They are a consecutive run from 0x1000 to 0x1010, two tags at
 * 0x101B and 0x101D, a pair at 0x9000 and 0x9001, and 0x5F2D.
 */
namespace VelraLio.Hardware.PinPad.Devices.Serial.Ingenico.Rba
{
    enum RbaEmvCustomTags
    {
        InteracAccountType = 0x1000,
        PinEntryRequiredFlag = 0x1001,
        SignatureRequiredFlag = 0x1002,
        ConfirmationResponseCode = 0x1003,
        EcrResponseAvailable = 0x1004,
        TransactionType = 0x1005,
        AuthorizationRequestMacValue = 0x1006,
        AuthorizationResponseMacValue = 0x1007,
        AuthorizationResponseTerminalSerialNumber = 0x1008,
        AuthorizationResponseBase24ResponseCode = 0x1009,
        AuthorizationResponseApprovalCode = 0x100A,
        AuthorizationResponseRetrievalReferenceNumber = 0x100B,
        AuthorizationResponseMacSessionKey = 0x100C,
        AuthorizationResponsePinSessionKey = 0x100D,
        UserLanguage = 0x100E,
        PinEntrySuccessfulFlag = 0x100F,
        ErrorResponseCode = 0x1010,
        /// <summary>
        /// These two are listed out of numeric order, 0x101D before 0x101B; every value is
        /// explicit, so the listing order changes nothing.
        /// </summary>
        ClessMobileCvmPerformed = 0x101D,
        ClessOnlinePinCvmFlag = 0x101B,
        /// <summary>
        /// This pair sits in a separate range from the 0x1000 block.
        /// </summary>
        CardPaymentType = 0x9000, // Unknown
        CardEntryMode = 0x9001, // Unknown
        CardPreferredLanguage = 0X5F2D,  // <- this is incorrect, but this is what the device accepts as correct.  All other RBA tags https://www.emvlab.org/emvtags/all/
    }
}
