/*
 * Shows a message in the tray application. The text is wrapped in a display-type notification and
 * sent through the messaging utilities registered as "OeuOutgoingQueue"; nothing is returned to
 * the caller.
 */
using Common.Utilities.PhoneHome;
using Common.Utilities.Logging;
using Ioc = Common.Utilities.Ioc.Container;
using Common.Utilities.PhoneHome.Models;

namespace BravaTo.Utilities
{
    internal class TrayAppMessage : ITrayAppMessage
    {
        private readonly IMessagingUtilities _messagingUtilitiesOutgoing;

        public TrayAppMessage()
        {
            // The "OeuOutgoingQueue" registration selects the outgoing channel; a different name
            // would resolve another messaging instance.
            _messagingUtilitiesOutgoing = Ioc.Get<IMessagingUtilities>("OeuOutgoingQueue");
        }

        public void SendMessageToTrayApp(string message)
        {
            // DisplayMessage marks the notification as text for the tray application to show.
            var messageNotification = new ModelMessageNotification()
            {
                MessageContent = message,
                MessageType = MessageType.DisplayMessage
            };

            _messagingUtilitiesOutgoing.SendModelMessageNotificationMessage(messageNotification);
        }
    }
}
