/*
 * Runs a trading-strategy management window that shows live strategies, the same strategies
 * grouped by master symbol, incomplete orders, shelving action rules and shelving logs. The
 * strategy and rule dictionaries are passed into the constructor and shared with the outer module,
 * which reports changes through the public Update/Add/Mod/Delete methods; those methods marshal
 * onto the dispatcher and raise PropertyChanged so bindings re-read freshly built collections.
 * InitializeRegistry must be called after construction: it points _regKey at the root's Strategy
 * subkey and loads rules, saved strategies and the permission setting from there. A background
 * thread started in the constructor ticks about once a second. On each tick it re-sorts the profit
 * ranking every ten seconds, aggregates each master-symbol group, prunes old logs every twelve
 * hours and saves the strategies to the registry. Sorting panels edit working copies and restore
 * cached settings when closed without applying.
 */
using Core.Strategy.Properties;
using ExtLib.PropertyChanged;
using KwayCollections;
using KwayExceptionLib;
using KWTools.JsonSupport;
using Microsoft.Win32;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Markup;

namespace Core.Strategy
{
    #region 介面

    public partial class StrategyWindow : Window, INotifyPropertyChanged, IDisposable
    {
        #region 內部事件

        /// <summary>
        /// Raised only through InfoLog, which puts a fixed tag in front of every message; with no
        /// subscriber the message is dropped.
        /// </summary>
        public delegate void OnStrategyWindowLogEvent(string msg);

        /// <summary>
        /// Raised only through ErrorLog with the same tag prefix, mostly from catch blocks that log
        /// and carry on.
        /// </summary>
        public delegate void OnStrategyWindowErrorLogEvent(string msg);

        public event OnStrategyWindowLogEvent OnStrategyWindowLog;

        public event OnStrategyWindowErrorLogEvent OnStrategyWindowErrorLog;

        /// <summary>
        /// The item is passed by ref so a handler can replace it. KeepRefreshThread passes a local
        /// copy, so a replacement changes what that tick aggregates and notifies, but not the entry
        /// stored in the dictionary.
        /// </summary>
        public delegate void UpdateMasterSymbolStrategyData(ref MasterSymbolStrategyViewItem item);

        /// <summary>
        /// 提供更新外部資料至item功能的事件，主要是更新 MasterSymbolStrategyViewItems -> GetAggregatedProfit
        /// </summary>
        public event UpdateMasterSymbolStrategyData OnNeedUpdateMasterSymbolStrategyData;

        /// <summary>
        /// Invoked from LoadREG after the restored item is already in the shared dictionary. A
        /// handler that replaces the reference changes what is added to the master-symbol view, but
        /// not the dictionary entry.
        /// </summary>
        public delegate void RegistStrategyItemEvents(ref StrategyItem item);

        public event RegistStrategyItemEvents OnRegistStrategyItemEvents;

        #endregion 內部事件

        #region Member

        /// <summary>
        /// Changed only through the property setter, which writes the registry before this field;
        /// if the registry write throws, the field keeps its old value.
        /// </summary>
        private bool _closePELRATORWhenPermissionError;

        /// <summary>
        /// Persisted as a value on _regKey. Before InitializeRegistry has set _regKey, SetValue
        /// throws inside the try. The failure is logged, and neither the field nor the bindings
        /// change.
        /// </summary>
        public bool ClosePELRATORWhenPermissionError
        {
            get { return _closePELRATORWhenPermissionError; }
            set
            {
                InfoLog($"更新設定[當偵測到權限異常時，關閉下單機連線] = {value}");
                try
                {
                    _regKey.SetValue("ClosePELRATORWhenPermissionError", value);
                    _closePELRATORWhenPermissionError = value;
                    PropertyChanged?.InvokeExt(this, new PropertyChangedEventArgs("ClosePELRATORWhenPermissionError"));
                }
                catch (Exception ex)
                {
                    ErrorLog($"更新設定[當偵測到權限異常時，關閉下單機連線]發生錯誤:{ex.Message}|{ex.GetSimplifiedStackTrace()}");
                }
            }
        }

        /// <summary>
        /// Chooses one of two caption texts from the flag. The attribute ties the caption to the
        /// flag property so it is shown again when the flag changes.
        /// </summary>
        [ChangeDependOn("ClosePELRATORWhenPermissionError")]
        public string ClosePELRATORWhenPermissionError_Caption
        {
            get
            {
                if (!ClosePELRATORWhenPermissionError)
                {
                    return "∟無法取得有效的策略管理權限時，將會關閉策略管理功能，委託單將依MC訊號正常委託至券商。";
                }
                else
                {
                    return "∟無法取得有效的策略管理權限時，將會關閉下單機連線，避免MC訊號持續送單。";
                }
            }
        }

        /// <summary>
        /// Normally set through UpdateVersionString, which assigns it on the dispatcher thread.
        /// </summary>
        private string _versionString = "";

        public string VersionString
        {
            get { return _versionString; }
            set
            {
                _versionString = value;
                PropertyChanged?.InvokeExt(this, new PropertyChangedEventArgs("VersionString"));
            }
        }

        /// <summary>
        /// Opening copies the working criteria into the cache. Closing copies the cache back into
        /// the working list, so any edits made without pressing the sort button are dropped.
        /// SortRank_Burron_Click refreshes the cache before closing, so on that path the restore
        /// changes nothing. The constructor's initial false copies the empty cache into the empty
        /// list.
        /// </summary>
        private bool _rankSortPanelOpen;

        public bool RankSortPanelOpen
        {
            get
            {
                return _rankSortPanelOpen;
            }
            set
            {
                _rankSortPanelOpen = value;
                if (value == true)
                {
                    RankSortListCopyDataTo(ProfitRankSortItems, _profitRankSortItemsCache);
                }
                else
                {
                    RankSortListCopyDataTo(_profitRankSortItemsCache, ProfitRankSortItems);
                }

                PropertyChanged?.InvokeExt(this, new PropertyChangedEventArgs("RankSortPanelOpen"));
            }
        }

        /// <summary>
        /// Shared storage owned by the outer module. It stays null when the constructor receives a
        /// dictionary of another type, and StrategyItems then returns an empty collection.
        /// </summary>
        private ThreadSafeDictionary<string, StrategyItem> _strategyItems;

        /// <summary>
        /// Each read builds a new snapshot of the shared values. Raising "StrategyItems" therefore
        /// makes bindings pick up additions and removals, and changes made to the returned
        /// collection never reach the dictionary.
        /// </summary>
        public ICollection<StrategyItem> StrategyItems
        {
            get
            {
                if (_strategyItems != null)
                {
                    return new ObservableCollection<StrategyItem>(_strategyItems.Values);
                }
                else
                {
                    return new ObservableCollection<StrategyItem>();
                }
            }
        }

        /// <summary>
        /// Guards the master-symbol dictionary between the refresh thread's aggregation loop and
        /// the UI-thread paths that add or clear groups.
        /// </summary>
        private readonly object _masterSymbolStrategyViewItemLocker = new object();
        /// <summary>
        /// Keyed by master symbol name; each value holds the strategies that share that name plus
        /// aggregates filled by KeepRefreshThread.
        /// </summary>
        private FTSDictionary<string, MasterSymbolStrategyViewItem> _masterSymbolStrategyViewItems = new FTSDictionary<string, MasterSymbolStrategyViewItem>(10000, true);
        /// <summary>
        /// Returns a snapshot of the groups. The guard tests the strategy dictionary, so the grid
        /// stays empty until a shared strategy dictionary is in place.
        /// </summary>
        public ICollection<MasterSymbolStrategyViewItem> MasterSymbolStrategyViewItems
        {
            get
            {
                if (_strategyItems != null)
                {
                    return new ObservableCollection<MasterSymbolStrategyViewItem>(_masterSymbolStrategyViewItems.Values);
                }
                return new ObservableCollection<MasterSymbolStrategyViewItem>();
            }
        }

        /// <summary>
        /// Number of incomplete orders per linked strategy symbol; AddIncompleteOrderViewItem
        /// increments it and DeleteIncompleteOrderViewItem decrements it.
        /// </summary>
        private FTSDictionary<string, int> _incompleteCounts = new FTSDictionary<string, int>(10000, true);
        /// <summary>
        /// Incomplete orders keyed by OrderID; this is the source for the IncompleteOrders view.
        /// </summary>
        private FTSDictionary<int, IncompleteOrderViewItem> _incompleteOrders = new FTSDictionary<int, IncompleteOrderViewItem>(10000, true);

        /// <summary>
        /// Yields the orders in the reverse of the dictionary's enumeration order. When a filter
        /// string is applied, an order is kept if the ToString of any column bound by a simple
        /// property path contains that string, case-sensitively. For example, with the filter "TX",
        /// a row whose bound symbol column reads "TXF" is kept. The break after the first match
        /// keeps a row from being added twice. A path that is not a direct property of the order
        /// gives null and never matches. An exception while testing one order leaves that order
        /// out.
        /// </summary>
        public ICollection<IncompleteOrderViewItem> IncompleteOrders
        {
            get
            {
                if (_incompleteOrders != null)
                {
                    if (string.IsNullOrEmpty(_lastIncompleteFilterString))
                    {
                        return new ObservableCollection<IncompleteOrderViewItem>(_incompleteOrders.Values.Reverse());
                    }
                    else
                    {
                        ObservableCollection<IncompleteOrderViewItem> filteredOrders = new ObservableCollection<IncompleteOrderViewItem>();
                        foreach (IncompleteOrderViewItem order in _incompleteOrders.Values.Reverse())
                        {
                            try
                            {
                                foreach (DataGridColumn col in IncompleteOrderDatagrid.Columns)
                                {
                                    if (col is System.Windows.Controls.DataGridBoundColumn)
                                    {
                                        if ((col as DataGridBoundColumn).Binding is Binding)
                                        {
                                            string propertyName = ((col as DataGridBoundColumn).Binding as Binding).Path.Path;
                                            var value = order.GetType().GetProperty(propertyName)?.GetValue(order, null);
                                            if (value != null && value.ToString().Contains(_lastIncompleteFilterString))
                                            {
                                                filteredOrders.Add(order);
                                                break;
                                            }
                                        }
                                    }
                                }
                            }
                            catch
                            {
                                //不處理
                            }
                        }
                        return filteredOrders;
                    }
                }
                else
                {
                    return new ObservableCollection<IncompleteOrderViewItem>();
                }
            }
        }

        /// <summary>
        /// Shared rule storage keyed by rule name; the same dictionary is edited here and read by
        /// the outer module.
        /// </summary>
        private IDictionary<string, RulePair> _actionRules;

        /// <summary>
        /// Builds a sorted copy of the rules on every read. Descending order is made by reversing
        /// the ascending result, so rules that tie also appear in reverse of their ascending order.
        /// </summary>
        public ObservableCollection<RulePair> ActionRules
        {
            get
            {
                List<RulePair> rules = new List<RulePair>(_actionRules.Values);
                Comparison<RulePair> comp = null;

                switch (ActionRuleSortMethod)
                {
                    case EActionRuleSortMethod.ByName:
                        comp = new Comparison<RulePair>((rl, rr) => rl.RuleName.CompareTo(rr.RuleName)); /*規則名稱排序*/
                        break;

                    case EActionRuleSortMethod.ByOnShelves:
                        // Compares unit type, then on-shelve direction, then on-value. For
                        // example, two rules of the same unit type and direction with on-values 5
                        // and 3 place the 3 first.
                        comp = new Comparison<RulePair>((rl, rr) =>
                        {
                            int k = rl.StrategyUnitType.CompareTo(rr.StrategyUnitType);
                            if (k != 0)
                            {
                                return k;
                            }

                            k = rl.OnShelveDirection.CompareTo(rr.OnShelveDirection);
                            if (k != 0)
                            {
                                return k;
                            }

                            k = rl.OnValue.CompareTo(rr.OnValue);
                            return k;
                        }); /*上架條件排序*/
                        break;

                    case EActionRuleSortMethod.ByOffShelves:
                        // Same three-level ordering as the on-shelves case, using the off-shelve
                        // direction and off-value instead.
                        comp = new Comparison<RulePair>((rl, rr) =>
                        {
                            int k = rl.StrategyUnitType.CompareTo(rr.StrategyUnitType);
                            if (k != 0)
                            {
                                return k;
                            }

                            k = rl.OffShelveDirection.CompareTo(rr.OffShelveDirection);
                            if (k != 0)
                            {
                                return k;
                            }

                            k = rl.OffValue.CompareTo(rr.OffValue);
                            return k;
                        }); /*下架條件排序*/
                        break;

                    default:
                        break;
                }
                rules.Sort(comp);
                if (ActionRuleSortDirection == SortDirection.Descending)
                {
                    rules.Reverse();
                }
                return new ObservableCollection<RulePair>(rules);
            }
        }

        private bool _strategySortPanelOpen;

        /// <summary>
        /// Opening stores the current method and direction as the fallback. Closing puts them back,
        /// so picks made in the panel are discarded unless ActionRuleSort_Button_Click has updated
        /// the caches first.
        /// </summary>
        public bool StrategySortPanelOpen
        {
            get
            {
                return _strategySortPanelOpen;
            }
            set
            {
                _strategySortPanelOpen = value;
                if (value == true)
                {
                    _actionRuleSortDirectionCache = this.ActionRuleSortDirection;
                    _actionRuleSortMethodCache = this.ActionRuleSortMethod;
                }
                else
                {
                    this.ActionRuleSortDirection = _actionRuleSortDirectionCache;
                    this.ActionRuleSortMethod = _actionRuleSortMethodCache;
                }

                PropertyChanged?.InvokeExt(this, new PropertyChangedEventArgs("StrategySortPanelOpen"));
            }
        }

        /// <summary>
        /// Last applied sort direction; StrategySortCover_MouseDown compares against it to detect
        /// unapplied changes.
        /// </summary>
        private SortDirection _actionRuleSortDirectionCache;
        private SortDirection _actionRuleSortDirection;

        public SortDirection ActionRuleSortDirection
        {
            get
            {
                return _actionRuleSortDirection;
            }
            set
            {
                _actionRuleSortDirection = value;
                PropertyChanged?.InvokeExt(this, new PropertyChangedEventArgs("ActionRuleSortDirection"));
            }
        }

        /// <summary>
        /// Last applied sort method; used in the same way as the direction cache.
        /// </summary>
        private EActionRuleSortMethod _actionRuleSortMethodCache;
        private EActionRuleSortMethod _actionRuleSortMethod;

        public EActionRuleSortMethod ActionRuleSortMethod
        {
            get
            {
                return _actionRuleSortMethod;
            }
            set
            {
                _actionRuleSortMethod = value;
                PropertyChanged?.InvokeExt(this, new PropertyChangedEventArgs("ActionRuleSortMethod"));
            }
        }

        /// <summary>
        /// Serialises changes to the log collection between InsertShelvesLog and
        /// RefreshObsoleteShelvesLog; both already run on the dispatcher.
        /// </summary>
        private readonly object _shelvesLogItemLocker = new object();
        /// <summary>
        /// Replaced by LoadShelvesLog during construction; the collection view is created
        /// afterwards, so it wraps the loaded list.
        /// </summary>
        private ObservableCollection<ShelvesLogItem> _shelvesLogItems = new ObservableCollection<ShelvesLogItem>();

        public ObservableCollection<ShelvesLogItem> ShelvesLogItems
        {
            get { return _shelvesLogItems; }
            set
            {
                _shelvesLogItems = value;
                PropertyChanged?.InvokeExt(this, new PropertyChangedEventArgs("ShelvesLogItems"));
            }
        }

        /// <summary>
        /// Inclusive date range for the log filter; only the Date parts are compared, and
        /// DatePicker_SelectedDateChanged updates both ends.
        /// </summary>
        private DateTime _shelvesLogStartDate = DateTime.Now.AddDays(-7);
        private DateTime _shelvesLogEndDate = DateTime.Now;

        private ICollectionView _shelvesLogCollectionView;

        /// <summary>
        /// Every read calls Refresh first, so raising a change for this property re-applies the
        /// date filter to the current items.
        /// </summary>
        public ICollectionView ShelvesLogCollectionView
        {
            get
            {
                _shelvesLogCollectionView?.Refresh();
                return _shelvesLogCollectionView;
            }
            set
            {
                _shelvesLogCollectionView = value;
                PropertyChanged?.InvokeExt(this, new PropertyChangedEventArgs("ShelvesLogCollectionView"));
            }
        }

        /// <summary>
        /// Lists every value of the sort-column enum, for the picker that feeds
        /// NowSelectedRankSortColumn.
        /// </summary>
        public IEnumerable<EProfitRankSortColumn> ProfitRankSortTypeList
        {
            get
            {
                return Enum.GetValues(typeof(EProfitRankSortColumn)).Cast<EProfitRankSortColumn>();
            }
        }

        [ChangeDependOn("StrategyItems")]
        public ObservableCollection<StrategyItem> StrategyItemCollectionForRank
        {
            get
            {
                List<StrategyItem> items = new List<StrategyItem>(StrategyItems);
                Comparison<StrategyItem> comp = null;

                comp = new Comparison<StrategyItem>((rl, rr) =>
                {
                    int k = 0;

                    foreach (ProfitRankSortItem item in ProfitRankSortItems)
                    {
                        switch (item.ProfitRankSortColumn)
                        {
                            case EProfitRankSortColumn.Name:
                                k = rl.StrategySymbol.CompareTo(rr.StrategySymbol);
                                if (k != 0)
                                {
                                    if (item.RankSortDirection == SortDirection.Descending) k *= -1;
                                    return k;
                                }
                                break;

                            case EProfitRankSortColumn.AvgTrade:
                                k = rl.AvgTrade.CompareTo(rr.AvgTrade);
                                if (k != 0)
                                {
                                    if (item.RankSortDirection == SortDirection.Descending) k *= -1;
                                    return k;
                                }
                                break;

                            case EProfitRankSortColumn.DD:
                                k = rl.DD.CompareTo(rr.DD);
                                if (k != 0)
                                {
                                    if (item.RankSortDirection == SortDirection.Descending) k *= -1;
                                    return k;
                                }
                                break;

                            case EProfitRankSortColumn.MDD:
                                k = rl.MDD.CompareTo(rr.MDD);
                                if (k != 0)
                                {
                                    if (item.RankSortDirection == SortDirection.Descending) k *= -1;
                                    return k;
                                }
                                break;

                            case EProfitRankSortColumn.NetProfit:
                                k = rl.NetProfit.CompareTo(rr.NetProfit);
                                if (k != 0)
                                {
                                    if (item.RankSortDirection == SortDirection.Descending) k *= -1;
                                    return k;
                                }
                                break;

                            case EProfitRankSortColumn.ProfitFactor:
                                k = rl.ProfitFactor.CompareTo(rr.ProfitFactor);
                                if (k != 0)
                                {
                                    if (item.RankSortDirection == SortDirection.Descending) k *= -1;
                                    return k;
                                }
                                break;

                            case EProfitRankSortColumn.TotalTrades:
                                k = rl.TotalTrades.CompareTo(rr.TotalTrades);
                                if (k != 0)
                                {
                                    if (item.RankSortDirection == SortDirection.Descending) k *= -1;
                                    return k;
                                }
                                break;

                            case EProfitRankSortColumn.Win:
                                k = rl.Win.CompareTo(rr.Win);
                                if (k != 0)
                                {
                                    if (item.RankSortDirection == SortDirection.Descending) k *= -1;
                                    return k;
                                }
                                break;

                            default:
                                break;
                        }
                    }

                    return k;
                });
                items.Sort(comp);
                LastProfitRankRefreshTime = DateTime.Now;
                return new ObservableCollection<StrategyItem>(items);
            }
        }

        /// <summary>
        /// Criteria last applied with the sort button; restored into the working list whenever the
        /// rank panel closes.
        /// </summary>
        private ObservableCollection<ProfitRankSortItem> _profitRankSortItemsCache = new ObservableCollection<ProfitRankSortItem>();

        /// <summary>
        /// Working criteria edited in the panel and read by the rank comparer; the add handler
        /// keeps it to at most three entries.
        /// </summary>
        private ObservableCollection<ProfitRankSortItem> _profitRankSortItems = new ObservableCollection<ProfitRankSortItem>();

        public ObservableCollection<ProfitRankSortItem> ProfitRankSortItems
        {
            get { return _profitRankSortItems; }
            set
            {
                _profitRankSortItems = value;
                PropertyChanged?.InvokeExt(this, new PropertyChangedEventArgs("ProfitRankSortItems"));
            }
        }

        /// <summary>
        /// Column currently chosen in the panel; AddRankSortItem_Button_Click builds the new
        /// criterion from it.
        /// </summary>
        private EProfitRankSortColumn _nowSelectedRankSortColumn;

        public EProfitRankSortColumn NowSelectedRankSortColumn
        {
            get { return _nowSelectedRankSortColumn; }
            set
            {
                _nowSelectedRankSortColumn = value;
                PropertyChanged?.InvokeExt(this, new PropertyChangedEventArgs("NowSelectedRankSortColumn"));
            }
        }

        /// <summary>
        /// Written both by the rank getter and by the refresh thread, and read by the refresh
        /// thread to decide when ten seconds have passed.
        /// </summary>
        private DateTime _lastProfitRankRefreshTime = DateTime.Now;

        [ChangeDependOn("StrategyItemCollectionForRank")]
        public DateTime LastProfitRankRefreshTime
        {
            get { return _lastProfitRankRefreshTime; }
            set
            {
                _lastProfitRankRefreshTime = value;
                PropertyChanged?.InvokeExt(this, new PropertyChangedEventArgs("LastProfitRankRefreshTime"));
            }
        }

        [ChangeDependOn("StrategyItemCollectionForRank")]
        [ChangeDependOn("LastProfitRankRefreshTime")]
        public string LastProfitRankRefreshTimeString
        {
            get
            {
                return "每10秒更新排序，最後排序時間為 " + _lastProfitRankRefreshTime.ToString("yyyy/MM/dd HH:mm:ss");
            }
        }

        /// <summary>
        /// After InitializeRegistry, _regKey is the Strategy subkey under the root, and every saved
        /// value and subkey lives below it.
        /// </summary>
        private string _root;
        private string _regPath;
        private RegistryKey _regRoot;
        private RegistryKey _regKey;

        /// <summary>
        /// Debounce state for the order filter. The text box writes the current text and its time,
        /// and UpdateIncompleteOrderFilter promotes the text to _lastIncompleteFilterString, which
        /// IncompleteOrders reads.
        /// </summary>
        private DateTime _lastUpdateIncompleteFilterStringTime = DateTime.Now;
        private string _lastIncompleteFilterString = "";
        private string _currentfilterString = "";
        private Thread _updateIncompleteFilterThread;

        #endregion Member

        #region INotifyPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion INotifyPropertyChanged

        /// <summary>
        /// 建構式
        /// 警告，記得在建構完成後，呼叫 InitializeRegistry
        /// </summary>
        /// <param name="datasource">使用共享緩存，參考策略管理模組</param>
        /// <param name="actionRules">使用共享緩存，參考策略管理模組</param>
        public StrategyWindow(IDictionary<string, StrategyItem> datasource, IDictionary<string, RulePair> actionRules)
        {
            // The two panel flags are set to false before any data is attached, so their setters
            // run their restore paths on empty lists and default caches.
            InitializeComponent();
            this.DataContext = this;
            this.RankSortPanelOpen = false;
            this.StrategySortPanelOpen = false;

            // The `as` cast keeps the shared instance itself, so later changes made by the outer
            // module show up here.
            _strategyItems = datasource as ThreadSafeDictionary<string, StrategyItem>;
            _actionRules = actionRules;
            // Runs before the collection view is created because it replaces _shelvesLogItems; a
            // view made first would wrap the discarded empty collection.
            LoadShelvesLog();

            // Loops for the lifetime of the process; as a background thread it does not keep the
            // application alive.
            new Thread(KeepRefreshThread)
            {
                IsBackground = true
            }.Start();

            this.ShelvesLogCollectionView = CollectionViewSource.GetDefaultView(this.ShelvesLogItems);
            // Keeps a log whose date lies within the chosen range, both ends included. A log
            // written late on the end day still shows, because only dates are compared.
            this.ShelvesLogCollectionView.Filter = item =>
            {
                ShelvesLogItem log = item as ShelvesLogItem;
                if (log.LogTime.Date >= _shelvesLogStartDate.Date && log.LogTime.Date <= _shelvesLogEndDate.Date)
                {
                    return true;
                }

                return false;
            };
        }

        #region Public

        /// <summary>
        /// Only writes the strategies to the registry; the refresh and filter threads keep running.
        /// </summary>
        public void Dispose()
        {
            SaveStrategyItemsToREG();
        }

        /// <summary>
        /// 初始化視窗時，須先初始化此登錄檔
        /// </summary>
        /// <param name="root">登錄檔根目錄</param>
        public void InitializeRegistry(string root)
        {
            // Creates or opens the root key under HKEY_CURRENT_USER and returns early if it
            // cannot. In that case _regKey stays null and nothing is loaded.
            InfoLog("初始化Reg資料");

            _root = root;
            _regRoot = Registry.CurrentUser.CreateSubKey(_root);
            if (_regRoot == null)
            {
                return;
            }

            _regPath = (root + "\\");
            _regKey = Registry.CurrentUser.CreateSubKey(_regPath);
            if (_regKey == null)
            {
                return;
            }

            // Moves _regKey to the Strategy child, so LoadREG, the savers, the rule deleter and
            // the permission setting all work below it.
            _regKey = _regKey.CreateSubKey("Strategy");
            LoadREG();

            // Makes the rule list read the rules that LoadREG just merged in.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("ActionRules"));
        }

        /// <summary>
        /// 外部更新了共用內存中的StrategyItems資料時，可呼叫此方法以更新顯示
        /// </summary>
        public void UpdateStrategyItemViewModels()
        {
            // Dispatcher.Invoke is synchronous, so the caller waits until bindings have re-read
            // both snapshots; on the UI thread it runs inline.
            this.Dispatcher?.Invoke(() =>
            {
                try
                {
                    PropertyChanged?.InvokeExt(this, new PropertyChangedEventArgs("StrategyItems"));
                    PropertyChanged?.InvokeExt(this, new PropertyChangedEventArgs("MasterSymbolStrategyViewItems"));
                }
                catch (Exception ex)
                {
                    ErrorLog("更新畫面失敗，原因:" + ex.Message + "|" + ex.GetSimplifiedStackTrace());
                }
            });
        }

        /// <summary>
        /// 外部更新了共用內存中的incompleteOrder資料時，可呼叫此方法以更新顯示
        /// </summary>
        public void UpdateFromIncompleteOrder()
        {
            // Re-reading IncompleteOrders also re-applies the current filter string.
            this.Dispatcher?.Invoke(() =>
            {
                try
                {
                    PropertyChanged?.InvokeExt(this, new PropertyChangedEventArgs("IncompleteOrders"));
                }
                catch (Exception ex)
                {
                    ErrorLog("更新畫面失敗，原因:" + ex.Message + "|" + ex.GetSimplifiedStackTrace());
                }
            });
        }

        public void AddMasterSymbolStrategyViewItems(StrategyItem strategyItem)
        {
            // The first strategy with a given master symbol creates the group. Strategies are
            // appended without a duplicate check, which is why the refresh handler clears the
            // dictionary before re-adding and LoadREG skips symbols already present. The refresh
            // handler calls this while holding the same lock on the UI thread, and that works
            // because the lock is re-entrant and Invoke runs inline there.
            this.Dispatcher?.Invoke(() =>
            {
                lock (_masterSymbolStrategyViewItemLocker)
                {
                    if (!_masterSymbolStrategyViewItems.TryGetValue(strategyItem.MasterSymbolName, out var item))
                    {
                        _masterSymbolStrategyViewItems[strategyItem.MasterSymbolName] = new MasterSymbolStrategyViewItem();
                    }
                    item = _masterSymbolStrategyViewItems[strategyItem.MasterSymbolName];
                    item.MasterSymbolName = strategyItem.MasterSymbolName;
                    item.StrategyItems.Add(strategyItem);
                }
            });
        }

        /// <summary>
        /// 將EditRuleWindow的彈出功能暴露到外部來被控制
        /// </summary>
        /// <param name="usageType"></param>
        /// <param name="sample"></param>
        public void OpenRuleEditWindow(EAutoShelvesSettingWindowUsageType usageType, RulePair sample = null)
        {
            // Shows the dialog until it is cancelled or yields a rule that may be stored. When a
            // New or Copy rule collides with an existing name and the user declines to overwrite,
            // the dialog reopens with the built rule as the sample, so the input is kept.
            // Cancelling returns with nothing changed.
            if (sample == null)
            {
                sample = new RulePair();
            }
            while (true)
            {
                AutoShelvesSettingWindow wnd = new AutoShelvesSettingWindow(sample, usageType)
                {
                    Topmost = true
                };
                wnd.ShowDialog();

                if (wnd.DialogResult == true)
                {
                    // In Edit mode the old name is removed from memory and the registry before the
                    // new rule is built. A renamed rule therefore leaves no entry under its old
                    // name, and the overwrite prompt never applies to edits.
                    if (usageType == EAutoShelvesSettingWindowUsageType.Edit)
                    {
                        if (_actionRules.ContainsKey(sample.RuleName))
                        {
                            _actionRules.Remove(sample.RuleName);
                        }
                        DeleteREG_Rule(sample.RuleName);
                    }
                    sample = wnd.BuildRule();

                    if (_actionRules.ContainsKey(sample.RuleName) && usageType != EAutoShelvesSettingWindowUsageType.Edit)
                    {
                        if (MessageBox.Show("該策略已經存在，請問需要覆蓋嗎?", "覆蓋警告", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                        {
                            break;
                        }
                    }
                    else
                    {
                        break;
                    }
                }
                else
                {
                    return;
                }
            }

            // The rule is stored by its own name, then every rule is written back to the registry,
            // not just this one.
            _actionRules[sample.RuleName] = sample;
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("ActionRules"));
            SaveActionRulesToREG();
        }

        /// <summary>
        /// 外層邏輯引擎檢查到有異常，可請求此視窗關閉
        /// </summary>
        public void CallWindowClose()
        {
            // Close raises Closing. When Window_Closing handles that event it cancels the close
            // and hides the window instead, so the same instance can be shown again.
            this.Dispatcher.Invoke(() =>
            {
                this.Close();
            });
        }

        /// <summary>
        /// 外層邏輯引擎增加了一筆上下架紀錄，可請求此視窗串接新資料
        /// </summary>
        /// <param name="log"></param>
        public void InsertShelvesLog(ShelvesLogItem log)
        {
            // Appends on the UI thread under the log lock. The new entry is not written to the log
            // file here.
            this.Dispatcher?.Invoke(new Action(() =>
            {
                lock (_shelvesLogItemLocker)
                {
                    _shelvesLogItems.Add(log);
                    PropertyChanged?.InvokeExt(this, new PropertyChangedEventArgs("ShelvesLogCollectionView"));
                }
            }));
        }

        /// <summary>
        /// Copies the stored count into the strategy, using 0 when the symbol has no count entry. A
        /// symbol that is not in the shared dictionary is ignored.
        /// </summary>
        public void RefreshStrategyItemIncompleteCount(string strategySymbol)
        {
            if (_strategyItems.ContainsKey(strategySymbol))
            {
                if (_incompleteCounts.ContainsKey(strategySymbol))
                {
                    _strategyItems[strategySymbol].IncompleteCount = _incompleteCounts[strategySymbol];
                }
                else
                {
                    _strategyItems[strategySymbol].IncompleteCount = 0;
                }
            }
        }

        /// <summary>
        /// Resets the group's count and sums the counts of every strategy with that master symbol.
        /// For example, strategies with 2 and 1 incomplete orders give the group 3. It reads the
        /// strategies' own counts, so those must be refreshed first.
        /// </summary>
        public void RefreshMasterSymbolIncompleteCount(string masterSymbol)
        {
            if (_masterSymbolStrategyViewItems.ContainsKey(masterSymbol))
            {
                _masterSymbolStrategyViewItems[masterSymbol].IncompleteCount = 0;
                foreach (StrategyItem item in this.StrategyItems.Where(Item => Item.MasterSymbolName == masterSymbol))
                {
                    _masterSymbolStrategyViewItems[masterSymbol].IncompleteCount += item.IncompleteCount;
                }
            }
        }

        public void AddIncompleteOrderViewItem(IncompleteOrderViewItem[] data)
        {
            // For each order it stores the order, increments its strategy's count and refreshes
            // that strategy. It then refreshes the group named by the order's MC_SymbolName. Two
            // new orders linked to the same strategy raise its count by 2.
            this.Dispatcher?.Invoke(() =>
            {
                foreach (var item in data)
                {
                    _incompleteOrders.Add(item.OrderID, item);

                    if (!_incompleteCounts.ContainsKey(item.LinkStrategySymbol))
                    {
                        _incompleteCounts.Add(item.LinkStrategySymbol, 0);
                    }
                    _incompleteCounts[item.LinkStrategySymbol] += 1;

                    RefreshStrategyItemIncompleteCount(item.LinkStrategySymbol);
                    RefreshMasterSymbolIncompleteCount(item.MC_SymbolName);
                }

                PropertyChanged?.InvokeExt(this, new PropertyChangedEventArgs("StrategyItems"));
                PropertyChanged?.InvokeExt(this, new PropertyChangedEventArgs("IncompleteOrders"));

                UpdateFromIncompleteOrder();
            });
        }

        public void ModIncompleteOrderViewItem(IncompleteOrderViewItem[] data)
        {
            this.Dispatcher?.Invoke(() =>
            {
                // Replaces orders whose id is already known and ignores unknown ids. Incomplete
                // counts are left as they are.
                foreach (var item in data)
                {
                    if (_incompleteOrders.ContainsKey(item.OrderID))
                    {
                        _incompleteOrders.Remove(item.OrderID);
                        _incompleteOrders.Add(item.OrderID, item);
                    }
                }

                UpdateFromIncompleteOrder();
            });
        }

        public void DeleteIncompleteOrderViewItem(int[] idx)
        {
            // Removes known orders, decrements the linked strategy's count, and refreshes both the
            // strategy and its group. Ids that are not present are skipped.
            this.Dispatcher?.Invoke(() =>
            {
                foreach (var i in idx)
                {
                    if (_incompleteOrders.ContainsKey(i))
                    {
                        var orderItem = _incompleteOrders[i];
                        _incompleteOrders.Remove(i);

                        if (_incompleteCounts.ContainsKey(orderItem.LinkStrategySymbol))
                        {
                            _incompleteCounts[orderItem.LinkStrategySymbol] -= 1;
                        }

                        RefreshStrategyItemIncompleteCount(orderItem.LinkStrategySymbol);
                        RefreshMasterSymbolIncompleteCount(orderItem.MC_SymbolName);
                    }
                }

                UpdateFromIncompleteOrder();
            });
        }

        public void UpdateVersionString(string msg)
        {
            // Marshals to the dispatcher so the outer module can call it from any thread.
            this.Dispatcher?.Invoke(() =>
            {
                this.VersionString = msg;
            });
        }

        #endregion Public

        #region Private

        /// <summary>
        /// Adds the window's tag before forwarding the message to OnStrategyWindowLog.
        /// </summary>
        private void InfoLog(string msg)
        {
            OnStrategyWindowLog?.Invoke(string.Format("[策略上下架]:{0}", msg));
        }

        /// <summary>
        /// Adds the same tag before forwarding the message to OnStrategyWindowErrorLog.
        /// </summary>
        private void ErrorLog(string msg)
        {
            OnStrategyWindowErrorLog?.Invoke(string.Format("[策略上下架]:{0}", msg));
        }

        /// <summary>
        /// 自動刪除14天前的日誌
        /// </summary>
        private void RefreshObsoleteShelvesLog()
        {
            // Removes entries whose date is more than 14 whole days before today: one dated 14
            // days ago stays, one dated 15 days ago goes. Matches are collected first because
            // removing from the collection while enumerating it would throw.
            this.Dispatcher?.Invoke(new Action(() =>
            {
                lock (_shelvesLogItemLocker)
                {
                    List<ShelvesLogItem> rec = new List<ShelvesLogItem>();
                    foreach (ShelvesLogItem item in _shelvesLogItems)
                    {
                        if ((DateTime.Now.Date - item.LogTime.Date).TotalDays > 14)
                        {
                            rec.Add(item);
                        }
                    }
                    foreach (ShelvesLogItem item in rec)
                    {
                        _shelvesLogItems.Remove(item);
                    }
                    if (rec.Count > 0)
                    {
                        PropertyChanged?.InvokeExt(this, new PropertyChangedEventArgs("ShelvesLogCollectionView"));
                    }
                }
            }));

            // Whether the file is rewritten depends on the storage class's own check. The rewrite
            // takes the in-memory collection as pruned above, and runs outside the dispatcher and
            // the lock.
            if (ShelvesLogStorageFile.CheckNeedDeleteObsoleteShelvesLogInFile())
            {
                InfoLog("刪除過期的上下架紀錄");
                ShelvesLogStorageFile.ReWriteShelvesLogFile(_shelvesLogItems);
            }
        }

        private void LoadShelvesLog()
        {
            // Sets the date pickers to the default seven-day range, then replaces the log
            // collection with the entries loaded from file.
            this.Dispatcher?.Invoke(new Action(() =>
            {
                StartLogDate_DatePicker.SelectedDate = DateTime.Now.AddDays(-7).Date;
                EndLogDate_DatePicker.SelectedDate = DateTime.Now.Date;
                _shelvesLogItems = new ObservableCollection<ShelvesLogItem>(ShelvesLogStorageFile.LoadShelvesLogToList());
            }));
        }

        private void SaveStrategyItemsToREG()
        {
            // Holds the shared dictionary's lock so the outer module cannot change it while each
            // item writes itself under _regKey; called every refresh tick and on Dispose.
            lock (_strategyItems.Lock)
            {
                foreach (var item in _strategyItems)
                {
                    item.Value.SaveDataToREG(_regKey);
                }
            }
        }

        private void SaveActionRulesToREG()
        {
            // Each rule is stored as a JSON string value, named after its dictionary key, under
            // the ActionRules subkey. A failure on one rule is logged and the loop moves on to the
            // next.
            foreach (var item in _actionRules)
            {
                try
                {
                    InfoLog(string.Format("儲存Reg資料:key={0}", item.Key));
                    string serializedData = JsonHelper.Serialize(item.Value);
                    using (RegistryKey ruleKey = _regKey.CreateSubKey("ActionRules"))
                        ruleKey.SetValue(item.Key, serializedData);
                }
                catch (Exception ex)
                {
                    ErrorLog("儲存Reg錯誤:" + ex.Message + "|" + ex.GetSimplifiedStackTrace());
                }
            }
        }

        /// <summary>
        /// 複製排序List
        /// </summary>
        /// <param name="source"></param>
        /// <param name="target"></param>
        private void RankSortListCopyDataTo(ObservableCollection<ProfitRankSortItem> source, ObservableCollection<ProfitRankSortItem> target)
        {
            if (source == null)
            {
                return;
            }

            if (target == null)
            {
                target = new ObservableCollection<ProfitRankSortItem>();
            }

            target.Clear();

            foreach (ProfitRankSortItem rankItem in source)
            {
                ProfitRankSortItem info = new ProfitRankSortItem();
                rankItem.CopyTo(ref info);
                target.Add(info);
            }
        }

        /// <summary>
        /// 比較兩個Rank List是否相同
        /// </summary>
        /// <param name="source"></param>
        /// <param name="target"></param>
        /// <returns></returns>
        private bool CheckRankSortListDataEqual(ObservableCollection<ProfitRankSortItem> source, ObservableCollection<ProfitRankSortItem> target)
        {
            if (source.Count != target.Count)
            {
                return false;
            }

            for (int i = 0; i < source.Count; i++)
            {
                if (!ProfitRankSortItem.DataEqual(source[i], target[i]))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Loads stored rules into the shared dictionary by name, replacing same-named entries and
        /// keeping rules that are not stored. It then restores saved strategies and reads the
        /// permission setting. CreateSubKey makes missing subkeys, so a first run finds them empty.
        /// This runs both from InitializeRegistry and after a rule is deleted.
        /// </summary>
        private void LoadREG()
        {
            InfoLog("讀取上下架規則");
            RegistryKey regKey = _regKey.CreateSubKey("ActionRules");
            string[] names = regKey.GetValueNames();
            foreach (var name in names)
            {
                try
                {
                    InfoLog("解析上下架規則資料:" + regKey.GetValue(name, "").ToString());
                    // A value that fails to deserialize is logged, and that rule is not loaded.
                    _actionRules[name] = JsonHelper.Deserialize<RulePair>(regKey.GetValue(name, "").ToString());
                }
                catch (Exception ex)
                {
                    ErrorLog("解析Reg資料錯誤:" + ex.Message + "|" + ex.GetSimplifiedStackTrace());
                }
            }

            InfoLog("還原策略狀態");
            regKey.Close();
            // Each value under StrategyItem holds one strategy as JSON, which is deserialized into
            // a data object and copied into a new StrategyItem.
            regKey = _regKey.CreateSubKey("StrategyItem");
            names = regKey.GetValueNames();
            lock (_strategyItems.Lock)
            {
                foreach (var name in names)
                {
                    try
                    {
                        string strV_Data = regKey.GetValue(name, "") as string;
                        StrategyItem strategyItem = new StrategyItem();
                        strategyItem.SetValueByStrategyItemDataObject(JsonConvert.DeserializeObject<StrategyItem_DataObject>(strV_Data));
                        // A strategy already live (loaded before or built from its signals) is
                        // kept: a reload, as after deleting a rule, neither replaces it nor adds it
                        // to the master-symbol view again.
                        if (_strategyItems.ContainsKey(strategyItem.StrategySymbol))
                            continue;
                        _strategyItems[strategyItem.StrategySymbol] = strategyItem;
                        // Handlers run while the shared dictionary's lock is held, so they must
                        // not wait on another thread that needs that lock.
                        OnRegistStrategyItemEvents?.Invoke(ref strategyItem);
                        AddMasterSymbolStrategyViewItems(strategyItem);

                        /*用於更新Binding到未平倉清單的數量，refresh多次但其實只有第一次有作用*/
                        RefreshStrategyItemIncompleteCount(strategyItem.StrategySymbol);
                        RefreshMasterSymbolIncompleteCount(strategyItem.MasterSymbolName);

                        // Runs once for each restored strategy; Dispatcher.Invoke makes a call
                        // from a non-UI thread wait until the refresh has run.
                        UpdateStrategyItemViewModels();
                    }
                    catch (Exception ex)
                    {
                        ErrorLog("解析Reg資料錯誤:" + ex.Message + "|" + ex.GetSimplifiedStackTrace());
                    }
                }
            }

            regKey.Close();

            InfoLog("讀取環境設定");
            // SetValue with a bool stores its text, "True" or "False". A stored value therefore
            // reads back as a string, and anything other than "True" becomes false. A missing
            // value defaults to true and is written.
            object regRes = _regKey.GetValue("ClosePELRATORWhenPermissionError");
            if (regRes == null)
            {
                regRes = true;
                _regKey.SetValue("ClosePELRATORWhenPermissionError", regRes);
            }
            else
            {
                if ((regRes as string) == "True")
                {
                    regRes = true;
                }
                else
                {
                    regRes = false;
                }
            }
            InfoLog($"讀取[偵測權限異常時，關閉下單機連線] = {regRes}");

            // Assigning through the property writes the value back to the registry and notifies
            // the caption.
            ClosePELRATORWhenPermissionError = (bool)regRes;
        }

        private void DeleteREG_Rule(string ruleName)
        {
            // Deletes the value only when its name matches the rule name exactly, using
            // case-sensitive ==; when nothing matches, the key is unchanged.
            InfoLog(string.Format("刪除Reg資料:{0}", ruleName));
            using RegistryKey ruleKey = _regKey.CreateSubKey("ActionRules");
            string[] valueNames = ruleKey.GetValueNames();
            foreach (string strName in valueNames)
            {
                if (strName == ruleName)
                {
                    ruleKey.DeleteValue(strName);
                }
            }
            InfoLog("刪除Reg完成");
        }

        private void KeepRefreshThread()
        {
            // Starting 24 hours in the past makes the 12-hour log prune run on the first tick.
            DateTime refreshTimer = DateTime.Now.AddHours(-24);
            while (true) /*以1秒間隔檢查*/
            {
                Thread.Sleep(1000);
                try
                {
                    // The timestamp is set before the event, and the rank getter sets it again
                    // when bindings re-read, so the next re-sort comes about ten seconds later.
                    if ((DateTime.Now - LastProfitRankRefreshTime).TotalSeconds >= 10)
                    {
                        LastProfitRankRefreshTime = DateTime.Now;
                        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("StrategyItemCollectionForRank"));
                    }

                    // The lock keeps groups from being added or cleared while they are enumerated.
                    lock (_masterSymbolStrategyViewItemLocker)
                    {
                        foreach (var item in _masterSymbolStrategyViewItems)
                        {
                            // DateTime.MinValue is the starting point, so a group with no
                            // strategies reports MinValue. Positions are summed, so sub-strategies
                            // at +1 and -2 give the group -1.
                            DateTime lastUpdateDateTime = new DateTime();

                            MasterSymbolStrategyViewItem viewItem = item.Value;
                            OnNeedUpdateMasterSymbolStrategyData?.Invoke(ref viewItem);

                            int subPosition = 0;
                            foreach (StrategyItem subStrategyItem in viewItem.StrategyItems)
                            {
                                subPosition += subStrategyItem.MarketPosition;
                                if(subStrategyItem.LastUpdateDateTime > lastUpdateDateTime)
                                    lastUpdateDateTime = subStrategyItem.LastUpdateDateTime;
                            }
                            viewItem.StrategyPosition = subPosition;
                            viewItem.LastUpdateDateTime = lastUpdateDateTime;

                            // BeginInvoke queues the notification without waiting. Invoke would
                            // block this thread while it holds the lock, and
                            // AddMasterSymbolStrategyViewItems takes the same lock on the UI
                            // thread.
                            this.Dispatcher?.BeginInvoke(new Action(() =>
                            {
                                viewItem.CallPropertyChanged("StrategyItems");
                            }));
                        }
                    }

                    // Prunes old logs once every 12 hours after the first run.
                    if ((DateTime.Now - refreshTimer).TotalHours >= 12)
                    {
                        RefreshObsoleteShelvesLog();
                        refreshTimer = DateTime.Now;
                    }

                    // Writes every strategy to the registry on each tick.
                    SaveStrategyItemsToREG();
                }
                catch (Exception ex)
                {
                    ErrorLog("定時更新資訊流程失敗:" + ex.Message + "|" + ex.GetSimplifiedStackTrace());
                }
            }
        }

        #endregion Private

        #region Event

        private void TitleBar_MouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // DragMove throws unless the left mouse button is down, for example on a right
                // click, so the error is logged instead of propagating.
                this.DragMove();
            }
            catch (Exception ex)
            {
                ErrorLog("Windows元件錯誤，訊息:" + ex.Message + "|" + ex.GetSimplifiedStackTrace());
            }
        }

        private void Maxmized(object sender, RoutedEventArgs e)
        {
            // Toggles between maximized and normal.
            if (this.WindowState == WindowState.Maximized)
            {
                WindowState = WindowState.Normal;
            }
            else
            {
                WindowState = WindowState.Maximized;
            }
        }

        private void Minimized(object sender, RoutedEventArgs e)
        {
            WindowState = WindowState.Minimized;
        }

        private void Close(object sender, RoutedEventArgs e)
        {
            // Goes through Window.Close, so the closing handler decides the outcome.
            this.Close();
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // Cancelling the close and hiding the window keeps this instance and its threads
            // alive; it can be reopened with Show.
            e.Cancel = true;
            this.Visibility = Visibility.Hidden;
        }

        private void RankSortCover_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Compares the working criteria with the last applied set. If they differ and the user
            // answers No, the panel stays open. Otherwise the toggle closes it, and the setter
            // restores the cache.
            if (!(CheckRankSortListDataEqual(this.ProfitRankSortItems, _profitRankSortItemsCache)))
            {
                if (MessageBox.Show("已更動排序規則且尚未執行排序，確定要關閉排序設定視窗?", "關閉提示", MessageBoxButton.YesNo, MessageBoxImage.Asterisk, MessageBoxResult.No, MessageBoxOptions.DefaultDesktopOnly) == MessageBoxResult.No)
                {
                    return;
                }
            }
            RankSortPanelOpen = !RankSortPanelOpen;
        }

        private void StrategySortCover_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Same confirm-then-toggle rule as the rank panel, using the cached sort method and
            // direction.
            if (this.ActionRuleSortDirection != _actionRuleSortDirectionCache ||
                this.ActionRuleSortMethod != _actionRuleSortMethodCache)
            {
                if (MessageBox.Show("已更動排序規則且尚未執行排序，確定要關閉排序設定視窗?", "關閉提示", MessageBoxButton.YesNo, MessageBoxImage.Asterisk, MessageBoxResult.No, MessageBoxOptions.DefaultDesktopOnly) == MessageBoxResult.No)
                {
                    return;
                }
            }
            StrategySortPanelOpen = !StrategySortPanelOpen;
        }

        private void AddRuleButton_Click(object sender, RoutedEventArgs e)
        {
            OpenRuleEditWindow(EAutoShelvesSettingWindowUsageType.New);
        }

        private void RuleListItem_DeleteButtonClick(object sender, EventArgs e)
        {
            if (!(sender is RuleListItem item))
            {
                return;
            }
            if (!(item.DataContext is RulePair data))
            {
                return;
            }
            if (MessageBox.Show(string.Format("確定要刪除規則:[{0}]", data.RuleName), "刪除警告", MessageBoxButton.YesNo) != MessageBoxResult.Yes)
            {
                return;
            }
            // Deletes the rule from memory and the registry, then runs LoadREG. That reloads the
            // stored rules and strategies (strategies already present are skipped) and rewrites
            // the permission setting.
            _actionRules.Remove(data.RuleName);
            DeleteREG_Rule(data.RuleName);
            LoadREG();

            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("ActionRules"));
        }

        private void RuleListItem_CopyButtonClick(object sender, EventArgs e)
        {
            if (!(sender is RuleListItem item))
            {
                return;
            }
            if (!(item.DataContext is RulePair data))
            {
                return;
            }

            // Copy mode opens the dialog with the chosen rule as the sample; a name clash leads to
            // the overwrite prompt.
            OpenRuleEditWindow(EAutoShelvesSettingWindowUsageType.Copy, data);
        }

        private void RuleListItem_EditButtonClick(object sender, EventArgs e)
        {
            if (!(sender is RuleListItem item))
            {
                return;
            }
            if (!(item.DataContext is RulePair data))
            {
                return;
            }

            // Edit mode makes OpenRuleEditWindow drop the old name before the edited rule is
            // stored.
            OpenRuleEditWindow(EAutoShelvesSettingWindowUsageType.Edit, data);
        }

        private void RefreshButton_Click(object sender, RoutedEventArgs e)
        {
            // After confirmation, strategies whose ManualEnable is false are disposed and removed
            // from the shared dictionary; ToArray is needed because removal during enumeration
            // would throw.
            if (MessageBox.Show("確認清除未啟用策略?", "清除策略提醒", MessageBoxButton.YesNo, MessageBoxImage.Exclamation, MessageBoxResult.No, MessageBoxOptions.DefaultDesktopOnly) != MessageBoxResult.Yes)
            {
                return;
            }

            // Setting Topmost on and off brings the window back to the front after the
            // desktop-level message box.
            this.Topmost = true;
            this.Topmost = false;

            lock (_strategyItems.Lock)
            {
                foreach (var item in _strategyItems.Where(item => item.Value.ManualEnable == false).ToArray())
                {
                    item.Value.Dispose();
                    _strategyItems.Remove(item.Key);
                }
            }

            // The groups are rebuilt from the remaining strategies, because group membership is
            // append-only.
            lock (_masterSymbolStrategyViewItemLocker)
            {
                _masterSymbolStrategyViewItems.Clear();
                foreach (var item in _strategyItems)
                {
                    this.AddMasterSymbolStrategyViewItems(item.Value);
                }
            }

            // Drops every saved strategy so removed ones are not restored; the next refresh tick
            // writes the remaining ones again. Passing false means a missing subkey does not
            // throw.
            _regKey.DeleteSubKey("StrategyItem", false);

            this.UpdateStrategyItemViewModels();
        }

        private void DatePicker_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {
            // Fills a missing end of the range from the other end, or uses the default seven days
            // when both are empty. When start is after end, the picker that was not just changed
            // is moved to match. For example, choosing an end date before the start date moves the
            // start to that end date. Setting SelectedDate raises this handler again, and by then
            // both dates have values.
            DateTime? startdateV = StartLogDate_DatePicker.SelectedDate;
            DateTime? enddateV = EndLogDate_DatePicker.SelectedDate;

            if (!startdateV.HasValue && !enddateV.HasValue)
            {
                StartLogDate_DatePicker.SelectedDate = DateTime.Now.AddDays(-7);
                EndLogDate_DatePicker.SelectedDate = DateTime.Now;
            }

            if (!startdateV.HasValue && enddateV.HasValue)
            {
                StartLogDate_DatePicker.SelectedDate = EndLogDate_DatePicker.SelectedDate;
            }

            if (!enddateV.HasValue && startdateV.HasValue)
            {
                EndLogDate_DatePicker.SelectedDate = StartLogDate_DatePicker.SelectedDate;
            }

            if (startdateV.HasValue && enddateV.HasValue)
            {
                if (startdateV.Value > enddateV.Value && sender == StartLogDate_DatePicker)
                {
                    EndLogDate_DatePicker.SelectedDate = StartLogDate_DatePicker.SelectedDate;
                }
                else if (enddateV.Value < startdateV.Value && sender == EndLogDate_DatePicker)
                {
                    StartLogDate_DatePicker.SelectedDate = EndLogDate_DatePicker.SelectedDate;
                }
            }

            _shelvesLogStartDate = StartLogDate_DatePicker.SelectedDate.Value;
            _shelvesLogEndDate = EndLogDate_DatePicker.SelectedDate.Value;

            // Re-fetches the default view and notifies; the getter's Refresh re-runs the filter
            // with the new dates.
            this.ShelvesLogCollectionView = CollectionViewSource.GetDefaultView(this.ShelvesLogItems);
            PropertyChanged?.InvokeExt(this, new PropertyChangedEventArgs("ShelvesLogCollectionView"));
        }

        private void ActionRuleSort_Button_Click(object sender, RoutedEventArgs e)
        {
            // Marks the current choice as applied, so closing the panel keeps it instead of
            // restoring the old one.
            _actionRuleSortDirectionCache = this.ActionRuleSortDirection;
            _actionRuleSortMethodCache = this.ActionRuleSortMethod;
            StrategySortPanelOpen = false;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("ActionRules")); /*觸發排序*/
        }

        private void AddRankSortItem_Button_Click(object sender, RoutedEventArgs e)
        {
            // Allows at most three criteria and rejects a column that is already present; new
            // criteria start ascending.
            if (this.ProfitRankSortItems.Count >= 3)
            {
                return;
            }

            ProfitRankSortItem item = new ProfitRankSortItem()
            {
                RankSortDirection = SortDirection.Ascending,
                ProfitRankSortColumn = this.NowSelectedRankSortColumn
            };

            foreach (ProfitRankSortItem subItem in ProfitRankSortItems)
            {
                if (item.ProfitRankSortColumn == subItem.ProfitRankSortColumn)
                {
                    MessageBox.Show("已經含有一樣的篩選條件", "重複加入", MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.OK, MessageBoxOptions.DefaultDesktopOnly);
                    this.Topmost = true;
                    this.Topmost = false;
                    return;
                }
            }
            item.RankSortDirection = SortDirection.Ascending;
            ProfitRankSortItems.Add(item);
        }

        private void SortRank_Burron_Click(object sender, RoutedEventArgs e)
        {
            // Makes the working criteria the applied set before closing. The close-time restore
            // then keeps them, and the ranking is re-sorted at once.
            RankSortListCopyDataTo(this.ProfitRankSortItems, _profitRankSortItemsCache);

            RankSortPanelOpen = false;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("StrategyItemCollectionForRank"));
        }

        private void SortParameterItem_DeleteButtonClick(object sender, EventArgs e)
        {
            // The clicked button's DataContext is the criterion to remove.
            ProfitRankSortItems.Remove((ProfitRankSortItem)((Button)sender).DataContext); /*移除按鈕所屬的Item*/
        }

        private void SortParameterItem_UpButtonClick(object sender, EventArgs e)
        {
            // Finds the clicked criterion and swaps it with the one before it. For example, in [A,
            // B, C] pressing up on C gives [A, C, B]. The first item, or a list of one, is left
            // unchanged.
            var src = this.ProfitRankSortItems;
            int index = 0;
            for (int i = 0; i < src.Count; i++)
            {
                if ((ProfitRankSortItem)((Button)sender).DataContext == src[i])
                {
                    index = i;
                    break;
                }
            }
            if (index == 0 || src.Count <= 1)
            {
                return;
            }

            ProfitRankSortItem item;
            item = src[index];
            src[index] = src[index - 1];
            src[index - 1] = item;
            PropertyChanged?.InvokeExt(this, new PropertyChangedEventArgs("ProfitRankSortItems"));
        }

        private void SortParameterItem_DownButtonClick(object sender, EventArgs e)
        {
            // Swaps the clicked criterion with the one after it. For example, in [A, B, C]
            // pressing down on A gives [B, A, C]. The last item, or a list of one, is left
            // unchanged.
            var src = this.ProfitRankSortItems;
            int index = 0;
            for (int i = 0; i < src.Count; i++)
            {
                if ((ProfitRankSortItem)((Button)sender).DataContext == src[i])
                {
                    index = i;
                    break;
                }
            }
            if (index == src.Count - 1 || src.Count <= 1)
            {
                return;
            }

            ProfitRankSortItem item;
            item = src[index];
            src[index] = src[index + 1];
            src[index + 1] = item;
            PropertyChanged?.InvokeExt(this, new PropertyChangedEventArgs("ProfitRankSortItems"));
        }

        private void StrategySymbolEnable_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Handles the click before the checkbox toggles itself. After confirmation it sets the
            // opposite state directly, and marking the event handled stops the default toggle from
            // flipping it back. The extra warning lines are appended only to the disable prompt,
            // because + binds tighter than ?:.
            CheckBox cbx = (sender as CheckBox);

            if (cbx != null)
            {
                if (cbx.DataContext is StrategyItem item)
                {
                    var syncChecked = !cbx.IsChecked;
                    if (MessageBox.Show(
                        syncChecked == true ? "確定要啟用策略商品?" : "確定要關閉策略商品?" + "\n" + "\n" +
                            "**請注意**" + "\n" +
                            "關閉策略後，此圖表自動交易的委託單會停止送單至券商，" + "\n" +
                            "而這些委託單會在MultiCharts的交易追蹤視窗顯示已成交。"
                        , "確認", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.None, MessageBoxOptions.DefaultDesktopOnly) == MessageBoxResult.Yes)
                    {
                        cbx.IsChecked = syncChecked;
                        this.Topmost = true;
                        this.Topmost = false;
                    }

                    e.Handled = true;
                }
            }
        }

        private void PerformanceRank_Button_Click(object sender, RoutedEventArgs e)
        {
            // Opening snapshots the criteria; closing through this button restores the last
            // applied set.
            RankSortPanelOpen = !RankSortPanelOpen;
        }

        private void StrategySortRank_Button_Click(object sender, RoutedEventArgs e)
        {
            // Opening snapshots the sort settings; closing through this button restores the last
            // applied ones.
            StrategySortPanelOpen = !StrategySortPanelOpen;
        }

        private void PerformanceRankRefresh_Button_Click(object sender, RoutedEventArgs e)
        {
            // Disables the button and re-sorts at once. A background thread re-enables it after
            // 500 ms, which throttles repeated clicks.
            this.Dispatcher?.Invoke(new Action(() =>
            {
                PerformanceRankRefresh_Button.IsEnabled = false;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("StrategyItemCollectionForRank"));
            }));

            Thread thread = new Thread(() =>
            {
                Thread.Sleep(500);
                this.Dispatcher?.Invoke(new Action(() =>
                {
                    PerformanceRankRefresh_Button.IsEnabled = true;
                }));
            })
            {
                IsBackground = true
            };
            thread.Start();
        }

        private void TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // The filter thread is started once, on the first keystroke, and runs for the rest of
            // the process.
            if (_updateIncompleteFilterThread == null)
            {
                //啟動背景執行緒定時檢查過濾字串
                _updateIncompleteFilterThread = new Thread(UpdateIncompleteOrderFilter);
                _updateIncompleteFilterThread.IsBackground = true;
                _updateIncompleteFilterThread.Start();
            }
            _lastUpdateIncompleteFilterStringTime = DateTime.Now;
            _currentfilterString = (sender as TextBox).Text;
        }

        private void UpdateIncompleteOrderFilter()
        {
            // Applies the typed text once it has stayed unchanged for more than a second and
            // differs from the applied filter. Polling every 500 ms means typing "AB" and pausing
            // applies "AB" about 1 to 1.5 seconds after the last key. The fields are shared with
            // the UI thread without a lock.
            while (true)
            {
                //距離上次輸入超過1秒，且字串已更新，就刷新過濾字串、觸發UI更動
                if (((DateTime.Now - _lastUpdateIncompleteFilterStringTime).TotalSeconds > 1) &&
                    (_lastIncompleteFilterString != _currentfilterString))
                {
                    this.Dispatcher?.Invoke(new Action(() =>
                    {
                        _lastIncompleteFilterString = _currentfilterString;
                        UpdateFromIncompleteOrder(); //觸發IncompleteOrders屬性變動
                    }));
                }

                Thread.Sleep(500); //避免執行緒佔用過多資源
            }
        }

        #endregion Event
    }

    #endregion 介面
}
