/*
 * Connects as a client to a named pipe on the local machine, sends subscribe and unsubscribe
 * commands as '|'-separated text, and turns the replies into events and a last-price lookup.
 * FunInitalQuot must run before Connect, because it sets the pipe name and allocates the read
 * buffer. Connect starts OnThread, which opens the pipe under _connectLock and then starts the
 * resend, send, quote and display threads and the asynchronous read chain in ReadPipe.
 * Subscription requests go from FunSubscribeCommodity through _CycSubQuote to Run_Quote, which
 * keeps per-symbol counts and queues wire commands for SendRequest. Ticks flow from ReadPipe
 * through _CycQQuote to Run_Quote, then to OnReceive and, through m_DpQueue, to the once-a-second
 * OnDisplay flush in Run_Display. Mdcs_Quot_FlagBase tests bit flags held in a generic field pair.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Threading;
using System.IO.Pipes;
using System.Runtime.InteropServices;
using KwayCollections;
using KwayExceptionLib;

namespace libZENTEDEXQuoteApi
{
    /// <summary>
    /// One instance owns one pipe connection, and its worker threads share the queues, dictionaries
    /// and flags declared below.
    /// </summary>
    public class ZENTEDEXQuoteApi
    {
        /// <summary>
        /// The constructor compares the caller's key with this constant and refuses to build the
        /// object on any mismatch.
        /// </summary>
        private const string _ALLOW_KEY = "827A47D3-F6E8-4D77-A60A-08B022723A6A";

        public delegate void OnConnectStateEvent(int iState, string msg);
        public delegate void OnErrorLogEvent(string cMsg);
        public delegate void OnTraceLogEvent(string cMsg);
        public delegate void OnLogEvent(string cMsg);
        /// <summary>
        /// The bool result matters: Run_Quote logs an error for the tick when a handler returns
        /// false.
        /// </summary>
        public delegate bool OnReceiveEvent(string cExch, string cComm, int iTickDate, int iTickTime, double dTickPrice);
        public delegate void OnDataFeedSourceStateEvent(string source, string iState, string msg);
        public delegate void OnDataFeedSourceStateLogEvent(string cMsg);
        public delegate void OnDisplayEvent(string cExch, string cComm, double dTickPrice, double dBidPrice, double dAskPrice);
        /// <summary>
        /// Raised with TradeSessionState.Open for every verified tick whose commodity has
        /// subscription state.
        /// </summary>
        public delegate void OnSubscribeStateEvent(TradeSessionState iState, string cExch, string cComm);
        public event OnSubscribeStateEvent OnSubscribeState;
        public event OnDataFeedSourceStateEvent OnDataFeedSourceState;
        public event OnDataFeedSourceStateLogEvent OnDataFeedSourceStateLog;
        public event OnConnectStateEvent OnConnectState;
        public event OnReceiveEvent OnReceive;
        public event OnDisplayEvent OnDisplay;
        public event OnErrorLogEvent OnErrorLog;
        public event OnLogEvent OnLog;
        public event OnTraceLogEvent OnTraceLog;
        /// <summary>
        /// Only checks the key, with an exact, case-sensitive comparison; no connection state is
        /// set up here, so FunInitalQuot is still required.
        /// </summary>
        public ZENTEDEXQuoteApi(string allowKey)
        {
            if (allowKey != _ALLOW_KEY)
                throw new ArgumentException("無法啟用行情API[ZENTEDEXQuoteApi]");
        }
        private Thread m_QuoteThread;
        private string m_strName;
        private NamedPipeClientStream m_Pipe;
        private int m_iConnectTimeout;
        private Thread m_Thread;
        private BinaryWriter m_Writer;
        private StreamReader m_Reader;
        /// <summary>
        /// Holds TickData for Run_Display, up to 5000 items; a false result from Enqueue is logged
        /// as overflow and that tick is not shown.
        /// </summary>
        private CycleQueue m_DpQueue = new CycleQueue(5000);
        private Thread m_DisplayThread;
        /// <summary>
        /// Set true by OnThread once connected and cleared by Disconnect; the loops in Run_Quote,
        /// Run_Display and SendRequest test it on each pass, so clearing it ends them.
        /// TimeoutResendThread does not test it.
        /// </summary>
        private bool m_bStartTD = false;
        /// <summary>
        /// Callers check this before formatting trace text, so the string work is skipped when
        /// tracing is off; TraceLog checks it again.
        /// </summary>
        public bool IsTraceLog { private get; set; }
        /// <summary>
        /// Set false by OnThread when it starts connecting and set true again by Disconnect; while
        /// false, a second OnThread returns without opening another pipe.
        /// </summary>
        private bool _canConnect = true;
        private object _connectLock = new object();
        private object _quoteDicLock = new object();
        /// <summary>
        /// Filled by each BeginRead; ReadPipe zeroes it before the next read, so the first zero
        /// byte marks where the received text ends.
        /// </summary>
        private byte[] szBuf;
        private int iLength = 8096;
        /// <summary>
        /// Last price per "exch:comm" key, written from the read callback and from Run_Quote and
        /// read by FunGetQuote, hence every access holds _quoteDicLock.
        /// </summary>
        private Dictionary<string, double> QuoteDictionary = new System.Collections.Generic.Dictionary<string, double>();
        private CycleQueue<TickData> _CycQQuote = new CycleQueue<TickData>(10000);
        /// <summary>
        /// Keyed by commodity code alone; only Run_Quote's thread reads and writes it, through
        /// funDoProcessSubscribe, which is why it has no lock.
        /// </summary>
        private Dictionary<string, sSubCommQuoteState> vSubCommQuoteState = new System.Collections.Generic.Dictionary<string, sSubCommQuoteState>();
        /// <summary>
        /// Carries sSubCommQuote requests, up to 1000, from FunSubscribeCommodity to Run_Quote.
        /// </summary>
        private CycleQueue _CycSubQuote = new CycleQueue(1000);
        private object _lock = new object();
        /// <summary>
        /// Commodities rejected with status "X"; they wait here until a status "C" reply releases
        /// them for another subscribe.
        /// </summary>
        private List<SubscribeObj> _resend = new List<SubscribeObj>();
        private Thread _resendTimeoutSubscribeThread;
        private Thread _subThread;
        /// <summary>
        /// Wire commands built by SendSubscribe; only SendRequest writes them to the pipe.
        /// </summary>
        private Queue<string> _subQueue = new Queue<string>();
        private object _subQueueLock = new object();
        /// <summary>
        /// Set whenever a resend task is added, so TimeoutResendThread wakes from its wait.
        /// </summary>
        private ManualResetEvent _resendTaskResetEvent = new ManualResetEvent(false);
        private object _resendTasksLocker = new object();
        private List<SubscribeResendTask> _resendTasks = new List<SubscribeResendTask>();

        /// <summary>
        /// EB is only logged. Clearing IsStop here lets a later Connect attempt proceed after an
        /// earlier Disconnect.
        /// </summary>
        public void FunInitalQuot(int EB, string strName)
        {
            szBuf = new byte[iLength];
            m_strName = strName;
            IsStop = false;
            if (IsTraceLog) TraceLog(string.Format("{0}--行情Api FunInitalQuot({1},{2})", DateTime.Now.ToLocalTime(), EB, strName));
        }
        /// <summary>
        /// True only while a pipe object exists and reports itself connected.
        /// </summary>
        public bool ConnectState { get { if (m_Pipe == null) return false; return m_Pipe.IsConnected; } }
        public void Connect(int iTimeout)
        {
            try
            {
                InfoLog(string.Format("{0}--行情Api 處理行情連線 Connect({1})", DateTime.Now.ToLocalTime(), iTimeout));
                // The pipe object is created inside OnThread, so two quick calls can both start a
                // thread; the second then waits on _connectLock and returns on finding _canConnect
                // false.
                if (m_Pipe != null) return;
                IsStop = false;
                m_iConnectTimeout = iTimeout;
                m_Thread = new Thread(OnThread);
                m_Thread.IsBackground = true;
                m_Thread.Start();
            }
            catch (Exception ex)
            {
                ErrorLog("行情Pipe建立失敗" + ex.Message + "|" + ex.GetSimplifiedStackTrace());
            }
            InfoLog(string.Format("行情Api Connect Function End"));
        }

        /// <summary>
        /// Only queues the command; a result of 0 means it was queued, not that it reached the
        /// pipe, and -1 means queuing threw. For exchange "EX" and commodity "AB", a subscribe
        /// builds "S|EX|AB|Deal" and an unsubscribe "U|EX|AB|Deal".
        /// </summary>
        private int SendSubscribe(bool bSub, string sExch, string sComm)
        {
            // Used only in the error log text.
            string sSub = bSub ? "" : "解";
            string tSubCmd = null;
            if (bSub)
                tSubCmd = "S|" + sExch + "|" + sComm + "|Deal";
            else
                tSubCmd = "U|" + sExch + "|" + sComm + "|Deal";
            try
            {
                lock (_subQueueLock)
                {
                    _subQueue.Enqueue(tSubCmd);
                }
            }
            catch (Exception ex)
            {
                ErrorLog(string.Format("{0}--行情Api 傳送{1}訂閱行情 SendSubscribe({2}) -> Error({3})\n{4}", DateTime.Now.ToLocalTime(), sSub, tSubCmd, ex.Message, ex.GetSimplifiedStackTrace()));
                return -1;
            }
            return 0;
        }

        class SubscribeObj
        {
            public string Exch { get; set; }
            public string Comm { get; set; }
        }

        public bool IsStop { get; private set; }
        /// <summary>
        /// IsStop and m_bStartTD are cleared first so the connect loop and the worker loops see the
        /// stop before the pipe goes away.
        /// </summary>
        public void Disconnect()
        {
            InfoLog(string.Format("{0}--行情Api 關閉行情連線 Disconnect)", DateTime.Now.ToLocalTime()));
            IsStop = true;
            m_bStartTD = false;
            // clear
            lock (_subQueueLock)
            {
                _subQueue.Clear();
            }

            // Taking this lock waits for OnThread to leave its connect loop; with IsStop set, that
            // loop returns on its next pass.
            lock (_connectLock)
            {
                // The pipe is closed also when it is not (or no longer) connected, so that the next
                // Connect, which returns early while m_Pipe is not null, builds a new one.
                if (m_Pipe != null)
                {
                    m_Pipe.Close();
                    m_Pipe.Dispose();
                    m_Pipe = null;
                }

                // Lets the next OnThread run its connect loop again.
                _canConnect = true;
            }
            OnConnectState?.Invoke(0, "關閉連線...");
        }

        /// <summary>
        /// Completion callback of BeginRead. Each call handles one buffer and then starts the next
        /// read, so the chain lasts only while the pipe stays connected and no exception is thrown;
        /// a caught exception reports state -3 and issues no further read.
        /// </summary>
        private void ReadPipe(IAsyncResult Ar)
        {
            try
            {
                if (m_Pipe != null && m_Pipe.IsConnected)
                {
                    if (IsTraceLog) TraceLog(string.Format("{0}--行情Api 接收行情資料 ReadPipe({1})", DateTime.Now.ToLocalTime(), Ar.ToString()));
                    // A read of no bytes is the end of the stream: the server closed the pipe, and
                    // the read chain ends as for a disconnected pipe.
                    if (m_Pipe.EndRead(Ar) == 0)
                    {
                        OnConnectState?.Invoke(0, "Pipe連線中斷");
                        return;
                    }

                    // The buffer was zeroed before this read, so the bytes before the first zero
                    // are the message, decoded with the system default encoding.
                    int idx = Array.IndexOf(szBuf, (byte)0);
                    string msg = Encoding.Default.GetString(szBuf.Take(idx).ToArray());
                    var arData = msg.Split('|');
                    var typ = "";
                    if (arData.Length != 0)
                        typ = arData[arData.Length - 1];
                    // A framed reply ends with "$" and has 6 or 8 fields. For example,
                    // "S|EX|AB|S|100.5|$" gives 6 fields: type S, exchange, commodity, status S,
                    // price 100.5 and the end marker.
                    if (typ == "$" && (arData.Length == 6 || arData.Length == 8))
                    {
                        var cTMsgType = arData[0];
                        switch (cTMsgType)
                        {
                            case "S":
                                // The fourth field is the subscription status that picks the
                                // branch below.
                                var ouput_type = arData[3];
                                switch (ouput_type)
                                {
                                    case "S":
                                        InfoLog(string.Format("{0}--行情Api 訂閱成功[{1}]:({2})", DateTime.Now.ToLocalTime(), ouput_type, msg));
                                        var exch = arData[1];
                                        var comm = arData[2];
                                        // A price that does not parse leaves the stored quote
                                        // unchanged.
                                        if (!double.TryParse(arData[4], out double deal))
                                            break;
                                        FunPutQuote(exch, comm, deal);
                                        break;
                                    case "X":
                                        InfoLog(string.Format("{0}--行情Api 訂閱失敗，暫存待重新訂閱[{1}]:({2})", DateTime.Now.ToLocalTime(), ouput_type, msg));
                                        // Only 6-field rejections are kept for a later resend;
                                        // 8-field ones are only logged.
                                        if (arData.Length == 6)
                                        {
                                            //僅取重送欲需要的資訊
                                            lock (_lock)
                                            {
                                                _resend.Add(new SubscribeObj()
                                                {
                                                    Exch = arData[1],
                                                    Comm = arData[2],
                                                });
                                            }
                                        }
                                        break;
                                    case "C": //表示可重新訂閱
                                        InfoLog(string.Format("{0}--行情Api 可重新訂閱[{1}]:({2})", DateTime.Now.ToLocalTime(), ouput_type, msg));
                                        // The list is copied and cleared under the lock, and a
                                        // pool thread waits five seconds before queuing a
                                        // subscribe for each held commodity, so this read callback
                                        // does not block.
                                        if (_resend.Count > 0)
                                        {
                                            SubscribeObj[] param;
                                            lock (_lock)
                                            {
                                                param = _resend.ToArray();
                                                _resend.Clear();
                                            }
                                            InfoLog(string.Format("{0}--行情Api 五秒後重新訂閱商品", DateTime.Now.ToLocalTime()));
                                            ThreadPool.QueueUserWorkItem(o =>
                                            {
                                                System.Threading.Thread.Sleep(5000);
                                                InfoLog(string.Format("{0}--行情Api 重新訂閱商品[{1}]:({2})", DateTime.Now.ToLocalTime(), ouput_type, msg));
                                                foreach (var p in param)
                                                    SendSubscribe(true, p.Exch, p.Comm);
                                            });
                                        }
                                        break;
                                    case "T":
                                        InfoLog(string.Format("{0}--行情Api 訂閱失敗，五秒後嘗試重新訂閱商品[{1}]:({2})", DateTime.Now.ToLocalTime(), ouput_type, msg));
                                        // Status "T" schedules one resend for five seconds later;
                                        // TimeoutResendThread picks it up once ResendTime has
                                        // passed.
                                        var resendTask = new SubscribeResendTask()
                                        {
                                            sub = true,
                                            exch = arData[1],
                                            symb = arData[2],
                                            ResendTime = DateTime.Now.AddSeconds(5),
                                        };
                                        lock (_resendTasksLocker)
                                        {
                                            _resendTasks.Add(resendTask);
                                            _resendTaskResetEvent.Set();
                                        }
                                        break;
                                    case "E":
                                        ErrorLog(string.Format("{0}--行情Api 行情訂閱失敗[{1}]:({2})", DateTime.Now.ToLocalTime(), ouput_type, msg));
                                        break;
                                    default:
                                        ErrorLog(string.Format("{0}--行情Api 未定義狀態[{1}]:({2})", DateTime.Now.ToLocalTime(), ouput_type, msg));
                                        break;
                                }
                                break;
                            case "T":
                                if (IsTraceLog) TraceLog(string.Format("{0}--行情Api 解接收到訂閱的行情[{1}]:({2})", DateTime.Now.ToLocalTime(), cTMsgType, msg));
                                #region TickData
                                // Only ticks that TickData.Parse marks as verified are queued; the
                                // rest are logged with the raw text.
                                TickData tickData = TickData.Parse(arData);
                                if (tickData.IsVerified)
                                {
                                    if (IsTraceLog) TraceLog(string.Format("{0}--行情Api 解出行情資料 TickData:({1},{2},{3},{4},{5},{6})", DateTime.Now.ToLocalTime(), tickData.Exch, tickData.Symb, tickData.LastPrice, tickData.BidPrice, tickData.AskPrice, tickData.TickTime));
                                    // On a false result the tick is dropped after logging, and
                                    // reading continues.
                                    if (!_CycQQuote.Enqueue(tickData))
                                        ErrorLog(string.Format("{0}--行情Api 資料放入_CycQQuote Overflow:Data({1},{2},{3},{4},{5},{6})", DateTime.Now.ToLocalTime(), tickData.Exch, tickData.Symb, tickData.LastPrice, tickData.BidPrice, tickData.AskPrice, tickData.TickTime));
                                }
                                else
                                    ErrorLog(string.Format("{0}--行情Api 解行情資料失敗，原始資料: {1}", DateTime.Now.ToLocalTime(), msg));
                                #endregion
                                break;
                            default:
                                if (IsTraceLog) TraceLog(string.Format("{0}--行情Api 其他操作[{1}]:({2})", DateTime.Now.ToLocalTime(), cTMsgType, msg));
                                break;
                        }
                    }
                    else if (arData.Length == 3)
                    {
                        OnDataFeedSourceStateLog?.Invoke(string.Format("{0}--行情Api :行情伺服器連線狀態資料:({1})", DateTime.Now.ToLocalTime(), msg));
                        var source = arData[0];
                        var state = arData[1];
                        var content = arData[2];
                        OnDataFeedSourceState?.Invoke(source, state, content);
                    }
                    else
                    {
                        ErrorLog(string.Format("{0}--行情Api 未定義的行情格式({1})", DateTime.Now.ToLocalTime(), msg));
                    }

                    // Zeroing the whole buffer keeps the first-zero-byte rule valid for the next,
                    // possibly shorter, message.
                    Array.Clear(szBuf, 0, szBuf.Length);
                    m_Pipe.BeginRead(szBuf, 0, iLength, new AsyncCallback(ReadPipe), m_Pipe);
                }
                else
                {
                    OnConnectState?.Invoke(0, "Pipe連線中斷");
                }
            }
            catch (Exception ex)
            {
                OnConnectState?.Invoke(-3, string.Format("ReadPipe exception msg:{0}", ex.Message));
                ErrorLog(string.Format("{0}--行情Api ReadPipe exception:msg({1})\n{2}", DateTime.Now.ToLocalTime(), ex.Message, ex.GetSimplifiedStackTrace()));
            }
        }
        /// <summary>
        /// Each pass handles at most one tick and one subscribe request, so the two queues
        /// interleave on this single thread. Ticks for commodities with no entry in
        /// vSubCommQuoteState are dropped, and the loop sleeps 1 ms only when no ticks are waiting.
        /// </summary>
        private void Run_Quote()
        {
            while (m_bStartTD)
            {
                try
                {
                    if (_CycQQuote.Count > 0)
                    {
                        TickData tickData = _CycQQuote.Dequeue();
                        if (tickData.IsVerified)
                        {
                            if (IsTraceLog) TraceLog(string.Format("{0}--行情Api Get SubcommQuoteState: Exch={1}, Symb={2}", DateTime.Now.ToLocalTime(), tickData.Exch, tickData.Symb));
                            // The lookup uses the commodity code only, so the same code on two
                            // exchanges shares one entry.
                            if (vSubCommQuoteState.TryGetValue(tickData.Symb, out sSubCommQuoteState vSCQ))
                            {
                                OnSubscribeState?.Invoke(TradeSessionState.Open, tickData.Exch, tickData.Symb);

                                FunPutQuote(tickData.Exch, tickData.Symb, tickData.LastPrice);

                                if (OnReceive != null)
                                {
                                    // The date and time become integers, so a tick at 09:05:30
                                    // gives time 90530, without a leading zero.
                                    var date = int.Parse(tickData.TickTime.ToString("yyyyMMdd"));
                                    var time = int.Parse(tickData.TickTime.ToString("HHmmss"));
                                    // HasWash gates OnReceive and HasDisplay gates the display
                                    // queue, both read from the commodity's state entry.
                                    if (vSCQ.HasWash)
                                        if (!OnReceive.Invoke(tickData.Exch, tickData.Symb, date, time, tickData.LastPrice))
                                            ErrorLog(string.Format("{0}--行情Api 傳送行情Error OnReceive({1},{2},{3},{4})無法傳遞", DateTime.Now.ToLocalTime(), tickData.Symb, date, time, tickData.LastPrice));
                                }
                                if (vSCQ.HasDisplay)
                                    if (!m_DpQueue.Enqueue(tickData))
                                        ErrorLog(string.Format("{0}--行情Api 下單匣行情放入DpQueue Overflow:PARM({1},{2},{3})", DateTime.Now.ToLocalTime(), tickData.Symb, tickData.TickTime, tickData.LastPrice));
                            }
                        }
                    }
                    // 處理 _CycSubQuote
                    if (_CycSubQuote.Count > 0)
                    {
                        object queuedRequest = _CycSubQuote.Dequeue();
                        // Anything in the queue that is not an sSubCommQuote is dequeued and
                        // discarded.
                        if (queuedRequest is sSubCommQuote)
                        {
                            sSubCommQuote sSCQ = (sSubCommQuote)queuedRequest;
                            funDoProcessSubscribe(sSCQ);
                        }
                    }
                    if (_CycQQuote.Count <= 0) Thread.Sleep(1);
                }
                catch (Exception ex)
                {
                    ErrorLog(string.Format("{0}--行情Api Run_Quote Exception: msg({1})\n{2}", DateTime.Now.ToLocalTime(), ex.Message, ex.GetSimplifiedStackTrace()));
                }
            }
            // All counts are dropped when the loop ends, so after a reconnect each commodity has
            // to be requested again through FunSubscribeCommodity.
            vSubCommQuoteState.Clear();
        }
        /// <summary>
        /// Expects a TQuotPipeData; its fixed-size character arrays are padded with NUL characters,
        /// which are stripped before the subscribe is queued. A null state does nothing.
        /// </summary>
        private void Timer_Resubscribe(object state)
        {
            if (state == null)
            {
                return;
            }
            var param = (TQuotPipeData)state;
            var exch = new string(param.szExch).Replace("\0", "");
            var symb = new string(param.szCmdy).Replace("\0", "");

            InfoLog(string.Format("{0}--行情Api 重新訂閱({1}): Exch={2}, Comm={3}", DateTime.Now.ToLocalTime(), param.Basic.TsState, exch, symb));
            SendSubscribe(true, exch, symb);
        }
        /// <summary>
        /// Keeps separate per-commodity counts for the wash source (bWM true) and the display
        /// source. Only the first subscribe sends "S"; later ones just raise a count. For example,
        /// a wash subscribe followed by a display subscribe sends one command and leaves TotalWash
        /// 1 and TotalDisplay 1. "U" is sent once TotalSub falls to zero or below.
        /// </summary>
        private void funDoProcessSubscribe(sSubCommQuote sSCQ)
        {
            if (vSubCommQuoteState.TryGetValue(sSCQ.cComm, out sSubCommQuoteState vSCQ))
            {
                if (sSCQ.bSub)
                {
                    if (!vSCQ.SubFlag)
                    {
                        vSCQ.SubFlag = true;
                        SendSubscribe(true, sSCQ.cExch, sSCQ.cComm);
                    }
                    if (sSCQ.bWM)
                        vSCQ.TotalWash++;
                    else
                        vSCQ.TotalDisplay++;
                    InfoLog(string.Format("行情訂閱計數: {0}", vSCQ));
                }
                else
                {
                    if (sSCQ.bWM)
                        vSCQ.TotalWash--;
                    else
                        vSCQ.TotalDisplay--;
                    InfoLog(string.Format("行情解訂閱計數: {0}", vSCQ));
                    if (vSCQ.TotalSub <= 0)
                    {
                        vSCQ.TotalWash = 0;
                        vSCQ.TotalDisplay = 0;
                        int iRes = SendSubscribe(false, sSCQ.cExch, sSCQ.cComm);
                        // If queuing fails, SubFlag stays true, so a later subscribe for this
                        // commodity only counts and sends no new "S".
                        if (iRes == 0)
                            vSCQ.SubFlag = false;
                    }
                }
                vSubCommQuoteState[vSCQ.cComm] = vSCQ;
            }
            else
            {
                // An unsubscribe for a commodity with no entry is ignored.
                if (sSCQ.bSub)
                {
                    vSCQ = new sSubCommQuoteState();
                    vSCQ.cComm = sSCQ.cComm;
                    vSCQ.SubFlag = true;
                    if (sSCQ.bWM)
                        vSCQ.TotalWash = 1;
                    else
                        vSCQ.TotalDisplay = 1;
                    InfoLog(string.Format("行情訂閱計數: {0}", vSCQ));
                    InfoLog(string.Format("{0}--Add SubCommQuoteState comm={1}, bWM={2}, bDisPlay={3}", DateTime.Now.ToLocalTime(), vSCQ.cComm, vSCQ.HasWash, vSCQ.HasDisplay));
                    vSubCommQuoteState.Add(vSCQ.cComm, vSCQ);
                    SendSubscribe(true, sSCQ.cExch, sSCQ.cComm);
                }
            }
        }
        /// <summary>
        /// Writes each queued command as raw bytes with no length prefix, pausing one second
        /// between commands within a batch and one second between polls. For example, three queued
        /// commands take about two seconds to go out. On exit it clears both the command queue and
        /// the pending resend tasks.
        /// </summary>
        private void SendRequest()
        {
            InfoLog(string.Format("{0}--行情Api 啟用訂閱Queue", DateTime.Now.ToLocalTime()));
            while (m_bStartTD)
            {
                bool dealSubCmd = false;
                string tSubCmd;
                while (_subQueue.Count > 0)
                {
                    try
                    {
                        if (dealSubCmd)
                        {
                            Thread.Sleep(1000);
                        }

                        lock (_subQueueLock)
                        {
                            tSubCmd = _subQueue.Dequeue();
                        }
                        InfoLog(string.Format("{0}--行情Api 傳送 SendSubscribe({1}) -> 訂閱請求準備傳送(Ready)", DateTime.Now.ToLocalTime(), tSubCmd));
                        m_Writer.Write(Encoding.Default.GetBytes(tSubCmd));
                        dealSubCmd = true;
                        InfoLog(string.Format("{0}--行情Api 傳送 SendSubscribe({1}) -> 訂閱請求傳送完成(OK)", DateTime.Now.ToLocalTime(), tSubCmd));
                    }
                    catch (Exception ex)
                    {
                        ErrorLog(string.Format("{0}--行情Api 傳送失敗 {1}\n{2}", DateTime.Now.ToLocalTime(), ex.Message, ex.GetSimplifiedStackTrace()));
                    }
                }
                Thread.Sleep(1000);
            }
            InfoLog(string.Format("{0}--行情Api 清空訂閱Queue", DateTime.Now.ToLocalTime()));
            lock (_subQueueLock)
            {
                _subQueue.Clear();
            }

            InfoLog(string.Format("{0}--行情Api 清空訂閱重送List", DateTime.Now.ToLocalTime()));
            lock (_resendTasksLocker)
            {
                _resendTasks.Clear();
            }
            InfoLog(string.Format("{0}--行情Api 停止訂閱Queue", DateTime.Now.ToLocalTime()));
        }
        /// <summary>
        /// Holds _connectLock from the first connect attempt until all workers and the first read
        /// have started. It retries until it connects or IsStop is set, reporting state -1 for
        /// errors and -2 for timeouts; state 1 means connected.
        /// </summary>
        private void OnThread()
        {
            InfoLog(string.Format("{0}--行情Api 連線程序開始(OnThread Connect....)", DateTime.Now.ToLocalTime()));
            if (m_strName == null)
            {
                OnConnectState?.Invoke(-1, "PipeName is null");
                ErrorLog(string.Format("{0}--行情Api 處理行情連線OnThread -> Error:msg(PipeName is null)", DateTime.Now.ToLocalTime()));
                return;
            }
            lock (_connectLock)
            {
                if (!_canConnect)
                {
                    InfoLog(string.Format("{0}--行情Api 處理行情連線OnThread 已有可用連線...無須重複連線", DateTime.Now.ToLocalTime()));
                    return;
                }

                bool isConnectedSuccessfully = false;

                while (!isConnectedSuccessfully)
                {
                    try
                    {
                        if (this.IsStop)
                        {
                            OnConnectState?.Invoke(0, "關閉連線 OK");
                            return;
                        }
                        if (m_Pipe == null)
                        {
                            m_Pipe = new NamedPipeClientStream(".", m_strName, PipeDirection.InOut, PipeOptions.Asynchronous);
                        }
                        if (!m_Pipe.IsConnected)
                        {
                            _canConnect = false;

                            // A timeout of 0 means wait with no limit, one second at a time, so
                            // that the loop sees IsStop and Disconnect gets the lock.
                            if (m_iConnectTimeout != 0)
                                m_Pipe.Connect(m_iConnectTimeout);
                            else
                                m_Pipe.Connect(1000);
                        }

                        isConnectedSuccessfully = true;
                    }
                    catch (UnauthorizedAccessException ex)
                    {
                        OnConnectState?.Invoke(-1, ex.Message);
                        ErrorLog(string.Format("{0}--行情Api 處理行情連線OnThread -> Error:msg({1})", DateTime.Now.ToLocalTime(), ex.Message));
                    }
                    catch (TimeoutException ex)
                    {
                        // With no timeout configured, each one-second timeout just retries
                        // quietly.
                        if (m_iConnectTimeout == 0) continue;
                        OnConnectState?.Invoke(-2, ex.Message);
                        ErrorLog(string.Format("{0}--行情Api 處理行情連線OnThread -> Error:msg({1})", DateTime.Now.ToLocalTime(), ex.Message));
                    }
                    catch (Exception ex)
                    {
                        OnConnectState?.Invoke(-1, ex.Message);
                        ErrorLog(string.Format("{0}--行情Api 處理行情連線OnThread -> Error:msg({1})", DateTime.Now.ToLocalTime(), ex.Message));
                    }
                }


                InfoLog(string.Format("{0}--行情Api 處理行情連線OnThread -> OK", DateTime.Now.ToLocalTime()));
                if (OnConnectState != null)
                    OnConnectState(1, "Connect Pipe OK");
                else
                    ErrorLog(string.Format("{0}--行情Api 處理行情連線OnThread -> Error: OnConnectState is null", DateTime.Now.ToLocalTime()));
                // Both wrap the same pipe; SendRequest writes through m_Writer.
                m_Writer = new BinaryWriter(m_Pipe);
                m_Reader = new StreamReader(m_Pipe);
                m_bStartTD = true;

                try
                {
                    // A worker left from an earlier connection is aborted before its replacement
                    // starts, and any error from Abort is ignored.
                    if (_resendTimeoutSubscribeThread != null)
                        _resendTimeoutSubscribeThread.Abort();
                }
                catch { }
                _resendTimeoutSubscribeThread = new Thread(TimeoutResendThread);
                _resendTimeoutSubscribeThread.IsBackground = true;
                _resendTimeoutSubscribeThread.Start();

                try
                {
                    if (_subThread != null)
                        _subThread.Abort();
                }
                catch { }
                _subThread = new Thread(SendRequest);
                _subThread.IsBackground = true;
                _subThread.Start();

                m_QuoteThread = new Thread(Run_Quote);
                m_QuoteThread.IsBackground = true;
                m_QuoteThread.Start();
                m_DisplayThread = new Thread(Run_Display);
                m_DisplayThread.IsBackground = true;
                m_DisplayThread.Start();
                // The first read is issued only after the workers are running, so received ticks
                // and replies always have a consumer.
                m_Pipe.BeginRead(szBuf, 0, iLength, new AsyncCallback(ReadPipe), m_Pipe);
            }
        }

        /// <summary>
        /// Runs for the life of the process. While tasks exist it scans them every 100 ms and
        /// queues a subscribe or unsubscribe for each task that is due; when none are left it
        /// blocks on the event until a task is added.
        /// </summary>
        private void TimeoutResendThread()
        {
            while (true)
            {
                int count;
                lock (_resendTasksLocker)
                    count = _resendTasks.Count;

                if (count > 0)
                {
                    lock (_resendTasksLocker)
                    {
                        for (int i = 0; i < _resendTasks.Count; i++)
                        {
                            var task = _resendTasks[i];
                            if (task.ResendTime <= DateTime.Now)
                            {
                                SendSubscribe(task.sub, task.exch, task.symb);
                                _resendTasks.RemoveAt(i);
                                // Stepping back after RemoveAt keeps the loop from skipping the
                                // task that moved into this index.
                                i--;
                            }
                        }
                    }
                    System.Threading.Thread.Sleep(100);
                }
                else
                {
                    _resendTaskResetEvent.WaitOne();
                    _resendTaskResetEvent.Reset();
                }
            }
        }

        /// <summary>
        /// Copies the first SizeOf(anytype) bytes into unmanaged memory and marshals them into a
        /// new object of that type, freeing the memory afterwards; a buffer shorter than the type
        /// returns null.
        /// </summary>
        private object RawDeserializeEx(byte[] rawdatas, Type anytype)
        {
            if (IsTraceLog) TraceLog(string.Format("{0}--行情Api 解行情資料 RawDeserializeEx({1},{2})", DateTime.Now.ToLocalTime(), rawdatas, anytype));
            int typeSize = Marshal.SizeOf(anytype);

            if (typeSize > rawdatas.Length)
                return null;

            IntPtr buffer = Marshal.AllocHGlobal(typeSize);
            Marshal.Copy(rawdatas, 0, buffer, typeSize);

            object retobj = Marshal.PtrToStructure(buffer, anytype);
            Marshal.FreeHGlobal(buffer);

            return retobj;
        }
        /// <summary>
        /// Public entry for subscribing and unsubscribing; it only queues the request for Run_Quote
        /// and returns 0, or -1 when the queue is full. bWM selects which of the two counts the
        /// request changes.
        /// </summary>
        public int FunSubscribeCommodity(string cExch, string cComm, bool bSub, bool bWM)
        {
            InfoLog("行情Api [" + (bSub ? "訂閱請求" : "解除請求") + "] FunSubscribeCommodity (交易所:" + cExch + ",商品代碼:" + cComm + ",來源:" + (bWM ? "洗價機" : "下單盒(MC相關)") + ")");
            sSubCommQuote tSCQ = default(sSubCommQuote);
            tSCQ.cExch = cExch;
            tSCQ.cComm = cComm;
            tSCQ.bWM = bWM;
            tSCQ.bSub = bSub;
            if (!_CycSubQuote.Enqueue(tSCQ))
            {
                ErrorLog(string.Format("{0}--行情Api _CycSubQuote Overflow FunSubscribeCommodity({1},{2},{3},{4})", DateTime.Now.ToLocalTime(), cExch, cComm, bSub, bWM));
                return -1;
            }
            return 0;
        }
        private void FunPutQuote(string cExch, string cComm, double dbPrice)
        {
            // Keys join exchange and commodity with a colon, so "EX" and "AB" give "EX:AB".
            string sKey = cExch + ":" + cComm;
            lock (_quoteDicLock)
            {
                this.QuoteDictionary[sKey] = dbPrice;
            }
        }
        /// <summary>
        /// Returns false with dbPri set to 0 when no price has been stored for that pair.
        /// </summary>
        public bool FunGetQuote(string cExch, string cComm, out double dbPri)
        {
            string sKey = cExch + ":" + cComm;
            lock (_quoteDicLock)
            {
                return this.QuoteDictionary.TryGetValue(sKey, out dbPri);
            }
        }
        /// <summary>
        /// Keeps only the latest tick per commodity within each window, then raises OnDisplay once
        /// for each and clears the window. For example, three ticks for "AB" within one second
        /// produce one OnDisplay with the last of them. It dequeues one tick per pass and sleeps
        /// 100 ms when the queue is empty.
        /// </summary>
        private void Run_Display()
        {
            var _dicDpPrice = new Dictionary<string, sDisPlayQuote>();
            var nextFlushTime = DateTime.Now;
            while (m_bStartTD)
            {
                try
                {
                    if (m_DpQueue.Count > 0)
                    {
                        sDisPlayQuote vDpQ = new sDisPlayQuote();
                        TickData tickData = (TickData)m_DpQueue.Dequeue();
                        vDpQ.cExch = tickData.Exch;
                        vDpQ.cComm = tickData.Symb;
                        vDpQ.dAskPri = tickData.AskPrice;
                        vDpQ.dBidPri = tickData.BidPrice;
                        vDpQ.dDealPri = tickData.LastPrice;
                        _dicDpPrice[vDpQ.cComm] = vDpQ;
                    }
                    else
                    {
                        Thread.Sleep(100);
                    }

                    var now = DateTime.Now;
                    // The first flush happens on the first pass, because nextFlushTime starts at the
                    // current time. After that, flushes run about one second apart.
                    if (now >= nextFlushTime)
                    {
                        foreach (KeyValuePair<string, sDisPlayQuote> keyValuePair in _dicDpPrice)
                            OnDisplay?.Invoke(keyValuePair.Value.cExch, keyValuePair.Value.cComm,
                                keyValuePair.Value.dDealPri, keyValuePair.Value.dBidPri, keyValuePair.Value.dAskPri);
                        nextFlushTime = now.AddSeconds(1);
                        _dicDpPrice.Clear();
                    }
                }
                catch (Exception ex)
                {
                    ErrorLog(string.Format("{0}--行情Api Run_Display Exception: msg({1})\n{2}", DateTime.Now.ToLocalTime(), ex.Message, ex.GetSimplifiedStackTrace()));
                }
            }
        }
        /// <summary>
        /// Checked again here so trace text is dropped even when a caller skips the check.
        /// </summary>
        private void TraceLog(string msg)
        {
            if (IsTraceLog)
                OnTraceLog?.Invoke(msg);
        }
        private void InfoLog(string msg)
        {
            OnLog?.Invoke(msg);
        }
        private void ErrorLog(string msg)
        {
            OnErrorLog?.Invoke(msg);
        }
    }
    /// <summary>
    /// Tests bit flags in Exist and Update by converting T and the flag to long.
    /// </summary>
    public struct Mdcs_Quot_FlagBase<T>
    {
        /// <summary>
        /// 存在性質
        /// </summary>
        public T Exist;
        /// <summary>
        /// 變化性質
        /// </summary>
        public T Update;

        /// <summary>
        /// True when every bit of flag is set in Exist; with Exist 6, flag 2 gives true and flag 3
        /// gives false.
        /// </summary>
        public bool IsExistAll(T flag)
        {
            long bits = Convert.ToInt64(this.Exist);
            long flagBits = Convert.ToInt64(flag);
            return (bits & flagBits) == flagBits;
        }
        /// <summary>
        /// True when any bit of flag is set in Exist; with Exist 6, flag 3 gives true and flag 1
        /// gives false.
        /// </summary>
        public bool IsExistSome(T flag)
        {
            long bits = Convert.ToInt64(this.Exist);
            long flagBits = Convert.ToInt64(flag);
            return (bits & flagBits) > 0L;
        }
        /// <summary>
        /// Same all-bits test as IsExistAll, applied to Update.
        /// </summary>
        public bool IsUpdateAll(T flag)
        {
            long bits = Convert.ToInt64(this.Update);
            long flagBits = Convert.ToInt64(flag);
            return (bits & flagBits) == flagBits;
        }
        /// <summary>
        /// Same any-bit test as IsExistSome, applied to Update.
        /// </summary>
        public bool IsUpdateSome(T flag)
        {
            long bits = Convert.ToInt64(this.Update);
            long flagBits = Convert.ToInt64(flag);
            return (bits & flagBits) > 0L;
        }
    }
}
