/*
 * Exercises the Core.Setting types as the engine uses them. FutureSetting is saved to and loaded
 * from the registry, including the older text form of connections. The tests also cover the
 * order-type rules, symbol modes, month rollover, strike search, the inventory kept per account
 * and symbol, the alarm manager, and zipping the log folder and mailing it through a local SMTP
 * server. A full rollover runs against a test futures server, and three WinForms windows are
 * checked. Every test gets its registry paths from NewRegPath and its settings from
 * NewFutureSetting, so Dispose can dispose the settings first and then delete their keys and the
 * temporary log folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Core.BaseBroker;
using Core.Setting;
using Core.Setting.BrokerConnect;
using Core.Setting.Future.StrikePrice;
using Core.Setting.Future.SwitchMonth;
using Core.Setting.Inventory;
using Core.Setting.LogUpload;
using Core.Setting.OrderAccount;
using Core.Setting.OrderGroupList;
using Microsoft.Win32;
using Concord.API.Future.Client;
using ConcordsDigSgn;
using netDumbster.smtp;
using Xunit;

namespace Concord64.Tests
{
    /// <summary>
    /// The settings (Core.Setting) as the engine creates and uses them, each test under registry keys of
    /// its own that it deletes afterwards. Saving a connection saves every live setting of the
    /// process (BaseSetting's static set), so these run apart from the other tests that create
    /// settings (the login's and the start's, in the same collection).
    /// </summary>
    [Collection("ConnectionParams")]
    public class SettingTests : IDisposable
    {
        /// <summary>
        /// Paths handed out by NewRegPath. Dispose deletes each tree, whether or not the test
        /// created it.
        /// </summary>
        private readonly List<string> _regPaths = new List<string>();
        /// <summary>
        /// Settings handed out by NewFutureSetting. A setting a test has already disposed is still
        /// in this list and gets disposed again in Dispose.
        /// </summary>
        private readonly List<BaseSetting> _settings = new List<BaseSetting>();
        /// <summary>
        /// A temporary folder for each test instance, used as the settings' log folder. It is
        /// deleted only if something created it.
        /// </summary>
        private readonly string _logDir = Path.Combine(Path.GetTempPath(), "Concord64Tests_" + Guid.NewGuid().ToString("N"));

        private string NewRegPath()
        {
            string path = @"Software\Concord64Tests\Setting_" + Guid.NewGuid().ToString("N");
            _regPaths.Add(path);
            return path;
        }

        private FutureSetting NewFutureSetting(string regPath)
        {
            // The setting reads whatever is already stored under regPath. That is how the second
            // setting in the save test and the setting in the older-text test get their data.
            var setting = new FutureSetting(MCKind.TraderServer, regPath, "測試", _logDir);
            _settings.Add(setting);
            return setting;
        }

        public void Dispose()
        {
            // Settings are disposed before their keys are deleted.
            foreach (var setting in _settings) setting.Dispose();
            foreach (var path in _regPaths) Registry.CurrentUser.DeleteSubKeyTree(path, false);
            if (Directory.Exists(_logDir)) Directory.Delete(_logDir, true);
        }

        [Fact]
        public void FutureSettingSavedAndLoadedGivesBackItsLists()
        {
            string regPath = NewRegPath();
            var setting = NewFutureSetting(regPath);
            // A connection whose fields are all set, so every field can be compared after the
            // reload.
            setting.BrokerConnectInformations.Add(new BrokerConnectInformation { Broker = "康和期貨", ConnectID = "A123456789", ConnectPwd = "pwd", ConnectHost = "host", Enable = true, TimeJobs = "0830~1400" });
            // The group name comes first, then the group fields in brackets, then a symbol setting
            // after "|". The asserts below show how these read back: AutoMarketOrderMode=2 becomes
            // Enable_Execute_And_Modify, LimitOrder=2 becomes Allowance, and the text between the
            // $ signs of SymbolMod becomes the switch-month mode.
            setting.OrderGroupList.FromString("預設[AutoMarketOrderMode=2,AutoMarketSeconds=5|MasterSymbol=TXF1,SymbolMod=TXF.$近月$,Market=2,LimitOrder=2,AllowancePoint=3,DayTrade=True,MultiplePrice=1.5]");
            // Each account is followed by its multiple quantity after "=". The trailing "|" adds
            // no third account, as the Count of 2 below confirms.
            setting.OrderAccountList.FromString("群組A[F020000-1234567-=2|F020000-7654321-=1|]");
            setting.Common.DisconnectDeny = true;
            setting.Common.WashPriceRange = 40;
            // A month group is given as its switch time, its old month and its new month.
            setting.SwitchMonthGroupList["近月"] = new SwitchMonthGroup("2026/12/16 13:45,2026/12,2027/01");
            setting.SaveRegistry();
            // Disposed before the second setting opens the same path, so the load sees only what
            // SaveRegistry wrote.
            setting.Dispose();

            var loaded = NewFutureSetting(regPath);
            var info = loaded.BrokerConnectInformations.Single();
            Assert.Equal(new[] { "康和期貨", "A123456789", "pwd", "host", "0830~1400" }, new[] { info.Broker, info.ConnectID, info.ConnectPwd, info.ConnectHost, info.TimeJobs });
            Assert.True(info.Enable);
            // BrokerKey joins the broker and the ID with an underscore.
            Assert.Equal("康和期貨_A123456789", info.BrokerKey);

            // Group and symbol settings are looked up by the names given in the saved string.
            OrderGroup group = loaded.OrderGroup("預設");
            Assert.Equal(EAutoMarketOrderMode.Enable_Execute_And_Modify, group.AutoMarketOrderMode);
            Assert.Equal(5, group.AutoMarketSeconds);
            OrderSetting orderSetting = loaded.OrderSetting("預設", "TXF1");
            Assert.Equal("近月", orderSetting.SymbolMod.Modes[SymbolSettingType.SwitchMonth]);
            Assert.Equal(LimitOrderType.Allowance, orderSetting.LimitOrder);
            Assert.Equal(3, orderSetting.AllowancePoint);
            Assert.True(orderSetting.DayTrade);
            Assert.Equal(1.5, orderSetting.MultiplePrice);

            Assert.Equal(2, loaded.OrderAccountGroup("群組A")["F020000-1234567-"].MultipleQty);
            Assert.Equal(2, loaded.OrderAccountGroup("群組A").Count);
            Assert.True(loaded.Common.DisconnectDeny);
            Assert.Equal(40, loaded.Common.WashPriceRange);
            Assert.Equal("2027/01", loaded.SwitchMonthGroupList["近月"].Single().NewMonth);
            Assert.Equal(SettingType.Futures, loaded.Type);
            // The month group is stored as a value named after the group, under
            // Futures\SwitchMonth.
            Assert.NotNull(Registry.CurrentUser.OpenSubKey(regPath + @"\Futures\SwitchMonth").GetValue("近月"));
        }

        [Fact]
        public void ConnectionsInTheOlderTextFormAreRead()
        {
            string regPath = NewRegPath();
            // Writes the older text straight into the Connect value: "|" separates connections and
            // "," separates fields. The second connection leaves out Pwd, Host and TimeJobs and is
            // still read.
            Registry.CurrentUser.CreateSubKey(regPath + @"\Futures").SetValue("Connect", "Broker=康和期貨,ID=A1,Pwd=p,Host=h,Enable=True,TimeJobs=|Broker=康和期貨,ID=A2,Enable=False");
            var setting = NewFutureSetting(regPath);
            Assert.Equal(new[] { "A1", "A2" }, setting.BrokerConnectInformations.Select(o => o.ConnectID));
            Assert.Equal(new[] { true, false }, setting.BrokerConnectInformations.Select(o => o.Enable));
        }

        [Fact]
        public void OrderTypeRulesWashAndAllowanceByPriceType()
        {
            // MarketOrder and LimitOrder are set to the price handling that the asserts expect.
            // AutoMarket gives allowance only, Market gives wash only, Allowance on stop gives
            // both, and Normal gives neither. No property is set for PT_MarketLimit, and it gives
            // neither.
            var setting = new OrderSetting { MarketOrder = MarketOrderType.AutoMarket, LimitOrder = LimitOrderType.Market, StopOrder = StopOrderType.Allowance, StopLimitOrder = StopLimitOrderType.Normal };
            var results = new[] { OrderPType.Market, OrderPType.Limit, OrderPType.Stop, OrderPType.StopLimit, OrderPType.PT_MarketLimit }.Select(ptype =>
            {
                setting.GetOrderType(ptype, out bool wash, out bool allowance);
                return Tuple.Create(wash, allowance);
            });
            // Each tuple is (wash, allowance), one per price type, in the order listed above.
            Assert.Equal(new[] { Tuple.Create(false, true), Tuple.Create(true, false), Tuple.Create(true, true), Tuple.Create(false, false), Tuple.Create(false, false) }, results);
        }

        [Fact]
        public void SymbolModReadsItsModesBetweenTheirCharacters()
        {
            // A mode is the text between a pair of its marker characters: $ for the switch month
            // and # for the strike price. The trailing "C" lies outside both pairs.
            var mod = new SymbolMod("TXO.$近月$.#ATM+1#C", false);
            Assert.Equal("近月", mod.Modes[SymbolSettingType.SwitchMonth]);
            Assert.Equal("ATM+1", mod.Modes[SymbolSettingType.StrikePrice]);
            // A plain month symbol has no markers, so it has no modes.
            Assert.Empty(new SymbolMod("TXF.202612", false).Modes);
            // A $ with no closing $ gives no mode at all.
            Assert.Empty(new SymbolMod("TXF.$近月", false).Modes);
            // With true, the whole string becomes the group symbol.
            Assert.Equal("組合A", new SymbolMod("組合A", true).Modes[SymbolSettingType.GroupSymbol]);
        }

        [Fact]
        public void RolloverFindsTheNewMonthAcrossTheYearEnd()
        {
            var list = new SwitchMonthGroupList();
            // Two rollovers: 2026/11 to 2026/12, then 2026/12 to 2027/01.
            list.FromString("近月[2026/11/18 13:45,2026/11,2026/12|2026/12/16 13:45,2026/12,2027/01]");
            // From 202612 the new month is 2027/01, across the year end. From 202611 it is 202612.
            Assert.Equal("TXF.202701", list.SwitchSymbol("TXF", 202612, "近月"));
            Assert.Equal("TXF.202612", list.SwitchSymbol("TXF", 202611, "近月"));
            Assert.Equal(new DateTime(2026, 12, 16, 13, 45, 0), list.FindSymbolSwitchMonth("近月", 202612).SwitchTime);
            // No entry has 202701 as its old month, so there is nothing to switch to.
            Assert.Null(list.SwitchSymbol("TXF", 202701, "近月"));
            Assert.Null(list.FindSymbolSwitchMonth("遠月", 202612));
            // Month 13 in the switch time makes the constructor throw FormatException.
            Assert.Throws<FormatException>(() => new SwitchMonthGroup("2026/13/16,2026/12,2027/01"));
        }

        [Fact]
        public void StrikePriceModeFindsTheNearestStrikeAndMovesIt()
        {
            // Strikes lie every 50 points.
            var mode = new StrikePriceMode("Step=50");
            double price = 17033;
            // 17033 lies between 17000 and 17050. It is 17 points from 17050 and 33 points from
            // 17000, so 17050 is taken.
            Assert.True(mode.Find(ref price, 0));
            Assert.Equal(17050, price);
            price = 17033;
            // Offset -2 moves two steps down from 17050: 17050 - 2 × 50 = 16950.
            Assert.True(mode.Find(ref price, -2));
            Assert.Equal("16950", mode.ToTwNormal(price));
            price = 0;
            // A price of 0 finds no strike and returns false.
            Assert.False(mode.Find(ref price, 0));
        }

        [Fact]
        public void InventoryFollowsAddsKeyChangesAndFillsAndIsSaved()
        {
            string regPath = NewRegPath();
            var setting = NewFutureSetting(regPath);
            var acc = AccRec.FetchAccRec("F020000-1111111-");
            // The MarketType and CommodityCategory given here are the ones used for every
            // inventory symbol in these tests.
            var symbol = new Symbol("TXF.202612", null, MarketType.TWFuture, CommodityCategory.TX);
            setting.SetInventory(acc, symbol, InventoryKind.Futures, 2);
            InventoryState state = setting.GetInventoryState(acc.AccKey, "TXF.202612", InventoryKind.Futures);
            // The key joins the account key, the symbol and a final "0" field with "/".
            Assert.Equal("F020000-1111111-/TXF.202612/0", state.Key);

            var other = AccRec.FetchAccRec("F020000-2222222-");
            // Moves the same state object under the other account. The old key then finds nothing,
            // and the RealQuantity check below is made on this same object.
            setting.ChangeInventoryKey(state, other, symbol, InventoryKind.Futures);
            Assert.Null(setting.GetInventoryState(acc.AccKey, "TXF.202612", InventoryKind.Futures));

            // -2 takes the 2 set above down to 0. The fill for MXF creates a second entry.
            setting.UpdateInventory(other, symbol, InventoryKind.Futures, -2);
            setting.UpdateInventory(other, new Symbol("MXF.202612", null, MarketType.TWFuture, CommodityCategory.TX), InventoryKind.Futures, 1);
            Assert.Equal(0, state.RealQuantity);
            var key = Registry.CurrentUser.OpenSubKey(regPath + @"\Futures\InventoryGroup");
            // Every entry is a value under Futures\InventoryGroup, named by its key. Updates write
            // to it, and the entry at 0 stays until ClearEmptyInventory runs.
            Assert.Equal(new[] { "F020000-2222222-/MXF.202612/0", "F020000-2222222-/TXF.202612/0" }, key.GetValueNames().OrderBy(o => o));

            // Drops entries with 0 quantity from both the list and the registry.
            setting.ClearEmptyInventory();
            Assert.Equal(new[] { "F020000-2222222-/MXF.202612/0" }, setting.InventoryGroup.InventoryList.Select(o => o.Key));
            Assert.Equal(new[] { "F020000-2222222-/MXF.202612/0" }, Registry.CurrentUser.OpenSubKey(regPath + @"\Futures\InventoryGroup").GetValueNames());
        }

        [Fact]
        public void AlarmManagerPassesAndRefusesOrders()
        {
            var setting = NewFutureSetting(NewRegPath());
            string message = null;
            // The handler keeps only the latest message, so each assert reads the refusal just
            // made.
            setting.AlarmManager.OnAlarmMsg += (id, accts, s, order, accounts, msg) => message = msg;
            // Turns the alarm on, with at most 5 per order and at most 2 rejects.
            setting.AlarmSetting.FromString("Enable=True,MaxOrderQuantity=5,MaxRejectCount=2");
            string[] accs = { "F020000-1111111-", "F020000-2222222-" };
            // 5 is at the limit and passes. 6 is over it, is refused, and the message names the
            // limit.
            Assert.True(setting.AlarmManager.CheckOrder(1, "預設", accs, 5));
            Assert.False(setting.AlarmManager.CheckOrder(2, "預設", accs, 6));
            Assert.Contains("超過警示上限5", message);

            // Two rejects for the second account reach the limit of 2. The next order of that
            // group is refused and names the account, while a group with another name still
            // passes.
            setting.AlarmManager.UpdateRejectOrder("預設", accs[1]);
            setting.AlarmManager.UpdateRejectOrder("預設", accs[1]);
            Assert.False(setting.AlarmManager.CheckOrder(3, "預設", accs, 1));
            Assert.Contains(accs[1], message);
            Assert.True(setting.AlarmManager.CheckOrder(4, "其他", accs, 1));
        }

        [Fact]
        public void MailSenderZipsTheLogFolderAndMailsIt()
        {
            string regPath = NewRegPath();
            string logDir = Path.Combine(_logDir, "upload");
            Directory.CreateDirectory(logDir);
            // One small log file, so the zip has something to hold.
            File.WriteAllText(Path.Combine(logDir, "PELRATOR_x64_20261216.log"), "log line");
            // A local SMTP server on a free port. It stops when disposed.
            using (var server = SimpleSmtpServer.Start())
            {
                var root = Registry.CurrentUser.CreateSubKey(regPath);
                root.SetValue("MailHost", "127.0.0.1");
                root.SetValue("MailPort", server.Configuration.Port);
                root.SetValue("MailTo", "support@localhost");
                // Points the global application registry path at the key holding the mail host,
                // port and recipient just written.
                Core.GlobalData.GlobalData.GetInstance().ApplicationRegPath = regPath;

                var sender = new MailSender();
                sender.setMailSender("王小明", "0912", "user@localhost", "業務", 1, MCKind.TraderServer, "請協助", false, logDir, "測試", new Type[0], null, true, true);
                // The zip is made first and then sent. The message each call returns serves as the
                // failure text.
                Assert.True(sender.zipFile_App(out string zipMessage), zipMessage);
                Assert.True(sender.sendMail_APP(out string message), message);

                // Mail arrives at the server asynchronously, so the test polls until one mail has
                // been received.
                Assert.True(TestWait.Until(() => server.ReceivedEmailCount == 1));
                var mail = server.ReceivedEmail[0];
                Assert.Equal("support@localhost", mail.ToAddresses.Single().Address);
                // The zip goes out as an attachment whose part headers name a .zip file.
                Assert.Contains(mail.MessageParts, o => o.HeaderData.Contains(".zip"));
            }
        }

        [Fact]
        public void RolloverClosesTheOldMonthAndOpensTheNewOne()
        {
            string key = Guid.NewGuid().ToString("N");
            // Host, ID and account number all come from one GUID, so repeated runs never share a
            // login: the ID is "A" plus the first 9 hex digits, and the account number is the next
            // 7.
            string host = "tradeapitest." + key, id = "A" + key.Substring(0, 9), accNo = key.Substring(9, 7);
            var server = FutureServer.Open(host);
            server.AddLogin(id, "pwd", new AccountInfo("F020000", accNo, "王小明"));
            // A certificate for the ID, valid for a year from today.
            CertStore.Add(id, DateTime.Today.AddYears(1));
            server.SetPrice("TXF.202612", 17000);
            // Prices for both months, so the orders closing the old month and opening the new one
            // can be priced.
            server.SetPrice("TXF.202701", 17050);
            var broker = new ConcordBroker.ConcordBroker();
            broker.Init("康和期貨");
            broker.Connect(new BrokerConnectInformation { Broker = "康和期貨", ConnectHost = host, ConnectID = id, ConnectPwd = "pwd" });
            Assert.True(TestWait.Until(() => broker.IsConnected));
            AccRec acc = broker.AccRecs.Single();

            var setting = NewFutureSetting(NewRegPath());
            setting.MakeAllOrderAccountList(broker);
            setting.SwitchInventoryGroup.FromString("Account=" + acc.AccKey + ",Symbol=TXF,SwitchMode=0,MonthModel=近月");
            // The switch time is a day in the past, so the rollover from 2026/12 to 2027/01 is
            // already due.
            setting.SwitchMonthGroupList["近月"] = new SwitchMonthGroup(DateTime.Now.AddDays(-1).ToString("yyyy/MM/dd HH:mm") + ",2026/12,2027/01");
            var sent = new System.Collections.Concurrent.ConcurrentQueue<Order>();
            // Only orders that the broker acknowledged are recorded.
            broker.OnOrderReply += (flag, order, msg, qty) => { if (flag == OrderReplyFlag.OrderOk) sent.Enqueue(order); };
            // As the engine hands on each fill.
            broker.OnDealReply += (flag, order, deal, msg) => setting.UpdateInventory(order.AccRec, order.Symbol, InventoryKind.Futures,
                order.O_Side1 == OrderSide.Sell ? -deal.ThisQty : deal.ThisQty, order);
            // 2 lots held in the old month are what the rollover acts on.
            setting.SetInventory(acc, new Symbol("TXF.202612", null, MarketType.TWFuture, CommodityCategory.TX), InventoryKind.Futures, 2);

            // Pumps the message queue on each poll. The wait ends when both orders are
            // acknowledged and the quantities sum to 2, which is 0 in the old month and 2 in the
            // new one.
            Assert.True(TestWait.Until(() => { Application.DoEvents(); return sent.Count == 2 && setting.InventoryGroup.InventoryList.Sum(o => o.RealQuantity) == 2; }));
            // The old month is covered by selling 2, and the new month is opened by buying 2, in
            // that order.
            Assert.Equal(new[] { "TXF.202612 Sell 2 Cover", "TXF.202701 Buy 2 New" }, sent.Select(o => string.Join(" ", o.Symbol.M_Code, o.O_Side1, o.O_Quantity, o.O_EType)));
            Assert.Equal(2, setting.GetInventoryState(acc.AccKey, "TXF.202701", InventoryKind.Futures).RealQuantity);
            // The old month's entry returns to Ready once it has been covered.
            Assert.Equal(EProcessState.Ready, setting.GetInventoryState(acc.AccKey, "TXF.202612", InventoryKind.Futures).ProcessState);
            broker.Dispose();
        }

        [Fact]
        public void BrokerConnectFormSavesTimeJobsAndSyncsThemToTheOtherSettings()
        {
            // A setting created and disposed before the form opens. The save below runs with it
            // having existed in the process.
            var disposed = NewFutureSetting(NewRegPath());
            disposed.Dispose();
            var peer = NewFutureSetting(NewRegPath());
            string regPath = NewRegPath();
            var setting = NewFutureSetting(regPath);
            // Both settings hold the same two connections, A1 and A2, with empty time jobs.
            foreach (var s in new[] { peer, setting })
            {
                s.BrokerConnectInformations.Add(new BrokerConnectInformation { Broker = "康和期貨", ConnectID = "A1", TimeJobs = "" });
                s.BrokerConnectInformations.Add(new BrokerConnectInformation { Broker = "康和期貨", ConnectID = "A2", TimeJobs = "" });
            }

            using (var form = new Core.Setting.Future.Forms.BrokerConnectForm(setting, BrokerManager.Manager.FutureTypeInfos))
            {
                form.Show();
                Application.DoEvents();
                var grid = (DataGridView)form.Controls.Find("dgvConnect", true).Single();
                // Rows follow the order the connections were added: A1, then A2.
                grid.Rows[0].Cells["TimeJobs"].Value = "0845~1345";
                // A window that runs past midnight is also saved and synced.
                grid.Rows[1].Cells["TimeJobs"].Value = "1500~0500";
                ((Button)form.Controls.Find("btnSave", true).Single()).PerformClick();
            }

            string saved = (string)Registry.CurrentUser.OpenSubKey(regPath + @"\Futures").GetValue("Connect");
            // The save writes Connect as JSON, unlike the older text read by
            // ConnectionsInTheOlderTextFormAreRead.
            Assert.Contains("\"TimeJobs\":\"0845~1345\"", saved);
            // every edited connection's time jobs reach the other settings
            Assert.Equal(new[] { "0845~1345", "1500~0500" }, peer.BrokerConnectInformations.Select(o => o.TimeJobs));
        }

        [Fact]
        public void TheConnectionStateFormHidesOnTheUsersCloseAndClosesOnShutdown()
        {
            var setting = NewFutureSetting(NewRegPath());
            using (var form = new Core.Setting.Future.Forms.BrokerConnectStateForm(setting))
            {
                // OnFormClosing is protected on Form, so reflection calls it directly with chosen
                // reasons, without closing the form.
                var onClosing = typeof(Form).GetMethod("OnFormClosing", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
                var user = new FormClosingEventArgs(CloseReason.UserClosing, false);
                var shutdown = new FormClosingEventArgs(CloseReason.WindowsShutDown, false);
                onClosing.Invoke(form, new object[] { user });
                onClosing.Invoke(form, new object[] { shutdown });
                // A close by the user is cancelled, while a Windows shutdown is let through.
                Assert.True(user.Cancel);
                Assert.False(shutdown.Cancel);
            }
        }

        [Fact]
        public void TheWashStateFormListsAModelWithoutADirection()
        {
            var setting = NewFutureSetting(NewRegPath());
            // The model is given no direction.
            setting.OnBeginWashOrder(7, new WashParamViewModel { OrderID = 7, Symbol = "TXF1", Qty = 1, Price = 17000 });
            Exception thrown = null;
            // Exceptions thrown in UI handlers go to Application.ThreadException rather than to
            // the test. This handler captures the exception so the assert can see it.
            System.Threading.ThreadExceptionEventHandler onError = (s, e) => thrown = e.Exception;
            Application.ThreadException += onError;
            try
            {
                using (var form = new WashStateForm(setting, "洗價狀態視窗"))
                {
                    form.Reload();
                    Application.DoEvents();
                    var list = (ListView)form.Controls.Find("WashState_ListView", true).Single();
                    Assert.Null(thrown);
                    // The row's text is the order ID.
                    Assert.Equal("7", list.Items.Cast<ListViewItem>().Single().Text);
                }
            }
            finally
            {
                Application.ThreadException -= onError;
            }
        }

        [Fact]
        public void MultiplePriceIsReadBackUnderADecimalCommaCulture()
        {
            var culture = System.Threading.Thread.CurrentThread.CurrentCulture;
            // de-DE uses a comma as its decimal separator, so 1.5 written or read by the culture
            // would appear as "1,5".
            System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
            try
            {
                var saved = new Core.Setting.SymbolGroup.SymbolSetting { SymbolMod = new SymbolMod("TXF1", false), OrderQuantity = 2, MultiplePrice = 1.5 };
                var loaded = new Core.Setting.SymbolGroup.SymbolSetting();
                loaded.FromString(saved.ToSerialize());
                Assert.Equal(1.5, loaded.MultiplePrice);
                // A string written with a dot, as it would be under another culture.
                loaded.FromString("SymbolMod=TXF1,Quantity=2,Market=0,Cate=0,MultiplePrice=2.5");
                Assert.Equal(2.5, loaded.MultiplePrice);
            }
            finally
            {
                // Restored so that later tests on this thread see the original culture.
                System.Threading.Thread.CurrentThread.CurrentCulture = culture;
            }
        }

        [Fact]
        public void TheMonthRefreshRunsWhileTheMonthGroupsAreReloaded()
        {
            var setting = NewFutureSetting(NewRegPath());
            // 20 groups, each with two rollovers that end with the new month 2021/01.
            string groups = string.Concat(Enumerable.Range(0, 20).Select(i => "月" + i + "[2020/11/18 13:45,2020/11,2020/12|2020/12/16 13:45,2020/12,2021/01]"));
            // The reload runs 3000 times on a worker thread while the test thread keeps
            // refreshing. Neither side may throw.
            var reload = System.Threading.Tasks.Task.Run(() => { for (int i = 0; i < 3000; i++) setting.SwitchMonthGroupList.FromString(groups); });
            while (!reload.IsCompleted) setting.UpdateCurrentOrderSettingSymbol();
            reload.Wait();
            // One refresh after the reloads have finished, so the last state is read.
            setting.UpdateCurrentOrderSettingSymbol();
            Assert.True(setting.TryGetSwitchMonthModeYM("月19", out string ym));
            // The latest switch time, 2020/12/16 13:45, has passed, so the new month 2021/01 is
            // expected, which reads back as "2101".
            Assert.Equal("2101", ym);
        }
    }
}
