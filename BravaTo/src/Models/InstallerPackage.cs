/*
 * Plain data holder for one installer package. The lowercase property names match the JSON keys
 * that InstallerPackageDetails.ToString writes, and size and instance_type_id are its only numeric
 * fields.
 */
namespace BravaTo.Models
{
    internal class InstallerPackage
    {
        public string product { get; set; }

        public string filename { get; set; }

        public string uninstall_command { get; set; }

        public int size { get; set; }

        public string key_version { get; set; }

        public string name { get; set; }

        public string install_command { get; set; }

        public string repair_command { get; set; }

        public string id { get; set; }

        public string href { get; set; }

        public string version { get; set; }

        public string content_signature { get; set; }

        public int instance_type_id { get; set; }
    }
}
