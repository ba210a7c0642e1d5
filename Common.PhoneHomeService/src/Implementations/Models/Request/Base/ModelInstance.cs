/*
 * Holds the request data for one instance: a numeric type, four string identifiers and three
 * nested information objects, and turns itself into JSON through an injected utility. The nested
 * objects are created the first time they are read if unset, so a caller can fill their properties
 * without building them first. GetJsonString hands the whole object, as it stands at that moment,
 * to the utility.
 */
using Common.PhoneHomeService.Implementations.Utilities;
using Common.PhoneHomeService.Interfaces.Models.Request.Base;
using Common.PhoneHomeService.Interfaces.Utilities;
using Newtonsoft.Json;
using System.ComponentModel.DataAnnotations;

namespace Common.PhoneHomeService.Implementations.Models.Request.Base
{
    public class ModelInstance : IInstance
    {
        /// <summary>
        /// Used only by GetJsonString; the parameterless constructor supplies a JsonUtilities,
        /// while the other constructor stores whatever it is given, null included.
        /// </summary>
        private readonly IJsonUtilities _jsonUtilities;

        private IInstanceInformation _instanceInformation;

        private IOsInformation _osInformation;

        private IIntegrationInformation _integrationInformation;

        private int _instanceType;

        private string _id1;

        private string _id2;

        private string _id3;

        private string _id4;

        /// <summary>
        /// Chains to the injecting constructor so both paths initialise the identifiers the same
        /// way.
        /// </summary>
        public ModelInstance() : this(new JsonUtilities())
        {
        }

        public ModelInstance(IJsonUtilities jsonUtilities)
        {
            _jsonUtilities = jsonUtilities;
            // Identifiers start as empty strings rather than null; InstanceType is left at its
            // default of 0.
            Id1 = string.Empty;
            Id2 = string.Empty;
            Id3 = string.Empty;
            Id4 = string.Empty;
        }

        public int InstanceType
        {
            get
            {
                return _instanceType;
            }
            set
            {
                _instanceType = value;
            }
        }

        public string Id1
        {
            get
            {
                return _id1;
            }
            set
            {
                _id1 = value;
            }
        }

        public string Id2
        {
            get
            {
                return _id2;
            }
            set
            {
                _id2 = value;
            }
        }

        public string Id3
        {
            get
            {
                return _id3;
            }
            set
            {
                _id3 = value;
            }
        }

        public string Id4
        {
            get
            {
                return _id4;
            }
            set
            {
                _id4 = value;
            }
        }

        public IInstanceInformation InstanceInformation
        {
            get
            {
                // Even after the setter stores null, the next read puts a new
                // ModelInstanceInformation in place, so this getter never returns null.
                if (_instanceInformation == null)
                {
                    _instanceInformation = new ModelInstanceInformation();
                }
                return _instanceInformation;
            }
            set
            {
                _instanceInformation = value;
            }
        }

        public IOsInformation OsInformation
        {
            get
            {
                // Same lazy default as InstanceInformation, here creating a ModelOsInformation.
                if (_osInformation == null)
                {
                    _osInformation = new ModelOsInformation();
                }
                return _osInformation;
            }
            set
            {
                _osInformation = value;
            }
        }

        public IIntegrationInformation IntegrationInformation
        {
            get
            {
                if (_integrationInformation == null)
                {
                    // Same lazy default again, creating a ModelIntegrationInformation.
                    _integrationInformation = new ModelIntegrationInformation();
                }
                return _integrationInformation;
            }
            set
            {
                _integrationInformation = value;
            }
        }

        public string GetJsonString()
        {
            // Passes this object itself, so the output reflects the property values at the time of
            // the call.
            return _jsonUtilities.ObjectToJson(this);
        }
    }
}
