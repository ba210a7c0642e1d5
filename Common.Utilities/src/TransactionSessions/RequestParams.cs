/*
 * Key names and update-type values shared by the update classes, which write "/Key:value" pairs,
 * and the parser, which matches them.
 */
namespace Common.Utilities.TransactionSessions
{
    class RequestParams
    {
        public const string SessionId = "SessionId";
        /// <summary>
        /// When a session id is also present, the parser treats this key's presence as a
        /// cancelation request and ignores its value.
        /// </summary>
        public const string CancelTransaction = "CancelTransaction";
        public const string UpdateRequestType = "UpdateRequestType";
        public const string CancelationState = "CancelationState";
        public const string SessionState = "SessionState";

    }
    class UpdateReqestTypes
    {
        public const string SessionCancelationUpdate = "SessionCancelationUpdate";
        public const string SessionStatusUpdate = "SessionStatusUpdate";
    }
}
