using System;
using System.Drawing;
using System.Runtime.InteropServices;
using ATPluginInterface;
using Core.BaseBroker;
using Core.MCOrderInterface;
using libZENTEDEXQuoteApi;
using RegistryKeyRepository;
using Engine = Core.PELRATOR.PELRATOR;

namespace Core.BaseImplMCTP
{
    /// <summary>
    /// 主程式載入的下單外掛的基底: 登錄券商, 建立 PELRATOR (其設定的系統匣選單隨之出現) 與行情 API;
    /// 主程式的呼叫各交給 PELRATOR 的一個方法, PELRATOR 的回報交給主程式的 callback.
    /// PELRATOR 建立於建構的執行緒 (主程式的 UI 執行緒), 其訊息迴圈執行 PELRATOR 排入的工作.
    /// </summary>
    [ComVisible(true)]
    public abstract class BaseImplMCTP : IMTPA_BrokerPlugin, IDisposable
    {
        /// <summary> libEVTEVIOApi.EVTEVIOApi 宣告的 allow key, PELRATOR 交給洗價機 </summary>
        private const string _WASH_API_ALLOW_KEY = "<ALLOW_KEY>";
        /// <summary> libZENTEDEXQuoteApi.ZENTEDEXQuoteApi 宣告的 allow key </summary>
        private const string _QUOTE_API_ALLOW_KEY = "827A47D3-F6E8-4D77-A60A-08B022723A6A";

        /// <summary>
        /// 主程式行情的 pipe 名稱, 放在程式設定機碼的此值
        /// </summary>
        public const string DATAFEED_PIPE_VALUE_NAME = "DataFeedPipe";
        private const string _DEFAULT_DATAFEED_PIPE = "ZENTEDEXQuote";
        /// <summary> 行情 pipe 每次連線等待的毫秒數 (逾時重試) </summary>
        private const int _DATAFEED_CONNECT_TIMEOUT = 3000;

        private readonly ETradeModule[] _modules;
        private readonly Engine _engine;
        private readonly ZENTEDEXQuoteApi _quoteApi;
        private IMTPA_BrokerCallback _callback;

        /// <param name="flag">主程式的子類傳入的旗標 (原程式未見其用途, 保留)</param>
        protected BaseImplMCTP(MCKind kind, string regKey, string defaultLogPath, Icon logo, string caption, bool flag, params ETradeModule[] modules)
        {
            Caption = caption;
            _modules = modules;
            GlobalData.GlobalData.GetInstance().Logo = logo;
            RegisterBroker(BrokerManager.Manager);

            _engine = new Engine(kind, modules, regKey, _WASH_API_ALLOW_KEY, _DefaultArkID, defaultLogPath);
            _engine.OnBrokerState += Engine_OnBrokerState;
            _engine.OnAccountList += (broker, accounts, msg) => _callback?.OnAccounts(accounts);
            _engine.OnOrderReply += (state, orderId, orderNo, price, triggerPrice, msg) => _callback?.OnOrderStatus(orderId, ToHostStatus(state), price, triggerPrice, msg);
            _engine.OnDealReply += Engine_OnDealReply;
            _engine.OnQueryInventoryReply += Engine_OnQueryInventoryReply;
            _engine.OnModifyOrderFailed += (orderId, price, triggerPrice, quantity) => _callback?.OnOrderStatus(orderId, MTPA_OrdrsStatus.eMTPA_OS_Submitted, price, triggerPrice, "改單失敗");
            _engine.OnNeedMCTPCloseConnection += Disconnect;
            _engine.OnRequestMCTPVersionString += () => GetType().Assembly.GetName().Version.ToString();

            _quoteApi = new ZENTEDEXQuoteApi(_QUOTE_API_ALLOW_KEY);
            _quoteApi.OnReceive += _engine.QuoteApi_OnReceive;
            _quoteApi.OnDataFeedSourceState += _engine.SetDataFeedConnectState;
            _quoteApi.OnConnectState += (state, msg) => _engine.QuoteInfoLog("行情連線狀態: " + state + ", " + msg);
            _quoteApi.OnLog += _engine.QuoteInfoLog;
            _quoteApi.OnErrorLog += _engine.QuoteErrorLog;
            _engine.OnWashSubscribeQuotation += (exch, symbol) => _quoteApi.FunSubscribeCommodity(exch, symbol, true, true);
            _engine.OnWashUnsubscribeQuotation += (exch, symbol) => _quoteApi.FunSubscribeCommodity(exch, symbol, false, true);
            _quoteApi.FunInitalQuot(0, RegistryHelper.GetValue(regKey, DATAFEED_PIPE_VALUE_NAME, _DEFAULT_DATAFEED_PIPE));
            _quoteApi.Connect(_DATAFEED_CONNECT_TIMEOUT);
        }

        public string Caption { get; private set; }

        /// <summary> 下單機 ID (PELRATOR 啟動時驗證的預設 ID) </summary>
        protected abstract string _DefaultArkID { get; }

        public abstract string PropertyWindowCLSID { get; }

        /// <summary> 登錄此外掛的券商 (PELRATOR 建立之前) </summary>
        protected abstract void RegisterBroker(BrokerManager manager);

        public void Connect(IMTPA_BrokerCallback callback)
        {
            _callback = callback;
            _engine.SendAppNotify_ExecuteMCConnect();
            _engine.Start();
        }

        public void Disconnect()
        {
            _engine.SendAppNotify_ExecuteMCDisconnect();
            _engine.Close();
        }

        /// <summary>
        /// 交易模式為此外掛第一個交易模組的第一個模式 (委託參數設定)
        /// </summary>
        public int PlaceOrder(string account, string exchange, string symbol, MTPA_SOrder3 order)
        {
            int orderId = _engine.GetMCOrderID();
            string[] modes = _engine.GetSettingModeNames(_modules[0]);
            _engine.PlaceOrder(orderId, account, exchange, symbol, (modes != null && modes.Length > 0) ? modes[0] : null
                , (OrderPType)order.Category, ToTimeInForce(order.TIFType), (BuySell)(order.Action & MTPA_OrdrActn.eMTPA_OA_Mask)
                , (OrderEType)order.Type, order.LimitPrice, order.StopPrice, order.Quantity);
            return orderId;
        }

        public int ModifyOrder(MTPA_SOrder3 order, MTPA_ModifiableOrderFields fields)
        {
            return _engine.ModifyOrder(order.ReplacedOrderID, order.LimitPrice, order.StopPrice, order.Quantity);
        }

        public void CancelOrder(int orderID)
        {
            _engine.CancelOrder(orderID);
        }

        public void RequestUpdate(MTPA_UpdatableItems items)
        {
            if (items.HasFlag(MTPA_UpdatableItems.eMTPA_UI_Positions))
            {
                _engine.QueryInventory();
            }
            if (items.HasFlag(MTPA_UpdatableItems.eMTPA_UI_Accounts))
            {
                _callback?.OnAccounts(_engine.GetAccountList());
            }
            if (items.HasFlag(MTPA_UpdatableItems.eMTPA_UI_Orders))
            {
                foreach (MasterOrder_DataObject order in _engine.GetNowAllMasterOrderDatasForDisplay())
                {
                    _callback?.OnOrderStatus(order.OrderID, ToHostStatus(order.State), order.OrigOrderPrice, order.OrigOrderTriggerPrice, "");
                }
            }
        }

        public void Dispose()
        {
            _quoteApi.Disconnect();
            _engine.Dispose();
        }

        private void Engine_OnBrokerState(StateFlag flag, string message)
        {
            if (flag == StateFlag.Connected)
            {
                _engine.SendAppNotify_MCConnect();
            }
            else if (flag == StateFlag.UnrecoverableError)
            {
                _engine.SendAppNotify_MCDisconnect();
            }
            _callback?.OnConnectionState(flag == StateFlag.Connected, message);
        }

        /// <summary> 成交, 以及成交後的母單狀態 (全部成交只由成交回報帶出) </summary>
        private void Engine_OnDealReply(Core.PELRATOR.MasterOrder masterOrder, string orderNo, DealReplyData deal, string message)
        {
            _callback?.OnOrderFilled(masterOrder.OrderID, deal.ThisAvgPrice, deal.ThisQty);
            _callback?.OnOrderStatus(masterOrder.OrderID, ToHostStatus(masterOrder.State), masterOrder.Price, masterOrder.TriggerPrice, message);
        }

        private void Engine_OnQueryInventoryReply(RpInventory[] inventories, Core.PELRATOR.BrokerWrapper broker)
        {
            foreach (RpInventory inventory in inventories)
            {
                _callback?.OnPosition(inventory.Account?.AccKey, inventory.Symbol?.M_Code
                    , inventory.BuySell == BuySell.Sell ? -inventory.Quantity : inventory.Quantity);
            }
        }

        private static TimeInForce ToTimeInForce(MTPA_OrdrTimeInForce tif)
        {
            return (tif == MTPA_OrdrTimeInForce.eMTPA_TIF_IOC || tif == MTPA_OrdrTimeInForce.eMTPA_TIF_FOK) ? TimeInForce.IOC : TimeInForce.Rod;
        }

        /// <summary>
        /// 母單狀態對應主程式的委託狀態: 未送出為已輸入, 掛出 (含洗價等待觸價) 為已送單, 券商確認為交易所已接受
        /// </summary>
        private static MTPA_OrdrsStatus ToHostStatus(MasterOrderState state)
        {
            switch (state)
            {
                case MasterOrderState.Sending:
                case MasterOrderState.CsSending:
                case MasterOrderState.狀態預查中:
                    return MTPA_OrdrsStatus.eMTPA_OS_PreSubmitted;
                case MasterOrderState.MasterNew:
                    return MTPA_OrdrsStatus.eMTPA_OS_Sent;
                case MasterOrderState.PartFilled:
                    return MTPA_OrdrsStatus.eMTPA_OS_PartiallyFilled;
                case MasterOrderState.MasterFilled:
                case MasterOrderState.OrderCreateFilled:
                    return MTPA_OrdrsStatus.eMTPA_OS_Filled;
                case MasterOrderState.MasterCanceled:
                    return MTPA_OrdrsStatus.eMTPA_OS_Cancelled;
                case MasterOrderState.MasterRejected:
                case MasterOrderState.SendFail:
                    return MTPA_OrdrsStatus.eMTPA_OS_Rejected;
                case MasterOrderState.Cancel_Requested:
                    return MTPA_OrdrsStatus.eMTPA_OS_PreCancelled;
                case MasterOrderState.改單中:
                case MasterOrderState.Trans:
                    return MTPA_OrdrsStatus.eMTPA_OS_PreModified;
                default:
                    return MTPA_OrdrsStatus.eMTPA_OS_Submitted;
            }
        }
    }
}
