/*
 * Builds the object that ties brokers, order verification, the price-washing engine, logging,
 * strategy management and app publishing together. The constructor runs its setup in a fixed order
 * and records the name of the current stage in a string, so a failure is rethrown with that stage
 * prefixed. Settings are loaded before the logger because the log folder and retention come from
 * the first setting. Order and deal replies are raised through events; app notification and a
 * resend check for cancels or modifies requested before acceptance both subscribe to them. A
 * self-re-arming timer runs shortly after each midnight to log version strings and delete old log
 * files.
 */
using KwayCollections;
using Core.BaseBroker;
using KwayMockExchange;
using Core.PELRATOR.SettingList;
using Core.MCOrderInterface;
using Core.Strategy;
using Core.UI;
using Logger;
using Core.Setting;
using libEVTEVIOApi;
using libOrderVerifyApi;
using EnBrokerage = libOrderVerifyApi.EnBrokerage;
using PopupNotification;
using RegistryKeyRepository;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Timers;
using System.Windows;
using System.Windows.Forms;
using Core.GlobalData;
using Core.BelveLia;
using Microsoft.Win32;
using Core.BelveLia.APPJson;using Core.BelveLia.Enums;using Core.PELRATOR.WebApiForm;
namespace Core.PELRATOR
{
    using System.IO;
    using MasterOrderDataFileItem = Tuple<string, Core.MCOrderInterface.MasterOrder_DataObject>;
    using PublishAppDataJobItem = Tuple<string, string>;
    using WashStateData = Tuple<string, double>;
    /// <summary>
    /// CSTC物件類別，觸價引擎、報表、AP之間的橋樑，也是CSTC功能的集合體和方法
    /// </summary>
    public partial class PELRATOR : IDisposable
    {
        #region private

        private bool disposedValue = false;        // 偵測多餘的呼叫

        #endregion
        #region UI control
        private OrderShowWindow _orderShowWindow = null;
        private NotifySettingsWindow _notifySettingsWindow = null;
        public Core.Strategy.StrategyWindow StrategyWindow { get; set; } = null;
        NotificationForm StrategyPermissionHintNotification = null;
        private AppSettingForm settingForm;
        public AppSettingForm WebApiAppSettingForm { get; set; }

        /// <summary>
        /// Built by plain string concatenation, so the running directory path must already end with
        /// a separator. Every read creates the folder if it is missing, so callers always get an
        /// existing directory.
        /// </summary>
        private string _MC_ORDERS_DATA_FILEPATH { get { string path = _globalData.RunningDirectoryPath + "PELRATOROrderDatas"; if (!Directory.Exists(path)) { Directory.CreateDirectory(path); } return path; } }

        public event OrderReply OnOrderReply;
        public event DealReply OnDealReply;
        public event BrokerState OnBrokerState;
        public event AccountList OnAccountList;
        public event QueryOrderReply OnQueryOrderReply;
        public event QueryInventoryReply OnQueryInventoryReply;
        /// <summary>
        /// 改單失敗回報
        /// </summary>
        public event OnModifyOrderFailedEvent OnModifyOrderFailed;

        /// <summary>
        /// 外部改單成功回報
        /// </summary>
        public event OnExternalModifyOKEvent OnExternalModifyOK;
        /// <summary>
        /// 要求MCTP關閉連線
        /// </summary>
        public event OnNeedMCTPCloseConnectionEvent OnNeedMCTPCloseConnection;
        /// <summary>
        /// 要求MCTP版本
        /// </summary>
        public event RequestMCTPVersionString OnRequestMCTPVersionString;


        private string _caption = "";
        /// <summary>
        /// Replaced, not reset, by SetDayChangeTimer: each call stops and disposes the current
        /// instance and builds a new one.
        /// </summary>
        private System.Timers.Timer _dayChangeLogTimer = new System.Timers.Timer();

        System.Windows.Forms.Timer _timer = new System.Windows.Forms.Timer();
        /// <summary>
        /// The constructor calls CreateControl on this control first, which forces its window
        /// handle to be created on the thread that builds this object.
        /// </summary>
        private Control _ui_Control = new Control();

        private List<AccRec> _orderAccList = new List<AccRec>();
        string _registryPath = "";
        string _defaultLogPath = "";
        string _fenviviaSignalVersion = "";

        public BelveLiaAPI BelveLiaAPI { get { return BelveLiaAPI.Instance; } }
        private Dictionary<string, BrokerWrapper> _brokerWrapperDic = new Dictionary<string, BrokerWrapper>();
        private Dictionary<string, BrokerWrapper> _enableBrokerDic = new Dictionary<string, BrokerWrapper>();

        /// <summary>
        /// 連線物件鎖
        /// </summary>
        private object _connectionLocker = new object();

        /// <summary>
        /// 接收註冊和回報物件鎖 (取代 BrokerWrapper._invokeLocker)
        /// </summary>
        private object _brokerReplyLocker = new object();

        /// <summary>
        ///  專為 TimeOutCheckThread() 設計鎖
        /// </summary>
        private object _timeJobLocker = new object();

        /// <summary>
        ///  初始洗價窗與常駐位置偏移鎖
        /// </summary>
        private object _washFormLocker = new object();

        private AppMsgSender _appSender = new AppMsgSender();
        private object _waitVerifyLock = new object();
        private object _arkVerifyLock = new object();

        /// <summary>
        /// _waitVerifyBrokers is read and changed under _waitVerifyLock by the add and remove
        /// helpers below.
        /// </summary>
        private DateTime _lastVerifyTime = DateTime.MinValue;
        private List<BrokerWrapper> _waitVerifyBrokers = new List<BrokerWrapper>();
        /// <summary>
        /// Holds one VerifyStateFlag per string key; _arkVerifyLock is the lock declared for it.
        /// </summary>
        private Dictionary<string, VerifyStateFlag> _arkVerifyList = new Dictionary<string, VerifyStateFlag>();

        #endregion

        #region 委託紀錄
        private const string _SUPER_ARK_ID = "ORDER_KW";    // 超木馬的帳號

        /// <summary>
        /// 用於記錄所有委託資料，但超過90天後的委託資料將會被刪除，
        /// 並不會包括未完成委託和<see cref="_masterOrders"/>中的資料。
        /// 一個委託會有一個ID和一MasterOrder物件。
        /// 當委託有更新時，需要通知_allMasterOrders和_classifiedMasterOrders將更新的委託資料「同步」過去
        /// </summary>
        private FTSDictionary<int, MasterOrder> _allMasterOrders = new FTSDictionary<int, MasterOrder>(10000, true);

        /// <summary>
        /// _classifiedMasterOrders依以下邏輯分類委託：
        /// 以Dictionary[string,Dictionary[Date, Dictionary[int,MasterOrder]]]表示，
        /// 第一層的string對應是商品與帳號的組合 <see cref="Core.BaseBroker.ProductData.ProductKeyString"/>，
        /// 第二層的Date日期，紀錄委託送出的「交易日」，而不是實際送出時間，這部分須注意。
        /// 第三層的Int(KEY)代表MasterOrder的ID。如同_allMasterOrders，當委託有更新時，需要通知_allMasterOrders將更新的委託資料「同步」過去
        /// </summary>
        private FTSDictionary<string, FTSDictionary<DateTime, FTSDictionary<int, MasterOrder>>> _classifiedMasterOrders = new FTSDictionary<string, FTSDictionary<DateTime, FTSDictionary<int, MasterOrder>>>(10000, true);


        /// <summary>
        /// 暫存該週期最後一次傳送的交易資訊，所額色和已成交回補資訊
        /// </summary>
        private ThreadSafeDictionary<int, MasterOrder> _masterOrders = new ThreadSafeDictionary<int, MasterOrder>();

        object _orderShowWindowLocker = new object();
        MasterOrder_DataObject[] _lastOrderShowViewItems = new MasterOrder_DataObject[0];

        private AutoJobQueue<MasterOrderDataFileItem> _masterOrderDataFileJobQueue = null;
        #endregion

        #region Strategy
        readonly ThreadSafeDictionary<string, StrategyItem> _strategyItems = new ThreadSafeDictionary<string, StrategyItem>();
        readonly ThreadSafeDictionary<string, RulePair> _actionRules = new ThreadSafeDictionary<string, RulePair>();
        MasterOrder_DataObject[] _lastIncompleteOrderViewItems = new MasterOrder_DataObject[0];

        private AutoJobQueue<StrategyLog_ForAPP> _strategyStateChangeJobQueue = null;

        #endregion
        private AutoJobQueue<APPNotifyDataStruct> _appNotifyJobQueue = null;

        #region MasterOrder_DataObject
        private string _lastQuoteJsonString = "";
        #endregion
        #region ConnectionState
        ThreadSafeDictionary<DatafeedConnectionStateKey, DatafeedConnectionState> _dataFeedConnectStates = new ThreadSafeDictionary<DatafeedConnectionStateKey, DatafeedConnectionState>();
        #endregion

        bool NeedShowPermissionNotify = true;

        #region Log_ForAPP
        object _logInfosForAPPLocker = new object();
        const int LOGINFOS_APP_MAX = 200;
        private AutoJobQueue<MCLogger.LogInfo> _logger_OnWrittenJobQueue = null;
        private ConcurrentQueue<MCLogger.LogInfo> _logInfos = new ConcurrentQueue<MCLogger.LogInfo>();
        private ConcurrentQueue<MCLogger.LogInfo> _logInfosForAPP = new ConcurrentQueue<MCLogger.LogInfo>();
        #endregion

        #region Strategy_ForAPP
        object _strategyLogInfosForAPPLocker = new object();
        private ConcurrentQueue<StrategyLog_ForAPP> _strategyLogs = new ConcurrentQueue<StrategyLog_ForAPP>();
        private ConcurrentQueue<StrategyLog_ForAPP> _strategyLogsForAPP = new ConcurrentQueue<StrategyLog_ForAPP>();
        #endregion

        #region Data_ForAPP
        private Realposition_ForAPP[] _realpositionsForAPP = new Realposition_ForAPP[0];
        private ConnectState_ForApp[] _connectStatesForApp = new ConnectState_ForApp[0];
        private MasterOrder_DataObject[] _masterOrderDataForApp = new MasterOrder_DataObject[0];
        private MasterOrder_DataObject[] _incompleteOrdersForApp = new MasterOrder_DataObject[0];
        private StrategyItem_DataObject[] _strategyItemDatasForApp = new StrategyItem_DataObject[0];
        private StrategyPosition_ForApp[] _strategyPositionDatasForApp = new StrategyPosition_ForApp[0];
        private MasterSymbolStrategy_ForAPP[] _masterSymbolStrategyDatasForApp = new MasterSymbolStrategy_ForAPP[0];
        private StrategyKPI_ForApp[] _strategyKPIDatasForApp = new StrategyKPI_ForApp[0];
        private WashState_ForApp[] _wsashStatesForApp = new WashState_ForApp[0];
        /// <summary>
        /// Latest wash state per key; _wsashStatesForApp is the array form kept for the app.
        /// </summary>
        private ThreadSafeDictionary<string, WashState_ForApp> _currentWsashStatesForApp = new ThreadSafeDictionary<string, WashState_ForApp>();
        #endregion

        #region OneSecondTask
        /// <summary>
        /// Created and started as a background thread at the end of the constructor, so it does not
        /// keep the process alive on exit.
        /// </summary>
        private Thread _oneSecondBroadcastThread = null;    
        private object _broadcastLocker = new object();
        private Dictionary<string, bool> _subscribedDictionary = new Dictionary<string, bool>();
        #endregion

        #region PublishAppData
        AutoJobQueue<PublishAppDataJobItem> _publishAppDataJobQueue = null;
        #endregion

        #region Presend

        #endregion
        public const string PRE_ORDER_ORDERNUMBER_FLAG = "|-----|";
        private MCKind _mcKind;
        private MCLogger _logger;
        private MCLogger _applogger;
        private MCLogger _quoteLogger;
        private MCLogger _washLogger;
        private OrderVerifyApi _verifyApi;
        private EVTEVIOApi _washApi;
        private SettingList.SettingList _settingList;


        public PELRATORNormalLogEventHandler Onlog;

        bool _enableClearOrder = false;                       //啟用收盤清單
        int _timeToCloseOrder = 0;                            //時間判斷，自動清除洗價池資訊，觸價清單
        int _lastTimeJobTime = 0;                             //上一次TimeJob的時間, 開始時為開始的時間
        bool _isConnected = false;
        private const int keepOrderDataDay = 90;

        /// <summary>
        /// Not cached: each access fetches the shared singleton again, so every read sees the
        /// current global settings.
        /// </summary>
        private Core.GlobalData.GlobalData _globalData
        {
            get
            {
                return Core.GlobalData.GlobalData.GetInstance();
            }
        }



        /// <summary>
        /// 函數庫的版本
        /// </summary>
        public System.Version Version { get { return System.Reflection.Assembly.GetAssembly(typeof(PELRATOR)).GetName().Version; } }


        /// <summary>
        /// 洗價池更新任務工作
        /// </summary>
        public AutoJobQueue<WashStateData> _updateWashPoolDataJob = null;

        /// <summary>
        /// CSTC建構子
        /// </summary>
        /// <param name="kind">CSTC種類</param>
        /// <param name="modules">交易模組</param>
        public PELRATOR(MCKind kind, ETradeModule[] modules, string regPath, string apiAllowKey, string defaultArkID, string defaultLogPath)
        {
            // Each stage below overwrites this before it starts. If a stage throws, the catch
            // block rethrows with this text in front of the inner message and keeps the original
            // exception as InnerException.
            string step = "";
            try
            {

                step = "前置作業";
                // Runs before any other setup, so the control has a handle before anything later
                // in the constructor can depend on it.
                _ui_Control.CreateControl();


                _defaultLogPath = defaultLogPath;
                _mcKind = kind;
                _registryPath = regPath;

                // Stored globally before any other setup, because later stages, such as the
                // strategy window registry, read ApplicationRegPath from global data.
                Core.GlobalData.GlobalData.GetInstance().ApplicationRegPath = _registryPath;

                // Only the PELRATOR kind has strategy permission and notifications. Every other
                // kind has both turned off.
                if (_mcKind == MCKind.PELRATOR)
                {
                    _globalData.MCKindHasStrategyPermission = true;
                    _globalData.MCKindHasNotify = true;
                }
                else
                {
                    _globalData.MCKindHasStrategyPermission = false;
                    _globalData.MCKindHasNotify = false;
                }

                step = "初始化驗證Api";
                //建立Api
                InitializeVerifyApi(apiAllowKey, kind);

                step = "讀取設定(委託參數、換月模組、連線參數...)";
                // Settings must load before InitializeLog, which takes its log path and retention
                // days from the first loaded setting.
                InitializeSettingLists(modules, kind, regPath, defaultLogPath);

                #region 讀取DiscordWebhook設定
                step = "讀取設定(Discord Webhook)";
                // Each of the three registry reads below uses an empty string as the default and
                // writes the global value only when something was found, so an absent key leaves
                // any earlier global value untouched.
                string discordWebhook = RegistryKeyRepository.RegistryHelper.GetValue(regPath, "DiscordWebhook", String.Empty);
                if (!String.IsNullOrEmpty(discordWebhook))
                {
                    Core.GlobalData.GlobalData.GetInstance().DiscordWebhook = discordWebhook;
                }
                #endregion

                #region 讀取TelegramAPI設定
                step = "讀取設定(Telegram API)";
                string telegramAPI = RegistryKeyRepository.RegistryHelper.GetValue(regPath, "TelegramAPI", String.Empty);
                if (!String.IsNullOrEmpty(telegramAPI))
                {
                    Core.GlobalData.GlobalData.GetInstance().TelegramAPI = telegramAPI;
                }
                #endregion

                #region 讀取TelegramChatID設定
                step = "讀取設定(Telegram ChatID)";
                string telegramChatID = RegistryKeyRepository.RegistryHelper.GetValue(regPath, "TelegramChatID", String.Empty);
                if (!String.IsNullOrEmpty(telegramChatID))
                {
                    Core.GlobalData.GlobalData.GetInstance().TelegramChatID = telegramChatID;
                }
                #endregion

                #region 啟動時驗證設定
                // Each setting overwrites the same global flag, so when several modules are loaded
                // the last one enumerated decides. With no settings, the flag keeps its previous
                // value.
                foreach (var item in _settingList)
                {
                    Core.GlobalData.GlobalData.GetInstance().VerifyOnStart = item.Value.Common.VerifyOnStart;
                }
                #endregion

                step = "初始化洗價機";
                //初始化洗價機
                InitializeWashApi(apiAllowKey);


                step = "初始化Logger";
                //初始化Logger
                InitializeLog(defaultLogPath);

                #region 驗證
                // VerifyOnStart is read here, after the loop above set it, and after the logger
                // exists, so permission results can be logged.
                if (_globalData.VerifyOnStart)
                {
                    step = "驗證下單機權限";
                    VerifyPermissions(defaultArkID, null);
                }
                #endregion

                #region MKIT 轉單檢測機制
                step = "開啟轉單檢測機制";
                // A background thread, so it stops with the process and needs no explicit
                // shutdown.
                Thread marketOrderSwitchThread = new Thread(new ThreadStart(AutoMarketSwitchOrderThread)) { IsBackground = true };
                marketOrderSwitchThread.Start();

                #endregion

                #region Mock quote
                step = "開啟Mock行情";
                var mockQuote = MockQuote.GetInstance();
                // These handlers forward mock-quote subscribe and unsubscribe requests to the wash
                // quotation events.
                mockQuote.OnSubscribe += MockQuote_OnSubscribe;
                mockQuote.OnUnsubscribeSymbol += MockQuote_OnUnsubscribeSymbol;
                #endregion

                step = "初始化Kway網路傳輸服務";
                InitFenviviaPlus();

                #region 登入
                // Only the PELRATOR kind logs in to the web service, and only when verification on
                // start is enabled.
                if (kind == MCKind.PELRATOR && _globalData.VerifyOnStart)
                {
                    step = "登入Kway網路傳輸服務";
                    BelveLiaAPI.ServicesLogin(false);
                    BelveLiaAPI.CheckRemotePwdExist();
                }
                #endregion

                if (StrategyWindow == null)
                {
                    step = "初始化策略管理功能";
                    // Dispatched to the independent UI thread so the window is created on that
                    // thread's dispatcher. If the dispatcher is null, nothing runs and
                    // StrategyWindow stays null.
                    Core.UI.IndependentUIThread.Dispatcher?.Invoke(() =>
                    {
                        StrategyWindow = new StrategyWindow(_strategyItems, _actionRules);
                        StrategyWindow.OnNeedUpdateMasterSymbolStrategyData += new StrategyWindow.UpdateMasterSymbolStrategyData(OnNeedUpdateMasterSymbolStrategyData);
                        // The log events are hooked only when the kind has strategy permission, so
                        // other kinds get no strategy window log lines.
                        if (Core.GlobalData.GlobalData.GetInstance().MCKindHasStrategyPermission)
                        {
                            StrategyWindow.OnStrategyWindowLog += InfoLog;
                            StrategyWindow.OnStrategyWindowErrorLog += ErrorLog;
                        }

                        StrategyWindow.OnRegistStrategyItemEvents += StrategyWindow_OnRegistStrategyItemEvents;

                        // Reads ApplicationRegPath, which the constructor set at its start.
                        StrategyWindow.InitializeRegistry(_globalData.ApplicationRegPath);
                    });
                }

                CallUpdateSettingsMenuUI();

                step = "讀取歷史委託資料";

                //讀取歷史委託資料至_masterOrders
                RecoverAllMasterOrderFromFile();
                // Runs only after the historical orders have been read back from file into the
                // order collections.
                ResetMCOrderID();

                #region APP系統
                // Handlers on a multicast event run in the order they were added. For each order
                // reply, OrderRpleyAppNotify therefore runs before OrederOKCheckResend, which is
                // added last.
                OnOrderReply += OrderRpleyAppNotify;
                OnDealReply += DealRpleyAppNotify;

                step = "啟動委託資料記錄服務";
                // Each queue below takes items from callers and passes them one by one to the
                // delegate given here; the queues must exist before any code enqueues into them.
                _masterOrderDataFileJobQueue = new AutoJobQueue<MasterOrderDataFileItem>(item =>
                    {
                        MasterOrderDataFileProcess(item.Item1, item.Item2);
                    });

                step = "啟動上下架紀錄服務";
                _strategyStateChangeJobQueue = new AutoJobQueue<StrategyLog_ForAPP>(item =>
                {
                    StrategyStateChangedForAPPRecord(item);
                });


                step = "啟動APP推播服務";
                _appNotifyJobQueue = new AutoJobQueue<APPNotifyDataStruct>(item =>
                {
                    BelveLiaAPI.SendAPPNotification(item.type, item.msg);
                });

                step = "啟動洗價狀態視窗與APP洗價資訊更新服務";
                _updateWashPoolDataJob = new AutoJobQueue<WashStateData>(UpdateWashStateData);

                step = "啟動APP資料傳輸服務";
                _publishAppDataJobQueue = new AutoJobQueue<PublishAppDataJobItem>(data =>
                {
                    // The out string is discarded; only the publish side effect matters here.
                    PublishAppData(data.Item1, data.Item2, out string tempStr);
                });
                #endregion

                step = "登入APP主機";
                InitAppConnector();

                step = "啟動每秒訂閱推送服務";
                // Started after the publish queues and the app connector, which the broadcast loop
                // can use.
                _oneSecondBroadcastThread = new Thread(OneSecondPublishThreadProcess);
                _oneSecondBroadcastThread.IsBackground = true;
                _oneSecondBroadcastThread.Start();

                #region 確保委託更新
                OnOrderReply += OrederOKCheckResend;

                #endregion

            }
            catch (Exception e)
            {
                // A failure at any stage aborts construction. Stages that already ran, such as
                // started threads and event hooks, are not undone here.
                throw new Exception($"{step}時發生錯誤:{e.Message}", e);
            }
        }

        /// <summary>
        /// 委託送出後補送刪改單
        /// </summary>
        private void OrederOKCheckResend(MasterOrderState state, int orderId, string orderNo, double orderPrice, double triggerPrice, string message)
        {           
            // Replies for order IDs not held in _masterOrders are ignored.
            if (_masterOrders.TryGetValue(orderId, out MasterOrder masterOrder))
            {

                // A cancel or modify asked for before the order was accepted is only flagged on
                // the MasterOrder. It is sent here once the broker's OrderOk shows the order New_Sent.
                if (masterOrder.State == MasterOrderState.New_Sent)
                {
                    if(masterOrder.IsPreCancelOrder)
                    {
                        InfoLog($"刪單補送(PELRATOR):OrderID={orderId}");
                        CancelOrder(orderId);
                    }
                    // The modify is sent only when the price, trigger price and quantity to use
                    // were saved in ModifyingData.
                    if (masterOrder.IsPreModifyOrder && masterOrder.ModifyingData.HasValue)
                    {
                        InfoLog($"改單補送(PELRATOR):OrderID={orderId}");
                        ModifyOrder(orderId, masterOrder.ModifyingData.Value.Price, masterOrder.ModifyingData.Value.TriggerPrice, masterOrder.ModifyingData.Value.Quantity);
                    }
                }
            }

            return;
        }

        /// <summary>
        /// masterOrder is used without a null check, so the deal event must always supply an order.
        /// </summary>
        private void DealRpleyAppNotify(MasterOrder masterOrder, string orderNp, DealReplyData deal, string message)
        {
            // Orders from a strategy being taken off shelves are left out of both the data refresh
            // and the app notification.
            if (masterOrder.IsStrategyOffShelves)
            {
                //策略執行行為回報，不發佈於委託狀態回報
                return;
            }

            //注意：成交回報不表示委託完畢，必須透過委託回報進行整單完成的結果回饋
            OnMasterOrderDataChanged(masterOrder);

            // Sent after the data change is published, so the app can read the refreshed order
            // data when the notification arrives.
            SendAppNotify(EAPPNotificationType.DealReply, $"成交回報:{masterOrder.GetAppDataString_Notify()}");
        }


        /// <summary>
        /// AP推播基本委託訊息
        /// </summary>
        private void OrderRpleyAppNotify(MasterOrderState state, int orderId, string orderNo, double orderPrice, double triggerPrice, string message)
        {
            // Looks the order up by ID; an unknown ID produces no notification.
            if (!_masterOrders.TryGetValue(orderId, out MasterOrder masterOrder))
            {
                return;
            }

            if (masterOrder.IsStrategyOffShelves)
            {
                //策略執行行為回報，不發佈於委託狀態回報
                return;
            }

            OnMasterOrderDataChanged(masterOrder);

            SendAppNotify(EAPPNotificationType.OrderReply, $"委託回報:{masterOrder.GetAppDataString_Notify()}");
        }

        /// <summary>
        /// The event hands over symbol then exchange, and the wash event takes exchange then
        /// symbol, so the arguments are swapped on purpose here and in the unsubscribe handler.
        /// </summary>
        private void MockQuote_OnSubscribe(string symbol, string exch)
        {
            OnWashSubscribeQuotation?.Invoke(exch, symbol);
        }

        private void MockQuote_OnUnsubscribeSymbol(string symbol, string exch)
        {
            OnWashUnsubscribeQuotation?.Invoke(exch, symbol);
        }

        /// <summary>
        /// Replaces the AppMsgSender created by the field initializer with a new one and hooks its
        /// notice event, which the initializer instance does not have.
        /// </summary>
        private void InitializeAppSender()
        {
            _appSender = new AppMsgSender();
            _appSender.MsgNoticeEvent += AppSender_MsgNoticeEvent;
        }

        /// <summary>
        /// Sender notices go into the main log as info lines.
        /// </summary>
        private void AppSender_MsgNoticeEvent(string notice)
        {
            InfoLog(notice);
        }


        private void InitializeVerifyApi(string apiAllowKey, MCKind kind)
        {
            // Each kind maps to its own brokerage value and window caption.
            switch (kind)
            {
                case MCKind.PELRATOR:
                    _verifyApi = new OrderVerifyApi(EnBrokerage.General, apiAllowKey);
                    _caption = "MultiCharts";
                    break;
                case MCKind.YUANTA:
                    _verifyApi = new OrderVerifyApi(EnBrokerage.YUANTA, apiAllowKey);
                    _caption = "元大MultiCharts";
                    break;
                case MCKind.CAPITAL:
                    _verifyApi = new OrderVerifyApi(EnBrokerage.CAPITAL, apiAllowKey);
                    _caption = "群益MultiCharts";
                    break;
                case MCKind.KGI:
                    _verifyApi = new OrderVerifyApi(EnBrokerage.KGI, apiAllowKey);
                    _caption = "康和MultiCharts";
                    break;
                case MCKind.MASTER_LINK:
                    _verifyApi = new OrderVerifyApi(EnBrokerage.MASTERLINK, apiAllowKey);
                    _caption = "華南MultiCharts";
                    break;
                case MCKind.CENTRAL:
                    _verifyApi = new OrderVerifyApi(EnBrokerage.CENTRAL, apiAllowKey);
                    _caption = "統一MultiCharts";
                    break;
                case MCKind.KGI_CTP:
                    _verifyApi = new OrderVerifyApi(EnBrokerage.KGICTP, apiAllowKey);
                    _caption = "凱基MultiCharts";
                    break;
                case MCKind.UFO:
                    _verifyApi = new OrderVerifyApi(EnBrokerage.UFO, apiAllowKey);
                    _caption = "元富MultiCharts";
                    break;
                // Any unlisted kind uses the General brokerage and the same caption as PELRATOR.
                default:
                    _verifyApi = new OrderVerifyApi(EnBrokerage.General, apiAllowKey);
                    _caption = "MultiCharts";
                    break;
            }
            // Hooked after the switch, so every branch, including the default, gets the same
            // logon-state and error handlers.
            _verifyApi.OnLogonState += VerifyApi_OnLogonState;
            _verifyApi.OnErrorLog += VerifyApi_OnErrorLog;
        }

        private void InitializeWashApi(string apiAllowKey)
        {
            // Created once per call; calling this again would replace the API object and hook the
            // events on the new instance only.
            _washApi = new EVTEVIOApi(apiAllowKey);
            _washApi.OnSubscribeWM += WashApi_OnSubscribeWM;
            _washApi.OnSubscribeWMState += WashApi_OnSubscribeWMState;
            _washApi.OnErrorLog += WashApi_OnErrorLog;
            _washApi.OnTraceLog += WashApi_OnTraceLog;
            _washApi.OnSubscribeQuote += WashApi_OnSubscribeQuote;
            _washApi.OnUnSubscribeQuote += WashApi_OnUnSubscribeQuote;

            // The trace-log switch is copied once, when the API is set up; a later change to
            // IsWriteWashLog does not reach this API object through this method.
            _washApi.IsTraceLog = _globalData.IsWriteWashLog;
        }

        private void InitializeSettingLists(ETradeModule[] modules, MCKind kind, string regPath, string defaultLogPath)
        {
            // A null module list becomes an empty array, so CreateSettings always gets an array.
            modules = modules ?? new ETradeModule[0];
            _settingList = CreateSettings(modules, kind, regPath, defaultLogPath);
            foreach (var item in _settingList)
            {
                // Every setting's base raises the same icon-click events, and all are routed to
                // the same handlers, so a click from any module opens the shared windows.
                item.Value.Base.OnNotifyBindIconClick += OnNotifySettingShowIconClick;
                item.Value.Base.OnOrderShowIconClick += OnOrderShowIconClick;
                item.Value.Base.OnStrategyIconClick += OnStrategyIconClick;
                item.Value.Base.OnAppSettingIconClick += OnAppSettingIconClick;
                item.Value.Base.OnWebApiConnectIconClick += OnWebApiConnectIconClick;
            }
        }

        public bool IsConnectionBusy { get; private set; }

        /// <summary>
        /// Deletes only top-level files whose extension is exactly ".log" and whose last-write date
        /// is more than keepDays before today. Example: with keepDays = 30, a file last written 31
        /// days ago gives Days = 31 &gt; 30 and is deleted; one written 30 days ago is kept. A
        /// missing folder or keepDays of zero or less deletes nothing.
        /// </summary>
        private void DeleteObsoleteLogFile(string LogPath, int keepDays)
        {
            DateTime now = DateTime.Today;

            if (Directory.Exists(LogPath) && keepDays > 0)
            {
                var fileEntries = Directory.GetFiles(LogPath);
                foreach (string file in fileEntries)
                {
                    FileInfo fi = new FileInfo(file);
                    if ((now - fi.LastWriteTime.Date).Days > keepDays)
                    {
                        if (Path.GetExtension(fi.FullName) == ".log")
                        {
                            fi.Delete();
                        }
                    }
                }
            }
        }

        private void InitializeLog(String defaultLogPath)
        {
            // Only the first setting's base is used. With no settings, baseSetting is null, the
            // default path is used and retention becomes 0, which skips log deletion.
            BaseSetting baseSetting = _settingList.Values.FirstOrDefault()?.Base;
            string LogPath = String.IsNullOrEmpty(baseSetting?.LogPath) ? defaultLogPath : baseSetting.LogPath;
            DeleteObsoleteLogFile(LogPath, baseSetting?.LogKeepDays ?? 0);

            // If both the setting path and the default path are null, no logger is created and
            // _logger stays null.
            if (LogPath != null)
            {
                // Built before the logger is hooked, so the OnWritten handler can enqueue into it
                // from the first written line.
                _logger_OnWrittenJobQueue = new AutoJobQueue<MCLogger.LogInfo>(Logger_OnWritten_ForAPPRecord);

                _globalData.LogDefaultPath = LogPath;
                // Pointer size tells the process bitness: 8 bytes means a 64-bit process, so each
                // log name carries x64 or x86.
                String platform = (System.IntPtr.Size == 8) ? "x64" : "x86";

                _logger = MCLogger.GetInstance($"PELRATOR_{platform}", LogPath, 500);
                // Every main-log line is queued for the app log record and also raised on Onlog
                // for listeners.
                _logger.OnWritten += (MCLogger.LogInfo log) =>
                {
                    _logger_OnWrittenJobQueue.Enqueue(log);
                    Onlog?.Invoke(log.LogMsg);
                };

                // Records the thread that built this object, which helps tell later
                // thread-specific log lines apart.
                _logger.Info($"主執行序ID :{Thread.CurrentThread.ManagedThreadId}");

                _quoteLogger = MCLogger.GetInstance($"QuoteApi_{platform}", LogPath, 500);
                _washLogger = MCLogger.GetInstance($"WashApi_{platform}", LogPath, 500);
                _applogger = MCLogger.GetInstance($"AppConnector_{platform}", LogPath, 500);


            }
        }

        /// <summary>
        /// Routes the verify API's trace text into the main log as info lines.
        /// </summary>
        private void VerifyApi_OnTraceLog(string cMsg)
        {
            InfoLog(cMsg);
        }
        /// <summary>
        /// Routes the verify API's error text into the main log as error lines.
        /// </summary>
        private void VerifyApi_OnErrorLog(string cMsg)
        {
            ErrorLog(cMsg);
        }

        /// <summary>
        /// Runs the dispose path with false, the dispose pattern's marker for a call from the
        /// finalizer rather than from Dispose().
        /// </summary>
        ~PELRATOR()
        {
            Dispose(false);
        }




        /// <summary>
        /// The unlocked Contains skips taking the lock when the broker is already listed. The
        /// second check inside the lock stops two threads that both passed the first check from
        /// adding the same broker twice.
        /// </summary>
        private void AddWaitVerifyBrokers_ThreadSafe(BrokerWrapper bk)
        {
            if (!_waitVerifyBrokers.Contains(bk))
            {
                lock (_waitVerifyLock)
                {
                    if (!_waitVerifyBrokers.Contains(bk))
                    {
                        _waitVerifyBrokers.Add(bk);
                    }
                }
            }
        }

        /// <summary>
        /// Removing a broker that is not listed does nothing.
        /// </summary>
        private void RemoveWaitVerifyBrokers_ThreadSafe(BrokerWrapper bk)
        {
            // The list is read only while _waitVerifyLock is held: an unlocked read while another
            // broker is removed can miss this one, and then it would stay waiting.
            lock (_waitVerifyLock)
            {
                if (_waitVerifyBrokers.Contains(bk))
                {
                    _waitVerifyBrokers.Remove(bk);
                }
            }
        }

        #region 如何判斷使前期已收錄的log不會被清除
        /// <summary>
        /// 取得距離隔日零時的剩餘秒數(另加10秒)
        /// </summary>
        /// <param name="startTime"></param>
        /// <returns></returns>
        private double GetNextDayRemainingSeconds(DateTime startTime)
        {
            DateTime startDay = startTime;
            // Turns the start time into midnight of the same day by formatting the date with a
            // zero time and parsing it back. If parsing fails, startDay becomes DateTime.MinValue.
            DateTime.TryParseExact(startDay.ToString("yyyy/MM/dd 00:00:00"), "yyyy/MM/dd HH:mm:ss", null, System.Globalization.DateTimeStyles.None, out startDay);

            // Example: a start time of 23:59:50 gives midnight plus one day = 00:00:00 next day,
            // 10 seconds away, plus 10 = 20 seconds. The added 10 seconds make the timer fire just
            // after the date has changed.
            return (startDay.AddDays(1) - startTime).TotalSeconds + 10;
        }

        /// <summary>
        /// Each run stops and disposes the old timer and arms a new one for just past the next
        /// midnight. Its Elapsed handler calls this method again, so the chain re-arms itself
        /// daily. Each run also writes versions, shows the signal version and prunes old logs.
        /// </summary>
        private void SetDayChangeTimer()
        {
            _dayChangeLogTimer.Stop();
            _dayChangeLogTimer.Dispose();
            // The interval is in milliseconds, hence the multiplication: 20 seconds becomes 20000.
            _dayChangeLogTimer = new System.Timers.Timer(GetNextDayRemainingSeconds(DateTime.Now) * 1000);
            _dayChangeLogTimer.Elapsed += (object o, ElapsedEventArgs e) =>
            {
                SetDayChangeTimer();
            };
            _dayChangeLogTimer.AutoReset = true;
            _dayChangeLogTimer.Enabled = true;

            WriteVersionToLog();
            ShowFenviviaSignalVersion();
            // Applies the same path and retention rules as InitializeLog, so each day change
            // deletes log files that have aged past the retention days.
            BaseSetting baseSetting = _settingList.Values.FirstOrDefault()?.Base;
            string LogPath = String.IsNullOrEmpty(baseSetting?.LogPath) ? _defaultLogPath : baseSetting.LogPath;
            DeleteObsoleteLogFile(LogPath, baseSetting?.LogKeepDays ?? 0);
        }

        private void WriteVersionToLog()
        {
            // Asks a subscriber for the other component's version. With no subscriber, or an empty
            // answer, that line is skipped.
            string mctpVersion = OnRequestMCTPVersionString?.Invoke();

            if (!string.IsNullOrEmpty(mctpVersion))
            {
                InfoLog("[MCTP]  ---版本號:[ " + mctpVersion + " ]---");
            }

            // Version is the assembly version of the library that contains this class.
            InfoLog(String.Format("[PELRATOR]  ---版本號:[ {0} ]---", Version));
        }
        #endregion
    }


}
