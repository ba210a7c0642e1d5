/*
 * Watches a transaction session for a cancellation request from a local status service and passes
 * it on to the pin pad. Normally StartMonitor polls on a BackgroundWorker every 200 ms until
 * StopMonitor clears the flag. When RunningThroughUnitTests is set, it checks once on the calling
 * thread instead. Each check fetches the session status; when cancellation is requested, it
 * reports Canceling, asks the pin pad to cancel, then reports Confirmed or Failed through
 * SendUpdate.
 */
using System.ComponentModel;
using System.Xml.Serialization;
using Common.Utilities;
using Common.Utilities.CommonImplementations;
using Common.Utilities.CommonInterfaces;
using Common.PhoneHomeService;
using Common.Utilities.TransactionSessions;
using Common.Utilities.TransactionSessions.UpdateRequests;
using VelraLio.Hardware.PinPad;
using VelraLio.Transactions;

namespace VelraLio.XpressLink2.Interfaces
{
    internal class ProcessMonitor : IProcessMonitor
    {
        /// <summary>
        /// The {0} placeholder takes the port. The constructor formats it once, so any value
        /// assigned afterwards must already be a complete address.
        /// </summary>
        internal string UpdateAddress = "https://device-bridge.example:{0}/RcmService.svc/Update";
        internal string StatusAddress = "https://device-bridge.example:{0}/RcmService.svc/Status";
        /// <summary>
        /// Has an effect only if set before StartMonitor is called.
        /// </summary>
        internal bool RunningThroughUnitTests = false;

        internal string SessionId;

        private readonly IProcessHelper _processHelper;
        private readonly IPinPadDevice2 _ppd;
        private readonly IHttpCommunication _httpCommunication;
        /// <summary>
        /// Declared volatile so the worker loop sees the false written by StopMonitor from another
        /// thread.
        /// </summary>
        private volatile bool _pollForStatus;
        private BackgroundWorker _workerToListenOn;

        public ProcessMonitor(IPinPadDevice2 pinPad, IProcessHelper processHelper, int portToPostTo,
            string sessionId)
            : this(new HttpCommunication(), pinPad, processHelper, portToPostTo, sessionId)
        {
        }

        public ProcessMonitor(IHttpCommunication httpCommunication, IPinPadDevice2 pinpad, IProcessHelper processHelper, int portToPostTo, string sessionId)
        {
            _httpCommunication = httpCommunication;
            _ppd = pinpad;
            _processHelper = processHelper;
            SessionId = sessionId;

            // A port of 8443, for example, gives the same address with 8443 where the placeholder
            // was.
            UpdateAddress = string.Format(UpdateAddress, portToPostTo);
            StatusAddress = string.Format(StatusAddress, portToPostTo);
        }

        public void StartMonitor()
        {
            if (!RunningThroughUnitTests)
            {
                _pollForStatus = true;
                _workerToListenOn = new BackgroundWorker();

                _workerToListenOn.DoWork += (sender, args) =>
                {
                    StartUpListeningThread();
                };

                _workerToListenOn.RunWorkerAsync();
            }
            else
            {
                CheckForUpdate();
            }
        }

        private void StartUpListeningThread()
        {
            // The flag is tested once per pass, so a stop takes effect only after the current
            // check and its sleep finish.
            while (_pollForStatus)
            {
                CheckForUpdate();
                _processHelper.ThreadSleep(200);
            }
        }

        private void CheckForUpdate()
        {
            string response;
            var urlToPost = "?callback=jsonpResponse&sessionId=" + SessionId;
            var getResponse = _httpCommunication.Get(urlToPost, StatusAddress, ContentType.FormUrlEncoded, out response);

            // A failed request, an empty body or a body that doesn't parse into a status ends the
            // check quietly, and the next poll tries again.
            if (getResponse && !string.IsNullOrWhiteSpace(response))
            {
                response = _httpCommunication.unwrapResponse(response);
                var status = response.JsonStringToObject<TransactionSessionStatus>();
                if (status == null)
                {
                    return;
                }

                if (status.SessionCancelationState == TransactionSessionCancelationStates.Requested)
                {
                    // Canceling is reported before SetCancel runs and the final Confirmed or
                    // Failed state only afterwards, so the service receives the states in that
                    // order.
                    ITransactionSessionUpdateRequest cancelUpdate = new SessionStatusUpdate(SessionId) { SessionState = TransactionSessionStates.Canceling };
                    SendUpdate(cancelUpdate);

                    var result =  _ppd.SetCancel();

                    ITransactionSessionUpdateRequest cancelationUpdate = new SessionCancelationUpdate(SessionId)
                    { CancelationState = result ? TransactionSessionCancelationStates.Confirmed : TransactionSessionCancelationStates.Failed };
                    SendUpdate(cancelationUpdate);
                }
            }
        }

        public void SendUpdate(ITransactionSessionUpdateRequest update)
        {
            string response;
            var urlToPost = "?callback=jsonpResponse&updateParameters=" + update.GetRequestString();
            // Both the success flag and the reply are ignored, so a failed update goes unnoticed
            // here.
            _httpCommunication.Get(urlToPost, UpdateAddress, ContentType.FormUrlEncoded, out response);
        }

        public void StopMonitor()
        {
            // Only clears the flag. The worker exits at its next loop test, and nothing waits for
            // it to finish.
            _pollForStatus = false;
        }
    }
}
