/*
 * Runs ConcordBroker against a FutureServer opened under a random host for each test, with one
 * login, a certificate for it in CertStore and one account. Tests connect through Init and
 * Connect, then watch the broker's events: connection states, account lists, order and deal
 * replies, and query results. These go into BlockingCollections and are awaited with TryTake or
 * TestWait.Until. Prices set on the server drive fills, and each test disposes its broker at its
 * end.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using Concord.API.Future.Client;
using ConcordsDigSgn;
using Core.BaseBroker;
using Xunit;
using Broker = ConcordBroker.ConcordBroker;

namespace Concord64.Tests
{
    public class ConcordBrokerTests
    {
        private const string Branch = "F020000";
        /// <summary>
        /// The code that orders and SetPrice calls share; fills depend on the server getting prices
        /// for this exact code.
        /// </summary>
        private const string Commodity = "TXF.202612";

        /// <summary>
        /// Bare IBrokerConnectParam; CloneConnectParam returns the object itself, so a clone shares
        /// its values.
        /// </summary>
        private class ConnectParam : IBrokerConnectParam
        {
            public string BrokerName { get; set; }
            public string ConnectHost { get; set; }
            public string ConnectID { get; set; }
            public string ConnectPwd { get; set; }
            public string ConnectParam_1 { get; set; }
            public string ConnectParam_2 { get; set; }
            public IBrokerConnectParam CloneConnectParam() { return this; }
        }

        /// <summary>
        /// A trading host of its own with one login (and its certificate) holding one account.
        /// </summary>
        private static FutureServer NewServer(out ConnectParam param, out string accNo)
        {
            // One GUID gives the unique host, the login ID and the account number; for a key
            // starting "0123456789abcdef" the ID is "A012345678" and the account "9abcdef".
            string key = Guid.NewGuid().ToString("N");
            param = new ConnectParam { ConnectHost = "tradeapitest." + key, ConnectID = "A" + key.Substring(0, 9), ConnectPwd = "pwd" };
            accNo = key.Substring(9, 7);
            var server = FutureServer.Open(param.ConnectHost);
            server.AddLogin(param.ConnectID, param.ConnectPwd, new AccountInfo(Branch, accNo, "王小明"));
            // Registers a certificate for the login ID, valid for a year from today.
            CertStore.Add(param.ConnectID, DateTime.Today.AddYears(1));
            return server;
        }

        private static Broker ConnectedBroker(out FutureServer server, out AccRec acc)
        {
            server = NewServer(out ConnectParam param, out string accNo);
            var broker = new Broker();
            broker.Init("康和期貨");
            broker.Connect(param);
            // Waits for IsConnected before reading AccRecs; Single fails unless the login lists
            // exactly one account.
            Assert.True(TestWait.Until(() => broker.IsConnected));
            acc = broker.AccRecs.Single();
            return broker;
        }

        [Fact]
        public void ConnectsAndListsTheLoginsAccounts()
        {
            NewServer(out ConnectParam param, out string accNo);
            var broker = new Broker();
            var states = new BlockingCollection<StateFlag>();
            var lists = new BlockingCollection<AccRecs>();
            broker.OnConnectionState += (flag, msg) => states.Add(flag);
            broker.OnCanTradeAccList += (accs, err) => lists.Add(accs);
            broker.Init("康和期貨");

            Assert.True(broker.Connect(param));

            // The account list arrives through the event; this waits up to 10 seconds.
            Assert.True(lists.TryTake(out AccRecs list, 10000));
            AccRec acc = list.Single();
            // Branch, account number and an empty third part joined by '-', e.g.
            // "F020000-9abcdef-".
            Assert.Equal(Branch + "-" + accNo + "-", acc.AccKey);
            Assert.Equal(AccMarket.TwFut, acc.AccMarket);
            Assert.IsType<ConcordsDigSgnCreater>(acc.DigSgnCreater);
            // the list's persistent string loads back as the same list, an empty list's too
            var copy = new AccRecs { PersistentString = list.PersistentString };
            Assert.Equal(new[] { acc }, copy.ToArray());
            copy.PersistentString = new AccRecs().PersistentString;
            Assert.Empty(copy);
            // States arrive through events, so the test waits for all three before checking their
            // order.
            Assert.True(TestWait.Until(() => states.Count == 3));
            Assert.Equal(new[] { StateFlag.Connecting, StateFlag.WaitAccount, StateFlag.Connected }, states.ToArray());
            Assert.True(broker.IsConnected && broker.CanSendOrder);
            broker.Dispose();
        }

        [Fact]
        public void ReportsARefusedLogin()
        {
            NewServer(out ConnectParam param, out _);
            // The server still holds 'pwd', so this login is refused.
            param.ConnectPwd = "wrong";
            var broker = new Broker();
            var states = new BlockingCollection<Tuple<StateFlag, string>>();
            broker.OnConnectionState += (flag, msg) => states.Add(Tuple.Create(flag, msg));
            broker.Init("康和期貨");

            broker.Connect(param);

            Assert.True(TestWait.Until(() => states.Any(s => s.Item1 == StateFlag.UnrecoverableError)));
            // The last state's message carries the server's refusal text.
            Assert.Equal("帳號或密碼錯誤", states.Last().Item2);
            Assert.False(broker.IsConnected);
            Assert.Empty(broker.AccRecs);
            broker.Dispose();
        }

        [Fact]
        public void AnswersAnOrderAndFillsItWhenThePriceReachesIt()
        {
            var broker = ConnectedBroker(out FutureServer server, out AccRec acc);
            var replies = new BlockingCollection<OrderReplyFlag>();
            var deals = new BlockingCollection<Tuple<DealReplyFlag, DealReplyData>>();
            broker.OnOrderReply += (flag, o, msg, qty) => replies.Add(flag);
            broker.OnDealReply += (flag, o, deal, msg) => deals.Add(Tuple.Create(flag, deal));
            var symbol = new Symbol(Commodity, "TAIFEX", MarketType.TWFuture, CommodityCategory.TX);
            // Limit buy of 2 at 17000; a positive quantity gives a buy, as the query test's
            // position shows.
            Order order = broker.CreateOrder(acc, symbol, 17000, 2, OrderPType.Limit, OrderEType.New, TimeInForce.Rod);

            broker.SendOrder(order);

            Assert.True(TestWait.Until(() => replies.Count == 2));
            // First the new-order acknowledgement, then its OK.
            Assert.Equal(new[] { OrderReplyFlag.NewOrder, OrderReplyFlag.OrderOk }, replies.ToArray());
            Assert.Equal(OrderState.OrderOk, order.State);
            Assert.False(string.IsNullOrEmpty(order.OrderNo));

            // 17010 is above the 17000 buy limit, so it does not fill; 16990 reaches it, and the
            // fill is expected at 16990 rather than at the limit.
            server.SetPrice(Commodity, 17010);
            server.SetPrice(Commodity, 16990);

            Assert.True(deals.TryTake(out var deal, 10000));
            Assert.Equal(DealReplyFlag.Full, deal.Item1);
            Assert.Equal(2, deal.Item2.ThisQty);
            Assert.Equal(16990, deal.Item2.ThisAvgPrice);
            Assert.Equal(OrderState.FullFilled, order.State);
            // A fully filled order no longer counts among working orders.
            Assert.Equal(0, broker.OrderCount);
            broker.Dispose();
        }

        [Fact]
        public void CancelsAWorkingOrder()
        {
            var broker = ConnectedBroker(out _, out AccRec acc);
            var replies = new BlockingCollection<Tuple<OrderReplyFlag, int?>>();
            broker.OnOrderReply += (flag, o, msg, qty) => replies.Add(Tuple.Create(flag, qty));
            var symbol = new Symbol(Commodity, "TAIFEX", MarketType.TWFuture, CommodityCategory.TX);
            // Sell 3 at a limit of 16000; no price is set on this server, so nothing fills it
            // before the cancel.
            Order order = broker.CreateOrder(acc, symbol, 16000, -3, OrderPType.Limit, OrderEType.New, TimeInForce.Rod);
            broker.SendOrder(order);
            Assert.True(TestWait.Until(() => order.State == OrderState.OrderOk));

            Assert.True(broker.CancelOrder(order));

            Assert.True(TestWait.Until(() => replies.Any(r => r.Item1 == OrderReplyFlag.CancelOrderOk)));
            // The cancel reply's quantity is the three lots, the size of the -3 order.
            Assert.Equal(3, replies.Last().Item2);
            Assert.Equal(OrderState.OrderCanceled, order.State);
            Assert.Equal(3, order.CanceledQuantity);
            Assert.Equal(0, broker.OrderCount);
            broker.Dispose();
        }

        [Fact]
        public void QueriesInventoryAndOrdersAfterAFill()
        {
            var broker = ConnectedBroker(out FutureServer server, out AccRec acc);
            var inventories = new BlockingCollection<RpInventory[]>();
            var orders = new BlockingCollection<Order[]>();
            broker.OnQueryInventoryReply += r => inventories.Add(r);
            broker.OnQueryOrderReply += r => orders.Add(r);
            // Set first so that the market IOC order finds a price to fill at.
            server.SetPrice(Commodity, 17000);
            var symbol = new Symbol(Commodity, "TAIFEX", MarketType.TWFuture, CommodityCategory.TX);
            Order order = broker.CreateOrder(acc, symbol, 0, 3, OrderPType.Market, OrderEType.New, TimeInForce.IOC);
            broker.SendOrder(order);
            Assert.True(TestWait.Until(() => order.State == OrderState.FullFilled));

            // Both queries go out together; their replies come back through separate events.
            broker.QueryInventory(acc);
            broker.QueryOrder(acc);

            Assert.True(inventories.TryTake(out RpInventory[] inventory, 10000));
            RpInventory position = inventory.Single();
            // The position refers to the same AccRec object the broker listed.
            Assert.Same(acc, position.Account);
            Assert.Equal(Commodity, position.Symbol.M_Code);
            Assert.Equal(BuySell.Buy, position.BuySell);
            Assert.Equal(3, position.Quantity);
            Assert.True(orders.TryTake(out Order[] list, 10000));
            Order queried = list.Single();
            Assert.Equal(order.OrderNo, queried.OrderNo);
            Assert.Equal(OrderState.FullFilled, queried.State);
            Assert.Equal(3, queried.FilledQuantity);
            broker.Dispose();
        }
    }
}
