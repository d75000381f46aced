using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Concord.API.Future.Client;
using Core.BaseBroker;
using Core.MCOrderInterface;
using Core.PELRATOR;
using Core.Setting;
using Core.Setting.BrokerConnect;
using Microsoft.Win32;
using Xunit;

namespace Concord64.Tests
{
    /// <summary>
    /// The engine (PELRATOR) as the start creates it, on a registry path and a folder of the test's
    /// own: the futures module with one enabled connection to a broker stand-in of its own (one
    /// login with its certificate and one account), the order group Group with the symbol Symbol
    /// (Commodity at the broker), ConcordBroker registered. The engine lives on a thread that pumps
    /// WinForms messages; its reports are collected. Derived classes join
    /// [Collection(nameof(ConnectionParams))]: the engine changes process-wide GlobalData.
    /// </summary>
    public abstract class EngineTestBase : IDisposable
    {
        protected const string Commodity = "TXF.202612";
        protected const string Symbol = "TXF1";
        protected const string Group = "測試";
        protected const string Exchange = "TAIFEX";
        protected readonly string RegPath = @"Software\Concord64Tests\Engine_" + Guid.NewGuid().ToString("N");
        protected readonly string LogPath = Path.Combine(Path.GetTempPath(), "Concord64Tests_Engine_" + Guid.NewGuid().ToString("N"));
        protected readonly string Host = "tradeapitest." + Guid.NewGuid().ToString("N");
        protected readonly string LoginID = "E" + Guid.NewGuid().ToString("N").Substring(0, 9);
        protected readonly string AccKey;
        protected readonly FutureServer Server;
        protected PELRATOR Engine;

        protected readonly ConcurrentQueue<(StateFlag flag, string message)> BrokerStates = new ConcurrentQueue<(StateFlag, string)>();
        protected readonly ConcurrentQueue<(string broker, string[] accounts)> AccountLists = new ConcurrentQueue<(string, string[])>();
        protected readonly ConcurrentQueue<(MasterOrderState state, int id, string orderNo, double price, string message)> OrderReplies = new ConcurrentQueue<(MasterOrderState, int, string, double, string)>();
        protected readonly ConcurrentQueue<(MasterOrder master, string orderNo, DealReplyData deal)> DealReplies = new ConcurrentQueue<(MasterOrder, string, DealReplyData)>();
        protected readonly ConcurrentQueue<(RpInventory[] inventories, BrokerWrapper broker)> InventoryReplies = new ConcurrentQueue<(RpInventory[], BrokerWrapper)>();
        protected readonly ConcurrentQueue<(Order[] orders, BrokerWrapper broker)> OrderQueryReplies = new ConcurrentQueue<(Order[], BrokerWrapper)>();

        private Control _pump;

        protected EngineTestBase()
        {
            if (!BrokerManager.Manager.FutureTypeInfos.Any(o => o.Type == typeof(ConcordBroker.ConcordBroker)))
                BrokerManager.Manager.RegisterFutureBroker(typeof(ConcordBroker.ConcordBroker));
            string accNo = Guid.NewGuid().ToString("N").Substring(0, 7);
            AccKey = "F020000-" + accNo + "-";
            Server = FutureServer.Open(Host);
            Server.AddLogin(LoginID, "pwd", new AccountInfo("F020000", accNo, "王小明"));
            CertStore.Add(LoginID, DateTime.Today.AddYears(1));
        }

        /// <summary>
        /// Saves the settings (setup may change them), then creates the engine on its own thread.
        /// </summary>
        protected void CreateEngine(Action<FutureSetting> setup = null)
        {
            var setting = new FutureSetting(MCKind.TraderServer, RegPath, "測試", LogPath);
            setting.BrokerConnectInformations.Add(new BrokerConnectInformation { Broker = "康和期貨", ConnectID = LoginID, ConnectPwd = "pwd", ConnectHost = Host, Enable = true });
            setting.OrderGroupList.FromString(Group + "[|MasterSymbol=" + Symbol + ",SymbolMod=" + Commodity + ",DayTrade=True]");
            setup?.Invoke(setting);
            setting.SaveRegistry();
            setting.Dispose();
            using (var key = Registry.CurrentUser.CreateSubKey(RegPath)) key.SetValue("Futures", "1");

            var created = new ManualResetEventSlim();
            Exception error = null;
            new Thread(() =>
            {
                try
                {
                    _pump = new Control();
                    _pump.CreateControl();
                    Engine = new PELRATOR(MCKind.TraderServer, new[] { ETradeModule.Futures }, RegPath, "<ALLOW_KEY>", "ORDER_CH", LogPath);
                    Engine.OnBrokerState += (flag, message) => BrokerStates.Enqueue((flag, message));
                    Engine.OnAccountList += (broker, accounts, message) => AccountLists.Enqueue((broker, accounts));
                    Engine.OnOrderReply += (state, id, orderNo, price, trigger, message) => OrderReplies.Enqueue((state, id, orderNo, price, message));
                    Engine.OnDealReply += (master, orderNo, deal, message) => DealReplies.Enqueue((master, orderNo, deal));
                    Engine.OnQueryInventoryReply += (inventories, broker) => InventoryReplies.Enqueue((inventories, broker));
                    Engine.OnQueryOrderReply += (orders, broker) => OrderQueryReplies.Enqueue((orders, broker));
                }
                catch (Exception e)
                {
                    error = e;
                }
                created.Set();
                if (error == null) Application.Run();
            }) { IsBackground = true }.Start();
            Assert.True(created.Wait(60000));
            if (error != null) throw error;
        }

        /// <summary> Runs the action on the engine's thread, as the host's calls come. </summary>
        protected void OnEngineThread(Action action)
        {
            _pump.Invoke(action);
        }

        /// <summary>
        /// Behind the permission check: waits for the stand-in's refusal of the login's ID (a later
        /// one would disconnect every broker), hands the engine the result that a passed check gives
        /// for that ID, and waits until the broker is connected.
        /// </summary>
        protected void PassCheck()
        {
            Assert.True(TestWait.Until(() => BrokerStates.SkipWhile(s => s.flag != StateFlag.Wait).Any(s => s.message?.StartsWith("下單機驗證失敗") == true)));
            typeof(PELRATOR).GetMethod("VerifyApi_OnLogonState", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(Engine, new object[] { "", "", LoginID, 5, "" });
            Assert.True(TestWait.Until(() => BrokerStates.Any(s => s.flag == StateFlag.Connected)));
        }

        /// <summary> PlaceOrder on the group's symbol for the account, with an ID from GetMCOrderID (or the one given). </summary>
        protected int Place(OrderPType ptype, BuySell side, double price, double trigger, int qty, int id = 0)
        {
            if (id == 0) id = Engine.GetMCOrderID();
            Assert.True(Engine.PlaceOrder(id, AccKey, Exchange, Symbol, Group, ptype, TimeInForce.Rod, side, OrderEType.New, price, trigger, qty));
            return id;
        }

        protected bool WaitReply(int id, MasterOrderState state, int timeoutMs = 10000)
        {
            return TestWait.Until(() => OrderReplies.Any(r => r.id == id && r.state == state), timeoutMs);
        }

        public void Dispose()
        {
            if (Engine != null) Engine.Dispose();
            _pump?.BeginInvoke(new Action(Application.ExitThread));
            Registry.CurrentUser.DeleteSubKeyTree(RegPath, false);
            // the broker's worker logs its end after Dispose; the logger writes every 500 ms
            Thread.Sleep(1000);
            try { Directory.Delete(LogPath, true); } catch (IOException) { }
        }
    }
}
