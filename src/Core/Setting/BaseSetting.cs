/*
 * Loads one trading setting profile from the current user's registry and writes it back. It holds
 * the profile's reconnect and clear-order values, broker connections, accounts, order groups,
 * inventory, alarms and log settings in memory. The full constructor creates the logger, runs
 * Initialize, creates the keys and then calls LoadRegistry. SaveRegistry writes the same values
 * back to a root key and a per-type subkey. Every instance joins a static, lock-guarded set, so
 * SyncConnectInformationTimeJobs can copy reconnect and time-job values from one instance into the
 * others and save each. Inventory changes are written through SaveInventoryState, except while
 * inventory is being loaded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Forms;
using Core.BaseBroker;
using Core.Setting.Alarm;
using Core.Setting.BrokerConnect;
using Core.Setting.Future.OptionPriceMath;
using Core.Setting.Future.StrikePrice;
using Core.Setting.Future.SwitchInventory;
using Core.Setting.Future.SwitchMonth;
using Core.Setting.Inventory;
using Core.Setting.OrderAccount;
using Core.Setting.OrderGroupList;
using Core.Setting.PriceMultiple;
using Core.Setting.SymbolGroup;
using KWTools.JsonSupport;
using KwayExceptionLib;
using Logger;
using Microsoft.Win32;
using PopupNotification;
using RegistryKeyRepository;
using static Logger.MCLogger;

namespace Core.Setting
{
    /// <summary>
    /// Subclasses supply Type, whose text names the per-type registry subkey, and may override
    /// Initialize, the load and save hooks, UpdateInventoryQuantity and the other virtual members.
    /// </summary>
    public abstract class BaseSetting : IDisposable
    {
        public delegate void MenuIconClickEventHandler();
        public delegate void evntBrokerConnectTest(BrokerConnectInformation info);
        public delegate void OnSaveRegDataEventHandler();
        public delegate void AccountGroupEvent(OrderAccountGroupList list);
        public delegate void OnWashParamChangedEvent(bool add, int orderID, WashParamViewModel data);
        public delegate void OnWashParamRecieveEvent(int orderID, double price);
        public delegate void DisconnectBrokerEvent(string[] brokers);
        public delegate void DataFeedConnectStateChanged(string resultText);
        public delegate void SettingWrittenLog(SettingType sType, ELogType logType, string channel, string path, string origin, string log);
        /// <summary>
        /// One hidden form for the whole process, created by the static constructor; its message
        /// loop runs on a separate thread, and Invoke on it runs a delegate on that thread.
        /// </summary>
        protected static Form _sideUIThread = null;

        /// <summary>
        /// Guards _SETTINGS; the instance field _lock guards inventory work instead.
        /// </summary>
        private static object _LOCK = new object();
        /// <summary>
        /// Set for all instances at once by LockFormOpen and checked by ShowDialogAndBringToFront.
        /// </summary>
        private static bool _FORM_LOCK = false;
        protected MCLogger _logger;

        protected string _root;
        protected string _regPath;

        // Each key is kept by its name and opened where it is used (see RegistryHelper.Reopen).
        private string _regRootName, _regKeyName, _regAccListKeyName, _regInventoryKeyName;
        private RegistryKey _regRoot { get { return RegistryHelper.Reopen(_regRootName); } set { _regRootName = value?.Name; } }
        private RegistryKey _regKey { get { return RegistryHelper.Reopen(_regKeyName); } set { _regKeyName = value?.Name; } }
        private RegistryKey _regAccListKey { get { return RegistryHelper.Reopen(_regAccListKeyName); } set { _regAccListKeyName = value?.Name; } }
        private RegistryKey _regInventoryKey { get { return RegistryHelper.Reopen(_regInventoryKeyName); } set { _regInventoryKeyName = value?.Name; } }
        /// <summary>
        /// Static, so every instance reads and writes the same AppSetting; LoadRegistry may replace
        /// it with a new object that all instances then see.
        /// </summary>
        protected static AppSetting _appSetting = new AppSetting("");
        protected AlarmManager _alarmManager;
        
        public abstract SettingType Type { get; }

        public abstract void CallUpdateWebApiMenuIcons();

        public string MCTPCaption { get; protected set; } = "";

        public string DefaultLogPath { get; protected set; } = "";

        public string TimeToClearOrder { get; set; } = "";
        public string LogPath { get; set; } = "";

        public string FinalDataFeedStateString { get; set; } = "";

        public event OnSaveRegDataEventHandler OnSaveRegData;

        public event MenuIconClickEventHandler OnLineNotifyBindIconClick;
        public MenuIconClickEventHandler OnNotifyBindIconClick;
        public MenuIconClickEventHandler OnOrderShowIconClick;
        public MenuIconClickEventHandler OnStrategyIconClick;
        public MenuIconClickEventHandler OnAppSettingIconClick;
        public MenuIconClickEventHandler OnWebApiConnectIconClick;
        public event OnWashParamChangedEvent OnWashParamChanged;
        public OnWashParamRecieveEvent OnWashPriceRecieve;

        static BaseSetting()
        {
            // Zero size, zero opacity, no icon, no border and no taskbar entry, so the form never
            // shows although its thread runs a message loop.
            _sideUIThread = new System.Windows.Forms.Form
            {
                Size = new System.Drawing.Size(0, 0),
                Opacity = 0,
                Visible = false,
                ShowIcon = false,
                ShowInTaskbar = false,
                FormBorderStyle = FormBorderStyle.None
            };

            _sideUIThread.CreateControl();
            var sideThread = new System.Threading.Thread(() =>
            {
                // Application.Run makes the form visible on the side thread, which creates its
                // window handle there; the instance constructor waits for IsHandleCreated to
                // become true.
                System.Windows.Forms.Application.Run(_sideUIThread);
            });

            // Windows Forms needs a single-threaded apartment; as a background thread it does not
            // keep the process alive on exit.
            sideThread.SetApartmentState(System.Threading.ApartmentState.STA);
            sideThread.IsBackground = true;
            sideThread.Start();
        }

        /// <summary>
        /// Holds every constructed instance until Dispose or the finalizer removes it; read and
        /// written only under _LOCK.
        /// </summary>
        private static HashSet<BaseSetting> _SETTINGS = new HashSet<BaseSetting>();

        protected BaseSetting()
        {
            // At most 11 sleeps of 10 ms each (count goes from 0 to 10 before the break at 11), so
            // the wait lasts about 110 ms at most.
            int count = 0;
            var sleep = 10;
            while (!_sideUIThread.IsHandleCreated)
            {
                // On timeout the wait ends and the instance still listens for inventory collection
                // changes and joins the shared settings set; the side thread is used only later.
                if (count > 10) break;
                count++;
                System.Threading.Thread.Sleep(sleep);
            }

            // The field initializer has already created _inventoryGrop, so this subscribes to the
            // group that LoadRegistry fills later.
            _inventoryGrop.OnInventoryCollectionChanged += OnInventoryCollectionChanged;
            RegisterSetting(this);
        }

        /// <summary>
        /// The order matters. LoadLogger runs first so the ErrorLog calls in InitializeRegistry
        /// have a logger. Initialize must come before LoadRegistry because LoadAlarm calls
        /// _alarmManager.FromString. The keys must exist before LoadRegistry reads them.
        /// </summary>
        public BaseSetting(MCKind kind, string regPath, string caption, string defaultLogPath) : this()
        {
            MCTPCaption = caption;
            MultiChartsKind = kind;
            DefaultLogPath = defaultLogPath;
            LoadLogger();

            Initialize();

            InitializeRegistry(regPath);

            LoadRegistry();
        }

        /// <summary>
        /// Base version only creates the AlarmManager that LoadAlarm and SaveAlarm use; an override
        /// should keep this call.
        /// </summary>
        protected virtual void Initialize()
        {
            _alarmManager = new AlarmManager(this);
        }

        /// <summary>
        /// Creates or opens HKCU\root, then root\Type, then its AccList and InventoryGroup subkeys,
        /// in that order. A failure is logged and returns at once, so the keys after it are not
        /// created.
        /// </summary>
        protected virtual void InitializeRegistry(string root)
        {
            _root = root;
            _regRoot = Registry.CurrentUser.CreateSubKey(_root);
            if (_regRoot == null)
            {
                ErrorLog(string.Format("載入註冊碼失敗: {0}", _regRoot));
                return;
            }

            // With a root of "R" this gives "R\" followed by Type's text, and the subkeys below it
            // are "R\<Type>\AccList" and "R\<Type>\InventoryGroup".
            _regPath = $@"{root}\{Type}";
            _regKey = Registry.CurrentUser.CreateSubKey(_regPath);
            if (_regKey == null)
            {
                ErrorLog("載入註冊碼失敗: " + _regPath);
                return;
            }

            var accListPath = _regPath + @"\AccList";
            _regAccListKey = Registry.CurrentUser.CreateSubKey(accListPath);
            if (_regAccListKey == null)
            {
                ErrorLog("載入註冊碼失敗： " + accListPath);
                return;
            }

            var invRegPath = _regPath + @"\InventoryGroup";
            _regInventoryKey = Registry.CurrentUser.CreateSubKey(invRegPath);
            if (_regInventoryKey == null)
            {
                ErrorLog("載入註冊碼失敗： " + invRegPath);
                return;
            }
        }



        public bool ReconnectEnable { get; set; }
        public int ReconnectWaitSeconds { get; set; }
        public bool EnableClearOrder { get; set; }

        /// <summary>
        /// A HashSet, so adding the same instance twice keeps one entry.
        /// </summary>
        private static void RegisterSetting(BaseSetting setting)
        {
            lock (_LOCK)
            {
                _SETTINGS.Add(setting);
            }
        }

        private static void UnregisterSetting(BaseSetting setting)
        {
            // The set is read only under the lock: the finalizer thread may call this while
            // another thread adds a setting to the set.
            lock (_LOCK)
            {
                if (_SETTINGS.Contains(setting))
                {
                    _SETTINGS.Remove(setting);
                }
            }
        }

        /// <summary>
        /// Copies one instance's reconnect, clear-order, wash-log and verify-on-start values into
        /// every other registered instance, then saves each of them. A null source does nothing.
        /// </summary>
        internal static void SyncConnectInformationTimeJobs(BaseSetting basic)
        {
            if (basic is null)
            {
                return;
            }

            BaseSetting[] settings;
            lock (_LOCK)
            {
                // Takes a snapshot under the lock and works outside it, so the registry writes in
                // SaveRegistry and its event handlers run without holding _LOCK.
                settings = _SETTINGS.Where(o => !ReferenceEquals(o, basic)).ToArray();
            }

            var infoList = basic.BrokerConnectInformations;

            foreach (var setting in settings)
            {
                setting.ReconnectEnable = basic.ReconnectEnable;
                setting.ReconnectWaitSeconds = basic.ReconnectWaitSeconds;
                setting.EnableClearOrder = basic.EnableClearOrder;
                setting.TimeToClearOrder = basic.TimeToClearOrder;
                setting.WriteWashLog = basic.WriteWashLog;
                setting.Common.VerifyOnStart = basic.Common.VerifyOnStart;
                var list = setting.BrokerConnectInformations;
                // Only TimeJobs is copied here, and only onto an entry matching both Broker and
                // ID, for every entry of the source.
                foreach (var info in infoList)
                {
                    var find = list.FirstOrDefault(o => o.Broker == info.Broker && o.ConnectID == info.ConnectID);
                    if (find != null)
                    {
                        find.TimeJobs = info.TimeJobs;
                    }
                }

                // Each other instance is saved even when no connection entry matched.
                setting.SaveRegistry();
            }
        }

        public int LogKeepDays { get; set; }

        public bool WriteWashLog { get; set; }


        protected AlarmSetting _alarmSetting = new AlarmSetting();
        public AlarmSetting AlarmSetting
        {
            get
            {
                return _alarmSetting;
            }
        }
        public AlarmManager AlarmManager
        {
            get
            {
                return _alarmManager;
            }
        }
        /// <summary>
        /// A missing value leaves the current alarm object as it is. Needs _alarmManager from
        /// Initialize and the per-type key from InitializeRegistry.
        /// </summary>
        public void LoadAlarm()
        {
            var reg = _regKey;
            var val = reg.GetValue("Alarm");
            if (val != null)
            {
                _alarmSetting.FromString(val.ToString());
            }

            val = reg.GetValue("AlarmManager");
            if (val != null)
            {
                _alarmManager.FromString(val.ToString());
            }
        }
        /// <summary>
        /// Writes the two strings that LoadAlarm parses back under the same value names.
        /// </summary>
        public void SaveAlarm()
        {
            var reg = _regKey;
            reg.SetValue("Alarm", _alarmSetting.ToString());
            reg.SetValue("AlarmManager", _alarmManager.ToString());
        }

        protected BrokerConnectInformationList _connInfoList = new BrokerConnectInformationList();
        public BrokerConnectInformationList BrokerConnectInformations
        {
            get
            {
                return _connInfoList;
            }
        }
        public event evntBrokerConnectTest OnBrokerConnectTest;
        protected void RaiseBrokerConnectTest(BrokerConnectInformation info)
        {
            OnBrokerConnectTest?.Invoke(info);
        }

        /// <summary>
        /// Instance lock taken by the inventory methods below; internal, so other types in this
        /// assembly can take the same lock.
        /// </summary>
        internal object _lock = new object();
        protected BrokerConnectStateList _connStateList = new BrokerConnectStateList();
        internal BrokerConnectStateList BrokerConnectStateList
        {
            get
            {
                return _connStateList;
            }
        }
        /// <summary>
        /// The key given here is the one TryGetBroker, ContainsBroker and SetBrokerConnectState
        /// look up later.
        /// </summary>
        public void AddBrokerConnectState(string brokerKey, BaseBroker.BaseBroker broker)
        {
            _connStateList.AddBrokerConnect(brokerKey, broker);
            InfoLog(brokerKey + " Add Broker Connect State");
        }
        public void SetBrokerConnectState(string brokerKey, StateFlag flag, string message)
        {
            _connStateList.SetState(brokerKey, flag, message);
            InfoLog(string.Format("{0} [{1}] {2}", brokerKey, flag, message));
        }

        public virtual MCKind MultiChartsKind { get; protected set; }

        /// <summary>
        /// Stores the text before raising the event, so code that subscribes later can still read
        /// the last state from FinalDataFeedStateString.
        /// </summary>
        public void SetDataFeedConnectStateChanged(string resultText)
        {
            this.FinalDataFeedStateString = resultText;
            this.OnDataFeedConnectStateChanged?.Invoke(resultText);
        }

        /// <summary>
        /// On a miss the out value is null and the result is false.
        /// </summary>
        public bool TryGetBroker(string brokerKey, out BaseBroker.BaseBroker broker)
        {
            BrokerConnectState state;
            if (_connStateList.TryGetValue(brokerKey, out state))
            {
                broker = state.Broker;
                return true;
            }

            broker = null;
            return false;
        }
        public bool ContainsBroker(string brokerKey)
        {
            return _connStateList.ContainsKey(brokerKey);
        }

        protected OrderAccountGroupList _orderAccountList = new OrderAccountGroupList();
        /// <summary>
        /// Returns null when no group has that name.
        /// </summary>
        public OrderAccountGroup OrderAccountGroup(string groupName)
        {
            OrderAccountGroup group;
            if (_orderAccountList.TryGetValue(groupName, out group))
            {
                return group;
            }
            return null;
        }
        /// <summary>
        /// Looks the name up in AllList rather than in a single group; returns null when it is
        /// absent.
        /// </summary>
        public OrderAccountInfo OrderAccount(string name)
        {
            OrderAccountInfo info;
            if (_orderAccountList.AllList.TryGetValue(name, out info))
            {
                return info;
            }

            return null;
        }
        public OrderAccountGroupList OrderAccountList
        {
            get
            {
                return _orderAccountList;
            }
            // Raises OnAccountGroup on assignment; LoadRegistry changes the list in place and
            // raises the event itself.
            private set
            {
                _orderAccountList = value;
                OnAccountGroup?.Invoke(_orderAccountList);
            }
        }
        public event AccountGroupEvent OnAccountGroup;
        public virtual void MakeAllOrderAccountList(BaseBroker.BaseBroker broker)
        {
            _orderAccountList.MakeAllList(broker);
        }

        protected List<AccRec> _accList = new List<AccRec>();
        public List<AccRec> AccList
        {
            get
            {
                return _accList;
            }
        }

        protected OrderGroupList.OrderGroupList _orderGroupList = new OrderGroupList.OrderGroupList();
        public OrderGroupList.OrderGroupList OrderGroupList
        {
            get
            {
                return _orderGroupList;
            }
            private set
            {
                _orderGroupList = value;
            }
        }
        /// <summary>
        /// TryGetValue leaves group null on a miss, so a missing key returns null.
        /// </summary>
        public OrderGroup OrderGroup(string key)
        {
            OrderGroup group = null;
            _orderGroupList.TryGetValue(key, out group);
            return group;
        }
        /// <summary>
        /// Returns null when either the group key or the symbol inside that group is missing.
        /// </summary>
        public OrderSetting OrderSetting(string key, string symbol)
        {
            OrderGroup group = null;
            OrderSetting setting = null;
            if (_orderGroupList.TryGetValue(key, out group))
            {
                group.TryGetValue(symbol, out setting);
            }

            return setting;
        }
        public string[] OrderModeNames
        {
            get
            {
                var names = _orderGroupList.Keys;
                return names.ToArray();
            }
        }
        /// <summary>
        /// Base answer is false with an empty YM; a subclass that supports switch-month modes
        /// overrides it.
        /// </summary>
        public virtual bool TryGetSwitchMonthModeYM(string mod, out string YM)
        {
            YM = "";
            return false;
        }


        protected LogSetting _logSetting = new LogSetting("");
        public LogSetting LogSetting
        {
            get
            {
                return _logSetting;
            }
        }
        /// <summary>
        /// All three log helpers need _logger, which LoadLogger sets; the parameterless constructor
        /// alone does not call it.
        /// </summary>
        public void InfoLog(string txt)
        {
            _logger.Info(txt);
        }
        public void WarningLog(string txt)
        {
            _logger.Warn(txt);
        }
        public void ErrorLog(string txt)
        {
            _logger.Error(txt);
        }

        protected PriceMultipleGroup _priceMultipleGroup = new PriceMultipleGroup();

        protected InventoryGroup _inventoryGrop = new InventoryGroup();
        public InventoryGroup InventoryGroup
        {
            get
            {
                return _inventoryGrop;
            }
        }
        /// <summary>
        /// Runs under _lock, like the other inventory changes, so it cannot overlap SetInventory,
        /// UpdateInventory or SaveInventoryState on another thread.
        /// </summary>
        public void ClearEmptyInventory()
        {
            lock (_lock)
            {
                this.InventoryGroup.ClearQty0();
            }
        }
        public void ClearAllInventory()
        {
            lock (_lock)
            {
                this.InventoryGroup.Clear();
            }
        }
        /// <summary>
        /// Looks up the entry by account key, symbol code and kind. A new entry is added with the
        /// given quantity and not saved here; an existing one gets the new symbol and quantity and
        /// is saved at once.
        /// </summary>
        public virtual void SetInventory(AccRec acct, Symbol symbol, InventoryKind kind, int qty = 0)
        {
            lock (_lock)
            {
                var find = InventoryGroup.GetInventoryState(acct.AccKey, symbol.SymbolCode, kind);
                if (find == null)
                {
                    find = new InventoryState(this, acct, symbol, kind, qty);
                    InventoryGroup.AddInventory(find);

                }
                else
                {
                    find.Symbol = symbol;
                    find.SetQuantity(qty);
                    SaveInventoryState();
                }
            }

        }
        /// <summary>
        /// For a spread order (the order has a second side and the symbol a second leg) it splits
        /// into two nested calls. Example: qty 3 with O_Side1 Buy and O_Side2 Sell gives +3 on the
        /// first leg and -3 on the second; with equal sides both legs get +3. The nested calls take
        /// _lock again, which Monitor allows on the same thread.
        /// </summary>
        public void UpdateInventory(AccRec acct, Symbol symbol, InventoryKind kind, int qty, Order originOrder = null)
        {
            lock (_lock)
            {
                if (originOrder != null && originOrder.O_Side2 != OrderSide.None && symbol.Side2 != BrokerSymbolSide2.None)
                {
                    var symbol_1 = new Symbol(symbol.M_Code, symbol.M_Exchange, symbol.Market, symbol.Cate);
                    var q1 = qty;

                    UpdateInventory(acct, symbol_1, kind, q1, originOrder);

                    var symbol_2 = new Symbol(symbol.M_Code2, symbol.M_Exchange, symbol.Market, symbol.Cate2);
                    var q2 = originOrder.O_Side1 == originOrder.O_Side2 ? qty : -qty;

                    UpdateInventory(acct, symbol_2, kind, q2, originOrder);
                    return;
                }

                // Errors here are logged and not rethrown, so a caller cannot tell a failed update
                // from a successful one.
                try
                {
                    var state = InventoryGroup.GetInventoryState(acct.AccKey, symbol.SymbolCode, kind);
                    if (state == null)
                    {
                        state = new InventoryState(this, acct, symbol, kind, 0);
                        InventoryGroup.AddInventory(state);
                    }

                    // The BS field shows B only for a positive qty; zero and negative quantities
                    // both log as S.
                    InfoLog(string.Format("寫入庫存資訊({0}Setting): Acct={1}, Symbol={2},BS={3} ,Qty={4}",
                        Type, acct.AccKey, symbol.SymbolCode, qty > 0 ? "B" : "S", qty));

                    state.Symbol = symbol;
                    this.UpdateInventoryQuantity(state, qty, originOrder);
                    SaveInventoryState();
                }
                catch (Exception e)
                {
                    ErrorLog("寫入庫存資訊錯誤:" + e.Message + "|" + e.GetSimplifiedStackTrace());
                }
            }
        }
        /// <summary>
        /// Hook for how a change is applied; the base version adds qty to the state with false as
        /// the second argument.
        /// </summary>
        protected virtual void UpdateInventoryQuantity(InventoryState state, int qty, Order order = null)
        {
            state.AddQuantity(qty, false);
        }

        public virtual void ChangeInventoryKey(InventoryState state, AccRec newAcct, Symbol newSymbol, InventoryKind newKind)
        {
            lock (_lock)
            {
                InventoryGroup.ChangeInventoryKey(state, newAcct, newSymbol, newKind);
            }
        }
        public virtual InventoryState GetInventoryState(string acct, string symbol, InventoryKind kind)
        {
            return InventoryGroup.GetInventoryState(acct, symbol, kind);
        }

        private bool _loadInventorying = false;
        /// <summary>
        /// Each value name has the form account/symbol/kind and its value is the quantity, so
        /// "ACC/SYM/1" with value "2" gives kind 1 and qty 2. A name without exactly three parts,
        /// or with a kind that is not an integer, is skipped; a quantity that does not parse
        /// becomes 0.
        /// </summary>
        private void LoadInventoryState()
        {
            // While this flag is set, OnInventoryCollectionChanged does not save, so adding each
            // loaded entry does not rewrite the key.
            _loadInventorying = true;
            var key = _regInventoryKey;
            var names = key.GetValueNames();
            InventoryGroup.Clear();
            foreach (var name in names)
            {
                try
                {
                    var infos = name.Split(new char[] { '/' });
                    if (infos.Length != 3) continue;

                    int kind;
                    if (!int.TryParse(infos[2], out kind)) continue;

                    int qty;
                    if (!int.TryParse(key.GetValue(name)?.ToString(), out qty)) qty = 0;

                    var acct = AccRec.FetchAccRec(infos[0]);
                    // The symbol is rebuilt from its code alone, with a null exchange, market FT
                    // and category TX.
                    var symbol = new Symbol(infos[1], null, MarketType.FT, CommodityCategory.TX);
                    SetInventory(acct, symbol, (InventoryKind)kind, qty);
                }
                catch (Exception e)
                {
                    // A failing entry is logged as a warning and the loop goes on to the next
                    // name.
                    WarningLog("載入庫存失敗，原因:" + e.Message);
                }
            }
            _loadInventorying = false;
        }
        /// <summary>
        /// Deletes every value whose name no longer matches an inventory Key, then writes
        /// RealQuantity for each entry. LoadInventoryState reads these names back by splitting them
        /// on '/'.
        /// </summary>
        public void SaveInventoryState()
        {
            lock (_lock)
            {
                var key = _regInventoryKey;
                var names = key.GetValueNames();
                var list = InventoryGroup.InventoryList;
                foreach (var name in names)
                {
                    if( list.Any(o=>o.Key == name) == false)
                    {
                        key.DeleteValue(name);
                    }
                }

                foreach (var item in list)
                {
                    key.SetValue(item.Key, item.RealQuantity);
                }
            }
        }
        /// <summary>
        /// Ignores which entries were added or removed and rewrites the whole list.
        /// </summary>
        private void OnInventoryCollectionChanged(InventoryState[] adds, InventoryState[] removes)
        {
            if (_loadInventorying == false)
            {
                SaveInventoryState();
            }
        }
        /// <summary>
        /// Adds RealQuantity over all accounts and kinds whose symbol code matches: entries of +2
        /// and -1 give 1, and no match gives 0.
        /// </summary>
        public int OutPutSymbolQtyByName(string TargetSymbolName)
        {
            lock (_lock)
            {
                int returnQty = 0;
                foreach (var item in InventoryGroup.InventoryList)
                {
                    if (item.Symbol.SymbolCode == TargetSymbolName)
                    {
                        returnQty += item.RealQuantity;
                    }
                }
                return returnQty;

            }
        }

        protected CommonSetting _commonSetting = new CommonSetting();
        public CommonSetting Common
        {
            get
            {
                return _commonSetting;
            }
        }

        public AppSetting AppSetting
        {
            get
            {
                return _appSetting;
            }
        }

        protected SymbolGroupList _symbolGroupList = new SymbolGroupList();
        public SymbolGroupList SymbolGroupList
        {
            get
            {
                return _symbolGroupList;
            }
            private set
            {
                _symbolGroupList = value;
            }
        }
        /// <summary>
        /// Returns null when no group exists for the mode.
        /// </summary>
        public SymbolGroup.SymbolGroup GetSymbolGroup(string mode)
        {
            SymbolGroup.SymbolGroup group = null;
            _symbolGroupList.TryGetValue(mode, out group);
            return group;
        }



        protected StrikePriceModeGroup _strikePriceModeGroup = new StrikePriceModeGroup();
        public StrikePriceModeGroup StrikePriceModelGroup
        {
            get
            {
                return _strikePriceModeGroup;
            }
            private set
            {
                _strikePriceModeGroup = value;
            }
        }
        /// <summary>
        /// Returns null when the mode name is not found.
        /// </summary>
        public StrikePriceMode GetStrikePriceMode(string modeName)
        {
            StrikePriceMode mode = null;
            _strikePriceModeGroup.TryGetValue(modeName, out mode);
            return mode;
        }

        protected SwitchMonthGroupList _switchMonthGroupList = new SwitchMonthGroupList();
        public SwitchMonthGroupList SwitchMonthGroupList
        {
            get
            {
                return _switchMonthGroupList;
            }
            private set
            {
                _switchMonthGroupList = value;
            }
        }

        protected SwitchInventoryGroup _switchInventoryGroup = new SwitchInventoryGroup();
        public SwitchInventory GetSwitchtInventory(string account, string symbol)
        {
            // Returns the first entry with that account and symbol; what a miss gives depends on
            // SwitchInventoryGroup.Find.
            return _switchInventoryGroup.Find(m => m.Account == account && m.Symbol == symbol);
        }
        protected InventoryCommonSetting _inventoryCommonSetting = new InventoryCommonSetting();

        public InventoryCommonSetting InventoryCommonSetting
        {
            get
            {
                return _inventoryCommonSetting;
            }
        }

        public SwitchInventoryGroup SwitchInventoryGroup
        {
            get
            {
                return _switchInventoryGroup;
            }
            private set
            {
                _switchInventoryGroup = value;
            }
        }

        protected OptionPriceParamList _optionPriceParamList = new OptionPriceParamList();
        public OptionPriceParamList OptionPriceParamList
        {
            get
            {
                return _optionPriceParamList;
            }
            private set
            {
                _optionPriceParamList = value;
            }
        }
        /// <summary>
        /// Returns null when the mode is not found.
        /// </summary>
        public OptionPriceParam GetOptionPriceParam(string mode)
        {
            OptionPriceParam optionMath = null;
            _optionPriceParamList.TryGetValue(mode, out optionMath);
            return optionMath;
        }
        /// <summary>
        /// Loads log settings and reloads the logger first, so a stored LogPath takes effect. It
        /// then reads root values, alarms, the hook, the per-type values and finally inventory.
        /// </summary>
        public virtual void LoadRegistry()
        {
            LoadLogInformation();
            LoadLogger();

            var config = _regRoot;
            var val = config.GetValue("ReconnectEnable");
            bool b;

            if (bool.TryParse(val?.ToString(), out b))
            {
                ReconnectEnable = b;
            }

            int second;
            // A missing or unparsable value becomes 10 and is written back at once.
            val = config.GetValue("ReconnectWaitSeconds");
            if (int.TryParse(val?.ToString(), out second))
            {
                ReconnectWaitSeconds = second;
            }
            else
            {
                ReconnectWaitSeconds = 10;
                config.SetValue("ReconnectWaitSeconds", ReconnectWaitSeconds);
            }

            // A stored value below 10 shows a notice for 5000 ms and is raised to 10: a stored 5
            // becomes 10 and 10 is saved.
            if (ReconnectWaitSeconds < 10)
            {
                NotificationManager.Information(string.Format("斷線重連秒數設定值有誤 (您的設定為: {0} 秒)\n此版本需設定為至少 10 秒", ReconnectWaitSeconds), 5000);
                ReconnectWaitSeconds = 10;
                config.SetValue("ReconnectWaitSeconds", ReconnectWaitSeconds);
            }

            val = config.GetValue("EnableClearOrder");
            if (bool.TryParse(val?.ToString(), out b))
            {
                this.EnableClearOrder = b;
            }

            // A missing value gives an empty string, not null.
            this.TimeToClearOrder = config.GetValue("TimeToClearOrder")?.ToString() ?? "";
            LoadAlarm();

            var reg = _regKey;
            // Runs with the per-type key after alarms are loaded and before connections, accounts
            // and groups.
            LoadRegistryHook(reg);
            var value = reg.GetValue("Connect");
            if (value != null)
            {
                var str = value.ToString();
                try
                {
                    // Reads JSON first and uses an empty list if that gives null. When parsing
                    // throws, it falls back to FromString on the list already in place.
                    _connInfoList = JsonHelper.Deserialize<BrokerConnectInformationList>(str);
                    if (_connInfoList == null) _connInfoList = new BrokerConnectInformationList();
                }
                catch (Exception)
                {
                    _connInfoList.FromString(value.ToString());
                }
            }

            value = reg.GetValue("OrderAccount");
            if (value != null)
            {
                _orderAccountList.FromString(value.ToString());
                // The list was changed in place, so the private setter did not run; the event is
                // raised here instead.
                OnAccountGroup?.Invoke(_orderAccountList);
            }

            LoadAccList();


            value = reg.GetValue("OrderGroup");
            InfoLog(string.Format("Load Registry[OrderGroup]: {0}", value));
            if (value != null)
            {
                try
                {
                    _orderGroupList.FromString(value.ToString());
                }
                catch (Exception ee)
                {
                    // On a parse error the user is asked Yes or No. Yes deletes the stored value
                    // and resets the groups to empty. No rethrows, which ends LoadRegistry before
                    // price multiples, symbol groups and inventory are loaded and makes the
                    // constructor throw.
                    var answer = System.Windows.Forms.MessageBox.Show("您的委託參數模組讀取發生錯誤，有可能是以下情況所導致:\n" +
                                                 "(1).使用MC9的資料進行匯入\n" +
                                                 "(2).將.Reg檔直接已下單機內的匯入功能匯入\n" +
                                                 "是否刪除錯誤的模組資料?(若不進行刪除，下單機將發生錯誤)", "資料錯誤", MessageBoxButtons.YesNo);
                    if (answer == DialogResult.Yes)
                    {
                        reg.DeleteValue("OrderGroup");
                        _orderGroupList.FromString("");
                    }
                    else
                    {
                        throw ee;
                    }
                }


            }

            value = reg.GetValue("PriceMultiple");
            if (value != null)
            {
                _priceMultipleGroup.FromString(value.ToString());
            }


            value = reg.GetValue("SymbolGroup");
            if (value != null)
            {
                _symbolGroupList.FromString(value.ToString());
            }

            // CommonSetting is loaded before AppSend because the default AppSetting below takes
            // SendApp from it.
            value = reg.GetValue("CommonSetting");
            if (value != null)
            {
                _commonSetting.FromString(value.ToString());
            }

            // AppSend lives under the root key, not the per-type key, like the static AppSetting
            // it fills.
            value = config.GetValue("AppSend");
            if (value != null)
            {
                _appSetting.FromString(value.ToString());
            }
            else
            {
                //當有版本更新,使用外掛送單功能的人要執行setting的初始化
                _appSetting = new AppSetting();
                _appSetting.AppSend = _commonSetting.SendApp;
            }

            value = reg.GetValue("InventoryCommon");
            if (value != null)
            {
                _inventoryCommonSetting.FromString(value.ToString());
            }


            value = reg.GetValue("Log");
            if (value != null)
            {
                _logSetting.FromString(value.ToString());
            }

            value = config.GetValue("WriteWashLog");
            if (value != null)
            {
                // Only the exact text "True" enables it; SaveRegistry writes the bool, which
                // stores that text.
                this.WriteWashLog = ((string)value == "True") ? true : false;
            }
            else
            {
                this.WriteWashLog = false;
            }

            // Runs last so that the entries it adds use settings already loaded above.
            LoadInventoryState();
            // Copies the flag into the global singleton; SaveRegistry does the same after saving.
            GlobalData.GlobalData.GetInstance().IsWriteWashLog = WriteWashLog;
        }

        public event SettingWrittenLog OnSettingWrittenLog;
        /// <summary>
        /// Unsubscribes from the old logger first, so the handler is not attached twice when
        /// GetInstance returns the same logger. The path is LogPath when it is set and
        /// DefaultLogPath otherwise.
        /// </summary>
        private void LoadLogger()
        {
            if (_logger != null)
            {
                _logger.OnWritten -= Logger_OnWritten;
            }

            string path;
            if (string.IsNullOrEmpty(this.LogPath))
            {
                path = this.DefaultLogPath;
            }
            else
            {
                path = this.LogPath;
            }
            // IntPtr.Size is 8 in a 64-bit process, so the logger name ends in x64 there and in
            // x86 otherwise.
            string bit = IntPtr.Size == 8 ? "x64" : "x86";
            _logger = MCLogger.GetInstance("PELRATOR_" + bit, path, 500);
            _logger.OnWritten += Logger_OnWritten;
        }
        /// <summary>
        /// Adds this setting's Type to each written log entry and forwards it to
        /// OnSettingWrittenLog.
        /// </summary>
        private void Logger_OnWritten(LogInfo info)
        {
            OnSettingWrittenLog?.Invoke(this.Type, info.Type, info.Channel, info.Path, info.OrigMsg, info.LogMsg);
        }

        /// <summary>
        /// A missing LogPath keeps the current value; a missing or unparsable LogKeepDays becomes
        /// 0.
        /// </summary>
        public void LoadLogInformation()
        {
            RegistryKey config = this._regRoot;

            var logPath = config.GetValue("LogPath");
            if (logPath != null)
            {
                this.LogPath = logPath.ToString();
            }
            int keepDays = 0;
            var keepDaysValue = config.GetValue("LogKeepDays");
            if (int.TryParse(keepDaysValue?.ToString(), out keepDays))
            {
                this.LogKeepDays = keepDays;
            }
            else
            {
                this.LogKeepDays = 0;
            }
        }
        /// <summary>
        /// Only the exact text "True" sets AppSend to true; any other stored text sets false, and a
        /// missing value changes nothing.
        /// </summary>
        public void LoadAppSend()
        {
            var val = _regRoot.GetValue("AppSend");
            if (val != null)
            {
                AppSetting.AppSend = ((string)val == "True") ? true : false;
            }
        }
        public void LoadWriteWashLog()
        {
            var val = _regRoot.GetValue("WriteWashLog");
            if (val != null)
            {
                this.WriteWashLog = ((string)val == "True") ? true : false;
            }
        }
        /// <summary>
        /// Each value name under AccList is one account's persisted string; the values themselves
        /// are empty and not read.
        /// </summary>
        public void LoadAccList()
        {
            var reg = _regAccListKey;
            _accList.Clear();
            foreach (var name in reg.GetValueNames())
            {
                _accList.Add(AccRec.FetchAccRec(name));
            }
        }
        /// <summary>
        /// Removes every value, then writes each account's PersistentString as a name with an empty
        /// value. Errors while deleting are ignored, and the list is copied to an array first, so
        /// changes to it during the writes do not break the loop.
        /// </summary>
        public void SaveAccList()
        {
            var reg = _regAccListKey;
            try
            {
                var names = reg.GetValueNames();
                foreach (var name in names)
                {
                    reg.DeleteValue(name);
                }
            }
            catch (Exception) { }

            if (_accList != null)
            {
                var items = _accList.ToArray();
                foreach (var item in items)
                {
                    reg.SetValue(item.PersistentString, "");
                }
            }

        }



        /// <summary>
        /// Extension point for subclass values under the per-type key; the base version does
        /// nothing.
        /// </summary>
        protected virtual void LoadRegistryHook(RegistryKey key)
        {

        }


        /// <summary>
        /// Writes reconnect, clear-order and log values to the root key and the collections to the
        /// per-type key. Inventory and accounts go to their own subkeys. The logger is reloaded so
        /// a changed LogPath takes effect, and OnSaveRegData is raised only after everything is
        /// written.
        /// </summary>
        public virtual void SaveRegistry()
        {
            var config = _regRoot;
            config.SetValue("LogPath", this.LogPath);
            config.SetValue("LogKeepDays", this.LogKeepDays);
            config.SetValue("WriteWashLog", this.WriteWashLog);
            config.SetValue("ReconnectEnable", this.ReconnectEnable);
            config.SetValue("ReconnectWaitSeconds", this.ReconnectWaitSeconds);

            config.SetValue("EnableClearOrder", this.EnableClearOrder);
            config.SetValue("TimeToClearOrder", this.TimeToClearOrder);
            var reg = _regKey;
            SaveInventoryState();
            SaveAlarm();
            // Saved as JSON, the first form LoadRegistry tries when reading it.
            reg.SetValue("Connect", JsonHelper.Serialize<BrokerConnectInformationList>(_connInfoList));
            reg.SetValue("OrderAccount", _orderAccountList.ToString());
            SaveAccList();
            WarningLog("Save Registry [OrderGroup]: " + _orderGroupList.ToString());
            reg.SetValue("OrderGroup", _orderGroupList.ToString());
            reg.SetValue("PriceMultiple", _priceMultipleGroup.ToString());
            reg.SetValue("SymbolGroup", _symbolGroupList.ToString());
            reg.SetValue("CommonSetting", _commonSetting.ToString());
            config.SetValue("AppSend", _appSetting.ToString());
            reg.SetValue("Log", _logSetting.ToString());
            reg.SetValue("InventoryCommon", _inventoryCommonSetting.ToString());
            // Runs after all base values are written and before the logger reload and
            // OnSaveRegData.
            SaveRegistryHook(reg);
            LoadLogger();
            GlobalData.GlobalData.GetInstance().IsWriteWashLog = WriteWashLog;

            OnSaveRegData?.Invoke();
        }
        protected virtual void SaveRegistryHook(RegistryKey key)
        {

        }


        /// <summary>
        /// The indexer replaces any entry already stored for the same orderID; listeners get add =
        /// true with the new data.
        /// </summary>
        public void OnBeginWashOrder(int orderID, WashParamViewModel washParam)
        {
            WashParamModels[orderID] = washParam;
            OnWashParamChanged?.Invoke(true, orderID, washParam);
        }
        /// <summary>
        /// The event is raised with add = false even when no entry existed for orderID.
        /// </summary>
        public void OnCancelWashOrder(int orderID)
        {
            WashParamModels.Remove(orderID);
            OnWashParamChanged?.Invoke(false, orderID, null);
        }

        public KwayCollections.ThreadSafeDictionary<int, WashParamViewModel> WashParamModels = new KwayCollections.ThreadSafeDictionary<int, WashParamViewModel>();

        public event DisconnectBrokerEvent OnDisconnectBroker;
        internal void DisconnectBroker(string[] brokers)
        {
            OnDisconnectBroker?.Invoke(brokers);
        }

        public event DataFeedConnectStateChanged OnDataFeedConnectStateChanged;


        /// <summary>
        /// Does nothing for a null or disposed form. While the form lock is set and checkLock is
        /// true, it shows a warning for 5000 ms instead. A form already open is restored and
        /// brought to front rather than shown again.
        /// </summary>
        protected void ShowDialogAndBringToFront(Form form, bool checkLock = true, bool useOtherUIThread = false)
        {
            if (form == null || form.IsDisposed)
            {
                form = null;
                return;
            }

            if (checkLock && _FORM_LOCK)
            {
                NotificationManager.Warning("為了避免修改參數, 影響 [執行中的策略], 所以您必須:\n[結束正在執行的策略] 或 [手動切斷連線]", 5000);
                return;
            }

            form.TopMost = true;
            if (CheckFormOpen(form))
            {
                form.WindowState = FormWindowState.Normal;
                form.BringToFront();
            }
            else
            {
                try
                {
                    if (useOtherUIThread)
                    {
                       
                        // Invoke waits for the delegate, and ShowDialog waits until the dialog
                        // closes, so the caller stays blocked until then; the dialog's messages
                        // run on the side thread.
                        _sideUIThread?.Invoke(new Action(() =>
                        {
                            form.ShowDialog();
                        }));
                    }
                    else
                    {
                        form.ShowDialog();
                    }
                }
                catch (Exception e)
                {
                    // Errors from showing the form are logged, not passed on to the caller.
                    ErrorLog("產生未知錯誤: " + e.Message+"\n"+e.GetSimplifiedStackTrace());
                }
            }
        }

        protected void ShowAndBringToFront(Form form, bool noParent = false)
        {
            if (form == null || form.IsDisposed)
            {
                form = null;
                return;
            }

            // Turning TopMost on and then back to its old value raises the form above other
            // windows without leaving it topmost.
            var b = form.TopMost;
            form.TopMost = true;
            form.TopMost = b;
            if (CheckFormOpen(form))
            {
                form.WindowState = FormWindowState.Normal;
                form.Visible = true;
                form.BringToFront();
            }
            else
            {
                try
                {
                    if (noParent)
                    {
                        // The form is shown from the side thread's message loop; Invoke returns
                        // once Show returns, because Show does not wait for the form to close.
                        _sideUIThread?.Invoke(new Action(() =>
                        {
                            form.Show();
                        }));
                    }
                    else
                    {
                        form.Show();
                    }
                }
                catch (Exception e)
                {
                    ErrorLog("產生未知錯誤: " + e.Message + "\n" + e.GetSimplifiedStackTrace());
                }
            }
        }

        /// <summary>
        /// Unlike the Form overloads, this leaves Topmost set to true and has no lock check.
        /// </summary>
        protected void ShowAndBringToFront(Window window)
        {
            if (window == null) return;

            window.Topmost = true;
            if (CheckFormOpen(window))
            {
                window.Visibility = Visibility.Visible;
            }
            else
            {
                try
                {
                    window.Show();
                }
                catch (Exception e)
                {
                    ErrorLog("產生未知錯誤: " + e.Message + "\n" + e.GetSimplifiedStackTrace());
                }
            }
        }

        /// <summary>
        /// Compares the form with each entry of Application.OpenForms using Equals.
        /// </summary>
        private bool CheckFormOpen(Form form)
        {
            foreach (var openForm in System.Windows.Forms.Application.OpenForms)
            {
                if (openForm.Equals(form))
                {
                    return true;
                }
            }

            return false;
        }
        private bool CheckFormOpen(Window window)
        {
            var forms = System.Windows.Forms.Application.OpenForms; 
            if (forms == null) return false;

            foreach (var openForm in forms)
            {
                if (openForm.Equals(window))
                {
                    return true;
                }
            }

            return false;
        }


        /// <summary>
        /// Static, so the lock applies to every instance at once.
        /// </summary>
        public static void LockFormOpen(bool enable)
        {
            _FORM_LOCK = enable;
        }


        /// <summary>
        /// The label depends only on the global StrategyPermissions flag.
        /// </summary>
        protected string GetStrategyIconName()
        {
            if (!GlobalData.GlobalData.GetInstance().StrategyPermissions)
            {
                return "策略管家(無權限)";
            }

            return "策略管家";
        }

        #region IDisposable Support
        /// <summary>
        /// The instance leaves the shared settings set, so no sync saves into its closed keys. Only
        /// the account-list key and the per-type key are closed here. The root key and the
        /// inventory key are left as they are.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                // The finalizer passes false, so it only marks the instance disposed and closes no
                // keys.
                if (disposing)
                {
                    UnregisterSetting(this);
                    if (_regAccListKey != null)
                    {
                        _regAccListKey.Close();
                    }
                    if (_regKey != null)
                    {
                        _regKey.Close();
                    }
                }

                disposedValue = true;
            }
        }

        /// <summary>
        /// Removes the instance from the shared set before Dispose(false), because that path does
        /// not unregister it.
        /// </summary>
        ~BaseSetting()
        {
            UnregisterSetting(this);
            Dispose(false);
        }

        // 加入這個程式碼的目的在正確實作可處置的模式。
        public void Dispose()
        {
            // 請勿變更這個程式碼。在以上的 Dispose(bool disposing) 中輸入清除程式碼。
            Dispose(true);
        }


        /// <summary>
        /// Once true, later Dispose calls do nothing.
        /// </summary>
        private bool disposedValue = false; // 偵測多餘的呼叫
        #endregion
    }
}
