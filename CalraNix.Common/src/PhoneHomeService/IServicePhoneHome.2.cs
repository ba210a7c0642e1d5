using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.ServiceModel;
using System.Threading.Tasks;

namespace CalraNix.Common.PhoneHomeService
{
    [GeneratedCode("System.ServiceModel", "4.0.0.0")]
    [ServiceContract(ConfigurationName = "PhoneHomeService.IServicePhoneHome")]
    public interface IServicePhoneHome
    {
        [OperationContract(Action = "http://tempuri.org/IServicePhoneHome/PhoneHome", ReplyAction = "http://tempuri.org/IServicePhoneHome/PhoneHomeResponse")]
        string PhoneHome(string requestData);

        [OperationContract(Action = "http://tempuri.org/IServicePhoneHome/PhoneHome", ReplyAction = "http://tempuri.org/IServicePhoneHome/PhoneHomeResponse")]
        Task<string> PhoneHomeAsync(string requestData);

        [OperationContract(Action = "http://tempuri.org/IServicePhoneHome/GetInstanceTypes", ReplyAction = "http://tempuri.org/IServicePhoneHome/GetInstanceTypesResponse")]
        Dictionary<string, int> GetInstanceTypes();

        [OperationContract(Action = "http://tempuri.org/IServicePhoneHome/GetInstanceTypes", ReplyAction = "http://tempuri.org/IServicePhoneHome/GetInstanceTypesResponse")]
        Task<Dictionary<string, int>> GetInstanceTypesAsync();
    }
}
