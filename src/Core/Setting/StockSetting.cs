/*
 * Stock-side settings object that puts a tray icon with a context menu in the notification area
 * and opens its settings and status windows from that menu. Some menu entries show forms held in
 * fields and reused between clicks; others only raise events for code outside this class. Most
 * forms are created lazily by their getter, but the connection-state, log viewer and wash-state
 * forms are built in Initialize, and their getters only return that field. The common-setting
 * form's change event feeds the log upload form's path, and a registry save reloads the connection
 * form if one exists.
 */
using Core.BaseBroker;
using Core.Setting;
using Core.Setting.Stock.Forms;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace Core.Setting
{
    public partial class StockSetting : BaseSetting
    {
        /// <summary>
        /// Created on first use and then reused; only a null field leads to a new instance.
        /// </summary>
        private AlarmSettingForm _alarmSettingForm;
        private AlarmSettingForm _AlarmSettingForm
        {
            get
            {
                if (_alarmSettingForm == null) { _alarmSettingForm = new AlarmSettingForm(this); }
                return _alarmSettingForm;
            }
        }

        private BrokerConnectForm _brokerConnectForm;
        private BrokerConnectForm _BrokerConnectForm
        {
            get
            {
                // The broker type list from BrokerManager is passed once, when the form is first
                // created.
                if (_brokerConnectForm == null) { _brokerConnectForm = new BrokerConnectForm(this , BrokerManager.Manager.StockTypeInfos); }
                return _brokerConnectForm;
            }
        }

        private BrokerConnectStateForm _brokerConnectStateForm;
        private BrokerConnectStateForm _BrokerConnectStateForm
        {
            get
            {
                // Returns only what Initialize assigned, so it is null before Initialize runs.
                return _brokerConnectStateForm;
            }
        }

        private OrderSettingForm _orderSettingForm;
        private OrderSettingForm _OrderSettingForm
        {
            get
            {
                if (_orderSettingForm == null) { _orderSettingForm = new OrderSettingForm(this); }
                return _orderSettingForm;
            }
        }

        private CommonSettingForm _commonSettingForm;
        private CommonSettingForm _CommonSettingForm
        {
            get
            {
                // A disposed or disposing instance is dropped and replaced, so the menu can show
                // the form again after it was closed for good.
                if (_commonSettingForm != null)
                {
                    // Disposing is checked too, so a form in the middle of being disposed is not
                    // handed back.
                    if (_commonSettingForm.IsDisposed || _commonSettingForm.Disposing)
                    {
                        _commonSettingForm = null;
                    }
                    else
                    {
                        return _commonSettingForm;
                    }
                }
                _commonSettingForm = new CommonSettingForm(this);
                // Each new instance gets its own subscription, which keeps the log upload path in
                // step with setting changes.
                _commonSettingForm.OnCommonSettingChange += _CommonSettingForm_OnCommonSettingChange;
                return _commonSettingForm;
            }
        }

        private InventoryForm _inventoryForm;
        private InventoryForm _InventoryForm
        {
            get
            {
                if (_inventoryForm == null) { _inventoryForm = new InventoryForm(this); }
                return _inventoryForm;
            }
        }

        private InventoryUpdateForm _inventoryUpdateForm;
        /// <summary>
        /// Public, and shown by ShowInventoryUpdateFormDialog.
        /// </summary>
        public InventoryUpdateForm _InventoryUpdateForm
        {
            get
            {
                if (_inventoryUpdateForm == null) { _inventoryUpdateForm = new InventoryUpdateForm(this); }
                return _inventoryUpdateForm;
            }
        }

        private LogShowForm _logShowForm;
        private LogShowForm _LogShowForm
        {
            get
            {
                return _logShowForm;
            }
        }

        private Stock.Forms.LogUpload.LogUploadForm _logUploadForm;
        private Stock.Forms.LogUpload.LogUploadForm _LogUploadForm
        {
            get
            {
                // Same replacement rule as the common-setting form, without any event
                // subscription.
                if (_logUploadForm != null)
                {
                    if (_logUploadForm.IsDisposed || _logUploadForm.Disposing)
                    {
                        _logUploadForm = null;
                    }
                    else
                    {
                        return _logUploadForm;
                    }
                }
                _logUploadForm = new Stock.Forms.LogUpload.LogUploadForm(this);
                return _logUploadForm;
            }
        }

        WashStateForm _washStateForm;
        /// <summary>
        /// Assigned in Initialize; this getter never creates one.
        /// </summary>
        private WashStateForm _WashStateForm {  get { return _washStateForm; } }

        private void SettingForm_Saving(object sender, EventArgs e)
        {
            // A save from a settings form is turned into a registry write.
            SaveRegistry();
        }


        //===CALL內嵌功能視窗 START
        internal void ShowInventoryUpdateFormDialog()
        {
            ShowDialogAndBringToFront(_InventoryUpdateForm);
        }
        //===CALL內嵌功能視窗 END

        //===NotifyIcon START
        public override SettingType Type { get; }

        /// <summary>
        /// Tray icon; made visible and given its text and icon in InitializeNotifyICon.
        /// </summary>
        NotifyIcon nIcon = new NotifyIcon();

        /// <summary>
        /// Context menu attached to nIcon; its items are filled in InitializeNotifyICon.
        /// </summary>
        ContextMenuStrip nICMenu = new ContextMenuStrip();

        ToolStripMenuItem nmDisconnect = new ToolStripMenuItem();
        ToolStripMenuItem nmConnectSetting = new ToolStripMenuItem();
        ToolStripMenuItem nmConnectState = new ToolStripMenuItem();
        ToolStripMenuItem nmOrderSetting = new ToolStripMenuItem();
        ToolStripMenuItem nmCommonSetting = new ToolStripMenuItem();
        ToolStripMenuItem nmInventory = new ToolStripMenuItem();
        ToolStripMenuItem nmAlarmSetting = new ToolStripMenuItem();
        ToolStripMenuItem nmLogShow = new ToolStripMenuItem();
        ToolStripMenuItem nmLogUpload = new ToolStripMenuItem();

        ToolStripMenuItem nmWashState = new ToolStripMenuItem();
        ToolStripMenuItem nmOrderShow = new ToolStripMenuItem();

        /// <summary>
        /// These four entries are shown, hidden or enabled by CallUpdateWebApiMenuIcons according
        /// to GlobalData permissions.
        /// </summary>
        ToolStripMenuItem nmNotifyBind = new ToolStripMenuItem();
        ToolStripMenuItem nmWebApiConnect = new ToolStripMenuItem();
        ToolStripMenuItem nmApp = new ToolStripMenuItem();
        ToolStripMenuItem nmStrategy = new ToolStripMenuItem();
        //===NotifyIcon END

        public StockSetting(MCKind kind, string regPath, string caption, string defaultLogPath)
            : base(kind, regPath, caption, defaultLogPath)
        {

        }

        protected override void Initialize()
        {
            // Base initialization runs first; the tray menu and the three eagerly built forms
            // follow it.
            base.Initialize();

            //Initialize Notify Icon Functions
            InitializeNotifyICon();

            //Initialize一般視窗
            _brokerConnectStateForm = new BrokerConnectStateForm(this);
            _logShowForm = new LogShowForm(this);
            // These three forms exist from here on, so the tray handlers that use them depend on
            // Initialize having run.
            _washStateForm = new WashStateForm(this , "洗價狀態視窗");

           


        }
        
        /// <summary>
        /// NotifyICon 由控制
        /// </summary>
        private void InitializeNotifyICon()
        {
            // Each entry gets a name, a label, usually an image, and its click handler;
            // nmStrategy, nmApp and nmWebApiConnect get no image.
            nmDisconnect.Name = "nmDisconnect";
            nmDisconnect.Text = "【證】切斷交易連線";
            nmDisconnect.Image = Properties.Resources.Disconnect;
            nmDisconnect.Click += NmDisconnect_Click;
            nmConnectState.Name = "nmConnectState";
            nmConnectState.Text = "【證】連線狀態";
            nmConnectState.Image = Properties.Resources.GvMonitorViewer;
            nmConnectState.Click += NmConnectState_Click;
            nmConnectSetting.Name = "nmConnectSetting";
            nmConnectSetting.Text = "【證】連線參數設定";
            nmConnectSetting.Image = Properties.Resources.ConnParams;
            nmConnectSetting.Click += NmConnectSetting_Click;
           
            nmOrderSetting.Name = "OrderSetting";
            nmOrderSetting.Text = "【證】委託參數設定";
            nmOrderSetting.Image = Properties.Resources.OrderManager;
            nmOrderSetting.Click += NmOrderSetting_Click;
            nmCommonSetting.Name = "CommonSetting";
            nmCommonSetting.Text = "【證】一般參數設定";
            nmCommonSetting.Image = Properties.Resources.CommonSettings;
            nmCommonSetting.Click += NmCommonSetting_Click;
            nmInventory.Name = "nmInventory";
            nmInventory.Text = "【證】庫存部位";
            nmInventory.Image = Properties.Resources.InventoryRollOver;
            nmInventory.Click += NmInventory_Click;
            nmAlarmSetting.Name = "nmAlarmSetting";
            nmAlarmSetting.Text = "【證】警示狀態 及 設定";
            nmAlarmSetting.Image = Properties.Resources.AlarmSetting;
            nmAlarmSetting.Click += NmAlarmSetting_Click;
            nmLogShow.Name = "nmLogShow";
            nmLogShow.Text = "【證】Log 檢視器";
            nmLogShow.Image = Properties.Resources.LogViewer;
            nmLogShow.Click += NmLogShow_Click;
            nmLogUpload.Name = "nmLogUpload";
            nmLogUpload.Text = "【證】Log上傳";
            nmLogUpload.Image = Properties.Resources.LogViewer;
            nmLogUpload.Click += NmLogUpload_Click;

            nmWashState.Name = "nmWashState";
            nmWashState.Text = "洗價狀態視窗";
            nmWashState.Image = Properties.Resources.LogViewer;
            nmWashState.Click += NmWashState_Click;

            nmOrderShow.Name = "nmOrderShow";
            nmOrderShow.Text = "委託狀態視窗狀態";
            nmOrderShow.Image = Properties.Resources.LogViewer;
            nmOrderShow.Click += NmOrderShow_Click;

            nmNotifyBind.Name = "nmNotifyBind";
            nmNotifyBind.Text = "行動通知設定視窗";
            nmNotifyBind.Image = Properties.Resources.CommonSettings;
            nmNotifyBind.Click += NmNotifyBind_Click;

            nmStrategy.Name = "nmStrategy";
            // The strategy label is computed here and recomputed in CallUpdateWebApiMenuIcons.
            nmStrategy.Text = GetStrategyIconName();
            nmStrategy.Click += NmStrategy_Click;

            nmApp.Name = "nmApp";
            nmApp.Text = "策略管家App設定";
            nmApp.Click += NmApp_Click;

            nmWebApiConnect.Name = "nmWebApiConnect";
            nmWebApiConnect.Text = "取得策略管家權限";
            nmWebApiConnect.Click += nmWebApiConnect_Click;


            // Menu order: connection entries, then common, inventory, alarm and log entries, then
            // wash and order status, then notify binding, then the strategy entries, with
            // separators between the groups.
            nICMenu.Items.AddRange(new ToolStripItem[] {
            nmDisconnect
            ,nmConnectState
            ,nmConnectSetting
            ,nmOrderSetting
            ,new ToolStripSeparator()
            ,nmCommonSetting
            ,nmInventory
            ,nmAlarmSetting
            ,nmLogShow
            ,nmLogUpload
            ,new ToolStripSeparator()
            ,nmWashState
            ,nmOrderShow
            ,new ToolStripSeparator()
            ,nmNotifyBind,
             new ToolStripSeparator()
            ,nmWebApiConnect
            ,nmStrategy
            });

            nIcon.ContextMenuStrip = nICMenu;
            nIcon.Visible = true;
            // Text and icon depend on MultiChartsKind; see SetNotifyIconByMCKind.
            SetNotifyIconByMCKind(nIcon, MultiChartsKind);
        }


        /// <summary>
        /// Raises OnWebApiConnectIconClick; with no subscriber the click does nothing.
        /// </summary>
        private void nmWebApiConnect_Click(object sender, EventArgs e)
        {
            OnWebApiConnectIconClick?.Invoke();
        }

        private void NmApp_Click(object sender, EventArgs e)
        {
            OnAppSettingIconClick?.Invoke();
        }

        /// <summary>
        /// Refreshes the tray items from the current GlobalData permissions. The WebApi connect
        /// entry shows only when strategy permission exists but FenviviaPlusPermissions is not
        /// granted.
        /// </summary>
        public override void CallUpdateWebApiMenuIcons()
        {
            this.nmNotifyBind.Visible = GlobalData.GlobalData.GetInstance().MCKindHasNotify;
            this.nmStrategy.Visible = GlobalData.GlobalData.GetInstance().MCKindHasStrategyPermission;
            // One permission flag enables both the app entry and the strategy entry.
            this.nmApp.Enabled = GlobalData.GlobalData.GetInstance().FenviviaPlusPermissions;
            this.nmStrategy.Enabled = GlobalData.GlobalData.GetInstance().FenviviaPlusPermissions;
            this.nmStrategy.Text = GetStrategyIconName();
            this.nmWebApiConnect.Visible = !GlobalData.GlobalData.GetInstance().FenviviaPlusPermissions && GlobalData.GlobalData.GetInstance().MCKindHasStrategyPermission;
        }

        private void NmStrategy_Click(object sender, EventArgs e)
        {
            OnStrategyIconClick?.Invoke();
        }

        private void NmAlarmSetting_Click(object sender, EventArgs e)
        {
            // Alarm, connection-setting and order-setting windows go through
            // ShowDialogAndBringToFront; the state, inventory and log windows go through
            // ShowAndBringToFront.
            ShowDialogAndBringToFront(_AlarmSettingForm);
        }

        private void NmDisconnect_Click(object sender, EventArgs e)
        {
            // Collects the BrokerKey of each enabled entry with a non-empty Broker. For example,
            // entries (enabled, "A"), (disabled, "B") and (enabled, "") give just the first key,
            // and an empty array is still passed when none match.
            List<string> brokers = new List<string>();
            foreach (var setting in BrokerConnectInformations)
            {
                if (setting.Enable && !String.IsNullOrEmpty(setting.Broker))
                {
                    brokers.Add(setting.BrokerKey);
                }
            }
            // DisconnectBroker receives the keys, not the Broker names.
            DisconnectBroker(brokers.ToArray());
        }

        private void NmConnectState_Click(object sender, EventArgs e)
        {
            // Shows the instance built in Initialize without creating a new one.
            ShowAndBringToFront(_BrokerConnectStateForm);
        }

        private void NmConnectSetting_Click(object sender, EventArgs e)
        {
            ShowDialogAndBringToFront(_BrokerConnectForm);
        }

        private void NmInventory_Click(object sender, EventArgs e)
        {
            ShowAndBringToFront(_InventoryForm);
        }

        private void NmOrderSetting_Click(object sender, EventArgs e)
        {
            ShowDialogAndBringToFront(_OrderSettingForm);
        }

        private void NmCommonSetting_Click(object sender, EventArgs e)
        {
            // Passes noParent: true, as the log upload entry does; these two are also the forms
            // that get recreated after disposal.
            ShowAndBringToFront(_CommonSettingForm, noParent: true);
        }
        private void NmLogShow_Click(object sender, EventArgs e)
        {
            ShowAndBringToFront(_LogShowForm);
        }
        private void NmLogUpload_Click(object sender, EventArgs e)
        {
            ShowAndBringToFront(_LogUploadForm, noParent: true);
        }

        private void NmNotifyBind_Click(object sender, EventArgs e)
        {
            // The notify binding and order status entries also just raise events; whatever they
            // open is up to the subscribers.
            OnNotifyBindIconClick?.Invoke();
        }

        private void NmOrderShow_Click(object sender, EventArgs e)
        {
            OnOrderShowIconClick?.Invoke();
        }

        private void NmWashState_Click(object sender, EventArgs e)
        {
            // Visibility is read before showing so that Reload runs only when the window goes from
            // hidden to shown. An already open window keeps its rows, and Reload's event
            // subscriptions are removed again when the window closes.
            var isVisible = false;
            var form = _WashStateForm;
            if(form != null)
            {
                isVisible = form.Visible;
            }

            ShowAndBringToFront(form);

            // form.Visible is read again after ShowAndBringToFront to see whether the window is
            // now shown.
            if(!isVisible && form.Visible)
            {
                form.Reload();
            }
        }

        /// <summary>
        /// 依據MCKind的不同，設定NotifyICon的文字及Icon
        /// </summary>
        /// <param name="icon">需要被調整的NotifyIcon</param>
        /// <param name="kind">目前的MCKind參數</param>
        private void SetNotifyIconByMCKind(NotifyIcon icon, MCKind kind)
        {
            // This icon (the plug-in's logo when it has one) is shared by every kind that has no
            // logo of its own.
            Icon brokerIcon = Core.GlobalData.GlobalData.GetInstance().Logo ?? Properties.Resources.FenviviaStock;

            // Kinds without a logo of their own use brokerIcon; the default case uses the same
            // text and icon as Broker_Wk1_New.
            switch (kind)
            {
                case MCKind.Broker_Wk1_New:
                    {
                        icon.Text = "【證】星河下單機";
                        icon.Icon = brokerIcon;
                        break;
                    }
                case MCKind.Capital_core:
                    {
                        icon.Text = "【證】青松下單機";
                        icon.Icon = Properties.Resources.CapitalLogo;
                        break;
                    }
                case MCKind.ConcordStock_core:
                    {
                        icon.Text = "【證】白鷺下單機";
                        icon.Icon = brokerIcon;
                        break;
                    }
                case MCKind.SolviTecStock_core:
                    {
                        icon.Text = "【證】遠山下單機";
                        icon.Icon = brokerIcon;
                        break;
                    }
                case MCKind.NorneMex_core:
                    {
                        icon.Text = "【證】晨光下單機";
                        icon.Icon = brokerIcon;
                        break;
                    }
                case MCKind.Obbera_Core:
                    {
                        icon.Text = "【證】海風下單機";
                        icon.Icon = Properties.Resources.ObberaICon;
                        break;
                    }
                case MCKind.EVTAVIK_Core:
                    {
                        icon.Text = "【證】竹林下單機";
                        icon.Icon = Properties.Resources.EVTAVIK_logo_S;
                        break;
                    }
                case MCKind.ArcherTrading_Core:
                    {
                        icon.Text = "【證】石橋下單機";
                        icon.Icon = Properties.Resources.SolviTecLogo;
                        break;
                    }
                default:
                    {
                        icon.Text = "【證】星河下單機";
                        icon.Icon = brokerIcon;
                        break;
                    }
            }
        }

        private void _CommonSettingForm_OnCommonSettingChange(CommonSetting setting)
        {
            // Copies the current LogPath into the log upload form, creating that form if none
            // exists or the old one was disposed.
            _LogUploadForm.LogPath = LogPath;
        }

        /// <summary>
        /// 匯入所有帳號資訊，會更新OderSetting表單的帳號的顯示
        /// </summary>
        public override void MakeAllOrderAccountList(BaseBroker.BaseBroker broker)
        {
            // The base builds OrderAccountList first. The order form is refreshed from it only
            // when it exists and is visible, so a hidden form is not updated here.
            base.MakeAllOrderAccountList(broker);
           
            //若更新，看是否有視窗在開啟狀態。
            if (_orderSettingForm != null)
            { //若有，強制refresh
                if (_orderSettingForm.Visible)
                {
                    _orderSettingForm.MakeAllOrderAccountList(OrderAccountList.AllList);
                }

            }

        }

        protected override void SaveRegistryHook(Microsoft.Win32.RegistryKey key)
        {
            // The base write runs first; ?. skips the reload when the connection form has never
            // been opened.
            base.SaveRegistryHook(key);
            _brokerConnectForm?.Reload();
        }
    }
}
