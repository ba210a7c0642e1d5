namespace LansaTia.PhoneHomeService {
    using System.ServiceModel;
    
    
    public enum PhoneHomeResponseStatus : int {
        
        No = 1,
        
        CriticalUpgrade = 2,
        
        Message = 3,
        
        UpdaterUpdate = 4,
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="PhoneHomeService.IServicePhoneHome")]
    public interface IServicePhoneHome {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServicePhoneHome/PhoneHome", ReplyAction="http://tempuri.org/IServicePhoneHome/PhoneHomeResponse")]
        string PhoneHome(string requestData);
        
        /// <summary>
        /// Asynchronous call of: PhoneHome
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServicePhoneHome/PhoneHome", ReplyAction="http://tempuri.org/IServicePhoneHome/PhoneHomeResponse")]
        System.Threading.Tasks.Task<string> PhoneHomeAsync(string requestData);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServicePhoneHome/GetInstanceTypes", ReplyAction="http://tempuri.org/IServicePhoneHome/GetInstanceTypesResponse")]
        System.Collections.Generic.Dictionary<string, int> GetInstanceTypes();
        
        /// <summary>
        /// Asynchronous call of: GetInstanceTypes
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServicePhoneHome/GetInstanceTypes", ReplyAction="http://tempuri.org/IServicePhoneHome/GetInstanceTypesResponse")]
        System.Threading.Tasks.Task<System.Collections.Generic.Dictionary<string, int>> GetInstanceTypesAsync();
    }
}
