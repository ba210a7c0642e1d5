/*
 * Runs one transaction on a background thread. The constructor generates a GUID session id,
 * appends RCM cancel support, port and session id to the request parameters, and marks the status
 * Initializing. When the caller starts SessionWorker, it passes the parameters to the XpressLink2
 * processor, moves the status through Processing to Completed and stores the reply text. Its
 * completion sets SessionCompleteWaitHandle so waiters can read SessionResults. UpdateSession lets
 * other callers overwrite the cancelation or session state of the same status object while the
 * worker runs.
 */
using System;
using System.ComponentModel;
using System.Threading;
using System.Xml;
using NORNEZA.Services.Interfaces;
using Common.Utilities.TransactionSessions;

namespace NORNEZA.Services.Implementations
{
    internal class TransactionSession : ITransactionSession
    {
        private readonly string _sessionId;
        /// <summary>
        /// This is the identifier supplied by the caller; it is kept alongside the generated
        /// _sessionId.
        /// </summary>
        private readonly string _originalSessionIdentifier;
        private readonly ITransactionSessionStatus _sessionStatus;
        private readonly BackgroundWorker _sessionWorker;
        private readonly EventWaitHandle _sessionCompleteWaitHandle;
        private readonly IXpressLink2Processor _xpressLink2Processor;
        private readonly string _xpressLinkParams;
        private string _sessionResults;


        public string SessionId
        {
            get { return _sessionId; }
        }

        public string OriginalSessionIdentifier
        {
            get { return _originalSessionIdentifier; }
        }

        public string SessionResults
        {
            get { return _sessionResults; }
        }

        public ITransactionSessionStatus SessionStatus
        {
            get { return _sessionStatus; }
        }

        public BackgroundWorker SessionWorker
        {
            get { return _sessionWorker; }
        }

        public EventWaitHandle SessionCompleteWaitHandle
        {
            get { return _sessionCompleteWaitHandle; }
        }


        public TransactionSession(string originalSessionIdentifier, string xpressLinkParams, int rcmPort, IXpressLink2Processor xpressLink2Processor)
        {
            // It is a manual-reset event, so once it is set it stays signaled and releases every
            // present and later waiter.
            _sessionCompleteWaitHandle = new ManualResetEvent(false);

            _sessionWorker = new BackgroundWorker();
            _sessionWorker.DoWork += _sessionWorker_DoWork;
            _sessionWorker.RunWorkerCompleted += _sessionWorker_RunWorkerCompleted;

            _originalSessionIdentifier = originalSessionIdentifier;
            // The generated id is also written into the processor parameters below, which links
            // the running transaction to this session.
            _sessionId = Guid.NewGuid().ToString();

            _xpressLink2Processor = xpressLink2Processor;

            try
            {
                var doc = new XmlDocument();
                // With no resolver, the parser does not fetch external resources while loading the
                // parameters.
                doc.XmlResolver = null;
                doc.LoadXml(xpressLinkParams);

                var root = doc.DocumentElement;

                // The element stays empty and acts as a flag. For example,
                // "<REQUEST><AMOUNT>1</AMOUNT></REQUEST>" with port 21113 becomes
                // "<REQUEST><AMOUNT>1</AMOUNT><SUPPORTRCMCANCEL
                // /><RCMPORT>21113</RCMPORT><RCMSESSIONID>{guid}</RCMSESSIONID></REQUEST>".
                var supportRcmCancel = doc.CreateElement("SUPPORTRCMCANCEL");
                var rcmPortEl = doc.CreateElement("RCMPORT");
                var rcmSessionId = doc.CreateElement("RCMSESSIONID");

                // InnerXml is enough here because a port number and a GUID string contain no
                // markup characters.
                rcmPortEl.InnerXml = rcmPort.ToString();
                rcmSessionId.InnerXml = _sessionId;

                root.AppendChild(supportRcmCancel);
                root.AppendChild(rcmPortEl);
                root.AppendChild(rcmSessionId);

                // Only the root element is kept, so any XML declaration in the input is dropped.
                _xpressLinkParams = root.OuterXml;
            }
            catch (XmlException)
            {
                // Input that is not XML, including an empty string, is treated as command-line
                // style switches. For example, "/TRANSACTIONTYPE:SALE" becomes
                // "/TRANSACTIONTYPE:SALE /SUPPORTRCMCANCEL /RCMPORT:21113 /RCMSESSIONID:{guid}".
                _xpressLinkParams = string.Format("{0} /SUPPORTRCMCANCEL /RCMPORT:{1} /RCMSESSIONID:{2}", xpressLinkParams, rcmPort, _sessionId);
            }


            _sessionResults = string.Empty;

            _sessionStatus = new TransactionSessionStatus()
                             {
                                 SessionCancelationState = TransactionSessionCancelationStates.None,
                                 SessionState = TransactionSessionStates.Initializing,
                                 SessionId = _sessionId
                             };
        }

        private void _sessionWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            // This runs on the worker thread. If Process throws, the state stays Processing and
            // BackgroundWorker hands the exception to RunWorkerCompleted.
            _sessionStatus.SessionState = TransactionSessionStates.Processing;
            _sessionResults = _xpressLink2Processor.Process(_xpressLinkParams);
            // Any SessionState that UpdateSession set while Process was running is overwritten
            // with Completed here.
            _sessionStatus.SessionState = TransactionSessionStates.Completed;
            e.Result = SessionStatus;
        }

        private void _sessionWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Completion fires whether DoWork succeeded or threw, so waiters are released in both
            // cases.
            _sessionCompleteWaitHandle.Set();
        }

        public bool UpdateSession(ITransactionSessionUpdateRequest updateRequest)
        {
            // A null request changes nothing. Request types other than the two update classes
            // below also leave the status untouched.
            if (updateRequest == null)
                return false;

            if (updateRequest is Common.Utilities.TransactionSessions.UpdateRequests.SessionCancelationUpdate)
            {
                _sessionStatus.SessionCancelationState = ((Common.Utilities.TransactionSessions.UpdateRequests.SessionCancelationUpdate)updateRequest).CancelationState;
            }
            else if (updateRequest is Common.Utilities.TransactionSessions.UpdateRequests.SessionStatusUpdate)
            {
                _sessionStatus.SessionState = ((Common.Utilities.TransactionSessions.UpdateRequests.SessionStatusUpdate)updateRequest).SessionState;
            }

            return false;
        }
    }
}
