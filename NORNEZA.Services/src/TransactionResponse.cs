/*
 * Data-contract implementation of ITransactionResponse; all three properties are serialized as
 * data members.
 */
using System;
using System.Runtime.Serialization;

namespace Norneza.Services
{
    [DataContract]
    public class TransactionResponse : ITransactionResponse
    {
        [DataMember]
        public bool IsSuccessful { get; set; }

        [DataMember]
        public string Description { get; set; }

        [DataMember]
        public String RcmResponse { get; set; }


    }
}
