/*
 * Models a phone-home request: request version, client IP, the reported instances, and JSON
 * serialization.
 */
namespace Common.PhoneHomeService.Interfaces.Models.Request.Base
{
    using System.Collections.Generic;

    public interface IRequest
    {
        string RequestVersion { get; set; }
        string ClientIp { get; set; }
        List<IInstance> Instances { get; set; }
        string GetJsonString();
    }
}
