/*
 * Receives strategy signal rows and keeps one StrategyItem per symbol and strategy pair, then
 * drives the strategy window through the separate UI dispatcher. It builds the incomplete-order
 * list and the per-master-symbol position and working-order counts from the master orders. It
 * places or cancels orders when a strategy goes on or off the shelf, and it turns symbol templates
 * into real symbols for switch-month and strike-price modes. It also stores data-feed connection
 * states and reacts to permission, login and app-connector callbacks from BelveLiaAPI. UI work
 * goes through IndependentUIThread.Dispatcher?.Invoke, so nothing is shown when that dispatcher is
 * null.
 */
using Core.BaseBroker;
using Core.PELRATOR.SettingList;
using Core.PELRATOR.WebApiForm;
using Core.GlobalData;
using Core.BelveLia;
using Core.BelveLia.APPJson;
using Core.BelveLia.Enums;
using Core.MCOrderInterface;
using Core.Setting;
using Core.Setting.Future.StrikePrice;
using Core.Setting.OrderGroupList;
using Core.Strategy;
using Core.UI;
using DiffSnapshotLib;
using ExtLib.Enum;
using KwayCollections;
using KwayExceptionLib;
using PopupNotification;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
namespace Core.PELRATOR
{
    public partial class PELRATOR : IDisposable
    {
        #region CSTC界面觸發 Function
        public void ReportKagicData(string header, string value)
        {
            try
            {
                // When strategy permission is off, signals are dropped before any parsing or UI
                // work.
                if (_globalData.StrategyPermissions == false)
                    return;
                var headerSplit = header.Split('\u001F');
                var symbol = headerSplit[1];
                var strategyName = headerSplit[2];
                var strategySymbol = $"{symbol}_{strategyName}";

                var valueDic = BuildValueDictionaryForStrategyItem(header, value);

                // Dispatcher.Invoke runs synchronously, so a new item is stored in the map and
                // assigned to the local item before the version check below reads it.
                if (!_strategyItems.TryGetValue(strategySymbol, out var item))
                {
                    // The handlers are registered before the item is added to the window. Any
                    // state change raised by SetValue or by the rule update below therefore
                    // reaches the log and app handlers.
                    IndependentUIThread.Dispatcher?.Invoke(() =>
                    {
                        item = new StrategyItem();
                        _strategyItems[strategySymbol] = item;
                        item.SetValue(valueDic);
                        StrategyWindow_OnRegistStrategyItemEvents(ref item);
                        StrategyWindow.AddMasterSymbolStrategyViewItems(item);

                        StrategyWindow.RefreshStrategyItemIncompleteCount(item.StrategySymbol);
                        StrategyWindow.RefreshMasterSymbolIncompleteCount(item.MasterSymbolName);

                        StrategyWindow.UpdateStrategyItemViewModels();
                    });
                }
                else
                {
                    IndependentUIThread.Dispatcher?.Invoke(() =>
                    {
                        item.SetValue(valueDic);
                    });
                }

                // One signal version is kept for all items, so a different version on any item
                // updates the log and the version label.
                if (_fenviviaSignalVersion != item.SignalVersion)
                {
                    _fenviviaSignalVersion = item.SignalVersion;
                    ShowFenviviaSignalVersion();
                }

                IndependentUIThread.Dispatcher?.Invoke(() =>
                {
                    // The action rules are evaluated only after the new values are set, and on
                    // every signal for both new and existing items.
                    item.UpdateStateByActionRule(false);
                });
            }
            catch (Exception ex)
            {
                WarningLog($"訊號資料異常 原因:{ex.Message}");
            }
        }

        /// <summary>
        /// Runs for each shelf state change of a StrategyItem. It writes the log entry, sends an
        /// app notification, queues an app-format copy and adds the row to the window. If any step
        /// fails, the later steps are skipped and the error is logged.
        /// </summary>
        private void OnStrategyItemStateChanged(DateTime time, string name, string msg)
        {
            try
            {
                var log = ShelvesLogItem.BuildShelvesLog(time, name, msg);
                InfoLog($"上下架狀態變更:{log.ToString()}");
                SendAppNotify(EAPPNotificationType.StrategyLog, log.ToString());

                // Converts the log into the format sent to the phone app, on a 24-hour clock.
                var appLog = new StrategyLog_ForAPP()
                {
                    msg = log.Msg,
                    s_symb = log.StrategySymbol,
                    time = log.LogTime.ToString("yyyyMMddHHmmss")
                };
                // The entry is queued for later sending rather than sent here, so this handler
                // does not wait on the network.
                _strategyStateChangeJobQueue.Enqueue(appLog);

                IndependentUIThread.Dispatcher?.Invoke(() =>
                {
                    StrategyWindow.InsertShelvesLog(log);
                });
            }
            catch (Exception ex)
            {
                ErrorLog($"更新上下架紀錄發生問題:{ex.Message}|{ex.GetSimplifiedStackTrace()}");
            }
        }

        /// <summary>
        /// Reads the shared _fenviviaSignalVersion, so it must be called after that field is set.
        /// The label also shows this component's Version.
        /// </summary>
        private void ShowFenviviaSignalVersion()
        {
            InfoLog($"FenviviaSignalVersion:{_fenviviaSignalVersion}");
            IndependentUIThread.Dispatcher?.Invoke(() =>
            {
                StrategyWindow.UpdateVersionString($"PELRATOR Version:{Version}\nFenviviaSignalVersion:{_fenviviaSignalVersion}");
            });
        }

        /// <summary>
        /// The orders come from _classifiedMasterOrders, one dictionary per class with a date key
        /// for each bucket. Any failure returns an empty array. The UI diff then treats every row
        /// shown before as deleted.
        /// </summary>
        private MasterOrder_DataObject[] GetNowAllIncompleteOrderDatas()
        {
            try
            {
                // 找出近兩天(今天 + 最近一個交易日) 的委託
                List<MasterOrder> fromTwoDaysOrders = new List<MasterOrder>();
                foreach (var kv in _classifiedMasterOrders)
                {
                    int geted = 0;
                    FTSDictionary<DateTime, FTSDictionary<int, MasterOrder>> dic = kv.Value;
                    DateTime today = DateTime.Now.Date;

                    var keys = dic.Keys.ToList();
                    // Dictionary keys that fall after today sort as if moved back one year, so a key
                    // that is really from late last year still sorts before today's orders; the key
                    // itself is looked up.
                    keys.Sort((a, b) => (a.Date > today ? a.AddYears(-1) : a).CompareTo(b.Date > today ? b.AddYears(-1) : b));
                    // The loop walks from the latest date down and stops after two dates that are
                    // not today. With keys today, D-1, D-2 and D-3, it takes today, D-1 and D-2.
                    // Today's bucket is taken but never counted.
                    for (int i = keys.Count - 1; i >= 0 && geted < 2; i--)
                    {
                        // The keys are a copied list, so this check skips a date bucket that was
                        // removed after the copy was made.
                        if (dic.ContainsKey(keys[i]))
                        {
                            fromTwoDaysOrders.AddRange(dic[keys[i]].Values.ToList());
                            if (keys[i].Date != today.Date)
                            {
                                geted++;
                            }
                        }
                    }
                }

                // 再查找未完全委託的委託
                List<MCOrderInterface.MasterOrder_DataObject> ret = new List<MCOrderInterface.MasterOrder_DataObject>();
                foreach (var t in fromTwoDaysOrders)
                {
                    // An order is kept only if its app-reported filled quantity is below the
                    // original quantity, it did not fail to send or cancel, and it is linked to a
                    // strategy that is still on the shelf.
                    if (t.MasterOrderDealedQtyForAPP < t.OrigOrderQty &&
                        t.State != MasterOrderState.CancelFail &&
                        t.State != MasterOrderState.SendFail &&
                        t.HasStrategySymbol &&
                        !t.IsStrategyOffShelves)
                    {
                        ret.Add(t.MakeDataObject());
                    }
                }
                
                return ret.ToArray();
            }
            catch (Exception ex)
            {
                ErrorLog($"獲取未完全成交委託資料發生錯誤:{ex.Message}|{ex.GetSimplifiedStackTrace()}");
                return new MasterOrder_DataObject[0];
            }
        }

        /// <summary>
        /// Sends only the changes since the last call. Returning while the window is null leaves
        /// the stored snapshot as it was, so the first call after the window exists diffs against
        /// it.
        /// </summary>
        private void UpdateIncompleteOrderToStrategyUI()
        {
            if (StrategyWindow == null)
            {
                return;
            }
            var currentOrderView = GetNowAllIncompleteOrderDatas();
            // The diff is keyed by int between the current and previous arrays. Added and modified
            // rows are wrapped as view items, and deleted rows are passed on as they come from the
            // diff.
            var diff = new DiffDataSnapshot<int, MasterOrder_DataObject>(currentOrderView, _lastIncompleteOrderViewItems);
            var add = diff.Add.Select((t) => new IncompleteOrderViewItem(t)).ToArray();
            var mod = diff.Mod.Select((t) => new IncompleteOrderViewItem(t)).ToArray();
            var del = diff.Del;
            IndependentUIThread.Dispatcher?.Invoke(() =>
            {
                if (add.Length > 0)
                {
                    StrategyWindow.AddIncompleteOrderViewItem(add);
                }
                if (mod.Length > 0)
                {
                    StrategyWindow.ModIncompleteOrderViewItem(mod);
                }
                if (del.Length > 0)
                {
                    StrategyWindow.DeleteIncompleteOrderViewItem(del);
                }
            });
            // The snapshot is replaced only after the dispatched update has run, so the next call
            // diffs against what the window now holds.
            _lastIncompleteOrderViewItems = currentOrderView;
        }

        /// <summary>
        /// Returns null for an unknown rule name. StrategyItem reaches it through GetRulePairEvent.
        /// </summary>
        private RulePair GetRulePair(string RulePairName)
        {
            RulePair ret = null;
            _actionRules.TryGetValue(RulePairName, out ret);
            return ret;
        }

        /// <summary>
        /// Fills the item's true position from the output quantities of all settings, and its wash,
        /// working and working-market counts from the master orders on that symbol. The settings
        /// loop runs without a lock, and only the master-order scan holds _masterOrders.Lock.
        /// </summary>
        private void OnNeedUpdateMasterSymbolStrategyData(ref MasterSymbolStrategyViewItem item)
        {
            long sum_TruePosition = 0;
            int sum_WashCount = 0;
            int sum_BrokerWorkingCount = 0;
            int sum_BrokerWorkingMarketOrderCount = 0;
            var lockObj = _masterOrders.Lock;

            foreach (var setting in _settingList)
            {
                foreach (var orderGroup in setting.Value.Base.OrderGroupList.Values)
                {
                    OrderSetting orderSetting = null;
                    orderGroup.TryGetValue(item.MasterSymbolName, out orderSetting);
                    string symbolName = "";
                    // An order group with no entry for this symbol is skipped unless UseDefault is
                    // set. In that case the master symbol name is used as it is.
                    if (orderSetting == null)
                    {
                        if (orderGroup.UseDefault == false)
                        {
                            continue;
                        }
                        else
                        {
                            symbolName = item.MasterSymbolName;
                        }
                    }
                    else if (TryTransSymbolNameForMasterSymbolUpdate(setting.Value.Base, orderSetting.SymbolMod, 0, out symbolName) == false)
                    {
                        continue;
                    }
                    int outputQty = setting.Value.Base.OutPutSymbolQtyByName(symbolName);
                    if (orderSetting != null && orderSetting.Market == MarketType.DomesticOption)
                    {
                        // Domestic option output is divided by 1000 with integer division, so 3000
                        // gives 3 and 1500 gives 1.
                        outputQty = outputQty / 1000;
                    }
                    sum_TruePosition += outputQty;
                }
            }

            lock (lockObj)
            {
                foreach (var kv in _masterOrders)
                {
                    // Null entries and orders whose strategy is off the shelf are left out of all
                    // three counts.
                    if (kv.Value == null || kv.Value.IsStrategyOffShelves)
                        continue;
                    var mo = kv.Value;
                    if (mo.MC_SymbolName == item.MasterSymbolName)
                    {
                        if (mo.State == MasterOrderState.InWashPrice)
                        {
                            sum_WashCount++;
                        }

                        foreach (var order in mo.Orders)
                        {
                            // These five order states count as working at the broker.
                            // Market-priced orders among them are also counted in their own total.
                            if (order.State == OrderState.WaitResult ||
                                order.State == OrderState.Wait4Dealing ||
                                order.State == OrderState.ManualReporting ||
                                order.State == OrderState.NewReported ||
                                order.State == OrderState.CancelReported)
                            {
                                sum_BrokerWorkingCount++;
                                if (order.O_PType == OrderPType.Market)
                                {
                                    sum_BrokerWorkingMarketOrderCount++;
                                }
                            }
                        }
                    }
                }
            }

            // The long sum is narrowed to int here.
            item.TruePosition = (int)sum_TruePosition;
            item.WashCount = sum_WashCount;
            item.BrokerWorkingCount = sum_BrokerWorkingCount;
            item.BrokerWorkingMarketOrderCount = sum_BrokerWorkingMarketOrderCount;
        }

        #region 策略功能 自動補倉 (策略上下架)
        /// <summary>
        /// Putting a strategy on the shelf opens its signal position in the same direction. A
        /// MarketPosition of -2 sends Sell 2, and 0 sends nothing.
        /// </summary>
        private void OnShevlesPositionFix(StrategyItem sender)
        {
            InfoLog($"策略功能上架補倉:StrategySymbol={sender.StrategySymbol}");
            if (sender.MarketPosition == 0)
            {
                return;
            }
            PositionFix(sender.AccountInfo, sender.MasterSymbolName, sender.OrderGroup, sender.StrategyName, sender.MarketPosition > 0 ? BuySell.Buy : BuySell.Sell, Math.Abs(sender.MarketPosition));
        }

        /// <summary>
        /// Taking a strategy off the shelf trades the opposite way to close the position. A
        /// MarketPosition of -2 sends Buy 2.
        /// </summary>
        private void OffShevlesPositionFix(StrategyItem sender)
        {
            InfoLog($"策略功能下架平倉:StrategySymbol={sender.StrategySymbol}");
            if (sender.MarketPosition == 0)
            {
                return;
            }
            PositionFix(sender.AccountInfo, sender.MasterSymbolName, sender.OrderGroup, sender.StrategyName, sender.MarketPosition < 0 ? BuySell.Buy : BuySell.Sell, Math.Abs(sender.MarketPosition));
        }


        /// <summary>
        /// The orders are copied under the lock and cancelled after it is released, so CancelOrder
        /// never runs while the lock is held. Position-fix orders are skipped, so the fix orders
        /// from the two methods above are not cancelled.
        /// </summary>
        private void ShevlesOrderCancelFix(StrategyItem sender)
        {
            InfoLog($"策略功能取消在途委託:StrategySymbol={sender.StrategySymbol}");
            MasterOrder[] todoCancelTasks = null;
            lock (_masterOrders.Lock)
            {
                todoCancelTasks = _masterOrders.Values.ToArray();
            }
            foreach (var order in todoCancelTasks)
            {
                if (order.LinkedStrategySymbol == sender.StrategySymbol)
                {
                    if (order.IsPositionFixMasterOrder == false)
                    {
                        CancelOrder(order.OrderID);
                    }
                }
            }
        }
        #endregion 策略功能 自動補倉 (策略上下架)

        /// <summary>
        /// Called once for each new item before it reaches the window. It wires the shelf, cancel,
        /// state-change, error-log and rule-lookup callbacks back to this class.
        /// </summary>
        private void StrategyWindow_OnRegistStrategyItemEvents(ref StrategyItem item)
        {
            item.OffShevlesClosePosition += OffShevlesPositionFix;
            item.OnShevlesCoverPosition += OnShevlesPositionFix;
            item.ShevlesOrderCancelFix += ShevlesOrderCancelFix;
            item.OnStrategyStateChanged += OnStrategyItemStateChanged;
            item.OnErrLog += new StrategyItem.StrategyItemErrLog((msg) => { ErrorLog(msg); });
            item.GetRulePairEvent += GetRulePair;
        }

        /// <summary>
        /// Returns false when a month or strike-price mode cannot be resolved, or when any other
        /// mode type appears. On false, symbolName may hold "" or a partly replaced string, and
        /// callers skip it.
        /// </summary>
        private bool TryTransSymbolNameForMasterSymbolUpdate(BaseSetting setting, SymbolMod symbolMod, double price, out string symbolName)
        {
            symbolName = "";
            var ret = symbolMod.Original;
            if (ret.StartsWith("TXOW."))
            {
                DateTime now = DateTime.Now;
                // Hour*100+minute turns the clock into a number, so 13:45 becomes 1345. Before
                // 14:40 the TXOW. prefix maps to the expiring week's symbol, and from 14:40 on it
                // maps to the current week's.
                if (now.Hour * 100 + now.Minute < 1440)
                {
                    ret = TransToExpiringWeekOptionSymbol(ret);
                }
                else
                {
                    ret = TransToNowWeekOptionSymbol(ret);
                }
            }
            if (ret.StartsWith("TXON."))
            {
                ret = TransToNowWeekOptionSymbol(ret);
            }

            foreach (var settingKv in symbolMod.Modes)
            {
                switch (settingKv.Key)
                {
                    case SymbolSettingType.SwitchMonth:
                        string transResult;
                        if (setting.TryGetSwitchMonthModeYM(settingKv.Value, out transResult) == false)
                        {
                            return false;
                        }
                        else
                        {
                            // The mask is the mode value wrapped in CHARACTER_SWITCH_MONTH on both
                            // sides. It is replaced by the year-month that the setting returns.
                            string oriMask = $"{SymbolMod.CHARACTER_SWITCH_MONTH}{settingKv.Value}{SymbolMod.CHARACTER_SWITCH_MONTH}";
                            ret = ret.Replace(oriMask, transResult);
                            symbolName = ret;
                        }
                        break;
                    case SymbolSettingType.StrikePrice:
                        var relativeStrikePriceModeValue = settingKv.Value;
                        int tickCount = 0;
                        // An optional tick offset follows the mode name. "X+2" gives mode "X" with
                        // tickCount 2, and "X-3" gives -3. An offset that is not a number leaves
                        // tickCount at 0.
                        var stringSplit = relativeStrikePriceModeValue.Split('+', '-');
                        if (stringSplit.Count() == 2)
                        {
                            int.TryParse(stringSplit[1], out tickCount);
                            if (relativeStrikePriceModeValue.Contains("-"))
                            {
                                tickCount = -tickCount;
                            }
                            relativeStrikePriceModeValue = stringSplit[0];
                        }
                        StrikePriceMode mode;
                        // Find changes price by reference and applies the tick offset. The result
                        // is formatted with ToTwNormal and replaces the mask built from the full
                        // value, offset included.
                        if (setting.StrikePriceModelGroup.TryGetValue(relativeStrikePriceModeValue, out mode) == false ||
                            mode.Find(ref price, tickCount) == false)
                        {
                            return false;
                        }
                        else
                        {
                            string strikePrice = mode.ToTwNormal(price);
                            string oriMask = $"{SymbolMod.CHARACTER_STRIKE_PRICE}{settingKv.Value}{SymbolMod.CHARACTER_STRIKE_PRICE}";
                            ret = ret.Replace(oriMask, strikePrice);
                            symbolName = ret;
                        }
                        break;
                    default:
                        return false;
                }
            }
            symbolName = ret;
            return true;
        }
        #endregion CSTC界面觸發 Function

        /// <summary>
        /// 嘗試找到符合字串描述的Enum並回傳,沒有找到也會回傳0
        /// </summary>
        /// <exception cref="ArgumentException"></exception>
        private static bool TryGetEnumFromDescription<T>(string description, out T result) where T : struct, IConvertible
        {
            // Scans the enum's public fields that carry a DescriptionAttribute. The first one
            // whose description matches exactly, with case counted, wins. On no match the result
            // is default(T) and the method returns false.
            if (!typeof(T).IsEnum)
            {
                throw new ArgumentException("T must be an enumerated type");
            }

            var myEnumMembers = typeof(T).GetFields().Where
                (myEnum => myEnum.IsDefined(typeof(System.ComponentModel.DescriptionAttribute), false));
            foreach (var myEnum in myEnumMembers)
            {
                if ((Attribute.GetCustomAttribute(myEnum, typeof(System.ComponentModel.DescriptionAttribute))
                     as System.ComponentModel.DescriptionAttribute)?.Description == description)
                {
                    result = (T)(myEnum.GetValue(null));
                    return true;
                }
            }

            result = default(T);
            return false;
        }

        #region MCT 主動呼叫CSTC公開的方法
        /// <summary>
        /// 設定目前CSTC連線狀態
        /// </summary>
        /// <param name="source">行情來源代碼</param>
        /// <param name="iState">行情狀態</param>
        /// <param name="msg">行情訊息</param>
        public void SetDataFeedConnectState(string source, string iState, string msg)
        {
            // Enum.TryParse accepts a member name or a numeric string. The source must match a
            // Description on DatafeedConnectionStateKey, or the update is logged and dropped.
            DatafeedConnectionState state;
            var isStateParsed = Enum.TryParse(iState, out state);

            DatafeedConnectionStateKey sourceKey;
            var isSourceParsed = TryGetEnumFromDescription(source, out sourceKey);
            if (isStateParsed == false || isSourceParsed == false)
            {
                WarningLog($"數據源接收到未定義的連線狀態:source = [{source}], iState = [{iState}]");
                return;
            }
            _dataFeedConnectStates[sourceKey] = state;

            string stateText = "";
            string result = "";
            // Builds the summary text in the fixed order TW, FR, AH, with each entry as "source
            // description:state description" followed by a tab. Sources that have not reported yet
            // are left out.
            Action<DatafeedConnectionStateKey> getConnect = (key) =>
            {
                if (_dataFeedConnectStates.TryGetValue(key, out state))
                {
                    try
                    {
                        stateText = state.GetEnumDescription();
                        result += $"{key.GetEnumDescription()}:{stateText} \t";
                    }
                    catch
                    {
                        WarningLog($"數據源接收到未定義的連線狀態[{state}]");
                    }
                }
            };

            getConnect?.Invoke(DatafeedConnectionStateKey.TW);
            getConnect?.Invoke(DatafeedConnectionStateKey.FR);
            getConnect?.Invoke(DatafeedConnectionStateKey.AH);
            // Every setting gets the same summary, then the app is notified and the connection
            // broadcast is sent.
            foreach (var setting in _settingList)
            {
                setting.Value.SetDataFeedConnectState(result);
            }

            SendAppNotify(EAPPNotificationType.ConnectState, $"行情連線狀態:{result}");
            
            BroadcastAPPData_SubscribeConnect();
        }
        #endregion MCT 主動呼叫CSTC公開的方法

        #region 網路服務初始化
        /// <summary>
        /// Registers this class's log, permission, notification, connector and message callbacks
        /// with BelveLiaAPI, together with the MC kind and the registry path.
        /// </summary>
        private void InitFenviviaPlus()
        {
            BelveLiaAPI.BelveLiaAPICallbackContainer container = new BelveLiaAPI.BelveLiaAPICallbackContainer(
                FenviviaPlusInfoLog, FenviviaPlusWarnLog, FenviviaPlusErrorLog, OnPermissionsUpdate, OnNotifyPermissionTimeLimit, OnStrategyPermissionErrorHint,
                OnAppConnectorInited, InfoLog, BelveLiaAPI_OnAppMsgRecv);
            BelveLiaAPI.Initialize(_mcKind, container, _globalData.ApplicationRegPath);
        }

        private void OnNotifyPermissionTimeLimit(DateTime limit)
        {
            // The cast cuts the fraction off toward zero, so 3.9 days gives 3 and half a day past
            // the limit gives 0.
            int toLimitSpanDay = (int)((limit) - DateTime.Now).TotalDays;
            // The warning shows at most once while the limit stays within 7 days. The flag is set
            // again only once the limit is more than 7 days away, for example after a renewal.
            if (NeedShowPermissionNotify && toLimitSpanDay <= 7 && toLimitSpanDay >= 0)
            {
                NeedShowPermissionNotify = false;
                string content;
                if (toLimitSpanDay == 0)
                {
                    content = "您的策略管理權限將在今天到期，請盡速至官網續約";
                }
                else
                {
                    content = $"您的策略管理權限將在{limit.ToShortDateString()}到期，剩餘{toLimitSpanDay}天，請盡速至官網續約";
                }
                NotificationManager.Warning(content, -1);
            }

            if (toLimitSpanDay > 7)
            {
                NeedShowPermissionNotify = true;
            }
        }

        /// <summary>
        /// Applies the web API and strategy permissions and shows popups. A change shows a warning
        /// when access is lost and an information popup on gain only if forceShowPopup is set. With
        /// no change, a popup appears only when it is forced.
        /// </summary>
        private void OnPermissionsUpdate(PermissionState webApiPermissionState, PermissionState strategyPermissionState, bool forceShowPopup = false)
        {
            bool webApiPermission = webApiPermissionState.Enable;
            bool lastPermissionWebApi = _globalData.FenviviaPlusPermissions;
            string webApiMsg = webApiPermissionState.StateMsg;
            bool strategyPermission = strategyPermissionState.Enable;
            bool lastPermissionStrategy = _globalData.StrategyPermissions;
            string strategyMsg = strategyPermissionState.StateMsg;

            // A product kind without strategy support always ends with strategy permission false,
            // whatever the server reports.
            if (!_globalData.MCKindHasStrategyPermission)
            {
                strategyPermission = false;
            }

            if (_globalData.MCKindHasStrategyPermission)
            {
                InfoLog($"權限更新 - web:{webApiPermissionState.ToString()}] strategy:{strategyPermissionState.ToString()}");
            }

            // The hint popup is closed once strategy access is granted, but the stored reference
            // is kept.
            if (strategyPermission == true && StrategyPermissionHintNotification != null)
            {
                NotificationManager.CloseNotification(StrategyPermissionHintNotification);
            }

            if (lastPermissionWebApi != webApiPermission)
            {
                _globalData.FenviviaPlusPermissions = webApiPermission;
                InfoLog("WebApi權限異動，重設APPConnector的狀態");
                // A change in web API permission rebuilds the app connector, so its state follows
                // the new permission.
                InitAppConnector();

                if (webApiPermission == false)
                {
                    NotificationManager.Warning(webApiMsg ?? "", -1);
                }
                else if (forceShowPopup == true)
                {
                    NotificationManager.Information(webApiMsg ?? "", -1);
                }
            }
            else
            {
                if (forceShowPopup == true)
                {
                    if (webApiPermission == true)
                    {
                        NotificationManager.Information(webApiMsg ?? "", -1);
                    }
                    else
                    {
                        NotificationManager.Warning(webApiMsg ?? "", -1);
                    }
                }
            }

            if (lastPermissionStrategy != strategyPermission)
            {
                _globalData.StrategyPermissions = strategyPermission;
                if (strategyPermission == false)
                {
                    // Losing strategy permission shows a warning and closes the window only if the
                    // window exists. The window's setting decides whether the connection close is
                    // also requested.
                    if (StrategyWindow != null)
                    {
                        NotificationManager.Warning(strategyMsg ?? "", -1);
                        IndependentUIThread.Dispatcher?.Invoke(() =>
                        {
                            StrategyWindow.CallWindowClose();
                            if (StrategyWindow.ClosePELRATORWhenPermissionError)
                            {
                                OnNeedMCTPCloseConnection?.Invoke();
                            }

                        });
                    }
                }
                else if (forceShowPopup == true)
                {
                    NotificationManager.Information(strategyMsg ?? "", -1);
                }
            }
            else
            {
                if (forceShowPopup == true)
                {
                    if (strategyPermission == true)
                    {
                        NotificationManager.Information(strategyMsg ?? "", -1);
                    }
                    else
                    {
                        NotificationManager.Warning(strategyMsg ?? "", -1);
                    }
                }
            }
            
            // Runs after every update, so the menu icons match the new permission flags.
            CallUpdateSettingsMenuUI();
        }

        private void CallUpdateSettingsMenuUI()
        {
            // Marshals to the thread that owns _ui_Control, and is skipped when that control is
            // null.
            _ui_Control?.Invoke(new Action(() =>
                {
                    foreach (var setting in _settingList)
                    {
                        setting.Value.Base.CallUpdateWebApiMenuIcons();
                    }
                }
            ));
        }

        /// <summary>
        /// Closes any earlier hint first, so only one permission hint is shown at a time.
        /// </summary>
        private void OnStrategyPermissionErrorHint()
        {
            if (StrategyPermissionHintNotification != null)
            {
                NotificationManager.CloseNotification(StrategyPermissionHintNotification);
            }

            StrategyPermissionHintNotification = NotificationManager.Warning("您的權限驗證發生問題，請洽客服", -1);
        }

        /// <summary>
        /// These three forward BelveLiaAPI log output to _applogger, and nothing is written while
        /// it is null.
        /// </summary>
        private void FenviviaPlusInfoLog(string msg)
        {
            _applogger?.Info(msg);
        }

        private void FenviviaPlusWarnLog(string msg)
        {
            _applogger?.Warn(msg);
        }

        private void FenviviaPlusErrorLog(string msg)
        {
            _applogger?.Error(msg);
        }
        #endregion 網路服務初始化

        #region WebApi
        /// <summary>
        /// An open form is brought to the front instead of opening a second one. Without web API
        /// permission, the method returns before the dialog is shown.
        /// </summary>
        private void OnAppSettingIconClick()
        {
            if (settingForm != null && !settingForm.IsDisposed)
            {
                settingForm.BringToFront();
                return;
            }

            settingForm = new AppSettingForm(BelveLiaAPI);
            settingForm.TopMost = true;
            if (!_globalData.FenviviaPlusPermissions)
            {
                return;
            }
            var dialogResult = settingForm.ShowDialog();
            // Compared before SendAPP is applied, so a cancelled dialog still rebuilds the
            // connector if the password was changed or the send choice differs.
            bool needInitApp = settingForm.PwdModified || settingForm.SendAPP != BelveLiaAPI.SendApp; //後台密碼改變或app傳送狀況改變時需重新建置
            if (dialogResult == DialogResult.OK)
            {
                BelveLiaAPI.SendApp = settingForm.SendAPP;
            }

            if (needInitApp)
            {
                InitAppConnector();
             }

            // Disposed and cleared so the next click builds a new form.
            settingForm.Dispose();
            settingForm = null;
        }

        /// <summary>
        /// Login is tried only when the dialog returns Yes. A failure shows the API's message in a
        /// warning popup.
        /// </summary>
        private void OnWebApiConnectIconClick()
        {
            var dialog = new WebApiLoginForm();
            var result = dialog.ShowDialog();
            if (result == DialogResult.Yes)
            {
                var loginResult = BelveLiaAPI.ServicesLogin(true);
                if (!loginResult.Success)
                {
                    NotificationManager.Warning($"登入失敗:{loginResult.Msg}", 3000);
                }
            }
        }
        #endregion WebApi

        #region IAppCenterPELRATOR 實作
        /// <summary>
        /// Runs the local connector-init handler before BelveLiaAPI rebuilds its connector.
        /// </summary>
        private void InitAppConnector()
        {
            OnAppConnectorInited();
            BelveLiaAPI.InitAppConnector();
        }

        /// <summary>
        /// Every request is logged, but a message is queued as a topic and message pair only while
        /// SendApp is on.
        /// </summary>
        private void PublishAppDataTaskJob(string topic, string msg)
        {
            _applogger?.Info($"推送APP訊息工作排程:{msg}");
            if (BelveLiaAPI.SendApp)
            {
                _publishAppDataJobQueue.Enqueue(new Tuple<string, string>(topic, msg));
            }
        }

        /// <summary>
        /// Sends at once through BelveLiaAPI. A null or empty err means no error, and any error
        /// text is logged at Info level and returned to the caller.
        /// </summary>
        private void PublishAppData(string topic, string msg, out string err)
        {
            _applogger?.Info($"實際送出APP訊息:{msg}");
            BelveLiaAPI.PublishAppData(topic, msg, out err);
            if (!string.IsNullOrEmpty(err))
            {
                _applogger?.Info($"送出APP訊息Error:{err}");
            }
        }
        #endregion IAppCenterPELRATOR 實作
    }
}
