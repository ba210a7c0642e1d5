using System;
using System.Collections.Generic;
using System.IO;
using System.Messaging;
using System.Xml.Serialization;
using Common.Utilities.CommonInterfaces;
using Common.Utilities.PhoneHome.Models;
using Newtonsoft.Json;

namespace Common.Utilities.PhoneHome
{
    /// <summary>
    /// A private message queue of this machine (.\private$\&lt;hubHost&gt;). Each message's body is its
    /// model written as text by the formater, its label the model's type name, so GetMessages hands
    /// back the same model types that were sent. Persistent messages survive a restart of the queue
    /// service.
    /// </summary>
    internal class MessagingUtilities : IMessagingUtilities
    {
        private static readonly Type[] ModelTypes =
        {
            typeof(ModelMessageBase), typeof(ModelMessageNotification), typeof(ModelMessageReportingIn), typeof(ModelEzUpdateMessage)
        };

        private readonly IMessageQueue _messageQueue;
        private readonly MessageFormater _messageFormater;
        private readonly bool _persistent;
        private readonly string _queuePath;

        /// <summary>
        /// Binds the queue it is handed to this queue's path; bodies are read as the text they were sent as.
        /// </summary>
        public MessagingUtilities(string hubHost, MessageFormater messageFormater, IMessageQueue messageQueue, bool persistent = true)
        {
            _queuePath = @".\private$\" + hubHost;
            _messageFormater = messageFormater;
            _persistent = persistent;
            _messageQueue = messageQueue;
            _messageQueue.Path = _queuePath;
            _messageQueue.Formatter = new XmlMessageFormatter(new[] { typeof(string) });
        }

        public List<ModelMessageBase> GetMessages(int maximum)
        {
            var messages = new List<ModelMessageBase>();
            if (!_messageQueue.Exists(_queuePath))
            {
                return messages;
            }

            while (messages.Count < maximum)
            {
                Message message;
                try
                {
                    message = _messageQueue.Receive(TimeSpan.Zero);
                }
                catch (MessageQueueException e) when (e.MessageQueueErrorCode == MessageQueueErrorCode.IOTimeout)
                {
                    break;
                }

                var model = ReadBody(message.Label, message.Body as string);
                if (model != null)
                {
                    messages.Add(model);
                }
            }
            return messages;
        }

        public void SendMessage(ModelMessageBase message)
        {
            if (!_messageQueue.Exists(_queuePath))
            {
                _messageQueue.Create(_queuePath);
            }

            var queued = new Message(WriteBody(message), new XmlMessageFormatter(new[] { typeof(string) }))
            {
                Label = message.GetType().Name,
                Recoverable = _persistent
            };
            _messageQueue.Send(queued);
        }

        public void SendModelMessageNotificationMessage(ModelMessageNotification message)
        {
            SendMessage(message);
        }

        private string WriteBody(ModelMessageBase message)
        {
            if (_messageFormater == MessageFormater.Text || _messageFormater == MessageFormater.JSON)
            {
                return JsonConvert.SerializeObject(message);
            }

            using (var writer = new StringWriter())
            {
                new XmlSerializer(message.GetType(), ModelTypes).Serialize(writer, message);
                return writer.ToString();
            }
        }

        /// <summary>
        /// A label that names none of the message models gives null: the message is dropped.
        /// </summary>
        private ModelMessageBase ReadBody(string label, string body)
        {
            var type = Array.Find(ModelTypes, t => t.Name == label);
            if (type == null || body == null)
            {
                return null;
            }

            if (_messageFormater == MessageFormater.Text || _messageFormater == MessageFormater.JSON)
            {
                return (ModelMessageBase)JsonConvert.DeserializeObject(body, type);
            }

            using (var reader = new StringReader(body))
            {
                return (ModelMessageBase)new XmlSerializer(type, ModelTypes).Deserialize(reader);
            }
        }
    }
}
