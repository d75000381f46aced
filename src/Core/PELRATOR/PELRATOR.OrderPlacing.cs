/*
 * Allocates the order sequence numbers this class hands out and turns an incoming order request,
 * or a strategy position correction, into a validated MasterOrder that is passed to
 * SendOrderStep_1. GetMCOrderID and ResetMCOrderID share _MC_ORDER_ID and _LAST_ORDERID_DATE under
 * _MC_ORDER_ID_LOCK. The first allocation on a new day, or after the counter stops being a valid
 * ID, purges expired order data and reseeds the counter. PlaceOrder runs a fixed chain of checks:
 * settings lookup, account or account group, market-specific entry/exit rewrite, group-symbol
 * expansion, alarm limits, then quantity and quote checks. Each failed check logs a warning,
 * raises OnOrderReply with MasterRejected and returns false. PositionFix repeats most of that
 * chain to build a market IOC order for a strategy, drawing its own ID from GetMCOrderID.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Core.BaseBroker;
using Core.MCOrderInterface;
using Core.BusinessLogic.Concession;
using Core.PELRATOR.SettingList;
using PopupNotification;
using Core.Strategy;
using Core.Setting;
using Core.Setting.OrderAccount;
using Core.PELRATOR.OrderID;
using KwayExceptionLib;
using System.Threading;
using Core.Setting.OrderGroupList;
using Core.Setting.SymbolGroup;
using System.IO;

namespace Core.PELRATOR
{
    public partial class PELRATOR : IDisposable
    {
        /// <summary>
        /// Clears out order history that OrderIDSystem no longer treats as active for
        /// keepOrderDataDay days, then reseeds the counter from today's last used ID. GetMCOrderID
        /// calls it while it already holds _MC_ORDER_ID_LOCK; the nested lock works because C#
        /// monitors are reentrant on the same thread.
        /// </summary>
        public void ResetMCOrderID()
        {
            // The same lock guards GetMCOrderID, so no ID can be issued while the history is being
            // purged and the counter reseeded.
            lock (_MC_ORDER_ID_LOCK)
            {
                try
                {
                    // Folders are deleted recursively. If any deletion throws, the catch below
                    // skips the rest of this try, so the in-memory purge is also skipped for that
                    // call. The counter reset after the catch still runs.
                    foreach (string oldPath in ObsoleteOrderDataFolder())
                    {
                        Directory.Delete(oldPath, true);
                    }

                    // Expired keys are gathered first and removed in a second pass. Removing
                    // entries while the foreach enumerates the same collection would invalidate
                    // the enumerator.
                    var delMasterSeqList = new List<int>();
                    foreach (var masterOrder in _allMasterOrders)
                    {
                        if (OrderIDSystem.IsActiveOrderID(masterOrder.Key, keepOrderDataDay) == false)
                        {
                            delMasterSeqList.Add(masterOrder.Key);
                        }
                    }

                    foreach (var delSeq in delMasterSeqList)
                    {
                        MasterOrder delMo = _allMasterOrders[delSeq];
                        _allMasterOrders.Remove(delSeq);
                        // Each removed order must also be dropped from the classified lookups, so
                        // the two indexes keep holding the same set of orders.
                        RemoveDataFromClassfiedMasterOrders(delMo);
                    }
                }
                catch (Exception ex)
                {
                    // A failed purge is only logged. The reseed below still happens, so ID
                    // allocation can go on.
                    WarningLog("刪除過期的委託歷史資訊時發生問題:" + ex.Message + "|" + ex.GetSimplifiedStackTrace());
                }

                // Runs outside the try, so the counter and the recorded date are refreshed even
                // when the purge failed. Storing today's date is what stops GetMCOrderID from
                // resetting again until the date changes.
                _MC_ORDER_ID = FindTodayLastOrderID();
                //20210129 清除委託紀錄時一併清除上次委託日期
                _LAST_ORDERID_DATE = DateTime.Now.Date;
            }
        }

        //取得下一個可用委託序號
        public int GetMCOrderID()
        {
            // Every read and write of _MC_ORDER_ID happens under this lock, so two callers can
            // never get the same number.
            lock (_MC_ORDER_ID_LOCK)
            {
                // The loop runs until the counter's lower six digits can take one more increment.
                // At each pass it first checks for a date change or an invalid ID, which triggers
                // a reset and reseed.
                while (true)
                {
                    if (DateTime.Now.Date != _LAST_ORDERID_DATE.Date ||
                        OrderIDSystem.IsValidOrderID(_MC_ORDER_ID) == false
                        )
                    {
                        ResetMCOrderID();
                    }

                    // 當序號末六碼用完
                    if ((_MC_ORDER_ID % 1000000) < 999999)
                    {
                        // The break is taken while the low six digits are at most 999998, so the
                        // +1 below cannot carry into the upper digits. For example, 5000123 leaves
                        // the loop and is returned as 5000124.
                        break;
                    }

                    // When the low six digits are exhausted, the counter jumps forward and is
                    // floored to a whole million. Trace: 1999999 + 31000000 = 32999999, floored to
                    // 32000000. The next pass breaks with remainder 0, and the method returns
                    // 32000001.
                    _MC_ORDER_ID += 31000000;
                    if (OrderIDSystem.IsValidOrderID(_MC_ORDER_ID) == false)
                    {
                        PopupNotification.NotificationManager.Error("下單機可用委託序號不足，無法交易", null, 5000);
                        ErrorLog("下單機可用委託序號不足，無法交易");
                        // int.MaxValue is the sentinel for "no IDs left". Callers such as
                        // PositionFix test for it rather than getting an exception.
                        return int.MaxValue;
                    }
                    // Integer division drops the low six digits, so numbering in the new block
                    // restarts from zero.
                    _MC_ORDER_ID = (_MC_ORDER_ID / 1000000) * 1000000;
                }

                // Pre-increment: the stored counter always equals the last ID handed out, which is
                // what FindTodayLastOrderID reseeds it to.
                _MC_ORDER_ID = _MC_ORDER_ID + 1;
                return _MC_ORDER_ID;
            }
        }

        /// <summary>
        /// Validates one order request and hands it to SendOrderStep_1. It returns true once the
        /// order has been passed on, and false after any rejection. Every false return has already
        /// raised OnOrderReply with MasterRejected and an empty order number. The caller supplies
        /// orderId, so this method does not call GetMCOrderID. Quantity is in the caller's units;
        /// for stock markets it is converted below.
        /// </summary>
        public bool PlaceOrder(
            int orderId,
            string account,
            string exch,
            string symbol,
            string orderGroupName,
            OrderPType ptype,
            TimeInForce tif,
            BuySell action,
            OrderEType etype,
            double price,
            double triggerPrice,
            int quantity,
            bool isAutoOrder = true,
            bool bGetMarketPri = true,
            double bMarketPri = 0,
            int tradeID = -1, //20211019 策略商品 策略優化
            string kwaySignalStrategyName = ""
            )
        {
            InfoLog(string.Format("下單(PELRATOR): 主圖流水號={0}, 帳號={1}, 交易所={2}, 商品={3}, 交易模組={4}, 委託單別={5}, TIF={6}, 買賣別={7}, 進出場方式={8}, 委託價(市價/限價)={9}, 觸發價(停止價)={10}, 口數={11}, 自動交易={12}, 取得報價={13}, 策略名稱={14}", tradeID, account, exch, symbol, orderGroupName, ptype, tif, action, etype, price, triggerPrice, quantity, isAutoOrder, bGetMarketPri, kwaySignalStrategyName));

            // 取的委託模組設定
            Core.PELRATOR.SettingList.Setting setting;
            OrderSetting orderSetting;
            // orderGroupName is passed by ref, so the lookup may replace it. Every later log line
            // and the MasterOrder use the possibly updated name.
            TryGetOrderSettingFormSettingList(this._settingList, symbol, ref orderGroupName, out orderSetting, out setting);

            if (setting == null)
            {
                string msg = "下單失敗-取得委託模組失敗";
                WarningLog(msg);
                OnOrderReply?.Invoke(MasterOrderState.MasterRejected, orderId, "", price, triggerPrice, msg);
                return false;
            }

            InfoLog(string.Format("下單檢核-委託模組內容[{0}:{1}]: 商品代碼={2}, 商品模組={3}, 市場別={4}, 市價單模式={5}, 限價單模式={6}, 停止單模式={7}, 停止限價單模式={8}, 洗價時段=({9}~{10}), 讓價點數={11}, 提前成交={12}, 自動拆單={13}, 當沖={14}, 價格倍數={15}, 進出場模式(證)={16}", orderGroupName, symbol, orderSetting.MasterSymbol, orderSetting.SymbolMod.Original, orderSetting.Market, orderSetting.MarketOrder, orderSetting.LimitOrder, orderSetting.StopOrder, orderSetting.StopLimitOrder, orderSetting.WashStartTime, orderSetting.WashEndTime, orderSetting.AllowancePoint, orderSetting.PreDeal, orderSetting.AutoSpliteOrder, orderSetting.DayTrade, orderSetting.MultiplePrice, orderSetting.StockMode));

            Core.Setting.BaseSetting baseSetting = setting.Base;
            // Derives from the price type whether this order is washed (bWash) and whether a price
            // allowance is applied (bAllowance). Both are copied onto the MasterOrder below.
            orderSetting.GetOrderType(ptype, out bool bWash, out bool bAllowance);

            InfoLog(string.Format("下單檢核-委託模組內容[{0}:{1}]: 洗價={2}, 讓價={3}, 讓價點數={4}", orderGroupName, symbol, bWash, bAllowance, orderSetting.AllowancePoint));

            //--------------------------------
            // 檢查下單帳號跟群組
            //--------------------------------

            bool isAccountGroup = false;

            // Both lookups use the same name. A single account wins over an account group of that
            // name, and only when neither exists is the order rejected.
            var orderAccount = setting.GetOrderAccount(account);
            var orderAccountGroup = setting.GetOrderAccountGroup(account);

            OrderAccountInfo[] accountInfos;
            if (orderAccount != null)
            {
                InfoLog("下單檢核-載入下單帳號[" + account + "]: " + orderAccount.Key);
                accountInfos = new[] { orderAccount };
            }
            else if (orderAccountGroup != null)
            {
                isAccountGroup = true;

                // A group that exists but holds no accounts is rejected; the order is never sent
                // with an empty account list.
                if (orderAccountGroup.Count <= 0)
                {
                    string msg = "下單失敗-無法從帳號群組載入帳號: " + account;
                    WarningLog(msg);
                    OnOrderReply?.Invoke(MasterOrderState.MasterRejected, orderId, "", price, triggerPrice, msg);
                    return false;
                }

                accountInfos = orderAccountGroup.Values.ToArray();

                // Builds a comma-separated list for the log. token starts empty so there is no
                // leading separator; keys A and B give "A, B".
                string accountGroupList = "";
                string token = "";
                foreach (var accountInfo in accountInfos)
                {
                    accountGroupList = accountGroupList + token + accountInfo.Key;
                    token = ", ";
                }

                InfoLog("下單檢核-載入群組帳號[" + account + "]: { " + accountGroupList + " }");
            }
            else
            {
                string msg = "下單失敗-找不到下單帳號(群組) " + account + ", " + symbol;
                WarningLog(msg);
                OnOrderReply?.Invoke(MasterOrderState.MasterRejected, orderId, "", price, triggerPrice, msg);
                return false;
            }

            SettingType settingType = baseSetting.Type;

            //--------------------------------
            // 交易參數設定
            //--------------------------------
            // 股票模式設定

            if (settingType == SettingType.Stock)
            {
                var ModeForInOut = orderSetting.StockMode;

                // For stock settings the caller's entry/exit type and side are replaced by the
                // values TrySetStockOrder derives from the module's StockMode. If that mapping
                // fails, the order is rejected.
                if (TrySetStockOrder(ModeForInOut, etype, action, out var etypeNew, out var actionNew) == false)
                {
                    string msg = string.Format("下單失敗-證券市場更新交易參數失敗: 證券進出場模式={0}, 進出場別={1}, 買賣別={2}", ModeForInOut, etype, action);
                    WarningLog(msg);
                    OnOrderReply?.Invoke(MasterOrderState.MasterRejected, orderId, "", price, triggerPrice, msg);
                    return false;
                }

                InfoLog(string.Format("下單檢核-證券市場更新交易參數: 進出場別={0}=>{1}, 買賣別={2}=>{3}", etype, etypeNew, action, actionNew));

                etype = etypeNew;
                action = actionNew;
            }
            else if (settingType == SettingType.Futures)
            {
                // For futures the caller's etype is ignored entirely: day-trade modules always
                // send New, all others send Cover. Setting types other than Stock and Futures keep
                // the caller's etype.
                if (orderSetting.DayTrade)
                {
                    InfoLog(string.Format("下單檢核-期貨市場更新交易參數: 當沖={0}, 進出場別={1}=>{2}", orderSetting.DayTrade, etype, OrderEType.New));
                    etype = OrderEType.New;
                }
                else
                {
                    InfoLog(string.Format("下單檢核-期貨市場更新交易參數: 當沖={0}, 進出場別={1}=>{2}", orderSetting.DayTrade, etype, OrderEType.Cover));
                    etype = OrderEType.Cover;
                }
            }

            //--------------------------------
            // 商品檢查
            //--------------------------------

            // 檢查組合商品
            bool isAnyGroupSymbol = false;
            string masterSymbol = symbol;
            SymbolMod symbolMod = orderSetting.SymbolMod;

            OrderSymbolInfo[] legoSymbols = new OrderSymbolInfo[] { };
            // A symbol module with a GroupSymbol mode turns one request into several legs taken
            // from the named symbol group. Otherwise a single leg is built from the request
            // itself.
            if (symbolMod.Modes.ContainsKey(SymbolSettingType.GroupSymbol))
            {
                isAnyGroupSymbol = true;
                string groupSymbolModName = symbolMod.Modes[SymbolSettingType.GroupSymbol];

                // 取出設定的商品組合
                Core.Setting.SymbolGroup.SymbolGroup modeGroup = setting.Base.GetSymbolGroup(groupSymbolModName);

                // Group orders must be for exactly one unit. Each leg's size comes from the group
                // definition, not from quantity. This check runs before the group lookup, so a
                // wrong quantity is reported even when the group is also missing.
                if (quantity != 1)
                {
                    string msg = "下單失敗-組合商品單次交易數量限制為 1";
                    WarningLog(msg);
                    OnOrderReply?.Invoke(MasterOrderState.MasterRejected, orderId, "", price, triggerPrice, msg);
                    return false;
                }

                if (modeGroup == null)
                {
                    string msg = "下單失敗-未找到組合商品模組 " + groupSymbolModName;
                    WarningLog(msg);
                    OnOrderReply?.Invoke(MasterOrderState.MasterRejected, orderId, "", price, triggerPrice, msg);
                    return false;
                }

                // 處理組合商品的設定
                //      商品組合限制:
                //                      No_Wash+Price 改Pct
                //                      Wash+Price 改 MKT
                //                      By Price 改Pct
                //                      StopPrice 改 StopMKT 
                //                      StopLimitPrice 改 StopMKT

                if (CheckGroupSymbolOrder(ptype, orderSetting) == false)
                {
                    string msg = string.Format("下單失敗-組合商品設定錯誤(僅支援  [市價單/委託-市價]、[限價單/洗價-市價]、[停止單/洗價-市價]   ): 委託單別={0}, 限價單模式={1}, 停止單模式={2}, 停止限價單模式={3}", ptype, orderSetting.LimitOrder, orderSetting.StopOrder, orderSetting.StopLimitOrder);
                    WarningLog(msg);
                    OnOrderReply?.Invoke(MasterOrderState.MasterRejected, orderId, "", price, triggerPrice, msg);
                    return false;
                }

                // 取出設定的商品組合
                IList<SymbolSetting> modeListItems = null;
                // The request's side picks which leg list of the group is used. Each leg's own
                // side then comes from the sign of its OrderQuantity below.
                if (action == BuySell.Sell)
                {
                    // 有多種方式查看 Group 是設定成賣出還是買入，取一種當作依據即可：
                    // 1. GroupSymbol[x].OrderQuantity < 0
                    // 2. GroupSymbol[x].MODE <> null
                    // 這裡採用 1.

                    modeListItems = modeGroup.SellShortSymbolGroup;
                }
                else
                {
                    // 商品組合單需要採用 SymbolMod 而不是 OrderSetting.Market or OrderSetting.DayTrade
                    // 因為只有 SymbolMod 有保留 原始 MODE 或 各個組合商品的 Mode (代替 OrderSetting.Market or OrderSetting.DayTrade)

                    modeListItems = modeGroup.BuySymbolGroup;
                }

                InfoLog(string.Format("下單檢核-組合商品模組: 模組名稱={0}, 下單數量={1}", groupSymbolModName, quantity));

                // Every leg carries the request's symbol name. Legs differ only in side, size,
                // price multiple, market and symbol mode, all taken from the group item.
                var bagOfSymbols = new List<OrderSymbolInfo>();
                foreach (var item in modeListItems)
                {
                    var theSymbol = symbol;

                    BuySell buySell;
                    int orderQty;


                    // The sign encodes the side: -2 becomes Sell with Qty 2, 3 becomes Buy with
                    // Qty 3. A zero quantity becomes a Buy of 0.
                    if (item.OrderQuantity >= 0)
                    {
                        buySell = BuySell.Buy;
                        orderQty = item.OrderQuantity;
                    }
                    else
                    {
                        buySell = BuySell.Sell;
                        orderQty = -item.OrderQuantity;
                    }

                    // 組合商品時各商品模式使用Group設定,而非Trader UI 使用組合商品模式

                    bagOfSymbols.Add(new OrderSymbolInfo()
                    {
                        SymbolName = theSymbol,
                        BS = buySell,
                        MultiplePrice = item.MultiplePrice,
                        Qty = orderQty,
                        Market = item.Market,
                        SymbolMod = item.SymbolMod
                    });
                }

                legoSymbols = bagOfSymbols.ToArray();
            }
            else
            {
                // 一般商品處理
                //      非組合商品限制：
                //                                          No_Wash + MKT => Err
                //                                          No_Wash + Price/Stop/StopLimit 改Pct
                //                                          Wash + Price 改 MKT 
                //                                          By Price/Stop/StopLimit 改Pct

                if (CheckNonGroupSymbolOrder(ptype, orderSetting) == false)
                {
                    string msg = string.Format("下單失敗-一般商品設定錯誤(不支援 停止限價/洗價-市價): 委託單別={0}, 限價單模式={1}, 停止單模式={2}, 停止限價單模式={3}", ptype, orderSetting.LimitOrder, orderSetting.StopOrder, orderSetting.StopLimitOrder);
                    WarningLog(msg);
                    OnOrderReply?.Invoke(MasterOrderState.MasterRejected, orderId, "", price, triggerPrice, msg);
                    return false;
                }

                masterSymbol = symbol;
                // Non-group orders become one leg with the caller's side, Qty 1 and price multiple
                // 1. The real size stays in the MasterOrder's Quantity.
                legoSymbols = new OrderSymbolInfo[] {
                    new OrderSymbolInfo()
                    {
                        SymbolName = masterSymbol,
                        BS= action,
                        MultiplePrice=1,
                        Qty=1,
                        Market = orderSetting.Market,
                        SymbolMod = symbolMod
                    }
                };
            }

            // Only the group path can produce no legs, when the selected leg list is empty. The
            // non-group path always builds exactly one.
            if (legoSymbols.Length == 0)
            {
                string msg = "下單檢核-無可交易商品";
                WarningLog(msg);
                OnOrderReply?.Invoke(MasterOrderState.MasterRejected, orderId, "", price, triggerPrice, msg);
                return false;
            }

            //--------------------------------
            // 警示判斷
            //--------------------------------

            int trueQty = isAnyGroupSymbol ? 0 : quantity;

            // trueQty is 0 for group orders, so only non-group quantities count toward the alarm
            // limits. Every resolved account key is checked, one entry per account in a group.
            var isPassAlarm = baseSetting.AlarmManager.CheckOrder(
                orderId,
                orderGroupName,
                orderAccounts: accountInfos.Select(a => a.Key).ToArray(),
                quantity: trueQty
                );

            if (isPassAlarm == false)
            {
                string msg = "下單失敗-超過警示設定，不可委託"; // 警示優先不處理
                WarningLog(msg);
                OnOrderReply?.Invoke(MasterOrderState.MasterRejected, orderId, "", price, triggerPrice, msg);
                return false;
            }

            //--------------------------------
            // 股票單位轉換 ( 張->股 )
            //--------------------------------
            int tureQty = quantity;
            // Stock quantities are given in lots of 1000 shares and converted here: 3 becomes
            // 3000. The test uses orderSetting.Market, not the settingType used for the entry/exit
            // rewrite above.
            if (orderSetting.Market == MarketType.Stock)
            {
                tureQty = quantity * 1000;
                InfoLog(string.Format("下單檢核-證券更新數量(*1000) {0} => {1}", quantity, tureQty));
            }

            // Automatic market orders are forced to IOC whatever TIF the caller asked for. Manual
            // market orders keep their TIF.
            if (isAutoOrder && ptype == OrderPType.Market)
            {
                InfoLog(string.Format("下單檢核-自動市價單轉單別 {0} => IOC", tif)); // 2021/5/4 靜態報價決定市價to IOC
                tif = TimeInForce.IOC;
            }

            // Ptype and OriginalPtype start out equal. Quantity holds the converted units, and
            // OrigOrderQty keeps the caller's figure.
            var newMasterOrder = new MasterOrder();
            newMasterOrder.IsAutoOrder = isAutoOrder;
            newMasterOrder.OrderGroupName = orderGroupName;
            newMasterOrder.TradeID = tradeID; // 20211019 策略商品 策略優化
            newMasterOrder.OrderID = orderId; //商控委託流水號
            newMasterOrder.Account = account;  // 下單帳號 | copy from PlaceOrder()
            newMasterOrder.Exchange = exch;
            newMasterOrder.OrderSetting = orderSetting;

            newMasterOrder.DoWash = bWash;
            newMasterOrder.DoAllowance = bAllowance; // 20211027 靜態 or 動態 報價

            newMasterOrder.MC_SymbolName = symbol;  // 商控統一鍵值的商品符號 | copy from PlaceOrder()
            newMasterOrder.Setting = setting; //委託模組設定 , 市/限/停/停限 設定內容, 相關參數設定 , 流水號 BaseSetting 部分相同      
            newMasterOrder.Action = action;

            newMasterOrder.Ptype = ptype;
            newMasterOrder.OriginalPtype = ptype;
            newMasterOrder.Etype = etype;
            newMasterOrder.Tif = tif;
            newMasterOrder.OrigOrderPrice = price;
            newMasterOrder.OrigOrderTriggerPrice = triggerPrice;

            newMasterOrder.OrderSymbolInfos = legoSymbols;

            newMasterOrder.SettingType = settingType;

            newMasterOrder.AccountInfos = accountInfos;

            newMasterOrder.Price = price;
            newMasterOrder.TriggerPrice = triggerPrice;

            // 組合商品與一般商品 =======
            newMasterOrder.IsGroupSymbol = isAnyGroupSymbol;
            newMasterOrder.IsAccountGroup = isAccountGroup;

            // 依照最小下單單位, 統一轉換成 => 股
            newMasterOrder.Quantity = tureQty;
            // OrigOrderQty stays in the caller's units, e.g. 3 for a 3000-share stock order, and
            // is used later to work out how much remains to cancel.
            newMasterOrder.OrigOrderQty = quantity; // 20210125 setRtnState 後要用來計算剩餘要砍掉的量

            // The order's log events are routed into this class's logs, so messages from later
            // steps share the same log.
            newMasterOrder.InfoLog += InfoLog;
            newMasterOrder.WarningLog += WarningLog;
            newMasterOrder.ErrorLog += ErrorLog;
            //=========================
            newMasterOrder.OrderGenerateTime = DateTime.Now;

            // An allowance on a market order needs a current quote. Without one (bGetMarketPri
            // false) the order is rejected before anything is sent.
            if (newMasterOrder.DoAllowance && newMasterOrder.OriginalPtype == OrderPType.Market && bGetMarketPri == false)
            {
                string msg = "委託失敗-委託讓價未取得報價";
                WarningLog(msg);
                OnOrderReply?.Invoke(MasterOrderState.MasterRejected, orderId, "", price, triggerPrice, msg);
                return false;
            };

            // 20210917 校正報價時如果自動下單, 那數量為0合理, 把交易區提示拿掉移到別區塊檢查 
            if (newMasterOrder.GetTrueOrderCount() <= 0)
            {
                string msg = "下單失敗-實際總委託數量為0";
                WarningLog(msg);
                OnOrderReply?.Invoke(MasterOrderState.MasterRejected, orderId, "", price, triggerPrice, msg);
                return false;
            };

            //--------------------------------
            // 20211021 策略商品
            //--------------------------------
            if (_globalData.StrategyPermissions)
            {
                // Lookups in _strategyItems happen under its own lock. The key is symbol, "_" and
                // the strategy name, so "ABC" with "S1" gives "ABC_S1", and the default empty name
                // gives "ABC_".
                lock (_strategyItems.Lock)
                {
                    if (_strategyItems.TryGetValue(symbol + "_" + kwaySignalStrategyName, out var strategyItem))
                    {
                        newMasterOrder.LinkedStrategyName = strategyItem.StrategyName;
                        // An off-shelf strategy keeps its link name but is flagged and forced to
                        // wash, whatever bWash was. Market orders are then settled locally, and
                        // other price types are only logged.
                        if (!strategyItem.IsOnShelves)
                        {
                            newMasterOrder.IsStrategyOffShelves = true;
                            newMasterOrder.DoWash = true;
                            if (ptype == OrderPType.Market)
                            {
                                // With a quote available, the market order is reported as
                                // created-and-filled under PRE_ORDER_ORDERNUMBER_FLAG, then as a
                                // deal at bMarketPri.
                                if (bGetMarketPri == true)
                                {
                                    InfoLog($"策略商品:[{strategyItem.StrategySymbol}]未上架 狀態={strategyItem.StrategyState}");
                                    OnOrderReply?.Invoke(MasterOrderState.OrderCreateFilled, orderId, PRE_ORDER_ORDERNUMBER_FLAG, price, triggerPrice, "下架模擬狀態成交");
                                    double lastPrice = bMarketPri;
                                    // The simulated fill uses the caller's quantity, not the
                                    // 1000-scaled stock figure stored in Quantity.
                                    int tradeQty = quantity;
                                    // The deal id is the current time formatted HHmmssfff, e.g.
                                    // 093015123 at 09:30:15.123.
                                    DealReplyData dealData = DealReplyData.BuildDealbySingle(DateTime.Now.ToString("HHmmssfff"), lastPrice, tradeQty);
                                    newMasterOrder.State = MasterOrderState.MasterFilled;
                                    newMasterOrder.DealedQty = tradeQty;
                                    OnDealReply?.Invoke(newMasterOrder, "下架模擬狀態成交", dealData, "未上架自動結案,狀態=" + strategyItem.StrategyStateDisplay);
                                    if (_masterOrders.ContainsKey(newMasterOrder.OrderID))
                                    {
                                        _masterOrders.Remove(newMasterOrder.OrderID);
                                    }
                                }
                                else
                                {
                                    // Without a quote the market order is answered with
                                    // MasterRejected instead of a simulated fill. In both branches
                                    // any entry already in _masterOrders under this ID is removed.
                                    InfoLog($"策略商品:[{strategyItem.StrategySymbol}]未上架 狀態={strategyItem.StrategyState}");
                                    OnOrderReply?.Invoke(MasterOrderState.MasterRejected, orderId, PRE_ORDER_ORDERNUMBER_FLAG, price, triggerPrice, "自動下架取消處理");
                                    if (_masterOrders.ContainsKey(newMasterOrder.OrderID))
                                    {
                                        _masterOrders.Remove(newMasterOrder.OrderID);
                                    }
                                }
                            }
                            else
                            {
                                // Non-market orders on an off-shelf strategy are only logged. The
                                // DoWash flag set above sends them on for simulated fills.
                                InfoLog($"策略商品:[{strategyItem.StrategySymbol}]未上架 狀態={strategyItem.StrategyState}|將送往洗價機模擬成交情形");
                            }
                        }
                    }
                }
            }

            InfoLog("下單程序開始：" + newMasterOrder.ToString());
            // Neither of the off-shelf branches above returns, so every order that passed the
            // checks reaches this call, and the method reports true.
            SendOrderStep_1(newMasterOrder);
            return true;
        }


        /// <summary>
        /// Builds a market IOC order for a strategy position correction and sends it through
        /// SendOrderStep_1. It draws its own ID and reports failures only through logs and
        /// OnOrderReply, with price and trigger price 0. Unlike PlaceOrder, it does no alarm check,
        /// no true-count check and no strategy shelf lookup.
        /// </summary>
        private void PositionFix(string account, string masterSymbol, string orderGroupName, string strategyName, BuySell action, int quantity)
        {
            // strategyName 20211222 回報層需要用到 , 端控在策略爆倉那個功能用的
            int orderId = GetMCOrderID();
            // int.MaxValue is GetMCOrderID's sentinel for exhausted IDs. The method then returns
            // after an info log, without raising OnOrderReply.
            if (orderId >= int.MaxValue)
            {
                InfoLog("策略(補/平)倉程序：下單機可用委託序號不足，無法交易");
                return;
            }

            // Cover is only the starting value. The stock and futures rewrites below may replace
            // it, just as in PlaceOrder.
            OrderEType etype = OrderEType.Cover;
            InfoLog(string.Format("策略(補/平)倉(PELRATOR): 帳號={0}, 商品={1}, 交易模組={2}, 買賣別={3}, 口數={4}", account, masterSymbol, orderGroupName, action, quantity));

            // 取的委託模組設定
            Core.PELRATOR.SettingList.Setting setting;
            OrderSetting orderSetting;
            // orderGroupName may be replaced by the lookup, and the replaced name is what the
            // MasterOrder records.
            TryGetOrderSettingFormSettingList(this._settingList, masterSymbol, ref orderGroupName, out orderSetting, out setting);

            if (setting == null)
            {
                string msg = "策略(補/平)倉失敗-取得委託模組失敗";
                WarningLog(msg);
                OnOrderReply?.Invoke(MasterOrderState.MasterRejected, orderId, "", 0, 0, msg);
                return;
            }

            InfoLog(string.Format("策略(補/平)倉檢核-委託模組內容[{0}:{1}]: 商品代碼={2}, 商品模組={3}, 市場別={4}, 市價單模式={5}, 限價單模式={6}, 停止單模式={7}, 停止限價單模式={8}, 洗價時段=({9}~{10}), 讓價點數={11}, 提前成交={12}, 自動拆單={13}, 當沖={14}, 價格倍數={15}, 進出場模式(證)={16}", orderGroupName, masterSymbol, orderSetting.MasterSymbol, orderSetting.SymbolMod.Original, orderSetting.Market, orderSetting.MarketOrder, orderSetting.LimitOrder, orderSetting.StopOrder, orderSetting.StopLimitOrder, orderSetting.WashStartTime, orderSetting.WashEndTime, orderSetting.AllowancePoint, orderSetting.PreDeal, orderSetting.AutoSpliteOrder, orderSetting.DayTrade, orderSetting.MultiplePrice, orderSetting.StockMode));

            Core.Setting.BaseSetting baseSetting = setting.Base;

            SettingType settingType = baseSetting.Type;
            bool isAccountGroup = false;

            var orderAccount = setting.GetOrderAccount(account);
            var orderAccountGroup = setting.GetOrderAccountGroup(account);
            OrderAccountInfo[] accountInfos;
            if (orderAccount != null)
            {
                InfoLog("策略(補/平)倉檢核-載入下單帳號[" + account + "]: " + orderAccount.Key);
                accountInfos = new[] { orderAccount };
            }
            else if (orderAccountGroup != null)
            {
                isAccountGroup = true;

                if (orderAccountGroup.Count <= 0)
                {
                    string msg = "策略(補/平)倉失敗-無法從帳號群組載入帳號: " + account;
                    WarningLog(msg);
                    OnOrderReply?.Invoke(MasterOrderState.MasterRejected, orderId, "", 0, 0, msg);
                    return;
                }

                accountInfos = orderAccountGroup.Values.ToArray();

                string accountGroupList = "";
                string token = "";
                foreach (var accountInfo in accountInfos)
                {
                    accountGroupList = accountGroupList + token + accountInfo.Key;
                    token = ", ";
                }

                InfoLog("策略(補/平)倉檢核-載入群組帳號[" + account + "]: { " + accountGroupList + " }");
            }
            else
            {
                string msg = "策略(補/平)倉失敗-找不到下單帳號(群組) " + account + ", " + masterSymbol;
                WarningLog(msg);
                OnOrderReply?.Invoke(MasterOrderState.MasterRejected, orderId, "", 0, 0, msg);
                return;
            }

            // Stock modules remap entry/exit type and side from StockMode, starting from Cover
            // rather than a caller value.
            if (settingType == SettingType.Stock)
            {
                var ModeForInOut = orderSetting.StockMode;

                if (TrySetStockOrder(ModeForInOut, etype, action, out var etypeNew, out var actionNew) == false)
                {
                    string msg = string.Format("策略(補/平)倉失敗-證券市場更新交易參數失敗: 證券進出場模式={0}, 買賣別={1}", ModeForInOut, action);
                    WarningLog(msg);
                    OnOrderReply?.Invoke(MasterOrderState.MasterRejected, orderId, "", 0, 0, msg);
                    return;
                }

                InfoLog(string.Format("策略(補/平)倉檢核-證券市場更新交易參數: 進出場別={0}=>{1}, 買賣別={2}=>{3}", etype, etypeNew, action, actionNew));
                etype = etypeNew;
                action = actionNew;
            }
            else if (settingType == SettingType.Futures)
            {
                // For futures the Cover start is overridden to New when the module is day-trade.
                if (orderSetting.DayTrade)
                {
                    InfoLog(string.Format("策略(補/平)倉檢核-期貨市場更新交易參數: 當沖={0}, 進出場別={1}=>{2}", orderSetting.DayTrade, etype, OrderEType.New));
                    etype = OrderEType.New;
                }
                else
                {
                    InfoLog(string.Format("策略(補/平)倉檢核-期貨市場更新交易參數: 當沖={0}, 進出場別={1}=>{2}", orderSetting.DayTrade, etype, OrderEType.Cover));
                    etype = OrderEType.Cover;
                }
            }

            bool isAnyGroupSymbol = false;
            string symbol = masterSymbol;
            SymbolMod symbolMod = orderSetting.SymbolMod;

            OrderSymbolInfo[] legoSymbols = new OrderSymbolInfo[] { };
            // The group path expands legs the same way PlaceOrder does and also requires quantity
            // 1.
            if (symbolMod.Modes.ContainsKey(SymbolSettingType.GroupSymbol))
            {
                isAnyGroupSymbol = true;
                string groupSymbolModName = symbolMod.Modes[SymbolSettingType.GroupSymbol];

                Core.Setting.SymbolGroup.SymbolGroup modeGroup = setting.Base.GetSymbolGroup(groupSymbolModName);

                if (quantity != 1)
                {
                    string msg = "策略(補/平)倉失敗-組合商品單次交易數量限制為 1";
                    WarningLog(msg);
                    OnOrderReply?.Invoke(MasterOrderState.MasterRejected, orderId, "", 0, 0, msg);
                    return;
                }

                if (modeGroup == null)
                {
                    string msg = "策略(補/平)倉失敗-未找到組合商品模組 " + groupSymbolModName;
                    WarningLog(msg);
                    OnOrderReply?.Invoke(MasterOrderState.MasterRejected, orderId, "", 0, 0, msg);
                    return;
                }

                // 取出設定的商品組合
                IList<SymbolSetting> modeListItems = null;
                // As in PlaceOrder, the correction's side chooses the group's leg list, and each
                // leg's own side comes from the sign of its OrderQuantity.
                if (action == BuySell.Sell)
                {
                    // 有多種方式查看 Group 是設定成賣出還是買入，取一種當作依據即可：
                    // 1. GroupSymbol[x].OrderQuantity < 0
                    // 2. GroupSymbol[x].MODE <> null
                    // 這裡採用 1.

                    modeListItems = modeGroup.SellShortSymbolGroup;
                }
                else
                {
                    // 商品組合單需要採用 SymbolMod 而不是 OrderSetting.Market or OrderSetting.DayTrade
                    // 因為只有 SymbolMod 有保留 原始 MODE 或 各個組合商品的 Mode (代替 OrderSetting.Market or OrderSetting.DayTrade)

                    modeListItems = modeGroup.BuySymbolGroup;
                }

                InfoLog(string.Format("策略(補/平)倉檢核-組合商品模組: 模組名稱={0}, 下單數量={1}", groupSymbolModName, quantity));

                var bagOfSymbols = new List<OrderSymbolInfo>();
                foreach (var item in modeListItems)
                {
                    var theSymbol = masterSymbol;

                    BuySell buySell;
                    int orderQty;


                    if (item.OrderQuantity >= 0)
                    {
                        buySell = BuySell.Buy;
                        orderQty = item.OrderQuantity;
                    }
                    else
                    {
                        buySell = BuySell.Sell;
                        orderQty = -item.OrderQuantity;
                    }

                    // 組合商品時各商品模式使用Group設定,而非Trader UI 使用組合商品模式

                    bagOfSymbols.Add(new OrderSymbolInfo()
                    {
                        SymbolName = theSymbol,
                        BS = buySell,
                        MultiplePrice = item.MultiplePrice,
                        Qty = orderQty,
                        Market = item.Market,
                        SymbolMod = item.SymbolMod
                    });
                }

                legoSymbols = bagOfSymbols.ToArray();
            }
            else
            {
                // 一般商品處理
                //      非組合商品限制：
                //                                          No_Wash + MKT => Err
                //                                          No_Wash + Price/Stop/StopLimit 改Pct
                //                                          Wash + Price 改 MKT 
                //                                          By Price/Stop/StopLimit 改Pct

                if (CheckNonGroupSymbolOrder(OrderPType.Market, orderSetting) == false)
                {
                    // The module is checked as if for a market order, because that is the only
                    // price type this method sends.
                    string msg = string.Format("策略(補/平)倉失敗-一般商品設定錯誤(不支援 停止限價/洗價-市價):  限價單模式={0}, 停止單模式={1}, 停止限價單模式={2}", orderSetting.LimitOrder, orderSetting.StopOrder, orderSetting.StopLimitOrder);
                    WarningLog(msg);
                    OnOrderReply?.Invoke(MasterOrderState.MasterRejected, orderId, "", 0, 0, msg);
                    return;
                }

                symbol = masterSymbol;

                // One leg with the correction's side, Qty 1 and multiple 1; the size is held in
                // Quantity.
                legoSymbols = new OrderSymbolInfo[] {
                    new OrderSymbolInfo()
                    {
                        SymbolName = symbol,
                        BS= action,
                        MultiplePrice=1,
                        Qty=1,
                        Market = orderSetting.Market,
                        SymbolMod = symbolMod
                    }
                };
            }

            // Only an empty group leg list can reach this rejection.
            if (legoSymbols.Length == 0)
            {
                string msg = "策略(補/平)倉檢核-無可交易商品";
                WarningLog(msg);
                OnOrderReply?.Invoke(MasterOrderState.MasterRejected, orderId, "", 0, 0, msg);
                return;
            }

            // Stock quantities are scaled by 1000 here too, with OrigOrderQty keeping the unscaled
            // figure.
            int tureQty = quantity;
            if (orderSetting.Market == MarketType.Stock)
            {
                tureQty = quantity * 1000;
                InfoLog(string.Format("策略(補/平)倉檢核-證券更新數量(*1000) {0} => {1}", quantity, tureQty));
            }

            var newMasterOrder = new MasterOrder();
            // Corrections are marked manual, with no strategy trade ID (-1) and an empty exchange.
            // Wash and allowance are always off.
            newMasterOrder.IsAutoOrder = false;
            newMasterOrder.OrderGroupName = orderGroupName;
            newMasterOrder.TradeID = -1;
            newMasterOrder.OrderID = orderId; //商控委託流水號
            newMasterOrder.Account = account;  // 下單帳號 | copy from PlaceOrder()
            newMasterOrder.Exchange = "";
            newMasterOrder.OrderSetting = orderSetting;

            newMasterOrder.DoWash = false;
            newMasterOrder.DoAllowance = false;

            newMasterOrder.MC_SymbolName = masterSymbol;  // 商控統一鍵值的商品符號 | copy from PlaceOrder()
            newMasterOrder.Setting = setting; //委託模組設定 , 市/限/停/停限 設定內容, 相關參數設定 , 流水號 BaseSetting 部分相同      
            newMasterOrder.Action = action;

            // Always a market order with zero prices and IOC, whatever the module's defaults.
            newMasterOrder.Ptype = OrderPType.Market;
            newMasterOrder.OriginalPtype = OrderPType.Market;
            newMasterOrder.Etype = etype;
            newMasterOrder.Tif = TimeInForce.IOC;
            newMasterOrder.OrigOrderPrice = 0;
            newMasterOrder.OrigOrderTriggerPrice = 0;

            newMasterOrder.OrderSymbolInfos = legoSymbols;

            newMasterOrder.SettingType = settingType;

            newMasterOrder.AccountInfos = accountInfos;

            newMasterOrder.Price = 0;
            newMasterOrder.TriggerPrice = 0;

            // 組合商品與一般商品 =======
            newMasterOrder.IsGroupSymbol = isAnyGroupSymbol;
            newMasterOrder.IsAccountGroup = isAccountGroup;
            newMasterOrder.Quantity = tureQty;
            newMasterOrder.OrigOrderQty = quantity;

            newMasterOrder.InfoLog += InfoLog;
            newMasterOrder.WarningLog += WarningLog;
            newMasterOrder.ErrorLog += ErrorLog;
            //=========================
            newMasterOrder.OrderGenerateTime = DateTime.Now;
            //--------------------------------
            // 20211222 記錄CSTC層的策 名 將下單回報給回報層 讓端控那個爆倉策略功能知道哪些單已送出
            //--------------------------------
            newMasterOrder.LinkedStrategyName = strategyName;
            // The flag and the LinkedStrategyName set above let later reply handling tell position
            // corrections from ordinary orders and tie them to the strategy.
            newMasterOrder.IsPositionFixMasterOrder = true;

            InfoLog("策略(補/平)倉程序開始：" + newMasterOrder.ToString());
            // There is no return value. Once the checks pass, the order is handed to the same
            // sending step PlaceOrder uses.
            SendOrderStep_1(newMasterOrder);
        }
    }
}
