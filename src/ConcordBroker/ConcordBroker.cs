/*
 * Adapts the futures API client to BaseBroker. Connecting only issues a logon; a good logon chains
 * an account query, and the account reply builds the account records, loads each one's signer and
 * only then reports Connected. Orders and cancels are signed over pipe-joined text before they are
 * sent. Each API answer or report is wrapped in a ReplyWork and passed to the order pool, which
 * matches it to a kept order; the Process*Reply overrides then update that order's fill, cancel
 * and state fields and raise OnOrderReply or OnDealReply. Position and order queries return
 * through their own handlers, which rebuild base types from the API records.
 */
using Concord.API.Future.Client;
using ConcordsDigSgn;
using Core.BaseBroker;
using System;
using System.ComponentModel;
using System.Linq;

namespace ConcordBroker
{
    /// <summary>
    /// 康和期貨 Broker: BaseBroker over the broker's futures API (ucClient). Connect logs in with the
    /// connect parameters (host, ID, password) and lists the login's accounts, each signing with the
    /// login's certificate (ConcordsDigSgnCreater). Orders and cancels go out signed; the API's
    /// answers and reports go through the OrderPool to the Process*Reply below, which keep the order
    /// up to date and raise OnOrderReply / OnDealReply.
    /// </summary>
    [Description("康和期貨")]
    public class ConcordBroker : BaseBroker
    {
        /// <summary>
        /// One client per broker instance; every handler is attached once in the constructor.
        /// </summary>
        private readonly ucClient _api = new ucClient();

        public ConcordBroker()
        {
            _api.OnLogonReply += Api_OnLogonReply;
            _api.OnAccountReply += Api_OnAccountReply;
            // Send answers are keyed by Key, which holds the RegID, so the pool can find an order
            // that has no OrderNo yet. The other three kinds are looked up by OrderNo only, so one
            // that arrives before the send answer sets OrderNo is logged and dropped.
            _api.OnNewOrderReply += o => _orderPool.Reply(new ReplyWork(ReplyWork.EWork.Send, o.Key, o.OrderNo, o));
            _api.OnOrderReport += o => _orderPool.Reply(new ReplyWork(ReplyWork.EWork.Order, o.Key, o.OrderNo, o));
            _api.OnDealReport += d => _orderPool.Reply(new ReplyWork(ReplyWork.EWork.Deal, d.Key, d.OrderNo, d));
            _api.OnCancelOrderReply += o => _orderPool.Reply(new ReplyWork(ReplyWork.EWork.Cancel, o.Key, o.OrderNo, o));
            _api.OnPositionReply += Api_OnPositionReply;
            _api.OnOrderQueryReply += Api_OnOrderQueryReply;
        }

        public override string BrokerID
        {
            get { return "Concord"; }
        }

        /// <summary> 下單機權限驗證的帳號: the login ID </summary>
        public override string ArkOrdID
        {
            get { return ConnectID; }
        }

        #region 連線
        /// <summary>
        /// Returns true as soon as the logon request is issued; the real outcome comes later in
        /// Api_OnLogonReply.
        /// </summary>
        protected override bool doConnect(IBrokerConnectParam cParam)
        {
            doConnectionState(StateFlag.Connecting, "連線中...");
            _api.Logon(cParam.ConnectHost, cParam.ConnectID, cParam.ConnectPwd);
            return true;
        }

        protected override void doDisconnect()
        {
            _api.Logout();
            doConnectionState(StateFlag.Disconnected, "已斷線");
        }

        /// <summary>
        /// Any code other than OK ends as UnrecoverableError with no retry. On OK the state becomes
        /// WaitAccount and the account query follows, so Connected is reported only from
        /// Api_OnAccountReply.
        /// </summary>
        private void Api_OnLogonReply(string code, string msg)
        {
            if (code != ucClient.OK)
            {
                doConnectionState(StateFlag.UnrecoverableError, msg);
                return;
            }
            doConnectionState(StateFlag.WaitAccount, msg);
            _api.QueryAccounts();
        }

        /// <summary>
        /// Rebuilds the account list on every reply. An account whose certificate fails to load is
        /// still added and listed; only a warning is logged. Accounts are announced before the
        /// Connected state is raised.
        /// </summary>
        private void Api_OnAccountReply(AccountInfo[] accounts)
        {
            _AccRecs.Clear();
            foreach (AccountInfo a in accounts)
            {
                AccRec acc = AccRec.FetchAccRec(AccMarket.TwFut, a.BranchNo, a.AccNo, "", a.Name);
                string msg;
                if (!acc.LoadDigSgnCreater(new ConcordsDigSgnCreater(), ConnectID, ConnectID, out msg))
                    WarnLog($"帳號 {acc.AccKey} 無法使用憑證: {msg}");
                _AccRecs.Add(acc);
            }
            OnCanTradeAccList?.Invoke(_AccRecs, "");
            doConnectionState(StateFlag.Connected, "連線成功");
        }
        #endregion

        #region 委託
        /// <summary>
        /// The sign of qty picks the side. For example, qty = -2 gives Sell, "S" and O_Quantity 2,
        /// while qty = 0 counts as a Buy of 0. Convert fills Symbol.O_Code first, and both the
        /// signed text and SendOrder use it.
        /// </summary>
        public override Order CreateOrder(AccRec acc, Symbol symb, double pri, int qty,
            OrderPType ptype, OrderEType etype, TimeInForce tif, string log = "")
        {
            // A positive quantity buys and a negative one sells.
            SymbolConverter.Convert(symb);
            return new Order()
            {
                AccRec = acc,
                Symbol = symb,
                O_Side1 = (qty >= 0) ? OrderSide.Buy : OrderSide.Sell,
                O_BSCode1 = (qty >= 0) ? "B" : "S",
                O_PType = ptype,
                O_EType = etype,
                O_Tif = tif,
                O_Price = pri,
                O_Quantity = Math.Abs(qty),
                LastMsg = log
            };
        }

        /// <summary>
        /// With the example account this reads
        /// "F020000|1234567|&lt;RegID&gt;|&lt;O_Code&gt;|B|16990|1" for a limit buy of 1 at 16990.
        /// </summary>
        protected override string GetSignNewOrderString(Order order)
        {
            return $"{order.AccRec.BranchNo}|{order.AccRec.AccNo}|{order.RegID}|{order.Symbol.O_Code}|{order.O_BSCode1}|{order.O_Price}|{order.O_Quantity}";
        }

        /// <summary>
        /// Signs the broker's OrderNo, so it depends on a send answer having set it.
        /// </summary>
        protected override string GetSignCancelOrderString(Order order)
        {
            return $"{order.AccRec.BranchNo}|{order.AccRec.AccNo}|{order.OrderNo}";
        }

        /// <summary>
        /// RegID must already be set, because the pool keys on it.
        /// </summary>
        protected override bool doSendOrder(Order order)
        {
            AccRec acc = order.AccRec;
            string signText = GetSignNewOrderString(order);
            string signature = GetSignNewOrder(acc.DigSgnCreater, signText);
            order.SendingTime = order.LastTime = DateTime.Now;
            // The order goes into the pool before the request, so even an immediate answer finds
            // it.
            _orderPool.Add(order);
            // Reported before the request goes out, so it comes before the API's answer.
            OnOrderReply?.Invoke(OrderReplyFlag.NewOrder, order, "委託已送出");
            // Only Market and PT_MarketLimit map to "MKT"; every other type, including Stop, goes
            // as "LMT". Tif and OpenClose are sent as enum names, and Tif is upper-cased.
            _api.SendOrder(new OrderInfo()
            {
                Key = order.RegID,
                BranchNo = acc.BranchNo,
                AccNo = acc.AccNo,
                Commodity = order.Symbol.O_Code,
                Side = order.O_BSCode1,
                PriceType = (order.O_PType == OrderPType.Market || order.O_PType == OrderPType.PT_MarketLimit) ? "MKT" : "LMT",
                Price = order.O_Price,
                Qty = order.O_Quantity,
                Tif = order.O_Tif.ToString().ToUpper(),
                OpenClose = order.O_EType.ToString()
            }, signText, signature);
            return true;
        }

        protected override bool doCancelOrder(Order order)
        {
            AccRec acc = order.AccRec;
            string signText = GetSignCancelOrderString(order);
            _api.CancelOrder(acc.BranchNo, acc.AccNo, order.OrderNo, signText, GetSignCancelOrder(acc.DigSgnCreater, signText));
            return true;
        }
        #endregion

        #region 回報
        /// <summary> 新單回覆: 委託成功 with its OrderNo, or rejected as a whole </summary>
        protected override void ProcessSendReply(ReplyWork reply, Order order)
        {
            // On rejection the whole quantity counts as cancelled. NewRejected lets the pool drop
            // the order once this returns.
            var info = (OrderInfo)reply.Data;
            order.LastTime = DateTime.Now;
            order.LastMsg = info.Message;
            if (info.Code == ucClient.OK)
            {
                order.OrderNo = info.OrderNo;
                order.State = OrderState.OrderOk;
                OnOrderReply?.Invoke(OrderReplyFlag.OrderOk, order, info.Message);
            }
            else
            {
                order.State = OrderState.NewRejected;
                order.CanceledQuantity = order.O_Quantity;
                OnOrderReply?.Invoke(OrderReplyFlag.OrderReject, order, info.Message, order.O_Quantity);
            }
        }

        /// <summary> 委託回報 of the broker's own: the unfilled rest of an IOC or market order cancelled </summary>
        protected override void ProcessOrderReply(ReplyWork reply, Order order)
        {
            // Reports like these only cancel the rest of an order; Canceled computes how much was
            // cancelled.
            Canceled(order, (OrderInfo)reply.Data);
        }

        protected override void ProcessDealReply(ReplyWork reply, Order order)
        {
            var deal = (DealInfo)reply.Data;
            DealReplyData data = DealReplyData.BuildDealbySingle(deal.Time, deal.Price, deal.Qty);
            // The average is the running FilledAmount over FilledQuantity across all fills so far.
            order.FilledQuantity += data.ThisQty;
            order.FilledAmount += data.ThisAmount;
            order.FilledAvgPrice = order.FilledAmount / order.FilledQuantity;
            order.LastTime = DateTime.Now;
            // Full once filled reaches O_Quantity; FullFilled makes the pool release the order.
            bool full = order.FilledQuantity >= order.O_Quantity;
            order.State = full ? OrderState.FullFilled : OrderState.OrderPartFilled;
            OnDealReply?.Invoke(full ? DealReplyFlag.Full : DealReplyFlag.Part, order, data, "成交");
        }

        protected override void ProcessCancelReply(ReplyWork reply, Order order)
        {
            var info = (OrderInfo)reply.Data;
            if (info.Code == ucClient.OK)
            {
                Canceled(order, info);
                return;
            }
            // A refused cancel leaves State unchanged, so the order stays in the pool.
            order.LastTime = DateTime.Now;
            order.LastMsg = info.Message;
            OnOrderReply?.Invoke(OrderReplyFlag.CancelOrderReject, order, info.Message);
        }

        /// <summary> cancelQty is what this reply cancelled </summary>
        private void Canceled(Order order, OrderInfo info)
        {
            // The broker's CanceledQty is cumulative, so this reply's share is the difference. For
            // example, an order of 5 with 2 already cancelled and a reply reporting 5 gives
            // cancelQty 3. OrderCanceled is set even after partial fills, which makes the pool
            // release the order.
            int cancelQty = info.CanceledQty - order.CanceledQuantity;
            order.CanceledQuantity = info.CanceledQty;
            order.State = OrderState.OrderCanceled;
            order.LastTime = DateTime.Now;
            order.LastMsg = info.Message;
            OnOrderReply?.Invoke(OrderReplyFlag.CancelOrderOk, order, info.Message, cancelQty);
        }
        #endregion

        #region 查詢
        protected override void doQueryInventory(AccRec acc)
        {
            // Raised before the query and lowered in Api_OnPositionReply, so each pair brackets
            // one outstanding position request.
            adjRequestInventory(1);
            _api.QueryPositions(acc.BranchNo, acc.AccNo);
        }

        protected override void doQueryOrder(AccRec acc)
        {
            // Unlike positions, no request count is kept; the answer arrives in
            // Api_OnOrderQueryReply.
            _api.QueryOrders(acc.BranchNo, acc.AccNo);
        }

        private void Api_OnPositionReply(string branchNo, string accNo, PositionInfo[] positions)
        {
            AccRec acc = AccRec.FindAccRec(branchNo, accNo, "");
            // Side "B" is a buy and any other side is a sell.
            RpInventory[] inventories = positions.Select(p => new RpInventory()
            {
                Account = acc,
                Symbol = ToSymbol(p.Commodity),
                BuySell = (p.Side == "B") ? BuySell.Buy : BuySell.Sell,
                Kind = InventoryKind.Futures,
                Quantity = p.Qty
            }).ToArray();
            adjRequestInventory(-1);
            OnQueryInventoryReply?.Invoke(inventories);
        }

        private void Api_OnOrderQueryReply(string branchNo, string accNo, OrderInfo[] orders)
        {
            AccRec acc = AccRec.FindAccRec(branchNo, accNo, "");
            // These rebuilt orders only go to onQueryOrderReply; they are not added to the pool.
            // Enum.Parse throws on an OpenClose that is not an OrderEType name, which is the form
            // doSendOrder writes. Status "F" maps to FullFilled and "C" to OrderCanceled; every
            // other status, partial fills included, maps to OrderOk. Non-"MKT" maps to Limit and
            // non-"IOC" to Rod.
            onQueryOrderReply(orders.Select(o => new Order()
            {
                AccRec = acc,
                Symbol = ToSymbol(o.Commodity),
                RegID = o.Key,
                OrderNo = o.OrderNo,
                O_Side1 = (o.Side == "B") ? OrderSide.Buy : OrderSide.Sell,
                O_BSCode1 = o.Side,
                O_PType = (o.PriceType == "MKT") ? OrderPType.Market : OrderPType.Limit,
                O_EType = (OrderEType)Enum.Parse(typeof(OrderEType), o.OpenClose),
                O_Tif = (o.Tif == "IOC") ? TimeInForce.IOC : TimeInForce.Rod,
                O_Price = o.Price,
                O_Quantity = o.Qty,
                FilledQuantity = o.FilledQty,
                CanceledQuantity = o.CanceledQty,
                State = (o.Status == "F") ? OrderState.FullFilled : (o.Status == "C") ? OrderState.OrderCanceled : OrderState.OrderOk,
                LastMsg = o.Message
            }).ToArray());
        }

        /// <summary> 由 Broker 的商品代碼建立商品 (期貨) </summary>
        private static Symbol ToSymbol(string commodity)
        {
            // The broker code serves as both the chart code and O_Code, with no exchange.
            return new Symbol(commodity, null, MarketType.TWFuture, CommodityCategory.None) { O_Code = commodity };
        }
        #endregion
    }
}
