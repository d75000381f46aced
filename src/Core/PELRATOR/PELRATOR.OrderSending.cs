/*
 * Takes each order object through a three-step sending pipeline, optionally routing it through a
 * price-washing engine that holds it until the market reaches a watched price, and handles changes
 * to orders that are still washing or already at the broker. Step 1 registers the order and
 * reports it as sending, then either subscribes it with the wash engine or goes straight to Step
 * 2. Step 2 picks the price multiplier from the current order type, and Step 3 builds the broker
 * orders and sends each one. Quote ticks feed the wash engine and a queued job that refreshes
 * per-order wash display state, and the engine's callbacks reject, resume or resend orders under
 * _brokerReplyLocker. _masterOrders holds the live orders, and _currentWsashStatesForApp keeps one
 * display entry per washing order, keyed by the order ID as text.
 */
using KwayExceptionLib;
using KwayMockExchange;
using libEVTEVIOApi;
using libOrderVerifyApi;
using PopupNotification;
using Core.BaseBroker;
using Core.BusinessLogic.Concession;
using Core.GlobalData;
using Core.BelveLia.APPJson;
using Core.MCOrderInterface;
using Core.Setting;
using Core.Setting.OrderGroupList;
using Core.Strategy;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows.Forms;

namespace Core.PELRATOR
{
    public partial class PELRATOR : IDisposable
    {
        #region Public Event
        /// <summary>
        /// Raised by WashApi_OnSubscribeQuote once for each unit of the engine's count, carrying
        /// the exchange and commodity the engine asked quotes for.
        /// </summary>
        public event WashSubscribeQuotation OnWashSubscribeQuotation;
        /// <summary>
        /// Counterpart raised by WashApi_OnUnSubscribeQuote, also once per unit of the engine's
        /// count.
        /// </summary>
        public event WashSubscribeQuotation OnWashUnsubscribeQuotation;
        #endregion

        #region 下單流程
        /// <summary>
		/// 先依據系統設定判斷有無洗價判斷並轉送至洗價機。送單流程 Step 1
		/// </summary>
		/// <param name="masterOrder"></param>
         void SendOrderStep_1(MasterOrder masterOrder)
        {
            // Logged before any collection or state changes, so the wash time window is on record
            // even if a later step throws.
            InfoLog(string.Format(@"下單 Step 1(是否洗價轉送): TradeID={0}, OrderID={1},限制洗價時段={2}~{3}",
                        masterOrder.TradeID, masterOrder.OrderID,
                masterOrder.OrderSetting.WashStartTime,
                masterOrder.OrderSetting.WashEndTime));

            // The order goes into _allMasterOrders and the classified collections as well as the
            // live _masterOrders; the rejection paths shown later remove it only from
            // _masterOrders, so the first two keep it.
            _allMasterOrders[masterOrder.OrderID] = masterOrder;
            InsertDataToClassfiedMasterOrders(masterOrder);

            _masterOrders[masterOrder.OrderID] = masterOrder;
            // State becomes Sending before the reply, so listeners see Sending together with the
            // placeholder order number PRE_ORDER_ORDERNUMBER_FLAG, because no broker number exists
            // yet.
            masterOrder.State = MasterOrderState.Sending;
            OnOrderReply?.Invoke(masterOrder.State, masterOrder.OrderID, PRE_ORDER_ORDERNUMBER_FLAG, masterOrder.Price, masterOrder.TriggerPrice, "下單機-委託成功");
            SendAppOrderMsg(AppOrderStateEnum.Sending, "下單機接受委託", masterOrder);

            // 策略委託於此備註(Step 1) only for Debug
            masterOrder.RecordLog("Step 1");
            // Queued while the order is still Sending and unconverted, before it switches to
            // InWashPrice or has its type rewritten by the allowance branch.
            EnqueueModifyMasterOrderTask(masterOrder);

            if (masterOrder.DoWash)
            {
                // Set before the subscription below, because both wash callbacks and
                // UpdateWashStateData ignore any order whose state is not InWashPrice; an early
                // callback therefore still finds the right state.
                masterOrder.State = MasterOrderState.InWashPrice;
                double price = 0;
                EnLimitStop type = EnLimitStop.LimitBuy;
                // A market order is not matched by any case. It keeps the defaults LimitBuy and
                // price 0.
                switch (masterOrder.OriginalPtype)
                {
                    case OrderPType.Stop:
                        if (masterOrder.Action == BuySell.Buy)
                        {
                            type = EnLimitStop.StopBuy;
                        }
                        else
                        {
                            type = EnLimitStop.StopSell;
                        }
                        // A stop order is watched at its trigger price, not at its order price.
                        price = masterOrder.TriggerPrice;
                        break;
                    case OrderPType.Limit:
                        if (masterOrder.Action == BuySell.Buy)
                        {
                            type = EnLimitStop.LimitBuy;
                        }
                        else
                        {
                            type = EnLimitStop.LimitSell;
                        }
                        // A limit order is watched at its own limit price.
                        price = masterOrder.Price;
                        break;
                    case OrderPType.StopLimit:
                        if (masterOrder.Action == BuySell.Buy)
                        {
                            type = EnLimitStop.StopLimitBuy;
                        }
                        else
                        {
                            type = EnLimitStop.StopLimitSell;
                        }
                        // A stop-limit order is also watched at its trigger price; its limit price
                        // is applied only when WashApi_OnSubscribeWM fires.
                        price = masterOrder.TriggerPrice;
                        break;
                }


                // 策略委託於此備註(洗價作業) only for Debug
                masterOrder.RecordLog("洗價作業");

                var commonSetting = masterOrder.Setting.Common;
                // The setting is a percentage turned into a fraction, so 40 becomes 0.4; with
                // CheckWashPriceRange off the range passed on is 0.
                double washPriceRange = commonSetting.CheckWashPriceRange
                    ? commonSetting.WashPriceRange * 0.01 // 預設值=>40
                    : 0;
                InfoLog(string.Format(@"下單-(洗價作業 {0}, {1}): TradeID={2}, OrderID={3},washPriceRange={4}",
                   masterOrder.Account, masterOrder.MC_SymbolName, masterOrder.TradeID, masterOrder.OrderID, washPriceRange));

                // Display model handed to OnBeginWashOrder; the quantity comes from OrigQty cast
                // to int, not from Quantity.
                var dataViewModel = new WashParamViewModel()
                {
                    OrderID = masterOrder.OrderID,
                    Qty = (int)masterOrder.OrigQty, // 策略委託使用原始委託數量送洗價(#不傳回改數量)。
                    Symbol = masterOrder.MC_SymbolName,
                    Price = price,
                    PType = masterOrder.OriginalPtype,
                    BuySell = masterOrder.Action,
                    WashDirection = GetWashDirectCharFromType(type),
                    //改用委託設定之洗價範圍(No.6)
                    WashRange = washPriceRange,
                    // 策略商品下架時，自選商品的停損停利單不送洗價，所以可以不用檢查：if (masterOrder.IsStrategyOffShelves && masterOrder.Ptype == OrderPType.StopLimit)
                    Hide = masterOrder.IsStrategyOffShelves //策略下架單支援停損單不隱藏
                };
                // Stop orders map to a Stop* kind. Limit orders map to Limit*, and stop-limit
                // orders map to StopLimit*.
                masterOrder.Setting.Base.OnBeginWashOrder(masterOrder.OrderID, dataViewModel);

                // 下架訊息不受外界的參數控制
                _currentWsashStatesForApp[masterOrder.OrderID.ToString()] = new WashState_ForApp()
                {
                    idx = dataViewModel.OrderID.ToString(),
                    o_side = dataViewModel.BuySell == BuySell.Buy ? BS_Type.BS_IS_BUY : BS_Type.BS_IS_SELL,
                    o_type = (int)dataViewModel.PType,
                    w_price = (decimal)dataViewModel.Price,
                    symb = dataViewModel.Symbol,
                    hide = masterOrder.IsStrategyOffShelves // 其它欄位是儲存會隨時間持續更新的目前資訊。hide不會，一定要跟著訂單設定
                };

                // OrderID is the key every wash callback uses to find the order again in
                // _masterOrders; the window times are multiplied by 100 before passing, so 930
                // goes out as 93000.
                _washApi.FunSubscribeWM(masterOrder.OrderID,
                                 masterOrder.Exchange,
                                 masterOrder.MC_SymbolName,
                                 type, price,
                                 washPriceRange,
                                 0,
                                 masterOrder.OrderSetting.WashStartTime * 100,
                                 masterOrder.OrderSetting.WashEndTime * 100);


                // Second reply for the same order, now carrying the InWashPrice state set above.
                OnOrderReply?.Invoke(masterOrder.State, masterOrder.OrderID, PRE_ORDER_ORDERNUMBER_FLAG, masterOrder.Price, masterOrder.TriggerPrice, "下單機-洗價中");
            }
            else
            {
                // Allowance only rewrites market orders here, turning them into limit ROD orders
                // with trigger 0 and the price left unchanged; other types pass to Step 2 as they
                // are.
                if (masterOrder.DoAllowance)
                {
                    if (masterOrder.OriginalPtype == OrderPType.Market)
                    {
                        InfoLog(string.Format(@"下單-更新(委託-讓價=>限價單): TradeID={0}, OrderID={1}, 商品名稱={2}, 買賣別={3}, 委託單類別={4}=>{5}, 時間條件={6}=>{7}, 讓價點數={8}, 委託價={9}=>{10}, 觸發價={11}=>0",
                           masterOrder.TradeID, masterOrder.OrderID, masterOrder.MC_SymbolName, masterOrder.Action,
                           masterOrder.OriginalPtype, OrderPType.Limit,
                           masterOrder.Tif, TimeInForce.Rod,
                           masterOrder.OrderSetting.AllowancePoint,
                           masterOrder.Price, masterOrder.Price, masterOrder.TriggerPrice));
                        // Only Ptype changes and OriginalPtype is kept, so Step 2 sees Limit and
                        // applies OrderSetting.MultiplePrice instead of 1.
                        masterOrder.Ptype = OrderPType.Limit;
                        masterOrder.Tif = TimeInForce.Rod;
                        masterOrder.TriggerPrice = 0;
                    }
                }

                /* 如果是直接送單(不經過洗價機)則進入 Step 2 */
                SendOrderStep_2(masterOrder);
            }
        }
		/// <summary>
		/// SendOrderStep_1 有兩個地方會呼叫到此處理程序 1.直接送單 2.觸價單轉碼成功: 處理價格跳秒，轉出單別。有些價格設定會依據轉出單別決定是否須要調整。送單流程 Step 2
		/// </summary>
		/// <param name="masterOrder"></param>
        void SendOrderStep_2(MasterOrder masterOrder)
        {
            // Reached from Step 1 for direct orders and from WashApi_OnSubscribeWM after a wash
            // trigger, in both cases with Ptype already in its final form.
            InfoLog(string.Format(@"下單 Step 2 (依轉出單別處理價格倍數): TradeID={0}, OrderID={1}", masterOrder.TradeID, masterOrder.OrderID));
            // 策略委託於此備註(Step 2) only for Debug
            masterOrder.RecordLog("Step 2");

            // The multiplier follows the current Ptype, which may already have been converted.
            // Limit and StopLimit take OrderSetting.MultiplePrice; Market and Stop get 1.
            if (masterOrder.Ptype == OrderPType.Limit || masterOrder.Ptype == OrderPType.StopLimit)
            {
                masterOrder.MultiplePrice = masterOrder.OrderSetting.MultiplePrice;
            }
            else
            {
                masterOrder.MultiplePrice = 1;
            }
            // Step 3 always follows directly; Step 2 has no failure path of its own.
            SendOrderStep_3(masterOrder);
        }
		/// <summary>
		/// SendOrderStep_2 下單最後一個程序，利用 Api 轉送券商。送單流程 Step 3
		/// </summary>
		/// <param name="masterOrder"></param>
        void SendOrderStep_3(MasterOrder masterOrder)
        {
            // Last step: broker orders are built from the order and sent one by one.
            InfoLog(string.Format(@"下單 Step 3 (建立券商委託單): TradeID={0}, OrderID={1}", masterOrder.TradeID, masterOrder.OrderID));
            // 策略委託於此備註(Step 3) only for Debug
            masterOrder.RecordLog("Step 3");

            string errorMsg;
            // GenerateOrders fills masterOrder.Orders and returns false with a reason when it
            // cannot.
            if (!masterOrder.GenerateOrders(out errorMsg))
            {
                var msg = "建立券商委託單失敗:" + errorMsg;
                WarningLog(msg);
                // The rejection reply uses an empty order number and is raised before the state
                // changes; removing the order from _masterOrders makes later wash callbacks and
                // ModifyOrder no longer find it.
                OnOrderReply?.Invoke(MasterOrderState.MasterRejected, masterOrder.OrderID, "", masterOrder.Price, masterOrder.TriggerPrice, msg);
                SendAppOrderMsg(AppOrderStateEnum.Rejected, msg, masterOrder);                

                masterOrder.State = MasterOrderState.MasterRejected;
                _masterOrders.Remove(masterOrder.OrderID);
                return;
            }
            // CsSending is one of the states ModifyOrder accepts; there it defers a change instead
            // of cancelling.
            masterOrder.State = MasterOrderState.CsSending;
            // Quantity is rebuilt as the sum of the generated broker orders, so orders of 3 and 2
            // give 5, whatever value it held before.
            masterOrder.Quantity = 0;
            foreach (var order in masterOrder.Orders)
            {
                masterOrder.Quantity += order.O_Quantity;

                Func<Order, string> sendFunc;
                // DoWash is still true for orders resumed by the wash engine, so they leave
                // through SendOrderfromWashingprice, while direct orders use SendOrder.
                if (masterOrder.DoWash)
                {
                    sendFunc = order.Broker.SendOrderfromWashingprice;
                }
                else
                {
                    sendFunc = order.Broker.SendOrder;
                }

                var message = string.Format("送單({0})-TreadeID={1}, OrderID={2}, RegID={3}, Account=[{4}], Symbol={5}, Price={6}, TriggerPrice={7}, Qty={8}, PType={9}, Etype={10}, TIF={11}",
                        order.Broker.BrokerDesc,
                        order.TradeID, order.OrderID, order.RegID, order.AccRec,
                        order.Symbol.O_Code, order.O_Price, order.O_TriggerPrice, order.O_Quantity,
                        masterOrder.Ptype, masterOrder.Etype, masterOrder.Tif);

                // Each broker order is logged with the master's Ptype, Etype and Tif, which are
                // the converted values when a wash trigger rewrote them.
                InfoLog(message);
                // Orders are sent in the order of masterOrder.Orders, each right after its log
                // line.
                sendFunc(order);
            }

            // Stamped once after every broker order has been handed to its broker.
            masterOrder.FirstSendTime = DateTime.Now;
            // The flag is reset on every pass through Step 3, including resends after a change.
            masterOrder.AutoMarketChanged = false;

        }


        #endregion

        #region 外部介面


        /// <summary>
        /// Each quote tick passes through here. A zero or NaN price returns false with nothing
        /// forwarded; otherwise the tick is queued for the display refresh, given to the mock
        /// exchange, and the wash engine's result is returned.
        /// </summary>
        public bool QuoteApi_OnReceive(string exch, string symbol, int tickDate, int tickTime, double tickPrice)
        {
            if (exch == "TWSE")
            {
                // The renamed exchange is what the log, the mock quote and the wash engine
                // receive; the display queue uses only the symbol.
                exch = "TAISE";
            }

            // Only exactly zero and NaN are refused; negative prices pass.
            if (tickPrice == 0 || double.IsNaN(tickPrice))
            {
                WarningLog(string.Format("洗價行情不應為 0: 交易所={0}, 商品={1}, Date={2}, Time={3}, Price={4}", exch, symbol, tickDate, tickTime, tickPrice));
                return false;
            }

            // Only symbol and price are queued, the pair that UpdateWashStateData takes, so
            // display work stays off this quote path.
            _updateWashPoolDataJob.Enqueue(new Tuple<string, double>(symbol, tickPrice));

            // 更新模擬委託
            MockQuote.GetInstance().InsertQuote(symbol, exch, (decimal)tickPrice);
            // 更新洗價資訊
            return _washApi.FunTickInsert(exch, symbol, tickDate, tickTime, tickPrice);
        }

		/// <summary>
		/// 更新所有洗價單的 tradeform 狀態
		/// </summary>
		/// <param name="data"></param>
        void UpdateWashStateData(Tuple<string, double> data)
        {
            // Data comes from the tick queue as a symbol and a last price.
            string symbol = data.Item1;
            double price = data.Item2;

            try
            {
                // Locks are taken as _washFormLocker first, then _masterOrders.Lock.
                lock (_washFormLocker)
                {
                    lock (_masterOrders.Lock)
                    {
                        foreach (var orderPair in _masterOrders)
                        {
                            var m = orderPair.Value;
                            // Only orders on this symbol that are still washing get the price;
                            // orders in any other state are skipped.
                            if (m.MC_SymbolName == symbol && m.State == MasterOrderState.InWashPrice)
                            {
                                // The display callback is null-checked, so an order without a
                                // handler still gets its state entry refreshed.
                                m.Setting.Base.OnWashPriceRecieve?.Invoke(m.OrderID, price);

                                // Entries are only replaced, never added, so an order whose entry
                                // was removed on trigger, failure or change does not come back on
                                // the next tick.
                                if (_currentWsashStatesForApp.ContainsKey(m.OrderID.ToString()))
                                {
                                    var beforeWash = _currentWsashStatesForApp[m.OrderID.ToString()];
                                    // A new object replaces the old one; the fixed fields are
                                    // copied, and only the market price and hide are taken anew.
                                    _currentWsashStatesForApp[m.OrderID.ToString()] = new WashState_ForApp()
                                    {
                                        idx = beforeWash.idx,
                                        market = (decimal)price,
                                        o_side = beforeWash.o_side,
                                        o_type = beforeWash.o_type,
                                        symb = beforeWash.symb,
                                        w_price = beforeWash.w_price,
                                        hide = m.IsStrategyOffShelves // 讓下架單不必支援在觸價時是否顯示讓價
                                    };
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception is logged as a warning and swallowed, so one failed refresh does
                // not stop later ticks from being processed.
                string msg = "洗價資訊更新失敗 原因:" + ex.Message + "|" + ex.GetSimplifiedStackTrace();
                WarningLog(msg);
            }

        }

		/// <summary>
		/// 由洗價機接收系統訊息並紀錄於系統記錄檔
		/// </summary>
		/// <param name="cMsg"> 系統訊息</param>
        void WashApi_OnTraceLog(string cMsg)
        {
            // Engine trace text goes to the wash log unchanged.
            WashInfoLog(cMsg);
        }




		/// <summary>
		/// 與觸發價是否達成有關的資訊
		/// 當傳入不顧中評價逆自訂範圍時，會送出此回報，且只回報一次，直到 = 1 時會再回報一次。 相同時間若有洗價單與此市價才會進行處理。
		/// </summary>
		/// <param name="iOrderId"></param>
		/// <param name="symbol"></param>
		/// <param name="iADM"></param>
		/// <param name="iState">- 0: 不在範圍內 - 1: 在範圍內</param>
        void WashApi_OnSubscribeWMState(int iOrderId, string symbol, int iADM, int iState)
        {
            // Shares _brokerReplyLocker with WashApi_OnSubscribeWM, so state checks and changes
            // for one order do not interleave; unknown or non-washing orders are ignored.
            lock (_brokerReplyLocker)
            {
                MasterOrder masterOrder;
                if (!_masterOrders.TryGetValue(iOrderId, out masterOrder))
                {
                    return;
                }
                if (masterOrder.State != MasterOrderState.InWashPrice)
                {
                    return;
                }
                // Four cases by pending change and state. No change and state not 1 rejects the
                // order. A change and state not 1 drops the change. A change and state 1 resends.
                // No change and state 1 does nothing.
                if (!masterOrder.ModifyingData.HasValue && iState != 1)
                {
                    InfoLog(string.Format("洗價失敗: TradeID={0}, OrderID={1}, Symbol={2}, State={3}",
                       masterOrder.TradeID, iOrderId, symbol, iState));

                    // A rejected order leaves _masterOrders, has its display entry removed and
                    // gets OnCancelWashOrder, but stays in _allMasterOrders.
                    masterOrder.State = MasterOrderState.MasterRejected;
                    _masterOrders.Remove(iOrderId);

                    masterOrder.Setting.Base.OnCancelWashOrder(iOrderId);
                    if (_currentWsashStatesForApp.ContainsKey(iOrderId.ToString())) { _currentWsashStatesForApp.Remove(iOrderId.ToString()); }
                    OnOrderReply?.Invoke(masterOrder.State, masterOrder.OrderID, "", masterOrder.Price, masterOrder.TriggerPrice, string.Format("wash price fail, tradeID[{0}], symbol[{1}], state[{2}]", iOrderId, symbol, iState));
                }
                else if (masterOrder.ModifyingData.HasValue && iState != 1)
                {
                    InfoLog(string.Format("洗價改單發生問題:資料退回 TradeID={0}, OrderID={1}, Symbol={2}, State={3}",
                       masterOrder.TradeID, iOrderId, symbol, iState));

                    // Clearing ModifyingData lets a new ModifyOrder be accepted. The order itself
                    // stays InWashPrice in _masterOrders. The failure event runs on the UI thread
                    // and carries the unchanged price, trigger and quantity.
                    masterOrder.ModifyingData = null;
                    _ui_Control.BeginInvoke(new Action(() =>
                        {
                            OnModifyOrderFailed?.Invoke(masterOrder.OrderID, masterOrder.Price, masterOrder.TriggerPrice, masterOrder.Quantity);
                        }));
                }
                else if (masterOrder.ModifyingData.HasValue && iState == 1)
                {
                    InfoLog(string.Format("洗價改單-刪單成功，送新單 TradeID={0}, OrderID={1}, Symbol={2}, State={3}",
                        masterOrder.TradeID, iOrderId, symbol, iState));

                    // Reached only when ModifyingData has a value, which ModifyResend needs
                    // because it reads .Value.
                    ModifyResend(masterOrder);
                }
            }
        }

		/// <summary>
		/// 洗價價格到達後執行相關作業。
		/// 訂單轉委託後或璽苰修改則送出此回報，直到調整次設定值後訂單終止才會結束。
		/// </summary>
		/// <param name="iOrderId"></param>
		/// <param name="symbol"></param>
		/// <param name="washPrice"></param>
		/// <param name="limitStop"></param>
		/// <returns></returns>
        void WashApi_OnSubscribeWM(int iOrderId, string symbol, double washPrice, EnLimitStop limitStop)
        {
            // Runs when the engine reports the watched price was reached, with the kind it
            // triggered on.
            lock (_brokerReplyLocker)
            {
                if (!_masterOrders.TryGetValue(iOrderId, out MasterOrder masterOrder))
                {
                    return;
                }
                if (masterOrder.State != MasterOrderState.InWashPrice)
                {
                    return;
                }

                InfoLog(string.Format("洗價結束，繼續送單: TradeID={0}, OrderID={1}, 商品名稱={2}, 價格={3}", masterOrder.TradeID, masterOrder.OrderID, symbol, washPrice));
                // The display entry and wash form are cleared first, before any branch below
                // returns.
                masterOrder.Setting.Base.OnCancelWashOrder(iOrderId);
                if (_currentWsashStatesForApp.ContainsKey(iOrderId.ToString())) { _currentWsashStatesForApp.Remove(iOrderId.ToString()); }


                // First trigger of a stop-limit order whose strategy is off the shelves: the order
                // is subscribed again as a plain limit at masterOrder.Price. The flag makes this
                // happen once; the next trigger falls through to the simulated fill below.
                if (masterOrder.IsStrategyOffShelves && masterOrder.Ptype == OrderPType.StopLimit && !masterOrder.IsStrategyOffAndStopLimitWashed)
                {
                    // 當策略下架時，將原本送至洗價機的停損停利單，當停損停利單觸發時，再轉為限價單送入市場
                    // 若同時也要讓價則會再次送至洗價機，且僅轉換一次
                    masterOrder.IsStrategyOffAndStopLimitWashed = true;

                    InfoLog("策略下架停止限價單，再次以限價單送入洗價機");
                    // The kind is chosen from the side only, as in Step 1's limit case.
                    double price;
                    EnLimitStop type;
                    if (masterOrder.Action == BuySell.Buy)
                    {
                        type = EnLimitStop.LimitBuy;
                    }
                    else
                    {
                        type = EnLimitStop.LimitSell;
                    }
                    price = masterOrder.Price;
                    masterOrder.RecordLog("洗價作業");

                    var commonSetting = masterOrder.Setting.Common;
                    double washPriceRange = commonSetting.CheckWashPriceRange
                    ? commonSetting.WashPriceRange * 0.01 // 預設值=>40
                    : 0;
                    InfoLog(string.Format(@"下單-(洗價作業 {0}, {1}): TradeID={2}, OrderID={3},washPriceRange={4}",
                       masterOrder.Account, masterOrder.MC_SymbolName, masterOrder.TradeID, masterOrder.OrderID, washPriceRange));

                    var dataViewModel = new WashParamViewModel()
                    {
                        OrderID = masterOrder.OrderID,
                        Qty = masterOrder.Quantity,
                        Symbol = masterOrder.MC_SymbolName,
                        Price = price,
                        PType = masterOrder.OriginalPtype,
                        BuySell = masterOrder.Action,
                        WashDirection = GetWashDirectCharFromType(type),
                        WashRange = washPriceRange,
                        Hide = masterOrder.IsStrategyOffShelves
                    };
                    masterOrder.Setting.Base.OnBeginWashOrder(masterOrder.OrderID, dataViewModel);
                    _currentWsashStatesForApp[masterOrder.OrderID.ToString()] = new WashState_ForApp()
                    {
                        idx = dataViewModel.OrderID.ToString(),
                        o_side = dataViewModel.BuySell == BuySell.Buy ? BS_Type.BS_IS_BUY : BS_Type.BS_IS_SELL,
                        o_type = (int)dataViewModel.PType,
                        w_price = (decimal)dataViewModel.Price,
                        symb = dataViewModel.Symbol,
                        hide = masterOrder.IsStrategyOffShelves // 其它欄位是儲存會隨時間持續更新的目前資訊。hide不會，一定要跟著訂單設定
                    };

                    // State is not touched, so it stays InWashPrice and the next callback for this
                    // order is still handled.
                    _washApi.FunSubscribeWM(masterOrder.OrderID,
                                     masterOrder.Exchange,
                                     masterOrder.MC_SymbolName,
                                     type, price,
                                     washPriceRange,
                                     0,
                                     masterOrder.OrderSetting.WashStartTime * 100,
                                     masterOrder.OrderSetting.WashEndTime * 100);


                    // Returns with the order still live and washing; nothing goes to a broker on
                    // this trigger.
                    OnOrderReply?.Invoke(masterOrder.State, masterOrder.OrderID, PRE_ORDER_ORDERNUMBER_FLAG, masterOrder.Price, masterOrder.TriggerPrice, "下單機-洗價中");

                    return;
                }


                // Off-shelf orders are never sent to a broker. A fill is built locally, reported,
                // and the order is dropped from _masterOrders.
                if (masterOrder.IsStrategyOffShelves)
                {
                    InfoLog("策略商品:[" + masterOrder.LinkedStrategySymbol + "]下架時成交");

                    OnOrderReply?.Invoke(MasterOrderState.New_Sent, masterOrder.OrderID, PRE_ORDER_ORDERNUMBER_FLAG, masterOrder.Price, masterOrder.TriggerPrice, "自動下架成交處理");

                    // 依據下單機特性而已
                    double replyPrice;
                    // Stop-limit kinds report the configured limit price; every other kind reports
                    // the price the engine triggered at.
                    if (limitStop == EnLimitStop.StopLimitBuy || limitStop == EnLimitStop.StopLimitSell)
                        replyPrice = masterOrder.Price; // 使用設定中的限價而非行情價
                    else
                        replyPrice = washPrice;

                    // The whole original order quantity is filled at once, with no partial fill.
                    int dealQty = masterOrder.OrigOrderQty;
                    // 成交模擬策略下單 多單(不判斷委託書狀態)
                    var dealReply = DealReplyData.BuildDealbySingle(DateTime.Now.ToString("HHmmssfff"), replyPrice, dealQty);

                    // 預防 OnDealReply -> DoPersistMasterOrderRecord 把券商成交數量加進去，所以必須修改
                    masterOrder.State = MasterOrderState.MasterFilled;
                    // With DealedQty equal to the full quantity, the deal listener sees a complete
                    // fill.
                    masterOrder.DealedQty = dealQty;


                    OnDealReply?.Invoke(masterOrder, "下架模擬狀態成交", dealReply, "下架模擬狀態成交");

                    // Removal comes after OnDealReply, so the listener still finds the order among
                    // the live orders.
                    if (_masterOrders.ContainsKey(masterOrder.OrderID))
                    {
                        _masterOrders.Remove(masterOrder.OrderID);
                    }
                    return;
                }


                // 商品委託設定 - 執行觸發動作
                switch (limitStop)
                {
                    // For limit kinds, LimitOrder decides the result. Market gives a market IOC
                    // order with prices 0, and Allowance gives a limit order at the trigger price.
                    // Any other setting returns with the state still InWashPrice, though the wash
                    // form was already cancelled above.
                    case EnLimitStop.LimitBuy:
                    case EnLimitStop.LimitSell:
                        // 限價單的執行動作設定為改市價單送市場
                        if (masterOrder.OrderSetting.LimitOrder == LimitOrderType.Market)
                        {
                            InfoLog(string.Format("限價單洗價-更新(洗價-市價=>市價單): TradeID={0}, OrderID={1}, 商品名稱={2}, 委託單類別={3}=>{4}, TIF={5}=>IOC, 委託價={6}=>0, 觸發價={7}=>0, 原始委託價={8}=>{9}",
                                masterOrder.TradeID, masterOrder.OrderID, symbol, masterOrder.Ptype, OrderPType.Market, masterOrder.Tif, masterOrder.Price, masterOrder.TriggerPrice, masterOrder.OrigOrderPrice, washPrice));
                            masterOrder.Ptype = OrderPType.Market;
                            masterOrder.Tif = TimeInForce.IOC;
                            masterOrder.Price = 0;
                            masterOrder.TriggerPrice = 0;
                        }
                        // 限價單的執行動作設定為改讓價送市場
                        else if (masterOrder.OrderSetting.LimitOrder == LimitOrderType.Allowance)
                        {
                            // Allowance on a limit trigger reprices to the wash price, so a buy
                            // limit at 100 triggered at 99.5 goes out as a limit at 99.5.
                            InfoLog(string.Format("限價單洗價-更新(洗價-讓價=>限價單): TradeID={0}, OrderID={1}, 商品名稱={2}, 委託單類別={3}=>{4}, 委託價={5}=>{6}, 觸發價={7}=>0, 原始委託價={8}=>{9}",
                                masterOrder.TradeID, masterOrder.OrderID, symbol, masterOrder.Ptype,
                                OrderPType.Limit, masterOrder.Price, washPrice, masterOrder.TriggerPrice, masterOrder.OrigOrderPrice, washPrice));
                            masterOrder.Ptype = OrderPType.Limit;
                            masterOrder.Price = washPrice;
                            masterOrder.TriggerPrice = 0;
                        }
                        // 洗價回來後，要不進行任何動作(只會成交掛單者)
                        else
                            return;
                        break;
                    // Stop kinds follow the same three outcomes, chosen by StopOrder instead of
                    // LimitOrder.
                    case EnLimitStop.StopBuy:
                    case EnLimitStop.StopSell:

                        if (masterOrder.OrderSetting.StopOrder == StopOrderType.Market)
                        {
                            InfoLog(string.Format("停止單洗價-更新(洗價-市價=>市價單): TradeID={0}, OrderID={1}, 商品名稱={2}, 委託單類別={3}=>{4}, TIF={5}=>{6}, 委託價={7}=>0, 觸發價={8}=>0, 原始委託價={9}=>{10}",
                                masterOrder.TradeID, masterOrder.OrderID, symbol,
                                masterOrder.Ptype, OrderPType.Market,
                                masterOrder.Tif, TimeInForce.IOC,
                                masterOrder.Price, masterOrder.TriggerPrice, masterOrder.OrigOrderPrice, washPrice));
                            masterOrder.Ptype = OrderPType.Market;
                            masterOrder.Tif = TimeInForce.IOC;
                            masterOrder.Price = 0;
                            masterOrder.TriggerPrice = 0;
                        }
                        else if (masterOrder.OrderSetting.StopOrder == StopOrderType.Allowance)
                        {
                            InfoLog(string.Format("停止單洗價-更新(洗價-讓價=>限價單): TradeID={0}, OrderID={1}, 商品名稱={2}, 委託單類別={3}=>{4}, 委託價={5}=>{6}, 觸發價={7}=>0, 原始委託價={8}=>{9}",
                                masterOrder.TradeID, masterOrder.OrderID, symbol,
                                masterOrder.Ptype, OrderPType.Limit,
                                masterOrder.Price, washPrice,
                                masterOrder.TriggerPrice, masterOrder.OrigOrderPrice, washPrice));
                            masterOrder.Ptype = OrderPType.Limit;
                            masterOrder.Price = washPrice;
                            masterOrder.TriggerPrice = 0;
                        }
                        else
                            return;
                        break;
                    case EnLimitStop.StopLimitBuy:
                    case EnLimitStop.StopLimitSell:
                        // Stop-limit orders consult no setting. They become limits at their own
                        // Price, so the before and after prices in the log are equal.
                        double stopLimitPrice = masterOrder.Price;
                        InfoLog(string.Format("停止限價單洗價-更新(洗價-讓價=>限價單): TradeID={0}, OrderID={1}, 商品名稱={2}, 委託單類別={3}=>{4}, 委託價={5}=>{6}, 觸發價={7}=>0, 原始委託價={8}=>{9}",
                            masterOrder.TradeID, masterOrder.OrderID, symbol, masterOrder.Ptype,
                            OrderPType.Limit, masterOrder.Price, stopLimitPrice,
                            masterOrder.TriggerPrice, masterOrder.OrigOrderPrice, stopLimitPrice));
                        masterOrder.Ptype = OrderPType.Limit;
                        masterOrder.Price = stopLimitPrice;
                        masterOrder.TriggerPrice = 0;
                        break;
                }

                // 到這裡已經是 OrderPType.Market 或 OrderPType.Limit
                masterOrder.State = MasterOrderState.Sending;

                // Resumes at Step 2 rather than Step 1, so the order is not registered again. The
                // multiplier follows the new Ptype, 1 for Market and OrderSetting.MultiplePrice
                // for Limit, and Step 3 sends through SendOrderfromWashingprice.
                SendOrderStep_2(masterOrder);
            }
        }

        /// <summary>
        /// Engine errors go both to the wash log and to the general error log.
        /// </summary>
        void WashApi_OnErrorLog(string cMsg)
        {
            WashErrorLog(cMsg);
            ErrorLog("WashApi OnErrorLog: " + cMsg);
        }



        /// <summary>
        /// The event fires count times; a count of 0 or less fires nothing.
        /// </summary>
        void WashApi_OnSubscribeQuote(string cExch, string cComm, int count)
        {
            for (int i = 0; i < count; i++)
            {
                OnWashSubscribeQuotation?.Invoke(cExch, cComm);
            }
        }

        /// <summary>
        /// Same repetition rule for unsubscribe requests.
        /// </summary>
        void WashApi_OnUnSubscribeQuote(string cExch, string cComm, int count)
        {
            for (int i = 0; i < count; i++)
            {
                OnWashUnsubscribeQuotation?.Invoke(cExch, cComm);
            }
        }

        /// <summary>
        /// Buy limits and sell stops map to Up, sell limits and buy stops map to Down; any other
        /// value gives None.
        /// </summary>
        EWashDirection GetWashDirectCharFromType(EnLimitStop type)
        {
            switch (type)
            {

                case EnLimitStop.LimitBuy:
                case EnLimitStop.StopSell:
                case EnLimitStop.StopLimitSell:
                    return EWashDirection.Up;

                case EnLimitStop.LimitSell:
                case EnLimitStop.StopBuy:
                case EnLimitStop.StopLimitBuy:
                    return EWashDirection.Down;
                default:
                    return EWashDirection.None;
            }
        }
        #endregion


        #region 改單流程


        /// <summary>
        /// 改單提示，拒絕不是發生問題 
        /// </summary>
        /// <param name="Msg"></param>
        /// <returns></returns>
        public int GetAndShowModifyRejectMessange(string Msg, int waitTime)
        {
            // Logs the text and shows a warning popup for waitTime, then returns -4. ModifyOrder
            // passes that code straight back as its failure result.
            InfoLog(Msg);
            PopupNotification.NotificationManager.Warning(Msg, waitTime);
            return -4;
        }

        /// <summary>
        /// 由於 MasterOrder 可能已經收到委託單成交部分，所以在實際刪單要等委託單全數成交。
        /// PELRATOR 會模擬百位委託單刪除完成之後的狀態才回報單一委託單的刪單完成。
        /// </summary>
        /// <param name="orderId"></param>
        /// <param name="price"></param>
        /// <param name="triggerPrice"></param>
        /// <param name="quantity"></param>
        /// <returns></returns>
        public int ModifyOrder(int orderId, double price, double triggerPrice, int quantity)
        {
            // Returns orderId when the change is accepted or deferred, -1 when a change is already
            // pending on a washing order, and -4 for every shown refusal.
            InfoLog(string.Format("改單: OrderID={0}, 委託價={1}, 觸發價={2}, 數量={3}", orderId, price, triggerPrice, quantity));

            MasterOrder master;
            // An unknown order ID ends in the refusal popup at the end of the method.
            if (_masterOrders.TryGetValue(orderId, out master))
            {
                // Washing path: the wash subscription is cancelled, and the change is applied by
                // WashApi_OnSubscribeWMState once the engine confirms.
                if (master.State == MasterOrderState.InWashPrice)
                {
                    // Only one pending change per washing order; the second call returns -1 with
                    // no popup.
                    if (master.ModifyingData.HasValue)
                    {
                        WarningLog("改單刪單(PELRATOR 洗價):已經有改單任務執行中");
                        return -1;
                    }
                    InfoLog(string.Format("改單刪單(PELRATOR 洗價): TradeID={0}, OrderID={1}, 原始委託價={2}, 原始觸發價={3}, 原始數量={4}",
                        master.TradeID, orderId, master.Price, master.TriggerPrice, master.Quantity));
                    master.RecordLog($"Modify price {price} stoplimit price {triggerPrice} quantity {quantity}");

                    // #.No.8(V) 組合單暫不開放改價、改量功能
                    if (master.IsGroupSymbol)
                    {
                        // These refusals come after the log entries but before anything is
                        // changed, so a refused order keeps washing.
                        return GetAndShowModifyRejectMessange("改單失敗:組合商品單不支援改量改價", 2000);
                    }
                    // #.No.8(V) 帳號群組單暫不開放改價、改量功能
                    if (master.IsAccountGroup)
                    {
                        return GetAndShowModifyRejectMessange("改單失敗:帳號群組單不支援改量改價", 2000);
                    }


                    // 當訂單在迴避時，送洗價單時會進行數量調整(x15)，估改單時不處理迴避(THI-0180)
                    master.Setting.Base.OnCancelWashOrder(orderId);
                    // The display entry is dropped now; if the engine rejects the change, the
                    // order keeps washing without one until Step 1 runs again.
                    if (_currentWsashStatesForApp.ContainsKey(orderId.ToString())) { _currentWsashStatesForApp.Remove(orderId.ToString()); }


                    // ModifyingData must be set before CancelWashMechineOrder, because
                    // WashApi_OnSubscribeWMState chooses its change branches from this value.
                    master.ModifyingData = new ModifyParam()
                    {
                        Price = price,
                        TriggerPrice = triggerPrice,
                        Quantity = quantity
                    };
                    // The new values are applied only when the engine reports back, through
                    // ModifyResend or the failure event.
                    CancelWashMechineOrder(master);



                    // 洗價單時由於無法指定改單數量，所以只要回傳訂單編號即可
                    return orderId;
                }
                else if (master.State == MasterOrderState.PartFilled || master.State == MasterOrderState.New_Sent
                            || master.State == MasterOrderState.CsSending)
                {
                    // Broker path: only PartFilled, New_Sent and CsSending reach here; every other
                    // state is refused below.
                    InfoLog(string.Format("改單刪單(PELRATOR 委託): TradeID={0}, OrderID={1}, 原始委託價={2}, 原始觸發價={3}, 原始數量={4}",
                        master.TradeID, orderId, master.Price, master.TriggerPrice, master.Quantity));
                    master.RecordLog($"Modify price {price} stoplimit price {triggerPrice} quantity {quantity}");

                    // #.No.8(V) 組合單暫不開放改價、改量功能
                    if (master.IsGroupSymbol)
                    {
                        return GetAndShowModifyRejectMessange("改單失敗:組合商品單不支援改量改價", 2000);
                    }
                    // #.No.8(V) 帳號群組單暫不開放改價、改量功能
                    if (master.IsAccountGroup)
                    {
                        return GetAndShowModifyRejectMessange("改單失敗:帳號群組單不支援改量改價", 2000);
                    }
                    // #.1-9 眼不見為淨，先修改讓它碰觸不到，再說之後修改沒什麼困難，但不斷出現的 bug 要休息一下
                    if (master.IsSplitedOrder)
                    {
                        // Split orders and orders already triggered from washing are refused
                        // before ModifyingData is touched.
                        return GetAndShowModifyRejectMessange("改單失敗:拆單過的委託不支援改量改價", 2000);
                    }
                    // #.1-9 眼不見為淨，先修改讓它碰觸不到，再說之後修改沒什麼困難，但不斷出現的 bug 要休息一下
                    if (master.DoWash)
                    {
                        return GetAndShowModifyRejectMessange("改單失敗:已經觸價的洗價單不支援改單", 2000);
                    }
                    // 需要計算回報回來的值
                    master.ModifyingData = new ModifyParam()
                    {
                        Price = price,
                        TriggerPrice = triggerPrice,
                        Quantity = quantity
                    };

                    // 暫時不做並洗現象
                    if (master.State == MasterOrderState.CsSending || master.State == MasterOrderState.PartFilled)
                    {
                        // For CsSending or PartFilled no cancel is sent. The change stays in
                        // ModifyingData with IsPreModifyOrder set, and orderId is returned.
                        InfoLog(string.Format("改單保留(PELRATOR 委託):OrderID={0} State={1}", orderId, master.State));
                        master.IsPreModifyOrder = true;
                        return orderId;
                    }

                    // 出現任何已收到委託單號的 case 時都要走這裡
                    master.State = MasterOrderState.改單中;
                    // Only New_Sent orders get here. The state changes before the cancel request;
                    // if the request fails, the state is set back to New_Sent and the pending
                    // change is dropped.
                    if (CancelOrders(orderId, true))
                    {
                        return orderId;
                    }
                    else
                    {
                        master.State = MasterOrderState.New_Sent;
                        master.ModifyingData = null;
                        return GetAndShowModifyRejectMessange("改單失敗:刪單請求傳送至券商失敗", 2000);
                    }
                }
                else
                {
                    // States such as MasterRejected or MasterFilled end here with the state name
                    // in the popup.
                    return GetAndShowModifyRejectMessange("改單失敗:此狀態不可更改委託(" + master.State.ToString() + ")", 2000);
                }
            }
            else
            {
                return GetAndShowModifyRejectMessange(string.Format("改單失敗:找不到委託單 OrderID = {0}", orderId), 2000);
            }
        }



        /// <summary>
        /// 刪單完成之後會呼叫，對 PELRATOR 來說是已經準備要送單出去
        /// </summary>
        /// <param name="masterOrder"></param>

        void ModifyResend(MasterOrder masterOrder)
        {
            // Called once the wash engine confirms the old subscription is gone. Broker orders and
            // fill counters are cleared, so the resend starts with no fills.
            masterOrder.Orders.Clear();
            masterOrder.DealedQty = 0;
            masterOrder.CanceledQty = 0;

            // Price, trigger and both quantities come from the pending change; OrigOrderPrice
            // follows the new price.
            masterOrder.Price = masterOrder.ModifyingData.Value.Price;
            masterOrder.TriggerPrice = masterOrder.ModifyingData.Value.TriggerPrice;
            masterOrder.OrigOrderQty = masterOrder.ModifyingData.Value.Quantity;
            masterOrder.Quantity = masterOrder.ModifyingData.Value.Quantity;
            masterOrder.OrigOrderPrice = masterOrder.ModifyingData.Value.Price;

            // For stock, only Quantity is multiplied, so a change to 2 gives Quantity 2000 while
            // OrigOrderQty stays 2.
            if (masterOrder.OrderSetting.Market == MarketType.Stock)
            {
                int newQty = masterOrder.OrigOrderQty * 1000;
                InfoLog(string.Format("改單-證券更新數量(*1000) {0} => {1}", masterOrder.OrigOrderQty, newQty));

                masterOrder.Quantity = newQty;
            }

            // Cleared before the resend, so a new ModifyOrder can be accepted once Step 1 has run
            // again.
            masterOrder.ModifyingData = null;

            // Step 1 is posted to the UI thread, so it runs after the caller has released
            // _brokerReplyLocker. DoWash is unchanged, so a washed order is subscribed again at
            // its new price.
            _ui_Control.BeginInvoke(new Action<MasterOrder>((o) =>
            {
                InfoLog(string.Format("改單送單(PELRATOR 委託): TradeID={0}, OrderID={1}, 下單帳號={2}, 交易所={3}, 商品={4}, 委託模組={5}, 委託類別={6}, 有效時間={7}, 買賣別={8}, 進出場別={9}, 委託價={10}, 觸發價={11}, 數量={12}",
                                o.TradeID, o.OrderID, o.Account, o.Exchange, o.MC_SymbolName, o.OrderGroupName, o.Ptype, o.Tif, o.Action, o.Etype, o.Price, o.TriggerPrice, o.Quantity));
                SendOrderStep_1(o);
            }), masterOrder);
        }

        #endregion


    }
}
