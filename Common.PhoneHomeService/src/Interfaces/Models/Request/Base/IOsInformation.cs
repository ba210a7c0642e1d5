/*
 * Holds an instance's operating-system platform, machine name and version.
 */
namespace Common.PhoneHomeService.Interfaces.Models.Request.Base
{
    public interface IOsInformation
    {
        string Platform { get; set; }
        string MachineName { get; set; }
        string Version { get; set; }
    }
}
