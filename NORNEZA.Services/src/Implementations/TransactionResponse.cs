/*
 * Data contract the service returns: success flag, OK or ERROR text, and the device result as JSON
 * text or as an XElement.
 */
using System.Runtime.Serialization;
using System.Xml.Linq;
using Common.Utilities.CommonInterfaces;

namespace NORNEZA.Services.Implementations
{
	[DataContract(Namespace = "")]
	public class TransactionResponse : ITransactionResponse
	{
		[DataMember]
		public bool IsSuccessful { get; set; }

		[DataMember]
		public string Description { get; set; }

		[DataMember]
		public string RcmResponse { get; set; }
        [DataMember]
        public XElement XmlRcmResponse { get; set; }
    }
}
