/*
 * Polls a message queue every 5 seconds and acts on each message: it shows a notification popup,
 * forwards a download request, offers or runs an update, and sends acknowledgments back on a
 * second queue. Timer ticks run on a thread-pool thread and are serialised by a lock, so only one
 * poll runs at a time. Popups are shown synchronously on the WPF dispatcher thread and the poll
 * waits until they close, so while a popup is up the lock stays held and further ticks give up
 * after 500 ms. No polling happens until StartListening is called.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Timers;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Threading;
using Common.Utilities.Ioc;
using Common.Utilities.Logging;
using Common.Utilities.PhoneHome;
using Common.Utilities.PhoneHome.Models;
using CalraNix.Common.Interfaces.Utilities;
using CalraNix.Controls.Notification;
using CalraNix.Helpers;
using NotificationType = Common.Utilities.Controls.Notification.NotificationType;

namespace CalraNix.Classes
{
    internal class MessageHandler
    {
        /// <summary>
        /// The interval is 5000 ms and Elapsed is raised on a thread-pool thread, so ticks can
        /// overlap; _listeningLock filters them.
        /// </summary>
        private System.Timers.Timer _listeningTimer;
        private readonly IUtilities _utilities;
        private readonly IMessagingUtilities _messagingIncoming;
        private readonly IMessagingUtilities _messagingOutgoing;
        private readonly ILogger _logger;

        private object _listeningLock = new object();
        public MessageHandler()
        {
            _utilities = Container.Get<IUtilities>();
            _logger = Container.Get<ILogger>("LoggerForOeu");
            _messagingIncoming = Container.Get<IMessagingUtilities>("OeuOutgoingQueue");
            _messagingOutgoing = Container.Get<IMessagingUtilities>("OeuIncomingQueue");
            _listeningTimer = new System.Timers.Timer(5000);
            _listeningTimer.Elapsed += ListeningTimerOnElapsed;
        }

        private void ListeningTimerOnElapsed(object sender, ElapsedEventArgs e)
        {
            bool lockObtained = false;
            try
            {
                // Waits at most 500 ms for the lock; a tick that fails to get it skips this poll
                // instead of queueing behind the one that is running.
                Monitor.TryEnter(_listeningLock, 500, ref lockObtained);

                if (lockObtained)
                    PollForMessages();
            }
            finally
            {
                // Exits only when TryEnter actually took the lock, since exiting a monitor the
                // thread does not own throws SynchronizationLockException.
                if (lockObtained)
                    Monitor.Exit(_listeningLock);
            }
        }

        internal void StartListening()
        {
            _listeningTimer.Enabled = true;
            _listeningTimer.Start();
        }
        internal void StopListenting()
        {
            _listeningTimer.Enabled = true;
            _listeningTimer.Stop();
        }


        private void PollForMessages()
        {
            var messages = _messagingIncoming.GetMessages(5);

            HandleMessages(messages);
        }


        private void HandleMessages(IEnumerable<ModelMessageBase> messages)
        {
            // A null batch is ignored; each message is handled inside its own try, so one failure
            // is logged and the remaining messages still run.
            if (messages != null)
            {
                foreach (var message in messages)
                {
                    try
                    {
                        var dataMessage = message as ModelMessageNotification;
                        // Every handler receives the notification-typed view of the message;
                        // message types not listed in the switch are ignored.
                        switch (message.MessageType)
                        {
                            case MessageType.DisplayMessage:
                                HandleDisplayMessage(dataMessage);
                                break;

                            case MessageType.DownloadReq:
                                SendDownloadReqest(dataMessage);
                                break;

                            case MessageType.UpdateRun:
                                HandleUpdateRunMessage(dataMessage);
                                break;

                            case MessageType.UpdateExecution:
                                HandelUpdateExecution(dataMessage);
                                break;
                        }
                    }
                    catch (Exception exception)
                    {
                        _logger.LogException(exception, true);
                    }
                }
            }
        }
        private void HandleDisplayMessage(ModelMessageNotification message)
        {
            // Invoke is synchronous: the polling thread, still holding _listeningLock, blocks
            // until this delegate returns, which happens only after the popup closes.
            System.Windows.Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
            {
                var customPopup = new Controls.Notification.NotificationPopup("Message From TelriLin", message.MessageContent, NotificationType.Information)
                {
                    SecondsToDisplay = 20
                };
                // A close by the user sends an AcknowledgmentRequest carrying this message's ID
                // over the outgoing queue.
                customPopup.ClosedByUser += (sender, args) =>
                    SendMessageAcknowledgment(message.MessageId, ReportingInType.AcknowledgmentRequest);
                NotificationPopupHelper.StyleNotificationPop(ref customPopup);
                customPopup.Show();
                _logger.Log($"OEU notification message displayed as - {message.MessageContent}");
                // Keeps the dispatcher delegate running while the popup is shown, pumping Windows
                // messages with DoEvents so the popup stays responsive and pausing 10 ms per pass;
                // exceptions from the pump are swallowed, so the loop ends only when IsDisplayed
                // turns false.
                while (customPopup.IsDisplayed)
                {
                    try
                    {
                        System.Windows.Forms.Application.DoEvents();
                        SpinWait(10);
                    }
                    catch { }
                }



            }));
        }

        private void HandleUpdateRunMessage(ModelMessageNotification message)
        {
            System.Windows.Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
            {
                // Closing this popup sends a PostponeRequest, while clicking its link runs
                // HandelUpdateExecution, which acknowledges only if the package directory exists.
                var customPopup = new Controls.Notification.NotificationPopup("Message From TelriLin", message.MessageContent,
                        "Click here to Run Update", NotificationType.Warning, null)
                {
                    
                    UserCloseOnly = true,
                    CloseOnHyperlinkClick = true,
                };

                customPopup.ClosedByUser += (sender, args) => SendMessageAcknowledgment(message.MessageId, ReportingInType.PostponeRequest);
                customPopup.HyperlinkClicked += (sender, args) =>
                {
                    HandelUpdateExecution(message);
                };
                NotificationPopupHelper.StyleNotificationPop(ref customPopup);
                customPopup.Show();

                _logger.Log($"OEU notification displayed as - {message.MessageContent}");

                while (customPopup.IsDisplayed)
                {
                    try
                    {
                        System.Windows.Forms.Application.DoEvents();
                        SpinWait(10);
                    }
                    catch (Exception)
                    {
                    }
                }

            }));
        }

        /// <summary>
        /// Blocks the calling thread for the given time by waiting on a new event that is never
        /// set, so WaitAny always returns after the timeout, for example 10 ms.
        /// </summary>
        internal virtual void SpinWait(int milliseconds)
        {
            WaitHandle.WaitAny( new[] {new ManualResetEvent(false)}, milliseconds);
        }


        /// <summary>
        /// Forwards the notification's ID, path, content and product as a DownloadRequest on the
        /// outgoing queue; no local work is done.
        /// </summary>
        internal void SendDownloadReqest(ModelMessageNotification message)
        {
            var dataOut = new ModelMessageReportingIn
            {
                MessageId = message.MessageId,
                ReportingInType = ReportingInType.DownloadRequest,
                Path = message.Path,
                MessageContent = message.MessageContent,
                MessageProduct = message.MessageProduct
            };

            _messagingOutgoing.SendMessage(dataOut);
        }

        void HandelUpdateExecution(ModelMessageNotification message)
        {
            // The update runs only when message.Path names an existing directory; otherwise the
            // path is logged and no acknowledgment is sent, so the sender gets no reply.
            if (System.IO.Directory.Exists(message.Path))
            {
                _utilities.ExecuteUpdate(message);
                _logger.Log($"Downloaded package path exists and executing update : {message.MessageContent}");
                SendMessageAcknowledgment(message.MessageId, ReportingInType.AcknowledgmentRequest);
            }
            else
            {
                _logger.Log($"Downloaded package path does not exist - {message.Path}");
            }
        }

        /// <summary>
        /// Sends a reply carrying only the message ID and the reporting type; it serves both
        /// acknowledgments and postpones.
        /// </summary>
        void SendMessageAcknowledgment(string messageId, ReportingInType reportingInType)
        {
            var dataOut = new ModelMessageReportingIn
            {
                MessageId = messageId,
                ReportingInType = reportingInType,
            };
            _logger.Log($"Local database updated for the notification acknowledgment for Message ID : {dataOut.MessageId}");
            _messagingOutgoing.SendMessage(dataOut);

        }
    }
}
