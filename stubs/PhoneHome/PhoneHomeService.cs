// Part of the phone home service stand-in (see Program.cs): the WCF contract the clients call
// (LansaTia's and CalraNix.Common's IServicePhoneHome: same actions) and its answers through Common.PhoneHomeService's data layer.
using System.Collections.Generic;
using System.ServiceModel;
using System.ServiceModel.Channels;
using Common.PhoneHomeService;
using Common.PhoneHomeService.Implementations.Models.Request.Base;

namespace Stubs.PhoneHome
{
    [ServiceContract(Name = "IServicePhoneHome", Namespace = "http://tempuri.org/")]
    public interface IServicePhoneHome
    {
        [OperationContract(Action = "http://tempuri.org/IServicePhoneHome/PhoneHome", ReplyAction = "http://tempuri.org/IServicePhoneHome/PhoneHomeResponse")]
        string PhoneHome(string requestData);

        [OperationContract(Action = "http://tempuri.org/IServicePhoneHome/GetInstanceTypes", ReplyAction = "http://tempuri.org/IServicePhoneHome/GetInstanceTypesResponse")]
        Dictionary<string, int> GetInstanceTypes();
    }

    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single)]
    public class PhoneHomeService : IServicePhoneHome
    {
        /// <summary>
        /// Stores the report-in of each instance of the request (JSON, Common.PhoneHomeService's ModelRequest) and
        /// answers with the update or message each is offered (Common.PhoneHomeService's ModelResponse).
        /// </summary>
        public string PhoneHome(string requestData)
        {
            var request = requestData.JsonStringToObject<ModelRequest>();
            lock (Database.Lock)
            {
                using (var db = Database.Open())
                {
                    if (request != null)
                    {
                        var endpoint = OperationContext.Current?.IncomingMessageProperties[RemoteEndpointMessageProperty.Name] as RemoteEndpointMessageProperty;
                        request.ClientIp = endpoint?.Address ?? "";
                        db.HandleReportIn(request);
                    }
                    var response = db.CheckForUpdatesAndMessages(request);
                    Program.Log("PhoneHome: " + (request?.Instances.Count ?? 0) + " instance(s), " + string.Join(", ", response.Responses.ConvertAll(r => r.ResponseStatus + " " + r.FileUrl)));
                    return response.GetJsonString();
                }
            }
        }

        public Dictionary<string, int> GetInstanceTypes()
        {
            lock (Database.Lock)
            {
                using (var db = Database.Open())
                {
                    return db.RetrieveInstanceTypes();
                }
            }
        }
    }
}
