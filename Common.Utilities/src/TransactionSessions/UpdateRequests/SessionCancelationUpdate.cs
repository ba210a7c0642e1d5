using Common.Utilities.Utilities;

namespace Common.Utilities.TransactionSessions.UpdateRequests
{
    /// <summary>
    /// Represents a cancelation update request that can be passed between apps
    /// </summary>
    class SessionCancelationUpdate : ITransactionSessionUpdateRequest
    {
        /// <summary>
        /// Holds the id of the session the update applies to
        /// </summary>
        private string _sessionId;

        /// <summary>
        /// Gets and sets the session id this cancelation update applies to.
        /// </summary>
        /// <value>
        /// The session id.
        /// </value>
        public string SessionId
        {
            get { return _sessionId; }
            set { _sessionId = value; }
        }
        /// <summary>
        /// Initializes a new instance of the <see cref="SessionCancelationUpdate" /> class.
        /// </summary>
        /// <param name="sessionId">The session id.</param>
        public SessionCancelationUpdate(string sessionId)
        {
            _sessionId = sessionId;
        }

        /// <summary>
        /// Gets the request string corresponding to the contained request model.
        /// </summary>
        /// <returns></returns>
        public string GetRequestString()
        {
            // Produces "/UpdateRequestType:SessionCancelationUpdate /SessionId:<id>
            // /CancelationState:<enum name>", which the parser reads back through its
            // CancelationState branch.
            return string.Format("/{0}:{1} /{2}:{3} /{4}:{5}"
                , RequestParams.UpdateRequestType
                , UpdateReqestTypes.SessionCancelationUpdate
                , RequestParams.SessionId
                , SessionId
                , RequestParams.CancelationState
                , CancelationState);
        }

        /// <summary>
        /// Gets and sets the cancelation state to assign to the session the update applies to.
        /// </summary>
        /// <value>
        /// The cancelation state.
        /// </value>
        public TransactionSessionCancelationStates CancelationState { get; set; }
    }
}
