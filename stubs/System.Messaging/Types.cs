// Stands in for MSMQ's System.Messaging: the enums, errors, events, cursors and settings the queue wrapper passes through.
using System.Collections;
using System.Runtime.InteropServices;
using System.Threading;

namespace System.Messaging
{
    [Flags]
    public enum QueueAccessMode
    {
        Receive = 1,
        Send = 2,
        SendAndReceive = 3,
        Peek = 32,
        ReceiveAndAdmin = 129,
        PeekAndAdmin = 160
    }

    public enum EncryptionRequired
    {
        None = 0,
        Optional = 1,
        Body = 2
    }

    public enum PeekAction
    {
        Current = unchecked((int)0x80000000),
        Next = unchecked((int)0x80000001)
    }

    public enum MessageLookupAction
    {
        Current = 0,
        Next = 1,
        Previous = 2,
        First = 4,
        Last = 8
    }

    public enum MessageQueueTransactionType
    {
        None = 0,
        Automatic = 1,
        Single = 3
    }

    [Flags]
    public enum MessageQueueAccessRights
    {
        DeleteMessage = 1,
        PeekMessage = 2,
        ReceiveMessage = 3,
        WriteMessage = 4,
        FullControl = 983103
    }

    public enum AccessControlEntryType
    {
        Allow = 1,
        Set = 2,
        Deny = 3,
        Revoke = 4
    }

    /// <summary>
    /// MSMQ's error codes (HRESULTs) for what this stand-in reports.
    /// </summary>
    public enum MessageQueueErrorCode
    {
        QueueNotFound = -1072824317,
        QueueExists = -1072824315,
        IOTimeout = -1072824293
    }

    public class MessageQueueException : ExternalException
    {
        internal MessageQueueException(MessageQueueErrorCode errorCode)
            : base(errorCode == MessageQueueErrorCode.IOTimeout ? "Timeout for the requested operation has expired."
                : errorCode == MessageQueueErrorCode.QueueExists ? "A queue with the same path name already exists."
                : "The queue does not exist or you do not have sufficient permissions to perform the operation.", (int)errorCode)
        {
            MessageQueueErrorCode = errorCode;
        }

        public MessageQueueErrorCode MessageQueueErrorCode { get; }
    }

    public delegate void PeekCompletedEventHandler(object sender, PeekCompletedEventArgs e);

    public delegate void ReceiveCompletedEventHandler(object sender, ReceiveCompletedEventArgs e);

    public class PeekCompletedEventArgs : EventArgs
    {
        private readonly MessageQueue _sender;

        internal PeekCompletedEventArgs(MessageQueue sender, IAsyncResult result)
        {
            _sender = sender;
            AsyncResult = result;
        }

        public IAsyncResult AsyncResult { get; set; }

        public Message Message => _sender.EndPeek(AsyncResult);
    }

    public class ReceiveCompletedEventArgs : EventArgs
    {
        private readonly MessageQueue _sender;

        internal ReceiveCompletedEventArgs(MessageQueue sender, IAsyncResult result)
        {
            _sender = sender;
            AsyncResult = result;
        }

        public IAsyncResult AsyncResult { get; set; }

        public Message Message => _sender.EndReceive(AsyncResult);
    }

    /// <summary>
    /// A peek or receive running on a pool thread; End hands back its message or throws its error.
    /// </summary>
    internal class QueueAsyncResult : IAsyncResult
    {
        private readonly ManualResetEvent _done = new ManualResetEvent(false);
        private Message _message;
        private Exception _error;

        internal QueueAsyncResult(object state)
        {
            AsyncState = state;
        }

        public object AsyncState { get; }
        public WaitHandle AsyncWaitHandle => _done;
        public bool CompletedSynchronously => false;
        public bool IsCompleted => _done.WaitOne(0);

        internal void Run(Func<Message> operation)
        {
            try
            {
                _message = operation();
            }
            catch (Exception e)
            {
                _error = e;
            }
            _done.Set();
        }

        internal Message End()
        {
            _done.WaitOne();
            if (_error != null)
            {
                throw _error;
            }
            return _message;
        }
    }

    /// <summary>
    /// A place in a queue: the lookup id of the message it last stood on.
    /// </summary>
    public sealed class Cursor : IDisposable
    {
        internal long? LookupId { get; set; }

        public void Close() { }

        public void Dispose() { }
    }

    /// <summary>
    /// Walks the queue's messages oldest first; each MoveNext reads the queue again, so it also sees messages
    /// sent after it started.
    /// </summary>
    public class MessageEnumerator : MarshalByRefObject, IEnumerator, IDisposable
    {
        private readonly MessageQueue _queue;
        private long _position = -1;

        internal MessageEnumerator(MessageQueue queue)
        {
            _queue = queue;
        }

        public Message Current { get; private set; }

        object IEnumerator.Current => Current;

        public bool MoveNext()
        {
            Current = _queue.ReadAll().Find(m => m.LookupId > _position);
            _position = Current?.LookupId ?? long.MaxValue;
            return Current != null;
        }

        public void Reset()
        {
            _position = -1;
            Current = null;
        }

        public void Close() { }

        public void Dispose() { }
    }

    /// <summary>
    /// Sends and receives under a transaction take effect at once: Commit and Abort change nothing.
    /// </summary>
    public class MessageQueueTransaction : IDisposable
    {
        public void Begin() { }

        public void Commit() { }

        public void Abort() { }

        public void Dispose() { }
    }

    public sealed class SecurityContext : IDisposable
    {
        public void Dispose() { }
    }

    /// <summary>
    /// Enumerates the public queues of the directory service, which is not there: nothing makes one.
    /// </summary>
    public class MessageQueueEnumerator { }

    public class MessageQueueCriteria { }

    public class DefaultPropertiesToSend { }

    public class MessagePropertyFilter { }

    public class AccessControlList { }

    public class MessageQueueAccessControlEntry { }
}
