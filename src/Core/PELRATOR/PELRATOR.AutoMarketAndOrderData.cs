/*
 * Handles the later stages of master orders: auto-market switching, keeping the order-status
 * window in sync, saving and recovering orders on disk, and a set of order-check helpers.
 * AutoMarketSwitchOrderThread polls every 500 ms. For each master order past its auto-market
 * delay, it cancels the pending child orders on the UI control's dispatcher and marks the master
 * order Trans. ProcessOrderResend replaces a master order's unfilled child orders with market ROD
 * orders. The status window is updated by diffing the rows from
 * GetNowAllMasterOrderDatasForDisplay against the last snapshot sent. Master orders are written to
 * *.msOrder JSON files and read back into _allMasterOrders and a symbol → date → order ID index.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;

using ExtLib.Enum;
using KwayCollections;
using KwayExceptionLib;
using KWTools.JsonSupport;
using Core.MCOrderInterface;
using Core.Strategy;
using Order = Core.BaseBroker.Order;
using Core.Setting.OrderGroupList;
using Core.Setting.OrderAccount;
using Core.BaseBroker;
using Core.Setting;
using Core.PELRATOR.SettingList;
using Core.PELRATOR.OrderID;
using Core.BusinessLogic.OrderSplit;
using Core.UI;
using System.Windows.Controls;
namespace Core.PELRATOR
{
    public partial class PELRATOR : IDisposable
    {

        #region 應立即成交，在排隊轉單到新單
        /// <summary>
        /// Replaces every child order that still has quantity open with newly split market orders
        /// under the same master order. All replacements are built before Orders is touched, then
        /// the old entries are removed and the new ones added, and each send is queued on the UI
        /// control.
        /// </summary>
        private void ProcessOrderResend(string source, MasterOrder masterOrder)
        {
            InfoLog(string.Format("{0}: 應立即成交之讓價單轉單作業-建立委託單 OrderID = {1}", source, masterOrder.OrderID));
            // By C# precedence the test is "not FullFilled, or FullFilled with less filled than
            // ordered". ToList copies the matches so that removing them from masterOrder.Orders
            // below does not disturb this enumeration.
            var oldOrders = masterOrder.Orders
                .Where(o => o.State != (OrderState.FullFilled) || o.State == (OrderState.FullFilled) && o.FilledQuantity < o.O_Quantity)
                .ToList();
            // SelectMany flattens the results because OrderSpliter may turn one parameter set into
            // several orders. ToList builds them all here, before the removal loop runs.
            var newOrders = oldOrders.SelectMany(o =>
            {
                var oParam = GenerateResendOrderParam(o);

                return OrderSpliter.SplitOrder(o.Broker, oParam, int.MaxValue);
            }).ToList();
            // Reset here, once the replacement orders have been built and before they are sent.
            masterOrder.CanceledQty = 0;

           InfoLog(string.Format("{0}: 應立即成交之讓價單轉單作業-送新單 OrderID = {1}", source, masterOrder.OrderID));
            
            foreach (var o in oldOrders)
               masterOrder.Orders.Remove(o);

            // Each new order is added to Orders before its send is queued, so it is already listed
            // when its broker events come back.
            foreach (var o in newOrders)
            {
                masterOrder.Orders.Add(o);

                _ui_Control.BeginInvoke(new Action(() => o.Broker.SendOrder(o))); // 改變底下順序，避免Send前就處理完成的情況
            }
        }

        /// <summary>
        /// Builds the parameters for a replacement order that carries only the unfilled remainder,
        /// signed by side. For example, a sell with O_Quantity 5 and FilledQuantity 2 gives
        /// Quantity −3. The price type is forced to Market and TIF to Rod. OrderID, TradeID and the
        /// group name are copied so that the new order stays linked to the same master order, and
        /// OrigQty keeps the original quantity.
        /// </summary>
        private BusinessLogic.OrderSplit.OrderParam GenerateResendOrderParam(Order oldOrder)
        {
            var newQty = oldOrder.O_Quantity - oldOrder.FilledQuantity;
            if (oldOrder.O_Side1 == OrderSide.Sell)
                newQty = -newQty;

            var newOrderParam = new AdvancedOrderParam
            {
                Broker = oldOrder.Broker,
                AccRec = oldOrder.AccRec,
                Symbol = oldOrder.Symbol,
                Price = oldOrder.O_Price,
                Quantity = newQty,
                Ptype = OrderPType.Market,
                Etype = oldOrder.O_EType,
                Tif = TimeInForce.Rod,
                Log = oldOrder.LastMsg,

                OrderGroupName = oldOrder.OrderGroupName,
                TradeID = oldOrder.TradeID,
                OrderID = oldOrder.OrderID,
                O_TriggerPrice = oldOrder.O_TriggerPrice,
                MultipleQty = oldOrder.MultipleQty,
                MultiplePrice = oldOrder.MultiplePrice,
                OrigPrice = oldOrder.OrigPrice,
                PreDeal = oldOrder.PreDeal,
                OrigQty = oldOrder.O_Quantity
            };

            return newOrderParam;
        }

        /// <summary>
        /// Runs forever on its own thread. Every 500 ms it queues one pass over the master orders
        /// onto _ui_Control. When _ui_Control is null nothing is queued for that cycle. The outer
        /// catch covers BeginInvoke itself; the inner catch covers the pass, which runs later on
        /// the UI thread.
        /// </summary>
        private void AutoMarketSwitchOrderThread()
        {
            while (true)
            {
                try
                {
                    _ui_Control?.BeginInvoke((Action)(() =>
                    {
                        try 
                        { 
                            MasterOrder[] masterOrders;

                            // Copies the values under the collection's lock, so the cancel calls
                            // below run without holding it.
                            lock (_masterOrders.Lock)
                            {
                                masterOrders = _masterOrders.Values.ToArray();
                            }

                            foreach (var masterOrder in masterOrders)
                            {
                                // AutoMarketChanged is set after the first switch attempt whether
                                // or not the cancels succeeded, so each master order goes through
                                // this block at most once. FirstSendTime must be set, because the
                                // delay is measured from it.
                                if (masterOrder.OrderGroup.UseAutoMarket && masterOrder.FirstSendTime.HasValue && !masterOrder.AutoMarketChanged)
                                {
                                    // Only these three price-type and setting pairs take part in
                                    // the auto switch: Market with AutoMarket, Limit with
                                    // Allowance, and Stop with Allowance.
                                    if ((masterOrder.OriginalPtype == OrderPType.Market && masterOrder.OrderSetting.MarketOrder == MarketOrderType.AutoMarket) ||

                                        (masterOrder.OriginalPtype == OrderPType.Limit && masterOrder.OrderSetting.LimitOrder == LimitOrderType.Allowance) ||

                                        (masterOrder.OriginalPtype == OrderPType.Stop && masterOrder.OrderSetting.StopOrder == StopOrderType.Allowance)
                                   )
                                    {
                                        // With AutoMarketSeconds = 3 the switch fires on the first
                                        // pass after 3000 ms have passed since FirstSendTime.
                                        // Because of the 500 ms poll and the dispatcher queue,
                                        // that can be up to about half a second later.
                                        if ((DateTime.Now - masterOrder.FirstSendTime.Value).TotalMilliseconds > (masterOrder.OrderGroup.AutoMarketSeconds * 1000))
                                        {
                                            InfoLog($"應立即成交之讓價單轉單作業-開始 OrderID = {masterOrder.OrderID}");
                                            bool cancelSuccess = true;
                                            foreach (var order in masterOrder.Orders)
                                            {
                                                // Only orders still working at the broker or waiting
                                                // to be sent get a cancel request. A false result is
                                                // recorded, but the loop keeps trying the remaining
                                                // orders.
                                                if (order.State == OrderState.OrderOk || order.State == OrderState.PendingSend)
                                                {
                                                    if (!order.Broker.CancelOrder(order))
                                                    {
                                                        InfoLog($"應立即成交之讓價單轉單作業-有刪單作業失敗，不進行轉單僅取消 OrderID = {masterOrder.OrderID}");
                                                        cancelSuccess = false;
                                                    }
                                                }

                                            }

                                            // Only when every pending order was cancelled does the
                                            // master order move to Trans. On any failure the
                                            // orders are only cancelled where possible and are not
                                            // re-routed.
                                            if (cancelSuccess)
                                                masterOrder.State = MasterOrderState.Trans;

                                            masterOrder.AutoMarketChanged = true;
                                        }
                                    }
                                }
                            }
                        }catch(Exception e)
                        {
                            WarningLog("應立即成交之讓價單轉單作業-轉單過程發生問題:Msg=" + e.Message+",StackTrace"+e.GetSimplifiedStackTrace());
                        }
                    }));
                }
                catch(Exception e)
                {
                    WarningLog("應立即成交之讓價單轉單作業-轉單過程發生問題:Msg=" + e.Message + ",StackTrace" + e.GetSimplifiedStackTrace());
                }

                System.Threading.Thread.Sleep(500);
            }
        }
        #endregion
        #region Show Window
        /// <summary>
        /// Creates the status window lazily on the independent UI thread and reuses it until it
        /// closes. Invoke is synchronous, so the window exists when this returns, unless the
        /// dispatcher is null, in which case nothing happens.
        /// </summary>
        private void OnOrderShowIconClick()
        {
            IndependentUIThread.Dispatcher?.Invoke(new Action(() =>
            {
                if (_orderShowWindow == null)
                {
                    _orderShowWindow = new OrderShowWindow(OnOrderShowWindowReset);
                    _orderShowWindow.Closing += OrderShowWindowClosing;
                }

                _orderShowWindow.Show();
            }));
        }
        private void OnOrderShowWindowReset()
        {
            // Clearing the last snapshot makes the next update send every current item as an add.
            // The update runs off the window's thread: a background update holds the lock while it
            // waits on that thread.
            _lastOrderShowViewItems = new MasterOrder_DataObject[0];
            System.Threading.ThreadPool.QueueUserWorkItem(o => UpdateOrderShowWindow());
        }

        /// <summary>
        /// Clears the snapshot and drops the window reference on its own thread. The next icon
        /// click then builds a new window, and the next update starts from an empty baseline.
        /// </summary>
        private void OrderShowWindowClosing(object sender, EventArgs e)
        {
            _lastOrderShowViewItems = new MasterOrder_DataObject[0];

            IndependentUIThread.Dispatcher?.Invoke(new Action(() =>
            {
                _orderShowWindow = null;
            }));
        }

        /// <summary>
        /// Pushes only the changes since the last update to the window. The lock keeps concurrent
        /// updates from interleaving their diffs and snapshot writes. When no window is open it
        /// returns without reading any data.
        /// </summary>
        private void UpdateOrderShowWindow()
        {
            lock (_orderShowWindowLocker)
            {
                if (_orderShowWindow == null)
                {
                    return;
                }

                try
                {
                    var nowViewItems = GetNowAllMasterOrderDatasForDisplay();
                    // Compares the current rows with the previous snapshot, keyed by int, into
                    // added, modified and deleted sets. The first argument is the new state and
                    // the second the old.
                    var diff = new DiffSnapshotLib.DiffDataSnapshot<int, MasterOrder_DataObject>(nowViewItems, _lastOrderShowViewItems);

                    var add = new OrderShowViewItem[diff.Add.Length];
                    for(int i = 0;i< add.Length;i++)
                        add[i] = new OrderShowViewItem(diff.Add[i]);


                    var mod = new OrderShowViewItem[diff.Mod.Length];
                    for (int i = 0; i < mod.Length; i++)
                        mod[i] = new OrderShowViewItem(diff.Mod[i]);


                    var del = diff.Del;


                    // Invoke blocks until the window has applied the changes, so the snapshot
                    // below is replaced only after a successful update. If anything throws, the
                    // old snapshot stays and the next run diffs against it again.
                    IndependentUIThread.Dispatcher?.Invoke(new Action(() =>
                    {
                        if (add.Length != 0)
                            _orderShowWindow.Add(add);

                        if (mod.Length != 0)
                            _orderShowWindow.Modify(mod);

                        if (del.Length != 0)
                            _orderShowWindow.Delete(del);
                    }));

                    _lastOrderShowViewItems = nowViewItems;
                }
                catch (Exception e)
                {
                    ErrorLog("定期更新委託狀態視窗發生錯誤" + e.Message + "|" + e.GetSimplifiedStackTrace());
                }
            }
        }
        #endregion

        /// <summary>
        /// Collects, for each symbol, the orders of today plus those of the two most recent other
        /// dates. Orders marked IsStrategyOffShelves are skipped, and the rest are turned into data
        /// objects. Any exception is logged and gives an empty array, which a window update then
        /// diffs as having no current orders.
        /// </summary>
        public MasterOrder_DataObject[] GetNowAllMasterOrderDatasForDisplay()
        {
            try
            {
                List<MasterOrder> masterOrders = new List<MasterOrder>();
                foreach (var symbol in _classifiedMasterOrders)
                {
                    int cCount = 0;

                    var date2Orders = symbol.Value;
                    var now = DateTime.Now.Date;

                    // A date later than today sorts as if moved back one year. This treats it as
                    // belonging to the previous year; the date itself stays the key.
                    var dates = date2Orders.Keys.ToList();
                    // Dates are sorted ascending so that the loop below can walk back from the
                    // newest.
                    dates.Sort((a, b) => (a.Date > now ? a.AddYears(-1) : a).CompareTo(b.Date > now ? b.AddYears(-1) : b));

                    // cCount counts only dates other than today, so today's bucket never uses up
                    // one of the two slots. With keys for today, yesterday and three earlier days,
                    // the result holds today, yesterday and the day before that.
                    for (int i = dates.Count - 1; i >= 0 && cCount < 2; i--)
                    {
                        if (date2Orders.ContainsKey(dates[i]))
                        {
                            masterOrders.AddRange(date2Orders[dates[i]].Values.ToList());

                            if (dates[i].Date != now.Date)
                                cCount++;
                        }
                    }
                }

                List<MasterOrder_DataObject> res = new List<MasterOrder_DataObject>();
                foreach (var e in masterOrders)
                {
                    if (!e.IsStrategyOffShelves)
                        res.Add(e.MakeDataObject());
                }
                return res.ToArray();
            }
            catch (Exception e)
            {
                ErrorLog("獲取歷史委託資料發生錯誤:" + e.Message + "|" + e.GetSimplifiedStackTrace());
                return new MasterOrder_DataObject[0];
            }
        }

        /// <summary>
        /// Snapshots the strategy items under their lock, so callers get an array that later
        /// changes to _strategyItems do not affect.
        /// </summary>
        private StrategyItem_DataObject[] GetNowAllStrategyItemDatas()
        {
            List<StrategyItem_DataObject> strategyItemDatas = new List<StrategyItem_DataObject>();
            lock (_strategyItems.Lock)
            {
                foreach (var si in _strategyItems)
                {
                    strategyItemDatas.Add(si.Value.MakeData());
                }
            }

            return strategyItemDatas.ToArray();
        }

        /// <summary>
        /// Builds one app-side object per row currently in
        /// StrategyWindow.MasterSymbolStrategyViewItems.
        /// </summary>
        private Core.BelveLia.APPJson.MasterSymbolStrategy_ForAPP[] GetNowAllMasterSymbolStrategyDatas()
        {
            List<Core.BelveLia.APPJson.MasterSymbolStrategy_ForAPP> nowAllMasterSymbolStrategyList = new List<Core.BelveLia.APPJson.MasterSymbolStrategy_ForAPP>();
            foreach (var item in StrategyWindow.MasterSymbolStrategyViewItems)
            {
                nowAllMasterSymbolStrategyList.Add(new Core.BelveLia.APPJson.MasterSymbolStrategy_ForAPP(item));
            }
            return nowAllMasterSymbolStrategyList.ToArray();
        }

        #region 通知設定Window
        /// <summary>
        /// Opens or reuses the notify-settings window on the independent UI thread and sets Topmost
        /// each time, so that it shows above other windows.
        /// </summary>
        private void OnNotifySettingShowIconClick()
        {
            IndependentUIThread.Dispatcher?.Invoke(new Action(() =>
            {
                if (_notifySettingsWindow == null)
                {
                    _notifySettingsWindow = new NotifySettingsWindow(Core.GlobalData.GlobalData.GetInstance().ApplicationRegPath);
                    _notifySettingsWindow.Closed += OnNotifySettingsWindowClosed;
                }

                _notifySettingsWindow.Topmost = true;
                _notifySettingsWindow.Show();
            }));
        }

        /// <summary>
        /// Drops the reference once the window has closed, so that the next click creates a new
        /// one.
        /// </summary>
        private void OnNotifySettingsWindowClosed(object sender, EventArgs e)
        {
            IndependentUIThread.Dispatcher?.Invoke(new Action(() =>
            {
                _notifySettingsWindow = null;
            }));
        }
        #endregion

        /// <summary>
        /// Saves one master order as a UTF-8 JSON file and overwrites any existing content. A null
        /// target instead deletes the file if it exists, so the same call both saves and removes.
        /// </summary>
        private void MasterOrderDataFileProcess(string filePath, MasterOrder_DataObject target)
        {
            if (target == null)
            {
                if (File.Exists(filePath))
                {
                    File.Delete(filePath);
                }

                return;
            }

            var dataStr = JsonHelper.Serialize(target);


            using (StreamWriter writer = new StreamWriter(filePath, false, Encoding.UTF8))
            {
                writer.Write(dataStr);
                writer.Close();
            }
        }

        /// <summary>
        /// Reloads every *.msOrder file under the data folder and its subfolders. Each order is put
        /// into _allMasterOrders and the classified index. Files that fail to load are skipped, and
        /// when two files share an OrderID the one read later replaces the earlier entry.
        /// </summary>
        private void RecoverAllMasterOrderFromFile()
        {
            var FilePaths = GetMsOrderFilePaths();
            foreach (var filePath in FilePaths)
            {
                var rmo = GetRecoverMasterOrderByFile(filePath);
                if (rmo != null)
                {
                    // Any order recovered in a state other than MasterCanceled, MasterFilled or MasterRejected is
                    // marked Exception. Its live state at the broker is unknown after a restart.
                    if (rmo.State != MasterOrderState.MasterCanceled && rmo.State != MasterOrderState.MasterFilled && rmo.State != MasterOrderState.MasterRejected)
                    {
                        rmo.State = MasterOrderState.Exception;
                    }

                    // Assigning through the indexer adds a new entry or replaces an existing one
                    // with the same ID.
                    _allMasterOrders[rmo.OrderID] = rmo;
                    InsertDataToClassfiedMasterOrders(rmo);
                }
            }
        }
        /// <summary>
        /// Adds an order to the nested index of MC_SymbolName → calendar day of OrderGenerateTime →
        /// OrderID. An existing entry with the same keys is replaced.
        /// </summary>
        private void InsertDataToClassfiedMasterOrders(MasterOrder order)
        {
            var symbol = order.MC_SymbolName;
            var date = order.OrderGenerateTime.Date;
            var orderId = order.OrderID;

            // Missing levels are created and stored. The symbol level is keyed by date, and the
            // date level by order ID, both with an initial size of 10000.
            var date2Orders = _classifiedMasterOrders.ContainsKey(symbol) ? _classifiedMasterOrders[symbol] : new FTSDictionary<DateTime, FTSDictionary<int, MasterOrder>>(10000, true);
            // Writing back is what stores a newly created inner dictionary. For an existing one it
            // assigns the same object again.
            _classifiedMasterOrders[symbol] = date2Orders;

            var orderId2Order = date2Orders.ContainsKey(date) ? date2Orders[date] : new FTSDictionary<int, MasterOrder>(10000, true);
            date2Orders[date] = orderId2Order;

            orderId2Order[orderId] = order;
        }
        /// <summary>
        /// Removes the order only when all three levels exist. Inner dictionaries left empty stay
        /// in place, so the date keys are still visited by GetNowAllMasterOrderDatasForDisplay.
        /// </summary>
        private void RemoveDataFromClassfiedMasterOrders(MasterOrder order)
        {
            var symbol = order.MC_SymbolName;
            var date = order.OrderGenerateTime.Date;
            var orderId = order.OrderID;

            if (_classifiedMasterOrders.ContainsKey(symbol) && _classifiedMasterOrders[symbol].ContainsKey(date) && _classifiedMasterOrders[symbol][date].ContainsKey(orderId))
            {
                _classifiedMasterOrders[symbol][date].Remove(orderId);
            }
        }
        /// <summary>
        /// Reads one file and rebuilds a MasterOrder from its JSON. The result is null when the
        /// OrderID fails OrderIDSystem.IsValidOrderID, or when reading or parsing throws. A null
        /// deserialization result also throws on target.OrderID inside the try and ends as null.
        /// </summary>
        private MasterOrder GetRecoverMasterOrderByFile(string filePath)
        {
            try
            {
                string data;
                using (StreamReader reader = new StreamReader(filePath, System.Text.Encoding.UTF8))
                {
                    data = reader.ReadToEnd();
                    reader.Close();
                }

                var target = JsonHelper.Deserialize<MasterOrder_DataObject>(data);

                if (!OrderIDSystem.IsValidOrderID(target.OrderID))
                {
                    return null;
                }
                else
                {
                    return MasterOrder.GenerateByDataObject(target);
                }
            }
            catch (Exception e)
            {
                InfoLog("還原MasterOrder失敗:" + e.Message+"|"+e.GetSimplifiedStackTrace());
                return null;
            }
        }
        private List<string> GetMsOrderFilePaths()
        {
            return new List<string>(Directory.GetFiles(_MC_ORDERS_DATA_FILEPATH, "*.msOrder", SearchOption.AllDirectories));
        }
        /// <summary>
        /// The lookup goes through the _settingList field. orderGroupName is passed by ref, so
        /// GetOrderSetting can change the group name the caller goes on to use.
        /// </summary>
        private void TryGetOrderSettingFormSettingList(SettingList.SettingList settingList, string masterSymbol, ref string orderGroupName, out OrderSetting orderSetting, out SettingList.Setting setting)
        {
            InfoLog("下單檢核-取得委託模組: " + orderGroupName + ":" + masterSymbol);
            orderSetting = _settingList.GetOrderSetting(ref orderGroupName, masterSymbol, out setting);
        }
        /// <summary>
        /// Rewrites an option symbol by a week count for today. Starting from the first of the
        /// month, it walks day by day and raises the count on the day after each Wednesday. For
        /// example, in a month whose first day is a Monday, Wednesdays fall on the 3rd, 10th and
        /// 17th. On the 17th the count is 3, giving "TXO." plus the symbol from index 5. On the
        /// 18th it is 4, giving "TX4." plus the same tail.
        /// </summary>
        private string TransToExpiringWeekOptionSymbol(string symbol)
        {
            var now = DateTime.Now;
            var monthFirstDay = new DateTime(now.Year, now.Month, 1, 0, 0, 0);
            var monthLastDay = monthFirstDay.AddMonths(1).AddDays(-1);

            int weeks = 1;
            bool isWednesday = false;
            while (true)
            {
                if (isWednesday)
                {
                    weeks += 1;
                    isWednesday = false;
                    // Once the count reaches 5, it returns to 1 when fewer than 6 days remain
                    // between the day being walked and the last day of the month.
                    if (weeks >= 5)
                    {
                        if ((monthLastDay - monthFirstDay).TotalDays < 6)
                        {
                            weeks = 1;
                        }
                    }
                }

                if (monthFirstDay.DayOfWeek == DayOfWeek.Wednesday)
                {
                    isWednesday = true;
                }

                // Only the day number is compared. The walk starts on day 1 of the current month,
                // so it always reaches today.
                if (monthFirstDay.Day == now.Day)
                {
                    break;
                }

                monthFirstDay = monthFirstDay.AddDays(1);
            }

            if (weeks == 3)
            {
                // 回歸正常
                symbol = "TXO." + symbol.Substring(5);
            }
            else
            {
                // Substring(5) drops the first five characters of the input symbol, so symbols
                // shorter than that throw ArgumentOutOfRangeException.
                symbol = string.Format("TX{0}.{1}", weeks, symbol.Substring(5));
            }

            return symbol;
        }
        /// <summary>
        /// Same rewrite as TransToExpiringWeekOptionSymbol, except that the count rises on each
        /// Wednesday itself, and the reset to 1 applies when fewer than 7 days remain. In a month
        /// whose first day is a Monday, the 16th gives 3, or "TXO.". The 17th gives "TX4.". The
        /// 31st, a fifth Wednesday with 0 days left, gives 6 and then resets to "TX1.".
        /// </summary>
        private string TransToNowWeekOptionSymbol(string symbol)
        {
            var now = DateTime.Now;
            var monthFirstDay = new DateTime(now.Year, now.Month, 1, 0, 0, 0);
            var monthLastDay = monthFirstDay.AddMonths(1).AddDays(-1);

            int weeks = 1;
            while (true)
            {
                if (monthFirstDay.DayOfWeek == DayOfWeek.Wednesday)
                {
                    weeks += 1;
                    if (weeks >= 5)
                    {
                        if ((monthLastDay - monthFirstDay).TotalDays < 7)
                        {
                            weeks = 1;
                        }
                    }
                }

                if (monthFirstDay.Day == now.Day)
                {
                    break;
                }

                monthFirstDay = monthFirstDay.AddDays(1);
            }

            if (weeks == 3)
            {
                // 回歸正常
                symbol = "TXO." + symbol.Substring(5);
            }
            else
            {
                symbol = string.Format("TX{0}.{1}", weeks, symbol.Substring(5));
            }

            return symbol;
        }
        private bool CheckNonGroupSymbolOrder(OrderPType ptype, OrderSetting oSetting)
        {
            if (ptype == OrderPType.StopLimit)
            {
                // A stop-limit order passes only with the Normal or Allowance setting. Every other
                // price type passes here.
                if (oSetting.StopLimitOrder != StopLimitOrderType.Normal && (oSetting.StopLimitOrder != StopLimitOrderType.Allowance))
                {
                    return false;
                }
            }
            return true;
        }
        /// <summary>
        /// This returns true only for Market with Normal, Limit with Market (洗價-市價) and Stop with
        /// Market.
        /// </summary>
        private bool CheckGroupSymbolOrder(OrderPType ptype, OrderSetting oSetting)
        {
            if (ptype == OrderPType.Market)
            {
                if (oSetting.MarketOrder == MarketOrderType.Normal)
                {
                    return true;
                }
            }

            if (ptype == OrderPType.Limit)
            {
                if (oSetting.LimitOrder == LimitOrderType.Market)
                {
                    return true;
                }
            }

            if (ptype == OrderPType.Stop)
            {
                if (oSetting.StopOrder == StopOrderType.Market)
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Maps the requested side and trade type to what is sent for the given stock mode. The out
        /// values start as the inputs and stay that way wherever no case matches. Only MC應用模式 can
        /// fail: it accepts just Buy with Daytrading_Sell and Sell with Daytrading_Buy, and both
        /// become Daytrading. Every other mode returns true.
        /// </summary>
        private bool TrySetStockOrder(StockInOutMode type, OrderEType etype, BuySell action, out OrderEType o_etype, out BuySell o_action)
        {
            o_etype = etype;
            o_action = action;

            if (type == StockInOutMode.MC應用模式)
            {
                if (action == BuySell.Buy && etype == OrderEType.Daytrading_Sell)
                {
                    o_etype = OrderEType.Daytrading;
                    o_action = BuySell.Buy;
                }
                else if (action == BuySell.Sell && etype == OrderEType.Daytrading_Buy)
                {
                    o_etype = OrderEType.Daytrading;
                    o_action = BuySell.Sell;
                }
                else
                {
                    return false;
                }
            }

            else if (type == StockInOutMode.現股券商用模式)
            {
                if (action == BuySell.Buy && etype == OrderEType.Daytrading_Sell)
                {
                    o_etype = OrderEType.CashBuy;
                    o_action = BuySell.Buy;
                }

                if (action == BuySell.Sell && etype == OrderEType.Daytrading_Buy)
                {
                    o_etype = OrderEType.CashBuy;
                    o_action = BuySell.Sell;
                }

                if (action == BuySell.Sell && etype == OrderEType.Daytrading_Sell)
                {
                    o_etype = OrderEType.CashSell;
                    o_action = BuySell.Sell;
                }

                if (action == BuySell.Buy && etype == OrderEType.Daytrading_Buy)
                {
                    o_etype = OrderEType.CashSell;
                    o_action = BuySell.Buy;
                }
            }

            else if (type == StockInOutMode.不使用當沖唯1卻用Buy並Sell)
            {
                if (action == BuySell.Buy)
                {
                    o_etype = OrderEType.Daytrading;
                    o_action = BuySell.Buy;
                }

                if (action == BuySell.Sell)
                {
                    o_etype = OrderEType.MarginBuy;
                    o_action = BuySell.Sell;
                }
            }
            else
            {
                if (action == BuySell.Buy)
                {
                    o_etype = OrderEType.CashBuy;
                    o_action = BuySell.Buy;
                }

                if (action == BuySell.Sell)
                {
                    o_etype = OrderEType.CashSell;
                    o_action = BuySell.Sell;
                }
            }
            return true;
        }
        /// <summary>
        /// Checks every account against every symbol's market and stops at the first account that
        /// lacks the matching market flag, returning its message. A symbol with a market outside
        /// the four listed fails with its own message. Empty arrays pass with an empty errMsg.
        /// </summary>
        private bool CheckMarketPermission(OrderAccountInfo[] accs, OrderSymbolInfo[] orderSymbolInfos, out string errMsg)
        {
            errMsg = string.Empty;
            foreach (var orderAccountInfo in accs)
            {
                foreach (OrderSymbolInfo orderSymbolInfo in orderSymbolInfos)
                {
                    switch (orderSymbolInfo.Market)
                    {
                        case MarketType.TWFuture:
                            if (!orderAccountInfo.AccRec.AccMarket.IsContain(AccMarket.TwFut))
                            {
                                errMsg = "下單檢核-此帳號不具有內期權限";
                                return false;
                            }
                            break;

                        case MarketType.FrFut:
                            if (!orderAccountInfo.AccRec.AccMarket.IsContain(AccMarket.FrFut))
                            {
                                errMsg = "下單檢核-此帳號不具有外期權限";
                                return false;
                            }
                            break;

                        case MarketType.Stock:
                            if (!orderAccountInfo.AccRec.AccMarket.IsContain(AccMarket.TwStk))
                            {
                                errMsg = "下單檢核-此帳號不具有國內證券權限";
                                return false;
                            }
                            break;

                        case MarketType.Stock_foreign:
                            if (!orderAccountInfo.AccRec.AccMarket.IsContain(AccMarket.FrStk))
                            {
                                errMsg = "下單檢核-此帳號不具有國外證券權限";
                                return false;
                            }
                            break;

                        default:
                            errMsg = "下單檢核-下單商品無市場別";
                            return false;
                    }
                }
            }

            return true;
        }


        /// <summary>
        /// Removes the master order from _masterOrders only when it is present, not null and
        /// Finished. In every other case it is left in place.
        /// </summary>
        private void CheckMasterOrdersRemove(int orderID)
        {
            if (_masterOrders.ContainsKey(orderID)&&
                _masterOrders[orderID] != null &&
                _masterOrders[orderID].Finished)
            {
                _masterOrders.Remove(orderID);
            }
        }

        #region Strategy
        /// <summary>
        /// With strategy permission it shows and restores StrategyWindow. Setting Topmost to true
        /// and then false brings the window to the front without keeping it there. Without
        /// permission, Yes on the dialog logs in to the services again and retries. The retry runs
        /// only once permission is granted, so it goes no deeper than one call. No opens a web
        /// page, and any error from that is only logged.
        /// </summary>
        private void OnStrategyIconClick()
        {
            if (_globalData.StrategyPermissions)
            {
                IndependentUIThread.Dispatcher?.Invoke(new Action(() =>
                {
                    StrategyWindow.Visibility = System.Windows.Visibility.Visible;
                    StrategyWindow.WindowState = WindowState.Normal;
                    StrategyWindow.Topmost = true;
                    StrategyWindow.Topmost = false;
                }));
            }
            else
            {
                var permissionNotEnoughForm = new FenviviaPlusPermissionForm();
                var dlgRes = permissionNotEnoughForm.ShowDialog();
                if (dlgRes == System.Windows.Forms.DialogResult.Yes)
                {
                    BelveLiaAPI.ServicesLogin(true);
                    if (_globalData.StrategyPermissions)
                    {
                        OnStrategyIconClick();
                    }
                    else
                    {
                        System.Windows.Forms.MessageBox.Show("您的帳號沒有策略管理權限");
                    }
                }
                else if (dlgRes == System.Windows.Forms.DialogResult.No)
                {
                    try
                    {
                        string url = "https://www.vendor.example/WannaBuy.aspx";
                        System.Diagnostics.Process.Start(url);
                    }
                    catch (Exception ex)
                    {
                        WarningLog("Error opening URL: " + ex.Message);
                    }
                }
            }
        }
        #endregion

        /// <summary>
        /// 將傳入資料進行特殊拆解分包
        /// </summary>
        /// <param name="inputData">輸入資料</param>
        /// <param name="nextDataFlag">資料順序分割符</param>
        /// <param name="splitKeyFlag">Key Value分割符</param>
        /// <returns>拆解分包後的資料</returns>
        private Dictionary<string, string> SplitDataToDictionary(string inputData, char nextDataFlag, char splitKeyFlag)
        {
            // For example, "a=1&b=2&a=3" with '&' and '=' gives {a:1, b:2}. A piece such as
            // "k=v=w" keeps only "v", because just kv[1] is used.
            string[] allData = inputData.Split(nextDataFlag);
            Dictionary<string, string> res = new Dictionary<string, string>();
            foreach (var pair in allData)
            {
                var kv = pair.Split(splitKeyFlag);
                // With duplicate keys the first value wins. A piece without the key separator
                // (such as the empty one after a last item separator) has no value and is skipped.
                if (kv.Length > 1 && !res.ContainsKey(kv[0]))
                {
                    res.Add(kv[0], kv[1]);
                }
            }

            return res;
        }

        /// <summary>
        /// 策略單Update值資料的header與value進行特殊處理
        /// </summary>
        /// <param name="header">header資訊</param>
        /// <param name="value">value資訊</param>
        /// <returns>字典型式的值資料</returns>
        private Dictionary<string, string> BuildValueDictionaryForStrategyItem(string header, string value)
        {
            // The value string becomes key–value pairs. The header is split on the character with
            // code 31, and its fields at indexes 1, 2 and 3 are added under fixed keys, replacing
            // any same-named keys from the value. Index 0 is not used, and a header with fewer
            // than four fields throws IndexOutOfRangeException.
            var valueItems = SplitDataToDictionary(value, '&', '=');
            char split = Convert.ToChar(31);
            var masterSymbolName = header.Split(split)[1];
            var strategyName = header.Split(split)[2];
            var actionRuleName = header.Split(split)[3];

            valueItems["MasterSymbolName"] = masterSymbolName;
            valueItems["StrategyName"] = strategyName;
            valueItems["ActionRuleName"] = actionRuleName;

            return valueItems;
        }
    }
}
