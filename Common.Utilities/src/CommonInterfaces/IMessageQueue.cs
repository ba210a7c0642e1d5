/*
 * Instance interface with the member set of System.Messaging.MessageQueue, including members that
 * are static on that class, such as Create, Exists, Delete, the queue listings and the connection
 * cache. Signatures that return MessageQueue there return IMessageQueue here. In MessageQueue,
 * Peek reads a message and leaves it in the queue, while the Receive family removes it. Overloads
 * with no timeout block until a message arrives. Asynchronous reads follow the Begin/End pattern.
 * Overloads that take a Cursor work from a position obtained with CreateCursor.
 */
namespace Common.Utilities.CommonInterfaces
{
  using System;
  using System.ComponentModel;
  using System.Resources;
  using System.Messaging;
  using static System.String;

  internal interface IMessageQueue
  {
    /// <summary>
    /// In MessageQueue, these are the sentinel values that mean no size limit and waiting with no
    /// timeout.
    /// </summary>
    long InfiniteQueueSize { get; }

    TimeSpan InfiniteTimeout { get; }

    /// <summary>
    /// On MessageQueue this is a static, process-wide setting, so it is not tied to one queue
    /// instance.
    /// </summary>
    bool EnableConnectionCache { get; set; }

    QueueAccessMode AccessMode { get; }

    bool Authenticate { get; set; }

    short BasePriority { get; set; }

    bool CanRead { get; }

    bool CanWrite { get; }

    Guid Category { get; set; }

    DateTime CreateTime { get; }

    DefaultPropertiesToSend DefaultPropertiesToSend { get; set; }

    bool DenySharedReceive { get; set; }

    EncryptionRequired EncryptionRequired { get; set; }

    string FormatName { get; }

    IMessageFormatter Formatter { get; set; }

    Guid Id { get; }

    string Label { get; set; }

    DateTime LastModifyTime { get; }

    string MachineName { get; set; }

    long MaximumJournalSize { get; set; }

    long MaximumQueueSize { get; set; }

    MessagePropertyFilter MessageReadPropertyFilter { get; set; }

    string MulticastAddress { get; set; }

    string Path { get; set; }

    string QueueName { get; set; }

    IntPtr ReadHandle { get; }

    ISynchronizeInvoke SynchronizingObject { get; set; }

    bool Transactional { get; }

    bool UseJournalQueue { get; set; }

    IntPtr WriteHandle { get; }


    event PeekCompletedEventHandler PeekCompleted;

    event ReceiveCompletedEventHandler ReceiveCompleted;


    void ClearConnectionCache();

    IMessageQueue Open(string path);

    /// <summary>
    /// In MessageQueue, Create with only a path makes a non-transactional queue, and the overload
    /// with transactional set to true makes a transactional one.
    /// </summary>
    IMessageQueue Create(string path);

    IMessageQueue Create(string path, bool transactional);

    void Delete(string path);

    bool Exists(string path);

    Guid GetMachineId(string machineName);

    MessageQueueEnumerator GetMessageQueueEnumerator();

    MessageQueueEnumerator GetMessageQueueEnumerator(MessageQueueCriteria criteria);

    IMessageQueue[] GetPrivateQueuesByMachine(string machineName);

    IMessageQueue[] GetPublicQueues();

    IMessageQueue[] GetPublicQueues(MessageQueueCriteria criteria);

    IMessageQueue[] GetPublicQueuesByCategory(Guid category);

    IMessageQueue[] GetPublicQueuesByLabel(string label);

    IMessageQueue[] GetPublicQueuesByMachine(string machineName);

    SecurityContext GetSecurityContext();



    /// <summary>
    /// Each BeginPeek is finished by passing its IAsyncResult to EndPeek, from PeekCompleted or the
    /// callback, and a wait that times out surfaces as an exception from EndPeek.
    /// </summary>
    IAsyncResult BeginPeek();

    IAsyncResult BeginPeek(TimeSpan timeout);

    IAsyncResult BeginPeek(TimeSpan timeout, object stateObject);

    IAsyncResult BeginPeek(TimeSpan timeout, object stateObject, AsyncCallback callback);

    /// <summary>
    /// With a cursor, the PeekAction decides whether the current message or the next one is read,
    /// relative to that cursor.
    /// </summary>
    IAsyncResult BeginPeek(TimeSpan timeout, Cursor cursor, PeekAction action, object state, AsyncCallback callback);

    /// <summary>
    /// Each BeginReceive is finished with EndReceive on its IAsyncResult, and the received message
    /// is removed from the queue.
    /// </summary>
    IAsyncResult BeginReceive();

    IAsyncResult BeginReceive(TimeSpan timeout);

    IAsyncResult BeginReceive(TimeSpan timeout, object stateObject);

    IAsyncResult BeginReceive(TimeSpan timeout, object stateObject, AsyncCallback callback);

    IAsyncResult BeginReceive(TimeSpan timeout, Cursor cursor, object state, AsyncCallback callback);

    void Close();

    Cursor CreateCursor();

    Message EndPeek(IAsyncResult asyncResult);

    Message EndReceive(IAsyncResult asyncResult);

    /// <summary>
    /// In MessageQueue, this returns a snapshot array of the queue's current messages and removes
    /// none of them.
    /// </summary>
    Message[] GetAllMessages();

    System.Collections.IEnumerator GetEnumerator();

    MessageEnumerator GetMessageEnumerator();

    MessageEnumerator GetMessageEnumerator2();

    Message Peek();

    Message Peek(TimeSpan timeout);

    Message Peek(TimeSpan timeout, Cursor cursor, PeekAction action);

    Message PeekByCorrelationId(string correlationId);

    Message PeekByCorrelationId(string correlationId, TimeSpan timeout);

    Message PeekById(string id);

    Message PeekById(string id, TimeSpan timeout);

    /// <summary>
    /// Lookup-id overloads take a MessageLookupAction that chooses the message relative to the id,
    /// such as current, first, last, previous or next.
    /// </summary>
    Message PeekByLookupId(long lookupId);

    Message PeekByLookupId(MessageLookupAction action, long lookupId);

    /// <summary>
    /// Deletes every message in the queue.
    /// </summary>
    void Purge();

    Message Receive();

    /// <summary>
    /// Overloads that take a MessageQueueTransaction join that explicit transaction, while those
    /// that take a MessageQueueTransactionType choose none, single or automatic transaction
    /// handling.
    /// </summary>
    Message Receive(MessageQueueTransactionType transactionType);

    Message Receive(MessageQueueTransaction transaction);

    Message Receive(TimeSpan timeout);

    Message Receive(TimeSpan timeout, Cursor cursor);

    Message Receive(TimeSpan timeout, MessageQueueTransactionType transactionType);

    Message Receive(TimeSpan timeout, MessageQueueTransaction transaction);

    Message Receive(TimeSpan timeout, Cursor cursor, MessageQueueTransactionType transactionType);

    Message Receive(TimeSpan timeout, Cursor cursor, MessageQueueTransaction transaction);

    Message ReceiveByCorrelationId(string correlationId);

    Message ReceiveByCorrelationId(string correlationId, MessageQueueTransactionType transactionType);

    Message ReceiveByCorrelationId(string correlationId, MessageQueueTransaction transaction);

    Message ReceiveByCorrelationId(string correlationId, TimeSpan timeout);

    Message ReceiveByCorrelationId(string correlationId, TimeSpan timeout, MessageQueueTransaction transaction);

    Message ReceiveByCorrelationId(string correlationId, TimeSpan timeout, MessageQueueTransactionType transactionType);

    Message ReceiveById(string id);

    Message ReceiveById(string id, MessageQueueTransactionType transactionType);

    Message ReceiveById(string id, MessageQueueTransaction transaction);

    Message ReceiveById(string id, TimeSpan timeout);

    Message ReceiveById(string id, TimeSpan timeout, MessageQueueTransaction transaction);

    Message ReceiveById(string id, TimeSpan timeout, MessageQueueTransactionType transactionType);

    Message ReceiveByLookupId(long lookupId);

    Message ReceiveByLookupId(MessageLookupAction action, long lookupId, MessageQueueTransaction transaction);

    Message ReceiveByLookupId(MessageLookupAction action, long lookupId, MessageQueueTransactionType transactionType);

    void Refresh();

    void ResetPermissions();

    /// <summary>
    /// In MessageQueue, an object that is already a Message is sent as it is, and any other object
    /// is serialized with Formatter, while the label overloads set the message label.
    /// </summary>
    void Send(object obj);

    void Send(object obj, MessageQueueTransaction transaction);

    void Send(object obj, MessageQueueTransactionType transactionType);

    void Send(object obj, string label);

    void Send(object obj, string label, MessageQueueTransaction transaction);

    void Send(object obj, string label, MessageQueueTransactionType transactionType);

    /// <summary>
    /// Grants access through a whole ACL, a single entry, or a user name with rights, and the
    /// entryType overload chooses whether the entry allows, denies, sets or revokes those rights.
    /// </summary>
    void SetPermissions(AccessControlList dacl);

    void SetPermissions(MessageQueueAccessControlEntry ace);

    void SetPermissions(string user, MessageQueueAccessRights rights);

    void SetPermissions(string user, MessageQueueAccessRights rights, AccessControlEntryType entryType);

    void Dispose(bool disposing);
  }
}
