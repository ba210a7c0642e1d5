using Common.PhoneHomeService.Helpers;

namespace Common.Utilities.PhoneHome.Models
{
    /// <summary>
    /// An EzUpdate push for the installer service: the package and how to install it.
    /// </summary>
    public class ModelEzUpdateMessage : ModelMessageBase
    {
        public string PackageId { get; set; }

        public PhoneHomeResponseStatus InstallType { get; set; }
    }
}
