/*
 * Polls one messaging instance on a background thread and acts on each notification. Display
 * messages and update prompts appear as popups on the WPF dispatcher, download requests are
 * forwarded as reporting-in messages, and update-execute messages run the update when its package
 * directory exists. Acknowledgments and download reports go out through a second messaging
 * instance. StartListening must run before StopListenting, which clears the loop flag and aborts
 * the thread.
 */
using System;
using System.Windows;
using System.IO;
using CalraNix.Common.Interfaces.Utilities;
using Common.Utilities.PhoneHome.Models;
using Common.Utilities.PhoneHome;
using CalraNix.Controls.Notification;
using CalraNix.Helpers;
using System.Collections.Generic;
using System.Threading;
using Common.Utilities.Ioc;
using Common.Utilities.Logging;

namespace CalraNix.Classes
{
    /// <summary>
    /// Object responsible for messaging
    /// </summary>
    internal class MessageHandler
    {
        private Thread _listeningThread;
        /// <summary>
        /// Loop condition for PollForMessages. Nothing sets it back to true after StopListenting,
        /// so a later StartListening would start a loop that exits at once.
        /// </summary>
        private bool _runThreads = true;
        private readonly IUtilities _utilities;
        private readonly IMessagingUtilities _messagingIncoming;
        private readonly IMessagingUtilities _messagingOutgoing;
        private readonly ILogger _logger;

        /// <summary>
        /// Dependencies come from the IoC container by key. Messages are read from the instance
        /// registered as "OeuOutgoingQueue", and replies go to the one registered as
        /// "OeuIncomingQueue".
        /// </summary>
        public MessageHandler()
        {
            _utilities = Container.Get<IUtilities>();
            _logger = Container.Get<ILogger>("LoggerForOeu");
            _messagingIncoming = Container.Get<IMessagingUtilities>("OeuOutgoingQueue");
            _messagingOutgoing = Container.Get<IMessagingUtilities>("OeuIncomingQueue");
        }
        /// <summary>
        /// Start the separate thread that listens for messages
        /// </summary>
        internal void StartListening()
        {
            _listeningThread = new Thread(PollForMessages);
            _listeningThread.Start();
        }

        /// <summary>
        /// Stop the listening thread
        /// </summary>
        internal void StopListenting()
        {
            _runThreads = false;
            // _listeningThread is null until StartListening runs, so calling this first throws.
            // Abort ends the thread without waiting for the current wait or handling pass to
            // finish.
            _listeningThread.Abort();
        }

        /// <summary>
        /// Check for messages every 5 sec
        /// </summary>
        private void PollForMessages()
        {
            while (_runThreads)
            {
                // Handling runs before the 5000 ms pause and can block while a popup stays open.
                // Polls are therefore at least five seconds apart rather than on a fixed schedule.
                HandleMessages(_messagingIncoming.GetMessages(5));
                SpinWait(5000);
            }
        }

        private void HandleMessages(IEnumerable<ModelMessageBase> messages)
        {
            // A null batch is skipped.
            if (messages == null) return;
            foreach (var message in messages)
            {
                var mess = message as ModelMessageNotification;
                // Only these four types are handled; any other MessageType is ignored with no log
                // entry or acknowledgment.
                switch (message.MessageType)
                {
                    case MessageType.Display:
                        HandleDisplayMessage(mess);
                        break;
                    case MessageType.DownloadRequest:
                        SendDownloadReqest(mess);
                        break;
                    case MessageType.UpdateRunRequest:
                        HandleUpdateRunMessage(mess);
                        break;
                    case MessageType.UpdateRunExecute:
                        HandelUpdateExecution(mess);
                        break;
                }
            }
        }

        private void HandleDisplayMessage(ModelMessageNotification message)
        {
            // Invoke is synchronous, so the polling thread stays blocked here until the popup
            // closes, and later messages in the batch wait.
            System.Windows.Application.Current.Dispatcher.Invoke(
                    System.Windows.Threading.DispatcherPriority.Normal, (Action)(() =>
                    {
                        var notification = new NotificationPopup(
                            "Message From TelriLin",
                            message.MessageContent,
                            NotificationType.Information)
                        {
                            SecondsToDisplay = 20
                        };

                        {
                            // This is the only acknowledgment this method sends, and it goes out
                            // only from the ClosedByUser event.
                            notification.ClosedByUser += (sender, args) =>
                            {
                                SendMessageAcknowledgment(message.MessageId, ReportingInType.DisplayNotification);
                            };
                        }
                        NotificationPopupHelper.StyleNotificationPop(ref notification);
                        notification.Show();
                        _logger.Log("OEU notification message displayed as - " + message.MessageContent);
                        // Keeps this dispatcher callback running while the popup is displayed.
                        // Each pass pumps pending messages with DoEvents and pauses 10 ms.
                        // Exceptions are swallowed so the loop continues until IsDisplayed turns
                        // false.
                        while (notification.IsDisplayed)
                        {
                            try
                            {
                                System.Windows.Forms.Application.DoEvents();
                                SpinWait(10);
                            }
                            catch
                            {
                            }
                        }
                    }));

        }

        private void HandleUpdateRunMessage(ModelMessageNotification message)
        {
            System.Windows.Application.Current.Dispatcher.Invoke(
                    System.Windows.Threading.DispatcherPriority.Normal, (Action)(() =>
                    {
                        var notification = new NotificationPopup(
                            "Message From TelriLin",
                            message.MessageContent,
                            "Click here to Run Update",
                            NotificationType.Warning, null)
                        {
                            UserCloseOnly = true,
                            CloseOnHyperlinkClick = true,
                        };

                        {
                            // Closing the popup reports UpdateExecuted. Clicking the link runs
                            // HandelUpdateExecution, which reports DisplayNotification only if the
                            // package directory exists.
                            notification.ClosedByUser += (sender, args) =>
                            {
                                SendMessageAcknowledgment(message.MessageId, ReportingInType.UpdateExecuted);
                            };
                            notification.HyperlinkClicked += (sender, args) =>
                            {
                                HandelUpdateExecution(message);
                            };
                        }
                        NotificationPopupHelper.StyleNotificationPop(ref notification);
                        notification.Show();
                        _logger.Log("OEU notification displayed as - " + message.MessageContent);
                        while (notification.IsDisplayed)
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
        /// Wait a set amount of time, must run in non-UI (Dispatcher)
        /// thread
        /// </summary>
        /// <param name="milliseconds"></param>
        internal virtual void SpinWait(int milliseconds)
        {
            // Nothing else can set this new unsignaled event, so WaitAny always returns after the
            // timeout, giving a plain delay. The method is virtual, so a subclass can replace it.
            var waitHandles = new[] { new ManualResetEvent(false) };
            WaitHandle.WaitAny(waitHandles, milliseconds);
        }

        internal void SendDownloadReqest(ModelMessageNotification message)
        {
            // Copies the id, path, content and product into a DownloadRequest report; apart from
            // sending it, nothing is done locally.
            var downloadReport = new ModelMessageReportingIn
            {
                MessageId = message.MessageId,
                ReportingInType = ReportingInType.DownloadRequest,
                Path = message.Path,
                MessageContent = message.MessageContent,
                MessageProduct = message.MessageProduct
            };
            _messagingOutgoing.SendMessage(downloadReport);
        }

        private void HandelUpdateExecution(ModelMessageNotification message)
        {
            // Directory.Exists returns false for a null, empty or missing path. In that case the
            // update is skipped with a warning and no acknowledgment is sent.
            if (!Directory.Exists(message.Path))
            {
                _logger.Log("Downloaded package path does not exist - " + message.Path, LoggingLevel.Warning);
                return;
            }

            // Runs on the polling thread for UpdateRunExecute messages, or on the dispatcher
            // thread when reached from the popup link.
            _utilities.ExecuteUpdate(message);
            _logger.Log(
                "Downloaded package path exists and executing update : " + message.MessageContent);
            // Sent only after ExecuteUpdate returns, so nothing is acknowledged if it throws.
            SendMessageAcknowledgment(message.MessageId, ReportingInType.DisplayNotification);
        }



        private void SendMessageAcknowledgment(string messageId, ReportingInType reportingInType)
        {
            var acknowledgment = new ModelMessageReportingIn()
            {
                MessageId = messageId,
                ReportingInType = reportingInType
            };
            // Logs before sending, so the entry appears even if SendMessage fails.
            _logger.Log(
                "Local database updated for the notification acknowledgment for Message ID : " + acknowledgment.MessageId);
            _messagingOutgoing.SendMessage(acknowledgment);
        }
    }
}
