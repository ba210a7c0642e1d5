using System.Runtime.Serialization;

namespace Common.Utilities.TransactionSessions
{
    /// <summary>
    /// Only members marked DataMember are serialized, and the enum values go over the wire by name.
    /// </summary>
    [DataContract]
    public class TransactionSessionStatus : ITransactionSessionStatus
    {
        private string _sessionId;

        /// <summary>
        /// Gets and sets the session id associated wit this status
        /// </summary>
        /// <value>
        /// The session id.
        /// </value>
        [DataMember]
        public string SessionId
        {
            get { return _sessionId; }
            set { _sessionId = value; }
        }

        /// <summary>
        /// Defaults to the first member of the enum until it is set.
        /// </summary>
        private TransactionSessionStates _sessionState;

        /// <summary>
        /// Gets and sets the session state.
        /// </summary>
        /// <value>
        /// The session state.
        /// </value>
        [DataMember]
        public TransactionSessionStates SessionState
        {
            get { return _sessionState; }
            set { _sessionState = value; }
        }

        private TransactionSessionCancelationStates _sessionCancelationState;

        /// <summary>
        /// Gets and sets the session cancelation state.
        /// </summary>
        /// <value>
        /// The session cancelation state.
        /// </value>
        [DataMember]
        public TransactionSessionCancelationStates SessionCancelationState
        {
            get { return _sessionCancelationState; }
            set { _sessionCancelationState = value; }
        }
    }
}
