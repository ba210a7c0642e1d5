/*
 * Checks TransactionSessionUpdateRequestParser in both directions: a cancelation update turned
 * into its request string parses back to the same type, session id and state, and a status update
 * string parses to SessionStatusUpdate. The theory expects null for a request without a session
 * id, one of an unknown type and one with an unknown session state.
 */
using Common.Utilities.TransactionSessions;
using Common.Utilities.TransactionSessions.UpdateRequests;
using Xunit;

namespace RCM.Tests
{
    public class TransactionSessionUpdateRequestParserTests
    {
        /// <summary>
        /// xUnit builds a new instance for each case, so each test gets its own parser.
        /// </summary>
        private readonly TransactionSessionUpdateRequestParser _parser = new TransactionSessionUpdateRequestParser();

        [Fact]
        public void ParsesTheRequestStringThatAnUpdateWrites()
        {
            var update = new SessionCancelationUpdate("abc-1") { CancelationState = TransactionSessionCancelationStates.Requested };

            var parsed = _parser.GetUpdateRequestFromString(_parser.GetStringFromModel(update));

            var cancelation = Assert.IsType<SessionCancelationUpdate>(parsed);
            Assert.Equal("abc-1", cancelation.SessionId);
            Assert.Equal(TransactionSessionCancelationStates.Requested, cancelation.CancelationState);
            Assert.IsType<SessionStatusUpdate>(_parser.GetUpdateRequestFromString("/UpdateRequestType:SessionStatusUpdate /SessionId:abc-1 /SessionState:Processing"));
        }

        [Theory]
        [InlineData("/UpdateRequestType:SessionCancelationUpdate /CancelationState:Requested")]
        [InlineData("/UpdateRequestType:Unknown /SessionId:abc-1")]
        [InlineData("/UpdateRequestType:SessionStatusUpdate /SessionId:abc-1 /SessionState:Sleeping")]
        public void RejectsABadRequest(string request)
        {
            Assert.Null(_parser.GetUpdateRequestFromString(request));
        }
    }
}
