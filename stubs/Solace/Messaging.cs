// Stand-in for the message broker vendor's .NET client API (SolaceSystems.Solclient.Messaging),
// which is not served. It holds only the members that the maker's wrapper FenviviaSolace.Net
// (src/FenviviaSolace/Net) calls. There is no network: a session connects to the in-process router
// (SolaceRouter) that was opened under the host name of its SessionProperties.Host, so the host
// names that the code holds are only keys here. A session subscribes topics, publishes, sends a
// request that waits for the first reply up to its timeout, and answers a request it received;
// it hands its messages and session events to its handlers on a thread of its own.
using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;

namespace SolaceSystems.Solclient.Messaging
{
    public enum ReturnCode
    {
        SOLCLIENT_OK = 0,
        SOLCLIENT_INCOMPLETE = 7,
        SOLCLIENT_FAIL = -1,
    }

    public enum SessionEvent
    {
        UpNotice,
        DownError,
    }

    public class ContextProperties { }

    public class ContextEventArgs : EventArgs { }

    public class SessionProperties
    {
        /// <summary> "tcp://host:port" or "tcps://host:port"; the host name picks the router </summary>
        public string Host { get; set; }
        public string VPNName { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
        /// <summary> how many more times Connect tries when no router is open under the host name </summary>
        public int ConnectRetries { get; set; }
        /// <summary> kept only: an in-process session is never dropped, so it never reconnects </summary>
        public int ReconnectRetries { get; set; }
    }

    public class MessageEventArgs : EventArgs
    {
        public MessageEventArgs(IMessage message) { Message = message; }
        public IMessage Message { get; }
    }

    public class SessionEventArgs : EventArgs
    {
        public SessionEventArgs(SessionEvent @event) { Event = @event; }
        public SessionEvent Event { get; }
    }

    public interface ITopic
    {
        string Name { get; }
    }

    public interface IMessage : IDisposable
    {
        ITopic Destination { get; set; }
        byte[] BinaryAttachment { get; set; }
    }

    public interface IContext : IDisposable
    {
        ISession CreateSession(SessionProperties properties, EventHandler<MessageEventArgs> messageHandler, EventHandler<SessionEventArgs> eventHandler);
    }

    public interface ISession : IDisposable
    {
        ReturnCode Connect();
        ReturnCode Subscribe(ITopic topic, bool waitForConfirm);
        ReturnCode Send(IMessage message);
        ReturnCode SendRequest(IMessage request, out IMessage reply, int timeoutInMsecs);
        ReturnCode SendReply(IMessage request, IMessage reply);
    }

    public class ContextFactory
    {
        public static ContextFactory Instance { get; } = new ContextFactory();

        public IContext CreateContext(ContextProperties properties, EventHandler<ContextEventArgs> handler) => new Context();

        public ITopic CreateTopic(string name) => new Topic(name);

        public IMessage CreateMessage() => new Message();
    }

    internal class Topic : ITopic
    {
        public Topic(string name) { Name = name; }
        public string Name { get; }
    }

    internal class Message : IMessage
    {
        public ITopic Destination { get; set; }
        public byte[] BinaryAttachment { get; set; }
        /// <summary> set on a request: the first reply completes it </summary>
        internal TaskCompletionSource<IMessage> ReplyTo { get; set; }

        internal Message Copy() => new Message { Destination = Destination, BinaryAttachment = BinaryAttachment, ReplyTo = ReplyTo };

        public void Dispose() { }
    }

    internal class Context : IContext
    {
        public ISession CreateSession(SessionProperties properties, EventHandler<MessageEventArgs> messageHandler, EventHandler<SessionEventArgs> eventHandler)
            => new Session(properties, messageHandler, eventHandler);

        public void Dispose() { }
    }

    internal class Session : ISession
    {
        private readonly SessionProperties _properties;
        private readonly EventHandler<MessageEventArgs> _messageHandler;
        private readonly EventHandler<SessionEventArgs> _eventHandler;
        private readonly BlockingCollection<Action> _jobs = new BlockingCollection<Action>();
        private SolaceRouter _router;

        public Session(SessionProperties properties, EventHandler<MessageEventArgs> messageHandler, EventHandler<SessionEventArgs> eventHandler)
        {
            _properties = properties;
            _messageHandler = messageHandler;
            _eventHandler = eventHandler;
        }

        public ReturnCode Connect()
        {
            // "tcps://host:55443" -> "host"
            string host = _properties.Host.Substring(_properties.Host.IndexOf("://") + 3).Split(':')[0];
            for (int i = 0; (_router = SolaceRouter.Find(host)) == null; i++)
            {
                if (i >= _properties.ConnectRetries)
                    return ReturnCode.SOLCLIENT_FAIL;
                Thread.Sleep(100);
            }
            new Thread(() => { foreach (Action job in _jobs.GetConsumingEnumerable()) job(); }) { IsBackground = true }.Start();
            _jobs.Add(() => _eventHandler?.Invoke(this, new SessionEventArgs(SessionEvent.UpNotice)));
            return ReturnCode.SOLCLIENT_OK;
        }

        public ReturnCode Subscribe(ITopic topic, bool waitForConfirm)
        {
            if (_router == null)
                return ReturnCode.SOLCLIENT_FAIL;
            _router.Subscribe(this, topic.Name);
            return ReturnCode.SOLCLIENT_OK;
        }

        public ReturnCode Send(IMessage message)
        {
            if (_router == null)
                return ReturnCode.SOLCLIENT_FAIL;
            _router.Route(((Message)message).Copy());
            return ReturnCode.SOLCLIENT_OK;
        }

        public ReturnCode SendRequest(IMessage request, out IMessage reply, int timeoutInMsecs)
        {
            reply = null;
            if (_router == null)
                return ReturnCode.SOLCLIENT_FAIL;
            Message message = ((Message)request).Copy();
            message.ReplyTo = new TaskCompletionSource<IMessage>();
            _router.Route(message);
            if (!message.ReplyTo.Task.Wait(timeoutInMsecs))
                return ReturnCode.SOLCLIENT_INCOMPLETE;
            reply = message.ReplyTo.Task.Result;
            return ReturnCode.SOLCLIENT_OK;
        }

        public ReturnCode SendReply(IMessage request, IMessage reply)
        {
            TaskCompletionSource<IMessage> replyTo = ((Message)request).ReplyTo;
            if (_router == null || replyTo == null)
                return ReturnCode.SOLCLIENT_FAIL;
            replyTo.TrySetResult(((Message)reply).Copy());
            return ReturnCode.SOLCLIENT_OK;
        }

        internal void Deliver(Message message)
        {
            try { _jobs.Add(() => _messageHandler?.Invoke(this, new MessageEventArgs(message))); }
            catch (InvalidOperationException) { } // disposed: the message is dropped
        }

        public void Dispose()
        {
            _router?.Remove(this);
            _router = null;
            _jobs.CompleteAdding();
        }
    }
}
