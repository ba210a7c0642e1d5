/*
 * Response envelope holding one entry per answer in Responses. The list is created empty on first
 * read, and again after null is assigned. GetJsonString serializes the whole envelope through the
 * injected JSON helper, or a new JsonUtilities when none is given.
 */
using System.Collections.Generic;

using Common.PhoneHomeService.Implementations.Utilities;
using Common.PhoneHomeService.Interfaces.Models.Response;
using Common.PhoneHomeService.Interfaces.Utilities;

namespace Common.PhoneHomeService.Implementations.Models.Response
{
    public class ModelResponse : IResponse
    {
        private readonly IJsonUtilities _jsonUtilities;
        private List<IResponseData> _responses;

        public List<IResponseData> Responses { get { return _responses ?? (_responses = new List<IResponseData>()); } set { _responses = value; } }

        public ModelResponse() : this(new JsonUtilities())
        {
        }

        public ModelResponse(IJsonUtilities jsonUtilities)
        {
            _jsonUtilities = jsonUtilities;
        }

        public string GetJsonString()
        {
            return _jsonUtilities.ObjectToJson(this);
        }
    }
}
