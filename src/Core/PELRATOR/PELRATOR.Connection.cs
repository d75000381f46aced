/*
 * Runs the connection lifecycle of the order engine. Start loads one BrokerWrapper for each
 * enabled connection key across all trade modules. It then connects each broker whose
 * order-machine ID is already verified, or queues the broker and requests verification;
 * VerifyApi_OnLogonState later connects the queued brokers or disconnects every enabled broker.
 * Broker state reports funnel through OnBrokerStateEvent, which derives IsConnected, clears
 * IsConnectionBusy, and, once no enabled broker is up, stops the daily cancel timer and marks
 * master orders stateless. IsConnectionBusy, set under _connectionLocker by Start and Close, keeps
 * the two from overlapping.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using Core.BaseBroker;
using Core.BusinessLogic;
using Core.BusinessLogic.OrderSplit;
using Core.PELRATOR.SettingList;
using Core.BelveLia.Enums;
using Core.MCOrderInterface;
using Core.Setting;
using Core.Setting.Alarm;
using DiffSnapshotLib;
using KwayExceptionLib;
using libOrderVerifyApi;
using Microsoft.Win32;
using PopupNotification;
using ExtLib.Enum;

namespace Core.PELRATOR
{
    public partial class PELRATOR : IDisposable
    {
        #region 宣告 

        #region 連線管理
        /// <summary>
        /// 交易系統整體連線狀態
        /// true:全部連線 false:斷線中
        /// </summary>
        public bool IsConnected
        {
            get { return _isConnected; }
            private set { _isConnected = value; }
            
        }
        /// <summary>
        /// Merges the account keys reported by every enabled broker with the account group keys
        /// configured in each module. The HashSet drops duplicates, and a broker that has not
        /// reported yet contributes nothing.
        /// </summary>
        public string[] GetAccountList()
        {
            HashSet<string> list = new HashSet<string>();
            //此閥連上的所有帳號
            foreach (KeyValuePair<string, BrokerWrapper> item in _enableBrokerDic)
            {
                if (item.Value.Acclist != null)
                {
                    foreach (BaseBroker.AccRec acc in item.Value.Acclist)
                    {
                        list.Add(acc.AccKey);
                    }
                } 
            }
            //設定檔內的所有帳號群
            foreach (KeyValuePair<ETradeModule, Core.PELRATOR.SettingList.Setting> item in _settingList)
            {
                foreach (string key in item.Value.Base.OrderAccountList.Keys)
                {
                    list.Add(key);
                }
            }
            return list.ToArray();
        }
        #endregion

        #endregion Definition

        #region 初始化

        /// <summary>
        /// 啟動連線
        /// </summary>
        public void Start(bool doTestConnect = false)
        {
            // The flag is checked and set inside one lock, so a second Start or a Close cannot
            // slip in between. It is cleared by OnBrokerStateEvent once a report settles at
            // Connected or at the final disconnect, or by the load-failure path below.
            lock (_connectionLocker)
            {
                if (IsConnectionBusy)
                {
                    InfoLog("連線或斷線執行中:禁止連線");
                    PopupNotification.NotificationManager.Information("連線或斷線執行中:禁止連線", 3000);
                    return;
                }
                else
                {
                    IsConnectionBusy = true;
                }
            }
            
            SetDayChangeTimer();
            bool hasActiveModules = false;

            // The enabled set is rebuilt on every start. _brokerWrapperDic keeps wrappers across
            // starts, so LoadBroker can reuse them.
            _enableBrokerDic.Clear();

            foreach (KeyValuePair<ETradeModule, Core.PELRATOR.SettingList.Setting> item in _settingList)
            {
                Core.Setting.BaseSetting set = item.Value.Base;
                // Each module's account list is emptied and saved before connecting, so it is
                // refilled only from accounts the brokers report in this session.
                set.AccList.Clear();
                set.SaveAccList();

                if (set.InventoryCommonSetting.UpdateMode == Setting.Inventory.InventoryUpdate.Restart)
                {
                    set.ClearAllInventory();
                }
                InfoLog(string.Format("[{0}] Start", item.Key));
                if (item.Value.Base is FutureSetting)
                {
                    FutureSetting fset = item.Value.Base as FutureSetting;
                    InfoLog(string.Format("轉倉模組內容: {0}", fset.SwitchMonthGroupList));
                }
                foreach (var csi in item.Value.BrokerConnectInformations)
                {
                    Core.Setting.BrokerConnect.BrokerConnectInformation info = csi as Core.Setting.BrokerConnect.BrokerConnectInformation;
                    string brokerKey = info.BrokerKey;

                    try
                    {
                        // Disabled connections are skipped. A broker key that appears in several
                        // modules enters the enabled set once, but LoadBroker still links it to
                        // every module that lists it.
                        if (info.Enable)
                        {
                            BrokerWrapper bw = LoadBroker(item.Value, info);
                            if (!_enableBrokerDic.ContainsKey(brokerKey))
                            {
                                _enableBrokerDic.Add(brokerKey, bw);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        NotificationManager.Warning("載入Broker失敗[" + brokerKey + "]： " + ex.Message, null, 5000);
                        WarningLog("載入Broker失敗[" + brokerKey + "]： " + ex.Message + ", " + ex.GetSimplifiedStackTrace());
                        // One broker failing to load ends Start before any broker connects, and
                        // frees Start and Close again.
                        IsConnectionBusy = false;
                        return;
                    }
                }
            }

            //連線流程
            foreach (BrokerWrapper bk in _enableBrokerDic.Values.ToArray())
            {
                hasActiveModules = true;
                CheckVerifyAndConnect(bk);
                
            }
            // The clear-order settings come from the first module only. A TimeToClearOrder that
            // TimeSpan cannot parse turns the daily cancel off. Example: 13:45:00 gives 134500.
            if (_enableBrokerDic.Count > 0)
            {
                var firstSettingBase = _settingList.First().Value.Base;
                _enableClearOrder = firstSettingBase.EnableClearOrder;
                TimeSpan time;
                if (TimeSpan.TryParse(firstSettingBase.TimeToClearOrder, out time))
                {
                    _timeToCloseOrder = time.Hours * 10000 + time.Minutes * 100 + time.Seconds;
                }
                else
                {
                    _enableClearOrder = false;
                }
                StartTimeJob();
            }
            // With no enabled connection, a short-lived thread reports AllDisconnect after 300 ms.
            // With the enabled set empty, that report becomes the final disconnect in
            // OnBrokerStateEvent, which clears IsConnectionBusy.
            if (!hasActiveModules)
            {
                Thread t = new Thread(delegate ()
                {
                    System.Threading.Thread.Sleep(300);
                    InfoLog("無設定連線");
                    OnBrokerStateEvent(StateFlag.AllDisconnect, null, "無設定連線");
                });
                t.Start();
            }
            
        }
        private void CheckVerifyAndConnect(BrokerWrapper bk)
        {

            // Decides for each broker from its last state. WaitAccount and Connected only
            // republish that state. Wait means a verification is already pending, so nothing is
            // done. Any other state checks the verification table.
            string ark_id = bk.Broker.ArkOrdID;
            switch (bk.State)
            {
                case StateFlag.WaitAccount:
                    OnBrokerStateEvent(StateFlag.WaitAccount, bk, "已連線，正在取得帳號");
                    return;
                case StateFlag.Connected:
                    OnBrokerStateEvent(StateFlag.Connected, bk, "連線成功");
                    return;
                case StateFlag.Wait:
                    break;
                default:
                    bool isVerifyed = false;
                    VerifyStateFlag flag;
                    // A verified entry for _SUPER_ARK_ID lets every broker connect even when its
                    // own ID has not been verified.
                    if (_arkVerifyList.TryGetValue(_SUPER_ARK_ID, out flag))
                    {
                        isVerifyed = (flag == VerifyStateFlag.Verifyed);
                    }

                    if (!isVerifyed && _arkVerifyList.TryGetValue(ark_id, out flag))
                    {
                        isVerifyed = (flag == VerifyStateFlag.Verifyed);
                    }

                    if (isVerifyed)
                    {
                        bk.VerifyState = VerifyStateFlag.Verifyed;
                        bk.Connect(true);
                    }
                    else
                    {
                        // The broker waits in the shared list until VerifyApi_OnLogonState reports
                        // its ID. A new request is started only when the looked-up state is not
                        // already Verifying, so brokers sharing a pending ID just wait for that
                        // result.
                        AddWaitVerifyBrokers_ThreadSafe(bk);
                        if (flag != VerifyStateFlag.Verifying)
                        {
                            flag = VerifyStateFlag.Verifying;
                            // Setting Verifying also moves the wrapper's State to Wait, so a later
                            // Start skips this broker through the Wait case.
                            bk.VerifyState = flag;
                            InfoLog("下單機權限驗證[" + bk.BrokerKey + "]: " + bk.Broker.ArkOrdID);
                            OnBrokerStateEvent(StateFlag.Wait, bk, "FENVIVIA 權限驗證中...");
                            VerifyPermissions(ark_id, bk);
                        }
                    }
                    break;
            }
        }
        /// <summary>
        /// IDs already verified return early. An unknown ID gets a Verifying entry under
        /// _arkVerifyLock. VerifyApi_OnLogonState only records results for IDs present in
        /// _arkVerifyList, so the entry added here is what lets a later result be stored.
        /// </summary>
        private void VerifyPermissions(string arkID, BrokerWrapper bk = null)
        {
            VerifyStateFlag flag;
            lock (_arkVerifyLock)
            {
                if (_arkVerifyList.TryGetValue(arkID, out flag))
                {
                    if (flag == VerifyStateFlag.Verifyed)
                    {
                        InfoLog("下單機驗證[" + arkID + "]: 權限已驗證");
                        return;
                    }
                }
                else
                {
                    _arkVerifyList.Add(arkID, VerifyStateFlag.Verifying);
                }
            }
            // Spaces logon requests at least 200 ms apart, blocking the caller. If the last
            // request started 50 ms ago, this sleeps 150 ms.
            TimeSpan ts = DateTime.Now - _lastVerifyTime;
            if (ts.TotalMilliseconds < 200)
            {
                Thread.Sleep((int)(200 - ts.TotalMilliseconds));
            }
            _lastVerifyTime = DateTime.Now;
            InfoLog("下單機驗證[" + arkID + "]: 開始");
            // A false return is treated as an immediate failure: the ID is marked Disconnect and,
            // when a broker was given, that broker is reported Disconnected. On true nothing more
            // happens here.
            if (!_verifyApi.FunLogon(arkID))
            {
                _arkVerifyList[arkID] = VerifyStateFlag.Disconnect;
                WarningLog("下單機驗證[" + arkID + "]: 權限驗證失敗");

                if (bk != null)
                {
                    OnBrokerStateEvent(StateFlag.Disconnected, bk, "FENVIVIA 權限驗證失敗");
                }
            }
        }

#endregion 初始化

        #region 下單

        #region 定時器
        private void StartTimeJob()
        {
            // The previous timer is stopped and dropped first, so repeated starts never leave two
            // timers cancelling orders.
            CloseTimeJob();
            lock (this._timeJobLocker)
            {
                if (this._timer == null)
                {
                    // After CloseTimeJob this field is always null, so a new Windows Forms timer
                    // is created, and its Tick handler runs on the UI thread.
                    this._timer = new System.Windows.Forms.Timer();
                }
                InfoLog("---開始TimeJob----" + System.DateTime.Now.ToShortTimeString());
                // Removing the handler before adding it keeps it attached only once.
                this._timer.Tick -= new EventHandler(this.Timer_TimeJob);
                this._timer.Tick += new EventHandler(this.Timer_TimeJob);
                this._timer.Interval = 1000;
                // Seeding the last tick with the current time means a clear time that passed
                // earlier today does not fire on the first tick.
                this._lastTimeJobTime = DateTime.Now.Hour * 10000 + DateTime.Now.Minute * 100 + DateTime.Now.Second;
                this._timer.Start();
            }
        }
        private void Timer_TimeJob(object sender, EventArgs e)
        {
            DateTime now = DateTime.Now;
            // The time is packed as HHmmss in an int to match _timeToCloseOrder; for example,
            // 14:30:05 becomes 143005.
            int time = now.Hour * 10000 + now.Minute * 100 + now.Second;
            // Fires when the set second lies after the last tick and up to this one (across
            // midnight too), so a tick that is late or skips that second, for example because the
            // UI thread is busy, still cancels once that day.
            int lastTime = this._lastTimeJobTime;
            this._lastTimeJobTime = time;
            // Example: a last tick of 235959 and this tick of 000001 wrap past midnight, so the
            // second test fires for a clear time of 000000. With a last tick of 143000, a current
            // tick of 143002 and a clear time of 143001, the first test fires.
            if (_enableClearOrder && (lastTime <= time
                ? lastTime < this._timeToCloseOrder && this._timeToCloseOrder <= time
                : lastTime < this._timeToCloseOrder || this._timeToCloseOrder <= time))
            {
                this.CancelAllOrder();
            }
        }
        private void CloseTimeJob()
        {
            InfoLog("---中斷TimeJob----" + System.DateTime.Now.ToShortTimeString());
            lock (this._timeJobLocker)
            {
                if (this._timer != null && this._timer.Enabled)
                {
                    this._timer.Stop();
                }
                this._timer = null;
            }
        }
        #endregion

        /// <summary>
        /// 傳送APP通知:MC連線訊息
        /// </summary>
        public void SendAppNotify_MCConnect()
        {
            this.SendAppNotify(EAPPNotificationType.ConnectState, "Multicharts 連線完成");
        }
        /// <summary>
        /// 傳送APP通知:MC執行連線程序
        /// </summary>
        public void SendAppNotify_ExecuteMCConnect()
        {
            this.SendAppNotify(EAPPNotificationType.ConnectState, "Multicharts 執行連線");
        }
        /// <summary>
        /// 傳送APP通知:MC斷線訊息
        /// </summary>
        public void SendAppNotify_MCDisconnect()
        {
            this.SendAppNotify(EAPPNotificationType.ConnectState, "Multicharts 連線中斷");
        }

        /// <summary>
        /// 傳送APP通知:MC執行斷線程序
        /// </summary>
        public void SendAppNotify_ExecuteMCDisconnect()
        {
            this.SendAppNotify(EAPPNotificationType.ConnectState, "Multicharts 執行斷線");
        }

        #endregion


        #region 建立,連線,中斷
        
        /// <summary>
        /// 建立模組環境
        /// </summary>
        private SettingList.SettingList CreateSettings(ETradeModule[] modules, MCKind kind, string regPath, string defaultLogPath)
        {
            SettingList.SettingList list = new SettingList.SettingList();
            // CreateSubKey opens the key or creates it when missing, so a first run reads no
            // module values and enables no module.
            using (RegistryKey keyModule = Registry.CurrentUser.CreateSubKey(regPath))
            {
                //讀取交易模組的設定
                foreach (ETradeModule item in modules)
                {
                    // A module is enabled only when the value named after the enum member reads
                    // exactly 1. A missing value or any other text leaves the module out.
                    if (keyModule.GetValue(item.ToString())?.ToString() == "1")
                    {
                        var setting = list.CreateSetting(item, kind, _caption, regPath, defaultLogPath);
                        setting.OnAccountGroup += Setting_OnAccountGroup;
                        setting.OnBrokerConnectTest += Setting_OnBrokerConnectTest;
                        setting.OnDisconnectBroker += Setting_OnDisconnectBroker;
                        setting.Base.AlarmManager.OnAlarmMsg += Setting_OnAlarmMsg;
                    }

                }
            }
            if (kind == MCKind.OrderFenvivia && list.Count == 0)
            {
                NotificationManager.Error("下單機找不到可使用的交易模組", 0);
            }
            return list;
        }
        /// <summary>
        /// 當交易模式需斷開某  List of <see cref="BrokerWrapper"/> in <see cref="PELRATOR.SettingList"/> .
        /// </summary>
        private void Setting_OnDisconnectBroker(string[] brokers, bool checkOrder)
        {
            // Keys not present in _brokerWrapperDic are ignored. A broker shared by more than one
            // module asks for confirmation first, because closing it stops trading in the others
            // too; answering No skips only that broker.
            foreach (string bk in brokers)
            {
                BrokerWrapper broker;
                if (_brokerWrapperDic.TryGetValue(bk, out broker))
                {
                    if (broker.Settings.Count > 1 
                        && System.Windows.Forms.MessageBox.Show("[" + broker.BrokerKey + "]在證券/期貨皆為啟動狀態\n" + "若關閉後將無法進行交易\n\n" +"是否中斷連線？",
                                                                "切斷交易連線",
                                                                MessageBoxButtons.YesNo,
                                                                MessageBoxIcon.Exclamation) == DialogResult.No )
                    {
                        continue;
                    }
                    CloseBroker(broker, checkOrder);
                }
            }
        }

        private void Setting_OnAlarmMsg(int tradeId
                                      , string[] orderAccts
                                      , BaseSetting setting
                                      , OrderAlarmInfo orderAlarm
                                      , AccountAlarmInfo[] accountAlarms
                                      , string alarmMessage)
        {
        }
        private void Setting_OnBrokerConnectTest(SettingList.Setting set, Core.Setting.BrokerConnect.BrokerConnectInformation info)
        {
        }
        private void Setting_OnAccountGroup(string settingName, Dictionary<string, Core.Setting.OrderAccount.OrderAccountGroup> list)
        {
        }

        /// <summary>
        /// 取得各Setting模組 
        /// </summary>
        public Dictionary<ETradeModule, string[]> GetSettingModeNames()
        {
            Dictionary<ETradeModule, string[]> settingModeNamesDic = new Dictionary<ETradeModule, string[]>();
            foreach (var item in _settingList)
            {
                settingModeNamesDic.Add(item.Key, item.Value.Base.OrderModeNames);
            }
            return settingModeNamesDic;
        }
        /// <summary>
        /// 取得某個模組設定下，交易模式所有的模式名稱
        /// </summary>
        public string[] GetSettingModeNames(ETradeModule module)
        {  
            SettingList.Setting tradeSetting = null;
            if (this._settingList.TryGetValue(module, out tradeSetting))
            {
                return tradeSetting.Base.OrderModeNames;
            }
            // Returns null, not an empty array, for a module that is not loaded.
            return null;
        }
        #endregion

        #region 斷線
        /// <summary>
        /// 斷線Borkers
        /// </summary>
        public void Close()
        {
            lock (_connectionLocker)
            {
                if (IsConnectionBusy)
                {
                    InfoLog("連線或斷線執行中:禁止斷線");
                    PopupNotification.NotificationManager.Information("連線或斷線執行中:禁止斷線", 3000);
                    return;
                }
                else
                {
                    IsConnectionBusy = true;
                }
            }
            BrokerWrapper[] bks = _enableBrokerDic.Values.ToArray();
            HashSet<BrokerWrapper> closedBks = new HashSet<BrokerWrapper>();
            bool isDenied = false;
            // Modules that deny disconnection are skipped entirely. A broker they share with
            // another module can still be closed while that other module is processed.
            foreach (Core.PELRATOR.SettingList.Setting set in _settingList.Values)
            {
                Core.Setting.BaseSetting baseSet = set.Base;
                if (baseSet.Common.DisconnectDeny)
                {
                    string msg = string.Format("{0}-禁止MC切斷連線, 如有需要請手動斷線!", baseSet.Type);
                    InfoLog(msg);
                    NotificationManager.Warning(msg, 5000);
                    // One module that refuses disconnection clears the busy flag once the other
                    // modules have gone on to close their brokers.
                    isDenied = true;
                    continue;
                }
                // Each module's own CheckOrderDisconnect decides whether open orders are asked
                // about, for the brokers that module closes first.
                bool checkOrder = baseSet.Common.CheckOrderDisconnect;
                // A broker shared by several modules is passed to CloseBroker once, by the first
                // module that contains it.
                foreach (var bk in bks)
                {
                    if (baseSet.ContainsBroker(bk.BrokerKey) && closedBks.Add(bk))
                    {
                        CloseBroker(bk, checkOrder);
                    }
                }
            }
            // Without a denial, the flag stays set until OnBrokerStateEvent clears it on the final
            // disconnect report. With a denial, some brokers may never report, so the flag is
            // cleared here to keep Start and Close usable.
            if (isDenied)
            {
                IsConnectionBusy = false;
            }
        }

        /// <summary>
        /// 中斷單一Broker連線，尚有未成交委託時詢問是否先刪單
        /// </summary>
        private void CloseBroker(BrokerWrapper broker, bool checkOrder)
        {
            // Asks only when checkOrder is on and the broker still holds pending orders. Choosing
            // Cancel, or getting no prompt at all, disconnects at once and leaves the orders in
            // place.
            if (checkOrder && broker.OrderCount > 0
                && System.Windows.Forms.MessageBox.Show(string.Format("[{0}]尚有{1}筆委託未成交，是否取消委託？\n保留的委託，將無法在MultiCharts內刪改", broker.BrokerName, broker.OrderCount),
                                                        "提示",
                                                        MessageBoxButtons.OKCancel,
                                                        MessageBoxIcon.Asterisk,
                                                        MessageBoxDefaultButton.Button1,
                                                        MessageBoxOptions.DefaultDesktopOnly) == DialogResult.OK)
            {
                broker.CancelAllOrder();
                broker.Broker.SetBrokerClosing();
                Thread waitCancelThread = new Thread(delegate ()
                {
                    // Polls every 100 ms for up to about 10 seconds of measured time, so the
                    // disconnect follows the cancels. It disconnects early once the pending count
                    // reaches zero, and disconnects anyway when the time runs out.
                    double remainTime = 10000;
                    while (remainTime >= 0)
                    {
                        DateTime startTime = DateTime.Now;
                        Thread.Sleep(100);
                        if (broker.OrderCount <= 0)
                        {
                            InfoLog(broker.BrokerName + ":已清空所有暫存委託單，執行斷線程序");
                            broker.Disconnect();
                            return;
                        }
                        remainTime -= (DateTime.Now - startTime).TotalMilliseconds;
                    }
                    InfoLog(broker.BrokerName + ":超過刪單等待時間，執行斷線程序");
                    broker.Disconnect();
                });
                // Running on a background thread keeps the caller from blocking during the wait,
                // and does not keep the process alive on exit.
                waitCancelThread.IsBackground = true;
                waitCancelThread.Start();
                return;
            }
            broker.Disconnect();
        }
        #endregion

        /// <summary>
        /// Returns the single wrapper for a connection key. The wrapper is created, and the
        /// engine's handlers wired to it, only the first time; later calls, for example from a
        /// second module, refresh its connection setting and time jobs instead.
        /// </summary>
        private BrokerWrapper LoadBroker(Core.PELRATOR.SettingList.Setting setting, Core.Setting.BrokerConnect.BrokerConnectInformation info)
        {
            InfoLog(string.Format("載入Broker {0} {1}", setting.Base.Type, info.Broker));
            BrokerWrapper bw;
            if (!_brokerWrapperDic.TryGetValue(info.BrokerKey, out bw))
            {
                bw = new BrokerWrapper(info, _logger);
                
                //Broker連線狀態報告
                bw.OnConnectState += Broker_OnConnectState;

                //Broker帳號列表報告
                bw.OnAccList += Broker_OnAccList;
                
                //Broker委託回報
                bw.OnOrderReply += Borker_OnOrderReply;

                //Broker成交回報
                bw.OnDealReply += Bk_OnDealReply;

                //Broker庫存查詢回報
                bw.OnQueryInventoryReply += Broker_OnQueryInventoryReply;

                //Broker委託查詢回報
                bw.OnQueryOrderReply += Broker_OnQueryOrderReply;

                _brokerWrapperDic.Add(bw.BrokerKey, bw);

            }
            else
            {
                bw.ConnectInformation = info;
                bw.MergeTimeJobs(info.TimeJobs);
            }
            // Module-specific links, meaning the connection-state entry and the inventory
            // handlers, are added only while this setting is absent from the wrapper's Settings.
            // Each module that shares the wrapper gets its own handlers.
            if (!bw.Settings.Contains(setting))
            {
                setting.AddBrokerConnectState(bw.BrokerKey, bw);
                //Broker成交查詢回報
                bw.OnDealReply += setting.UpdateInventory;
                bw.OnQueryInventoryReply += setting.LoadInventory;
            }
            return bw;
        }

        #region BrokerWrapper事件集成

        /// <summary>
        /// Broker連線狀態回報
        /// </summary>
        private void Broker_OnConnectState(StateFlag flag, string message, BrokerWrapper broker)
        {
            // Every broker report updates the overall state, sends the app a text of broker key,
            // state description and message, and rebroadcasts connection subscriptions.
            this.OnBrokerStateEvent(flag, broker, message);
            this.SendAppNotify(EAPPNotificationType.ConnectState, broker.BrokerKey + ":" + flag.GetEnumDescription() + " - " + message);
            this.BroadcastAPPData_SubscribeConnect();
        }
        /// <summary>
        /// Turns one broker's report into the overall state. Connected is passed on only when every
        /// enabled broker is connected. Wait and WaitAccount are dropped once the whole set is
        /// connected. A disconnect-type report is dropped, with a warning, while any enabled broker
        /// is still waiting or connected; otherwise it becomes UnrecoverableError, the final
        /// disconnect.
        /// </summary>
        private void OnBrokerStateEvent(StateFlag flag, BrokerWrapper bw, string message)
        {
            string bkKey = "";
            string host = "";
            string id = "";
            if (bw != null)
            {
                bkKey = bw.BrokerKey;
                host = bw.ConnectHost;
                id = bw.ConnectID;
            }
            InfoLog(string.Format("連線狀態[{0}]: BrokerKey={1}, ConnectHost={2}, ConnectID={3}, Msg={4}", flag, bkKey, host, id, message));
            
            // The query is lazy: each broker's State is read when Any runs below, not at this
            // line.
            var enabledBrokers = this._enableBrokerDic.Values.Where(b => b.ConnectInformation.Enable);
            switch (flag)
            {
                case StateFlag.Connected:
                    if (enabledBrokers.Any(b => b.State != StateFlag.Connected))
                    {
                        return;
                    }
                    IsConnected = true;
                    break;
                case StateFlag.WaitAccount:
                case StateFlag.Wait:
                    if (IsConnected)
                    {
                        return;
                    }
                    break;
                case StateFlag.Disconnected:
                case StateFlag.AllDisconnect:
                case StateFlag.DuplicationOrigin:
                case StateFlag.ConnectTimeout:
                case StateFlag.UnrecoverableError:
                    if (enabledBrokers.Any(o => o.State == StateFlag.Wait || o.State == StateFlag.WaitAccount || o.State == StateFlag.Connected))
                    {
                        // No warning is shown when either the reported flag or the broker's
                        // recorded state is UnrecoverableError.
                        if (flag != StateFlag.UnrecoverableError && bw.State != StateFlag.UnrecoverableError)
                        {
                            NotificationManager.Warning(bw.Broker.BrokerDesc + " 連線發生問題!: " + message, 30000);
                        }
                        return;
                    }

                    // Rewriting the flag makes the form-lock, busy and listener steps below treat
                    // every final disconnect alike. Before those steps, the timer stops, wash
                    // orders are cancelled and all master orders become NoneState.
                    flag = StateFlag.UnrecoverableError;
                    CloseTimeJob();
                    CancelWashOrder();
                    WarningLog("CSTC已離線");
                    this.OnPELRATORDisconnected();
                    IsConnected = false;
                    break;
                default:
                    break;
            }
            // LockFormOpen receives false only for the final disconnect, and true for every other
            // flag that reaches this line.
            Core.Setting.BaseSetting.LockFormOpen(flag != StateFlag.UnrecoverableError);
            lock (_connectionLocker)
            {
                // Busy stays set for Wait, WaitAccount and any other flag apart from Connected and
                // UnrecoverableError, which blocks Start and Close until the connection settles.
                IsConnectionBusy = (flag != StateFlag.Connected && flag != StateFlag.UnrecoverableError);
            }
            this.OnBrokerState?.Invoke(flag, message);
        }
        

        /// <summary>
        /// 帳號列表
        /// </summary>
        private void Broker_OnAccList(AccRecs accs, string errmsg, BrokerWrapper broker)
        {
            // A null account list counts as empty, so it takes the warning path.
            string[] accts = (accs == null) ? new string[] {} : accs.Select(a => a.AccKey).ToArray();
            // Accounts are processed only when errmsg is exactly empty and at least one account
            // came back; a null errmsg also leads to the warning.
            if (errmsg == "" && accts.Length > 0)
            {
                var userList = new List<AppUserInfo>();
                string appMCKind = "";
                switch (_mcKind)
                {
                    case MCKind.OrderFenvivia:
                        appMCKind = "0";
                        break;
                    // The default MCKind value sends an empty kind, OrderFenvivia sends "0", and
                    // every other kind sends "1".
                    case default(MCKind):
                        break;
                    default:
                        appMCKind = "1";
                        break;
                }
                // One entry is built for each account, all sharing this broker's ID, connection
                // ID, user ID and hashed password.
                foreach (string acct in accts)
                {
                    var appUser = new AppUserInfo();
                    appUser.BrokerID = broker.Broker.BrokerID;
                    appUser.ConnectionID = broker.Broker.ArkOrdID;
                    appUser.userID = broker.ConnectID;
                    appUser.PW = broker.SecurePwdForApp;
                    appUser.userAccount = acct;
                    appUser.Kind = appMCKind;
                    userList.Add(appUser);
                }

                // Every linked module with app push enabled sends the same list, so two such
                // modules post it twice.
                foreach (var set in broker.Settings)
                {
                    var baseSet = set.Base;
                    if (baseSet.AppSetting.AppSend)
                    {
                        InfoLog(string.Format("App推播- AppSender.SendUserInfoMsg: UserListCount={0}", userList.Count));
                        string rlt = this._appSender.SendUserInfoMsg(userList);
                        InfoLog("App推播- AppSender.SendUserInfoMsg Result: " + rlt);
                    }

                    var acclist = baseSet.AccList;
                    // New accounts are appended only when the list's Contains does not find them,
                    // and each module's list is saved once.
                    foreach (var acc in accs)
                    {
                        if (!acclist.Contains(acc))
                        {
                            acclist.Add(acc);
                        }
                    }
                    baseSet.SaveAccList();
                }
            }
            else
            {
                WarningLog(string.Format("[{0}] 取得帳號錯誤: AcctCnt={1}, Msg={2}", broker.BrokerKey, accts.Length, errmsg));
            }
            // Listeners receive the broker ID, the account keys and the error text in both the
            // success and the error case.
            this.OnAccountList?.Invoke(broker.Broker.BrokerID, accts, errmsg);
        }

        #endregion BrokerWrapper事件集成


        #region 權限驗證回報

        /// <summary>
        /// 權限驗證回報
        /// </summary>
        private void VerifyApi_OnLogonState(string Account
                                          , string Pass
                                          , string sBrokerNo
                                          , int iState
                                          , string sMsg)
        {
            VerifyStateFlag stateFlag;
            StateFlag cState;
            string message;
            // Maps the API's state codes as the cases list them. Any code not listed is treated as
            // Disconnect, with AllDisconnect as the broker state.
            switch (iState)
            {
                case 33:
                    stateFlag = VerifyStateFlag.TickOut;
                    cState = StateFlag.UnrecoverableError;
                    message = "FENVIVIA 權限重複登入，遭剔除";
                    break;
                case 5:
                    stateFlag = VerifyStateFlag.Verifyed;
                    cState = StateFlag.Wait;
                    message = "Broker 連線中...";
                    break;
                case 30:
                    stateFlag = VerifyStateFlag.NoPermission;
                    cState = StateFlag.AllDisconnect;
                    message = "FENVIVIA 權限失效";
                    break;
                case -97:
                    stateFlag = VerifyStateFlag.ServiceError;
                    cState = StateFlag.UnrecoverableError;
                    message = "FENVIVIA 驗證伺服器錯誤";
                    break;
                case -98:
                    stateFlag = VerifyStateFlag.Timeout;
                    cState = StateFlag.UnrecoverableError;
                    message = "FENVIVIA 權限驗證逾時";
                    break;
                default:
                    stateFlag = VerifyStateFlag.Disconnect;
                    cState = StateFlag.AllDisconnect;
                    message = "FENVIVIA 權限無法連線";
                    break;
            }

            InfoLog(string.Format("下單機驗證 [{0}]：Account={1}, BrokerNo={2}, iState={3}, Msg={4}",
                sBrokerNo, Account, sBrokerNo, iState, sMsg));

            string arkId = sBrokerNo;
            // Results for IDs not in _arkVerifyList are ignored.
            if (!_arkVerifyList.ContainsKey(arkId))
            {
                return;
            }
            _arkVerifyList[arkId] = stateFlag;

            // Works on a snapshot, because brokers are removed from the waiting list inside the
            // loop.
            BrokerWrapper[] waitbks = _waitVerifyBrokers.ToArray();
            if (stateFlag == VerifyStateFlag.Verifyed)
            {
                //驗證成功
                InfoLog("下單機驗證成功 [" + sBrokerNo + "]");
                foreach (BrokerWrapper bw in waitbks)
                {
                    if (bw.Broker.ArkOrdID == arkId)
                    {
                        try
                        {
                            InfoLog(string.Format("下單機驗證成功[{0}]: {1} 開始連線, CurrentThread={2}", sBrokerNo, bw.BrokerKey, Thread.CurrentThread.ManagedThreadId));
                            // VerifyState must be Verifyed before Connect(true), which refuses to
                            // connect otherwise. The Wait report and the removal from the waiting
                            // list both happen before the connect call.
                            bw.VerifyState = stateFlag;
                            this.OnBrokerStateEvent(cState, bw, message);
                            RemoveWaitVerifyBrokers_ThreadSafe(bw);
                            //執行連線
                            bw.Connect(true);
                        }
                        catch (Exception ex)
                        {
                            // A failing broker is logged, and the loop goes on to the other
                            // brokers waiting for this ID.
                            WarningLog(string.Format("下單機連線錯誤[{0}]:BrokerNo={1}, CurrentThread={2}, {3}", sBrokerNo, sBrokerNo, Thread.CurrentThread.ManagedThreadId, ex.GetSimplifiedStackTrace()));
                        }
                    }
                }
            }
            else if ((stateFlag == VerifyStateFlag.NoPermission
                 || stateFlag == VerifyStateFlag.TickOut
                 || stateFlag == VerifyStateFlag.ServiceError
                 || stateFlag == VerifyStateFlag.Timeout
                 || stateFlag == VerifyStateFlag.Disconnect) 
               )
            {
                BrokerWrapper bw;
                // The failure popup names only the first waiting broker that used this ID, and
                // none is shown if no broker was waiting.
                if ((bw = waitbks.FirstOrDefault(o => o.Broker.ArkOrdID == arkId)) != null)
                {
                    NotificationManager.Warning(string.Format("{0} 下單機驗證失敗[{1}]：Account={2}, Msg={3}", bw.ConnectInformation.BrokerName, stateFlag, Account, sMsg), "中斷連線", 0);
                }


                // A NoPermission, TickOut, ServiceError, Timeout or Disconnect result for any one ID
                // disconnects every enabled broker, not only the brokers using that ID.
                foreach (BrokerWrapper bw2 in _enableBrokerDic.Values)
                {
                    
                    try
                    {

                        string warningMsg = string.Format("下單機驗證失敗，中斷連線[{0}({1})]：{2}"
                                                         , bw2.BrokerKey
                                                         , stateFlag
                                                         , sMsg);
                        InfoLog(warningMsg);
                        bw2.VerifyState = stateFlag;

                        // Each broker is disconnected inside its own try block, so one exception
                        // is logged without stopping the rest.
                        bw2.Disconnect();
                    }
                    catch (Exception ex)
                    {
                        WarningLog("下單機離線錯誤:BrokerNo=" + sBrokerNo + ", " + ex.GetSimplifiedStackTrace());
                    }
                }
                // Listeners are told Disconnected directly here rather than through
                // OnBrokerStateEvent. IsConnected and IsConnectionBusy change only when the
                // brokers' own disconnect reports arrive.
                this.OnBrokerState?.Invoke(StateFlag.Disconnected, "下單機驗證失敗: Account=" + Account);
            }
        }
        #endregion 權限驗證回報

        /// <summary>
        /// PELRATOR 已中斷連線
        /// </summary>
        public void OnPELRATORDisconnected()
        {
            // The change event fires for each order while the master order collection's Lock is
            // held, so handlers run inside that lock.
            lock (this._masterOrders.Lock)
            {
                foreach (var order in this._masterOrders)
                {
                    order.Value.State = MasterOrderState.NoneState;
                    this.OnMasterOrderDataChanged(order.Value);
                }
            }
        }

        /// <summary>
        /// 掃描某個資料夾底下所有過舊的下單檔資料夾
        /// </summary>
        /// <returns>List of obsolete folder paths.</returns>
        private List<string> ObsoleteOrderDataFolder()
        {
            // Get the directory from the givev path.
            string path = _MC_ORDERS_DATA_FILEPATH;
            // Create a regex object with the key word MMdd.
            Regex rg = new Regex(@"^(0[1-9]|1[0-2])(0[1-9]|[12][0-9]|3[01])$");
            List<string> result = new List<string>();
            try
            {
                // Only subfolders whose names are a valid MMdd are considered; all others are
                // skipped.
                DateTime today = DateTime.Today;
                foreach (string subFullPath in Directory.GetDirectories(path))
                {
                    string subFolderName = Path.GetFileName(subFullPath);
                    DateTime subFolderDateTime;
                    if (rg.IsMatch(subFolderName) == false
                        || DateTime.TryParseExact(subFolderName, "MMdd", null, System.Globalization.DateTimeStyles.None, out subFolderDateTime) == false)
                    {
                        continue;
                    }
                    // The folder date is moved into the current year, and back one more year if
                    // that lands after today. Example: on Jan 5, folder 1230 means Dec 30 of last
                    // year, 6 days back, which is obsolete when keepOrderDataDay is below 6.
                    subFolderDateTime = subFolderDateTime.AddYears(today.Year - subFolderDateTime.Year);
                    if (subFolderDateTime > today)
                    {
                        subFolderDateTime = subFolderDateTime.AddYears(-1);
                    }
                    // Obsolete criteria
                    if (subFolderDateTime < today.AddDays(-keepOrderDataDay))
                    {
                        result.Add(subFullPath);
                    }
                }
            }
            catch (System.Exception e)
            {
                // Any error ends the scan and is only written to the console; folders found before
                // the error are still returned.
                Console.WriteLine("The process failed: {0}", e.ToString());
            }
            return result;
        }
        /// <summary>
        /// 檢查今天的下單檔，並檢查最後一筆的序號
        /// </summary>
        /// <returns>Today's last order ID.</returns>
        private int FindTodayLastOrderID()
        {
            // Get the directory from the givev path.
            string path = _MC_ORDERS_DATA_FILEPATH;
            
            // Builds today's MMdd prefix plus the same prefix with the day raised by 31 and by 62,
            // for example 0305, 0336 and 0367. These are the three day codes OrderIDSystem accepts
            // for one day.
            string todayString = DateTime.Today.Month.ToString("D2") + DateTime.Today.Day.ToString("D2");
            string yesterdayString = DateTime.Today.Month.ToString("D2") + (DateTime.Today.Day + 31).ToString("D2");
            string tmrString = DateTime.Today.Month.ToString("D2") + (DateTime.Today.Day + 62).ToString("D2");
            string orderFilePath = Path.Combine(path, todayString);
            // Create a regex object with the key word MMdd.
            Regex rg_today = new Regex(@"^" + todayString + @"\d{6}$");
            Regex rg_yd = new Regex(@"^" + yesterdayString + @"\d{6}$");
            Regex rg_tmr = new Regex(@"^" + tmrString + @"\d{6}$");
            // A missing folder is created, and the base ID MMdd000000 is returned; for 0305 that
            // is 305000000 as an int.
            if (Directory.Exists(orderFilePath) == false)
            {
                Directory.CreateDirectory(orderFilePath);
                return int.Parse(todayString + "000000");
            }
            string[] matchFileList = Directory.GetFiles(orderFilePath);
            // Starting from the base means a folder with no matching files also returns
            // MMdd000000.
            int lastOrderID = int.Parse(todayString + "000000");
            foreach (string fullPath in matchFileList)
            {
                string fileName = Path.GetFileNameWithoutExtension(fullPath);
                if (rg_today.IsMatch(fileName) == false
                    && rg_yd.IsMatch(fileName) == false
                    && rg_tmr.IsMatch(fileName) == false
                    )
                {
                    continue;
                }
                int lastOrderIDOld;
                // File names are compared as integers, so any ID with a raised day code outranks
                // every ID with the plain date: 0336000001 beats 0305999999.
                if (int.TryParse(fileName, out lastOrderIDOld) && lastOrderIDOld > lastOrderID)
                {
                    lastOrderID = lastOrderIDOld;
                }
            }
            return lastOrderID;
        }

        #region 資源釋放
        #endregion
    }
}
