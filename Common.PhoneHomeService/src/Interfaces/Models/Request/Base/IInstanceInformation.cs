/*
 * Carries an instance's version string and its instance identifier.
 */
namespace Common.PhoneHomeService.Interfaces.Models.Request.Base
{
    public interface IInstanceInformation
    {
        string InstanceVersion { get; set; }
        string InstanceId { get; set; }
    }
}
