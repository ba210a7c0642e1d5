namespace Common.Utilities.PhoneHome.Models
{
    /// <summary>
    /// What every queued message carries.
    /// </summary>
    public class ModelMessageBase
    {
        public string MessageId { get; set; }

        public MessageType MessageType { get; set; }

        public string MessageProduct { get; set; }

        public string MessageContent { get; set; }
    }
}
