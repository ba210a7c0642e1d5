/*
 * Outcomes of parsing card data, numbered implicitly from 0. Success is 0 and so is also the
 * default value. ErrorTrackDetected and Exception come before the specific data faults.
 */
namespace Common.Utilities.Security.Data
{
    public enum CardDataParseResult
    {
        Success,
        ErrorTrackDetected,
        Exception,

        // Data errors below
        MissingTrackSentinel,
        MissingTrackData,
        NoTrackDataInEncryptedSwipe,
        MoreThanOneGivenTrack,
        DataBeforeStartSentinel,
        DataAfterEndSentinel,
        DataBetweenTracks,
        UnknownTrackFormat,
        AccountNumbersDifferentOnTracks,
        InvalidGiftAccount,
        InvalidManuallyKeyedEntry

    }
}
