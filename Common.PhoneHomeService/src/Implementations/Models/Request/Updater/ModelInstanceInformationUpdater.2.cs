using Common.PhoneHomeService.Interfaces.Models.Request.Base;

namespace Common.PhoneHomeService.Implementations.Models.Request.Updater
{
    /// <summary>
    /// Instance information block that adds InstanceTypeOfCredentials to the version and id; none
    /// of its values get defaults.
    /// </summary>
    public class ModelInstanceInformationUpdater : IInstanceInformation
    {
        public int InstanceTypeOfCredentials { get; set; }
        public string InstanceVersion { get; set; }
        public string InstanceId { get; set; }
    }
}
