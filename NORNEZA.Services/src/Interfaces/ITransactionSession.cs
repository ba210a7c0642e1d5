/*
 * One transaction run: its ids, result text, status, the background worker that runs it, and the
 * handle WaitForSessionExit blocks on.
 */
using System.ComponentModel;
using System.Threading;
using Common.Utilities.TransactionSessions;

namespace NORNEZA.Services.Interfaces
{
	internal interface ITransactionSession
	{
		string SessionId { get; }
		string OriginalSessionIdentifier { get; }
		string SessionResults { get; }
		ITransactionSessionStatus SessionStatus { get; }
		BackgroundWorker SessionWorker { get; }
		EventWaitHandle SessionCompleteWaitHandle { get; }
		bool UpdateSession(ITransactionSessionUpdateRequest updateRequest);
	}
}
