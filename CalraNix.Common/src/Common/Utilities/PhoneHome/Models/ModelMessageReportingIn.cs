namespace Common.Utilities.PhoneHome.Models
{
    /// <summary>
    /// A message sent to the updater service: the request kind and, for phone home and telemetry,
    /// the encrypted payload.
    /// </summary>
    public class ModelMessageReportingIn : ModelMessageNotification
    {
        public ReportingInType ReportingInType { get; set; }

        public string Payload { get; set; }
    }
}
