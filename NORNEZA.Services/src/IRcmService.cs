/*
 * WCF contract for the RCM service with three GET operations that return JSON. Initialize runs a
 * transaction from its parameter string, Update applies a change to a running session, and Status
 * reports a session's state by id.
 */
using System.ServiceModel;
using System.ServiceModel.Web;
using NORNEZA.Services.Implementations;
using Common.Utilities.TransactionSessions;

namespace Norneza.Services
{
	[ServiceContract(Namespace = "Norneza.Services")]
	internal interface IRcmService
	{
		[OperationContract]
		[WebInvoke(Method = "GET", BodyStyle = WebMessageBodyStyle.WrappedRequest, ResponseFormat = WebMessageFormat.Json)]
		TransactionResponse Initialize(string xl2Parameters);

		[OperationContract]
		[WebInvoke(Method = "GET", BodyStyle = WebMessageBodyStyle.WrappedRequest, ResponseFormat = WebMessageFormat.Json)]
		TransactionResponse Update(string updateParameters);

		[OperationContract]
		[WebInvoke(Method = "GET", BodyStyle = WebMessageBodyStyle.WrappedRequest, ResponseFormat = WebMessageFormat.Json)]
		TransactionSessionStatus Status(string sessionId);
	}
}
