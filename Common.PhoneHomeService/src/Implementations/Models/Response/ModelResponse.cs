/*
 * Collects response data entries in a list and serializes the whole response to JSON through an
 * injected utility, which the parameterless constructor sets to a new JsonUtilities.
 */
namespace Common.PhoneHomeService.Implementations.Models.Response
{
    using System.Collections.Generic;
    using Common.PhoneHomeService.Implementations.Utilities;
    using Common.PhoneHomeService.Interfaces.Models.Response;
    using Common.PhoneHomeService.Interfaces.Utilities;

    public class ModelResponse : IResponse
    {
        public List<IResponseData> Responses
        {
            get
            {
                // Creates the list on first read, so callers can add entries without a null check;
                // after null is assigned, the next read starts a fresh empty list.
                if (_responses == null)
                    _responses = new List<IResponseData>();

                return _responses;
            }
            set { _responses = value; }
        }

        private List<IResponseData> _responses;
        private readonly IJsonUtilities _jsonUtilities;

        public ModelResponse() : this(new JsonUtilities())
        {
        }

        public ModelResponse(IJsonUtilities jsonUtilities)
        {
            _jsonUtilities = jsonUtilities;
        }

        public string GetJsonString() => _jsonUtilities.ObjectToJson(this);
    }
}
