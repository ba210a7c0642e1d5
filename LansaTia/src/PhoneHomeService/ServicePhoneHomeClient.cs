using System.Collections.Generic;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Threading.Tasks;

namespace LansaTia.PhoneHomeService
{
    /// <summary>
    /// Gets Keyset Information from Phone home to Secure FTP
    /// </summary>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public class ServicePhoneHomeClient : System.ServiceModel.ClientBase<IServicePhoneHome>, IServicePhoneHome
    {
        #region Constructors
        /// <summary>
        /// Constructor for Phone Home Service Client
        /// </summary>
        public ServicePhoneHomeClient()
        {
        }

        /// <summary>
        /// Constructor for Phone Home Service Client
        /// </summary>
        /// <param name="endpointConfigurationName">Configuration Name</param>
        public ServicePhoneHomeClient(string endpointConfigurationName) : 
                base(endpointConfigurationName)
        {
        }

        /// <summary>
        /// Constructor for Phone Home Service Client
        /// </summary>
        /// <param name="endpointConfigurationName">Configuration Name</param>
        /// <param name="remoteAddress">Remote Address to be used when making connections</param>
        public ServicePhoneHomeClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress)
        {
        }
        
        /// <summary>
        /// Constructor for Phone Home Service Client
        /// </summary>
        /// <param name="endpointConfigurationName">Configuration Name</param>
        /// <param name="remoteAddress">Remote Address to be used when making connections</param>
        public ServicePhoneHomeClient(string endpointConfigurationName, EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress)
        {
        }
        /// <summary>
        /// Constructor for Phone Home Service Client
        /// </summary>
        /// <param name="binding">Binding to be used when making connections</param>
        /// <param name="remoteAddress">Remote Address to be used when making connections</param>
        public ServicePhoneHomeClient(Binding binding, EndpointAddress remoteAddress) : 
                base(binding, remoteAddress)
        {
        }
        #endregion
        #region Implementation of Interface
        /// <summary>
        /// Sends a request to phone home for token set and returns xml response.
        /// </summary>
        /// <param name="requestData">Request Data </param>
        /// <returns>Response as a string</returns>
        public string PhoneHome(string requestData)
        {
            return base.Channel.PhoneHome(requestData);
        }
        /// <summary>
        /// Async Method
        /// </summary>
        /// <param name="requestData">Request Data</param>
        /// <returns>Response as a string</returns>
        public Task<string> PhoneHomeAsync(string requestData)
        {
            return base.Channel.PhoneHomeAsync(requestData);
        }
        /// <summary>
        /// Gets Instance types from ServicePhoneHome
        /// </summary>
        /// <returns></returns>
        public System.Collections.Generic.Dictionary<string, int> GetInstanceTypes()
        {
            return base.Channel.GetInstanceTypes();
        }
        /// <summary>
        /// Async Method
        /// </summary>
        /// <returns></returns>
        public System.Threading.Tasks.Task<System.Collections.Generic.Dictionary<string, int>> GetInstanceTypesAsync()
        {
            return base.Channel.GetInstanceTypesAsync();
        }
        #endregion
    }
}
