/*
 * Request data describing the client operating system: its platform, machine name and version, as
 * settable strings.
 */
namespace Common.PhoneHomeService.Implementations.Models.Request.Base
{
    using Interfaces.Models.Request.Base;

    public class ModelOsInformation : IOsInformation

    {

        public string Platform { get; set; }



        public string MachineName { get; set; }



        public string Version { get; set; }

    }

}
