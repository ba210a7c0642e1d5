/*
 * Numbers the EMV data items; the NONE value is 255 and the rest run 0 to 8 by order.
 */
namespace VelraLio.Hardware.PinPad.Devices.Serial.Ingenico.Cpx
{
    enum VegaDataItem
    {
        /// <summary>
        /// Set to 255 so it can never collide with the implicit values 0 to 8 of the members that
        /// follow.
        /// </summary>
        EMV_DATA_ITEM_NONE = 255,
        EMV_TERMINAL_CAPABILITIES = 0,		// 0
        EMV_TERMINAL_TYPE,				// 1
        EMV_RSA_KEY,						// 2
        EMV_ADDITIONAL_TERMINAL_CAPABILITIES,	// 3
        EMV_MISCELLANEOUS_TERM_OPTIONS,	// 4
        EMV_TRANSACTION_TYPE,			// 5			
        EMV_MISCELLANEOUS_TERM_OPTIONS_1,// 6
        EMV_SUPPORTED_AID				,// 7
        EMV_CONTACTLESS_INFO				// 8
    }
}
