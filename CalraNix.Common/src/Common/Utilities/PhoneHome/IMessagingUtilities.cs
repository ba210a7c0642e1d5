using System.Collections.Generic;
using Common.Utilities.PhoneHome.Models;

namespace Common.Utilities.PhoneHome
{
    /// <summary>
    /// One message queue between the updater programs.
    /// </summary>
    internal interface IMessagingUtilities
    {
        /// <summary>
        /// Takes up to maximum messages off the queue, without waiting for more.
        /// </summary>
        List<ModelMessageBase> GetMessages(int maximum);

        void SendMessage(ModelMessageBase message);

        void SendModelMessageNotificationMessage(ModelMessageNotification message);
    }
}
