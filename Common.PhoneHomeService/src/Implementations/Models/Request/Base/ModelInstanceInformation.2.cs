/*
 * Base version and id block for an instance. Both start as empty strings, so the converter's
 * version comparison sees "" rather than null.
 */
namespace Common.PhoneHomeService.Implementations.Models.Request.Base
{
    public class ModelInstanceInformation : Interfaces.Models.Request.Base.IInstanceInformation
    {
        public string InstanceVersion { get; set; }
        public string InstanceId { get; set; }

        public ModelInstanceInformation()
        {
            InstanceVersion = string.Empty;
            InstanceId = string.Empty;
        }
    }
}
