/*
 * Names the integrated software and its version for an instance.
 */
namespace Common.PhoneHomeService.Interfaces.Models.Request.Base
{
    public interface IIntegrationInformation
    {
        string IntegrationSoftware { get; set; }
        string Version { get; set; }
    }
}
