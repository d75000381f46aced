/*
 * Event contract of the Solace messenger: delegates for received messages, log lines and
 * unrecoverable disconnects, plus the package handed to receive handlers.
 */
using SolaceSystems.Solclient.Messaging;

namespace FenviviaSolace.Net.Events
{
    /// <summary>
    /// Severity sent with each OnLog call: Info for successes and session events, Warn for non-OK
    /// return codes, Error for caught exceptions.
    /// </summary>
    public enum LogLevel
    {
        Info,
        Warn,
        Error,
    }

    public delegate void ReceiveEventHandler(SolaceReceivePackage recv);

    public delegate void LogEventHandler(LogLevel level, string msg);

    public delegate void CriticalDisconnectEventHandler(object sender);

    /// <summary>
    /// 收到的一則訊息; 請求以 Message 交給 SolaceMessenger.SendReply 回覆
    /// </summary>
    public class SolaceReceivePackage
    {
        /// <summary>
        /// Message is kept so SendReply can answer it.
        /// </summary>
        public SolaceReceivePackage(string topicName, IMessage message, byte[] binaryAttachment)
        {
            TopicName = topicName;
            Message = message;
            BinaryAttachment = binaryAttachment;
        }

        public string TopicName { get; }

        public IMessage Message { get; }

        public byte[] BinaryAttachment { get; }
    }
}
