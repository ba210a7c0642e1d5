using System;
using System.Collections.Generic;
using System.IO;
using System.Messaging;
using System.Xml.Serialization;
using Common.Utilities.CommonImplementations;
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

        private IMessageQueue _messageQueue;
        private readonly MessageFormater _messageFormater;
        private readonly bool _persistent;
        private readonly string _queuePath;

        public MessagingUtilities(string hubHost, MessageFormater messageFormater, IMessageQueue messageQueue = null, bool persistent = true)
        {
            _queuePath = @".\private$\" + hubHost;
            _messageFormater = messageFormater;
            _persistent = persistent;
            _messageQueue = messageQueue;
        }

        /// <summary>
        /// The queue, bound to this queue's path on first use; without one given, a System.Messaging
        /// queue is made then (not before, so that merely binding a MessagingUtilities needs no queue
        /// service).
        /// </summary>
        private IMessageQueue Queue
        {
            get
            {
                if (_messageQueue == null)
                {
                    _messageQueue = new MessageQueueImp();
                }
                if (_messageQueue.Path != _queuePath)
                {
                    _messageQueue.Path = _queuePath;
                    _messageQueue.Formatter = new XmlMessageFormatter(new[] { typeof(string) });
                }
                return _messageQueue;
            }
        }

        public List<ModelMessageBase> GetMessages(int maximum)
        {
            var messages = new List<ModelMessageBase>();
            if (!Queue.Exists(_queuePath))
            {
                return messages;
            }

            while (messages.Count < maximum)
            {
                Message message;
                try
                {
                    message = Queue.Receive(TimeSpan.Zero);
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
            if (!Queue.Exists(_queuePath))
            {
                Queue.Create(_queuePath);
            }

            var queued = new Message(WriteBody(message), new XmlMessageFormatter(new[] { typeof(string) }))
            {
                Label = message.GetType().Name,
                Recoverable = _persistent
            };
            Queue.Send(queued);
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
