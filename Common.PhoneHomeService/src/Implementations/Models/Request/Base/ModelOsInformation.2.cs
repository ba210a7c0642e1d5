/*
 * Platform, machine name and version of the reporting operating system; all three default to null.
 */
namespace Common.PhoneHomeService.Implementations.Models.Request.Base
{
    public class ModelOsInformation : Interfaces.Models.Request.Base.IOsInformation
    {
        public string Platform { get; set; }
        public string MachineName { get; set; }
        public string Version { get; set; }
    }
}
