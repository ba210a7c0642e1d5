namespace Common.Utilities.PhoneHome.Models
{
    /// <summary>
    /// What a message sent to the updater service asks for. The tray app's answers are the service's
    /// requests under another name: MessageReceived (echoing a download notice's path) is a
    /// DownloadRequest, MessageDisplayed (shown, or the update run) an AcknowledgmentRequest and
    /// NotificationClosed (dismissed) a PostponeRequest; the telemetry handler's Updater message is a
    /// TelemetryAuthRequest.
    /// </summary>
    public enum ReportingInType
    {
        UpdaterDetailsRequest = 0,
        AcknowledgmentRequest = 1,
        PostponeRequest = 2,
        RetryRequest = 3,
        DownloadRequest = 4,
        PhoneHomeRequest = 5,
        CleanUpDownloadRequest = 6,
        TelemetryAuthRequest = 7
    }
}
