/*
 * Connect runs the engine through creation, start and a passed permission check, then sets the
 * price to 17000. After that, three jobs are checked. The first is a rollover set in the settings,
 * which closes a filled near-month position and opens the next month. The second is reading order
 * files back into a new engine. The third is the auto-market switch, which cancels a waiting limit
 * order and resends it at market. Results reach the test through the base class's reply queues,
 * which it polls with TestWait.Until.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Core.BaseBroker;
using Core.MCOrderInterface;
using Core.PELRATOR;
using Core.Setting.Future.SwitchMonth;
using Core.Setting.OrderGroupList;
using libOrderVerifyApi;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Concord64.Tests
{
    /// <summary>
    /// The engine's queries, the rollover that its settings drive, its order files and its
    /// auto-market switch, through PELRATOR as the start creates it (see EngineTestBase).
    /// </summary>
    [Collection(nameof(ConnectionParams))]
    public class EngineJobTests : EngineTestBase
    {
        /// <summary>
        /// setup edits the settings before the engine is created; the price is set only after the
        /// check has passed.
        /// </summary>
        private void Connect(Action<Core.Setting.FutureSetting> setup = null)
        {
            CreateEngine(setup);
            OnEngineThread(() => Engine.Start());
            PassCheck();
            Server.SetPrice(Commodity, 17000);
        }

        /// <summary>
        /// Gives symbol, side, quantity, entry type and filled quantity, as in "TXF.202612 Buy 2
        /// New 2".
        /// </summary>
        private static string Describe(Order o) => string.Join(" ", o.Symbol.M_Code, o.O_Side1, o.O_Quantity, o.O_EType, o.FilledQuantity);

        [Fact]
        public void AFilledPositionRollsToTheNextMonthAndTheHostsQueriesShowIt()
        {
            Connect(setting =>
            {
                // TXF on this account rolls over with the near-month model.
                setting.SwitchInventoryGroup.FromString("Account=" + AccKey + ",Symbol=TXF,SwitchMode=0,MonthModel=近月");
                // The switch time is a day ago, so the move from 2026/12 to 2027/01 is already
                // due.
                setting.SwitchMonthGroupList["近月"] = new SwitchMonthGroup(DateTime.Now.AddDays(-1).ToString("yyyy/MM/dd HH:mm") + ",2026/12,2027/01");
            });
            // The next month gets a price of its own, so its opening order can fill.
            Server.SetPrice("TXF.202701", 17050);

            int id = Place(OrderPType.Market, BuySell.Buy, 0, 0, 2);

            // The fill reaches the settings, whose rollover closes the month and opens the next one.
            (RpInventory[] inventories, BrokerWrapper broker) reply = default;
            // The query is repeated until the inventory shows only the new month. Each attempt
            // waits 3 s for a reply, and the whole loop waits up to 30 s.
            Assert.True(TestWait.Until(() =>
            {
                Engine.QueryInventory();
                return TestWait.Until(() => InventoryReplies.TryDequeue(out reply), 3000)
                    && string.Join("|", reply.inventories.Select(o => o.Symbol.M_Code + " " + o.BuySell + " " + o.Quantity)) == "TXF.202701 Buy 2";
            }, 30000));

            Engine.QueryOrder(reply.broker, reply.inventories[0].Account);
            Assert.True(TestWait.Until(() => OrderQueryReplies.Count == 1));
            // The close of the old month and the open of the new one follow the host's own fill.
            Assert.Equal(new[] { "TXF.202612 Buy 2 New 2", "TXF.202612 Sell 2 Cover 2", "TXF.202701 Buy 2 New 2" }, OrderQueryReplies.Single().orders.Select(Describe));
            // The host's fill carries the first order's order number.
            Assert.Equal(DealReplies.Single().orderNo, OrderQueryReplies.Single().orders[0].OrderNo);
            // The rollover's orders are the settings' own: the host hears only of its order.
            Assert.All(OrderReplies, r => Assert.Equal(id, r.id));
        }

        [Fact]
        public void ANewEngineReadsBackTheOrderFilesWithTheirFillsAndGivesIDsAfterThem()
        {
            Connect();
            int filled = Place(OrderPType.Limit, BuySell.Buy, 17000, 0, 2);
            int working = Place(OrderPType.Limit, BuySell.Buy, 16000, 0, 1);
            // Waits until the first order is filled and the second has a broker number starting
            // with F, meaning it is working.
            Assert.True(TestWait.Until(() => DealReplies.Any(d => d.master.State == MasterOrderState.MasterFilled)
                && OrderReplies.Any(r => r.id == working && r.orderNo?.StartsWith("F") == true)));
            string filledFile = DealReplies.Single().master.LinkDataPath;
            // The filled order's file must hold its filled quantity before the engine stops.
            Assert.True(TestWait.Until(() => File.Exists(filledFile) && File.ReadAllText(filledFile).Contains("\"OrigFilledQty\":2.0")));

            Engine.Dispose();
            // The engine is disposed, and its thread's message loop is ended.
            OnEngineThread(Application.ExitThread);
            // the working order was made by a strategy on a day after today (the clock has been set back since)
            string workingFile = filledFile.Replace(filled.ToString("D10"), working.ToString("D10"));
            Assert.True(TestWait.Until(() => File.Exists(workingFile)));
            JObject workingData = JObject.Parse(File.ReadAllText(workingFile));
            // A generate time a day ahead and a strategy name mark it as a strategy order from a
            // later day.
            workingData["OrderGenerateTime"] = DateTime.Now.AddDays(1);
            workingData["LinkedStrategyName"] = "T10TXF";
            File.WriteAllText(workingFile, workingData.ToString());
            // The new engine is only created, not started, before its orders are read.
            CreateEngine();

            var read = Engine.GetNowAllMasterOrderDatasForDisplay().Where(o => o.OrderID == filled || o.OrderID == working).OrderBy(o => o.OrderID);
            // The filled order comes back filled with 2, and the working one comes back as
            // Exception with nothing filled.
            Assert.Equal(new[] { (filled, MasterOrderState.MasterFilled, 2.0), (working, MasterOrderState.Exception, 0.0) },
                read.Select(o => (o.OrderID, o.State, o.OrigFilledQty)));
            // and it is one of the strategies' orders left open
            var incomplete = (MasterOrder_DataObject[])typeof(PELRATOR).GetMethod("GetNowAllIncompleteOrderDatas", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(Engine, null);
            Assert.Contains(incomplete, o => o.OrderID == working);
            // New IDs continue past the highest ID read back.
            Assert.True(Engine.GetMCOrderID() > working);
        }

        [Fact]
        public void ASlowOrderIsCancelledAndResentAtMarketByTheAutoMarketSwitch()
        {
            Connect(setting =>
            {
                // Auto-market is enabled with a 1-second wait.
                setting.OrderGroup(Group).AutoMarketOrderMode = EAutoMarketOrderMode.Enable_Execute;
                setting.OrderGroup(Group).AutoMarketSeconds = 1;
                // Market orders go out as limits AllowancePoint above the host's price.
                setting.OrderSetting(Group, Symbol).MarketOrder = MarketOrderType.AutoMarket;
                setting.OrderSetting(Group, Symbol).AllowancePoint = 3;
            });
            // A market of 17050 is above the 16903 limit, so the first order cannot fill.
            Server.SetPrice(Commodity, 17050);

            // At the host's price of 16900 the order goes out as a limit 3 points above it, and waits.
            int id = Place(OrderPType.Market, BuySell.Buy, 16900, 0, 2);

            Assert.True(TestWait.Until(() => DealReplies.Any()));
            var deal = DealReplies.Single();
            // The second broker order, F000002, is the resend at market and fills both lots at
            // 17050.
            Assert.Equal((id, MasterOrderState.MasterFilled, "F000002", 2, 17050.0), (deal.master.OrderID, deal.master.State, deal.orderNo, deal.deal.ThisQty, deal.deal.ThisAvgPrice));
            // 16900 + 3 = 16903.
            Assert.Equal(16903, OrderReplies.First(r => r.orderNo == "F000001").price);
            Assert.Equal(new[] { "F000001", "F000002" }, OrderReplies.Where(r => r.orderNo?.StartsWith("F") == true).Select(r => r.orderNo).Distinct());
        }
    }
}
