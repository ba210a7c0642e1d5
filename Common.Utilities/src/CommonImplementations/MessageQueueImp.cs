/*
 * Wraps a System.Messaging.MessageQueue behind the IMessageQueue interface so callers can work
 * with queues through an abstraction. Each constructor builds or accepts the inner queue and then
 * hooks its completion events. Instance members forward straight to that inner queue. Static
 * MessageQueue features (connection cache, queue creation, deletion, lookup, machine and security
 * queries) are exposed as instance members and act process-wide or on the named queue, not on the
 * wrapped one. Lookups that return queues wrap each one in a new MessageQueueImp, so callers only
 * ever get IMessageQueue objects.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Messaging;
using Common.Utilities.CommonInterfaces;

namespace Common.Utilities.CommonImplementations
{
    internal class MessageQueueImp : IMessageQueue
    {
        /// <summary>
        /// The single inner queue that every instance member forwards to. It is set once in a
        /// constructor and never replaced, so every property, read, send and event of this wrapper
        /// refers to the same underlying queue.
        /// </summary>
        private readonly MessageQueue _messageQueue;

        /// <summary>
        /// The inner queue is created with no path, so a Path or other addressing property has to
        /// be set before the queue can be read or written.
        /// </summary>
        public MessageQueueImp()
        {
            _messageQueue = new MessageQueue();
            SetupEvents();
        }

        /// <summary>
        /// Adopts an existing queue object rather than creating one. The lookup and Create methods
        /// use this to wrap the queues that MessageQueue returns. Passing null fails as soon as
        /// SetupEvents reaches the null field.
        /// </summary>
        public MessageQueueImp(MessageQueue messageQueue)
        {
            _messageQueue = messageQueue;
            SetupEvents();
        }

        /// <summary>
        /// Each path-based constructor hands its arguments unchanged to the matching MessageQueue
        /// constructor, then hooks the events.
        /// </summary>
        public MessageQueueImp(string path)
        {
            _messageQueue = new MessageQueue(path);
            SetupEvents();
        }

        public MessageQueueImp(string path, QueueAccessMode accessMode)
        {
            _messageQueue = new MessageQueue(path, accessMode);
            SetupEvents();
        }

        /// <summary>
        /// When sharedModeDenyReceive is true, the first application that reads from the queue gets
        /// exclusive read access.
        /// </summary>
        public MessageQueueImp(string path, bool sharedModeDenyReceive)
        {
            _messageQueue = new MessageQueue(path, sharedModeDenyReceive);
            SetupEvents();
        }

        /// <summary>
        /// enableCache turns on the connection cache for this inner queue.
        /// </summary>
        public MessageQueueImp(string path, bool sharedModeDenyReceive, bool enableCache)
        {
            _messageQueue = new MessageQueue(path, sharedModeDenyReceive, enableCache);
            SetupEvents();
        }

        public MessageQueueImp(string path, bool sharedModeDenyReceive, bool enableCache, QueueAccessMode accessMode)
        {
            _messageQueue = new MessageQueue(path, sharedModeDenyReceive, enableCache, accessMode);
            SetupEvents();
        }

        /// <summary>
        /// Re-raises the inner queue's completion events from this wrapper, passing this as the
        /// sender instead of the inner queue, so subscribers see the IMessageQueue they hold. The
        /// event args are passed through unchanged. Every constructor calls this exactly once, so
        /// each inner event has one forwarding handler per wrapper. If no one has subscribed to the
        /// wrapper's event, the null-conditional call does nothing.
        /// </summary>
        private void SetupEvents()
        {
            _messageQueue.PeekCompleted += (sender, args) => PeekCompleted?.Invoke(this, args);
            _messageQueue.ReceiveCompleted += (sender, args) => ReceiveCompleted?.Invoke(this, args);
        }

        /// <summary>
        /// Both values come from static MessageQueue fields and are the same for every instance;
        /// pass them as a size or timeout to mean no limit.
        /// </summary>
        public long InfiniteQueueSize => MessageQueue.InfiniteQueueSize;
        public TimeSpan InfiniteTimeout => MessageQueue.InfiniteTimeout;

        /// <summary>
        /// Raised from the forwarding handler in SetupEvents when an asynchronous peek on the inner
        /// queue completes. The BeginPeek overloads that take an AsyncCallback call that callback
        /// instead.
        /// </summary>
        public event PeekCompletedEventHandler PeekCompleted;
        /// <summary>
        /// Raised the same way when an asynchronous receive completes. The BeginReceive overloads
        /// that take a callback call that callback instead.
        /// </summary>
        public event ReceiveCompletedEventHandler ReceiveCompleted;

        /// <summary>
        /// Reads and writes a static MessageQueue setting, so a change here affects every queue in
        /// the process, not just this wrapper.
        /// </summary>
        public bool EnableConnectionCache
        {
            get => MessageQueue.EnableConnectionCache;
            set => MessageQueue.EnableConnectionCache = value;
        }

        /// <summary>
        /// Clears the process-wide connection cache held by MessageQueue. It does not depend on
        /// this instance's queue.
        /// </summary>
        public void ClearConnectionCache()
        {
            MessageQueue.ClearConnectionCache();
        }

        /// <summary>
        /// Does not touch this instance. It returns a fresh wrapper bound to the given path, in the
        /// same way as the MessageQueueImp(string) constructor.
        /// </summary>
        public IMessageQueue Open(string path)
        {
            return new MessageQueueImp(path);
        }

        /// <summary>
        /// Creates the queue in Message Queuing first, then wraps the MessageQueue object that the
        /// static Create call returns.
        /// </summary>
        public IMessageQueue Create(string path)
        {
            return new MessageQueueImp(MessageQueue.Create(path));
        }

        /// <summary>
        /// Same as the single-argument Create, but transactional sets whether the new queue accepts
        /// only transactional messages.
        /// </summary>
        public IMessageQueue Create(string path, bool transactional)
        {
            return new MessageQueueImp(MessageQueue.Create(path, transactional));
        }

        /// <summary>
        /// Deletes the queue at the given path, which may differ from this wrapper's own path.
        /// </summary>
        public void Delete(string path)
        {
            MessageQueue.Delete(path);
        }

        public bool Exists(string path)
        {
            return MessageQueue.Exists(path);
        }

        public Guid GetMachineId(string machineName)
        {
            return MessageQueue.GetMachineId(machineName);
        }

        /// <summary>
        /// Returns the raw MessageQueueEnumerator, not wrapped, so its items are MessageQueue
        /// objects rather than IMessageQueue objects.
        /// </summary>
        public MessageQueueEnumerator GetMessageQueueEnumerator()
        {
            return MessageQueue.GetMessageQueueEnumerator();
        }

        public MessageQueueEnumerator GetMessageQueueEnumerator(MessageQueueCriteria criteria)
        {
            return MessageQueue.GetMessageQueueEnumerator(criteria);
        }

        /// <summary>
        /// Wraps each MessageQueue that the lookup returns in a new MessageQueueImp, keeping their
        /// order. If the machine has no private queues, the result is an empty array. The
        /// public-queue lookups below follow the same pattern.
        /// </summary>
        public IMessageQueue[] GetPrivateQueuesByMachine(string machineName)
        {
            var imageQueueList = new List<IMessageQueue>();
            var messageQueuesArray = MessageQueue.GetPrivateQueuesByMachine(machineName);

            foreach (var mq in messageQueuesArray)
            {
                imageQueueList.Add(new MessageQueueImp(mq));
            }
            
            return imageQueueList.ToArray();
        }

        public IMessageQueue[] GetPublicQueues()
        {
            var imageQueueList = new List<IMessageQueue>();
            var messageQueuesArray = MessageQueue.GetPublicQueues();

            foreach (var mq in messageQueuesArray)
            {
                imageQueueList.Add(new MessageQueueImp(mq));
            }
            
            return imageQueueList.ToArray();
        }

        /// <summary>
        /// criteria filters the public queues before they are wrapped. For example, three matching
        /// queues yield a three-element IMessageQueue array.
        /// </summary>
        public IMessageQueue[] GetPublicQueues(MessageQueueCriteria criteria)
        {
            var imageQueueList = new List<IMessageQueue>();
            var messageQueuesArray = MessageQueue.GetPublicQueues(criteria);

            foreach (var mq in messageQueuesArray)
            {
                imageQueueList.Add(new MessageQueueImp(mq));
            }
            
            return imageQueueList.ToArray();
        }

        public IMessageQueue[] GetPublicQueuesByCategory(Guid category)
        {
            var imageQueueList = new List<IMessageQueue>();
            var messageQueuesArray = MessageQueue.GetPublicQueuesByCategory(category);

            foreach (var mq in messageQueuesArray)
            {
                imageQueueList.Add(new MessageQueueImp(mq));
            }
            return imageQueueList.ToArray();
        }

        /// <summary>
        /// label is passed through unchanged, and the lookup decides which public queues match it.
        /// </summary>
        public IMessageQueue[] GetPublicQueuesByLabel(string label)
        {
            var imageQueueList = new List<IMessageQueue>();
            var messageQueuesArray = MessageQueue.GetPublicQueuesByLabel(label);

            foreach (var mq in messageQueuesArray)
            {
                imageQueueList.Add(new MessageQueueImp(mq));
            }
            return imageQueueList.ToArray();
        }

        public IMessageQueue[] GetPublicQueuesByMachine(string machineName)
        {
            var imageQueueList = new List<IMessageQueue>();
            var messageQueuesArray = MessageQueue.GetPublicQueuesByMachine(machineName);

            foreach (var mq in messageQueuesArray)
            {
                imageQueueList.Add(new MessageQueueImp(mq));
            }
            
            return imageQueueList.ToArray();
        }

        /// <summary>
        /// Static query; the result does not depend on which queue this wrapper holds.
        /// </summary>
        public SecurityContext GetSecurityContext()
        {
            return MessageQueue.GetSecurityContext();
        }

        /// <summary>
        /// Unlike the static members above, the properties from here on read and write the wrapped
        /// queue only.
        /// </summary>
        public QueueAccessMode AccessMode => _messageQueue.AccessMode;

        public bool Authenticate
        {
            get => _messageQueue.Authenticate;
            set => _messageQueue.Authenticate = value;
        }

        public short BasePriority
        {
            get => _messageQueue.BasePriority;
            set => _messageQueue.BasePriority = value;
        }

        /// <summary>
        /// CanRead and CanWrite report what the inner queue allows, which reflects the access mode
        /// it was opened with.
        /// </summary>
        public bool CanRead => _messageQueue.CanRead;

        public bool CanWrite => _messageQueue.CanWrite;

        public Guid Category
        {
            get => _messageQueue.Category;
            set => _messageQueue.Category = value;
        }

        public DateTime CreateTime => _messageQueue.CreateTime;

        /// <summary>
        /// Default message properties that the inner queue applies when Send is given a plain
        /// object rather than a Message.
        /// </summary>
        public DefaultPropertiesToSend DefaultPropertiesToSend
        {
            get => _messageQueue.DefaultPropertiesToSend;
            set => _messageQueue.DefaultPropertiesToSend = value;
        }

        public bool DenySharedReceive
        {
            get => _messageQueue.DenySharedReceive;
            set => _messageQueue.DenySharedReceive = value;
        }

        public EncryptionRequired EncryptionRequired
        {
            get => _messageQueue.EncryptionRequired;
            set => _messageQueue.EncryptionRequired = value;
        }

        public string FormatName => _messageQueue.FormatName;

        /// <summary>
        /// The formatter that the inner queue uses to serialize bodies in Send and to deserialize
        /// bodies of received or peeked messages. Changing it affects all later operations through
        /// this wrapper.
        /// </summary>
        public IMessageFormatter Formatter
        {
            get => _messageQueue.Formatter;
            set => _messageQueue.Formatter = value;
        }

        public Guid Id => _messageQueue.Id;

        public string Label
        {
            get => _messageQueue.Label;
            set => _messageQueue.Label = value;
        }

        public DateTime LastModifyTime => _messageQueue.LastModifyTime;

        public string MachineName
        {
            get => _messageQueue.MachineName;
            set => _messageQueue.MachineName = value;
        }

        public long MaximumJournalSize
        {
            get => _messageQueue.MaximumJournalSize;
            set => _messageQueue.MaximumJournalSize = value;
        }

        public long MaximumQueueSize
        {
            get => _messageQueue.MaximumQueueSize;
            set => _messageQueue.MaximumQueueSize = value;
        }

        /// <summary>
        /// Chooses which message properties the inner queue retrieves on peek and receive.
        /// Properties filtered out are not available on the returned Message.
        /// </summary>
        public MessagePropertyFilter MessageReadPropertyFilter
        {
            get => _messageQueue.MessageReadPropertyFilter;
            set => _messageQueue.MessageReadPropertyFilter = value;
        }

        public string MulticastAddress
        {
            get => _messageQueue.MulticastAddress;
            set => _messageQueue.MulticastAddress = value;
        }

        /// <summary>
        /// Setting Path or QueueName re-points the inner queue, and every later forwarded call uses
        /// the new address.
        /// </summary>
        public string Path
        {
            get => _messageQueue.Path;
            set => _messageQueue.Path = value;
        }

        public string QueueName
        {
            get => _messageQueue.QueueName;
            set => _messageQueue.QueueName = value;
        }

        /// <summary>
        /// A native handle owned by the inner queue. It is only valid while that queue is open, so
        /// Close or Dispose ends its use.
        /// </summary>
        public IntPtr ReadHandle => _messageQueue.ReadHandle;

        /// <summary>
        /// When set, the inner queue marshals its completion event calls through this object, so
        /// the handlers in SetupEvents run on the thread it chooses.
        /// </summary>
        public ISynchronizeInvoke SynchronizingObject
        {
            get => _messageQueue.SynchronizingObject;
            set => _messageQueue.SynchronizingObject = value;
        }

        public bool Transactional => _messageQueue.Transactional;

        public bool UseJournalQueue
        {
            get => _messageQueue.UseJournalQueue;
            set => _messageQueue.UseJournalQueue = value;
        }
        
        public IntPtr WriteHandle => _messageQueue.WriteHandle;
        
        /// <summary>
        /// The asynchronous peek and receive overloads start an operation on the inner queue and
        /// return its IAsyncResult. Finish it with EndPeek or EndReceive on this same wrapper,
        /// because those forward to the same inner queue that began it.
        /// </summary>
        public IAsyncResult BeginPeek()
        {
            return _messageQueue.BeginPeek();
        }

        public IAsyncResult BeginPeek(TimeSpan timeout)
        {
            return _messageQueue.BeginPeek(timeout);
        }

        public IAsyncResult BeginPeek(TimeSpan timeout, object stateObject)
        {
            return _messageQueue.BeginPeek(timeout, stateObject);
        }

        public IAsyncResult BeginPeek(TimeSpan timeout, object stateObject, AsyncCallback callback)
        {
            return _messageQueue.BeginPeek(timeout, stateObject, callback);
        }

        /// <summary>
        /// The cursor and PeekAction pick which message the peek targets instead of the head of the
        /// queue. Create the cursor with CreateCursor on this wrapper.
        /// </summary>
        public IAsyncResult BeginPeek(TimeSpan timeout, Cursor cursor, PeekAction action, object state, AsyncCallback callback)
        {
            return _messageQueue.BeginPeek(timeout, cursor, action, state, callback);
        }

        public IAsyncResult BeginReceive()
        {
            return _messageQueue.BeginReceive();
        }

        public IAsyncResult BeginReceive(TimeSpan timeout)
        {
            return _messageQueue.BeginReceive(timeout);
        }

        public IAsyncResult BeginReceive(TimeSpan timeout, object stateObject)
        {
            return _messageQueue.BeginReceive(timeout, stateObject);
        }

        public IAsyncResult BeginReceive(TimeSpan timeout, object stateObject, AsyncCallback callback)
        {
            return _messageQueue.BeginReceive(timeout, stateObject, callback);
        }

        /// <summary>
        /// With a cursor, the receive takes the message at the cursor's position instead of the
        /// first message.
        /// </summary>
        public IAsyncResult BeginReceive(TimeSpan timeout, Cursor cursor, object state, AsyncCallback callback)
        {
            return _messageQueue.BeginReceive(timeout, cursor, state, callback);
        }

        /// <summary>
        /// Closes the inner queue's resources but keeps the wrapper and its event hookups. The
        /// wrapper object itself is not disposed here.
        /// </summary>
        public void Close()
        {
            _messageQueue.Close();
        }

        public Cursor CreateCursor()
        {
            return _messageQueue.CreateCursor();
        }

        /// <summary>
        /// asyncResult must come from BeginPeek on this wrapper, because it is handed unchanged to
        /// the inner queue.
        /// </summary>
        public Message EndPeek(IAsyncResult asyncResult)
        {
            return _messageQueue.EndPeek(asyncResult);
        }

        public Message EndReceive(IAsyncResult asyncResult)
        {
            return _messageQueue.EndReceive(asyncResult);
        }

        /// <summary>
        /// Returns a snapshot array of the messages in the queue without removing them. Later
        /// changes to the queue are not reflected in the array.
        /// </summary>
        public Message[] GetAllMessages()
        {
            return _messageQueue.GetAllMessages();
        }

        /// <summary>
        /// The enumerators are returned raw from the inner queue and are tied to it.
        /// </summary>
        public IEnumerator GetEnumerator()
        {
            return _messageQueue.GetEnumerator();
        }

        public MessageEnumerator GetMessageEnumerator()
        {
            return _messageQueue.GetMessageEnumerator();
        }

        public MessageEnumerator GetMessageEnumerator2()
        {
            return _messageQueue.GetMessageEnumerator2();
        }

        /// <summary>
        /// Peek returns the first message without removing it, while Receive removes it. The
        /// overloads without a timeout wait until a message is available.
        /// </summary>
        public Message Peek()
        {
            return _messageQueue.Peek();
        }

        public Message Peek(TimeSpan timeout)
        {
            return _messageQueue.Peek(timeout);
        }

        /// <summary>
        /// A timed peek at the cursor's position. The PeekAction chooses whether it reads the
        /// current message or moves to the next.
        /// </summary>
        public Message Peek(TimeSpan timeout, Cursor cursor, PeekAction action)
        {
            return _messageQueue.Peek(timeout, cursor, action);
        }

        public Message PeekByCorrelationId(string correlationId)
        {
            return _messageQueue.PeekByCorrelationId(correlationId);
        }

        public Message PeekByCorrelationId(string correlationId, TimeSpan timeout)
        {
            return _messageQueue.PeekByCorrelationId(correlationId, timeout);
        }

        public Message PeekById(string id)
        {
            return _messageQueue.PeekById(id);
        }

        public Message PeekById(string id, TimeSpan timeout)
        {
            return _messageQueue.PeekById(id, timeout);
        }

        /// <summary>
        /// The lookup-ID overloads locate a message by its lookup identifier. The
        /// MessageLookupAction picks how that identifier selects the message.
        /// </summary>
        public Message PeekByLookupId(long lookupId)
        {
            return _messageQueue.PeekByLookupId(lookupId);
        }

        public Message PeekByLookupId(MessageLookupAction action, long lookupId)
        {
            return _messageQueue.PeekByLookupId(action, lookupId);
        }

        /// <summary>
        /// Removes every message from the wrapped queue, without regard to any message that is
        /// being peeked or enumerated.
        /// </summary>
        public void Purge()
        {
            _messageQueue.Purge();
        }
        
        /// <summary>
        /// Each Receive overload removes and returns a message, forwarding its timeout, cursor and
        /// transaction arguments unchanged. A MessageQueueTransaction ties the removal to a
        /// transaction the caller manages, while a MessageQueueTransactionType only selects the
        /// kind.
        /// </summary>
        public Message Receive()
        {
            return _messageQueue.Receive();
        }

        public Message Receive(MessageQueueTransactionType transactionType)
        {
            return _messageQueue.Receive(transactionType);
        }

        public Message Receive(MessageQueueTransaction transaction)
        {
            return _messageQueue.Receive(transaction);
        }

        public Message Receive(TimeSpan timeout)
        {
            return _messageQueue.Receive(timeout);
        }

        public Message Receive(TimeSpan timeout, Cursor cursor)
        {
            return _messageQueue.Receive(timeout, cursor);
        }

        public Message Receive(TimeSpan timeout, MessageQueueTransactionType transactionType)
        {
            return _messageQueue.Receive(timeout, transactionType);
        }

        public Message Receive(TimeSpan timeout, MessageQueueTransaction transaction)
        {
            return _messageQueue.Receive(timeout, transaction);
        }

        public Message Receive(TimeSpan timeout, Cursor cursor, MessageQueueTransactionType transactionType)
        {
            return _messageQueue.Receive(timeout, cursor, transactionType);
        }

        public Message Receive(TimeSpan timeout, Cursor cursor, MessageQueueTransaction transaction)
        {
            return _messageQueue.Receive(timeout, cursor, transaction);
        }

        /// <summary>
        /// The correlation-ID and ID variants remove only the message whose identifier matches the
        /// given string, and pass timeout and transaction through as the other overloads do.
        /// </summary>
        public Message ReceiveByCorrelationId(string correlationId)
        {
            return _messageQueue.ReceiveByCorrelationId(correlationId);
        }

        public Message ReceiveByCorrelationId(string correlationId, MessageQueueTransactionType transactionType)
        {
            return _messageQueue.ReceiveByCorrelationId(correlationId, transactionType);
        }

        public Message ReceiveByCorrelationId(string correlationId, MessageQueueTransaction transaction)
        {
            return _messageQueue.ReceiveByCorrelationId(correlationId, transaction);
        }

        public Message ReceiveByCorrelationId(string correlationId, TimeSpan timeout)
        {
            return _messageQueue.ReceiveByCorrelationId(correlationId, timeout);
        }

        public Message ReceiveByCorrelationId(string correlationId, TimeSpan timeout, MessageQueueTransaction transaction)
        {
            return _messageQueue.ReceiveByCorrelationId(correlationId, timeout, transaction);
        }

        public Message ReceiveByCorrelationId(string correlationId, TimeSpan timeout, MessageQueueTransactionType transactionType)
        {
            return _messageQueue.ReceiveByCorrelationId(correlationId, timeout, transactionType);
        }

        public Message ReceiveById(string id)
        {
            return _messageQueue.ReceiveById(id);
        }

        public Message ReceiveById(string id, MessageQueueTransactionType transactionType)
        {
            return _messageQueue.ReceiveById(id, transactionType);
        }

        public Message ReceiveById(string id, MessageQueueTransaction transaction)
        {
            return _messageQueue.ReceiveById(id, transaction);
        }

        public Message ReceiveById(string id, TimeSpan timeout)
        {
            return _messageQueue.ReceiveById(id, timeout);
        }

        public Message ReceiveById(string id, TimeSpan timeout, MessageQueueTransaction transaction)
        {
            return _messageQueue.ReceiveById(id, timeout, transaction);
        }

        public Message ReceiveById(string id, TimeSpan timeout, MessageQueueTransactionType transactionType)
        {
            return _messageQueue.ReceiveById(id, timeout, transactionType);
        }

        public Message ReceiveByLookupId(long lookupId)
        {
            return _messageQueue.ReceiveByLookupId(lookupId);
        }

        /// <summary>
        /// The lookup-ID receive overloads take the MessageLookupAction first and then the
        /// identifier, the same order as PeekByLookupId.
        /// </summary>
        public Message ReceiveByLookupId(MessageLookupAction action, long lookupId, MessageQueueTransaction transaction)
        {
            return _messageQueue.ReceiveByLookupId(action, lookupId, transaction);
        }

        public Message ReceiveByLookupId(MessageLookupAction action, long lookupId, MessageQueueTransactionType transactionType)
        {
            return _messageQueue.ReceiveByLookupId(action, lookupId, transactionType);
        }
        
        /// <summary>
        /// Reloads the inner queue's properties, so values read through this wrapper reflect the
        /// queue's current settings.
        /// </summary>
        public void Refresh()
        {
            _messageQueue.Refresh();
        }

        public void ResetPermissions()
        {
            _messageQueue.ResetPermissions();
        }

        /// <summary>
        /// Each Send overload forwards the body, and any label or transaction argument, to the
        /// inner queue. A body that is not a Message is serialized with Formatter.
        /// </summary>
        public void Send(object obj)
        {
            _messageQueue.Send(obj);
        }

        public void Send(object obj, MessageQueueTransaction transaction)
        {
            _messageQueue.Send(obj, transaction);
        }

        public void Send(object obj, MessageQueueTransactionType transactionType)
        {
            _messageQueue.Send(obj, transactionType);
        }

        /// <summary>
        /// label is passed through with the body unchanged.
        /// </summary>
        public void Send(object obj, string label)
        {
            _messageQueue.Send(obj, label);
        }

        public void Send(object obj, string label, MessageQueueTransaction transaction)
        {
            _messageQueue.Send(obj, label, transaction);
        }

        public void Send(object obj, string label, MessageQueueTransactionType transactionType)
        {
            _messageQueue.Send(obj, label, transactionType);
        }

        /// <summary>
        /// The SetPermissions overloads change access rights on the wrapped queue. ResetPermissions
        /// above returns them to their default values.
        /// </summary>
        public void SetPermissions(AccessControlList dacl)
        {
            _messageQueue.SetPermissions(dacl);
        }

        public void SetPermissions(MessageQueueAccessControlEntry ace)
        {
            _messageQueue.SetPermissions(ace);
        }

        public void SetPermissions(string user, MessageQueueAccessRights rights)
        {
            _messageQueue.SetPermissions(user, rights);
        }

        public void SetPermissions(string user, MessageQueueAccessRights rights, AccessControlEntryType entryType)
        {
            _messageQueue.SetPermissions(user, rights, entryType);
        }

        /// <summary>
        /// Disposes the inner queue whatever value disposing has, so after this call the wrapper
        /// should not be used for any queue operation. The event hookups made in SetupEvents are
        /// not removed here.
        /// </summary>
        public void Dispose(bool disposing)
        {
            _messageQueue.Dispose();
        }
    }
}
