/*
 * Describes a service call's result: a success flag, a description and the raw response text.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Web;

namespace Norneza.Services
{
    [ServiceContract(Namespace = "RcmService")]
    public interface ITransactionResponse
    {
        bool IsSuccessful { get; set; }

        string Description { get; set; }

        String RcmResponse { get; set; }
    }
}
