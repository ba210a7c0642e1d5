using System;
using System.Collections.Generic;
using Common.Utilities.TransactionSessions.UpdateRequests;

namespace Common.Utilities.TransactionSessions
{
    class TransactionSessionUpdateRequestParser
    {
        /// <summary>
        /// Gets an <see cref="ITransactionSessionUpdateRequest"/> from the given requestString. If the string is valid.
        ///  If the it is an invalid string, the method returns null.
        /// </summary>
        /// <param name="requestString">The request string.</param>
        /// <returns></returns>
        public ITransactionSessionUpdateRequest GetUpdateRequestFromString(string requestString)
        {
            // First validate string
            if (string.IsNullOrWhiteSpace(requestString))
            {
                return null;
            }
            // Next convert the string into a dictionary of parameters and values
            var parameters = Utilities.ParseXpressLinkFormat.GetParameters(requestString);

            // make sure the string has a session id
            string sessionId;
            // A request without a SessionId is always rejected, whatever its type.
            if (parameters.ContainsKey(RequestParams.SessionId))
            {
                sessionId = parameters[RequestParams.SessionId];
            }
            else
            {
                return null;
            }

            // this property is deprecated
            if (parameters.ContainsKey(RequestParams.CancelTransaction))
            {
                return new SessionCancelationUpdate(sessionId) { CancelationState = TransactionSessionCancelationStates.Requested };
            }

            if (parameters.ContainsKey(RequestParams.UpdateRequestType))
            {
                // The match is exact and case-sensitive.
                switch (parameters[RequestParams.UpdateRequestType])
                {
                    case UpdateReqestTypes.SessionCancelationUpdate:
                        return CreateCancelationUpdateFromRequest(parameters, sessionId);

                    case UpdateReqestTypes.SessionStatusUpdate:
                        return CreateSessionStatusUpdateFromRequest(parameters, sessionId);

                    default:
                        // if the string is not a valid kind of reuest then return null
                        return null;
                }
            }
            // if the string is not a valid kind of reuest then return null
            return null;
        }

        internal SessionCancelationUpdate CreateCancelationUpdateFromRequest(Dictionary<string, string> parameters, string sessionId)
        {
            // A missing or unparseable state returns null instead of falling back to a default.
            if (parameters == null || string.IsNullOrWhiteSpace(sessionId))
            {
                return null;
            }

            if (!parameters.ContainsKey(RequestParams.CancelationState))
            {
                return null;
            }

            TransactionSessionCancelationStates state;
            // Enum.TryParse also accepts a numeric string, and it accepts numbers that match no
            // defined member.
            if (!Enum.TryParse<TransactionSessionCancelationStates>(parameters[RequestParams.CancelationState], out state))
            {
                return null;
            }

            return new SessionCancelationUpdate(sessionId) { CancelationState = state };
        }

        internal SessionStatusUpdate CreateSessionStatusUpdateFromRequest(Dictionary<string, string> parameters, string sessionId)
        {
            if (parameters == null || string.IsNullOrWhiteSpace(sessionId))
            {
                return null;
            }
            if (!parameters.ContainsKey(RequestParams.SessionState))
            {
                return null;
            }
            TransactionSessionStates state;
            // The same parse rules as for cancellation apply: numeric strings pass, even undefined
            // ones.
            if (!Enum.TryParse<TransactionSessionStates>(parameters[RequestParams.SessionState], out state))
            {
                return null;
            }

            return new SessionStatusUpdate(sessionId) { SessionState = state };
        }

        public string GetStringFromModel(ITransactionSessionUpdateRequest requestModel)
        {
            if (requestModel == null)
            {
                // A null model gives an empty string, not null.
                return string.Empty;
            }

            return requestModel.GetRequestString();
        }
    }
}
