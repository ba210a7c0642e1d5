namespace Common.Utilities.PhoneHome.Models
{
    /// <summary>
    /// What a queued message is about. The service and the tray app name the same messages
    /// differently; each pair below is one value: Notification is shown as DisplayMessage, a new
    /// installer as a download request (DownloadReq), a downloaded patch as UpdateRun (the user
    /// runs it) and a new executor as UpdateExecution (run without asking). The number is stored
    /// in the message log.
    /// </summary>
    public enum MessageType
    {
        DisplayMessage = 0,
        DownloadReq = 1,
        UpdateRun = 2,
        UpdateExecution = 3,
        UpdateFailure = 4,
        EzUpdate = 5
    }
}
