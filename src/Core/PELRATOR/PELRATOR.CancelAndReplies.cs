/*
 * Cancels orders, turns broker order and fill replies into master-order state, forwards results to
 * listeners and a mobile-app push channel, and wraps inventory and order queries, logging and
 * disposal. All of it revolves around the shared _masterOrders map keyed by order ID: CancelOrder
 * removes wash-held entries itself, and the reply handlers drop entries once
 * CheckMasterOrdersRemove allows it. CancelOrders and both reply handlers run under
 * _brokerReplyLocker, so a cancel fan-out and a reply never touch a master order at the same time.
 * After a reply, the app message is sent before the removal check, because SendAppOrderMsg can
 * only find masters still in the map.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Core.Setting;
using Core.UI;
using Core.BaseBroker;
using Core.BelveLia.APPJson;
using libEVTEVIOApi;
using libOrderVerifyApi;
using System.Threading;
using Core.Setting.OrderAccount;
using DiffSnapshotLib;
using Core.PELRATOR.SettingList;
using Core.MCOrderInterface;
using Core.BusinessLogic.OrderSplit;
using Core.Strategy;
using KwayExceptionLib;

namespace Core.PELRATOR
{
    public partial class PELRATOR : IDisposable
    {
        /// <summary>
        /// This maps the original price type and side to the wash engine's limit or stop kind and
        /// calls FunSubscribeWM for this order ID. Price types not listed keep LimitBuy, the same value
        /// used for a limit buy.
        /// </summary>
        private void CancelWashMechineOrder(MasterOrder master)
        {
            master.RecordLog("Cancel");
            int rtn;
            EnLimitStop limitStop = EnLimitStop.LimitBuy;
            switch (master.OriginalPtype)
            {
                case OrderPType.StopLimit:
                    if (master.Action == BuySell.Buy)
                    {
                        limitStop = EnLimitStop.StopLimitBuy;
                    }
                    else
                    {
                        limitStop = EnLimitStop.StopLimitSell;
                    }
                    break;
                case OrderPType.Limit:
                    if (master.Action == BuySell.Buy)
                    {
                        limitStop = EnLimitStop.LimitBuy;
                    }
                    else
                    {
                        limitStop = EnLimitStop.LimitSell;
                    }
                    break;
                case OrderPType.Stop:
                    if (master.Action == BuySell.Buy)
                    {
                        limitStop = EnLimitStop.StopBuy;
                    }
                    else
                    {
                        limitStop = EnLimitStop.StopSell;
                    }
                    break;
            }
            // The return code only goes into the log line below; nothing after this call depends
            // on its value.
            rtn = _washApi.FunSubscribeWM(master.OrderID, master.Exchange, master.MC_SymbolName, limitStop, master.Price, 0, 1, 0, 0);
            InfoLog($@"刪單(PELRATOR 洗價): 主圖流水號={master.TradeID}, 原始委託流水號={master.OrderID}, 商品名稱={master.MC_SymbolName}, Action={master.Action}, 委託單別={master.Ptype}, 委託價位={master.Price}, 委託口數={master.Quantity}, RTN={rtn}");
        }

        /// <summary>
        /// Sends a broker cancel for every child order that is OrderOk or OrderPartFilled and
        /// counts those requests in n. It returns false if the master is missing, if the master's
        /// state forbids changes, or if any child is in a state it cannot cancel. Example with
        /// isModify false and children OrderOk, OrderCanceled and FullFilled: one cancel is sent
        /// (n=1), the canceled child is passed over silently, and the filled child logs a failure,
        /// so the result is false.
        /// </summary>
        private bool CancelOrders(int orderId, bool isModify = false)
        {
            int n = 0;
            Boolean result = true;

            MasterOrder masterOrder;
            if (_masterOrders.TryGetValue(orderId, out masterOrder))
            {
                InfoLog($"刪單(PELRATOR 已委託)-OrderId={orderId}");
                // Only New_Sent, Cancel_Requested and 改單中 pass. Any other state returns before the
                // lock, so no cancel is sent and the "nothing deleted" line is not logged.
                if (masterOrder.State != MasterOrderState.New_Sent && masterOrder.State != MasterOrderState.Cancel_Requested && masterOrder.State != MasterOrderState.改單中)
                {
                    string log = $"刪單失敗:此狀態不可更改委託({masterOrder.State.ToString()})";
                    InfoLog(log);
                    return false;
                }

                // This is the lock the order and deal reply handlers take, so no reply can change
                // this master's children while cancels are being issued.
                lock (_brokerReplyLocker)
                {
                    foreach (Order order in masterOrder.Orders)
                    {
                        //刪除成交量為0的委託單，否則Do Nothing(1.已成交Ok. 2.有成交，剩餘的刪除成功. 3.預設一定無法收到刪除委託回報，撤銷被拒絕=則會收到刪除拒絕 ) 
                        //改單流程後會有委託數0的情況，20170301 mark

                        if (order.State == OrderState.OrderOk || order.State == OrderState.OrderPartFilled)
                        {
                            InfoLog($"刪單(PELRATOR 已委託): 主圖流水號={order.TradeID}, 原始委託流水號={order.OrderID}, 商品代碼={order.Symbol.M_Code}, 買賣別={order.O_BSCode1}, 委託單別={order.O_PType}, 委託價位={order.O_Price}, 委託口數={order.O_Quantity}");
                            // Only a request is made here; its outcome is not known in this
                            // method, and result stays true for this child.
                            order.Broker.CancelOrder(order);
                            //嘗試刪除
                            n++;
                        }
                        else
                        {
                            //改單尚未傳送
                            if (!(isModify) && (order.State == OrderState.NewRejected || order.State == OrderState.OrderCanceled))
                            {
                                //已刪單-不在成功

                            }
                            else
                            {
                                // Only FullFilled can produce the filled label here, since
                                // OrderPartFilled children took the first branch.
                                string stateString = (order?.State == OrderState.FullFilled || order?.State == OrderState.OrderPartFilled) ? "已成交委託" : "未回報委託";
                                string log = $"刪單失敗-{stateString}: 主圖流水號={order.TradeID}, 原始委託流水號={order.OrderID}, 商品代碼={order.Symbol.M_Code}, 狀態={order.State}";
                                InfoLog(log);
                                result = false;
                            }
                        }
                    }
                }
            }
            else
            {
                InfoLog("刪單失敗-找不到傳送中委託");
                result = false;
            }
            // n and result are independent. If every child was already canceled, the method
            // returns true yet still logs that nothing was deleted.
            if (n <= 0)
                InfoLog("刪單(PELRATOR):沒有委託單被刪除");
            return result;
        }

        /// <summary>
        /// Acts by master state. Orders already at the broker get a broker cancel. Wash-held orders
        /// are withdrawn locally and removed from _masterOrders. Orders still being sent or
        /// modified are only flagged. Every other state is refused with a log entry and a popup.
        /// </summary>
        public void CancelOrder(int orderId)
        {
            InfoLog($"刪單(PELRATOR): OrderID={orderId}");
            try
            {
                MasterOrder masterOrder = null;
                //刪掉CSTC的委託
                if (_masterOrders.TryGetValue(orderId, out masterOrder))
                {
                    switch (masterOrder.State)
                    {
                        case MasterOrderState.New_Sent:
                        case MasterOrderState.PartFilled:
                            // The state is set to Cancel_Requested before CancelOrders runs,
                            // because CancelOrders accepts only New_Sent, Cancel_Requested or
                            // 改單中. Without this step, a PartFilled order would be
                            // refused.
                            masterOrder.State = MasterOrderState.Cancel_Requested;
                            // A false result does not undo the Cancel_Requested state set above;
                            // it only raises the warning.
                            if (!CancelOrders(orderId))
                            {
                                InfoLog($"刪單警示:本刪除請求可能沒有完全刪除，請留意部位訊息 OrderID = { masterOrder.OrderID }");
                                PopupNotification.NotificationManager.Warning($"刪單警示:本刪除請求可能沒有完全刪除，請留意部位訊息 OrderID = { masterOrder.OrderID }", 2000);
                            }
                            break;

                        // The order has not reached a broker yet, so the whole cancel happens
                        // here. The steps are: mark the state, notify the setting, drop the app's
                        // wash-state entry, withdraw the price subscription, report
                        // MasterCanceled, and remove the entry.
                        case MasterOrderState.InWashPrice:
                            //State後續會被BrokerReply/DealReply改成Setting.Base.OnCancelWashOrder無法作用(PELRATOR_Trigger.OnOrderReply)
                            masterOrder.State = MasterOrderState.Cancel_Requested;
                            masterOrder.Setting.Base.OnCancelWashOrder(orderId);

                            // The app wash-state map is keyed by the order ID as a string.
                            if (_currentWsashStatesForApp.ContainsKey(orderId.ToString()))
                            {
                                _currentWsashStatesForApp.Remove(orderId.ToString());
                            }

                            CancelWashMechineOrder(masterOrder);
                            masterOrder.State = MasterOrderState.MasterCanceled;
                            OnOrderReply?.Invoke(MasterOrderState.MasterCanceled, masterOrder.OrderID, "", masterOrder.Price, masterOrder.TriggerPrice, "洗價刪單");
                            // Once the entry is removed, any later broker reply for this ID takes
                            // the "not found" early return in the reply handlers.
                            _masterOrders.Remove(orderId);
                            break;

                        // Nothing is sent to a broker in these states; only IsPreCancelOrder is
                        // set. Bk_OnDealReply logs a warning for fills that arrive while this flag
                        // is set.
                        case MasterOrderState.CsSending:
                        case MasterOrderState.改單中:
                            InfoLog($"刪單保留(PELRATOR 委託):OrderID={ orderId } State={ masterOrder.State }");
                            masterOrder.IsPreCancelOrder = true;
                            break;

                        // This also catches a second cancel on an order already in
                        // Cancel_Requested, and catches Trans and filled or canceled masters. Each
                        // of these logs and shows a popup.
                        default:
                            InfoLog($"刪單失敗:此狀態不可刪單 OrderID = { masterOrder.OrderID } State = { masterOrder.State }");
                            PopupNotification.NotificationManager.Warning($"刪單失敗:此狀態不可刪單 OrderID = { masterOrder.OrderID } State = { masterOrder.State }", 2000);
                            return;

                    }
                }
                else
                {
                    InfoLog("刪單失敗-找不到傳送中委託");
                }
            }
            catch (Exception ex)
            {
                // Every exception in the dispatch is logged with a shortened stack trace and
                // swallowed, so callers never see a failure from this method.
                InfoLog("刪單失敗-發生錯誤，原因" + ex.Message + $"|{ex.GetSimplifiedStackTrace()}");
            }
        }

        /// <summary>
        /// The keys are copied to an array under the map's own lock so that CancelOrder can remove
        /// entries while the loop runs. The state is read again for each ID at loop time.
        /// </summary>
        void CancelWashOrder()
        {
            int[] currentOrderIds;
            lock (_masterOrders.Lock)
            {
                currentOrderIds = _masterOrders.Keys.ToArray();
            }
            foreach (int curOrderId in currentOrderIds)
            {
                // A failure on one ID, for example an entry that can no longer be read, is logged
                // and the loop goes on to the next ID.
                try
                {
                    if (_masterOrders[curOrderId].State == MasterOrderState.InWashPrice)
                    {
                        InfoLog($"清除洗價委託(PELRATOR): OrderID={curOrderId}");
                        CancelOrder(curOrderId);
                    }
                }
                catch (Exception ex)
                {
                    ErrorLog("清除所有洗價委託時發生錯誤:" + ex.Message);
                }
            }
        }

        /// <summary>
        /// Calls CancelOrder for every remaining ID whatever its state. CancelOrder's switch
        /// decides the result, so masters in refused states each produce a warning popup.
        /// </summary>
        void CancelBrokerOrder()
        {
            int[] currentOrderIds;
            lock (_masterOrders.Lock)
            {
                currentOrderIds = _masterOrders.Keys.ToArray();
            }
            foreach (int curOrderId in currentOrderIds)
            {
                try
                {
                    InfoLog($"清除券商委託(PELRATOR): OrderID={curOrderId}");
                    CancelOrder(curOrderId);
                }
                catch (Exception ex)
                {
                    ErrorLog("清除券商委託時發生錯誤:" + ex.Message);
                }
            }

        }

        public void CancelAllOrder()
        {
            InfoLog("清除所有委託(PELRATOR):");
            // Wash orders go first. They are removed from the map in that pass, and
            // CancelBrokerOrder takes its key snapshot afterwards, so it never sees them.
            CancelWashOrder();
            CancelBrokerOrder();
        }


        /// <summary>
        /// Handles one broker order reply under the reply lock. It looks up the master, saves its
        /// state and quantities for the before/after log, and takes the PreDeal shortcut when that
        /// applies. Otherwise it does per-flag work and then a common tail: recompute the state,
        /// log, raise OnOrderReply, push to the app, and check for removal. Some branches return
        /// early and skip the tail: a missing thisCancelQty, a completed modify-cancel and a Trans
        /// order that resolves to canceled.
        /// </summary>
        private void Borker_OnOrderReply(OrderReplyFlag flag, Order order, string message, BrokerWrapper broker, int? thisCancelQty = null)
        {
            lock (_brokerReplyLocker)
            {
                MasterOrder masterOrder;
                InfoLog($"下單/委託回報(PELRATOR): Flag={flag}, OrderID={order.OrderID}, RegID={order.RegID}, 委託書號={order.OrderNo}, Msg={message}");
                // Replies for IDs not in the map are logged and ignored without touching state or
                // events.
                if (!_masterOrders.TryGetValue(order.OrderID, out masterOrder))
                {
                    InfoLog($"下單/委託回報(PELRATOR): 轉倉單或已結案的委託單 OrderID={order.OrderID}, 委託書號={order.OrderNo} ");
                    return;
                }
                var m_OriState = masterOrder.State;
                var m_OriDealedQty = masterOrder.DealedQty;
                var m_OriCanceledQty = masterOrder.CanceledQty;

                // The module is used only to choose which of the broker's settings get a reject
                // alarm.
                ETradeModule moudle = Symbol.IsTWStock(order.Symbol.SymbolID) ? ETradeModule.STOCK : ETradeModule.Futures;
                //從DLL回來的正常委託 & 委託價訂閱 = > 重新發送正式單
                if (masterOrder.OrderSetting.PreDeal && flag == OrderReplyFlag.OrderOk)
                {
                    // With PreDeal, a broker OrderOk is treated as a full fill at the original
                    // price, using the trigger price for StopLimit. Example: a StopLimit buy with
                    // trigger 100, limit 101 and quantity 2 yields a simulated deal of 2 at 100.
                    // DealedQty rises by 2 and the state becomes MasterFilled.
                    double price = (masterOrder.OriginalPtype == OrderPType.StopLimit) ? masterOrder.OrigOrderTriggerPrice : masterOrder.OrigOrderPrice;
                    int qty = masterOrder.OrigOrderQty;
                    DealReplyData deal = DealReplyData.BuildDealbySingle(DateTime.Now.ToString("HHmmssfff"), price, qty);
                    masterOrder.State = MasterOrderState.MasterFilled;
                    masterOrder.DealedQty += deal.ThisQty;
                    InfoLog($"委託回報(PELRATOR) 委託價回報成交: TraderID={order.TradeID}, OrderID={order.OrderID}, RegID={order.RegID}, 委託書號={order.OrderNo}, 模擬成交價={deal.ThisAvgPrice}, 模擬成交量={deal.ThisQty}");

                    //洗價視窗變灰
                    OnDealReply?.Invoke(masterOrder, order.OrderNo, deal, "委託價回報成交");
                    // The early return skips OnOrderReply, the app push and
                    // CheckMasterOrdersRemove; the entry is removed directly instead.
                    if (_masterOrders.ContainsKey(masterOrder.OrderID))
                        _masterOrders.Remove(masterOrder.OrderID);
                    return;
                }

                switch (flag)
                {
                    // Nothing changes state here; the tail recomputes it from the flag.
                    case OrderReplyFlag.NewOrder:
                        if (masterOrder.State == MasterOrderState.改單中)
                        {
                            InfoLog($"委託回報(PELRATOR) 改單刪舊單-已送單: OrderID={masterOrder.OrderID}");
                        }
                        if (masterOrder.State == MasterOrderState.Cancel_Requested)
                        {
                            InfoLog($"委託回報(PELRATOR) 刪單請求送單OK: OrderID={masterOrder.OrderID}");
                        }
                        break;
                    //任何新單/刪單/改單被拒絕
                    case OrderReplyFlag.OrderReject:
                    case OrderReplyFlag.CancelOrderReject:
                        // Every setting of the replying broker whose module matches the order's
                        // market gets a reject recorded for the order group and account.
                        foreach (SettingList.Setting setting in broker.Settings)
                        {
                            if (setting.Module == moudle)
                            {
                                setting.Base.AlarmManager.UpdateRejectOrder(order.OrderGroupName, order.AccRec.AccKey);
                            }
                        }
                        // The lambda captures masterOrder, so the UI thread reads Price,
                        // TriggerPrice and Quantity when it runs, not at the moment of the reply.
                        if (masterOrder.State == MasterOrderState.改單中)
                        {
                            masterOrder.ModifyingData = null;
                            _ui_Control.BeginInvoke(new Action(() =>
                            {
                                OnModifyOrderFailed?.Invoke(masterOrder.OrderID, masterOrder.Price, masterOrder.TriggerPrice, masterOrder.Quantity);
                            }));
                        }
                        // A failed cancel during a transfer drops the order back to New_Sent.
                        // Because the state is then no longer 改單中, the CanceledQty update below
                        // also applies.
                        if (masterOrder.State == MasterOrderState.Trans)
                        {
                            WarningLog($"下單/委託回報(PELRATOR): 轉單流程刪單不成功 OrderID={masterOrder.OrderID}");
                            masterOrder.State = MasterOrderState.New_Sent;
                            //不重送，由User重送
                        }
                        //下單拒絕 or else  刪單拒絕=> 更新此masterOrder的DealedQuantity與CanceledQty
                        if (masterOrder.State != MasterOrderState.改單中)
                        {
                            // A reject without a quantity returns early. The state, the events and
                            // the app message are not updated for this reply.
                            if (thisCancelQty == null)
                            {
                                WarningLog("下單/委託回報(PELRATOR): 沒有CancelQty的委託拒絕:" + order.ToString());
                                return;
                            }
                            masterOrder.CanceledQty += thisCancelQty.Value;
                            WarningLog($"下單/委託回報(PELRATOR): 委託拒絕: OrderID={order.OrderID}, Msg={message}");
                            //可能一部份成交、一部分拒絕 不要直接 {state = MasterOrderState.MasterRejected;}
                        }
                        break;

                    //刪單成功-更新此masterOrder的DealedQuantity與CanceledQty
                    case OrderReplyFlag.CancelOrderOk:
                        // As with rejects, a missing quantity returns before the tail, so this
                        // reply leaves no state change.
                        if (thisCancelQty == null)
                        {
                            WarningLog("下單/委託回報(PELRATOR): 沒有CancelQty的刪改成功:" + order.ToString());
                            return;
                        }
                        masterOrder.CanceledQty += thisCancelQty.Value;
                        if (masterOrder.State == MasterOrderState.改單中)
                        {
                            // Old-order cancels accumulate until they cover the whole quantity.
                            // Example: Quantity 5 canceled in two parts of 2 and 3. After the
                            // first reply, 2 < 5, so the tail runs normally. After the second, 5
                            // reaches 5, and the resend path runs and returns.
                            if (masterOrder.CanceledQty < masterOrder.Quantity) break;
                            InfoLog($"改單流程-刪單成功(PELRATOR): OrderID={order.OrderID}, RegID={order.RegID}");
                            // The reply events after this report masterOrder.State as ModifyResend
                            // left it. The return skips the tail, including
                            // CheckMasterOrdersRemove.
                            ModifyResend(masterOrder);
                            OnOrderReply?.Invoke(masterOrder.State, order.OrderID, order.OrderNo, order.O_Price, order.O_TriggerPrice, message);
                            SendAppOrderMsg(this.TranToAppMsgOrderState(flag), message, order);
                            return;
                        }

                        // For Trans orders the state is computed here first. If it comes out
                        // MasterCanceled, the order goes to ProcessOrderResend and the tail is
                        // skipped; otherwise the tail computes it again from the same flag.
                        if (masterOrder.State == MasterOrderState.Trans)
                        {
                            //委託全部成交/部分成交@委託確認前
                            masterOrder.State = masterOrder.GetUpdateStateByOrderReply(OrderReplyFlag.CancelOrderOk);
                            if (masterOrder.State == MasterOrderState.MasterCanceled)
                            {
                                ProcessOrderResend("下單/委託回報(PELRATOR)", masterOrder);
                                return;
                            }
                        }
                        break;
                    //改單過程中刪舊單被拒絕，MC會持有資料等使用者重新按刪為止(改單中)
                    case OrderReplyFlag.CancelModifyOrderReject:
                        // Unlike OrderReject, this path records no alarm and does not change
                        // CanceledQty. It only clears the pending modify data and tells the UI.
                        if (masterOrder.State == MasterOrderState.改單中)
                        {
                            //根據MC Cancel() Modify()會洗掉 ModifyingData ，但是如果是轉倉單刪不成功，這原始資料還有用(0254. new ModifyParam?)
                            masterOrder.ModifyingData = null;
                            _ui_Control.BeginInvoke(new Action(() =>
                            {
                                OnModifyOrderFailed?.Invoke(masterOrder.OrderID, masterOrder.Price, masterOrder.TriggerPrice, masterOrder.Quantity);
                            }));
                        }
                        break;
                    default:
                        break;
                }

                // Every branch that breaks out of the switch ends here, so the flag-driven state
                // update applies to all flags, including ones the switch ignores.
                masterOrder.State = masterOrder.GetUpdateStateByOrderReply(flag);
                InfoLog($"下單/委託回報(PELRATOR) MasterOrder處理後狀態: 狀態=[{m_OriState}=>{masterOrder.State}]," +
                    $"主圖代號={masterOrder.MC_SymbolName} , OrderID={masterOrder.OrderID}, 原始委託數量={masterOrder.OrigOrderQty}, 原始已成交數量={masterOrder.OrigFilledQty}, " +
                    $"實際委託數量={masterOrder.Quantity}, 實際已成交數量=[{m_OriDealedQty}=>{masterOrder.DealedQty}], 實際已取消/拒絕數量=[{m_OriCanceledQty}=>{masterOrder.CanceledQty}]");
                OnOrderReply?.Invoke(masterOrder.State, order.OrderID, order.OrderNo, order.O_Price, order.O_TriggerPrice, message);
                SendAppOrderMsg(this.TranToAppMsgOrderState(flag), message, order);
                // Removal is checked last. SendAppOrderMsg finds the master by ID and sends
                // nothing if the entry is already gone.
                CheckMasterOrdersRemove(masterOrder.OrderID);
            }
        }

        /// <summary>
        /// Handles one fill under the reply lock. It adds the deal quantity to DealedQty, resolves
        /// the state (with a resend check for Trans orders), logs the change and raises
        /// OnDealReply. It then pushes the fill to the app and checks the master for removal.
        /// </summary>
        private void Bk_OnDealReply(DealReplyFlag flag, Order order, DealReplyData deal, string message, BrokerWrapper broker)
        {
            lock (_brokerReplyLocker)
            {
                InfoLog($"成交回報(PELRATOR) Broker委託單回報: Flag={flag}, Msg={message}, TraderID={order.TradeID}, OrderID={order.OrderID}, RegID={order.RegID}, " +
                    $"委託書號={order.OrderNo}, 成交價={deal.ThisAvgPrice}, 單次成交量={deal.ThisQty}, 單次成交金額={deal.ThisAmount}, 總成交量(拆單後)={order.FilledQuantity}, " +
                    $"總成交金額(拆單後)={order.FilledAmount}");

                MasterOrder masterOrder;
                if (!_masterOrders.TryGetValue(order.OrderID, out masterOrder))
                {
                    InfoLog($"成交回報(PELRATOR): 轉倉單或已結案的委託單 OrderID={order.OrderID}, 委託書號={order.OrderNo} ");
                    return;
                }
                // Fills are still applied while a modify or cancel is pending; the mismatch is
                // only logged.
                if (masterOrder.ModifyingData != null || masterOrder.IsPreCancelOrder || masterOrder.IsPreModifyOrder)
                {
                    InfoLog($"成交回報(PELRATOR): 改單過程中發生成交-OrderID={order.OrderID}:MC的資訊有可能與實際情形不一致");
                }

                var m_OriState = masterOrder.State;
                var m_OriDealedQty = masterOrder.DealedQty;
                var m_OriCanceledQty = masterOrder.CanceledQty;
                // The quantity is added before any state update and whatever the current state is.
                masterOrder.DealedQty += deal.ThisQty;

                if (masterOrder.State == MasterOrderState.Trans)
                {
                    masterOrder.State = masterOrder.GetUpdateStateByDealReply(flag);
                    if (masterOrder.State == MasterOrderState.MasterCanceled)
                    {
                        ProcessOrderResend("成交回報(PELRATOR)", masterOrder);
                        return;
                    }
                }
                // For a Trans order that did not resolve to canceled, this second call works from
                // the state computed just above.
                masterOrder.State = masterOrder.GetUpdateStateByDealReply(flag);
                InfoLog($"成交回報(PELRATOR) MasterOrder處理後狀態: 狀態=[{m_OriState}=>{masterOrder.State}]," +
                    $"主圖代號={masterOrder.MC_SymbolName} , OrderID={masterOrder.OrderID}, 原始委託數量={masterOrder.OrigOrderQty}, 原始已成交數量={masterOrder.OrigFilledQty}, " +
                    $"實際委託數量={masterOrder.Quantity}, 實際已成交數量=[{m_OriDealedQty}=>{masterOrder.DealedQty}], 實際已取消/拒絕數量=[{m_OriCanceledQty}=>{masterOrder.CanceledQty}]");
                OnDealReply?.Invoke(masterOrder, order.OrderNo, deal, message);

                // The app status comes from the master's new state, not from the deal flag, so a
                // part fill of a fully covered master reports the master-level result.
                SendAppOrderMsg(this.TranToAppMsgOrderState(masterOrder.State), message, order, deal);

                CheckMasterOrdersRemove(masterOrder.OrderID);
            }
        }

        /// <summary>
        /// Each enabled broker is asked in turn; no results are returned from this method.
        /// </summary>
        public void QueryInventory()
        {
            foreach (KeyValuePair<string, BrokerWrapper> item in _enableBrokerDic)
            {
                this.QueryInventory(item.Value);
            }
        }

        /// <summary>
        /// 查詢現有庫存
        /// </summary>
        public void QueryInventory(BrokerWrapper broker)
        {
            broker?.QueryInventory();
        }

        /// <summary>
        /// Listeners are always notified first. The app push then runs only when at least one of
        /// this broker's settings has AppSend on, and it sends one message per broker with one
        /// entry per inventory row.
        /// </summary>
        private void Broker_OnQueryInventoryReply(RpInventory[] inventories, BrokerWrapper broker)
        {
            this.OnQueryInventoryReply?.Invoke(inventories, broker);

            //App推播
            bool needSend = false;
            foreach (SettingList.Setting setting in broker.Settings)
            {
                if (setting.Base.AppSetting.AppSend == true)
                {
                    needSend = true;
                    break;
                }
            }

            if (!needSend)
            {
                return;
            }

            AppInventories msg = new AppInventories();
            msg.brokerID = broker.Broker.BrokerID;
            msg.status = "Connect";
            msg.userID = broker.ConnectInformation.ConnectID;
            msg.inventories = new List<AppInventoryData>();
            foreach (RpInventory inventory in inventories)
            {
                AppInventoryData data = new AppInventoryData();
                data.accNo = inventory.Account.AccKey;
                // Any side other than Buy is sent as "S".
                data.bs = inventory.BuySell == BuySell.Buy ? "B" : "S";
                data.id = broker.ConnectInformation.ConnectID;
                data.kind = inventory.Kind.ToString();
                data.qty = inventory.Quantity;
                data.symbol = inventory.Symbol.M_Code;
                InfoLog($"App推播- AppSender.SendInventMsg: Account={data.accNo}, BS={data.bs}, ID={data.id}, Kind={data.kind}, Qty={data.qty}, Symbol={data.symbol}");
                msg.inventories.Add(data);
            }

            string result = _appSender.SendInventMsg(msg);
            InfoLog($"App推播- AppSender.SendInventMsg Result: {result}");
        }

        /// <summary>
        /// 查詢今日委託
        /// </summary>
        /// <param name="broker"></param>
        /// <param name="account"></param>
        public void QueryOrder(BrokerWrapper broker, AccRec account)
        {
            broker.QueryOrder(account);
        }

        /// <summary>
        /// Event for Broker DLL's OnQueryOrderReply
        /// </summary>
        /// <param name="orders"></param>
        /// <param name="broker"></param>
        private void Broker_OnQueryOrderReply(Order[] orders, BrokerWrapper broker)
        {
            OnQueryOrderReply?.Invoke(orders, broker);
        }

        #region PELRATOR Information/Quote/Wash

        /// <summary>
        /// Each logger wrapper is null-tolerant: while its logger is unset, calls do nothing. The
        /// same applies to the quote and wash loggers below.
        /// </summary>
        public void InfoLog(string msg)
        {
            _logger?.Info(msg);
        }
        public void WarningLog(string msg)
        {
            _logger?.Warn(msg);
        }
        public void ErrorLog(string msg)
        {
            _logger?.Error(msg);
        }


        public void QuoteInfoLog(string msg)
        {
            _quoteLogger?.Info(msg);
        }

        public void QuoteWarnLog(string msg)
        {
            _quoteLogger?.Warn(msg);
        }

        public void QuoteErrorLog(string msg)
        {
            _quoteLogger?.Error(msg);
        }

        public void WashInfoLog(string msg)
        {
            _washLogger?.Info(msg);
        }

        public void WashWarnLog(string msg)
        {
            _washLogger?.Warn(msg);
        }

        public void WashErrorLog(string msg)
        {
            _washLogger?.Error(msg);
        }
        #endregion

        #region IDisposable Support
        /// <summary>
        /// disposedValue makes repeated calls do nothing, and the disposing flag is not consulted.
        /// Settings go first, then the wash API, then each broker wrapper. If one of these throws,
        /// the later ones are skipped and disposedValue stays false.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                //參數、券商、洗價資料
                _settingList.Dispose();

                //洗價API
                _washApi.Dispose();
                //每一個Broker做Dispose
                foreach (KeyValuePair<string, BrokerWrapper> brokerWrapperPair in _brokerWrapperDic)
                {
                    brokerWrapperPair.Value.Dispose();
                }

                disposedValue = true;

            }
        }

        public void Dispose()
        {
            Dispose(true);
        }
        #endregion

        #region APP

        /// <summary>
        /// Markets not listed map to an empty string.
        /// </summary>
        private string TranToAppMsgMarket(MarketType market)
        {
            switch (market)
            {
                case MarketType.Stock:
                    return "S";
                case MarketType.TWFuture:
                    return "F";
                case MarketType.TWOptionStock:
                    return "RS";
                case MarketType.TWOptionFuture:
                    return "RF";
            }
            return "";

        }

        /// <summary>
        /// Every reject flag, and any flag not listed, is reported to the app as Rejected.
        /// </summary>
        private AppOrderStateEnum TranToAppMsgOrderState(OrderReplyFlag state)
        {
            switch (state)
            {
                case OrderReplyFlag.NewOrder:
                    return AppOrderStateEnum.PreSubmitted;
                case OrderReplyFlag.OrderOk:
                    return AppOrderStateEnum.Submitted;
                case OrderReplyFlag.CancelOrderOk:
                    return AppOrderStateEnum.Canceled;
                case OrderReplyFlag.OrderReject:
                case OrderReplyFlag.CancelOrderReject:
                case OrderReplyFlag.CancelModifyOrderReject:
                default:
                    return AppOrderStateEnum.Rejected;
            }
        }

        /// <summary>
        /// Intermediate states not listed here, such as Cancel_Requested, InWashPrice, Trans and
        /// 改單中, are reported to the app as Rejected.
        /// </summary>
        private AppOrderStateEnum TranToAppMsgOrderState(MasterOrderState state)
        {
            switch (state)
            {
                case MasterOrderState.CsSending:
                    return AppOrderStateEnum.PreSubmitted;
                case MasterOrderState.New_Sent:
                    return AppOrderStateEnum.Submitted;
                case MasterOrderState.MasterCanceled:
                    return AppOrderStateEnum.Canceled;
                case MasterOrderState.MasterFilled:
                    return AppOrderStateEnum.FullFilled;
                case MasterOrderState.PartFilled:
                    return AppOrderStateEnum.PartFilled;
                case MasterOrderState.MasterRejected:
                    return AppOrderStateEnum.Rejected;
                default:
                    return AppOrderStateEnum.Rejected;
            }
        }

        /// <summary>
        /// Only part and full fills have their own app status; every other deal flag maps to
        /// Rejected.
        /// </summary>
        private AppOrderStateEnum TranToAppMsgOrderState(DealReplyFlag state)
        {
            switch (state)
            {
                case DealReplyFlag.Part:
                    return AppOrderStateEnum.PartFilled;
                case DealReplyFlag.Full:
                    return AppOrderStateEnum.FullFilled;
                default:
                    return AppOrderStateEnum.Rejected;
            }
        }

        /// <summary>
        /// Sends nothing once the master has left _masterOrders.
        /// </summary>
        private void SendAppOrderMsg(AppOrderStateEnum state, string message, Order order, DealReplyData? deal = null)
        {
            MasterOrder masterOrder;
            if (_masterOrders.TryGetValue(order.OrderID, out masterOrder))
            {
                SendAppOrderMsg(state, message, masterOrder, order, deal: deal);
            }
        }

        /// <summary>
        /// Builds one message and sends it once per account of the master, overwriting the user,
        /// account and broker fields on each pass. Without an Order, the master's original values
        /// are used; with one, the broker order's values. Local times are packed as integers, for
        /// example 14:05:09 becomes 140509 for sendTime.
        /// </summary>
        private void SendAppOrderMsg(AppOrderStateEnum state, string message, MasterOrder masterOrder, Order order = null, DealReplyData? deal = null, bool preDeal = false)
        {
            try
            {
                if (masterOrder.Setting.Base.AppSetting.AppSend == false)
                {
                    return;
                }
                var today = DateTime.Now;
                var ToDay = today.Year * 10000 + today.Month * 100 + today.Day;
                var ToTime = today.Hour * 10000 + today.Minute * 100 + today.Second;
                AppOrdData data = new AppOrdData();
                data.orderKey = masterOrder.AppOrdKey;
                data.orderID = masterOrder.OrderID;
                data.Market = this.TranToAppMsgMarket(masterOrder.OrderSetting.Market);
                data.ordstatus = state.ToString();
                data.sendTime = ToTime;
                data.LastMsg = message;
                data.DisableOrder = masterOrder.DoWash;

                if (order == null)
                {
                    // A multi-symbol master reports its chart symbol name, otherwise its single
                    // order symbol's name. An empty symbol list throws here, and the outer catch
                    // logs it.
                    data.symbol = masterOrder.OrderSymbolInfos.Length > 1 ? masterOrder.MC_SymbolName : masterOrder.OrderSymbolInfos.First().SymbolName;
                    data.bs = (masterOrder.Action == BuySell.Buy ? "B" : "S");
                    data.orderQty = masterOrder.Quantity;
                    data.orderPType = masterOrder.Ptype.ToString();
                    data.eType = masterOrder.Etype.ToString();
                    data.limitPrice = masterOrder.OrigOrderPrice.ToString();
                    data.stopPrice = masterOrder.OrigOrderTriggerPrice.ToString();
                    data.orderDate = ToDay;
                    data.orderTime = ToTime;

                    if (string.IsNullOrEmpty(message))
                    {
                        data.LastMsg = masterOrder.Log;
                    }
                }
                else
                {
                    data.orderNo = order.OrderNo;
                    data.canceledQty = order.CanceledQuantity;
                    data.sigleFilledPrice = order.FilledAvgPrice.ToString();
                    data.sigleFilledQty = order.FilledQuantity;
                    data.orderDate = order.SendingTime.Year * 10000 + order.SendingTime.Month * 100 + order.SendingTime.Day;
                    // Order times are packed to hours and minutes only, for example 14:05 becomes
                    // 1405, unlike the seconds-level sendTime.
                    data.orderTime = order.SendingTime.Hour * 100 + order.SendingTime.Minute;
                    data.symbol = order.Symbol.SymbolCode;
                    data.bs = (order.O_Side1 == OrderSide.Buy ? "B" : "S");
                    data.orderQty = order.O_Quantity;
                    data.orderPType = order.O_PType.ToString();
                    data.eType = order.O_EType.ToString();
                    data.limitPrice = order.O_Price.ToString();
                    data.stopPrice = order.O_TriggerPrice.ToString();

                    if (string.IsNullOrEmpty(message))
                    {
                        data.LastMsg = order.LastMsg;
                    }
                }

                // The fill fields take the order's cumulative average price and filled quantity,
                // not the single deal's values.
                if (deal != null)
                {
                    data.filledPrice = order.FilledAvgPrice.ToString();
                    data.filledQty = order.FilledQuantity;
                    data.filledDate = order.LastTime.Year * 10000 + order.LastTime.Month * 100 + order.LastTime.Day;
                    data.filledTime = order.LastTime.Hour * 100 + order.LastTime.Minute;
                }

                foreach (OrderAccountInfo accountInfo in masterOrder.AccountInfos)
                {
                    // A failed send for one account is logged and does not stop the remaining
                    // accounts.
                    try
                    {
                        var broker = accountInfo.Broker;
                        var userID = broker.ConnectID;
                        var accKey = accountInfo.Key;
                        data.UserID = userID;
                        data.accNo = accKey;
                        data.brokerID = broker.BrokerID;
                        // The message is capped at 80 characters. A null LastMsg throws here and
                        // is caught per account.
                        if (data.LastMsg.Length > 80)
                        {
                            data.LastMsg = data.LastMsg.Substring(0, 80);
                        }
                        InfoLog($"APP推播- AppSender.SendOrdMsg: UserID={data.UserID}, OrderKey={data.orderKey}, BrokerID={data.brokerID}, OrderID={data.orderID}, AccNo={data.accNo}, Symbol={data.symbol}, OrderQty={data.orderQty}, Price={data.limitPrice}, TriggerPrice={data.stopPrice}, FilldQty={data.filledQty}, FilledPrice={data.filledPrice}, OrderTime={order?.SendingTime:yyyyMMddHHmmss}, LastTime={order?.LastTime:yyyyMMddHHmmss}");
                        string result = _appSender.SendOrdMsg(data);
                        InfoLog($"App推播- AppSender.SendOrdMsg Result: {result}");
                    }
                    catch (Exception ex)
                    {
                        WarningLog($"APP推播- AppSender.SendOrdMsg: 傳送失敗-{ex.Message}");
                    }
                }
            }
            catch (Exception ex)
            {
                WarningLog($"APP推播- AppSender.SendOrdMsg: 傳送失敗-{ex.Message}");
            }
        }
        #endregion
    }
}
