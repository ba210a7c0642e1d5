using Common.Utilities.Utilities;

namespace Common.Utilities.TransactionSessions.UpdateRequests
{
    /// <summary>
    /// Represents a status update request that can be passed between apps
    /// </summary>
    class SessionStatusUpdate : ITransactionSessionUpdateRequest
    {
        /// <summary>
        /// Holds the id of the session the update applies to
        /// </summary>
        private string _sessionId;

        /// <summary>
        /// Gets and sets the session id this status update applies to.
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
        /// Initializes a new instance of the <see cref="SessionStatusUpdate"/> class.
        /// </summary>
        /// <param name="sessionId">The session id.</param>
        public SessionStatusUpdate(string sessionId)
        {
            _sessionId = sessionId;
        }

        /// <summary>
        /// Gets the request string corresponding to the contained request model.
        /// </summary>
        /// <returns></returns>
        public string GetRequestString()
        {
            // Example: "/UpdateRequestType:SessionStatusUpdate /SessionId:abc /SessionState:<enum
            // name>". A SessionId that contains a space or "/" may not parse back the same way.
            return string.Format("/{0}:{1} /{2}:{3} /{4}:{5}"
                , RequestParams.UpdateRequestType
                , UpdateReqestTypes.SessionStatusUpdate
                , RequestParams.SessionId
                , SessionId
                , RequestParams.SessionState
                , SessionState);
        }

        /// <summary>
        /// Not set by the constructor, so it holds the enum's default value until assigned.
        /// </summary>
        public TransactionSessionStates SessionState { get; set; }
    }
}
