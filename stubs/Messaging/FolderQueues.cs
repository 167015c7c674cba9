// Stand-in for the message queue server (MSMQ) that System.Messaging's queues live on, which
// cannot be had here. Mono's System.Messaging hands every queue operation to a messaging provider.
// Mono 6.8 reads the provider's name from the appSettings key MONO_MESSAGING_PROVIDER and takes
// only its RabbitMQ provider ("rabbitmq", the default), which it loads by assembly name
// (Mono.Messaging.RabbitMQ) and type name (Mono.Messaging.RabbitMQ.RabbitMQMessagingProvider). This
// assembly carries those names, so its copy in the program's folder, or in a folder on MONO_PATH,
// is loaded before the one in Mono's GAC and is the provider.
//
// The queue host is this machine, whatever host a path names: each queue is a folder under the
// root that the environment variable MESSAGE_QUEUE_ROOT names (default: <temp>/msmq), the queue's
// name its path inside (private$/x for a private queue x). Send writes one file per message (label,
// body, body type, correlation id, response queue, app-specific value, id, sent time); Receive,
// Peek and BeginReceive take the oldest, waiting for one to arrive.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Xml.Linq;

namespace Mono.Messaging.RabbitMQ
{
    public class RabbitMQMessagingProvider : IMessagingProvider
    {
        public IMessage CreateMessage()
        {
            return new MessageBase();
        }

        public IMessageQueue GetMessageQueue(QueueReference qRef)
        {
            return new FolderQueue(qRef);
        }

        public IMessageQueue CreateMessageQueue(QueueReference qRef, bool transactional) { throw new NotImplementedException(); }
        public IMessageQueueTransaction CreateMessageQueueTransaction() { throw new NotImplementedException(); }
        public void DeleteQueue(QueueReference qRef) { throw new NotImplementedException(); }
        public bool Exists(QueueReference qRef) { throw new NotImplementedException(); }
        public IMessageQueue[] GetPublicQueues() { throw new NotImplementedException(); }
    }

    public class FolderQueue : IMessageQueue
    {
        private static long sequence;
        private volatile bool closed;
        // The System.Messaging.MessageQueue that wraps this queue (see PeekCompleted).
        private object wrapper;

        public FolderQueue(QueueReference qRef)
        {
            QRef = qRef;
        }

        public QueueReference QRef { get; set; }

        private string Folder
        {
            get
            {
                string root = Environment.GetEnvironmentVariable("MESSAGE_QUEUE_ROOT");
                if (string.IsNullOrEmpty(root))
                    root = Path.Combine(Path.GetTempPath(), "msmq");
                return Path.Combine(root, QRef.Queue.Replace('\\', Path.DirectorySeparatorChar));
            }
        }

        public bool CanRead { get { return QRef.Queue.Length > 0; } }
        public bool CanWrite { get { return QRef.Queue.Length > 0; } }
        public bool Transactional { get { return false; } }

        public void Send(IMessage message)
        {
            if (closed)
                throw new MonoMessagingException("The queue is closed.");
            long number = Interlocked.Increment(ref sequence);
            DateTime sent = DateTime.Now;
            string id = Guid.NewGuid().ToString("B") + "\\" + number;
            MemoryStream body = new MemoryStream();
            if (message.BodyStream != null)
            {
                long at = message.BodyStream.Position;
                message.BodyStream.Position = 0;
                message.BodyStream.CopyTo(body);
                message.BodyStream.Position = at;
            }
            XElement file = new XElement("message",
                new XAttribute("id", id),
                new XAttribute("sent", sent.ToString("o")),
                new XAttribute("source", Environment.MachineName),
                new XAttribute("label", message.Label ?? ""),
                new XAttribute("bodyType", message.BodyType),
                new XAttribute("correlationId", message.CorrelationId ?? ""),
                new XAttribute("responseQueue", message.ResponseQueue == null ? "" : message.ResponseQueue.QRef.ToString()),
                new XAttribute("appSpecific", message.AppSpecific),
                Convert.ToBase64String(body.ToArray()));
            Directory.CreateDirectory(Folder);
            // Named by time and sequence, so the names sort oldest first; written under another
            // name and then renamed, so a reader never sees half a message.
            string name = Path.Combine(Folder, sent.Ticks.ToString("D19") + "-" + number.ToString("D10") + ".msg");
            file.Save(name + ".new");
            File.Move(name + ".new", name);
            message.SetDeliveryInfo(Acknowledgment.None, DateTime.MinValue, this, id, MessageType.Normal, new byte[0], 0, sent, Environment.MachineName, null);
        }

        public IMessage Receive() { return Take(true, TimeSpan.MaxValue); }
        public IMessage Receive(TimeSpan timeout) { return Take(true, timeout); }
        public IMessage Peek() { return Take(false, TimeSpan.MaxValue); }
        public IMessage Peek(TimeSpan timeout) { return Take(false, timeout); }

        /// <summary>
        /// The oldest message, removed from the queue unless peeked; a receive claims its file by
        /// renaming it, so two readers never take the same message.
        /// </summary>
        private IMessage Take(bool remove, TimeSpan timeout)
        {
            DateTime end = timeout == TimeSpan.MaxValue ? DateTime.MaxValue : DateTime.UtcNow + timeout;
            while (true)
            {
                if (closed)
                    throw new MonoMessagingException("The queue is closed.");
                string[] files = Directory.Exists(Folder) ? Directory.GetFiles(Folder, "*.msg") : new string[0];
                foreach (string file in files.OrderBy(f => f, StringComparer.Ordinal))
                {
                    try
                    {
                        if (!remove)
                            return Read(file);
                        File.Move(file, file + ".taken");
                        IMessage message = Read(file + ".taken");
                        File.Delete(file + ".taken");
                        return message;
                    }
                    catch (IOException)
                    {
                        // Taken by another reader meanwhile.
                    }
                }
                if (DateTime.UtcNow >= end)
                    throw new MonoMessagingException("Timeout for the requested operation has expired.");
                Thread.Sleep(50);
            }
        }

        private IMessage Read(string path)
        {
            XElement file = XElement.Load(path);
            MessageBase message = new MessageBase();
            message.Label = (string)file.Attribute("label");
            message.BodyType = (int)file.Attribute("bodyType");
            message.CorrelationId = (string)file.Attribute("correlationId");
            message.AppSpecific = (int)file.Attribute("appSpecific");
            string responseQueue = (string)file.Attribute("responseQueue");
            if (responseQueue.Length > 0)
                message.ResponseQueue = new FolderQueue(QueueReference.Parse(responseQueue));
            message.BodyStream = new MemoryStream(Convert.FromBase64String(file.Value));
            message.SetDeliveryInfo(Acknowledgment.None, File.GetLastWriteTime(path), this, (string)file.Attribute("id"), MessageType.Normal,
                new byte[0], 0, DateTime.Parse((string)file.Attribute("sent"), null, System.Globalization.DateTimeStyles.RoundtripKind),
                (string)file.Attribute("source"), null);
            return message;
        }

        public IAsyncResult BeginReceive() { return BeginReceive(TimeSpan.MaxValue, null, null); }
        public IAsyncResult BeginReceive(TimeSpan timeout) { return BeginReceive(timeout, null, null); }
        public IAsyncResult BeginReceive(TimeSpan timeout, object stateObject) { return BeginReceive(timeout, stateObject, null); }

        /// <summary>
        /// Waits for the oldest message on a background thread, then calls the callback and raises
        /// ReceiveCompleted on the MessageQueue that wraps this queue, with it as the sender.
        /// </summary>
        public IAsyncResult BeginReceive(TimeSpan timeout, object stateObject, AsyncCallback callback)
        {
            AsyncReceive result = new AsyncReceive(stateObject);
            Thread thread = new Thread(() =>
            {
                try
                {
                    result.Message = Take(true, timeout);
                }
                catch (Exception ex)
                {
                    result.Error = ex;
                }
                result.Complete();
                if (callback != null)
                    callback(result);
                // Mono's MessageQueue subscribes only to its provider's PeekCompleted, never to
                // ReceiveCompleted, so its own ReceiveCompleted is raised here through the
                // handler it leaves unsubscribed.
                if (wrapper != null)
                    wrapper.GetType().GetMethod("DelegateReceiveCompleted", BindingFlags.NonPublic | BindingFlags.Instance)
                        .Invoke(wrapper, new object[] { wrapper, new CompletedEventArgs(result) });
            });
            thread.IsBackground = true;
            thread.Name = "Receive " + QRef;
            thread.Start();
            return result;
        }

        public IMessage EndReceive(IAsyncResult asyncResult)
        {
            AsyncReceive result = (AsyncReceive)asyncResult;
            result.AsyncWaitHandle.WaitOne();
            if (result.Error != null)
                throw new MonoMessagingException(result.Error.Message, result.Error);
            return result.Message;
        }

        public void Close()
        {
            closed = true;
        }

        /// <summary>System.Messaging's MessageQueue subscribes here as it wraps this queue.</summary>
        public event CompletedEventHandler PeekCompleted
        {
            add { wrapper = value.Target; }
            remove { }
        }

        public event CompletedEventHandler ReceiveCompleted
        {
            add { }
            remove { }
        }

        private sealed class AsyncReceive : IAsyncResult
        {
            private readonly ManualResetEvent done = new ManualResetEvent(false);

            public AsyncReceive(object state)
            {
                AsyncState = state;
            }

            public IMessage Message;
            public Exception Error;
            public object AsyncState { get; private set; }
            public WaitHandle AsyncWaitHandle { get { return done; } }
            public bool CompletedSynchronously { get { return false; } }
            public bool IsCompleted { get; private set; }

            public void Complete()
            {
                IsCompleted = true;
                done.Set();
            }
        }

        public IAsyncResult BeginPeek() { throw new NotImplementedException(); }
        public IAsyncResult BeginPeek(TimeSpan timeout) { throw new NotImplementedException(); }
        public IAsyncResult BeginPeek(TimeSpan timeout, object stateObject) { throw new NotImplementedException(); }
        public IAsyncResult BeginPeek(TimeSpan timeout, object stateObject, AsyncCallback callback) { throw new NotImplementedException(); }
        public IMessage EndPeek(IAsyncResult asyncResult) { throw new NotImplementedException(); }
        public IMessageEnumerator GetMessageEnumerator() { throw new NotImplementedException(); }
        public IMessage PeekByCorrelationId(string correlationId) { throw new NotImplementedException(); }
        public IMessage PeekByCorrelationId(string correlationId, TimeSpan timeout) { throw new NotImplementedException(); }
        public IMessage PeekById(string id) { throw new NotImplementedException(); }
        public IMessage PeekById(string id, TimeSpan timeout) { throw new NotImplementedException(); }
        public void Purge() { throw new NotImplementedException(); }
        public IMessage Receive(IMessageQueueTransaction transaction) { throw new NotImplementedException(); }
        public IMessage Receive(MessageQueueTransactionType transactionType) { throw new NotImplementedException(); }
        public IMessage Receive(TimeSpan timeout, IMessageQueueTransaction transaction) { throw new NotImplementedException(); }
        public IMessage Receive(TimeSpan timeout, MessageQueueTransactionType transactionType) { throw new NotImplementedException(); }
        public IMessage ReceiveByCorrelationId(string correlationId) { throw new NotImplementedException(); }
        public IMessage ReceiveByCorrelationId(string correlationId, IMessageQueueTransaction transaction) { throw new NotImplementedException(); }
        public IMessage ReceiveByCorrelationId(string correlationId, MessageQueueTransactionType transactionType) { throw new NotImplementedException(); }
        public IMessage ReceiveByCorrelationId(string correlationId, TimeSpan timeout) { throw new NotImplementedException(); }
        public IMessage ReceiveByCorrelationId(string correlationId, TimeSpan timeout, IMessageQueueTransaction transaction) { throw new NotImplementedException(); }
        public IMessage ReceiveByCorrelationId(string correlationId, TimeSpan timeout, MessageQueueTransactionType transactionType) { throw new NotImplementedException(); }
        public IMessage ReceiveById(string id) { throw new NotImplementedException(); }
        public IMessage ReceiveById(string id, IMessageQueueTransaction transaction) { throw new NotImplementedException(); }
        public IMessage ReceiveById(string id, MessageQueueTransactionType transactionType) { throw new NotImplementedException(); }
        public IMessage ReceiveById(string id, TimeSpan timeout) { throw new NotImplementedException(); }
        public IMessage ReceiveById(string id, TimeSpan timeout, IMessageQueueTransaction transaction) { throw new NotImplementedException(); }
        public IMessage ReceiveById(string id, TimeSpan timeout, MessageQueueTransactionType transactionType) { throw new NotImplementedException(); }
        public void Send(IMessage message, IMessageQueueTransaction transaction) { throw new NotImplementedException(); }
        public void Send(IMessage message, MessageQueueTransactionType transactionType) { throw new NotImplementedException(); }
        public void SendPeekCompleted(IAsyncResult result) { throw new NotImplementedException(); }
        public void SendReceiveCompleted(IAsyncResult result) { throw new NotImplementedException(); }
        public bool Authenticate { get { throw new NotImplementedException(); } set { throw new NotImplementedException(); } }
        public short BasePriority { get { throw new NotImplementedException(); } set { throw new NotImplementedException(); } }
        public Guid Category { get { throw new NotImplementedException(); } set { throw new NotImplementedException(); } }
        public DateTime CreateTime { get { throw new NotImplementedException(); } }
        public bool DenySharedReceive { get { throw new NotImplementedException(); } set { throw new NotImplementedException(); } }
        public EncryptionRequired EncryptionRequired { get { throw new NotImplementedException(); } set { throw new NotImplementedException(); } }
        public Guid Id { get { throw new NotImplementedException(); } }
        public DateTime LastModifyTime { get { throw new NotImplementedException(); } }
        public long MaximumJournalSize { get { throw new NotImplementedException(); } set { throw new NotImplementedException(); } }
        public long MaximumQueueSize { get { throw new NotImplementedException(); } set { throw new NotImplementedException(); } }
        public IntPtr ReadHandle { get { throw new NotImplementedException(); } }
        public System.ComponentModel.ISynchronizeInvoke SynchronizingObject { get { throw new NotImplementedException(); } set { throw new NotImplementedException(); } }
        public bool UseJournalQueue { get { throw new NotImplementedException(); } set { throw new NotImplementedException(); } }
        public IntPtr WriteHandle { get { throw new NotImplementedException(); } }
    }
}
