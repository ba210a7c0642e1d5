using System;
using System.Collections.Generic;
using System.Linq;
using Norneza.Services;
using NORNEZA.Services.Interfaces;
using Common.Utilities.TransactionSessions;
using Common.Utilities.TransactionSessions.UpdateRequests;
using Common.Utilities.Utilities;

namespace NORNEZA.Services.Implementations
{
	/// <summary>
	/// Tracks sessions by id. Nothing here takes a lock, so callers must serialize access;
	/// RcmCoreProcessor does this through its initialize lock.
	/// </summary>
	internal class TransactionSessionManager : ITransactionSessionManager
	{
		/// <summary>
		/// This caps the completed-session history. Once the cap is reached, each removal pushes
		/// out the oldest entry.
		/// </summary>
		const int MaxCompletedTransactionsToTrack = 10;
		/// <summary>
		/// Contains the list of currently active sessions - currently there is only ever likely to be one at a time, but could be multithreaded later!
		/// </summary>
		readonly List<ITransactionSession> _activeSessions;
		/// <summary>
		/// Serve as a store for completed transactions - the idea is for the actual hooks to provide a tracking number - and for all update/status
		/// requests to use this to identify the specific transaction to apply updates/requests to.  For now we only support one active and 10 completed sessions
		/// which could in theory be a threading issue if 10+ requests are made before any are updated, but multithreaded/multisession support is not the point of this
		/// refactoring.
		/// </summary>
		readonly List<ITransactionSession> _completedSessions;
		/// <summary>
		/// The port my RCM is listening on - guess it should be derived from the port setting in the config - but for now its easier to just have the port passed from the creator
		/// </summary>
		readonly int _rcmPort;
		readonly IXpressLink2Processor _xpressLink2Processor;

		public TransactionSessionManager(IXpressLink2Processor xpressLink2Processor, int rcmPort)
		{
			_xpressLink2Processor = xpressLink2Processor;
			_rcmPort = rcmPort;
			_activeSessions = new List<ITransactionSession>();
			_completedSessions = new List<ITransactionSession>();
		}

		/// <summary>
		/// The session is registered as active before its worker starts, so a status or update
		/// request that arrives straight away can find it.
		/// </summary>
		public ITransactionSessionStatus StartNewSession(string xpressLinkParameters)
		{
			ITransactionSession transactionSession = new TransactionSession(GetOriginalId(xpressLinkParameters), xpressLinkParameters, _rcmPort, _xpressLink2Processor);
			_activeSessions.Add(transactionSession);
			transactionSession.SessionWorker.RunWorkerAsync();
			return transactionSession.SessionStatus;
		}

		/// <summary>
		/// Returns false with a null status when the string does not parse to an update request.
		/// </summary>
		public bool RequestSessionUpdate(string updateRequestParameters, out ITransactionSessionStatus status)
		{
			var updateParser = new TransactionSessionUpdateRequestParser();
			var updateRequest = updateParser.GetUpdateRequestFromString(updateRequestParameters);
			if (updateRequest == null)
			{
				status = null;
				return false;
			}
			return RequestSessionUpdate(updateRequest, out status);
		}

		/// <summary>
		/// Only active sessions can be updated. A cancel sent after the session reached Completed is
		/// recorded as Confirmed but still returns false, so the caller sees that it had no effect.
		/// </summary>
		internal bool RequestSessionUpdate(ITransactionSessionUpdateRequest updateRequest, out ITransactionSessionStatus status)
		{
			ITransactionSession transactionSession = findActiveSession(updateRequest.SessionId);
			status = null;
			if (transactionSession == null)
			{
				return false;
			}
			status = transactionSession.SessionStatus;
			var statusUpdate = updateRequest as SessionStatusUpdate;
			if (statusUpdate != null)
			{
				transactionSession.SessionStatus.SessionState = statusUpdate.SessionState;
				return true;
			}
			var cancelationUpdate = updateRequest as SessionCancelationUpdate;
			if (cancelationUpdate != null)
			{
				if (transactionSession.SessionStatus.SessionState == TransactionSessionStates.Completed)
				{
					transactionSession.SessionStatus.SessionCancelationState = TransactionSessionCancelationStates.Confirmed;
					return false;
				}
				transactionSession.SessionStatus.SessionCancelationState = cancelationUpdate.CancelationState;
				return true;
			}
			return false;
		}

		/// <summary>
		/// Active sessions are checked before completed ones, so if both lists hold an id, the
		/// active entry is returned.
		/// </summary>
		public ITransactionSessionStatus GetSessionStatus(string sessionId)
		{
			var session = findActiveSession(sessionId);
			if (session == null)
			{
				session = findCompletedSession(sessionId);
			}
			if (session != null)
			{
				return session.SessionStatus;
			}
			return null;
		}

		/// <summary>
		/// Returns at once when no active session matches. Otherwise it blocks until the session's
		/// completion handle is signalled.
		/// </summary>
		public void WaitForSessionExit(string sessionId)
		{
			var transactionSession = findActiveSession(sessionId);
			if (transactionSession == null)
			{
				return;
			}
			transactionSession.SessionCompleteWaitHandle.WaitOne();
		}

		/// <summary>
		/// Gives an empty string when no active session matches, so the result must be read before
		/// RemoveSession.
		/// </summary>
		public string GetSessionResult(string sessionId)
		{
			var session = findActiveSession(sessionId);
			return session == null ? String.Empty : session.SessionResults;
		}

		/// <summary>
		/// The session is marked Removed and archived before it leaves the active list, so Status
		/// can still find it afterwards.
		/// </summary>
		public void RemoveSession(string sessionId)
		{
			ITransactionSession session = findActiveSession(sessionId);
			if (session != null)
			{
				session.SessionStatus.SessionState = TransactionSessionStates.Removed;
				updateCompltedSessionList(session);
			}
			_activeSessions.RemoveAll(t => t.SessionId == sessionId);
		}


		/// <summary>
		/// Uses the OTK parameter as the caller-visible id. When it is missing, every session
		/// shares the same fallback id.
		/// </summary>
		internal static string GetOriginalId(string xpressLinkParameters)
		{
			string id = EdgeExpressUtilities.ParseEdgeExpressParameter(xpressLinkParameters, "OTK");
			if (String.IsNullOrWhiteSpace(id))
			{
				id = "SessionIdNotSpecified";
			}
			return id;
		}

		/// <summary>
		/// Matches either the generated SessionId or the caller's original identifier.
		/// </summary>
		private ITransactionSession findActiveSession(string sessionId)
		{
			return _activeSessions.FirstOrDefault(s => s.OriginalSessionIdentifier == sessionId || s.SessionId == sessionId);
		}

		private ITransactionSession findCompletedSession(string sessionId)
		{
			return _completedSessions.FirstOrDefault(s => s.OriginalSessionIdentifier == sessionId || s.SessionId == sessionId);
		}

		/// <summary>
		/// Drops entries in FIFO order. For example, adding the 11th session removes index 0, so
		/// the count stays at 10.
		/// </summary>
		private void updateCompltedSessionList(ITransactionSession session)
		{
			if (_completedSessions.Count == MaxCompletedTransactionsToTrack)
			{
				_completedSessions.RemoveAt(0);		// Forget the oldest!
			}
			_completedSessions.Add(session);
		}
	}
}
