/*
 * Pairs a signature with an installer package, renders the package as a JSON-style fragment, and
 * picks and decodes the command to run for a phone-home response status.
 */
namespace BravaTo.Models
{
    using System;
    using System.Text;

    using Common.PhoneHomeService.Helpers;

    internal class InstallerPackageDetails
    {
        public string signature { get; set; }
        
        public InstallerPackage package { get; set; }

        /// <summary>
        /// Emits a "package":{...} member without enclosing braces and without the signature.
        /// String values are inserted as they are, and numbers are left unquoted.
        /// </summary>
        public override string ToString()
        {
            return $@"""package"":{{
  ""id"":""{this.package.id}"",
  ""name"":""{this.package.name}"",
  ""product"":""{this.package.product}"",
  ""version"":""{this.package.version}"",
  ""size"":{this.package.size},
  ""instance_type_id"":{this.package.instance_type_id},
  ""content_signature"":""{this.package.content_signature}"",
  ""filename"":""{this.package.filename}"",
  ""install_command"":""{this.package.install_command}"",
  ""uninstall_command"":""{this.package.uninstall_command}"",
  ""repair_command"":""{this.package.repair_command}"",
  ""key_version"":""{this.package.key_version}"",
  ""href"":""{this.package.href}""
}}";
        }

        /// <summary>
        /// RollbackProduct selects the uninstall command, UpdateOnly the repair command and
        /// DownloadAndInstallNow the install command; any other status throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        public string GetInstallCommand(PhoneHomeResponseStatus type)
        {
            string installCommand;
            switch (type)
            {
                case PhoneHomeResponseStatus.RollbackProduct:
                    installCommand = this.package.uninstall_command;
                    break;

                case PhoneHomeResponseStatus.UpdateOnly:
                    installCommand = this.package.repair_command;
                    break;

                case PhoneHomeResponseStatus.DownloadAndInstallNow:
                    installCommand = this.package.install_command;
                    break;

                default:
                    throw new ArgumentOutOfRangeException(nameof(type), type, null);
            }

            // The literal NA yields an empty string instead of being Base64-decoded.
            if (installCommand == "NA")
            {
                return "";
            }

            // Any other value must be valid Base64 of UTF-8 text; otherwise
            // Convert.FromBase64String throws FormatException.
            byte[] data = Convert.FromBase64String(installCommand);
            return Encoding.UTF8.GetString(data);
        }
    }
}
