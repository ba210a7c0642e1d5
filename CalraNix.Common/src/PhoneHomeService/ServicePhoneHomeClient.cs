using System.Collections.Generic;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Threading.Tasks;

namespace CalraNix.Common.PhoneHomeService
{
    /// <summary>
    /// WCF client of the phone home service (the form LansaTia's PhoneHomeService holds for its own
    /// copy of the contract).
    /// </summary>
    [System.Diagnostics.DebuggerStepThrough]
    [System.CodeDom.Compiler.GeneratedCode("System.ServiceModel", "4.0.0.0")]
    public class ServicePhoneHomeClient : ClientBase<IServicePhoneHome>, IServicePhoneHome
    {
        public ServicePhoneHomeClient(Binding binding, EndpointAddress remoteAddress)
            : base(binding, remoteAddress)
        {
        }

        public string PhoneHome(string requestData)
        {
            return Channel.PhoneHome(requestData);
        }

        public Task<string> PhoneHomeAsync(string requestData)
        {
            return Channel.PhoneHomeAsync(requestData);
        }

        public Dictionary<string, int> GetInstanceTypes()
        {
            return Channel.GetInstanceTypes();
        }

        public Task<Dictionary<string, int>> GetInstanceTypesAsync()
        {
            return Channel.GetInstanceTypesAsync();
        }
    }
}
