/*
 * Describes one instance in a phone-home request: numeric type, four identifier strings, nested
 * instance, OS and integration details, and JSON serialization.
 */
namespace Common.PhoneHomeService.Interfaces.Models.Request.Base
{
    public interface IInstance
    {
        int InstanceType { get; set; }
        string Id1 { get; set; }
        string Id2 { get; set; }
        string Id3 { get; set; }
        string Id4 { get; set; }
        IInstanceInformation InstanceInformation { get; set; }
        IOsInformation OsInformation { get; set; }
        IIntegrationInformation IntegrationInformation { get; set; }
        string GetJsonString();
    }
}
