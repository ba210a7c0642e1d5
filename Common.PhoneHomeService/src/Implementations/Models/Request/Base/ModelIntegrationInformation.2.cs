/*
 * Integration software name and version; unlike the instance block, both default to null.
 */
namespace Common.PhoneHomeService.Implementations.Models.Request.Base
{
    public class ModelIntegrationInformation : Interfaces.Models.Request.Base.IIntegrationInformation
    {
        public string IntegrationSoftware { get; set; }
        public string Version { get; set; }
    }
}
