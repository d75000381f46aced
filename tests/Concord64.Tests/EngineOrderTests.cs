/*
 * Covers the engine from start to order. A Start is held until the permission check answers, and
 * failed or timed-out checks are refused. A limit order is split into parts and filled, and an
 * order sent while disconnected is rejected. A modify and a cancel are asked while sending, and
 * the daily clear cancels what is left. A broker that fails to load is handled, and a stop order
 * is held in the wash engine until a quote reaches its trigger. Each test builds the engine with
 * CreateEngine, starts it on the engine thread and lets PassCheck answer the check.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Reflection;
using System.Threading;
using Core.BaseBroker;
using Core.MCOrderInterface;
using Core.PELRATOR;
using Core.Setting.BrokerConnect;
using Core.Setting.OrderGroupList;
using libOrderVerifyApi;
using Xunit;

namespace Concord64.Tests
{
    /// <summary>
    /// The engine's start, connection and orders, through PELRATOR as the start creates it (see
    /// EngineTestBase), over the broker stand-in.
    /// </summary>
    [Collection(nameof(ConnectionParams))]
    public class EngineOrderTests : EngineTestBase
    {
        [Fact]
        public void StartIsRefusedByThePermissionCheckAndConnectsBehindIt()
        {
            CreateEngine();

            OnEngineThread(() => Engine.Start());

            // Without PassCheck, the check refuses: the engine reports the refusal as
            // Disconnected, never connects and lists no accounts.
            Assert.True(TestWait.Until(() => BrokerStates.Any(s => s.flag == StateFlag.Disconnected && s.message?.StartsWith("下單機驗證失敗") == true)));
            Assert.False(Engine.IsConnected);
            Assert.DoesNotContain(BrokerStates, s => s.flag == StateFlag.Connected);
            Assert.Empty(AccountLists);

            // the check's timeout (-98) and any other state refuse too, and Start can be asked
            // again: the test hands the engine these results in place of the stand-in
            var verifyApi = (OrderVerifyApi)typeof(PELRATOR).GetField("_verifyApi", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Engine);
            MethodInfo onLogonState = typeof(PELRATOR).GetMethod("VerifyApi_OnLogonState", BindingFlags.NonPublic | BindingFlags.Instance);
            verifyApi.OnLogonState -= (OrderVerifyApi.LogonStateEventHandler)Delegate.CreateDelegate(typeof(OrderVerifyApi.LogonStateEventHandler), Engine, onLogonState);
            foreach (int state in new[] { -98, -1 })
            {
                int refusals = BrokerStates.Count(s => s.message?.StartsWith("下單機驗證失敗") == true);
                OnEngineThread(() => Engine.Start());
                // Each Start first reports that it is waiting for the check.
                Assert.Equal((StateFlag.Wait, "FENVIVIA 權限驗證中..."), BrokerStates.Last());
                // The handler takes the check's state in its fourth argument.
                onLogonState.Invoke(Engine, new object[] { "", "", LoginID, state, "" });
                Assert.True(TestWait.Until(() => BrokerStates.Count(s => s.message?.StartsWith("下單機驗證失敗") == true) > refusals));
                // After each refusal, Start is free to be asked again.
                Assert.False(Engine.IsConnectionBusy);
            }

            PassCheck();

            // A passed check lists the accounts of its one broker.
            Assert.True(TestWait.Until(() => AccountLists.Count == 1));
            Assert.Equal("Concord", AccountLists.Single().broker);
            Assert.Equal(new[] { AccKey }, AccountLists.Single().accounts);
            Assert.True(Engine.IsConnected);
        }

        [Fact]
        public void ALimitOrderIsSentInItsPartsAndFilledUnderTheHostsIDAndOneSentWhileDisconnectedIsRejected()
        {
            // With AutoSpliteOrder at 2, 3 lots go out in parts of 2 and 1.
            CreateEngine(setting => setting.OrderSetting(Group, Symbol).AutoSpliteOrder = 2);
            OnEngineThread(() => Engine.Start());
            PassCheck();
            // A market of 17050 is above the 17000 buy limit, so nothing fills yet.
            Server.SetPrice(Commodity, 17050);

            int id = Place(OrderPType.Limit, BuySell.Buy, 17000, 0, 3);

            // There are two parts, each acknowledged with a broker number starting with F.
            Assert.True(TestWait.Until(() => OrderReplies.Count(r => r.id == id && r.state == MasterOrderState.New_Sent && r.orderNo?.StartsWith("F") == true) == 2));
            // The order's first report is Sending.
            Assert.Equal(MasterOrderState.Sending, OrderReplies.First(r => r.id == id).state);
            Assert.Empty(DealReplies);
            // Dropping the price below 17000 fills both parts.
            Server.SetPrice(Commodity, 16990);
            Assert.True(TestWait.Until(() => DealReplies.Count == 2));
            Assert.All(DealReplies, d => Assert.Equal(id, d.master.OrderID));
            Assert.Equal(new[] { 1, 2 }, DealReplies.Select(d => d.deal.ThisQty).OrderBy(q => q));
            // Each part fills under its own order number.
            Assert.Equal(2, DealReplies.Select(d => d.orderNo).Distinct().Count());
            Assert.Equal(MasterOrderState.MasterFilled, DealReplies.Last().master.State);

            OnEngineThread(() => Engine.Close());
            // Close ends the connection with UnrecoverableError.
            Assert.True(TestWait.Until(() => !Engine.IsConnected && BrokerStates.Last().flag == StateFlag.UnrecoverableError));
            int unsent = Place(OrderPType.Limit, BuySell.Buy, 17000, 0, 1);

            // An order placed while disconnected is rejected without being sent.
            Assert.True(WaitReply(unsent, MasterOrderState.MasterRejected));
            Assert.DoesNotContain(OrderReplies, r => r.id == unsent && r.state == MasterOrderState.New_Sent);
        }

        [Fact]
        public void AModifyAndACancelAskedWhileSendingReachTheBrokerAndTheDailyClearCancelsWhatIsLeft()
        {
            // the daily clear's time: after the engine's creation and two starts (10 s each under
            // Mono, waiting for the WPF dispatcher) and the orders
            DateTime clearTime = DateTime.Now.AddSeconds(40);
            CreateEngine(setting =>
            {
                // The daily clear is switched on at clearTime.
                setting.EnableClearOrder = true;
                setting.TimeToClearOrder = clearTime.ToString("HH:mm:ss");
                // Stop orders wait in the wash engine.
                setting.OrderSetting(Group, Symbol).StopOrder = StopOrderType.Allowance;
            });
            // The IDs are taken before the orders, so the reply handler can tell them apart.
            int toModify = Engine.GetMCOrderID(), toCancel = Engine.GetMCOrderID();
            Engine.OnOrderReply += (state, id, orderNo, price, trigger, message) =>
            {
                // the host asks as soon as the broker has the order, before the broker confirms it
                if (orderNo != PELRATOR.PRE_ORDER_ORDERNUMBER_FLAG && OrderReplies.Count(r => r.id == id) == 2)
                {
                    if (id == toModify) Engine.ModifyOrder(id, 16900, 0, 2);
                    if (id == toCancel) Engine.CancelOrder(id);
                }
            };
            OnEngineThread(() => Engine.Start());
            PassCheck();
            Server.SetPrice(Commodity, 17050);

            Place(OrderPType.Limit, BuySell.Buy, 16950, 0, 2, toModify);
            Place(OrderPType.Limit, BuySell.Buy, 16950, 0, 1, toCancel);
            int working = Place(OrderPType.Limit, BuySell.Sell, 17100, 0, 1);
            int stop = Place(OrderPType.Stop, BuySell.Buy, 0, 17200, 1);

            Assert.True(WaitReply(toCancel, MasterOrderState.MasterCanceled));
            // The modified order comes back sent at its new price of 16900.
            Assert.True(TestWait.Until(() => OrderReplies.Any(r => r.id == toModify && r.state == MasterOrderState.New_Sent && r.price == 16900)));
            // The sell at 17100 is above the market and works; the stop at 17200 waits in the wash
            // engine.
            Assert.True(WaitReply(working, MasterOrderState.New_Sent) && WaitReply(stop, MasterOrderState.InWashPrice));
            // the refusal's disconnect stopped the daily clear; the host's next Start sets it going
            OnEngineThread(() => Engine.Start());
            // The clear time must still lie ahead, or the timing the test relies on no longer
            // holds.
            Assert.True(DateTime.Now < clearTime);
            // the engine's thread is busy over the clear's second, so its timer skips that second
            OnEngineThread(() => Thread.Sleep(clearTime - DateTime.Now + TimeSpan.FromSeconds(1.5)));
            // Waits up to 15 s for the clear to cancel the working sell, then the modified buy and
            // the stop.
            Assert.True(WaitReply(working, MasterOrderState.MasterCanceled, 15000));
            Assert.True(WaitReply(toModify, MasterOrderState.MasterCanceled));
            Assert.True(WaitReply(stop, MasterOrderState.MasterCanceled));
            // Nothing filled: each buy was below the 17050 market and the sell was above it.
            Assert.Empty(DealReplies);
        }

        [Fact]
        public void ABrokerThatFailsToLoadEndsStartAndLeavesStartAndCloseFree()
        {
            // The broker name has no registered connector.
            CreateEngine(setting => setting.BrokerConnectInformations.Add(new BrokerConnectInformation { Broker = "未註冊期貨", ConnectID = LoginID, ConnectPwd = "pwd", ConnectHost = Host, Enable = true }));

            OnEngineThread(() => Engine.Start());

            // Start returns with the engine not busy and never reports waiting.
            Assert.False(Engine.IsConnectionBusy);
            Assert.DoesNotContain(BrokerStates, s => s.flag == StateFlag.Wait);
        }

        [Fact]
        public void AStopOrderWaitsInTheWashEngineUntilAQuoteReachesItsTrigger()
        {
            CreateEngine(setting =>
            {
                // Stop orders wait in the wash engine and go out as limits 1 point past the quote
                // that triggers them.
                setting.OrderSetting(Group, Symbol).StopOrder = StopOrderType.Allowance;
                setting.OrderSetting(Group, Symbol).AllowancePoint = 1;
            });
            var subscribed = new ConcurrentQueue<string>();
            // Records every quote subscription the wash engine asks for.
            Engine.OnWashSubscribeQuotation += (exch, symbol) => subscribed.Enqueue(exch + " " + symbol);
            OnEngineThread(() => Engine.Start());
            PassCheck();
            Server.SetPrice(Commodity, 17000);

            // A buy stop triggers at 17100, above the 17000 market.
            int id = Place(OrderPType.Stop, BuySell.Buy, 0, 17100, 1);

            Assert.True(WaitReply(id, MasterOrderState.InWashPrice));
            Assert.True(TestWait.Until(() => subscribed.Contains(Exchange + " " + Symbol)));
            // 17050 is below the trigger, so it does nothing.
            Assert.True(Engine.QuoteApi_OnReceive(Exchange, Symbol, 20261214, 90000, 17050));
            // 17110 reaches the trigger.
            Assert.True(Engine.QuoteApi_OnReceive(Exchange, Symbol, 20261214, 90001, 17110));
            Assert.True(WaitReply(id, MasterOrderState.New_Sent));
            // sent by the second quote: a limit at its price plus the allowance point
            Assert.Equal(17111, OrderReplies.First(r => r.id == id && r.state == MasterOrderState.New_Sent).price);
            // The 17111 limit is above the 17000 server price, so it fills.
            Assert.True(TestWait.Until(() => DealReplies.Any(d => d.master.OrderID == id && d.master.State == MasterOrderState.MasterFilled)));
        }
    }
}
