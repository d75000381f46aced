/*
 * Futures settings for the trading program, built on the shared settings base. A tray icon menu
 * opens the settings, connection, inventory and log forms, most created on first use, and raises
 * events for the remaining items. Switch-month groups are stored in the registry, one value per
 * group under a SwitchMonth subkey, and a background thread copies each group's current new month
 * into a small cache every 30 seconds. A one-second UI timer drives rollover: it sends close,
 * cross-month or new-position orders for inventory states, and fills reported through
 * UpdateInventoryQuantity move each state from closing the old position to opening the new one and
 * then to finished.
 */
namespace Core.Setting
{
    using Core.BaseBroker;
    using Core.BusinessLogic.OrderSplit;
    using Core.GlobalData;
    using Core.Setting.BrokerConnect;
    using Core.Setting.Future;
    using Core.Setting.Future.Forms;
    using Core.Setting.Future.SwitchInventory;
    using Core.Setting.Future.SwitchMonth;
    using Core.Setting.Inventory;
    using Core.Setting.Properties;
    using Microsoft.Win32;
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Linq;
    using System.Runtime.CompilerServices;
    using System.Threading;
    using System.Windows.Forms;

    public class FutureSetting : BaseSetting
    {
        private Core.Setting.Future.Forms.AlarmSettingForm _alarmSettingForm;
        private Core.Setting.Future.Forms.BrokerConnectForm _brokerConnectForm;
        private Core.Setting.Future.Forms.BrokerConnectStateForm _brokerConnectStateForm;
        private Core.Setting.Future.Forms.OrderSettingForm _orderSettingForm;
        private Core.Setting.Future.Forms.CommonSettingForm _commonSettingForm;
        private Core.Setting.Future.Forms.InventoryForm _inventoryForm;
        private Core.Setting.Future.Forms.SwitchMonthForm _switchMonthForm;
        private Core.Setting.Future.Forms.LogShowForm _logShowForm;
        private Core.Setting.Future.Forms.LogUpload.LogUploadForm _logUploadForm;
        private WashStateForm _washStateForm;
        private string _switchMonthKeyName;
        /// <summary>
        /// The getter reopens the key through the repository on every access, so callers get a
        /// fresh handle rather than one held open. The setter keeps only the key's Name, and
        /// assigning null clears the name.
        /// </summary>
        private RegistryKey _switchMonthKey { get { return RegistryKeyRepository.RegistryHelper.Reopen(_switchMonthKeyName); } set { _switchMonthKeyName = value?.Name; } }
        /// <summary>
        /// Re-entry guard for UpdateCurrentOrderSettingSymbol, which runs once in the constructor
        /// and then from the refresh thread.
        /// </summary>
        private bool _isUpdatingOrderSettingSymbol;
        private object _symbolMonthLock = new object();
        /// <summary>
        /// Cache from switch-month group name to a four-character year-month code. The refresh
        /// thread fills it and TryGetSwitchMonthModeYM reads it, both while holding this
        /// dictionary's lock.
        /// </summary>
        private Dictionary<string, string> _symbolMonthMods = new Dictionary<string, string>();
        public override SettingType Type { get; } = SettingType.Futures;

        #region -------- Forms --------

        /// <summary>
        /// Created on first access and reused after that. This form is not recreated if it has been
        /// disposed.
        /// </summary>
        private Core.Setting.Future.Forms.AlarmSettingForm _AlarmSettingForm
        {
            get
            {
                if (_alarmSettingForm == null)
                {
                    _alarmSettingForm = new Core.Setting.Future.Forms.AlarmSettingForm(this);
                }
                return _alarmSettingForm;
            }
        }

        private Core.Setting.Future.Forms.BrokerConnectForm _BrokerConnectForm
        {
            get
            {
                if (_brokerConnectForm == null)
                {
                    // The form receives the future broker type list, and its connection test event
                    // is passed on through RaiseBrokerConnectTest.
                    _brokerConnectForm = new Core.Setting.Future.Forms.BrokerConnectForm(
                        this, BrokerManager.Manager.FutureTypeInfos);
                    _brokerConnectForm.OnBrokerConnectTest += BrokerConnectForm_OnBrokerConnectTest;
                }
                return _brokerConnectForm;
            }
        }

        private Core.Setting.Future.Forms.BrokerConnectStateForm _BrokerConnectStateForm
        {
            get
            {
                // Not created here: Initialize creates this form, so the property is null until
                // Initialize has run.
                return _brokerConnectStateForm;
            }
        }

        private Core.Setting.Future.Forms.OrderSettingForm _OrderSettingForm
        {
            get
            {
                if (_orderSettingForm == null)
                {
                    _orderSettingForm = new Core.Setting.Future.Forms.OrderSettingForm(this);
                }
                return _orderSettingForm;
            }
        }

        /// <summary>
        /// Unlike most form properties here, a disposed or disposing instance is dropped and
        /// replaced. Each new instance gets its own change handler, which keeps the log upload
        /// form's path in step.
        /// </summary>
        private Core.Setting.Future.Forms.CommonSettingForm _CommonSettingForm
        {
            get
            {
                if (_commonSettingForm != null)
                {
                    if (!_commonSettingForm.IsDisposed && !_commonSettingForm.Disposing) return _commonSettingForm;

                    _commonSettingForm = null;
                }

                _commonSettingForm = new Core.Setting.Future.Forms.CommonSettingForm(this);
                _commonSettingForm.OnCommonSettingChange += CommonSettingForm_OnCommonSettingChange;

                return _commonSettingForm;
            }
        }

        private Core.Setting.Future.Forms.InventoryForm _InventoryForm
        {
            get
            {
                if (_inventoryForm == null)
                {
                    _inventoryForm = new Core.Setting.Future.Forms.InventoryForm(this);
                }
                return _inventoryForm;
            }
        }

        private SwitchMonthForm _SwitchMonthForm
        {
            get
            {
                if (_switchMonthForm == null)
                {
                    _switchMonthForm = new SwitchMonthForm(this);
                }
                return _switchMonthForm;
            }
        }

        private Core.Setting.Future.Forms.LogShowForm _LogShowForm
        {
            get
            {
                // Created eagerly in Initialize, so this returns null before that.
                return _logShowForm;
            }
        }

        /// <summary>
        /// Rebuilt when the previous instance is disposed or disposing, so closing the upload form
        /// never leaves a dead one to show.
        /// </summary>
        private Core.Setting.Future.Forms.LogUpload.LogUploadForm _LogUploadForm
        {
            get
            {
                if (_logUploadForm != null)
                {
                    if (!_logUploadForm.IsDisposed && !_logUploadForm.Disposing)
                        return _logUploadForm;

                    _logUploadForm = null;
                }

                _logUploadForm = new Core.Setting.Future.Forms.LogUpload.LogUploadForm(this);

                return _logUploadForm;
            }
        }

        private WashStateForm _WashStateForm
        {
            get { return _washStateForm; }
        }

        #endregion

        public FutureSetting(MCKind kind, string regPath, string caption, string defaultLogPath)
            : base(kind, regPath, caption, defaultLogPath)
        {
            // Fills the month cache right away so lookups work before the refresh thread's first
            // pass.
            UpdateCurrentOrderSettingSymbol();
        }

        private void SettingForm_Saving(object sender, EventArgs e)
        {
            SaveRegistry();
        }

        protected override void Initialize()
        {
            // The base setup runs first, then the tray menu, then the forms and timers that depend
            // on it.
            base.Initialize();

            InitializeNotifyICon();

            // These three forms are created here, not lazily, because their properties only return
            // the field.
            _brokerConnectStateForm = new Core.Setting.Future.Forms.BrokerConnectStateForm(this);
            _logShowForm = new Core.Setting.Future.Forms.LogShowForm(this);
            _washStateForm = new WashStateForm(this, "洗價狀態視窗");

            // A WinForms timer raises Tick on the UI thread, so rollover runs there at most once
            // per second.
            _inventoryTimer.Interval = 1000; // 一秒檢查一次
            _inventoryTimer.Tick += Timer_AutoSwitchInventory;
            _inventoryTimer.Start();

            // 更新現貨近月代號
            Thread thread = new Thread(Thread_RenewCurrentOrderSettingSymbol);
            // Background, so this endless loop does not keep the process alive at exit.
            thread.IsBackground = true;
            thread.Start();
        }

        private void Thread_RenewCurrentOrderSettingSymbol()
        {
            // Runs for the life of the process with a 30000 ms pause between passes. A group whose
            // month changes shows up in the cache within about 30 seconds.
            while (true)
            {
                UpdateCurrentOrderSettingSymbol();
                Thread.Sleep(30000);
            }
        }

        public override bool TryGetSwitchMonthModeYM(string mod, out string YM)
        {
            // Read under the lock that the refresh thread takes when it adds to the cache.
            lock (_symbolMonthMods)
            {
                // On a miss, TryGetValue leaves YM null and the method returns false. A null mod
                // throws from the dictionary.
                if (_symbolMonthMods.TryGetValue(mod, out YM))
                {
                    return true;
                }
            }
            return false;
        }

        #region ------ 換月模組 ------

        /// <summary>
        /// 更新目前下單介面商品名稱
        /// </summary>
        public void UpdateCurrentOrderSettingSymbol()
        {
            // A plain bool check-and-set. If a pass is already running, a second call returns at
            // once without updating anything.
            if (_isUpdatingOrderSettingSymbol) return;
            _isUpdatingOrderSettingSymbol = true;

            // The groups are copied under the list's lock: the UI thread reloads or refills them
            // (LoadRegistry, SwitchMonthForm) while this runs on the refresh thread.
            KeyValuePair<string, SwitchMonthGroup>[] groups;
            lock (_switchMonthGroupList)
            {
                groups = _switchMonthGroupList.ToArray();
            }
            foreach (var kvp in groups)
            {
                // Groups with no current switch month are skipped, and any code already cached for
                // them stays as it was.
                SwitchMonth smMap = kvp.Value.FindNowSwitchMonth();
                if (smMap != null)
                {
                    // Example: a NewMonth of "YYYY/MM" becomes "YYYYMM", which is six characters,
                    // and Substring(2) keeps "YYMM". Any value that is not six characters after
                    // removing slashes is ignored.
                    string YM = smMap.NewMonth.Replace("/", "");
                    if (YM.Length == 6)
                    {
                        YM = YM.Substring(2); // 調整交易所表示法

                        lock (_symbolMonthMods)
                        {
                            string oldYM;
                            // An existing entry is overwritten and logged only when its code
                            // changed. Unchanged entries produce no log line.
                            if (_symbolMonthMods.TryGetValue(kvp.Key, out oldYM))
                            {
                                if (oldYM != YM)
                                {
                                    _symbolMonthMods[kvp.Key] = YM;
                                    InfoLog(string.Format("轉換換月模組[{0}]: {1}", kvp.Key, smMap));
                                    InfoLog("轉換換月模組[" + kvp.Key + "]: " + oldYM + " => " + YM);
                                }
                            }
                            else
                            {
                                // First time a group is seen. oldYM is null here, so the second
                                // log line shows an empty value before the arrow.
                                _symbolMonthMods.Add(kvp.Key, YM);
                                InfoLog(string.Format("載入換月模組[{0}]: {1}", kvp.Key, smMap));
                                InfoLog("載入換月模組[" + kvp.Key + "]: " + oldYM + " => " + YM);
                            }
                        }
                    }
                }
            }

            _isUpdatingOrderSettingSymbol = false;
        }

        #endregion

        #region ------ 程式用 ------

        private NotifyIcon nIcon = new NotifyIcon();
        private ContextMenuStrip nICMenu = new ContextMenuStrip();
        private ToolStripMenuItem nmDisconnect = new ToolStripMenuItem();
        private ToolStripMenuItem nmConnectSetting = new ToolStripMenuItem();
        private ToolStripMenuItem nmConnectState = new ToolStripMenuItem();
        private ToolStripMenuItem nmOrderSetting = new ToolStripMenuItem();
        private ToolStripMenuItem nmCommonSetting = new ToolStripMenuItem();
        private ToolStripMenuItem nmInventory = new ToolStripMenuItem();
        private ToolStripMenuItem nmAlarmSetting = new ToolStripMenuItem();
        private ToolStripMenuItem nmLogShow = new ToolStripMenuItem();
        private ToolStripMenuItem nmLogUpload = new ToolStripMenuItem();
        private ToolStripMenuItem nmWashState = new ToolStripMenuItem();
        private ToolStripMenuItem nmOrderShow = new ToolStripMenuItem();
        private ToolStripMenuItem nmNotifyBind = new ToolStripMenuItem();
        private ToolStripMenuItem nmWebApiConnect = new ToolStripMenuItem();
        private ToolStripMenuItem nmApp = new ToolStripMenuItem();
        private ToolStripMenuItem nmStrategy = new ToolStripMenuItem();

        private void InitializeNotifyICon()
        {
            // Forces the menu's handle to be created up front, before any item is added or shown.
            nICMenu.CreateControl();

            nmDisconnect.Name = "nmDisconnect";
            nmDisconnect.Text = "【期】切斷交易連線";
            nmDisconnect.Image = Resources.Disconnect;
            nmDisconnect.Click += NmDisconnect_Click;

            nmConnectState.Name = "nmConnectState";
            nmConnectState.Text = "【期】連線狀態";
            nmConnectState.Image = Resources.GvMonitorViewer;
            nmConnectState.Click += NmConnectState_Click;

            nmConnectSetting.Name = "nmConnectSetting";
            nmConnectSetting.Text = "【期】連線參數設定";
            nmConnectSetting.Image = Resources.ConnParams;
            nmConnectSetting.Click += this.NmConnectSetting_Click;

            nmOrderSetting.Name = "OrderSetting";
            nmOrderSetting.Text = "【期】委託參數設定";
            nmOrderSetting.Image = Resources.OrderManager;
            nmOrderSetting.Click += NmOrderSetting_Click;

            nmCommonSetting.Name = "CommonSetting";
            nmCommonSetting.Text = "【期】一般參數設定";
            nmCommonSetting.Image = Resources.CommonSettings;
            nmCommonSetting.Click += NmCommonSetting_Click;

            nmInventory.Name = "nmInventory";
            nmInventory.Text = "【期】庫存部位 及 轉倉";
            nmInventory.Image = Resources.InventoryRollOver;
            nmInventory.Click += NmInventory_Click;

            nmAlarmSetting.Name = "nmAlarmSetting";
            nmAlarmSetting.Text = "【期】警示狀態 及 設定";
            nmAlarmSetting.Image = Resources.AlarmSetting;
            nmAlarmSetting.Click += NmAlarmSetting_Click;

            nmLogShow.Name = "nmLogShow";
            nmLogShow.Text = "【期】Log 檢視器";
            nmLogShow.Image = Resources.LogViewer;
            nmLogShow.Click += NmLogShow_Click;

            nmLogUpload.Name = "nmLogUpload";
            nmLogUpload.Text = "【期】Log上傳";
            nmLogUpload.Image = Resources.LogViewer;
            nmLogUpload.Click += NmLogUpload_Click;

            nmWashState.Name = "nmWashState";
            nmWashState.Text = "洗價狀態視窗";
            nmWashState.Image = Resources.LogViewer;
            nmWashState.Click += NmWashState_Click;

            nmOrderShow.Name = "nmOrderShow";
            nmOrderShow.Text = "委託狀態視窗";
            nmOrderShow.Image = Resources.LogViewer;
            nmOrderShow.Click += NmOrderShow_Click;

            nmNotifyBind.Name = "nmNotifyBind";
            nmNotifyBind.Text = "行動通知設定視窗";
            nmNotifyBind.Image = Resources.CommonSettings;
            nmNotifyBind.Click += NmNotifyBind_Click;

            nmStrategy.Name = "nmStrategy";
            // The strategy item's text is computed, and CallUpdateWebApiMenuIcons recomputes it
            // when permissions change.
            nmStrategy.Text = GetStrategyIconName();
            nmStrategy.Click += new EventHandler(NmStrategy_Click);

            nmApp.Name = "nmApp";
            nmApp.Text = "策略管家App設定";
            nmApp.Click += new EventHandler(NmApp_Click);

            nmWebApiConnect.Name = "nmWebApiConnect";
            nmWebApiConnect.Text = "取得策略管家權限";
            nmWebApiConnect.Click += new EventHandler(nmWebApiConnect_Click);

            // The order here is the order shown in the tray menu, with separators grouping
            // connection, settings and logs, status windows, notification, and permission items.
            // nmApp is configured but not added to this list.
            this.nICMenu.Items.AddRange(new ToolStripItem[] {
            this.nmDisconnect,
            this.nmConnectState,
            this.nmConnectSetting,
            this.nmOrderSetting,
            new ToolStripSeparator(),
            this.nmCommonSetting,
            this.nmInventory,
            this.nmAlarmSetting,
            this.nmLogShow,
            this.nmLogUpload,
            new ToolStripSeparator(),
            this.nmWashState,
            this.nmOrderShow,
            new ToolStripSeparator(),
            this.nmNotifyBind,
            new ToolStripSeparator(),
            this.nmWebApiConnect,
            nmStrategy});

            nIcon.ContextMenuStrip = nICMenu;
            nIcon.Visible = true;
            // Visible is set before the icon and tooltip are assigned from the kind.
            SetNotifyIconByMCKind(nIcon, this.MultiChartsKind);
        }

        private void NmNotifyBind_Click(object sender, EventArgs e)
        {
            OnNotifyBindIconClick?.Invoke();
        }

        private void NmOrderShow_Click(object sender, EventArgs e)
        {
            OnOrderShowIconClick?.Invoke();
        }

        private void nmWebApiConnect_Click(object sender, EventArgs e)
        {
            OnWebApiConnectIconClick?.Invoke();
        }

        private void NmApp_Click(object sender, EventArgs e)
        {
            OnAppSettingIconClick?.Invoke();
        }

        private void NmStrategy_Click(object sender, EventArgs e)
        {
            this.OnStrategyIconClick?.Invoke();
        }


        private void NmDisconnect_Click(object sender, EventArgs e)
        {
            // Collects the BrokerKey of every connection entry that is enabled and has a non-empty
            // Broker, and disconnects all of them in one call.
            List<string> brokers = new List<string>();
            foreach (BrokerConnectInformation info in BrokerConnectInformations)
            {
                if (info.Enable && !string.IsNullOrEmpty(info.Broker))
                {
                    brokers.Add(info.BrokerKey);
                }
            }

            DisconnectBroker(brokers.ToArray());
        }

        private void NmConnectState_Click(object sender, EventArgs e)
        {
            // The second argument is false for the state, inventory, log and wash windows, and
            // true for the dialogs opened with ShowDialogAndBringToFront.
            ShowAndBringToFront(_BrokerConnectStateForm, false);
        }

        private void NmConnectSetting_Click(object sender, EventArgs e)
        {
            ShowDialogAndBringToFront(_BrokerConnectForm, true);
        }

        private void NmOrderSetting_Click(object sender, EventArgs e)
        {
            ShowDialogAndBringToFront(_OrderSettingForm, true);
        }

        private void NmCommonSetting_Click(object sender, EventArgs e)
        {
            ShowAndBringToFront(_CommonSettingForm);
        }

        private void NmInventory_Click(object sender, EventArgs e)
        {
            ShowAndBringToFront(_InventoryForm, false);
        }

        private void NmAlarmSetting_Click(object sender, EventArgs e)
        {
            ShowDialogAndBringToFront(_AlarmSettingForm, true);
        }

        private void NmLogShow_Click(object sender, EventArgs e)
        {
            ShowAndBringToFront(_LogShowForm, false);
        }

        private void NmLogUpload_Click(object sender, EventArgs e)
        {
            ShowAndBringToFront(_LogUploadForm);
        }

        private void NmWashState_Click(object sender, EventArgs e)
        {
            // Records whether the window was visible beforehand so Reload runs only on a
            // hidden-to-shown change. Clicking while it is already open leaves its contents alone.
            bool visible = false;
            WashStateForm f = _WashStateForm;
            if (f != null) visible = f.Visible;
            ShowAndBringToFront(f, false);
            if (visible == false && f.Visible == true)
            {
                f.Reload();
            }
        }

        /// <summary>
        /// The tray tooltip and icon follow the kind. Kinds not listed use the plug-in's logo, or
        /// without one the default icon.
        /// </summary>
        private void SetNotifyIconByMCKind(NotifyIcon icon, MCKind kind)
        {
            // Computed before the switch. The plug-in logo wins over the built-in icon, and the
            // result is used only by the default case.
            Icon defaultIcon = GlobalData.GetInstance().Logo ?? Resources.FenviviaFuture;

            switch (kind)
            {
                case MCKind.MC2_Future:
                    icon.Text = "【期】示範券商乙下單機";
                    icon.Icon = Resources.ObberaICon; break;

                case MCKind.MC3_Future:
                    icon.Text = "【期】示範券商丙下單機";
                    icon.Icon = Resources.CapitalLogo; break;
                case MCKind.MC4_Future:
                    icon.Text = "【期】示範券商丁下單機";
                    icon.Icon = Resources.ConcordsLogo; break;
                case MCKind.MC5_Future:
                    icon.Text = "【期】示範券商戊下單機";
                    icon.Icon = Resources.ZALSAVIOLogo; break;
                case MCKind.MC6_Future:
                    icon.Text = "【期】示範券商己下單機";
                    icon.Icon = Resources.PresidentICon; break;
                case MCKind.MC7_Future:
                    icon.Text = "【期】示範券商庚下單機";
                    icon.Icon = Resources.EVTAVIK_logo_F; break;
                case MCKind.MC8_Future:
                    icon.Text = "【期】示範券商辛下單機";
                    icon.Icon = Resources.SolviTecLogo; break;

                default:
                    icon.Text = "【期】示範下單機";
                    icon.Icon = defaultIcon; break;
            }
        }

        public override void CallUpdateWebApiMenuIcons()
        {
            // Each menu item follows a global flag. The permission item is shown only when the
            // kind allows strategies but the plus permission is not yet granted, so it disappears
            // once that permission is obtained.
            nmNotifyBind.Visible = GlobalData.GetInstance().MCKindHasNotify;
            nmStrategy.Visible = GlobalData.GetInstance().MCKindHasStrategyPermission;
            nmApp.Enabled = GlobalData.GetInstance().FenviviaPlusPermissions;
            nmStrategy.Enabled = GlobalData.GetInstance().FenviviaPlusPermissions;
            nmStrategy.Text = GetStrategyIconName();
            nmWebApiConnect.Visible = !GlobalData.GetInstance().FenviviaPlusPermissions && GlobalData.GetInstance().MCKindHasStrategyPermission;
        }

        #endregion

        private void BrokerConnectForm_OnBrokerConnectTest(BrokerConnectInformation info)
        {
            RaiseBrokerConnectTest(info);
        }

        private void CommonSettingForm_OnCommonSettingChange(CommonSetting setting)
        {
            // Uses the property, so a new log upload form is created if none exists yet, which
            // means one always gets the current LogPath.
            _LogUploadForm.LogPath = this.LogPath;
        }

        public override void MakeAllOrderAccountList(BaseBroker broker)
        {
            base.MakeAllOrderAccountList(broker);

            // The order form gets the account list only if it has been created and is showing. A
            // hidden or unbuilt form is left as it is.
            if (_orderSettingForm != null && _orderSettingForm.Visible)
            {
                _orderSettingForm.MakeAllOrderAccountList(OrderAccountList.AllList);
            }
        }

        #region -------- 方法 --------

        internal void ShowSwitchMonthFormDialog()
        {
            ShowDialogAndBringToFront(_SwitchMonthForm, true);
        }

        private void LoadSwitchMonthModel(RegistryKey key)
        {
            // Migrates the older layout, where all groups sat in one "SwitchMonth" value on the
            // settings key, into one value per group under the SwitchMonth subkey.
            string valueName = "SwitchMonth";
            object v = key.GetValue(valueName);
            if (v != null)
            {
                InfoLog(string.Format("Load Registry[{0}]: {1}", valueName, v));
                _switchMonthGroupList.FromString(v.ToString());

                // 最初預設轉倉如果存在，則直接覆蓋模式
                string val = _switchMonthKey.GetValue("預設轉倉") as string;
                if (_switchMonthGroupList.ContainsKey("預設轉倉") &&
                    !string.IsNullOrEmpty(val))
                {
                    lock (_switchMonthGroupList)
                    {
                        _switchMonthGroupList["預設轉倉"] = new SwitchMonthGroup(val);
                    }
                }

                SaveSwitchMonthGroupNew();
                // Deleting the old combined value makes the next load take the per-group path
                // below.
                key.DeleteValue(valueName);
            }
            else
            {
                LoadSwitchMonthGroupFromRegistry();
            }

        }

        private void LoadSwitchMonthGroupFromRegistry()
        {
            RegistryKey key = _switchMonthKey;
            string[] names = key.GetValueNames();
            lock (_switchMonthGroupList)
            {
                // Clears the list and then fills it one group at a time, each under the list's
                // lock.
                _switchMonthGroupList.Clear();
            }
            foreach (var name in names)
            {
                try
                {
                    SwitchMonthGroup added = new SwitchMonthGroup(key.GetValue(name) as string);
                    lock (_switchMonthGroupList)
                    {
                        _switchMonthGroupList[name] = added;
                    }

                    InfoLog(string.Format("載入換月模組[{0}]: {1}", name, added));
                }
                catch (Exception ex)
                {
                    // On a parse failure the user chooses. Yes deletes that registry value and
                    // loading carries on with the next name. No rethrows the exception and stops
                    // the load.
                    DialogResult r = MessageBox.Show("您的換月轉倉模組讀取發生錯誤，有可能是以下情況所導致:\n(1).使用MC9的資料進行匯入\n(2).將.Reg檔直接已下單機內的匯入功能匯入\n是否刪除錯誤的模組資料?(若不進行刪除，下單機將發生錯誤)", "資料錯誤", MessageBoxButtons.YesNo);
                    if (r == DialogResult.Yes)
                    {
                        key.DeleteValue(name);
                    }
                    else
                    {
                        throw ex;
                    }
                }
            }
        }

        private void SaveSwitchMonthGroupNew()
        {
            RegistryKey key = _switchMonthKey;
            string[] names = key.GetValueNames();
            // Takes a snapshot of the groups, then makes the subkey match it. Example: the
            // registry holds A and B and the list holds B and C. A is deleted, and B and C are
            // written, with B overwritten.
            Dictionary<string, SwitchMonthGroup> groups = _switchMonthGroupList.ToDictionary(k => k.Key, v => v.Value);

            // 移除刪除的
            IEnumerable<string> remove = names.Except<string>(groups.Keys);
            foreach (var name in remove)
            {
                key.DeleteValue(name);
            }

            // 改變或新增
            foreach (var kvp in groups)
            {
                key.SetValue(kvp.Key, kvp.Value.ToString());
            }
        }

        #endregion

        #region ======== Setting 基類別(BaseSetting) ========

        protected override void InitializeRegistry(string root)
        {
            base.InitializeRegistry(root);

            // 換月轉倉
            string path = _regPath + "\\SwitchMonth";
            // CreateSubKey opens the key if it already exists, so this both creates and reopens
            // the per-group switch-month store under the current user's hive.
            _switchMonthKey = Registry.CurrentUser.CreateSubKey(path);
            if (_switchMonthKey == null)
            {
                ErrorLog("載入註冊碼失敗： " + path);
                return;
            }
        }

        protected override void LoadRegistryHook(RegistryKey key)
        {
            base.LoadRegistryHook(key);

            // 轉倉下單相關
            object v = key.GetValue("StrikePrice");
            // Each of the three values is optional. A missing value leaves the existing in-memory
            // group unchanged.
            if (v != null)
            {
                _strikePriceModeGroup.FromString(v.ToString());
            }
            v = key.GetValue("OptionPriceParam");
            if (v != null)
            {
                _optionPriceParamList.FromString(v.ToString());
            }
            v = key.GetValue("SwitchInventory");
            if (v != null)
            {
                _switchInventoryGroup.FromString(v.ToString());
            }

            // 舊版遺失註冊表重建
            LoadSwitchMonthModel(key);
        }

        protected override void SaveRegistryHook(RegistryKey key)
        {
            base.SaveRegistryHook(key);

            // 轉倉下單相關
            key.SetValue("StrikePrice", _strikePriceModeGroup.ToString());
            key.SetValue("OptionPriceParam", _optionPriceParamList.ToString());
            key.SetValue("SwitchInventory", _switchInventoryGroup.ToString());
            // Writes the groups to their own subkey rather than to the key passed in.
            SaveSwitchMonthGroupNew();

            // Reloads the connection form only if it has been created, so that it shows the values
            // just saved.
            _brokerConnectForm?.
                Reload();
        }

        #endregion

        #region ------ 換月與轉倉 ------

        //! 下次轉倉掃描要轉倉的庫存
        private System.Windows.Forms.Timer _inventoryTimer = new System.Windows.Forms.Timer();
        private System.Windows.Forms.Timer _symbolModelTimer = new System.Windows.Forms.Timer();
        /// <summary>
        /// States queued by the user or by a finished close step, handled on the next timer tick.
        /// </summary>
        private HashSet<InventoryState> _userSwitchInventory = new HashSet<InventoryState>();

        /// <summary>
        /// Orders sent to close or spread old positions. Fills for these count against the booked
        /// quantity.
        /// </summary>
        private HashSet<Order /*Close Order*/> _rollingOrders = new HashSet<Order>();
        /// <summary>
        /// Maps each order that opens a new position to the inventory state it belongs to, so that
        /// its fills can be credited to that state.
        /// </summary>
        private Dictionary<Order /*Open Order*/, InventoryState> _newInventory = new Dictionary<Order, InventoryState>();

        internal void SendSwitchInventory(InventoryState state)
        {
            _userSwitchInventory.Add(state);
        }

        //! 實際執行轉倉
        private void DoSwitchInventory(Core.Setting.Inventory.InventoryState state)
        {
            string account = state.Account.AccKey;
            var broker = OrderAccount(account)?.Broker;
            // Also true when the account is unknown or has no broker. In that case the state is
            // logged and left untouched.
            if (broker?.IsConnected != true)
            {
                WarningLog("轉倉失敗: [" + state.Key + "] 無可用連線。");
                return;
            }

            if (state.SwitchInventory == null)
            {
                WarningLog("轉倉失敗: [" + state.Key + "]無轉倉模組。");
                return;
            }

            // A foreign-market rollover module forces the symbol's market to match before any
            // order is built.
            if (state.SwitchInventory.Market == SiMarket.FrOpt)
            {
                state.Symbol.Market = MarketType.FrOpt;
            }

            if (state.SwitchInventory.Market == SiMarket.FrFut)
            {
                state.Symbol.Market = MarketType.FrFut;
            }

            int number = 0;
            bool closeOld = false;
            // Ready starts the close step: the old position is closed using BookingQuantity, which
            // is read after BeginSwitchInventory. Processing starts the open step using
            // NewQuantity. Any other state leaves number at 0 and closeOld false.
            if (state.ProcessState == EProcessState.Ready)
            {
                closeOld = true;
                state.BeginSwitchInventory();
                number = state.BookingQuantity;
            }
            else if (state.ProcessState == EProcessState.Processing)
            {
                number = state.NewQuantity;
                state.BeginNewInventory();
            }

            string text = closeOld ? "平舊倉" : "下新倉";
            InfoLog(string.Format("轉倉開始[{0}]{1}: 轉倉模式={2}, 轉倉帳號={3}, 商品={4}, 庫存種類={5}, 實際數量={6}, 預扣數量={7}, 待轉新倉數量={8}",
                state.Key, text, state.SwitchInventory.SwitchMode, state.Account.AccKey, state.Symbol.SymbolCode,
                state.Kind, state.RealQuantity, state.BookingQuantity, state.NewQuantity));

            switch (state.SwitchInventory.SwitchMode)
            {
                // Two-step mode: first close the old contract, then, after the close fills, open
                // the same quantity in the new contract.
                case SiSwitchMode.OneExitOntEntery:
                    if (closeOld)
                    {
                        OrderParam param = new OrderParam();
                        param.Broker = broker;
                        param.AccRec = state.Account;
                        param.Symbol = state.Symbol;
                        param.Price = 0; // 市價
                        param.Quantity = number;
                        param.Ptype = OrderPType.PT_MarketLimit;
                        param.Etype = InventoryCommonSetting.ExitType;
                        param.Tif = TimeInForce.IOC;


                        // The split orders are each tracked before they are sent, so that a fill
                        // reported for one is already recognized as a rollover close.
                        var orders = OrderSpliter.SplitOrder(broker, param);
                        foreach (var o in orders)
                        {
                            _rollingOrders.Add(o);
                            broker.SendOrder(o);
                            InfoLog(string.Format("轉倉[{0}]一平一新-平舊倉: 帳號{1}, 商品={2}, 平舊倉數量={3}, 待轉數量={4}",
                                state.Key, state.Account, state.SymbolCode, o.O_Quantity, number));
                        }
                    }
                    else
                    {
                        // Builds the new-contract symbol from the group's switch mapping and
                        // copies the market and exchange from the old symbol.
                        Symbol sym = new Symbol(SwitchMonthGroupList.SwitchSymbol(state.Symbol.SymbolID, state.Symbol.YYYYMM, state.MonthModel), null, MarketType.None, CommodityCategory.None);
                        sym.Market = state.Symbol.Market;
                        sym.O_Exchange = state.Symbol.O_Exchange;

                        OrderParam param = new OrderParam();
                        param.Broker = broker;
                        param.AccRec = state.Account;
                        param.Symbol = sym;
                        param.Price = 0; // 市價
                        param.Quantity = number;
                        param.Ptype = OrderPType.PT_MarketLimit;
                        param.Etype = OrderEType.New; // 新倉
                        param.Tif = TimeInForce.IOC;

                        var orders = OrderSpliter.SplitOrder(broker, param);
                        foreach (var o in orders)
                        {
                            // Tracked by order, so UpdateInventoryQuantity can credit its fills to
                            // this state even when the fill arrives with a different state.
                            _newInventory.Add(o, state);
                            broker.SendOrder(o);
                            InfoLog(string.Format("轉倉[{0}]一平一新-下新倉: 帳號{1}, 商品={2}, 平舊倉數量={3}, 待轉數量={4}",
                                state.Key, state.Account, sym.SymbolCode, o.O_Quantity, number));
                        }
                    }
                    break;
                case SiSwitchMode.OverMonth:
                    {
                        Symbol sym = new Symbol(state.Symbol);
                        // Spread mode: a single cross-month order on the same product. The new
                        // month comes from the group, for example "YYYY/MM" becomes the integer
                        // YYYYMM. Without a six-character result, nothing is sent.
                        SwitchMonth smMap = SwitchMonthGroupList.FindSymbolSwitchMonth(state.MonthModel, sym.YYYYMM);
                        string YM = smMap?.NewMonth.Replace("/", "");
                        int ym;
                        if (YM != null && YM.Length == 6)
                        {
                            ym = int.Parse(YM);
                        }
                        else
                        {
                            WarningLog("轉倉[" + state.Key + "]: 跨月價差-無法取得新約年月" + smMap);
                            return;
                        }

                        sym.SymbolID2 = sym.SymbolID; // 前後月在同商品種類
                        sym.YYYYMM2 = ym;
                        sym.Side2 = BrokerSymbolSide2.CrossMonth;

                        OrderParam param = new OrderParam();
                        param.Broker = broker;
                        param.AccRec = state.Account;
                        param.Symbol = sym;
                        param.Price = 0; // 市價
                        // The spread quantity is the negative of number, and the log below negates
                        // each split order's quantity back so that it shows as positive.
                        param.Quantity = -number;
                        param.Ptype = OrderPType.PT_MarketLimit;
                        param.Etype = InventoryCommonSetting.ExitType;
                        param.Tif = TimeInForce.IOC;

                        var orders = OrderSpliter.SplitOrder(broker, param);
                        foreach (var o in orders)
                        {
                            InfoLog(string.Format("轉倉[{0}]跨月價差: 帳號{1}, 商品={2}, 價差數量={3}, 待轉數量={4}",
                                state.Key, state.Account, sym.O_Code, -o.O_Quantity, number));

                            _rollingOrders.Add(o);
                            broker.SendOrder(o);
                        }
                    }
                    break;
                // Close-only mode: only exit orders are sent. Their fills are tracked as rollover
                // closes, and with no new quantity they finish the rollover.
                case SiSwitchMode.ThisDayExit:
                    {
                        OrderParam param = new OrderParam();
                        param.Broker = broker;
                        param.AccRec = state.Account;
                        param.Symbol = state.Symbol;
                        param.Price = 0; // 市價
                        param.Quantity = number;
                        param.Ptype = OrderPType.PT_MarketLimit;
                        param.Etype = InventoryCommonSetting.ExitType;
                        param.Tif = TimeInForce.IOC;


                        var orders = OrderSpliter.SplitOrder(broker, param);
                        foreach (var o in orders)
                        {
                            InfoLog(string.Format("轉倉[{0}]當日平倉: 帳號{1}, 商品={2}, 平倉數量={3}, 待轉數量={4}",
                                state.Key, state.Account, state.SymbolCode, o.O_Quantity, number));

                            _rollingOrders.Add(o);
                            broker.SendOrder(o);
                        }
                    }
                    break;
            }
        }

        protected override void UpdateInventoryQuantity(InventoryState state, int qty, Order order = null)
        {
            // A null order is never in the set, so a plain inventory update gets false here.
            bool isRollingCloseFill = _rollingOrders.Contains(order);
            state.AddQuantity(qty, isRollingCloseFill);

            if (isRollingCloseFill)
            {
                InfoLog("轉倉[" + state.Key + "] : 舊倉庫存更新 Order=" + order);
                // An order stays tracked until it is fully filled, so each partial fill still
                // counts as a rollover close. Example: a three-lot order filled as two lots and
                // then one is removed only on the second fill.
                if (order.State == OrderState.FullFilled)
                {
                    _rollingOrders.Remove(order);
                }

                // Once nothing is left booked to close: with no new quantity the rollover ends.
                // Otherwise the state is queued, and the next tick sees it in Processing and sends
                // the opening orders.
                if (state.BookingQuantity == 0)
                {
                    if (state.NewQuantity == 0)
                    {
                        InfoLog("轉倉[" + state.Key + "] : 轉倉結束");
                        state.EndSwitchInventory();
                    }
                    else
                    {
                        InfoLog("轉倉[" + state.Key + "] : 平舊倉結束，開始下新倉");
                        _userSwitchInventory.Add(state);
                    }
                }
            }

            InventoryState openState;
            // The null check is needed because Dictionary lookups throw on a null key.
            if (order != null && _newInventory.TryGetValue(order, out openState))
            {
                InfoLog("轉倉[" + state.Key + "] : 新倉庫存更新 Order=" + order);
                if (order.State == OrderState.FullFilled)
                {
                    _newInventory.Remove(order);
                }

                // Credits the fill to the state recorded when the order was sent, which can differ
                // from the state passed in. The rollover ends when that state has no new quantity
                // left.
                openState.AlreadySwitchNew(qty);
                if (openState.NewQuantity == 0)
                {
                    InfoLog("轉倉[" + state.Key + "] : 轉倉結束");
                    openState.EndSwitchInventory();
                }
            }
        }

        //! 執行換月轉倉
        private void Timer_AutoSwitchInventory(object sender, EventArgs e)
        {
            // Holds the shared lock for the whole pass, so the pass does not overlap other work
            // that takes _lock.
            lock(_lock)
            {
                try
                {
                    // Both loops walk copies, because DoSwitchInventory and fills can change the
                    // inventory list and the queue during the pass. States that need an automatic
                    // rollover are handled first, then the queued ones.
                    foreach (var state in InventoryGroup.InventoryList.ToArray())
                    {
                        if (state.NeedAutoSwitch)
                        {
                            DoSwitchInventory(state);
                        }
                    }

                    foreach (var state in _userSwitchInventory.ToArray())
                    {
                        DoSwitchInventory(state);
                        // Removed only after DoSwitchInventory returns. If that call throws, the
                        // state stays queued and is tried again on the next tick.
                        _userSwitchInventory.Remove(state);
                    }
                }
                catch(Exception ex)
                {
                    // An exception ends this tick's pass, leaving any remaining states for the
                    // next tick, and is logged only by its message.
                    WarningLog("轉倉程序錯誤，原因" + ex.Message);
                }
            }
        }

        #endregion
    }
}
