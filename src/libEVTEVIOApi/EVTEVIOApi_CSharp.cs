/*
 * Runs a price-trigger engine. Callers push ticks with FunTickInsert and add, delete or modify
 * trigger orders with FunSubscribeWM, and both calls only enqueue into cyclic queues. A single
 * background worker, started by the constructor, drains those queues and keeps two order books,
 * one per side group. Each book is keyed by exchange and then commodity and holds price-sorted
 * order lists. Each tick is tested against both books; matching orders raise OnSubscribeWM, are
 * removed, and release quote subscriptions through OnUnSubscribeQuote. Because only the worker
 * touches the books, the match, state and quote events fire on that thread, and Dispose ends the
 * loop by clearing its run flag.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using KwayCollections;
using KwayExceptionLib;

namespace libEVTEVIOApi
{
    /// <summary>
    /// 行情商品報價單
    /// </summary>
    public class WM_Quotation
    {
        /// <summary>
        /// 交易所
        /// </summary>
        public String Exchange;

        /// <summary>
        /// 商品代號
        /// </summary>
        public String Commodity;

        /// <summary>
        /// 行情日期
        /// </summary>
        public Int32 LastDate;

        /// <summary>
        /// 行情時間
        /// </summary>
        public Int32 LastTime;

        /// <summary>
        /// 行情成交價
        /// </summary>
        public double LastPrice;
    }

    /// <summary>
    /// Snapshot of one tick as it is queued for the worker; the constructor copies the five
    /// quotation fields one to one.
    /// </summary>
    public struct TQuotPipeData
    {
        public string strExch;
        public string strCmdy;
        public int Date;
        public int Time;
        public double LastPrice;

        internal TQuotPipeData(WM_Quotation Quot)
        {
            this.strExch = Quot.Exchange;
            this.strCmdy = Quot.Commodity;
            this.Date = Quot.LastDate;
            this.Time = Quot.LastTime;
            this.LastPrice = Quot.LastPrice;
        }
    }

    /// <summary>
    /// The code splits these trigger types into two groups. LimitBuy, StopSell and StopLimitSell go
    /// to queue 0 with descending books; the other three go to queue 1 with ascending books.
    /// </summary>
    public enum EnLimitStop
    {
        LimitBuy,
        LimitSell,
        StopBuy,
        StopSell,
        StopLimitBuy,
        StopLimitSell
    }

    /// <summary>
    /// One trigger request as queued by FunSubscribeWM. ADM selects add (0), delete (1) or modify
    /// (2); any other value changes nothing and is reported as state 0.
    /// </summary>
    public struct sWMOrder
    {
        /// <summary>
        /// Order ID
        /// </summary>
        public Int32 iOrderId;

        /// <summary>
        /// 交易所
        /// </summary>
        public String cExch;

        /// <summary>
        /// 商品代號
        /// </summary>
        public String cComm;

        /// <summary>
        /// 洗價型態: 停損, 限價
        /// </summary>
        public EnLimitStop enLS;

        /// <summary>
        /// 觸發價格
        /// </summary>
        public Double dPrice1;

        /// <summary>
        /// 可觸價範圍 %數
        /// </summary>
        public double dRangePrice;

        /// <summary>
        /// 功能:加,刪,修
        /// </summary>
        public Int32 ADM;
        /// <summary>
        /// 開始時間
        /// </summary>
        public Int32 iStartTime;
        /// <summary>
        /// 結束時間
        /// </summary>
        public Int32 iEndTime;
    }

    /// <summary>
    /// Book for one exchange and commodity. LWMO and LOrderId are parallel lists: the order at
    /// index i has its ID at index i of LOrderId, so every insert and remove must touch both. LWMO
    /// is sorted by dPrice1, descending when bTop is true and ascending otherwise, and dTouchPrice
    /// mirrors the head's price. Because this is a struct, a copy fetched from a dictionary shares
    /// the lists but not dTouchPrice, so callers must write it back.
    /// </summary>
    internal struct sWMOrderUnion
    {
        /// <summary>
        /// 最接近最新市價價格
        /// </summary>
        public double dTouchPrice;

        /// <summary>
        /// 由大到小(True)(買進洗價) or 由小到大(False)排序(賣出洗價)
        /// </summary>
        public Boolean bTop;

        public List<sWMOrder> LWMO;

        public List<Int32> LOrderId;
    }

    /// <summary>
    /// 經紀商類型
    /// </summary>
    public enum EnBrokerage
    {
        /// <summary> 凱基 </summary>
        EB_KWAY = 0,
        /// <summary> 康和證 </summary>
        EB_CONCORD = 1,
        /// <summary> 元大證 </summary>
        EB_YUANTA = 2,
        /// <summary> 群益證 </summary>
        EB_CAPITAL = 3,
        /// <summary> 華南證 </summary>
        EB_HUANAN = 4,
        /// <summary> 統一證 </summary>
        EB_PRESIDENT = 5
    }

    /// <summary>
    /// Bit flags; All is -1, so every bit is set and it contains each of the other four values.
    /// </summary>
    [Flags]
    public enum QuotationType
    {
        /// <summary> 四種類型 </summary>
        All = -1,
        /// <summary> 成交(1) </summary>
        Deal = 1 << 0,
        /// <summary> 深度(2) </summary>
        Depth = 1 << 1,


        /// <summary> 成交(4) </summary>
        Deal_Extra = 1 << 2,
        /// <summary> 深度(8) </summary>
        Depth_Extra = 1 << 3
    }

    /// <summary>
    /// 商品類型
    /// </summary>
    public enum EnCmdyCategory
    {
        /// <summary> 未知 </summary>
        UnKnow = 0,
        /// <summary> 股票 </summary>
        Stock,
        /// <summary> 期貨 </summary>
        Futures,
        /// <summary>選擇權CALL</summary>
        OptionCall,
        /// <summary>選擇權Put</summary>
        OptionPut
    }
    /// <summary>
    /// Owns the worker thread and its three input queues; the public methods only enqueue, and all
    /// book state lives inside the worker method.
    /// </summary>
    public class EVTEVIOApi:IDisposable
    {
        /// <summary>
        /// The constructor compares its argument against this key with ordinal string equality; any
        /// other value makes construction throw.
        /// </summary>
        private const string _ALLOW_KEY = "<ALLOW_KEY>";

        /// <summary>
        /// Tick queue, filled by FunTickInsert and drained one item per loop pass by the worker;
        /// the items are boxed TQuotPipeData.
        /// </summary>
        private CycleQueue _CycQQuote = new CycleQueue(10000);
        /// <summary>
        /// Order request queues: index 0 takes the descending group and feeds the buy dictionary,
        /// and index 1 takes the ascending group and feeds the sell dictionary.
        /// </summary>
        private CycleQueue[] _CycQType = new CycleQueue[2] { new CycleQueue(5000), new CycleQueue(5000) };

        /// <summary>
        /// Run flag of the worker loop; Start sets it and Dispose clears it, after which the loop
        /// exits at its next check.
        /// </summary>
        private Boolean _bStartTd = false;
        private Thread _Td_Run_Wash_Pri;
        private ThreadStart _TS_Run_Wash_Pri;

        #region Public
        /// <summary>
        /// Reports the outcome of each processed request: iADM echoes the request's ADM, and iState
        /// is 1 when the book changed and 0 otherwise.
        /// </summary>
        public delegate void OnSubscribeWMStateEvent(Int32 iOrderId, String symbol, Int32 iADM, Int32 iState);
        public event OnSubscribeWMStateEvent OnSubscribeWMState;
        /// <summary>
        /// Raised once per matched order, with the tick price as val; the order is removed from its
        /// book right after the scan.
        /// </summary>
        public delegate void OnSubscribeWMEvent(Int32 iOrderId, string symbol, double val, EnLimitStop iMakLimit);
        public event OnSubscribeWMEvent OnSubscribeWM;
        /// <summary>
        /// Raised with the default count 1 when an order is added, so the host can start the feed.
        /// OnUnSubscribeQuote gets count 1 on a delete and the number of matched orders after a
        /// tick.
        /// </summary>
        public delegate void OnSubscribeQuoteEvent(String cExch, String cComm, Int32 count = 1);
        public event OnSubscribeQuoteEvent OnSubscribeQuote;
        public delegate void OnUnSubscribeQuoteEvent(String cExch, String cComm, Int32 count = 1);
        public event OnUnSubscribeQuoteEvent OnUnSubscribeQuote;
        public delegate void OnErrorLogEvent(String cMsg);
        public event OnErrorLogEvent OnErrorLog;
        public delegate void OnTraceLogEvent(String cMsg);
        public event OnTraceLogEvent OnTraceLog;

        /// <summary>
        /// When false, TraceLog drops messages, although callers still build them.
        /// </summary>
        public Boolean IsTraceLog { get; set; }

        /// <summary>
        /// Throws ArgumentException on a wrong key. Otherwise it builds the worker as a background
        /// thread, so the thread does not keep the process alive, and starts it at once.
        /// </summary>
        public EVTEVIOApi(string allowKey)
        {
            if (allowKey != _ALLOW_KEY) { throw new ArgumentException("無法啟用洗價API[EVTEVIOApi]"); }

            this._TS_Run_Wash_Pri = new ThreadStart(Run_Washing_Pri);
            this._Td_Run_Wash_Pri = new Thread(_TS_Run_Wash_Pri);
            _Td_Run_Wash_Pri.IsBackground = true;

            Start();
        }
        #endregion
        private void Start()
        {
            // The flag must be set before the thread starts; otherwise the loop would find it
            // false and exit at once.
            this._bStartTd = true;
            this.funThreadStart();
        }
        /// <summary>
        /// Tests one tick against one book. It finds the commodity's union and, when dTouchPrice
        /// shows the head order is reached, walks the sorted list from the head. It stops at the
        /// first price the tick has not reached, since every later price is farther away. Example:
        /// a descending book [105, 100, 95] and last price 101 give a match on 105, then 100 &lt;
        /// 101 ends the scan. Orders outside their time window or price band are skipped but stay
        /// in the book.
        /// </summary>
        private void FunProcessJudgeWM(ref Dictionary<string, Dictionary<string, sWMOrderUnion>> m_Order, TQuotPipeData TQPD)
        {
            string strMsg = string.Empty;
            Dictionary<string, sWMOrderUnion> dic_Cmdy;

            string cExch = TQPD.strExch;
            string cComm = TQPD.strCmdy;
            strMsg = string.Format("{0}--洗價機 洗價行情 (交易所:{1} 商品:{2} 日期:{3} 時間:{4} 市價:{5})", DateTime.Now.ToLocalTime(), cExch, cComm, TQPD.Date, TQPD.Time, TQPD.LastPrice);
            if (m_Order.TryGetValue(cExch, out dic_Cmdy))
            {
                sWMOrderUnion _SWMO_UNION;
                if (dic_Cmdy.TryGetValue(cComm, out _SWMO_UNION))
                {
                    #region 判斷開始洗價
                    strMsg += string.Format("-> 洗價機有此商品(bTop:{0}, dTouchPrice{1})", _SWMO_UNION.bTop, _SWMO_UNION.dTouchPrice);
                    TraceLog(strMsg);

                    int iHitCount = 0;
                    List<int> lstHitId = new List<int>();

                    // Descending book: an order is reached when its price is at or above the last
                    // price, and the head holds the highest price.
                    if (_SWMO_UNION.bTop && _SWMO_UNION.dTouchPrice >= TQPD.LastPrice)
                    {//買進洗價
                        foreach (sWMOrder _SWMO in _SWMO_UNION.LWMO)
                        {
                            if (_SWMO.dPrice1 < TQPD.LastPrice)
                            {
                                break;
                            }
                            if (!FunProcessRangeTime(TQPD.Time, _SWMO.iStartTime, _SWMO.iEndTime))
                            {
                                TraceLog(string.Format("{0}--洗價機 超出設定洗價時間範圍(序號:{1} 交易所:{2} 商品:{3} 價格:{4} 市價:{5} 設定洗價時間:{6}-{7} 市價時間:{8})", DateTime.Now.ToLocalTime(), _SWMO.iOrderId, cExch, cComm, _SWMO.dPrice1, TQPD.LastPrice, _SWMO.iStartTime, _SWMO.iEndTime, TQPD.Time));
                                continue;
                            }
                            if (!FunProcessRangePrice(TQPD.LastPrice, _SWMO.dPrice1, _SWMO.dRangePrice))
                            {
                                // The skip is logged only for a positive market price and a
                                // non-zero touch price, so zero prices stay silent.
                                if (TQPD.LastPrice > 0 && _SWMO_UNION.dTouchPrice != 0)
                                {
                                    TraceLog(string.Format("{0}--洗價機 設定價格範圍超出市場價格(序號:{1} 交易所:{2} 商品:{3} 價格:{4} 市價:{5})", DateTime.Now.ToLocalTime(), _SWMO.iOrderId, cExch, cComm, _SWMO.dPrice1, TQPD.LastPrice));
                                }
                                continue;
                            }
                            iHitCount++;
                            lstHitId.Add(_SWMO.iOrderId);
                            TraceLog(string.Format("{0}--洗價機 觸價 序號:{1} 交易所:{2} 商品:{3} 價格:{4} 單別:{5} 市價:{6}", DateTime.Now.ToLocalTime(), _SWMO.iOrderId, _SWMO.cExch, _SWMO.cComm, _SWMO.dPrice1, _SWMO.enLS, TQPD.LastPrice));

                            if (OnSubscribeWM != null)
                            {
                                OnSubscribeWM(_SWMO.iOrderId, _SWMO.cComm, TQPD.LastPrice, _SWMO.enLS);
                            }
                            else
                            { ErrorLog(string.Format("{0}--洗價機 查無可回傳OnSubscribeWM, 導致觸價無法回傳(序號:{1} 交易所:{2} 商品:{3} 價格:{4})", DateTime.Now.ToLocalTime(), _SWMO.iOrderId, cExch, cComm, _SWMO.dPrice1)); }
                        }
                    }
                    else if (!_SWMO_UNION.bTop && _SWMO_UNION.dTouchPrice <= TQPD.LastPrice)
                    {//賣出洗價
                        // Ascending book, the mirror image: the head holds the lowest price, and
                        // an order is reached when its price is at or below the last price.
                        // Example: [95, 100, 105] with last price 99 gives a match on 95, then 100
                        // > 99 ends the scan.
                        foreach (sWMOrder _SWMO in _SWMO_UNION.LWMO)
                        {
                            if (_SWMO.dPrice1 > TQPD.LastPrice)
                            {
                                break;
                            }
                            if (!FunProcessRangeTime(TQPD.Time, _SWMO.iStartTime, _SWMO.iEndTime))
                            {
                                TraceLog(string.Format("{0}--洗價機 超出設定洗價時間範圍(序號:{1} 交易所:{2} 商品:{3} 價格:{4} 市價:{5} 設定洗價時間:{6}-{7} 市價時間:{8})", DateTime.Now.ToLocalTime(), _SWMO.iOrderId, cExch, cComm, _SWMO.dPrice1, TQPD.LastPrice, _SWMO.iStartTime, _SWMO.iEndTime, TQPD.Time));
                                continue;
                            }
                            if (!FunProcessRangePrice(TQPD.LastPrice, _SWMO.dPrice1, _SWMO.dRangePrice))
                            {
                                if (TQPD.LastPrice > 0 && _SWMO_UNION.dTouchPrice != 0)
                                {
                                    TraceLog(string.Format("{0}--洗價機 設定價格範圍超出市場價格(序號:{1} 交易所:{2} 商品:{3} 價格:{4} 市價:{5})", DateTime.Now.ToLocalTime(), _SWMO.iOrderId, cExch, cComm, _SWMO.dPrice1, TQPD.LastPrice));
                                }
                                continue;
                            }

                            iHitCount++;
                            lstHitId.Add(_SWMO.iOrderId);
                            TraceLog(string.Format("{0}--洗價機 觸價 序號:{1} 交易所:{2} 商品:{3} 價格:{4} 單別:{5} 市價:{6}", DateTime.Now.ToLocalTime(), _SWMO.iOrderId, _SWMO.cExch, _SWMO.cComm, _SWMO.dPrice1, _SWMO.enLS, TQPD.LastPrice));

                            if (OnSubscribeWM != null)
                            {
                                OnSubscribeWM(_SWMO.iOrderId, _SWMO.cComm, TQPD.LastPrice, _SWMO.enLS);
                            }
                            else
                            { ErrorLog(string.Format("{0}--洗價機 查無可回傳OnSubscribeWM, 導致觸價無法回傳(序號:{1} 交易所:{2} 商品:{3} 價格:{4})", DateTime.Now.ToLocalTime(), _SWMO.iOrderId, cExch, cComm, _SWMO.dPrice1)); }
                        }
                    }

                    // LWMO[0] exists here because a hit means the list was not empty; the count
                    // tells the host how many quote subscriptions to release.
                    if (iHitCount > 0)
                    { OnUnSubscribeQuote?.Invoke(_SWMO_UNION.LWMO[0].cExch, _SWMO_UNION.LWMO[0].cComm, iHitCount); }

                    // Removal goes by ID rather than by scan position, because each removal shifts
                    // later indexes; the same index is cut from both lists to keep them parallel.
                    foreach (int iHitId in lstHitId)
                    {
                        int iHitIdx = _SWMO_UNION.LOrderId.IndexOf(iHitId);
                        _SWMO_UNION.LWMO.RemoveAt(iHitIdx);
                        _SWMO_UNION.LOrderId.RemoveAt(iHitIdx);
                    }

                    // The head price becomes the new touch price, or 0 when the book is empty.
                    if (_SWMO_UNION.LWMO.Count > 0)
                    {
                        _SWMO_UNION.dTouchPrice = _SWMO_UNION.LWMO[0].dPrice1;
                    }
                    else
                    {
                        _SWMO_UNION.dTouchPrice = 0;
                        _SWMO_UNION.LWMO.Clear();
                        _SWMO_UNION.LOrderId.Clear();
                    }

                    // Writes the modified struct back; without this step dTouchPrice would be
                    // lost, because only the lists are shared with the stored copy.
                    dic_Cmdy[cComm] = _SWMO_UNION;
                    m_Order[cExch] = dic_Cmdy;
                    #endregion
                }
                else
                {
                    strMsg += "-> 洗價機無此商品";
                    TraceLog(strMsg);
                }
            }
            else
            {
                strMsg += "-> 洗價機無此交易所";
                TraceLog(strMsg);
            }
        }
        /// <summary>
        /// Applies one add, delete or modify request to a book, then reports iCheck through
        /// OnSubscribeWMState. Missing exchange or commodity entries are created here but stored
        /// only when the request succeeds, so a failed request on an unknown symbol leaves no empty
        /// entry behind.
        /// </summary>
        private void FunProcessSubscribeWM(ref Dictionary<string, Dictionary<string, sWMOrderUnion>> m_Order, sWMOrder sOrder)
        {
            string strMsg = string.Empty;

            #region 處理委託回報
            int iPosIdx = -1;
            Int32 iCheck = 0;
            Dictionary<string, sWMOrderUnion> dic_Cmdy;

            string cExch = sOrder.cExch;
            string cComm = sOrder.cComm;

            strMsg = string.Format("{0}--洗價機 處理訂閱洗價商品:(ADM:{1} 序號:{2} 交易所:{3} 商品:{4} 價格:{5} 單別:{6})", DateTime.Now.ToLocalTime(), sOrder.ADM, sOrder.iOrderId, cExch, cComm, sOrder.dPrice1.ToString(), sOrder.enLS.ToString());

            if (!m_Order.TryGetValue(cExch, out dic_Cmdy))
            {
                dic_Cmdy = new Dictionary<string, sWMOrderUnion>();
            }

            sWMOrderUnion _SWMO_UNION;
            if (!dic_Cmdy.TryGetValue(cComm, out _SWMO_UNION))
            {
                _SWMO_UNION = new sWMOrderUnion();
                _SWMO_UNION.dTouchPrice = 0;
                _SWMO_UNION.LWMO = new List<sWMOrder>(20);
                _SWMO_UNION.LOrderId = new List<int>(20);
                // The first order of a commodity sets the sort direction. Each queue carries only
                // one group, so every book in a dictionary shares that direction.
                switch (sOrder.enLS)
                {
                    case EnLimitStop.LimitBuy:
                    case EnLimitStop.StopSell:
                    case EnLimitStop.StopLimitSell:
                        _SWMO_UNION.bTop = true;
                        break;
                    case EnLimitStop.LimitSell:
                    case EnLimitStop.StopBuy:
                    case EnLimitStop.StopLimitBuy:
                        _SWMO_UNION.bTop = false;
                        break;
                    default:
                        _SWMO_UNION.bTop = true;
                        break;
                }
            }

            try
            {
                // Position of an existing order with this ID, or -1; an exception is logged and
                // also treated as -1.
                iPosIdx = _SWMO_UNION.LOrderId.FindIndex(x => (x == sOrder.iOrderId));
            }
            catch (Exception ex)
            {
                iPosIdx = -1;
                strMsg += "取出所引發生問題:" + ex.Message + "|" + ex.GetSimplifiedStackTrace();
                ErrorLog(strMsg);
            }

            switch (sOrder.ADM)
            {
                // Add: a duplicate ID is rejected. The scan stops at the first price that is not
                // beyond the new one, so the order goes after stricter prices and before equal
                // ones. Example: descending [105, 100, 95] plus 100 gives [105, new 100, 100, 95].
                case 0:
                    if (iPosIdx != -1)
                    {
                        strMsg += " -> 序號已經存在，無法新增";
                        ErrorLog(strMsg);
                    }
                    else
                    {
                        iPosIdx = 0;
                        foreach (sWMOrder _SWMO in _SWMO_UNION.LWMO)
                        {
                            if (_SWMO_UNION.bTop)
                            {
                                if (_SWMO.dPrice1 <= sOrder.dPrice1) break;
                            }
                            else
                            {
                                if (_SWMO.dPrice1 >= sOrder.dPrice1) break;
                            }
                            iPosIdx++;
                        }

                        OnSubscribeQuote?.Invoke(sOrder.cExch, sOrder.cComm);

                        _SWMO_UNION.LWMO.Insert(iPosIdx, sOrder);
                        _SWMO_UNION.LOrderId.Insert(iPosIdx, sOrder.iOrderId);
                        iCheck = 1;
                        strMsg += " -> 新增 OK";
                    }
                    break;
                // Delete: releases one quote subscription and cuts the same index from both lists.
                case 1:
                    if (iPosIdx == -1)
                    {
                        strMsg += " -> 序號已經不存在，無法刪除";
                        ErrorLog(strMsg);
                    }
                    else
                    {
                        OnUnSubscribeQuote?.Invoke(sOrder.cExch, sOrder.cComm);

                        _SWMO_UNION.LWMO.RemoveAt(iPosIdx);
                        _SWMO_UNION.LOrderId.RemoveAt(iPosIdx);
                        iCheck = 1;
                        strMsg += " -> 刪除 OK";
                    }
                    break;
                // Modify: removes the order and reinserts it at the sorted place for the new
                // price. Quote subscription counts are not touched, and the stored request is
                // replaced entirely, ADM included.
                case 2:
                    if (iPosIdx == -1)
                    {
                        strMsg += " -> 序號已經不存在，無法修改";
                        ErrorLog(strMsg);
                    }
                    else
                    {
                        _SWMO_UNION.LWMO.RemoveAt(iPosIdx);
                        _SWMO_UNION.LOrderId.RemoveAt(iPosIdx);

                        iPosIdx = 0;
                        foreach (sWMOrder _SWMO in _SWMO_UNION.LWMO)
                        {
                            if (_SWMO_UNION.bTop)
                            {
                                if (_SWMO.dPrice1 <= sOrder.dPrice1) break;
                            }
                            else
                            {
                                if (_SWMO.dPrice1 >= sOrder.dPrice1) break;
                            }
                            iPosIdx++;
                        }

                        _SWMO_UNION.LWMO.Insert(iPosIdx, sOrder);
                        _SWMO_UNION.LOrderId.Insert(iPosIdx, sOrder.iOrderId);

                        iCheck = 1;
                        strMsg += " -> 修改 OK";
                    }
                    break;
            }

            TraceLog(strMsg);

            // On success, the touch price is refreshed from the head when the list is not empty,
            // and the struct and the exchange dictionary are stored back.
            if (iCheck == 1)
            {
                if (_SWMO_UNION.LWMO.Count > 0)
                {
                    _SWMO_UNION.dTouchPrice = _SWMO_UNION.LWMO[0].dPrice1;
                }
                dic_Cmdy[cComm] = _SWMO_UNION;
                m_Order[cExch] = dic_Cmdy;
            }

            OnSubscribeWMState?.Invoke(sOrder.iOrderId, sOrder.cComm, sOrder.ADM, iCheck);

            #endregion
        }

        /// <summary>
        /// Worker loop. Each pass handles at most one tick, testing it against both books, then at
        /// most one request from each order queue. It sleeps 1 ms only when all three queues were
        /// empty at the check. The two dictionaries are locals of this method, so no other thread
        /// touches them.
        /// </summary>
        private void Run_Washing_Pri()
        {
            Dictionary<string, Dictionary<string, sWMOrderUnion>> dic_BuyInQueueList = new Dictionary<string, Dictionary<string, sWMOrderUnion>>();
            Dictionary<string, Dictionary<string, sWMOrderUnion>> dic_SellInQueueList = new Dictionary<string, Dictionary<string, sWMOrderUnion>>();

            while (this._bStartTd)
            {


                if (_CycQQuote.Count > 0)
                {
                    // A tick dequeued in a pass is judged before the requests dequeued later in
                    // the same pass.
                    TQuotPipeData TQPD = (TQuotPipeData)_CycQQuote.Dequeue();
                    FunProcessJudgeWM(ref dic_BuyInQueueList, TQPD);
                    FunProcessJudgeWM(ref dic_SellInQueueList, TQPD);
                }
                else if (_CycQQuote.Count <= 0 && _CycQType[0].Count <= 0 && _CycQType[1].Count <= 0)
                {
                    Thread.Sleep(1);
                }

                if (_CycQType[0].Count > 0)
                {
                    sWMOrder sOrder = (sWMOrder)_CycQType[0].Dequeue();

                    FunProcessSubscribeWM(ref dic_BuyInQueueList, sOrder);
                }
                if (_CycQType[1].Count > 0)
                {
                    sWMOrder sOrder = (sWMOrder)_CycQType[1].Dequeue();

                    FunProcessSubscribeWM(ref dic_SellInQueueList, sOrder);
                }
            }
        }
        /// <summary>
        /// 判斷價格是否在範圍內
        /// </summary>
        /// <param name="dMakPri"></param>
        /// <param name="dOdPri"></param>
        /// <param name="dRangePrice"></param>
        /// <returns></returns>
        private bool FunProcessRangePrice(double dMakPri, double dOdPri, double dRangePrice)
        {
            // Price band: dRangePrice is a fraction around the order price, and 0 disables the
            // check. Example: an order price of 100 with range 0.02 accepts last prices 98 through
            // 102, both ends included.
            if (dRangePrice == 0)
            {
                return true;
            }
            else
            {
                if (dMakPri > (dOdPri * (1 + dRangePrice)))
                {
                    return false;
                }
                if (dMakPri < (dOdPri * (1 - dRangePrice)))
                {
                    return false;
                }
            }
            return true;
        }/// <summary>
         /// 判斷目前時間是否在範圍內
         /// </summary>
         /// <param name="DealTime"></param>
         /// <param name="StartTime"></param>
         /// <param name="EndTime"></param>
         /// <returns></returns>
        private bool FunProcessRangeTime(int DealTime, int StartTime, int EndTime)
        {
            // Time window: equal bounds, or -1 on either side, means no limit. When start is below
            // end the window is inclusive; otherwise it wraps around. Example: start 1500 and end
            // 500 accept 1600 and 400 but reject 1000.
            if (StartTime == EndTime || StartTime == -1 || EndTime == -1)
            {
                return true;
            }

            if (StartTime < EndTime)
            {
                if (DealTime >= StartTime && DealTime <= EndTime)
                {
                    return true;
                }
            }
            else if (DealTime >= StartTime || DealTime <= EndTime)
            {
                return true;
            }

            return false;
        }
        /// <summary>
        /// Waits for the worker to finish and logs any exception from Join; the loop ends only
        /// after the run flag is cleared.
        /// </summary>
        private void funThreadStop()
        {
            try
            {
                _Td_Run_Wash_Pri.Join();
            }
            catch (Exception ex)
            {
                ErrorLog(string.Format("{0}--洗價機 洗價Thread Stop Error! Msg:{1}", DateTime.Now.ToLocalTime(), ex.Message));
            }
        }
        private void funThreadStart()
        {
            // Starts the thread only when its state is neither Running nor WaitSleepJoin;
            // otherwise it logs both states.
            if (_Td_Run_Wash_Pri.ThreadState != ThreadState.Running && _Td_Run_Wash_Pri.ThreadState != ThreadState.WaitSleepJoin)
            {
                Console.WriteLine("Treadstart {0} {1} ", _Td_Run_Wash_Pri.ThreadState, _Td_Run_Wash_Pri.ToString());
                _Td_Run_Wash_Pri.Start();
            }
            else
            {
                ErrorLog(string.Format("{0}--洗價機 洗價Thread無法啟動! Msg:({1},{2},{3},{4})", DateTime.Now.ToLocalTime(),
                    ThreadState.Running, _Td_Run_Wash_Pri.ThreadState, ThreadState.WaitSleepJoin, _Td_Run_Wash_Pri.ThreadState));
            }
        }

        /// <summary>
        /// 行情推送
        /// </summary>
        /// <param name="cExch">交易所</param>
        /// <param name="cComm">商品代號</param>
        /// <param name="iTickDate">行情日期</param>
        /// <param name="iTickTime">行情時間</param>
        /// <param name="dTickPrice">行情成交價</param>
        /// <returns></returns>
        public bool FunTickInsert(string cExch, string cComm, int iTickDate, int iTickTime, double dTickPrice)
        {
            // Returns the queue's Enqueue result, and false means the tick was not queued. True
            // means only that it was queued; any matches arrive later through OnSubscribeWM.
            TQuotPipeData TQPD = new TQuotPipeData();
            TQPD.strExch = cExch;
            TQPD.strCmdy = cComm;
            TQPD.Date = iTickDate;
            TQPD.Time = iTickTime;
            TQPD.LastPrice = dTickPrice;
            if (_CycQQuote.Enqueue(TQPD))
            {
                return true;
            }
            return false;

        }
        /// <summary>
        /// 訂閱洗價商品
        /// </summary>
        /// <param name="OrderID">Order ID</param>
        /// <param name="cExch">交易所</param>
        /// <param name="cComm">商品代號</param>
        /// <param name="OdType">洗價型態: 限價, 停損</param>
        /// <param name="dPrice1">委託觸發價1</param>
        /// <param name="dRangePrice">可觸發範圍 %數</param>
        /// <param name="ADM">功能:0=加入,1=刪除,2=修改</param>
        /// <param name="StartTime">開始時間</param>
        /// <param name="EndTime">結束時間</param>
        public int FunSubscribeWM(int OrderID, string cExch, string cComm, EnLimitStop OdType, double dPrice1, double dRangePrice, int ADM, int StartTime, int EndTime)
        {
            #region 訂閱洗敁商品
            // Returns 0 once the request is queued. The actual add, delete or modify happens later
            // on the worker, which reports the result through OnSubscribeWMState.
            sWMOrder _SWMO = new sWMOrder();
            _SWMO.iOrderId = OrderID;
            _SWMO.cExch = cExch;
            _SWMO.cComm = cComm;
            _SWMO.enLS = OdType;
            _SWMO.dPrice1 = dPrice1;
            _SWMO.dRangePrice = dRangePrice;
            _SWMO.ADM = ADM;
            _SWMO.iStartTime = StartTime;
            _SWMO.iEndTime = EndTime;


            // The side selects both the queue and the dictionary the worker uses. An unknown type,
            // or a side whose queue already holds 5000 requests, returns -11 and queues nothing.
            switch (OdType)
            {
                case EnLimitStop.LimitBuy:
                case EnLimitStop.StopSell:
                case EnLimitStop.StopLimitSell:
                    if (!_CycQType[0].Enqueue(_SWMO)) return -11;
                    break;
                case EnLimitStop.LimitSell:
                case EnLimitStop.StopBuy:
                case EnLimitStop.StopLimitBuy:
                    if (!_CycQType[1].Enqueue(_SWMO)) return -11;
                    break;
                default:
                    return -11;
            }
            #endregion
            return 0;
        }
        /// <summary>
        /// 記錄訊息
        /// </summary>
        /// <param name="msg"></param>
        private void TraceLog(string msg)
        {
            // Trace messages pass only when IsTraceLog is set and a handler is attached.
            if (IsTraceLog)
                OnTraceLog?.Invoke(msg);
        }
        /// <summary>
        /// 記錄錯誤
        /// </summary>
        /// <param name="msg"></param>
        private void ErrorLog(string msg)
        {
            OnErrorLog?.Invoke(msg);
        }

        #region IDisposable Support

        private bool disposedValue = false;

        #region Private
        /// <summary>
        /// Only clears the run flag, and only once. It does not join the worker, so a tick or
        /// request being processed finishes and the thread then exits; items still queued are not
        /// processed.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!this.disposedValue)
            {
                this._bStartTd = false;


                this.disposedValue = true;
            }
        }
        ~EVTEVIOApi()
        {
            Dispose(false);
        }

        /// <summary>
        /// Repeat calls do nothing after the first, because disposedValue is already set.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
        }
        #endregion
        #endregion
    }


}
