/*
 * Top-level phone-home request holding a version string, the client address and the list of
 * reported instances. The instance list is created empty on first read, or after null is assigned.
 * ClientIp starts empty rather than null. GetJsonString serializes the whole request through the
 * injected JSON helper.
 */
using System.Collections.Generic;

using Common.PhoneHomeService.Implementations.Utilities;
using Common.PhoneHomeService.Interfaces.Models.Request.Base;
using Common.PhoneHomeService.Interfaces.Utilities;

namespace Common.PhoneHomeService.Implementations.Models.Request.Base
{
    public class ModelRequest : IRequest
    {
        private readonly IJsonUtilities _jsonUtilities;
        private List<IInstance> _instances;

        public string RequestVersion { get; set; }
        public string ClientIp { get; set; }
        public List<IInstance> Instances { get { return _instances ?? (_instances = new List<IInstance>()); } set { _instances = value; } }

        public ModelRequest() : this(new JsonUtilities())
        {
        }

        public ModelRequest(IJsonUtilities jsonUtilities)
        {
            _jsonUtilities = jsonUtilities;
            // Default these to empty strings to make the IP optional
            ClientIp = string.Empty;
        }

        public string GetJsonString()
        {
            return _jsonUtilities.ObjectToJson(this);
        }
    }
}
