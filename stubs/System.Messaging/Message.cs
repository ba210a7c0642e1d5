// Stands in for MSMQ's System.Messaging.Message and XmlMessageFormatter: a message kept as one file of its queue's folder.
using System.ComponentModel;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace System.Messaging
{
    /// <summary>
    /// A message: its body goes through a formatter into BodyStream when sent, and comes back out of it through
    /// the receiving queue's formatter when Body is read.
    /// </summary>
    public class Message : Component
    {
        private object _body;

        public Message() { }

        public Message(object body)
        {
            Body = body;
        }

        public Message(object body, IMessageFormatter formatter)
        {
            Body = body;
            Formatter = formatter;
        }

        public object Body
        {
            get => BodyGiven || BodyStream == null
                ? _body
                : (Formatter ?? throw new InvalidOperationException("Cannot find a formatter capable of reading this message.")).Read(this);
            set
            {
                _body = value;
                BodyGiven = true;
            }
        }

        public Stream BodyStream { get; set; }
        public string CorrelationId { get; set; } = string.Empty;
        public IMessageFormatter Formatter { get; set; }
        public string Id { get; internal set; } = string.Empty;
        public string Label { get; set; } = string.Empty;
        public long LookupId { get; internal set; }
        public bool Recoverable { get; set; }

        /// <summary>
        /// The body was set as an object (not read from a queue), so sending formats it.
        /// </summary>
        internal bool BodyGiven { get; private set; }

        /// <summary>
        /// The file the message was read from.
        /// </summary>
        internal string File { get; private set; }

        internal void Save(string file)
        {
            var body = new MemoryStream();
            if (BodyStream != null)
            {
                BodyStream.Position = 0;
                BodyStream.CopyTo(body);
            }
            // Unlike MSMQ, which keeps messages in its own store, this stub writes each message to
            // a file: Id, CorrelationId, Label, Recoverable, LookupId, then the body's length and
            // bytes. Load reads them back in this same order, so the two must change together.
            using (var writer = new BinaryWriter(System.IO.File.Create(file)))
            {
                writer.Write(Id);
                writer.Write(CorrelationId ?? string.Empty);
                writer.Write(Label ?? string.Empty);
                writer.Write(Recoverable);
                writer.Write(LookupId);
                writer.Write((int)body.Length);
                writer.Write(body.ToArray());
            }
        }

        internal static Message Load(string file)
        {
            using (var reader = new BinaryReader(System.IO.File.OpenRead(file)))
            {
                return new Message
                {
                    Id = reader.ReadString(),
                    CorrelationId = reader.ReadString(),
                    Label = reader.ReadString(),
                    Recoverable = reader.ReadBoolean(),
                    LookupId = reader.ReadInt64(),
                    BodyStream = new MemoryStream(reader.ReadBytes(reader.ReadInt32())),
                    File = file
                };
            }
        }
    }

    public interface IMessageFormatter : ICloneable
    {
        bool CanRead(Message message);

        object Read(Message message);

        void Write(Message message, object obj);
    }

    /// <summary>
    /// Writes a body as XML of its type; reads it as the first of TargetTypes whose XML it is.
    /// </summary>
    public class XmlMessageFormatter : IMessageFormatter
    {
        public XmlMessageFormatter() : this(new Type[0]) { }

        public XmlMessageFormatter(Type[] targetTypes)
        {
            TargetTypes = targetTypes;
        }

        public Type[] TargetTypes { get; set; }

        public bool CanRead(Message message)
        {
            try
            {
                Read(message);
                return true;
            }
            catch (InvalidOperationException)
            {
                return false;
            }
        }

        public object Read(Message message)
        {
            message.BodyStream.Position = 0;
            using (var reader = XmlReader.Create(message.BodyStream, new XmlReaderSettings { CloseInput = false }))
            {
                foreach (var type in TargetTypes)
                {
                    var serializer = new XmlSerializer(type);
                    if (serializer.CanDeserialize(reader))
                    {
                        return serializer.Deserialize(reader);
                    }
                }
            }
            throw new InvalidOperationException("Cannot deserialize the message passed as an argument. Cannot recognize the serialization format.");
        }

        public void Write(Message message, object obj)
        {
            if (obj == null)
            {
                throw new ArgumentNullException(nameof(obj));
            }
            var stream = new MemoryStream();
            new XmlSerializer(obj.GetType()).Serialize(stream, obj);
            message.BodyStream = stream;
        }

        public object Clone() => new XmlMessageFormatter((Type[])TargetTypes.Clone());
    }
}
