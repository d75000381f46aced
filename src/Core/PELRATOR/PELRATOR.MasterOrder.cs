using System;
using System.Linq;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Reflection;

using Core.MCOrderInterface;

using Logger;
using System.Net.Sockets;
using Core.BaseBroker;
using Core.Setting;
using Core.PELRATOR.SettingList;
using System.Runtime.Serialization.Json;
using Core.Setting.OrderGroupList;
using ExtLib.Enum;
using Core.PELRATOR.OrderID;
using Core.BusinessLogic.OrderSplit;
using Core.Setting.OrderAccount;
using Core.Setting.Future.StrikePrice;

namespace Core.PELRATOR
{
#if MINI_UI
    using StatusBar = Core.UI.Mini.MCStatusBar;//V7修正，mini引用的status為mini版而非一般版
#else
    using StatusBar = Core.UI.MCStatusBar;//轉成重用Core.UI.MCStatusBar
#endif
    using Core.Strategy;
    using Core.BelveLia.APPJson;


    /// <summary> 文檔定義：CSTC類別
    /// <para>Console Script Trade Core：控台腳本交易核心</para>
    /// </summary>
    public partial class PELRATOR : IDisposable
    {
        /// <summary> 登入券商結果，false -> 登入失敗 </summary>
        /// <param name="flag">登入結果</param>
        /// <param name="message">訊息</param>
        public delegate void BrokerState(StateFlag flag, string message);

        /// <summary> 可用帳號清單 </summary>
        /// <param name="broker">帳號所屬券商</param>
        /// <param name="accounts">帳號清單</param>
        /// <param name="msg">訊息</param>
        public delegate void AccountList(string broker, string[] accounts, string msg);

        /// <summary> 下單請求的回報 </summary>
        /// <param name="orderId">下單編號，除了表示Order-by-ID 之外，『負數』 也代表下單失敗的意思
        ///                                   若下單成功則會產生一個『正數』做為後續查詢或異動的依據
        /// </param>
        public delegate void OrderReply(MasterOrderState state, int orderId, string orderNo, double orderPrice, double triggerPrice, string message);

        /// <summary> 成交回報的事件函式 (供全域事件使用) </summary>
        /// <param name="masterOrder">母單</param>
        /// <param name="orderNp">委託子單號碼</param>
        /// <param name="deal">成交單</param>
        /// <param name="message">訊息</param>
        public delegate void DealReply(MasterOrder masterOrder, string orderNp, DealReplyData deal, string message);

        /// <summary> 查帳務庫存回報 </summary>
        /// <param name="inventories"></param>
        /// <param name="broker"></param>
        public delegate void QueryInventoryReply(RpInventory[] inventories, BrokerWrapper broker);

        /// <summary> 查訂單回報 </summary>
        /// <param name="orders"></param>
        /// <param name="broker"></param>
        public delegate void QueryOrderReply(Order[] orders, BrokerWrapper broker);

        /// <summary> 要求取得MarketChannelTradePlus的版本字串 </summary>
        /// <returns></returns>
        public delegate string RequestMCTPVersionString();

        #region PUBLIC DELEGATE & EVENT
        /// <summary> 一般訊息日誌 </summary>
        /// <param name="log">日誌訊息</param>
        public delegate void PELRATORNormalLogEventHandler(string log);

        /// <summary> 要求MCTP 關閉行情連線(要求主機斷線行情連線) </summary>
        public delegate void OnNeedMCTPCloseConnectionEvent();

        /// <summary> 外部修改委託單成功時 </summary>
        /// <param name="orderID">母單ID</param>
        /// <param name="newPrice"></param>
        /// <param name="newTriggerPrice"></param>
        /// <param name="newQuantity"></param>
        public delegate void OnExternalModifyOKEvent(int orderID, double newPrice, double newTriggerPrice, int newQuantity);

        /// <summary>當自動改價時，送出修改單但回報失敗時 </summary>
        /// <param name="orderID">母單ID</param>
        /// <param name="oriPrice"></param>
        /// <param name="oriTriggerPrice"></param>
        /// <param name="oriQuantity"></param>
        public delegate void OnModifyOrderFailedEvent(int orderID, double oriPrice, double oriTriggerPrice, int oriQuantity);

        public delegate void WashSubscribeQuotation(string exch, string symbol);
        #endregion

        /// <summary> 記憶底層邏輯的Log，提供給APP日誌回報 
        ///                          注意：包含訊息與錯誤記錄
        /// </summary>
        /// <param name="log"></param>
        private void Logger_OnWritten_ForAPPRecord(Logger.MCLogger.LogInfo log)
        {
            lock (_logInfosForAPPLocker)
            {
                if (_logInfos == null)
                {
                    return;
                }
                if (_logInfos.Count >= LOGINFOS_APP_MAX)
                {
                    _logInfos.TryDequeue(out Logger.MCLogger.LogInfo deleted);
                }
                _logInfos.Enqueue(log);

                if (_logInfosForAPP.Count >= LOGINFOS_APP_MAX)
                {
                    _logInfosForAPP.TryDequeue(out Logger.MCLogger.LogInfo forAPPDeleted);
                }
                _logInfosForAPP.Enqueue(log);
            }
        }
        
        /// <summary> 記憶APP觀察中的策略回報的Log，提供給APP回報使用</summary>
        /// <param name="slog"></param>
        private void StrategyStateChangedForAPPRecord(StrategyLog_ForAPP slog)
        {
            lock (_strategyLogInfosForAPPLocker)
            {
                if (_strategyLogs == null)
                {
                    return;
                }
                if (_strategyLogs.Count >= LOGINFOS_APP_MAX)
                {
                    _strategyLogs.TryDequeue(out StrategyLog_ForAPP deleted);
                }
                _strategyLogs.Enqueue(slog);

                if(_strategyLogsForAPP.Count >= LOGINFOS_APP_MAX)
                {
                    _strategyLogsForAPP.TryDequeue(out StrategyLog_ForAPP forAPPDeleted);
                }
                _strategyLogsForAPP.Enqueue(slog);
            }
        }

        #region 訂單ID產生器 OrderID
        static object _MC_ORDER_ID_LOCK = new();
        static DateTime _LAST_ORDERID_DATE = DateTime.Now.Date;
        static int _MC_ORDER_ID;
        #endregion

    }

    /// <summary> 表示外部用WEB-API修改委託的參數 </summary>
    public struct ModifyParam
    {
        public double Price { get; set; }
        public double TriggerPrice { get; set; }
        public int Quantity { get; set; }
    }

    /// <summary> 文檔定義：母子委託單 </summary>
    public class MasterOrder : IMCOrder
    {
        public delegate void MasterOrderLogEvent(string msg);
        public delegate void MasterOrderStateChangedEvent(MasterOrder order, MasterOrderState state);

        public MasterOrderLogEvent InfoLog;
        public MasterOrderLogEvent WarningLog;
        public MasterOrderLogEvent ErrorLog;
        public MasterOrderStateChangedEvent OnMasterOrderStateChanged;

        /// <summary> 預備悄悄用VAP下策略單，但會讓狀態與APP連線上的端看到 </summary>
        public bool AutoMarketChanged;

        /// <summary> 預備讓被傳送到手機連線端的資料改變 </summary>
        public bool APPDataChanged;

        /// <summary> 已經送到手機連線端的資料已記錄 </summary>
        public bool APPDataFirstSended;

        /// <summary> 依BrokerAPI工作狀態，設定或檢查用的 </summary>
        private MasterOrderState _state;

        /// <summary> 修改中的委託資料 </summary>
        public ModifyParam? ModifyingData;


        #region IOrder 實作
        /// <summary> [IOrder 實作] APP連線端使用的Key值 </summary>
        public string AppOrdKey { get; private set; } = GenerateShortGuid();

        /// <summary> [IOrder 實作] 目前狀態：設定時會通知狀態變更 </summary>
        public MasterOrderState State
        {
            get
            {
                return _state;
            }
            set
            {
                _state = value;
                OnMasterOrderStateChanged?.Invoke(this, _state);
            }
        }

        /// <summary> [IOrder 實作] 設定檔的群組名不可變更 -> 記錄群組名稱以供還原原始設定時能正確取回 </summary>
        public string OrderGroupName { get; set; }

        /// <summary> [IOrder 實作] 交易階段ID </summary>
        public int TradeID { get; set; }

        /// <summary> V7 取得本母單存在的路徑位置
        /// <para>在OrderId轉換檔案路徑失敗，會丟例外</para>
        /// </summary>
        public string LinkDataPath
        {
            get
            {
                if (OrderIDSystem.TryGetOrderIDDateTime(OrderID, out DateTime orderIDdatetime))
                {
                    string orderIDStr = OrderID.ToString("D10");
                    string yymmdd = orderIDdatetime.ToString("MMdd");
                    return Core.GlobalData.GlobalData.GetInstance().RunningDirectoryPath + @"PELRATOROrderDatas\" + yymmdd + @"\" + orderIDStr + ".msOrder";
                }
                else
                {
                    throw new Exception("錯誤的OrderID，您可能有資料損毀");
                }
            }
        }

        /// <summary> [IOrder 實作] 自行管理的委託ID </summary>
        public int OrderID { get; set; }

        /// <summary> [IOrder 實作] 下單交易帳號名稱：或為組合商品下單時的某一帳號名稱 </summary>
        public string Account { get; set; }

        /// <summary> [IOrder 實作] 下單交易的交易所名稱 </summary>
        public string Exchange { get; set; }

        /// <summary> [IOrder 實作] 市場面的商品名稱：指明是行情上的商品 </summary>
        public string MC_SymbolName { get; set; }

        /// <summary> [IOrder 實作] 買賣別數值 </summary>
        public int BS
        {
            get
            {
                return (int)Action;
            }
            set
            {
                Action = (BuySell)value;
            }
        }

        /// <summary> [IOrder 實作] 買賣別 </summary>
        public BuySell Action { get; set; }

        /// <summary> [IOrder 實作] 原始下單價種 </summary>
        public int OriginalPriceType
        {
            get
            {
                return (int)OriginalPtype;
            }
            set
            {
                OriginalPtype = (OrderPType)value;
            }
        }

        /// <summary> 原始下單價種 </summary>
        public OrderPType OriginalPtype { get; set; }

        /// <summary> 送單時的實際處理價種 </summary>
        public OrderPType Ptype { get; set; }

        /// <summary> [IOrder 實作] 下單方式數值 </summary>
        public int OriginalEntryType
        {
            get
            {
                return (int)Etype;
            }
            set
            {
                Etype = (OrderEType)value;
            }
        }

        /// <summary> 實際下單市價/限價/追價 </summary>
        public OrderEType Etype { get; set; }

        /// <summary> [IOrder 實作] 有效方式 </summary>
        public TimeInForce Tif { get; set; }

        /// <summary> [IOrder 實作] 原始下單掛牌價 </summary>
        public double OrigOrderPrice { get; set; }

        /// <summary> [IOrder 實作] 原始下單觸發價 </summary>
        public double OrigOrderTriggerPrice { get; set; }

        /// <summary>  委託價格 </summary>
        public double Price { get; set; }

        /// <summary>  委託觸發價格 </summary>
        public double TriggerPrice { get; set; }

        /// <summary> 原始委託數量 </summary>
        public int OrigOrderQty { get; set; }

        /// <summary> 委託口數 </summary>
        public int Quantity { get; set; }

        /// <summary> 成交數量 </summary>
        public int DealedQty { get; set; }

        /// <summary> 取消數量(包含刪單數量或ASTP淘汰的數量) </summary>
        public int CanceledQty { get; set; }

        /// <summary> [IOrder 實作] 實際顯示用的 已成交口數(各子單成交數量合計) </summary>
        public double OrigFilledQty
        {
            get
            {
                double total = 0;
                foreach (Order order in Orders)
                {
                    total += order.FilledQuantity;
                }
                return total;
            }
            set
            {
                MasterOrderDealedQtyForAPP = value;
            }
        }

        /// <summary> APP BACK-UP 除非Order被Retrieve，否則內部不可以修改 </summary>
        public double MasterOrderDealedQtyForAPP { get; set; }

        /// <summary> [IOrder 實作] 實際顯示用的 已成交金額合計(小數) </summary>
        public double OrigTotalAmount
        {
            get
            {
                double total = 0;
                foreach (Order order in Orders)
                {
                    total += order.FilledAmount;//訂單已成交金額
                }
                return total;
            }
        }
        #endregion

        /// <summary> 該委託母單設定檔（一個交易群組） </summary>
        public OrderGroup OrderGroup => Setting.Base.OrderGroup(OrderGroupName);
        /// <summary> 第一次送單時間(寫入檔案使用)，初值null(母單未被產生時狀況) </summary>
        public DateTime? FirstSendTime;
        /// <summary> 是否需要洗價 </summary>
        public bool DoWash { get; set; }
        /// <summary> 是否需要讓價 </summary>
        public bool DoAllowance { get; set; }
        /// <summary> 是否為自動出單 </summary>
        public bool IsAutoOrder { get; set; }
        /// <summary> 最後更新時間 </summary>
        public DateTime LastUpdateTime { get; set; }
        /// <summary> 母單產生時間 </summary>
        public DateTime OrderGenerateTime { get; set; }

        /// <summary> 自動簡化市價設定 </summary>
        public EAutoMarketOrderMode AutoMarketOrderMode => OrderGroup.AutoMarketOrderMode;

        /// <summary> 本母單產生時記錄的設定 </summary>
        public OrderSetting OrderSetting;
        /// <summary> 本母單指定使用的設定檔實體 </summary>
        public SettingList.Setting Setting;

        /// <summary> 下單帳號與其使用群組 </summary>
        public OrderAccountInfo[] AccountInfos;

        /// <summary> 實際下單商品資料，單一商品下單時併入本身就ok，組合商品則要加入所有子商品行情資料 </summary>
        public OrderSymbolInfo[] OrderSymbolInfos;

        /// <summary> 交易配置值 </summary>
        public SettingType SettingType;

        #region 全資料重整時使用的基底
        /// <summary> 本母單產生的各子單紀錄 </summary>
        public List<Core.BaseBroker.Order> Orders { get; set; } = new List<Order>();

        /// <summary> 單一商品的價格倍數 </summary>
        public double MultiplePrice { get; set; } = 1;
        #endregion

        /// <summary> 連結的策略名稱 </summary>
        public string LinkedStrategyName { get; set; } = $"{'\0'}";
        /// <summary> 有關連的策略商品名 </summary>
        public string LinkedStrategySymbol => MC_SymbolName + "_" + LinkedStrategyName;
        /// <summary> 是否為策略單 </summary>
        public bool HasStrategySymbol => LinkedStrategyName != $"{'\0'}";
        /// <summary> 是否為策略下架單 </summary>
        public bool IsStrategyOffShelves { get; set; } = false;
        /// <summary> 是否為策略下架單並設置了清除點價方式 </summary>
        public bool IsStrategyOffAndStopLimitWashed { get; internal set; } = false;


        /// <summary> 是否為倉控修正品項單 </summary>
        public bool IsPositionFixMasterOrder { get; set; }

        /// <summary> 是否是預先委託刪除單 </summary>
        public bool IsPreCancelOrder { get; set; }
        /// <summary> 是否是預先委託修改單 </summary>
        public bool IsPreModifyOrder { get; set; }
        /// <summary> 是否為紀錄還原單 </summary>
        public bool IsRecoverOrder { get; set; }


        /// <summary> 母單是否已結束 </summary>
        public bool Finished
        {
            get
            {
                switch (State)
                {
                    case MasterOrderState.MasterRejected: return true;
                    case MasterOrderState.MasterCanceled: return true;
                    case MasterOrderState.MasterFilled: return true;
                    default: return false;
                }
            }
        }

        /// <summary> 有效方式 </summary>
        public int TimeInForce
        {
            get
            {
                return (int)Tif;
            }
            set
            {
                Tif = (TimeInForce)value;
            }
        }

        /// <summary> 原始委託數量 </summary>
        public double OrigQty
        {
            get
            {
                return OrigOrderQty;
            }
            set
            {
                OrigOrderQty = (int)value;
            }
        }

        /// <summary> APP ORDIGIN 取消數量(包含刪單數量或ASTP淘汰的數量) </summary>
        public double OrigCanceledQty
        {
            get
            {
                return CanceledQty;
            }
            set
            {
                CanceledQty = (int)value;
            }
        }

        #region LOG單相容使用 參考：{dll}Core.BusinessLogic.Order/MasterOrder.cs
        /// <summary> [log 單內記錄相容用] 試著發現寫入地方的流程 </summary>
        public string Log { get; protected set; }
        /// <summary> 紀錄一個日誌項目 </summary>
        /// <param name="txt">日誌文字內容</param>
        public void RecordLog(string txt)
        {
            Log += string.Format("{0:yyyy/MM/dd HH:mm:ss:ffffff} {1}\n", DateTime.Now, txt);
        }
        #endregion


        #region 全資料重整後相容部份 參考：{dll}Core.BusinessLogic.Order/MasterOrder.cs


        #region 實用函式與靜態函數
        /// <summary> 是否為合併委託單（對應 OrderSpliter.SplitOrder函式，為最原始的一筆送券商 SendOrder 函式的紀錄集合） </summary>
        public bool IsMergeOrder => Orders.Count > 1;
        /// <summary> 是否為群組商品單 </summary>
        public bool IsGroupSymbol { get; set; }
        /// <summary> 是否為帳號群組下單 </summary>
        public bool IsAccountGroup { get; set; }
        /// <summary> 是否為被SPLITE過的 </summary>
        public bool IsSplitedOrder => !IsAccountGroup && !IsGroupSymbol && IsMergeOrder;
        /// <summary> 是否為預約委託單 </summary>
        public bool IsPreOrder => OrderSetting.PreDeal;

        /// <summary> 產生APP連線端使用的短識別碼 </summary>
        private static string GenerateShortGuid()
        {
            return (BitConverter.ToInt64(Guid.NewGuid().ToByteArray(), 0) % int.MaxValue).ToString();
        }

        /// <summary> 依各帳號與各商品產生送券商的子委託單 </summary>
        /// <param name="errMsg">失敗時的錯誤訊息</param>
        /// <returns>是否成功產生</returns>
        public bool GenerateOrders(out string errMsg)
        {
            List<Order> orders = new List<Order>();
            errMsg = string.Empty;
            try
            {
                foreach (OrderAccountInfo accountInfo in AccountInfos)
                {
                    foreach (OrderSymbolInfo symbolInfo in OrderSymbolInfos)
                    {
                        if (!TryTransSymbolName(Setting.Base, symbolInfo.SymbolMod, Price, out string symbolName))
                        {
                            errMsg = "下單失敗-無法轉換商品商品名稱: 商品模組=" + OrderSetting.SymbolMod.Original;
                            WarningLog?.Invoke(errMsg);
                            return false;
                        }
                        InfoLog?.Invoke("建立委託單(PELRATOR) 處理商品名稱: " + symbolInfo.SymbolName + "=>" + symbolName);
                        symbolInfo.SymbolName = symbolName;
                        Symbol symbol = new Symbol(symbolInfo.SymbolName, null, symbolInfo.Market, default(CommodityCategory));

                        double basePrice = Price;
                        double orderPrice = basePrice;
                        double allowancePrice = orderPrice;
                        double triggerPrice = TriggerPrice;
                        double multiple = MultiplePrice * symbolInfo.MultiplePrice;
                        if (DoAllowance)
                        {
                            orderPrice = Setting.ConcessionCalculator.GetConcessionPrice(symbol.SymbolID, basePrice, OrderSetting.AllowancePoint, Action != BuySell.Sell);
                            allowancePrice = orderPrice;
                            InfoLog?.Invoke(string.Format("建立委託單(PELRATOR) 處理讓價點數: 商品={0}, 讓價前價格={1}, 讓價後價格={2}", symbolInfo.SymbolName, basePrice, orderPrice));
                        }
                        if (multiple != 1)
                        {
                            orderPrice *= multiple;
                            triggerPrice *= multiple;
                            InfoLog?.Invoke(string.Format("建立委託單(PELRATOR) 委託價格倍數: 商品={0}, 價格倍數={1}(組合商品倍數:{2}*委託商品倍數:{3}), 價格調整={4}=>{5} ,觸發價={6}=>{7}",
                                symbolInfo.SymbolName, multiple, symbolInfo.MultiplePrice, MultiplePrice, allowancePrice, orderPrice, TriggerPrice, triggerPrice));
                        }

                        int sendQty = (int)(Quantity * accountInfo.MultipleQty * symbolInfo.Qty);
                        InfoLog?.Invoke(string.Format("建立委託單(PELRATOR) 組合下單數量: 商品={0}, 商品數量倍數={1}, 委託數量={2}, 帳號={3}, 帳號數量倍數={4}",
                            symbolInfo.SymbolName, symbolInfo.Qty, Quantity, accountInfo.Key, accountInfo.MultipleQty));
                        int autoSplitCount = OrderSetting.AutoSpliteOrder;
                        if (sendQty <= 0)
                        {
                            errMsg = "下單失敗，原因:實際送單數量為0";
                            WarningLog?.Invoke(errMsg);
                            return false;
                        }
                        if (accountInfo.Broker is null)
                        {
                            errMsg = "下單失敗--帳號[" + accountInfo.Key + "] 無法取得連線(請檢查期貨/證券帳號設定是否正確)";
                            WarningLog?.Invoke(errMsg);
                            return false;
                        }

                        AdvancedOrderParam orderParam = new AdvancedOrderParam
                        {
                            Broker = accountInfo.Broker,
                            AccRec = AccRec.FetchAccRec(accountInfo.Key),
                            Symbol = symbol,
                            Ptype = Ptype,
                            Price = orderPrice,
                            Quantity = symbolInfo.BS == BuySell.Sell ? -sendQty : sendQty,
                            Etype = Etype,
                            Tif = Tif,
                            Log = Log,
                            OrderGroupName = OrderGroupName,
                            TradeID = TradeID,
                            OrderID = OrderID,
                            O_TriggerPrice = triggerPrice,
                            MultipleQty = accountInfo.MultipleQty * symbolInfo.Qty,
                            MultiplePrice = multiple,
                            OrigPrice = OrigOrderPrice,
                            PreDeal = OrderSetting.PreDeal,
                            OrigQty = OrigOrderQty,
                        };
                        if (autoSplitCount == 0)
                        {
                            orders.AddRange(OrderSpliter.SplitOrder(accountInfo.Broker, orderParam, int.MaxValue));
                        }
                        else
                        {
                            orders.AddRange(OrderSpliter.SplitOrder(accountInfo.Broker, orderParam, autoSplitCount));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                errMsg = "下單失敗，原因:" + ex.Message;
                WarningLog?.Invoke(errMsg);
                return false;
            }
            Orders = orders;
            return true;
        }

        /// <summary> 計算各帳號各商品實際送出的委託數量合計 </summary>
        /// <returns>委託數量合計</returns>
        public int GetTrueOrderCount()
        {
            int total = 0;
            foreach (OrderAccountInfo accountInfo in AccountInfos)
            {
                foreach (OrderSymbolInfo symbolInfo in OrderSymbolInfos)
                {
                    total += (int)(Quantity * accountInfo.MultipleQty * symbolInfo.Qty);
                }
            }
            return total;
        }

        /// <summary> 轉換商品名稱 </summary>
        /// <param name="setting">設定檔</param>
        /// <param name="symbolMod">商品模組轉換資料結構</param>
        /// <param name="price">用來取得履約價模組的價格的原始容器，只有需要時取得</param>
        /// <param name="symbolName">轉換後的商品名稱回傳</param>
        /// <returns></returns>
        private bool TryTransSymbolName(BaseSetting setting, SymbolMod symbolMod, double price, out string symbolName)
        {
            symbolName = "";
            string symbol = symbolMod.Original;
            if (symbol.StartsWith("TXOW."))//轉換週選擇權代號
            {
                DateTime nowTime = DateTime.Now;
                if ((nowTime.Hour * 100) + nowTime.Minute < 1440)
                {
                    symbol = TransToExpiringWeekOptionSymbol(symbol);
                }
                else
                {                    
                    symbol = TransToNowWeekOptionSymbol(symbol);
                }
            }
            if (symbol.StartsWith("TXON."))//轉換週選擇權代號
            {
                symbol = TransToNowWeekOptionSymbol(symbol);
            }
            foreach (var item in symbolMod.Modes)
            {
                switch (item.Key)
                {
                    case SymbolSettingType.SwitchMonth://轉換月份代號
                        if(!setting.TryGetSwitchMonthModeYM(item.Value, out string yyMonth))
                        {
                            WarningLog?.Invoke("商品名稱轉換-無法轉換商品月份: 商品模組=" + symbolMod.Original);
                            return false;
                        }
                        string ctrlsSwitchMonthSb = string.Format("{0}{1}{2}", SymbolMod.CHARACTER_SWITCH_MONTH, item.Value, SymbolMod.CHARACTER_SWITCH_MONTH);
                        symbol = symbol.Replace(ctrlsSwitchMonthSb, yyMonth);
                        symbolName = symbol;
                        break;
                    case SymbolSettingType.StrikePrice://轉換履約價代號 passMode可能為：ITM/ITM+1/ITM-1
                        string passMode = item.Value;
                        int moveSeatCount = 0;
                        string[] spt = passMode.Split(new char[] { '+', '-' });
                        if(spt.Count() == 2)
                        {
                            int.TryParse(spt[1], out moveSeatCount);//取出單純數字
                            if(passMode.Contains("-"))
                            {
                                moveSeatCount = -moveSeatCount;
                            }
                            passMode = spt[0];//重設passMode的字串為穿價模式的純名稱
                        }
                        if (!setting.StrikePriceModelGroup.TryGetValue(passMode, out StrikePriceMode mode) || !mode.Find(ref price, moveSeatCount))
                        {
                            WarningLog?.Invoke("商品名稱轉換-無法轉換履約價模組: 商品模組=" + symbolMod.Original);
                            return false;
                        }
                        string ctrlsStrikePriceSb = string.Format("{0}{1}{2}", SymbolMod.CHARACTER_STRIKE_PRICE, item.Value, SymbolMod.CHARACTER_STRIKE_PRICE);
                        symbol = symbol.Replace(ctrlsStrikePriceSb, mode.ToTwNormal(price));
                        symbolName = symbol;
                        break;
                    default:
                        WarningLog?.Invoke($"商品名稱轉換-組合商品或未知的商品模組: {item.Key}:{item.Value}");
                        return false;
                }
            }
            symbolName = symbol;
            return true;
        }

        /// <summary> 轉換為即將到期的週選代號(週三當日仍視為本週) </summary>
        /// <param name="symbol"></param>
        /// <returns></returns>
        private string TransToExpiringWeekOptionSymbol(string symbol)
        {
            //推算是當月的第幾周選擇權
            var now = DateTime.Now;
            var dtTemp = new DateTime(now.Year, now.Month, 1, 0, 0, 0);
            var lastDay = dtTemp.AddMonths(1).AddDays(-1);
            int weeks = 1;
            var isWednesday = false;
            while (true)
            {
                if (isWednesday)
                {
                    weeks++;
                    isWednesday = false;

                    if (weeks >= 5)
                    {
                        //多出來的天數不足夠再撐一個禮拜，就直接歸零
                        if ((lastDay - dtTemp).TotalDays < 6)
                        {
                            weeks = 1;
                        }
                    }
                }

                if (dtTemp.DayOfWeek == DayOfWeek.Wednesday)
                {
                    isWednesday = true;
                }

                if (dtTemp.Day == now.Day)
                {
                    break;
                }
                else
                {
                    dtTemp = dtTemp.AddDays(1);
                }
            }
            if (weeks == 3)
            {
                symbol = "TXO." + symbol.Substring(5);
            }
            else
            {
                symbol = string.Format("TX{0}.{1}", weeks, symbol.Substring(5));
            }
            return symbol;
        }

        /// <summary> 轉換為當週的週選代號(週三當日視為下週) </summary>
        /// <param name="symbol"></param>
        /// <returns></returns>
        private string TransToNowWeekOptionSymbol(string symbol)
        {
            //推算是當月的第幾周選擇權
            var now = DateTime.Now;
            var dtTemp = new DateTime(now.Year, now.Month, 1, 0, 0, 0);
            var lastDay = dtTemp.AddMonths(1).AddDays(-1);
            int weeks = 1;
            while (true)
            {
                if (dtTemp.DayOfWeek == DayOfWeek.Wednesday)
                {
                    weeks++;

                    if (weeks >= 5)
                    {
                        //多出來的天數不足夠再撐一個禮拜，就直接歸零
                        if ((lastDay - dtTemp).TotalDays < 7)
                        {
                            weeks = 1;
                        }
                    }
                }

                if (dtTemp.Day == now.Day)
                {
                    break;
                }
                else
                {
                    dtTemp = dtTemp.AddDays(1);
                }
            }
            if (weeks == 3)
            {
                symbol = "TXO." + symbol.Substring(5);
            }
            else
            {
                symbol = string.Format("TX{0}.{1}", weeks, symbol.Substring(5));
            }
            return symbol;
        }
        #endregion

        /// <summary> 依據單一委託單回報結果取得母單更新後的狀態 </summary>
        /// <param name="flag">委託單回報碼</param>
        /// <returns>母單狀態</returns>
        public MasterOrderState GetUpdateStateByOrderReply(OrderReplyFlag flag)
        {
            if (State == MasterOrderState.狀態預查中)
            {
                return MasterOrderState.狀態預查中;
            }
            if (State == MasterOrderState.CsSending)
            {
                // The broker reports NewOrder before its OrderOk: the order stays CsSending until
                // the OrderOk (New_Sent below); one the broker never sent is rejected.
                if (flag == OrderReplyFlag.NewOrder)
                {
                    return MasterOrderState.CsSending;
                }
                if (flag == OrderReplyFlag.SendFail)
                {
                    return MasterOrderState.MasterRejected;
                }
            }
            if (State == MasterOrderState.Trans)
            {
                if (flag == OrderReplyFlag.OrderOk)
                {
                    return MasterOrderState.Trans;
                }
            }
            if (State == MasterOrderState.Cancel_Requested)
            {
                if (flag == OrderReplyFlag.OrderOk)
                {
                    return MasterOrderState.Cancel_Requested;
                }
            }
            if (State == MasterOrderState.改單中)
            {
                if (flag == OrderReplyFlag.OrderOk)
                {
                    return MasterOrderState.改單中;
                }
            }

            if (!IsMergeOrder)
            {
                if (flag == OrderReplyFlag.OrderReject || flag == OrderReplyFlag.CancelOrderOk)
                {
                    if (DealedQty == 0)
                    {
                        return MasterOrderState.MasterCanceled;
                    }
                }
            }
            if (State == MasterOrderState.改單中)
            {
                if (Quantity - DealedQty - CanceledQty > 0 && CanceledQty > 0)
                {
                    return MasterOrderState.改單中;
                }
                if (Quantity - DealedQty <= 0 && CanceledQty <= 0)
                {
                    return State = MasterOrderState.MasterFilled;
                }
                if (AutoMarketOrderMode == EAutoMarketOrderMode.Enable_Execute_And_Modify && !IsGroupSymbol && !IsAccountGroup)
                {
                    return MasterOrderState.MasterReplaced;
                }
                if (DealedQty > 0)
                {
                    return MasterOrderState.MasterFilled;
                }
                return MasterOrderState.MasterRejected;
            }
            switch (flag)
            {
                case OrderReplyFlag.OrderReject:
                case OrderReplyFlag.OrderPartiallyFilled:
                case OrderReplyFlag.CancelOrderOk:
                case OrderReplyFlag.OrderFullyFilled:
                    {
                        if (Quantity - DealedQty - CanceledQty <= 0)
                        {
                            if (CanceledQty >= Quantity)
                            {
                                return MasterOrderState.MasterRejected;
                            }
                            else
                            {
                                return MasterOrderState.MasterFilled;
                            }
                        }
                    }
                    break;
            }
            if (IsAccountGroup || IsGroupSymbol)
            {
                if (DealedQty > 0)
                {
                    InfoLog?.Invoke("成交處理(MasterOrder): 組合商品或帳號群組單-設置完全成交");
                    return MasterOrderState.MasterFilled;//組合商品或帳號群組只要成交一部分就代表完成
                }
            }
            if (DealedQty == 0)
            {
                return MasterOrderState.New_Sent;
            }
            return MasterOrderState.PartFilled;
        }

        /// <summary> 依據單一成交記錄取得母單更新後的狀態 </summary>
        /// <param name="flag">成交回報碼</param>
        /// <returns>母單狀態</returns>
        public MasterOrderState GetUpdateStateByDealReply(DealReplyFlag flag)
        {
            if (State == MasterOrderState.狀態預查中)
            {
                return MasterOrderState.狀態預查中;
            }
            if (State == MasterOrderState.改單中)
            {
                if (Quantity - DealedQty - CanceledQty > 0 && CanceledQty > 0)
                {
                    return MasterOrderState.改單中;
                }
                if (Quantity - DealedQty <= 0 && CanceledQty <= 0)
                {
                    return State = MasterOrderState.MasterFilled;
                }
                if (AutoMarketOrderMode == EAutoMarketOrderMode.Enable_Execute_And_Modify && !IsGroupSymbol && !IsAccountGroup)
                {
                    return MasterOrderState.MasterReplaced;
                }
                if (DealedQty > 0)
                {
                    return MasterOrderState.MasterFilled;
                }
                return MasterOrderState.MasterRejected;
            }
            if (Quantity - DealedQty - CanceledQty <= 0)
            {
                if (CanceledQty >= Quantity)
                {
                    return State = MasterOrderState.MasterRejected;
                }
                else
                {
                    return State = MasterOrderState.MasterFilled;
                }
            }
            if (IsAccountGroup || IsGroupSymbol)
            {
                if (DealedQty > 0)
                {
                    InfoLog?.Invoke("成交處理(MasterOrder): 組合商品或帳號群組單-設置完全成交");
                    return MasterOrderState.MasterFilled;//組合商品或帳號群組只要成交一部分就代表完成
                }
            }
            if (DealedQty == 0)
            {
                return MasterOrderState.New_Sent;
            }
            return MasterOrderState.PartFilled;
        }
        #endregion

        #region [IMCPersistence實作] 資料類別
        /// <summary> 將本實體轉換為可序列化的資料類別  </summary>
        /// <returns>資料結構</returns>
        public MasterOrder_DataObject MakeDataObject()
        {
            if (!IsRecoverOrder && !IsStrategyOffShelves)
            {
                MasterOrderDealedQtyForAPP = OrigFilledQty;
            }
            return new MasterOrder_DataObject(this) { OrigFilledQty = MasterOrderDealedQtyForAPP };
        }

        /// <summary> 自資料物件產生一個執行實體 </summary>
        /// <param name="source"></param>
        /// <returns></returns>
        public static MasterOrder GenerateByDataObject(MasterOrder_DataObject source)
        {
            MasterOrder newMasterOrder = new MasterOrder();
            if (source == null)
            {
                return null;
            }
            foreach (PropertyInfo prop in typeof(IMCOrder).GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                object val = prop.GetValue(source);
                prop.SetValue(newMasterOrder, val);
            }
            newMasterOrder.IsRecoverOrder = true;
            return newMasterOrder;
        }
        #endregion


        #region 覆寫後的ToString函式
        /// <summary> 回傳資料描述字串 </summary>
        /// <returns>描述字串</returns>
        public override string ToString()
        {
            string accountInfoString = "";
            string symbolInfoString = "";
            string splitChar = "";
            foreach (OrderAccountInfo accInfo in AccountInfos)
            {
                accountInfoString += splitChar + accInfo.Key;
                splitChar = "|";
            }
            splitChar = "";
            foreach (OrderSymbolInfo symbolInfo in OrderSymbolInfos)
            {
                symbolInfoString += string.Format("{0}{1}({2}, {3}, {4})", splitChar,
                    symbolInfo.SymbolName, symbolInfo.BS, symbolInfo.MultiplePrice, symbolInfo.Qty);
                splitChar = "|";
            }
            return string.Format("OrderGroupName={0}, TradeID={1}, OrderID={2}, Account={3}, AcctInfos={4}, Exch={5}, " +
                "MC_Symbol={6}, SymbolInfos={7}", OrderGroupName, TradeID, this.OrderID, Account, accountInfoString,
                Exchange, MC_SymbolName, symbolInfoString);
        }

        #region [App連線回報/RtQueuingOrders-掛單用]

        /// <summary> 取得播報字串 (客戶連線端支援用)
        /// <para>接券商回報狀態後用以回報給客戶連線端的字串狀態顯示</para>
        /// </summary>
        public string GetAppDataString_Notify()
        {
            string linkStrategySymbol = string.Empty;
            if (HasStrategySymbol)
            {
                linkStrategySymbol = "(" + LinkedStrategySymbol + ")";
            }
            if (OriginalPtype == OrderPType.Market)
            {
                return string.Format("{0}{1} {2} Vol.{3} {4} {5}", MC_SymbolName, linkStrategySymbol, Action, OrigOrderQty, OriginalPtype, State.GetEnumDescription());
            }
            else
            {
                string str = string.Empty;
                switch (OriginalPtype)
                {
                    case OrderPType.Stop: //單一觸發價
                        str = string.Format("{0}", OrigOrderTriggerPrice);
                        break;
                    case OrderPType.StopLimit: //雙觸發價
                        str = string.Format("{0}/{1}", OrigOrderTriggerPrice, OrigOrderPrice);
                        break;
                    default:
                        str = string.Format("{0}", OrigOrderPrice);
                        break;
                }
                return string.Format("{0}{1} {2} Vol.{3} @ {4} {5} {6}", MC_SymbolName, linkStrategySymbol, Action, OrigOrderQty, str, OriginalPtype, State.GetEnumDescription());
            }
        }
        #endregion


        #endregion
    }
}
