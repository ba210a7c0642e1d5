// Stands in for MSMQ's System.Messaging.MessageQueue (a Windows host service): a queue is a folder of message files.
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading;

namespace System.Messaging
{
    /// <summary>
    /// One queue: a folder under &lt;CommonApplicationData&gt;/MSMQ named after the queue's path, with one file per
    /// message, oldest first, so the programs of one machine share it. A receiver renames a message's file away
    /// before reading it, so two receivers never get the same message. Transactions, permissions and journals are
    /// not kept; the public queue directory (Active Directory) is not there.
    /// </summary>
    public class MessageQueue : Component, IEnumerable
    {
        public static readonly long InfiniteQueueSize = uint.MaxValue;
        public static readonly TimeSpan InfiniteTimeout = TimeSpan.FromMilliseconds(uint.MaxValue);

        private static readonly string Root = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "MSMQ");
        private const string QueueFile = "queue.path";
        private static long _lastLookupId;

        public MessageQueue() : this(string.Empty) { }

        public MessageQueue(string path) : this(path, false, true, QueueAccessMode.SendAndReceive) { }

        public MessageQueue(string path, QueueAccessMode accessMode) : this(path, false, true, accessMode) { }

        public MessageQueue(string path, bool sharedModeDenyReceive) : this(path, sharedModeDenyReceive, true, QueueAccessMode.SendAndReceive) { }

        public MessageQueue(string path, bool sharedModeDenyReceive, bool enableCache) : this(path, sharedModeDenyReceive, enableCache, QueueAccessMode.SendAndReceive) { }

        /// <summary>
        /// enableCache is ignored and sharedModeDenyReceive is only stored, so other readers can
        /// still receive; MSMQ gives exclusive receive access to the first application that opens
        /// the queue this way.
        /// </summary>
        public MessageQueue(string path, bool sharedModeDenyReceive, bool enableCache, QueueAccessMode accessMode)
        {
            Path = path;
            DenySharedReceive = sharedModeDenyReceive;
            AccessMode = accessMode;
        }

        public static bool EnableConnectionCache { get; set; }

        public event PeekCompletedEventHandler PeekCompleted;
        public event ReceiveCompletedEventHandler ReceiveCompleted;

        public QueueAccessMode AccessMode { get; }
        /// <summary>
        /// Authenticate is only stored and no message is checked against it, whereas an MSMQ queue
        /// with it set accepts only authenticated messages.
        /// </summary>
        public bool Authenticate { get; set; }
        public short BasePriority { get; set; }
        public bool CanRead => (AccessMode & (QueueAccessMode.Receive | QueueAccessMode.Peek)) != 0;
        public bool CanWrite => (AccessMode & QueueAccessMode.Send) != 0;
        public Guid Category { get; set; }
        public DateTime CreateTime => Directory.GetCreationTime(Folder(Path));
        public DefaultPropertiesToSend DefaultPropertiesToSend { get; set; } = new DefaultPropertiesToSend();
        public bool DenySharedReceive { get; set; }
        public EncryptionRequired EncryptionRequired { get; set; }
        public string FormatName => "DIRECT=OS:" + Path;
        public IMessageFormatter Formatter { get; set; } = new XmlMessageFormatter();

        /// <summary>
        /// Private queues have no directory identifier.
        /// </summary>
        public Guid Id => Guid.Empty;

        public string Label { get; set; } = string.Empty;
        public DateTime LastModifyTime => Directory.GetLastWriteTime(Folder(Path));

        public string MachineName
        {
            get => Path.Split('\\')[0] == "." ? Environment.MachineName : Path.Split('\\')[0];
            set => Path = value + "\\" + QueueName;
        }

        public long MaximumJournalSize { get; set; } = InfiniteQueueSize;
        /// <summary>
        /// Both sizes are only stored and Send never checks them, whereas MSMQ stops accepting
        /// messages once a queue reaches its quota.
        /// </summary>
        public long MaximumQueueSize { get; set; } = InfiniteQueueSize;
        public MessagePropertyFilter MessageReadPropertyFilter { get; set; } = new MessagePropertyFilter();
        public string MulticastAddress { get; set; } = string.Empty;
        public string Path { get; set; }

        public string QueueName
        {
            get => Path.Substring(Path.IndexOf('\\') + 1);
            set => Path = MachineName + "\\" + value;
        }

        /// <summary>
        /// Always IntPtr.Zero here, as WriteHandle below is too; the real property opens the queue
        /// and returns its native read handle.
        /// </summary>
        public IntPtr ReadHandle => IntPtr.Zero;
        public ISynchronizeInvoke SynchronizingObject { get; set; }
        /// <summary>
        /// True only for a folder whose queue.path file, written by Create, ends in True, so a
        /// queue whose folder was made any other way reads as not transactional; MSMQ reads the
        /// queue's own property.
        /// </summary>
        public bool Transactional => File.Exists(System.IO.Path.Combine(Folder(Path), QueueFile)) && File.ReadAllLines(System.IO.Path.Combine(Folder(Path), QueueFile)).Last() == bool.TrueString;
        public bool UseJournalQueue { get; set; }
        public IntPtr WriteHandle => IntPtr.Zero;

        /// <summary>
        /// An empty body: nothing is cached here, unlike MSMQ's connection cache of queue handles.
        /// </summary>
        public static void ClearConnectionCache() { }

        public static MessageQueue Create(string path) => Create(path, false);

        public static MessageQueue Create(string path, bool transactional)
        {
            if (Exists(path))
            {
                throw new MessageQueueException(MessageQueueErrorCode.QueueExists);
            }
            Directory.CreateDirectory(Folder(path));
            File.WriteAllLines(System.IO.Path.Combine(Folder(path), QueueFile), new[] { path, transactional.ToString() });
            return new MessageQueue(path);
        }

        public static void Delete(string path)
        {
            if (!Exists(path))
            {
                throw new MessageQueueException(MessageQueueErrorCode.QueueNotFound);
            }
            Directory.Delete(Folder(path), true);
        }

        public static bool Exists(string path) => Directory.Exists(Folder(path));

        public static Guid GetMachineId(string machineName) => throw DirectoryService();
        public static MessageQueueEnumerator GetMessageQueueEnumerator() => throw DirectoryService();
        public static MessageQueueEnumerator GetMessageQueueEnumerator(MessageQueueCriteria criteria) => throw DirectoryService();
        public static MessageQueue[] GetPublicQueues() => throw DirectoryService();
        public static MessageQueue[] GetPublicQueues(MessageQueueCriteria criteria) => throw DirectoryService();
        public static MessageQueue[] GetPublicQueuesByCategory(Guid category) => throw DirectoryService();
        public static MessageQueue[] GetPublicQueuesByLabel(string label) => throw DirectoryService();
        public static MessageQueue[] GetPublicQueuesByMachine(string machineName) => throw DirectoryService();

        /// <summary>
        /// The private queues of this machine (the folders a Create made); other machines' queues are not reachable.
        /// </summary>
        public static MessageQueue[] GetPrivateQueuesByMachine(string machineName)
        {
            if (machineName != "." && !string.Equals(machineName, Environment.MachineName, StringComparison.OrdinalIgnoreCase))
            {
                throw new NotSupportedException("Only this machine's queues are kept.");
            }
            return !Directory.Exists(Root) ? new MessageQueue[0] : Directory.GetDirectories(Root)
                .Select(folder => System.IO.Path.Combine(folder, QueueFile)).Where(File.Exists)
                .Select(file => File.ReadAllLines(file)[0]).Where(path => path.IndexOf("private$", StringComparison.OrdinalIgnoreCase) >= 0)
                .Select(path => new MessageQueue(path)).ToArray();
        }

        public static SecurityContext GetSecurityContext() => new SecurityContext();

        public IAsyncResult BeginPeek() => BeginPeek(InfiniteTimeout, null, null);
        public IAsyncResult BeginPeek(TimeSpan timeout) => BeginPeek(timeout, null, null);
        public IAsyncResult BeginPeek(TimeSpan timeout, object stateObject) => BeginPeek(timeout, stateObject, null);
        public IAsyncResult BeginPeek(TimeSpan timeout, object stateObject, AsyncCallback callback) => BeginPeek(timeout, null, PeekAction.Current, stateObject, callback);
        public IAsyncResult BeginPeek(TimeSpan timeout, Cursor cursor, PeekAction action, object state, AsyncCallback callback) => Begin(() => Peek(timeout, cursor, action), false, state, callback);

        public IAsyncResult BeginReceive() => BeginReceive(InfiniteTimeout, null, null);
        public IAsyncResult BeginReceive(TimeSpan timeout) => BeginReceive(timeout, null, null);
        public IAsyncResult BeginReceive(TimeSpan timeout, object stateObject) => BeginReceive(timeout, stateObject, null);
        public IAsyncResult BeginReceive(TimeSpan timeout, object stateObject, AsyncCallback callback) => BeginReceive(timeout, null, stateObject, callback);
        public IAsyncResult BeginReceive(TimeSpan timeout, Cursor cursor, object state, AsyncCallback callback) => Begin(() => Receive(timeout, cursor), true, state, callback);

        public Message EndPeek(IAsyncResult asyncResult) => ((QueueAsyncResult)asyncResult).End();
        public Message EndReceive(IAsyncResult asyncResult) => ((QueueAsyncResult)asyncResult).End();

        /// <summary>
        /// The queue holds no handles: closing changes nothing.
        /// </summary>
        public void Close() { }

        public Cursor CreateCursor() => new Cursor();

        public Message[] GetAllMessages() => ReadAll().ToArray();
        public IEnumerator GetEnumerator() => GetMessageEnumerator2();
        public MessageEnumerator GetMessageEnumerator() => new MessageEnumerator(this);
        public MessageEnumerator GetMessageEnumerator2() => new MessageEnumerator(this);

        public Message Peek() => Peek(InfiniteTimeout);
        public Message Peek(TimeSpan timeout) => Peek(timeout, null, PeekAction.Current);

        /// <summary>
        /// Current: the message at the cursor (or the next one if it is gone); Next: the one after it. A cursor not
        /// yet placed starts at the oldest message.
        /// </summary>
        public Message Peek(TimeSpan timeout, Cursor cursor, PeekAction action) =>
            Wait(list => AtCursor(list, cursor, action), timeout, false);

        public Message PeekByCorrelationId(string correlationId) => By(ByCorrelation(correlationId), null, false);
        public Message PeekByCorrelationId(string correlationId, TimeSpan timeout) => By(ByCorrelation(correlationId), timeout, false);
        public Message PeekById(string id) => By(ById(id), null, false);
        public Message PeekById(string id, TimeSpan timeout) => By(ById(id), timeout, false);
        public Message PeekByLookupId(long lookupId) => By(ByLookup(MessageLookupAction.Current, lookupId), null, false);
        public Message PeekByLookupId(MessageLookupAction action, long lookupId) => By(ByLookup(action, lookupId), null, false);

        public void Purge()
        {
            foreach (var file in Files())
            {
                try { File.Delete(file); } catch (IOException) { }
            }
        }

        public Message Receive() => Receive(InfiniteTimeout);
        /// <summary>
        /// The transaction arguments are ignored, so the message leaves the queue at once; with
        /// MSMQ a receive inside a transaction that is aborted puts the message back.
        /// </summary>
        public Message Receive(MessageQueueTransactionType transactionType) => Receive(InfiniteTimeout);
        public Message Receive(MessageQueueTransaction transaction) => Receive(InfiniteTimeout);
        public Message Receive(TimeSpan timeout) => Receive(timeout, (Cursor)null);

        /// <summary>
        /// Takes the oldest message (or the one at the cursor), waiting up to timeout for one; past it a
        /// MessageQueueException with IOTimeout is thrown, as MSMQ does.
        /// </summary>
        public Message Receive(TimeSpan timeout, Cursor cursor) => Wait(list => AtCursor(list, cursor, PeekAction.Current), timeout, true);

        public Message Receive(TimeSpan timeout, MessageQueueTransactionType transactionType) => Receive(timeout);
        public Message Receive(TimeSpan timeout, MessageQueueTransaction transaction) => Receive(timeout);
        public Message Receive(TimeSpan timeout, Cursor cursor, MessageQueueTransactionType transactionType) => Receive(timeout, cursor);
        public Message Receive(TimeSpan timeout, Cursor cursor, MessageQueueTransaction transaction) => Receive(timeout, cursor);

        public Message ReceiveByCorrelationId(string correlationId) => By(ByCorrelation(correlationId), null, true);
        public Message ReceiveByCorrelationId(string correlationId, MessageQueueTransactionType transactionType) => By(ByCorrelation(correlationId), null, true);
        public Message ReceiveByCorrelationId(string correlationId, MessageQueueTransaction transaction) => By(ByCorrelation(correlationId), null, true);
        public Message ReceiveByCorrelationId(string correlationId, TimeSpan timeout) => By(ByCorrelation(correlationId), timeout, true);
        public Message ReceiveByCorrelationId(string correlationId, TimeSpan timeout, MessageQueueTransaction transaction) => By(ByCorrelation(correlationId), timeout, true);
        public Message ReceiveByCorrelationId(string correlationId, TimeSpan timeout, MessageQueueTransactionType transactionType) => By(ByCorrelation(correlationId), timeout, true);
        public Message ReceiveById(string id) => By(ById(id), null, true);
        public Message ReceiveById(string id, MessageQueueTransactionType transactionType) => By(ById(id), null, true);
        public Message ReceiveById(string id, MessageQueueTransaction transaction) => By(ById(id), null, true);
        public Message ReceiveById(string id, TimeSpan timeout) => By(ById(id), timeout, true);
        public Message ReceiveById(string id, TimeSpan timeout, MessageQueueTransaction transaction) => By(ById(id), timeout, true);
        public Message ReceiveById(string id, TimeSpan timeout, MessageQueueTransactionType transactionType) => By(ById(id), timeout, true);
        public Message ReceiveByLookupId(long lookupId) => By(ByLookup(MessageLookupAction.Current, lookupId), null, true);
        public Message ReceiveByLookupId(MessageLookupAction action, long lookupId, MessageQueueTransaction transaction) => By(ByLookup(action, lookupId), null, true);
        public Message ReceiveByLookupId(MessageLookupAction action, long lookupId, MessageQueueTransactionType transactionType) => By(ByLookup(action, lookupId), null, true);

        /// <summary>
        /// Properties are read from the folder each time: nothing to refresh.
        /// </summary>
        public void Refresh() { }

        public void ResetPermissions() { }

        public void Send(object obj) => Send(obj, (string)null);
        public void Send(object obj, MessageQueueTransaction transaction) => Send(obj, (string)null);
        public void Send(object obj, MessageQueueTransactionType transactionType) => Send(obj, (string)null);

        /// <summary>
        /// Writes the body through the message's formatter (else the queue's) and puts the message at the end of
        /// the queue; the message gets its Id and LookupId.
        /// </summary>
        public void Send(object obj, string label)
        {
            var message = obj as Message ?? new Message(obj);
            if (label != null)
            {
                message.Label = label;
            }
            if (!Exists(Path))
            {
                throw new MessageQueueException(MessageQueueErrorCode.QueueNotFound);
            }
            if (message.BodyGiven)
            {
                (message.Formatter ?? Formatter).Write(message, message.Body);
            }

            long last, lookupId;
            do
            {
                last = Interlocked.Read(ref _lastLookupId);
                lookupId = Math.Max(DateTime.UtcNow.Ticks, last + 1);
            } while (Interlocked.CompareExchange(ref _lastLookupId, lookupId, last) != last);
            var guid = Guid.NewGuid();
            // The Id keeps MSMQ's shape of a GUID, a backslash and a number, but the GUID here is
            // new for each message instead of naming the sending machine.
            message.Id = guid + "\\" + lookupId;
            message.LookupId = lookupId;

            var file = System.IO.Path.Combine(Folder(Path), lookupId.ToString("D19") + "-" + guid.ToString("N"));
            message.Save(file + ".tmp");
            File.Move(file + ".tmp", file + ".msg");
        }

        public void Send(object obj, string label, MessageQueueTransaction transaction) => Send(obj, label);
        public void Send(object obj, string label, MessageQueueTransactionType transactionType) => Send(obj, label);

        public void SetPermissions(AccessControlList dacl) { }
        public void SetPermissions(MessageQueueAccessControlEntry ace) { }
        public void SetPermissions(string user, MessageQueueAccessRights rights) { }
        public void SetPermissions(string user, MessageQueueAccessRights rights, AccessControlEntryType entryType) { }

        /// <summary>
        /// The queue's messages, oldest first, read with this queue's formatter.
        /// </summary>
        internal List<Message> ReadAll()
        {
            var messages = new List<Message>();
            foreach (var file in Files())
            {
                try
                {
                    var message = Message.Load(file);
                    message.Formatter = Formatter;
                    messages.Add(message);
                }
                catch (IOException)
                {
                    // Taken by another receiver meanwhile.
                }
            }
            return messages;
        }

        private IEnumerable<string> Files()
        {
            if (!Exists(Path))
            {
                throw new MessageQueueException(MessageQueueErrorCode.QueueNotFound);
            }
            return Directory.GetFiles(Folder(Path), "*.msg").OrderBy(file => System.IO.Path.GetFileName(file), StringComparer.Ordinal);
        }

        /// <summary>
        /// Polls until pick finds a message (and, to receive, this process is the one that takes its file) or the
        /// timeout elapses.
        /// </summary>
        private Message Wait(Func<List<Message>, Message> pick, TimeSpan timeout, bool remove)
        {
            var until = timeout >= InfiniteTimeout ? DateTime.MaxValue : DateTime.UtcNow + timeout;
            while (true)
            {
                var message = pick(ReadAll());
                if (message != null && (!remove || Take(message.File)))
                {
                    return message;
                }
                if (message == null)
                {
                    if (DateTime.UtcNow >= until)
                    {
                        throw new MessageQueueException(MessageQueueErrorCode.IOTimeout);
                    }
                    // Receivers poll, so a message sent meanwhile is seen up to 50 ms late,
                    // whereas MSMQ wakes a waiting receiver when a message arrives.
                    Thread.Sleep(50);
                }
            }
        }

        private static bool Take(string file)
        {
            var taken = file + "." + Guid.NewGuid().ToString("N");
            try
            {
                File.Move(file, taken);
            }
            catch (IOException)
            {
                return false;
            }
            File.Delete(taken);
            return true;
        }

        /// <summary>
        /// A lookup without timeout that finds nothing throws InvalidOperationException, as MSMQ does.
        /// </summary>
        private Message By(Func<List<Message>, Message> pick, TimeSpan? timeout, bool remove)
        {
            try
            {
                return Wait(pick, timeout ?? TimeSpan.Zero, remove);
            }
            catch (MessageQueueException e) when (timeout == null && e.MessageQueueErrorCode == MessageQueueErrorCode.IOTimeout)
            {
                throw new InvalidOperationException("Message requested was not found in the queue specified.");
            }
        }

        private static Func<List<Message>, Message> ById(string id) => list => list.FirstOrDefault(m => m.Id == id);

        private static Func<List<Message>, Message> ByCorrelation(string correlationId) => list => list.FirstOrDefault(m => m.CorrelationId == correlationId);

        private static Func<List<Message>, Message> ByLookup(MessageLookupAction action, long lookupId) => list =>
            action == MessageLookupAction.First ? list.FirstOrDefault()
            : action == MessageLookupAction.Last ? list.LastOrDefault()
            : action == MessageLookupAction.Next ? list.FirstOrDefault(m => m.LookupId > lookupId)
            : action == MessageLookupAction.Previous ? list.LastOrDefault(m => m.LookupId < lookupId)
            : list.FirstOrDefault(m => m.LookupId == lookupId);

        private static Message AtCursor(List<Message> list, Cursor cursor, PeekAction action)
        {
            var message = cursor?.LookupId == null ? list.FirstOrDefault()
                : list.FirstOrDefault(m => action == PeekAction.Next ? m.LookupId > cursor.LookupId : m.LookupId >= cursor.LookupId);
            if (cursor != null && message != null)
            {
                cursor.LookupId = message.LookupId;
            }
            return message;
        }

        /// <summary>
        /// Runs the peek or receive on a pool thread; at the end calls back, or without a callback raises
        /// PeekCompleted / ReceiveCompleted.
        /// </summary>
        private IAsyncResult Begin(Func<Message> operation, bool receive, object state, AsyncCallback callback)
        {
            var result = new QueueAsyncResult(state);
            ThreadPool.QueueUserWorkItem(_ =>
            {
                result.Run(operation);
                if (callback != null)
                {
                    callback(result);
                }
                else if (receive)
                {
                    // SynchronizingObject is not used: handlers run on the pool thread, whereas
                    // the real queue marshals the event call through that object when it is set.
                    ReceiveCompleted?.Invoke(this, new ReceiveCompletedEventArgs(this, result));
                }
                else
                {
                    PeekCompleted?.Invoke(this, new PeekCompletedEventArgs(this, result));
                }
            });
            return result;
        }

        private static Exception DirectoryService() => new NotSupportedException("Public queues live in the Windows directory service, which is not there.");

        private static string Folder(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                throw new ArgumentException("Invalid queue path name.", nameof(path));
            }
            var name = path.ToLowerInvariant();
            // Only DIRECT=OS format names are unwrapped; other format names such as DIRECT=TCP or
            // PUBLIC= become folder names of their own, where MSMQ resolves them to the queue they
            // name.
            if (name.StartsWith("formatname:direct=os:"))
            {
                name = name.Substring("formatname:direct=os:".Length);
            }
            if (name.StartsWith(Environment.MachineName.ToLowerInvariant() + "\\"))
            {
                name = "." + name.Substring(Environment.MachineName.Length);
            }
            return System.IO.Path.Combine(Root, new string(name.Select(c => char.IsLetterOrDigit(c) || c == '-' ? c : '_').ToArray()));
        }
    }
}
