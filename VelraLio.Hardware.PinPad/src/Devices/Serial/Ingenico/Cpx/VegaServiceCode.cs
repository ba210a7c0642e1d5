/*
 * Numbers the EMV services a caller can request. EMV_SERVICE_NONE is 255 and the services count up
 * from 0.
 */
namespace VelraLio.Hardware.PinPad.Devices.Serial.Ingenico.Cpx
{
    enum VegaServiceCode
    {
        EMV_SERVICE_NONE = 255,
        /// <summary>
        /// Only this member has an explicit value; every later one takes the next integer, so
        /// inserting or moving a member renumbers everything after it. For example, EMV_GO_ONLINE
        /// is 14 and EMV_INIT_PAYPASS3_PARAM is 34.
        /// </summary>
        EMV_INIT = 0,
        EMV_INQUIRE_EMV,
        EMV_START,
        EMV_SELECT_APPLICATION,
        EMV_SELECT_ACCOUNT,
        EMV_SELECT_LANGUAGE,
        EMV_GET_AMOUNT,
        EMV_CONFIRM,
        EMV_GET_ONLINE_PIN,
        EMV_RELEASE_SSA,
        EMV_GET_PREVIOUS_AMOUNT,
        EMV_PROMPT_FORCE_ONLINE,
        EMV_CHECK_HOT_LIST,
        EMV_PROMPT_PIN_BYPASS,
        EMV_GO_ONLINE,
        EMV_AS_REQUESTED,
        EMV_GET_TLV,
        EMV_STOP_TRANSACTION,
        EMV_CALL_BACK,
        EMV_GET_VERSIONS,
        EMV_PASS_ICC_CVM_LIST,
        EMV_UPDATE_DATA_ITEM,
        EMV_GET_SW,
        EMV_DO_PROPRIETARY_CVM,
        EMV_PREPARE_CONTACTLESS,
        EMV_START_CONTACTLESS,
        EMV_GET_EXT_READER_FIRMWARE_VERSION,
        EMV_GET_INITDATA_SHA1,
        EMV_GET_OFFLINE_PIN,
        EMV_CLESS_PROCESS_SCRIPTS,
        EMV_INIT_PAYWAVE_DRL,
        EMV_CLESS_DATA_EXCHANGE,
        EMV_MOBILE_PHONE_MESSAGE,
        EMV_LOG_FILE,
        EMV_INIT_PAYPASS3_PARAM
    }
}
