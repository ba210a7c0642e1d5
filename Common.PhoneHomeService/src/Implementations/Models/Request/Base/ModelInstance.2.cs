/*
 * Default request-side description of one reporting instance: its type number, four identifiers
 * and three nested information blocks. The Id strings start empty, so callers may omit them. Each
 * nested block is created with its base implementation the first time it is read. Assigning null
 * only makes the next read build a fresh default, so the getters never return null.
 */
using Common.PhoneHomeService.Interfaces.Models.Request.Base;
using Common.PhoneHomeService.Interfaces.Utilities;
using Common.PhoneHomeService.Implementations.Utilities;

namespace Common.PhoneHomeService.Implementations.Models.Request.Base
{
    public class ModelInstance : IInstance
    {
        private readonly IJsonUtilities _jsonUtilities;

        private IInstanceInformation _instanceInformation;
        private IOsInformation _osInformation;
        private IIntegrationInformation _integrationInformation;

        public int InstanceType { get; set; }
        public string Id1 { get; set; }
        public string Id2 { get; set; }
        public string Id3 { get; set; }
        public string Id4 { get; set; }
        /// <summary>
        /// Example: after InstanceInformation = null, the next read returns a new
        /// ModelInstanceInformation with an empty version and id.
        /// </summary>
        public IInstanceInformation InstanceInformation { get { return _instanceInformation ?? (_instanceInformation = new ModelInstanceInformation()); } set { _instanceInformation = value; } }
        public IOsInformation OsInformation { get { return _osInformation ?? (_osInformation = new ModelOsInformation()); } set { _osInformation = value; } }
        public IIntegrationInformation IntegrationInformation { get { return _integrationInformation ?? (_integrationInformation = new ModelIntegrationInformation()); } set { _integrationInformation = value; } }

        /// <summary>
        /// Chains to the main constructor with a new JsonUtilities.
        /// </summary>
        public ModelInstance() : this(new JsonUtilities())
        {
        }

        public ModelInstance(IJsonUtilities jsonUtilities)
        {
            _jsonUtilities = jsonUtilities;
            // Default these to empty strings to make the Id's optional
            Id1 = string.Empty;
            Id2 = string.Empty;
            Id3 = string.Empty;
            Id4 = string.Empty;
        }

        public string GetJsonString()
        {
            // The entity converter compares this string with a stored row's RawData to decide on
            // NewRequest, so any change in this output flags existing rows as new requests on
            // their next phone-home.
            return _jsonUtilities.ObjectToJson(this);
        }
    }
}
