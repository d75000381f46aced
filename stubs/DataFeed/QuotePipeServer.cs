// Stand-in for the charting host's datafeed: the local named-pipe quote server that
// libZENTEDEXQuoteApi.ZENTEDEXQuoteApi connects to. The real server belongs to the
// host and cannot be had. This one speaks the same text protocol: it takes the client's
// "S|exch|comm|Deal" / "U|exch|comm|Deal" commands, answers a subscribe with
// "S|exch|comm|S|<last price>|$", and sends the ticks it is given for subscribed commodities as
// "T|exch|comm|yyyyMMddHHmmss|last|bid|ask|$", and feed-source states as "source|state|msg".
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO.Pipes;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace DataFeedStub
{
    public class QuotePipeServer : IDisposable
    {
        private static readonly Regex _command = new Regex(@"([SU])\|([^|]*)\|([^|]*)\|Deal");
        private readonly string _pipeName;
        private readonly object _writeLock = new object();
        private readonly object _stateLock = new object();
        private readonly HashSet<string> _subscribed = new HashSet<string>();
        private readonly Dictionary<string, double> _lastPrices = new Dictionary<string, double>();
        private NamedPipeServerStream _pipe;
        private volatile bool _running;

        public QuotePipeServer(string pipeName)
        {
            _pipeName = pipeName;
        }

        public void Start()
        {
            _pipe = new NamedPipeServerStream(_pipeName, PipeDirection.InOut, 1, PipeTransmissionMode.Byte, PipeOptions.Asynchronous);
            _running = true;
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public bool IsSubscribed(string exch, string comm)
        {
            lock (_stateLock)
                return _subscribed.Contains(Key(exch, comm));
        }

        /// <summary>
        /// Records the last price and sends the tick when the client has subscribed the commodity.
        /// </summary>
        public bool PublishTick(string exch, string comm, DateTime time, double last, double bid, double ask)
        {
            bool subscribed;
            lock (_stateLock)
            {
                _lastPrices[Key(exch, comm)] = last;
                subscribed = _subscribed.Contains(Key(exch, comm));
            }
            if (subscribed)
                Send(string.Join("|", "T", exch, comm, time.ToString("yyyyMMddHHmmss"), Format(last), Format(bid), Format(ask), "$"));
            return subscribed;
        }

        public void PublishSourceState(string source, string state, string msg)
        {
            Send(string.Join("|", source, state, msg));
        }

        private void Serve()
        {
            try
            {
                _pipe.WaitForConnection();
                var buffer = new byte[8096];
                int read;
                while (_running && (read = _pipe.Read(buffer, 0, buffer.Length)) > 0)
                {
                    // Commands carry no terminator, so one read may hold several.
                    foreach (Match m in _command.Matches(Encoding.Default.GetString(buffer, 0, read)))
                        Handle(m.Groups[1].Value == "S", m.Groups[2].Value, m.Groups[3].Value);
                }
            }
            catch (Exception) when (!_running)
            {
            }
        }

        private void Handle(bool subscribe, string exch, string comm)
        {
            string price;
            lock (_stateLock)
            {
                if (!subscribe)
                {
                    _subscribed.Remove(Key(exch, comm));
                    return;
                }
                _subscribed.Add(Key(exch, comm));
                price = _lastPrices.TryGetValue(Key(exch, comm), out double last) ? Format(last) : "";
            }
            Send(string.Join("|", "S", exch, comm, "S", price, "$"));
        }

        private void Send(string message)
        {
            lock (_writeLock)
            {
                var bytes = Encoding.Default.GetBytes(message);
                _pipe.Write(bytes, 0, bytes.Length);
                _pipe.Flush();
                // The client parses one message per read, so messages go out apart.
                Thread.Sleep(50);
            }
        }

        private static string Key(string exch, string comm) => exch + ":" + comm;

        private static string Format(double value) => value.ToString(CultureInfo.InvariantCulture);

        public void Dispose()
        {
            _running = false;
            _pipe?.Dispose();
        }
    }
}
