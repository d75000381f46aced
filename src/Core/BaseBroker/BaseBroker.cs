/*
 * Provides the common frame for a broker connection. Public order, cancel and query calls only
 * queue work, and a background thread runs it through the abstract do* methods that each broker
 * implements. The thread serves two queues in turn, one item from each per pass. CanSendOrder
 * follows IsConnected, which doConnectionState sets, and decides whether queued work reaches the
 * broker. Connecting can wait for a daily time window checked each minute, and a timeout timer
 * disconnects and reconnects until a Connected state arrives; order-pool replies go to the
 * abstract Process* handlers.
 */
using ExtLib.TypeExt;
using KwayCollections;
using KwayExceptionLib;
using Logger;
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Threading;
using System.Timers;

namespace Core.BaseBroker
{
    public abstract class BaseBroker : IDisposable
    {
        /// <summary>
        /// Counter appended to orderKey to build RegIDs. Both send paths share it, so IDs differ
        /// across the two queues.
        /// </summary>
        private int regid;

        /// <summary>
        /// Per-instance prefix: the first eight bytes of a new GUID read as a signed Int64, then
        /// the remainder by 32767. It lies between -32766 and 32766 and may start with a minus
        /// sign.
        /// </summary>
        private string orderKey = (BitConverter.ToInt64(Guid.NewGuid().ToByteArray(), 0) % short.MaxValue).ToString();
        
        /// <summary>
        /// Kinds of queued work, dispatched by doWork.
        /// </summary>
        private enum EWork : int { Send, Cancel, QueryOrder, QueryInventory, CancelAll };
        /// <summary>
        /// One queued job. Send and Cancel carry an order, the two queries carry an account, and
        /// CancelAll carries neither.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        private struct TWorkOrder
        {
            public EWork work;
            public Order order;
            public AccRec acc;
        };

        /// <summary>
        /// Created with 1000; the constructor routes its reply and log events to this class, and
        /// Disconnect clears it.
        /// </summary>
        protected OrderPool _orderPool = new OrderPool(1000);
        private Thread workThread;
        /// <summary>
        /// Worker loop flag. Dispose sets it to false, and the thread ends after its current pass.
        /// </summary>
        protected bool _doWorkThread = true;

        // 20190621 引入兩個queue
        private CycleQueue conQueue = new CycleQueue(100);
        /// <summary>
        /// conQueue takes SendOrder, CancelOrder and CancelAllOrder. wpQueue takes the
        /// washing-price send and cancel plus both queries.
        /// </summary>
        private CycleQueue wpQueue = new CycleQueue(100);  // washing price

        /// <summary>
        /// A derived broker that returns false skips loading a symbol converter in Init.
        /// </summary>
        virtual protected bool HasSymbolConverter { get; } = true;

        private string _brokerDesc;
        private bool _isConnected;
        private int _timeout;
        /// <summary>
        /// Reconnect timer, created anew by each connection attempt when a timeout is set.
        /// </summary>
        private System.Timers.Timer _timeoutTimer;
        private bool disposedValue;

        protected object mutex = new object();

        #region >> eventdelegate <<
        public delegate void eventConnectionState(StateFlag flag, String message);
        public eventConnectionState OnConnectionState;

        public delegate void eventCanTradeAccList(AccRecs accs, string errmsg);
        public eventCanTradeAccList OnCanTradeAccList;

        // 用於記錄庫存查詢的進度.inventoryCount_ == 0 就是查詢完畢.
        protected int inventoryCount_ = 0;

        public delegate void eventOrderReply(OrderReplyFlag flag, Order order, String message, int? cancelQty = 0);
        public eventOrderReply OnOrderReply;

        public delegate void eventDealReply(DealReplyFlag flag, Order order, DealReplyData deal, String message);
        public eventDealReply OnDealReply;

        public delegate void eventQueryInventoryReply(RpInventory[] deals);
        public eventQueryInventoryReply OnQueryInventoryReply;


        public delegate void eventQueryOrderReply(Order[] orders);
        public eventQueryOrderReply OnQueryOrderReply;

        public delegate void eventLog(LogFlag flag, DateTime time, String objName, String message);
        public eventLog OnLog;
        #endregion delegate

        #region >> define abstract <<

        // abstract method
        abstract public string BrokerID { get; }

        // abstract method
        abstract public string ArkOrdID { get; }

        abstract protected void doDisconnect();
        abstract protected bool doConnect(IBrokerConnectParam cParam);
        abstract protected bool doSendOrder(Order order);
        abstract protected bool doCancelOrder(Order order);

        abstract protected void ProcessSendReply(ReplyWork reply, Order order);
        abstract protected void ProcessOrderReply(ReplyWork reply, Order order);
        abstract protected void ProcessDealReply(ReplyWork reply, Order order);
        abstract protected void ProcessCancelReply(ReplyWork reply, Order order);
        abstract protected void doQueryInventory(AccRec acc);
        abstract protected void doQueryOrder(AccRec acc);

        // 由子類別實作，接在使用者建立委託單時，輸入的部分欄位皆由Core的設定值來決定
        // 故使用CreateOrder屬性. 扣除部分應由使用者設定的欄位.
        abstract public Order CreateOrder(AccRec acc, Symbol symb, double pri, int qty, 
            OrderPType ptype, OrderEType etype, TimeInForce tif, string log = "");
        #endregion abstract

        #region >> define public properties <<

        public virtual String BrokerDesc
        {
            get
            {
                // Computed once and cached: the class's DescriptionAttribute text if it has one,
                // otherwise its type name.
                if (string.IsNullOrEmpty(_brokerDesc))
                {
                    var type = this.GetType();
                    var desc = type.GetAttribute<DescriptionAttribute>(false);
                    _brokerDesc = (desc != null) ? desc.Description : type.Name;
                }
                return _brokerDesc;
            }
        }

        // 連線成功, broker交易(後端)連線成功. 這時候不管是行情或交易都可以執行
        // 但不一定交易可以成功, 因為可能金鑰沒有申請
        public bool IsConnected
        {
            get { return _isConnected; }
            // Every assignment copies the value into CanSendOrder, overriding any earlier
            // SetBrokerClosing or derived restriction.
            set
            {
                _isConnected = value;
                CanSendOrder = _isConnected;
            }
        }

        /// <summary>
        /// 這個屬性是方便在中間元件增加一些交易的限制條件. ex: 台指期稅 & Broker連線
        /// </summary>
        public bool CanSendOrder { get; protected set; }

        // false: default 連線不會自動重連, 一般是由於 broker 自動斷線(不是網路斷)
        // true: 連線會自動重連
        virtual public bool HasReconnect { get; }

        protected virtual ASymbolConverter SymbolConverter { get; set; }
        /// <summary>
        /// Example: BrokerID XYZ gives XYZ_ConvertSheet.xml in the application base directory.
        /// </summary>
        virtual protected String SymbolConverterXMLPath { get { return AppDomain.CurrentDomain.BaseDirectory + BrokerID + "_ConvertSheet.xml"; } }
        #endregion

        #region >> instance methods <<
        public BaseBroker()
        {
            // The worker starts here, before any derived constructor body has run. It reaches
            // derived code only once something is queued.
            this.workThread = new Thread(onThread);
            this.workThread.IsBackground = true;
            this.workThread.Start();
            _orderPool.OnProcessSendReply += new OrderPool.EventProcessReply(ProcessSendReply);
            _orderPool.OnProcessOrderReply += new OrderPool.EventProcessReply(ProcessOrderReply);
            _orderPool.OnProcessDealReply += new OrderPool.EventProcessReply(ProcessDealReply);
            _orderPool.OnProcessCancelReply += new OrderPool.EventProcessReply(ProcessCancelReply);
            _orderPool.OnLog += new OrderPool.LogEvent(InfoLog);
        }

        private void OrderList_OnSendingOrderTimeout(Order order)
        {
            // Turns a send timeout into an order query for that order's account, queued on
            // wpQueue.
            QueryOrder(order.AccRec);
        }

        public MCLogger Logger { get; set; }

        virtual public void Init(string title)
        {
            // The base version only loads the symbol converter.
            InitSymbolConverter();
        }

        protected virtual void InitSymbolConverter()
        {
            if (!HasSymbolConverter)
            {
                return;
            }
            try
            {
                // Any failure reading the XML falls back to an empty DefaultSymbolConverter. So
                // whenever HasSymbolConverter is true, SymbolConverter is set after this call.
                SymbolConverter = new DefaultSymbolConverter(SymbolConverterXMLPath);
                InfoLog("嘗試載入商品轉換表-成功");
            }
            catch (Exception ex)
            {
                InfoLog($"嘗試載入商品轉換表-失敗:{ex.Message} 不載入轉換表");
                SymbolConverter = new DefaultSymbolConverter();
            }
        }
        
        private void onThread()
        {
            try
            {
                // Each pass takes at most one job from conQueue and then one from wpQueue, so a
                // busy queue cannot hold the other back. The thread sleeps 1 ms only when both
                // were empty.
                while (_doWorkThread)
                {
                    bool hasWork = false;

                    if (this.conQueue.Count != 0)
                    {
                        TWorkOrder tempOrder = (TWorkOrder)this.conQueue.Dequeue();
                        InfoLog("執行佇列工作:" + tempOrder.work + ", " + ((tempOrder.order != null) ? tempOrder.order.ToString() : "none"));
                        this.doWork(tempOrder);
                        InfoLog("佇列工作完成");
                        hasWork = true;
                    }


                    if (this.wpQueue.Count != 0)
                    {
                        TWorkOrder tempOrder = (TWorkOrder)this.wpQueue.Dequeue();
                        InfoLog("執行佇列工作:" + tempOrder.work + ", " + ((tempOrder.order != null) ? tempOrder.order.ToString() : "none"));
                        this.doWork(tempOrder);
                        InfoLog("佇列工作完成");
                        hasWork = true;
                    }

                    if (hasWork == false) Thread.Sleep(1);
                }
                InfoLog("工作佇列已終止");
            }
            catch (Exception ex)
            {
                // doWork catches its own errors, so this handler is reached only by failures
                // around it. The loop is not restarted, and the thread ends.
                ErrorLog("工作佇列發生錯誤! 原因:" + ex.Message + "|" + ex.GetSimplifiedStackTrace());
            }
        }

        private void doWork(TWorkOrder worder)
        {
            try
            {
                // Send and Cancel report SendFail through OnOrderReply when CanSendOrder is false,
                // while queries are dropped with only a log. CancelAll runs regardless.
                switch (worder.work)
                {
                    case EWork.Send:
                        if (this.CanSendOrder)
                        {
                            InfoLog("執行委託作業");
                            this.doSendOrder(worder.order);
                        }
                        else
                        {
                            InfoLog("Broker連線異常或執行斷線中-不接受委託作業");
                            OnOrderReply(OrderReplyFlag.SendFail, worder.order, "Broker連線異常或執行斷線中-不接受委託作業");
                        }
                        break;

                    case EWork.Cancel:
                        if (this.CanSendOrder)
                        {
                            InfoLog("執行刪單作業");
                            this.doCancelOrder(worder.order);
                        }
                        else
                        {
                            InfoLog("Broker連線異常或執行斷線中，不接受刪單作業");
                            OnOrderReply(OrderReplyFlag.SendFail, worder.order, "Broker連線異常或執行斷線中，不接受刪單作業");
                        }

                        break;

                    case EWork.QueryOrder:
                        if (this.CanSendOrder)
                        {
                            InfoLog("執行委託查詢");
                            this.doQueryOrder(worder.acc);
                        }
                        else
                        {
                            InfoLog("Broker連線異常或執行斷線中，不接受委託查詢");
                        }
                        break;

                    case EWork.QueryInventory:
                        if (this.CanSendOrder)
                        {
                            InfoLog("執行庫存查詢");
                            this.doQueryInventory(worder.acc);
                        }
                        else
                        {
                            InfoLog("Broker連線異常或執行斷線中，不接受庫存查詢");
                        }
                        break;

                    case EWork.CancelAll:
                        InfoLog("執行清除委託");
                        this.doCancelAllOrder();
                        break;
                }
            }
            catch (Exception ex)
            {
                // Errors from one job are logged as warnings, so the worker keeps running.
                WarnLog(string.Format("執行{0}發生例外，無法執行: {1}", worder.work, ex.Message));
            }
        }

        public void SetConnectJob(int timeout, String timejob)
        {
            // The timeout is in milliseconds, used as the timer interval; 0 turns the reconnect
            // timer off. "830~1530" sets begin 830 and end 1530, and a token that does not parse
            // becomes 0. Text without exactly one '~' leaves both bounds as they were: -1 at
            // start, meaning no window.
            _timeout = timeout;
            String[] tokens = timejob.Split('~');
            if (tokens.Length == 2)
            {
                Int32.TryParse(tokens[0], out this._jobBgn);
                Int32.TryParse(tokens[1], out this._jobEnd);
            }
        }

        #region >> connect parameters <<
        public string ConnectHost
        {
            get { return _connParam.ConnectHost; }
        }

        public string ConnectID
        {
            get { return _connParam.ConnectID; }
        }

        public string ConnectPassword
        {
            get { return _connParam.ConnectPwd; }
        }

        public string ConnectParam1
        {
            get { return _connParam.ConnectParam_1; }
        }

        public string ConnectParam2
        {
            get { return _connParam.ConnectParam_2; }
        }
        #endregion

        // 相關狀態通知來自 doConnectionState 函數
        virtual public bool Connect(IBrokerConnectParam param = null)
        {
            // A null argument reuses the parameters stored earlier.
            if (param != null) _connParam = param;

            // With both bounds set, this only arms the one-minute timer and returns true, and
            // connecting waits for a tick inside the window. Removing the handler before adding it
            // keeps repeated Connect calls from stacking handlers.
            _jobTimer.Stop();
            // 設定定時Job要開始連線
            if (this._jobBgn >= 0 && this._jobEnd >= 0)
            {
                _jobTimer.Interval = 1 * 60 * 1000;  // 1分鐘偵測一次
                _jobTimer.Elapsed -= this._jobTimer_Elapsed;
                _jobTimer.Elapsed += this._jobTimer_Elapsed;
                _jobTimer.Start();
            }
            else 
            {
                // 沒有定時Job直接開始連線
                return Connecting(_connParam);
            }

            // 如果定時Job不成立.連線就不會啟動		
            return true;
        }

        /// <summary>
        /// Starts as a boxed default BrokerConnectParam whose properties are all null, so the
        /// Connect* getters return null until parameters are given.
        /// </summary>
        private IBrokerConnectParam _connParam = default(BrokerConnectParam);

        /// <summary>
        /// 只記下連線參數不連線, 讓連線前就能取得 ConnectID、ArkOrdID (下單機權限驗證用)
        /// </summary>
        public void SetConnectParam(IBrokerConnectParam param)
        {
            _connParam = param;
        }
        private System.Timers.Timer _jobTimer = new System.Timers.Timer();
        private Int32 _jobBgn = -1;
        private Int32 _jobEnd = -1;


        private void _jobTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // The time is encoded as hour*100+minute, so 14:05 gives 1405. Bounds are exclusive:
            // the window 830~1530 connects from 831 to 1529. When begin is greater than end the
            // window wraps midnight, so 1500~500 connects after 1500 or before 500. Equal bounds
            // never connect. Every tick inside the window calls Connecting again until connected.
            if (IsConnected) return;
            UInt32 currentTime = (UInt32)DateTime.Now.Hour * 100 + (UInt32)DateTime.Now.Minute;
            if ((this._jobBgn < this._jobEnd && (this._jobBgn < currentTime && currentTime < _jobEnd)) ||
                (this._jobBgn > this._jobEnd && (currentTime < this._jobBgn || this._jobEnd < currentTime)))
            {
                Connecting(_connParam);
            }
        }

        /// <summary>
        /// Account records are shared through AccRec's registry, so clearing their markets here
        /// changes them for every other holder too. Errors while clearing are ignored, so the
        /// disconnect always goes ahead. Stopping the timers also stops the job timer, so no
        /// window-based reconnect happens until Connect is called again.
        /// </summary>
        public void Disconnect()
        {            
            try
            {
                // 清除所有的市場註冊，讓新連線之後再重新註冊
                foreach (var acc in this.AccRecs)
                {
                    acc.CleanAccMarket();
                }
                
            }
            catch
            {
            }

            doDisconnect();

            CloseTimeoutTimer();

            _orderPool.Clear();
        }

        /// <summary>
        /// Accounts this broker knows; Disconnect clears the markets of each.
        /// </summary>
        protected AccRecs _AccRecs = new AccRecs();

        private bool Connecting(IBrokerConnectParam cParam)
        {
            // The timeout timer is armed before connecting, so a connection that never reports
            // Connected within _timeout ms is retried.
            doTimeoutTimer();
            return doConnect(cParam);
        }

        private void CloseTimeoutTimer()
        {
            if (this._jobTimer != null) this._jobTimer.Stop();
            if (_timeoutTimer != null)
            {
                _timeoutTimer.Stop();
            }
        }

        protected void doConnectionState(StateFlag flag, String message)
        {
            // Any flag other than Connected clears IsConnected and, with it, CanSendOrder.
            IsConnected = (flag == StateFlag.Connected) ? true : false;
            // Only a Connected state stops the timeout timer; other states leave a pending retry
            // running.
            if (IsConnected) _timeoutTimer?.Stop();

            if (OnConnectionState != null)
                OnConnectionState(flag, message);
        }

        /// <summary>
        /// 清除AccRecs集合
        /// </summary>
        public void ClearAccRecs()
        {
            // Empties this broker's list only; the records stay in AccRec's registry.
            this._AccRecs.Clear();
        }

        public AccRecs AccRecs
        {
            get
            {
                return _AccRecs;
            }
        }
        #endregion

        #region Broker連線處理
        private void doTimeoutTimer()
        {
            if (_timeout != 0)
            {
                // Each attempt gets a fresh timer. System.Timers.Timer repeats by default, so with
                // _timeout 30000 it fires every 30 s until a Connected state or Disconnect stops
                // it.
                _timeoutTimer?.Dispose();
                _timeoutTimer = new System.Timers.Timer();
                _timeoutTimer.Interval = _timeout;
                _timeoutTimer.Elapsed += new ElapsedEventHandler(timeoutTimer_Elapsed);
                _timeoutTimer.Start();
            }
        }

        private void timeoutTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // Runs on a timer thread. Disconnect stops this timer, and Connect then either arms a
            // new one through Connecting or, when a window is set, waits for the job timer.
            Disconnect();

            // One-second pause between the disconnect and the new attempt.
            Thread.Sleep(1000);

            Connect();
        }
        #endregion

        #region 買賣委託相關
        public String SendOrder(Order order)
        {
            // Returns at once with the order's RegID; the broker call happens later on the worker
            // thread, and its outcome arrives through OnOrderReply. A RegID is generated only when
            // empty: orderKey 4821 with the third order gives 48213. "-1" means the job could not
            // be queued.
            try
            {
                TWorkOrder tempOrder;
                tempOrder = default(TWorkOrder);
                tempOrder.work = EWork.Send;
                tempOrder.order = order;

                // 自動產生回報H編號
                if (string.IsNullOrEmpty(order.RegID)) order.RegID = $"{orderKey}{++regid}";

                this.conQueue.Enqueue(tempOrder);
                InfoLog("送單指令排入佇列 order = " + order.ToString());
                return order.RegID;
            }
            catch (Exception ex)
            {
                ErrorLog("送單指令無法加入佇列! 原因:" + ex.Message + "|" + ex.GetSimplifiedStackTrace());
                return "-1";
            }
        }

        public String SendOrderfromWashingprice(Order order)
        {
            try
            {
                TWorkOrder tempOrder;
                tempOrder = default(TWorkOrder);
                tempOrder.work = EWork.Send;
                tempOrder.order = order;
                // Same RegID scheme and counter as SendOrder, but the job goes on wpQueue.
                if (string.IsNullOrEmpty(order.RegID)) order.RegID = $"{orderKey}{++regid}";
                this.wpQueue.Enqueue(tempOrder);
                InfoLog("送單指令排入佇列 order = " + order.ToString());
                return order.RegID;

            }
            catch (Exception ex)
            {
                ErrorLog("送單指令無法加入佇列! 原因:" + ex.Message + "|" + ex.GetSimplifiedStackTrace());
                return "-1";
            }
        }

        /// <summary>
        /// 取得數位簽章結果 取得 CA 簽章格式
        /// </summary>
        /// <param name="sgnCreater">簽章物件</param>
        /// <param name="reqString">下單建構子</param>
        /// <returns>簽章結果(格式:MIME standard)</returns>
        protected String SignRequest(DefaultDigSgnCreater sgnCreater, String reqString)
        {
            // Returns whatever the signing helper produces for the request text.
            return sgnCreater.Sign(reqString);
        }

        virtual protected string GetSignNewOrderString(Order order)
        {
            // Empty by default; an override supplies the request text that GetSignNewOrder signs.
            return "";
        }

        virtual protected string GetSignNewOrder(DefaultDigSgnCreater sgnCreater, string reqString)
        {
            return SignRequest(sgnCreater, reqString);
        }

        public bool CancelOrder(Order order)
        {
            TWorkOrder tempOrder;
            tempOrder = default(TWorkOrder);
            tempOrder.work = EWork.Cancel;
            tempOrder.order = order;
            try
            {
                // true means queued, not cancelled; the cancel is attempted later on the worker
                // thread.
                this.conQueue.Enqueue(tempOrder);
                InfoLog("刪單指令排入佇列 order = " + order.ToString());
                return true;
            }
            catch (Exception ex)
            {
                ErrorLog("刪單指令無法加入佇列! 原因:" + ex.Message + "|" + ex.GetSimplifiedStackTrace());
                return false;
            }
        }

        public bool CancelOrderFromWashingprice(Order order)
        {
            TWorkOrder tempOrder;
            tempOrder = default(TWorkOrder);
            tempOrder.work = EWork.Cancel;
            tempOrder.order = order;
            // There is no try block here, so an enqueue failure propagates to the caller;
            // otherwise true is returned.
            this.wpQueue.Enqueue(tempOrder);
            return true;
        }

        virtual protected string GetSignCancelOrderString(Order order)
        {
            return "";
        }

        virtual protected string GetSignCancelOrder(DefaultDigSgnCreater sgnCreater, string reqString)
        {
            return SignRequest(sgnCreater, reqString);
        }

        /// <summary>
        /// 設定此Broker 資源準備釋放. 主要是預先強制斷線
        /// </summary>
        public void SetBrokerClosing()
        {
            // Blocks queued send, cancel and query jobs only until IsConnected is next assigned.
            this.CanSendOrder = false;
        }

        virtual protected bool doCancelAllOrder()
        {
            try
            {
                // Runs on the worker thread. Only orders in OrderOk or OrderPartFilled are cancelled,
                // directly through doCancelOrder.
                Order[] workingOrders = _orderPool.WorkingOrders;
                foreach (Order order in workingOrders)
                {
                    if (order.State == OrderState.OrderOk || order.State == OrderState.OrderPartFilled)
                    {
                        doCancelOrder(order);
                    }
                    
                }
                return true;
            }
            catch (Exception ex)
            {
                ErrorLog("執行刪除全部委託單失敗! 原因:" + ex.Message + "|" + ex.GetSimplifiedStackTrace());

                // Returns false after an exception, even if some orders were already cancelled.
                return false;
            }
        }

        /// <summary>
        /// 刪除全委託單操作
        /// </summary>
        /// <returns></returns>
        virtual public bool CancelAllOrder()
        {
            TWorkOrder tempOrder;
            tempOrder = default(TWorkOrder);
            tempOrder.work = EWork.CancelAll;

            try
            {
                // Queued on conQueue, so it runs after the sends and cancels already waiting
                // there.
                this.conQueue.Enqueue(tempOrder);
                InfoLog("全委託刪單指令排入佇列");
                return true;
            }
            catch (Exception ex)
            {
                ErrorLog("全委託刪單指令無法加入佇列! 原因:" + ex.Message + "|" + ex.GetSimplifiedStackTrace());
                return false;
            }

        }

        /// <summary>
        /// 取得%已送出的先%掛單中委託單數量%
        /// </summary>
        public int OrderCount
        {

            get
            {
                // Counts the pool's working orders at the moment of the call.
                return this._orderPool.WorkingOrders.Length;
            }
        }
        #endregion

        #region 期貨轉倉作業
        public Order RollOverOrder(AccRec acc)
        {
            return new Order();
        }

        /// <summary>
        /// 查詢庫存資料委派給背景執行緒啟動之
        /// </summary>
        public void QueryInventory(AccRec acc)
        {
            TWorkOrder tempOrder;
            tempOrder = default(TWorkOrder);
            tempOrder.work = EWork.QueryInventory;
            tempOrder.acc = acc;
            // Nothing is reported back from here; any result comes from the derived
            // doQueryInventory.
            this.wpQueue.Enqueue(tempOrder);
        }
        #endregion

        #region 後台查詢委託單並取得回覆
        public void QueryOrder(AccRec acc)
        {
            TWorkOrder tempOrder;
            tempOrder = default(TWorkOrder);
            tempOrder.work = EWork.QueryOrder;
            tempOrder.acc = acc;
            this.wpQueue.Enqueue(tempOrder);
        }

        protected void onQueryOrderReply(Order[] orders)
        {
            // Forwards a query result to OnQueryOrderReply when a handler is set.
            if (OnQueryOrderReply != null) OnQueryOrderReply(orders);
        }

        protected void adjRequestInventory(int adj)
        {
            InfoLog("查詢庫存Count:" + adj);
            // adj may be negative, and the running total is what inventoryCount_ reports.
            inventoryCount_ += adj;
        }
        #endregion

        #region >> Log <<
        protected virtual void WriteLog(ELogType type, string msg)
        {
            // Without a Logger, messages are dropped. Otherwise each is prefixed, e.g. "[Name]:
            // text".
            Logger?.WriteLog(type, "[" + BrokerDesc + "]: " + msg);
        }
        protected virtual void InfoLog(string msg)
        {
            WriteLog(ELogType.Info, msg);
        }
        protected virtual void WarnLog(string msg)
        {
            WriteLog(ELogType.Warn, msg);
        }
        protected virtual void ErrorLog(string msg)
        {
            WriteLog(ELogType.Error, msg);
        }
        #endregion
        #region IDisposable Support
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                // Only stops the worker loop; it does not disconnect, stop the timers or clear the
                // pool. Later calls do nothing.
                _doWorkThread = false;
                disposedValue = true;
            }
        }

        ~BaseBroker()
        {
            // 請勿變更此程式碼。 請將清除程式碼放入上方的 Dispose(bool disposing) 中。
            Dispose(false);
        }

        // 由於已經新增此程式碼以正確實作可處置的模式。
        public void Dispose()
        {
            // 請勿變更此程式碼。 請將清除程式碼放入上方的 Dispose(bool disposing) 中。
            Dispose(true);
        }
        #endregion
    }
}
