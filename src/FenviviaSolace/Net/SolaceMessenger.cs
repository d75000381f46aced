/*
 * Wraps one Solace session. Connect creates the context and session and wires the message and
 * event callbacks, and Subscribe, Publish, SendReply and SendRequest then all use that session.
 * Before Connect, _session is null, so those calls fail with an exception that Catch reports as
 * CatchedReturnCode.Exception. Catch turns each native return code or exception into a
 * CatchedReturnCode and an OnLog line. SendRequest instead returns the native code itself. Dispose
 * releases the session and then the context.
 */
using System;
using FenviviaSolace.Net.Events;
using FenviviaSolace.Net.Native;
using SolaceSystems.Solclient.Messaging;

namespace FenviviaSolace.Net
{
    /// <summary>
    /// 訊息中介 (Solace) 的一條連線: Connect 建立 context 與 session;
    /// 訂閱的訊息以 OnReceive 交出, 連線與傳送的紀錄以 OnLog 交出, 斷線且不再重連時發出 OnCriticalDisconnect。
    /// 原生 API 的例外在此接住, 以 CatchedReturnCode 回傳
    /// </summary>
    public class SolaceMessenger : IDisposable
    {
        private readonly SessionProperties _properties;
        private IContext _context;
        private ISession _session;

        public event ReceiveEventHandler OnReceive;
        public event LogEventHandler OnLog;
        public event CriticalDisconnectEventHandler OnCriticalDisconnect;

        /// <param name="connectRetries">連線失敗時再試的次數</param>
        /// <param name="reconnect">連上後斷線時是否重連 (同樣 connectRetries 次); 否則斷線即發出 OnCriticalDisconnect</param>
        /// <param name="useSSL">以 TLS 連線 (tcps, port 55443), 否則 tcp, port 55555</param>
        public SolaceMessenger(string host, string vpnName, string userName, string password, int connectRetries, bool reconnect, bool useSSL = true)
        {
            // ReconnectRetries is 0 when reconnect is false, so a dropped link is not retried;
            // with connectRetries 3 and reconnect true, both counts are 3.
            _properties = new SessionProperties()
            {
                Host = useSSL ? $"tcps://{host}:55443" : $"tcp://{host}:55555",
                VPNName = vpnName,
                UserName = userName,
                Password = password,
                ConnectRetries = connectRetries,
                ReconnectRetries = reconnect ? connectRetries : 0,
            };
        }

        public CatchedReturnCode Connect()
        {
            // Connect and SubscribeTopic pass log true, so their successes are always logged.
            return Catch("Connect " + _properties.Host, true, () =>
            {
                _context = ContextFactory.Instance.CreateContext(new ContextProperties(), null);
                _session = _context.CreateSession(_properties, Session_OnMessage, Session_OnEvent);
                return _session.Connect();
            });
        }

        public CatchedReturnCode SubscribeTopic(SolaceTopic topic)
        {
            // The second argument (waitForConfirm) makes Subscribe wait for the broker's answer,
            // so a rejected subscription shows up here as a non-OK code.
            return Catch("Subscribe " + topic, true, () => _session.Subscribe(ContextFactory.Instance.CreateTopic(topic.OriginalTopicString), true));
        }

        /// <param name="log">成功時也以 OnLog 記下</param>
        public CatchedReturnCode Publish(SolaceTopic topic, byte[] data, bool log)
        {
            return Catch($"Publish {topic}|{data.Length} bytes", log, () =>
            {
                // The outgoing message is disposed once Send returns.
                using (IMessage message = CreateMessage(topic, data))
                {
                    return _session.Send(message);
                }
            });
        }

        /// <summary>
        /// 回覆收到的請求 (SolaceReceivePackage.Message)
        /// </summary>
        public CatchedReturnCode SendReply(IMessage request, byte[] data, bool log)
        {
            return Catch($"Reply {request.Destination.Name}|{data.Length} bytes", log, () =>
            {
                // CreateMessage gets null, so no Destination is set; SendReply takes its
                // addressing from the request.
                using (IMessage message = CreateMessage(null, data))
                {
                    return _session.SendReply(request, message);
                }
            });
        }

        /// <summary>
        /// 送出請求並等候回覆; 逾時回傳 SOLCLIENT_INCOMPLETE, response 為 null
        /// </summary>
        public ReturnCode SendRequest(SolaceTopic topic, byte[] request, out byte[] response, bool log, int timeoutMs)
        {
            response = null;
            try
            {
                using (IMessage message = CreateMessage(topic, request))
                {
                    IMessage reply;
                    ReturnCode rtn = _session.SendRequest(message, out reply, timeoutMs);
                    // The attachment is read before the reply is disposed; response stays null
                    // when no reply arrived.
                    if (reply != null)
                    {
                        response = reply.BinaryAttachment;
                        reply.Dispose();
                    }
                    // Non-OK codes are logged as Warn even when log is false; for example, a
                    // timeout logs "Request a/b:SOLCLIENT_INCOMPLETE".
                    if (log || rtn != ReturnCode.SOLCLIENT_OK)
                    {
                        OnLog?.Invoke(rtn == ReturnCode.SOLCLIENT_OK ? LogLevel.Info : LogLevel.Warn, $"Request {topic}:{rtn}");
                    }
                    return rtn;
                }
            }
            catch (Exception ex)
            {
                OnLog?.Invoke(LogLevel.Error, $"Request {topic}:{ex.Message}");
                return ReturnCode.SOLCLIENT_FAIL;
            }
        }

        public void Dispose()
        {
            // The session is disposed before the context it came from. Nulling both makes a second
            // Dispose do nothing.
            _session?.Dispose();
            _context?.Dispose();
            _session = null;
            _context = null;
        }

        private static IMessage CreateMessage(SolaceTopic topic, byte[] data)
        {
            IMessage message = ContextFactory.Instance.CreateMessage();
            if (topic != null)
            {
                message.Destination = ContextFactory.Instance.CreateTopic(topic.OriginalTopicString);
            }
            message.BinaryAttachment = data;
            return message;
        }

        /// <summary>
        /// Example: Publish with log false that returns SOLCLIENT_OK writes nothing. If it returns
        /// SOLCLIENT_FAIL, it writes Warn "Publish a/b|10 bytes:SOLCLIENT_FAIL" and yields Fail.
        /// </summary>
        private CatchedReturnCode Catch(string action, bool log, Func<ReturnCode> call)
        {
            try
            {
                ReturnCode rtn = call();
                if (rtn != ReturnCode.SOLCLIENT_OK)
                {
                    OnLog?.Invoke(LogLevel.Warn, $"{action}:{rtn}");
                    return CatchedReturnCode.Fail;
                }
                if (log)
                {
                    OnLog?.Invoke(LogLevel.Info, action);
                }
                return CatchedReturnCode.Success;
            }
            catch (Exception ex)
            {
                OnLog?.Invoke(LogLevel.Error, $"{action}:{ex.Message}");
                return CatchedReturnCode.Exception;
            }
        }

        private void Session_OnMessage(object sender, MessageEventArgs e)
        {
            // The topic name is taken from the incoming message's Destination.
            OnReceive?.Invoke(new SolaceReceivePackage(e.Message.Destination.Name, e.Message, e.Message.BinaryAttachment));
        }

        private void Session_OnEvent(object sender, SessionEventArgs e)
        {
            OnLog?.Invoke(LogLevel.Info, "Session " + e.Event);
            // Every session event is logged, but only DownError raises OnCriticalDisconnect.
            if (e.Event == SessionEvent.DownError)
            {
                OnCriticalDisconnect?.Invoke(this);
            }
        }
    }
}
