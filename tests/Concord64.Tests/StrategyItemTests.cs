/*
 * Drives StrategyItem with signal lines and rule checks, and watches its shelf state, the cancel
 * and position-fix events it raises, and its saved data. NewItem wires up a pair with on when DD <
 * 10 and off when DD > 20 in Value units, and records the events in fields. It then feeds one
 * signal with no check, marks the strategy connected if asked, and enables it manually. Being
 * connected means an entry in GlobalData's StrategySymbolTraderIDs under master symbol and
 * strategy name, which Dispose removes. ShelvesLogFolder gives the whole collection one temporary
 * log folder, created by Use and deleted after the collection has run.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Core.Strategy;
using Xunit;

namespace Concord64.Tests
{
    /// <summary>
    /// StrategyItem and the shelves log share GlobalData's log folder, a new one per run; the
    /// collection runs alone.
    /// </summary>
    [CollectionDefinition("ShelvesLog", DisableParallelization = true)]
    public class ShelvesLogFolder : IDisposable, ICollectionFixture<ShelvesLogFolder>
    {
        /// <summary>
        /// One folder for the fixture, shared by every test in the collection.
        /// </summary>
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "Concord64Tests_ShelvesLog_" + Guid.NewGuid().ToString("N"));

        public void Use()
        {
            Directory.CreateDirectory(_folder);
            // The path is global, so every class in the collection logs into this folder.
            Core.GlobalData.GlobalData.GetInstance().LogDefaultPath = _folder;
        }

        public void Dispose()
        {
            if (Directory.Exists(_folder)) Directory.Delete(_folder, true);
        }
    }

    [Collection("ShelvesLog")]
    public class StrategyItemTests : IDisposable
    {
        private const string Master = "T10TXF";
        /// <summary>
        /// A strategy name for each test keeps the trader-ID entries and log lines of different
        /// tests apart.
        /// </summary>
        private readonly string _name = Guid.NewGuid().ToString("N");
        /// <summary>
        /// Position fixes in the order they were raised, as "on" or "off" plus MarketPosition at
        /// that moment.
        /// </summary>
        private readonly List<string> _fixes = new List<string>();
        /// <summary>
        /// Counts the order-cancel events.
        /// </summary>
        private int _cancelFixes;

        public StrategyItemTests(ShelvesLogFolder folder)
        {
            folder.Use();
        }

        /// <summary>
        /// Rules in Value units: on when DD &lt; 10, off when DD &gt; 20.
        /// </summary>
        private StrategyItem NewItem(bool positionFix, bool connected)
        {
            var pair = new RulePair()
            {
                RuleName = "R",
                StrategyUnitType = EStrategyUnitType.Value,
                EnableOnShelves = true, OnShelveDirection = EStrategyDirection.Less, OnValue = 10,
                EnableOffShelves = true, OffShelveDirection = EStrategyDirection.Large, OffValue = 20,
                PositionFix = positionFix
            };
            var item = new StrategyItem();
            // Every signal names rule "R", which is the only name that finds the pair.
            item.GetRulePairEvent += name => name == "R" ? pair : null;
            item.OnShevlesCoverPosition += sender => _fixes.Add("on " + sender.MarketPosition);
            item.OffShevlesClosePosition += sender => _fixes.Add("off " + sender.MarketPosition);
            item.ShevlesOrderCancelFix += sender => _cancelFixes++;
            // DD 15 lies between the two thresholds. The values are set with no rule check.
            Signal(item, 15, 0, false);
            if (connected) Connect();
            item.ManualEnable = true;
            return item;
        }

        private void Connect()
        {
            // The key matches the master symbol and strategy name that the signals carry, joined
            // by "_".
            Core.GlobalData.GlobalData.GetInstance().StrategySymbolTraderIDs[Master + "_" + _name] = 1;
        }

        /// <summary>
        /// A signal line as the engine hands it on: the values, then the rule check.
        /// </summary>
        private void Signal(StrategyItem item, double dd, int position, bool check = true)
        {
            item.SetValue(new Dictionary<string, string>
            {
                ["MasterSymbolName"] = Master, ["StrategyName"] = _name, ["ActionRuleName"] = "R",
                ["SignalVersion"] = "1", ["MarketPosition"] = position.ToString(), ["NetProfit"] = "0",
                ["PositionProfit"] = "0", ["EntryPrice"] = "0", ["EntryTime"] = "1345", ["EntryDate"] = "1240315",
                ["DD"] = dd.ToString(), ["MDD"] = "30", ["Win"] = "0", ["ProfitFactor"] = "0", ["AvgTrade"] = "0",
                ["TotalTrades"] = "0", ["AccountInfo"] = "A", ["OrderGroup"] = "G"
            });
            if (check) item.UpdateStateByActionRule(false);
        }

        [Fact]
        public void GoesOnWhenTheOnRuleTriggersAndOffWhenTheOffRuleTriggers()
        {
            var item = NewItem(false, true);
            // Connected and enabled, but no rule has triggered yet.
            Assert.Equal(EStrategyState.Waitting, item.StrategyState);

            Signal(item, 5, 0);
            Assert.True(item.IsOnShelves);
            // DD 15 triggers neither rule, so the item stays on.
            Signal(item, 15, 1);
            Assert.True(item.IsOnShelves);
            Signal(item, 25, 1);
            Assert.Equal(EStrategyState.OffShelves, item.StrategyState);
            // After going off, a DD that triggers neither rule leaves it off.
            Signal(item, 15, 0);
            Assert.Equal(EStrategyState.OffShelves, item.StrategyState);

            // Working orders are cancelled each time it goes on or off; without the rule's position
            // fix no position is fixed.
            Assert.Equal(2, _cancelFixes);
            Assert.Empty(_fixes);
        }

        [Fact]
        public void WaitsForAFlatPositionBeforeGoingOn()
        {
            var item = NewItem(false, true);

            // The on rule triggers while 2 are held, so the item waits instead of going on.
            Signal(item, 5, 2);
            Assert.Equal(EStrategyState.WaittingForPosition, item.StrategyState);
            Signal(item, 15, 2);
            Assert.Equal(EStrategyState.WaittingForPosition, item.StrategyState);
            // Once the position is flat it goes on, and no fix is raised because PositionFix is
            // off.
            Signal(item, 15, 0);
            Assert.True(item.IsOnShelves);
            Assert.Empty(_fixes);
        }

        [Fact]
        public void FixesThePositionWhereTheLastRuleAndThePositionDisagree()
        {
            var item = NewItem(true, true);

            Signal(item, 5, 0);
            Signal(item, 15, 2);
            // Going on while flat and then holding 2 agree with the rule, so no fix is raised.
            Assert.Empty(_fixes);
            // On by rule with 2 held: going off closes them.
            Signal(item, 25, 2);
            Assert.Equal(new[] { "off 2" }, _fixes);
            // Off by rule, the strategy now short 1: going on opens it at once.
            Signal(item, 25, -1);
            // The on rule triggers while the position is -1, so the fix is raised as "on -1" and
            // the item goes on without waiting.
            Signal(item, 5, -1);
            Assert.True(item.IsOnShelves);
            Assert.Equal(new[] { "off 2", "on -1" }, _fixes);
        }

        [Fact]
        public void WithoutConnectionOrEnableItStaysOff()
        {
            var item = NewItem(false, false);

            Signal(item, 5, 0);
            // The on rule triggers but no trader ID exists, so the state is NoConnection.
            Assert.Equal(EStrategyState.NoConnection, item.StrategyState);
            Connect();
            Signal(item, 5, 0);
            Assert.True(item.IsOnShelves);
            item.ManualEnable = false;
            // Disabling takes effect at once, without a signal.
            Assert.Equal(EStrategyState.Disable, item.StrategyState);
            // Signals that come in while disabled leave the state alone.
            Signal(item, 15, 2);
            Assert.Equal(EStrategyState.Disable, item.StrategyState);
            // Enabled again with no rule triggered, it returns where the last rule put it.
            item.ManualEnable = true;
            Assert.True(item.IsOnShelves);
        }

        [Fact]
        public void ARestoredItemKeepsItsStateUntilARuleTriggers()
        {
            var saved = NewItem(false, true);
            Signal(saved, 5, 0);
            Signal(saved, 15, 1);

            var item = new StrategyItem();
            // MakeData carries the values, not the handlers, so the rule lookup is wired again by
            // sharing the saved item's handler.
            item.SetValueByStrategyItemDataObject(saved.MakeData());
            item.GetRulePairEvent += saved.GetRulePairEvent;
            item.ShevlesOrderCancelFix += sender => _cancelFixes++;
            // Both items' cancel handlers add to the same field, so this count is the baseline.
            int cancels = _cancelFixes;
            Signal(item, 15, 1);

            Assert.True(item.IsOnShelves);
            // No rule triggered, so the restored item raised no cancel.
            Assert.Equal(cancels, _cancelFixes);
        }

        [Fact]
        public void EntryTimeAndTheAppTimeReadTheirOwnValues()
        {
            var item = NewItem(false, true);
            // Only the app time read by MakeData is set here. The entry fields keep the signal's
            // values.
            item.LastUpdateDateTime = new DateTime(2024, 3, 15, 21, 30, 5);

            // The signal's EntryDate 1240315 and EntryTime 1345 read as 2024/03/15 and 13:45.
            Assert.Equal("2024/03/15", item.EntryDate);
            Assert.Equal("13:45", item.EntryTime);
            // The app time is written as yyyyMMddHHmmss.
            Assert.Equal("20240315213005", item.MakeData().time);
        }

        [Fact]
        public void ARestoredItemShowsTheSavedEntryTime()
        {
            var item = NewItem(false, true);
            var restored = new StrategyItem();
            restored.SetValueByStrategyItemDataObject(item.MakeData());
            Assert.Equal("13:45", restored.EntryTime);

            // An entry time of "0" restores as the placeholder text asserted below.
            item.EntryTime = "0";
            restored.SetValueByStrategyItemDataObject(item.MakeData());
            Assert.Equal("未進場", restored.EntryTime);
        }

        [Fact]
        public void DataWithoutAnEntryDateSerializesAndCompares()
        {
            var data = new StrategyItem_DataObject { MasterSymbolName = Master, StrategyName = _name };

            // With no entry date set, the JSON holds null, and two such objects still compare
            // equal.
            Assert.Contains("\"entryDate\":null", Newtonsoft.Json.JsonConvert.SerializeObject(data));
            Assert.True(data.IsDataSame(new StrategyItem_DataObject { MasterSymbolName = Master, StrategyName = _name }));
        }

        public void Dispose()
        {
            // Removes the trader ID so that the next test starts disconnected.
            Core.GlobalData.GlobalData.GetInstance().StrategySymbolTraderIDs.Remove(Master + "_" + _name);
        }
    }
}
