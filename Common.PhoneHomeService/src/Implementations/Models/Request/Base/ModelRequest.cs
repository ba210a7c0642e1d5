namespace Common.PhoneHomeService.Implementations.Models.Request.Base
{
    using System.Collections.Generic;


    using Interfaces.Models.Request.Base;


    using Interfaces.Utilities;


    using Utilities;

    /// <summary>


    /// Data Contract object which provides client side data


    /// to the phone home service


    /// </summary>

    public class ModelRequest : IRequest

    {

        #region [ Private Members ]



        /// <summary>
        /// Used only by GetJsonString; a null passed to the constructor fails only when
        /// GetJsonString is called.
        /// </summary>
        private readonly IJsonUtilities _jsonUtilities;


        private List<IInstance> _instances;


        private string _requestVersion;


        private string _clientIp;



        #endregion



        #region [ Public Members ]



        /// <summary>


        /// Version number of this request data contract


        /// </summary>

        public string RequestVersion

        {

            get => _requestVersion;


            set => _requestVersion = value;

        }



        /// <summary>


        /// IP Address of the client system


        /// </summary>

        public string ClientIp

        {

            get => _clientIp;


            set => _clientIp = value;

        }



        /// <summary>


        /// Product instance data


        /// </summary>

        public List<IInstance> Instances

        {

            // Created on first read so callers can add instances without a null check; assigning
            // null makes the next read return a new empty list.
            get => _instances ?? (_instances = new List<IInstance>());


            set => _instances = value;

        }



        #endregion



        #region [ Constructor(s) ]



        /// <summary>


        /// Creates a request using the default Json utilities


        /// </summary>

        public ModelRequest() : this(new JsonUtilities())

        {
        }



        /// <summary>


        /// Creates a request using the given Json utilities


        /// and an empty client IP


        /// </summary>

        public ModelRequest(IJsonUtilities jsonUtilities)

        {

            _jsonUtilities = jsonUtilities;


            // Starts empty rather than null, so ClientIp is never null unless a caller assigns
            // null.
            ClientIp = string.Empty;

        }



        #endregion



        #region [ Public Functions ]



        /// <summary>


        /// Shortcut to get this contracts objects in Json format


        /// </summary>


        /// <returns>


        /// string representing this contract


        /// </returns>

        public string GetJsonString()

        {

            // Serializes this whole request with whatever JSON utilities were supplied at
            // construction.
            return _jsonUtilities.ObjectToJson(this);

        }



        #endregion

    }

}
