namespace VelraLio.Hardware.PinPad.Devices.Serial.Ingenico.Cpx
{
    enum VegaReasonCode
    {
        /// <summary>
        /// Error reasons run contiguously from 156 to 189, while the outcomes and acknowledgements
        /// below run 0 to 23 and 255 means undefined.
        /// </summary>
        EMV_CHIP_DATA_INACCESSIBLE = 156,	/* Chip data unreadable */
        EMV_NO_AID_MATCH = 157,	/* AID error */
        EMV_PIN_TRY_EXCEEDED = 158,	/* PIN error */
        EMV_CARD_REMOVED = 159,	/* card removed */
        EMV_TIME_OUT = 160,	/* timeout */
        EMV_FAIL = 161,	/* card or IC error */
        EMV_HOST_NOT_AVAILABLE = 162,	/* host not available */
        EMV_CARD_OR_APP_BLOCKED = 163,	/* card or application blocked */
        EMV_NOT_INITIALIZED = 164,	/* kernel not initialized */
        EMV_KEYBOARD_INPUT_TOO_SHORT = 165, /* too short keyboard input */
        EMV_INVALID_PIN = 166,	/* PIN not valid */
        EMV_LAST_PIN_TRY = 167,	/* last PIN try */
        EMV_KEYBOARD_INPUT_EMPTY = 168,	/* empty keyboard input */
        EMV_CARD_PROCESS_ERROR = 169, /* C-APDU processing error */
        EMV_FATAL_ERROR = 170,
        EMV_SERVICE_NOT_SUPPORTED = 171,	/* Requested service not supported by the smart card */
        EMV_INVALID_KEY = 172,	/* Invalid key (e.g MAC error) */
        EMV_AID_BLOCKED = 173,	/* Card AID is blocked */
        EMV_MAC_FAIL = 174,	/* Host MAC is wrong */
        EMV_NO_SSA_HANDLE = 175,	/* No SSA open session for this process */
        /// <summary>
        /// When the reason is NAK, the actual card status lives in the SecondaryHostResponse_SW1SW2
        /// element rather than in this code.
        /// </summary>
        EMV_NAK = 176, /* The chip issuer NAKd the command with the status in the SecondaryHostResponse_SW1SW2 element */
        EMV_AUTH_INVALID_DATA = 177, /* Invalid data received from the card (invalid length or not supported encoding) */
        EMV_AUTH_TAG_NOT_SUPPORTED = 178, /* Not supported tag returned by the ICC */
        EMV_MANDATORY_TAG_MISSING = 179, /* Card indicates mandatory EMV2000 data not present */
        EMV_INVALID_PARAMETER = 180, /* Invalid parameter */
        EMV_CONTACTLESS_MULTIPLE_CARDS_NOT_ALLOWED = 181, /* Kernel detects multiple cards presented during a contactless transaction */
        EMV_COMM_ERROR_WITH_EXTERNAL_READER = 182,
        EMV_INVALID_AMOUNT = 183, /* Authorized amount does not equal zero */
        EMV_CARD_EXPIRED = 184, /* Expiry date is greater than the current month */
        EMV_CARD_NOT_SUPPORTED = 185, /* Unsupported card */
        EMV_NO_CARD_RESPONSE = 186, /* No card response */
        EMV_DATA_AUTHENTICATION_FAIL = 187, /* Card authentication failed during the data authentication step */
        EMV_E2EE_ERROR = 188,
        EMV_ISP_FAIL = 189, /* ISP transaction has not been accepted */
        /// <summary>
        /// Other names the CPX code checks reasons by. A fallback the kernel refuses is not in
        /// the list above; it is numbered after it.
        /// </summary>
        EMV_SMART_READER_ERROR = EMV_CHIP_DATA_INACCESSIBLE,
        EMV_INCORRECT_PIN = EMV_INVALID_PIN,
        EMV_INCORRECT_PIN_LAST_TRY = EMV_LAST_PIN_TRY,
        EMV_INCORRECT_DATA = EMV_AUTH_INVALID_DATA,
        EMV_INVALID_FALLBACK = 190,
        EMV_UNDEF = 255, // undefined
        /// <summary>
        /// Zero is the user-cancel reason, so a default or zero-initialised value reads as
        /// cancelled rather than as OK.
        /// </summary>
        EMV_USER_CANCELLED = 0, /* user cancelled the operation */
        EMV_OK = 1,
        EMV_APPROVED = 2, /* transaction approved; no online check */
        EMV_DECLINED = 3, /* transaction declined; no online check */
        /// <summary>
        /// END_OF_EMV_DIALOG is not itself a result; the command status has to be read from the
        /// SecondaryHostResponseMessage.
        /// </summary>
        EMV_END_OF_EMV_DIALOG = 4, /* the status of the command is available in the SecondaryHostResponseMessage */
        EMV_DIFFERENT_RID = 5, /* Dialog with the chip issuer has been aborted due to a different RID */
        EMV_RESELECTION = 6, /* Reselection is needed due to a list of supported AID different from the one returned in EMVPrepareApp() */
        EMV_END_OF_DIAGNOSTICS_FLOW = 7,
        EMV_FROM_FILE = 8, /* Last APDU sent to chip issuer was read from file */
        EMV_OK_NO_MAC_KEY = 9, /* An OK returned without calculating Host MAC. There are two situations for this code to be returned : 
							   - No MAC key : the application didn't load a MAC key from Keypad, we refer to the application without MAC key case. The command has been sent without MAC option */
        EMV_ACK = 10,	/* Command successful. In the case of contactless transactions, you should send another command according to the returned variant of the ACK response in the ReasonCode field */
        EMV_OK_ACTION = 11, /* Do as SSA asked */
        EMV_OFFLINE_PIN_OK = 12, /* Offline PIN verification ok */
        EMV_CV_BYPASSED = 13, /* Cvm bypassed by card issuer required by application */
        EMV_CONTACTLESS_PERMITTED = 14, /* Contactless transaction permitted */
        EMV_CONTACTLESS_NOT_PERMITTED = 15, /* Contactless transaction not permitted */
        EMV_REVERT = 16, /* Merchant requests to revert back to contact and fall back is allowed */
        EMV_CONTACT_OK_CONTACTLESS_FAIL = 17, /* Merchant requests that no action is taken on the contactless interface, and only the contact interface is to be active */
        EMV_NO_MAC_KEY_CONTACT_OK_CONTACTLESS_FAIL = 18, /* Use only contact transaction when there is no MAC key */
        EMV_MOBILE_PHONE_TAPPED = 19, /* Mobile phone tapped, receipt have to be printed */
        EMV_REPRESENT_CLESS_CARD = 20, /* Net acquirer DN the selection has not been completed, tell the user to represent the card */
        EMV_ISP_OK = 21, /* ISP transaction is successful */
        EMV_OK_INFORM_ZEROLEN = 22, /* An OK returned by card, inform about zero length returned APDU, used by the EMS PC Debug application, */
        /*the PC application will interpreted this code as OK, and will not send a GetResponse */
        EMV_KEYBOARD_INPUT_ZEROLEN = 23 /* Used by the EMS PC Debug, this ReasonCode is returned if the terminal returns an empty keyboard input, it means only the Enter key has been pressed
									in response to an amount input prompt .It is used to emulate the terminal for some tests */
    }
}
