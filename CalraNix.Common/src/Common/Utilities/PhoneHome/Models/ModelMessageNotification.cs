namespace Common.Utilities.PhoneHome.Models
{
    /// <summary>
    /// A message about a package: where it lies, its checksums (encrypted) and how often it may be
    /// postponed.
    /// </summary>
    public class ModelMessageNotification : ModelMessageBase
    {
        public string Path { get; set; }

        public string PackageChecksum { get; set; }

        public string ExecutorChecksum { get; set; }

        public int MaximumPostponeCount { get; set; }

        public bool Acknowledged { get; set; }
    }
}
