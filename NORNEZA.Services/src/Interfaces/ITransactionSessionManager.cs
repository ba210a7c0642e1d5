/*
 * Session lifecycle used by Initialize: start a session, wait for it to exit, read its result,
 * then remove it; plus status lookup and update requests.
 */
using Common.Utilities.TransactionSessions;
using Common.Utilities.TransactionSessions.UpdateRequests;

namespace NORNEZA.Services.Interfaces
{
	internal interface ITransactionSessionManager
	{
		ITransactionSessionStatus StartNewSession(string xpressLinkParameters);

		bool RequestSessionUpdate(string updateRequestParameters, out ITransactionSessionStatus status);

		ITransactionSessionStatus GetSessionStatus(string sessionId);

		void WaitForSessionExit(string sessionId);

		string GetSessionResult(string sessionId);

		void RemoveSession(string sessionId);
	}
}
