using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using ATPluginInterface;
using Concord.API.Future.Client;
using Core.BaseImplMCTP;
using Core.BaseImplMCTP.OEM;
using Core.BaseBroker;
using Core.Setting;
using Core.Setting.BrokerConnect;
using Core.Setting.Future.Forms;
using Core.Setting.Future.SwitchMonth;
using DalteZa;
using DataFeedStub;
using libOrderVerifyApi;
using MCTP.Concord;
using Microsoft.Win32;
using RegistryKeyRepository;
using Xunit;

namespace Concord64.Tests
{
    /// <summary>
    /// The start: ImplMCTP created as the host creates it (on a UI thread of the host's, with a
    /// message loop), set up as a passed login leaves it, connected through the host's callback.
    /// One plug-in serves the class (each engine costs ~20 s under Mono). ImplMCTP's registry key is
    /// a constant: its values are saved before and put back after; the data-feed login, the broker's
    /// trade host, the datafeed's pipe and the log folder are the test's own.
    /// </summary>
    [Collection(nameof(ConnectionParams))]
    public class ImplMCTPTests : IClassFixture<ImplMCTPTests.HostedPlugin>
    {
        /// <summary>
        /// Account joins the two parts given to the fixture's AccountInfo with dashes, the same
        /// form as the engine tests' account key. Commodity is the broker's code for Symbol,
        /// matching the order group written into the registry.
        /// </summary>
        private const string Account = "F020000-7654321-", Exchange = "TAIFEX", Symbol = "TXF1", Commodity = "TXF.202612";

        /// <summary>
        /// Shared by all tests, so orders and callback entries pile up across tests; assertions
        /// therefore look for a specific order ID, never for counts.
        /// </summary>
        private readonly HostedPlugin _host;

        public ImplMCTPTests(HostedPlugin host)
        {
            _host = host;
        }

        /// <summary> A registry key's values and subkeys, to put back as they were </summary>
        private sealed class KeySnapshot
        {
            /// <summary>
            /// The root of the snapshot; Restore deletes the whole tree under it, so anything added
            /// below it afterwards is lost.
            /// </summary>
            private readonly string _path;
            /// <summary>
            /// Every key path in depth-first order, parents before their subkeys, so Restore can
            /// recreate keys that hold no values as well.
            /// </summary>
            private readonly List<string> _keys = new List<string>();
            /// <summary>
            /// Each value's key path, name, data and kind; keeping the kind lets SetValue write
            /// back the same registry type, so a DWORD stays a DWORD rather than becoming a string.
            /// </summary>
            private readonly List<Tuple<string, string, object, RegistryValueKind>> _values = new List<Tuple<string, string, object, RegistryValueKind>>();

            public KeySnapshot(string path)
            {
                _path = path;
                // If the key is absent nothing is recorded, and Restore then only deletes what was
                // created meanwhile, leaving no key.
                using (RegistryKey key = Registry.CurrentUser.OpenSubKey(path))
                    if (key != null) Read(key, path);
            }

            private void Read(RegistryKey key, string path)
            {
                _keys.Add(path);
                foreach (string name in key.GetValueNames())
                    _values.Add(Tuple.Create(path, name, key.GetValue(name), key.GetValueKind(name)));
                // Recurses into each subkey with its path joined by a backslash; each subkey
                // handle is closed once its subtree is read.
                foreach (string sub in key.GetSubKeyNames())
                    using (RegistryKey subKey = key.OpenSubKey(sub)) Read(subKey, path + "\\" + sub);
            }

            public void Restore()
            {
                // Passing false means no exception is thrown when the key is already absent.
                Registry.CurrentUser.DeleteSubKeyTree(_path, false);
                // Keys are recreated before any values are written; Close releases the handle that
                // CreateSubKey returns.
                foreach (string path in _keys) Registry.CurrentUser.CreateSubKey(path).Close();
                foreach (var v in _values)
                    using (RegistryKey key = Registry.CurrentUser.CreateSubKey(v.Item1)) key.SetValue(v.Item2, v.Item3, v.Item4);
            }
        }

        /// <summary> The host's callback: every report, in order </summary>
        public class HostCallback : IMTPA_BrokerCallback
        {
            /// <summary>
            /// Entries read "connected:message", for example "False:" followed by the message, so
            /// tests match on a "True" prefix or on the message text.
            /// </summary>
            public readonly ConcurrentQueue<string> Connections = new ConcurrentQueue<string>();
            /// <summary>
            /// Pairs of (orderID, status) in arrival order; an order normally appears several times
            /// as its status changes.
            /// </summary>
            public readonly ConcurrentQueue<Tuple<int, MTPA_OrdrsStatus>> Statuses = new ConcurrentQueue<Tuple<int, MTPA_OrdrsStatus>>();
            /// <summary>
            /// Tuples of (orderID, fill price, quantity), compared by value in the tests' Contains
            /// checks.
            /// </summary>
            public readonly ConcurrentQueue<Tuple<int, double, int>> Fills = new ConcurrentQueue<Tuple<int, double, int>>();

            public void OnConnectionState(bool connected, string message) { Connections.Enqueue(connected + ":" + message); }
            /// <summary>
            /// Accounts and positions are not recorded; no test reads them.
            /// </summary>
            public void OnAccounts(string[] accounts) { }
            public void OnOrderStatus(int orderID, MTPA_OrdrsStatus status, double price, double stopPrice, string message) { Statuses.Enqueue(Tuple.Create(orderID, status)); }
            public void OnOrderFilled(int orderID, double price, int quantity) { Fills.Enqueue(Tuple.Create(orderID, price, quantity)); }
            public void OnPosition(string account, string symbol, int quantity) { }

            /// <summary>
            /// Tuple equality is by value, so a freshly built tuple matches an enqueued one.
            /// ConcurrentQueue.Contains enumerates a snapshot, so it can run while the plug-in's
            /// threads keep enqueuing.
            /// </summary>
            public bool Has(int orderId, MTPA_OrdrsStatus status) { return Statuses.Contains(Tuple.Create(orderId, status)); }
        }

        /// <summary>
        /// The stand-ins set up as their servers would be, the settings a passed login saves (through
        /// the login's own save methods) and the user's trading mode; the plug-in created on a host
        /// thread and connected. The refusal is kept for the first test; then the passed result is
        /// handed to the engine, as the engine's tests do, and the broker connects.
        /// </summary>
        public sealed class HostedPlugin : IDisposable
        {
            /// <summary>
            /// Field initializers run before the constructor body, so the snapshot holds the key as
            /// it was before the fixture writes to it.
            /// </summary>
            private readonly KeySnapshot _saved = new KeySnapshot(ImplMCTP.CommonRegKey);
            /// <summary>
            /// RegistryRoot is process-wide; its value is kept here and put back in Dispose, which
            /// is why the test class joins the ConnectionParams collection.
            /// </summary>
            private readonly string _savedDataFeeds = ConnectionParams.RegistryRoot;
            private readonly string _dataFeedsKey = @"Software\Concord64Tests\ImplMCTP_" + Guid.NewGuid().ToString("N");
            private readonly string _logDir = Path.Combine(Path.GetTempPath(), "Concord64Tests_" + Guid.NewGuid().ToString("N"));
            private Control _hostUI;
            public readonly string LoginID = "B" + Guid.NewGuid().ToString("N").Substring(0, 9);
            public readonly FutureServer Broker;
            public readonly QuotePipeServer Feed;
            public readonly HostCallback Callback = new HostCallback();
            public ImplMCTP Plugin { get; private set; }
            /// <summary>
            /// A copy taken when the refusal arrived, before the passed result connects the broker;
            /// the first test checks this copy because the live queue keeps growing.
            /// </summary>
            public readonly string[] ConnectionsUntilRefused;

            public HostedPlugin()
            {
                // A constructor that throws leaves no instance for xUnit to dispose, so the catch
                // disposes the partly built fixture itself; Dispose's null checks cover members
                // not yet set.
                try
                {
                    // Set before anything saves data-feed parameters, so the login's saves and the
                    // plug-in's reads all land under the test's own key.
                    ConnectionParams.RegistryRoot = _dataFeedsKey;
                    string tradeHost = "tradeapitest." + LoginID;
                    Broker = FutureServer.Open(tradeHost);
                    Broker.AddLogin(LoginID, "pwd", new AccountInfo("F020000", "7654321", "王小明"));
                    CertStore.Add(LoginID, DateTime.Today.AddYears(1));
                    string pipe = "ZENTEDEX_" + LoginID;
                    Feed = new QuotePipeServer(pipe);
                    Feed.Start();

                    var login = new ConcordBrokerLogin();
                    login.SaveFutureBrokerConnectParam(LoginID, "pwd", tradeHost);
                    login.SetFutureParts(true);
                    login.SaveLoginInfoForDF(new OEMLoginInfo { BrokerAcct = LoginID, BrokerPwd = "pwd" });
                    // Written after the login's saves, so these values replace whatever those
                    // saves put under the same names.
                    using (RegistryKey key = Registry.CurrentUser.CreateSubKey(ImplMCTP.CommonRegKey))
                    {
                        key.SetValue("LogPath", _logDir);
                        key.SetValue(BaseImplMCTP.DATAFEED_PIPE_VALUE_NAME, pipe);
                        // The order group the plug-in loads maps Symbol to Commodity; this is why
                        // the tests set prices on Commodity and place orders on Symbol.
                        key.CreateSubKey("Futures").SetValue("OrderGroup", $"預設[|MasterSymbol={Symbol},SymbolMod={Commodity},StopOrder=1,WashStartTime=0,WashEndTime=2359]");
                    }

                    var created = new ManualResetEventSlim();
                    var thread = new Thread(() =>
                    {
                        // CreateControl gives the control its window handle on this thread;
                        // without a handle, Invoke from the test thread would throw instead of
                        // marshalling here.
                        _hostUI = new Control();
                        _hostUI.CreateControl();
                        created.Set();
                        Application.Run();
                    }) { IsBackground = true };
                    // Apartment state has to be set before Start; STA matches a WinForms host's UI
                    // thread.
                    thread.SetApartmentState(ApartmentState.STA);
                    thread.Start();
                    // Waits with no timeout; the handle exists once this returns, so the Invoke
                    // below is safe to call.
                    created.Wait();
                    // The plug-in is created and connected synchronously on the host thread, the
                    // same thread that later serves OnHostThread and Dispose.
                    _hostUI.Invoke((Action)(() =>
                    {
                        Plugin = new ImplMCTP();
                        Plugin.Connect(Callback);
                    }));

                    // Waits up to 60 s for the refusal, which ends the futures module's first
                    // connection attempt.
                    Assert.True(TestWait.Until(() => Callback.Connections.Any(c => c.Contains("下單機驗證失敗")), 60000));
                    ConnectionsUntilRefused = Callback.Connections.ToArray();

                    // The engine sits in BaseImplMCTP's private _engine field; reflection reaches
                    // it, then its private logon handler, which is called with the result a passed
                    // check gives, the third argument being the ID the check was for.
                    object engine = typeof(BaseImplMCTP).GetField("_engine", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Plugin);
                    engine.GetType().GetMethod("VerifyApi_OnLogonState", BindingFlags.NonPublic | BindingFlags.Instance)
                        .Invoke(engine, new object[] { LoginID, "pwd", LoginID, 5, "" });
                    // A report starting with "True" means the broker is connected; every test
                    // after construction relies on this.
                    Assert.True(TestWait.Until(() => Callback.Connections.Any(c => c.StartsWith("True")), 30000));
                }
                catch
                {
                    Dispose();
                    throw;
                }
            }

            /// <summary>
            /// Runs synchronously on the host thread; Invoke rethrows the action's exception to the
            /// caller.
            /// </summary>
            public void OnHostThread(Action action) { _hostUI.Invoke(action); }

            public void Dispose()
            {
                // Disconnect and Dispose run on the thread that created the plug-in, and
                // ExitThread then ends that thread's message loop. If the thread never got a
                // control, this step is skipped.
                _hostUI?.Invoke((Action)(() =>
                {
                    Plugin?.Disconnect();
                    Plugin?.Dispose();
                    Application.ExitThread();
                }));
                Feed?.Dispose();
                // Puts the common key back as snapshotted, dropping everything the fixture and the
                // tests wrote there, including the tray-dialog test's saves.
                _saved.Restore();
                ConnectionParams.RegistryRoot = _savedDataFeeds;
                Registry.CurrentUser.DeleteSubKeyTree(_dataFeedsKey, false);
                if (Directory.Exists(_logDir)) Directory.Delete(_logDir, true);
            }
        }

        /// <summary>
        /// Always an entry order for one lot; the price a category doesn't use is passed as 0 by
        /// the callers.
        /// </summary>
        private static MTPA_SOrder3 Order(MTPA_OrdrActn action, MTPA_OrdrCtgry category, double limitPrice, double stopPrice)
        {
            return new MTPA_SOrder3 { Action = action, Type = MTPA_OrdrType.eMTPA_OT_Entry, Category = category, Quantity = 1, LimitPrice = limitPrice, StopPrice = stopPrice };
        }

        [Fact]
        public void TheEngineStartsWithTheFuturesModuleAndAConnectEndsRefusedByThePermissionCheck()
        {
            // the futures module's connection waits for the check, which the stand-in refuses for the data-feed login
            Assert.Contains("False:FENVIVIA 權限驗證中...", _host.ConnectionsUntilRefused);
            // The refusal is the last report in the copy, and it names the data-feed login rather
            // than the ID the engine later receives.
            Assert.Equal("False:下單機驗證失敗: Account=" + _host.LoginID, _host.ConnectionsUntilRefused.Last());
            // Nothing before the refusal reports a connection, so the module waits for the check
            // before connecting.
            Assert.DoesNotContain(_host.ConnectionsUntilRefused, c => c.StartsWith("True"));
        }

        [Fact]
        public void BehindTheCheckALimitOrderIsSubmittedAndFilledAndACancelIsCancelled()
        {
            // The market is at 17010, above the 17000 buy limit, so the order rests and is only
            // reported as submitted.
            _host.Broker.SetPrice(Commodity, 17010);
            int filled = _host.Plugin.PlaceOrder(Account, Exchange, Symbol, Order(MTPA_OrdrActn.eMTPA_OA_Buy, MTPA_OrdrCtgry.eMTPA_OC_Limit, 17000, 0));
            Assert.True(TestWait.Until(() => _host.Callback.Has(filled, MTPA_OrdrsStatus.eMTPA_OS_Submitted)));
            _host.Broker.SetPrice(Commodity, 16990);
            Assert.True(TestWait.Until(() => _host.Callback.Has(filled, MTPA_OrdrsStatus.eMTPA_OS_Filled)));
            Assert.Contains(Tuple.Create(filled, 16990.0, 1), _host.Callback.Fills);

            // A 16000 limit sits far below 16990, so the order stays working until the cancel.
            int cancelled = _host.Plugin.PlaceOrder(Account, Exchange, Symbol, Order(MTPA_OrdrActn.eMTPA_OA_Buy, MTPA_OrdrCtgry.eMTPA_OC_Limit, 16000, 0));
            Assert.True(TestWait.Until(() => _host.Callback.Has(cancelled, MTPA_OrdrsStatus.eMTPA_OS_Submitted)));
            _host.Plugin.CancelOrder(cancelled);
            Assert.True(TestWait.Until(() => _host.Callback.Has(cancelled, MTPA_OrdrsStatus.eMTPA_OS_Cancelled)));
            // Cancelled with no partial fill recorded for that order.
            Assert.DoesNotContain(_host.Callback.Fills, f => f.Item1 == cancelled);
        }

        [Fact]
        public void ATickFromTheDatafeedReachesAWaitingStopOrder()
        {
            // A sell stop at 16950 with no limit price; the test waits until the feed sees the
            // symbol subscribed before it sends any tick.
            int stop = _host.Plugin.PlaceOrder(Account, Exchange, Symbol, Order(MTPA_OrdrActn.eMTPA_OA_Sell, MTPA_OrdrCtgry.eMTPA_OC_Stop, 0, 16950));
            Assert.True(TestWait.Until(() => _host.Feed.IsSubscribed(Exchange, Symbol)));
            Assert.True(_host.Callback.Has(stop, MTPA_OrdrsStatus.eMTPA_OS_Submitted));
            // A tick at 16960, still above the stop, must not trigger it; the one-second sleep
            // gives the plug-in time to react before the check.
            _host.Broker.SetPrice(Commodity, 16960);
            Assert.True(_host.Feed.PublishTick(Exchange, Symbol, DateTime.Now, 16960, 16959, 16961));
            Thread.Sleep(1000);
            Assert.False(_host.Callback.Has(stop, MTPA_OrdrsStatus.eMTPA_OS_Filled));

            // The broker price is set before the tick, so the order the stop releases fills at
            // 16940, the price checked in the last assertion.
            _host.Broker.SetPrice(Commodity, 16940);
            _host.Feed.PublishTick(Exchange, Symbol, DateTime.Now, 16940, 16939, 16941);

            Assert.True(TestWait.Until(() => _host.Callback.Has(stop, MTPA_OrdrsStatus.eMTPA_OS_Filled)));
            Assert.Contains(Tuple.Create(stop, 16940.0, 1), _host.Callback.Fills);
        }

        [Fact]
        public void TheTrayDialogsSaveFromTheRunningPluginAlsoAfterThePropertyDialogWasShownAndClosed()
        {
            // the property dialog's own setting on the same key is disposed when the dialog closes
            _host.OnHostThread(() =>
            {
                // On each idle of the host's message loop, this closes a modal CommonSettingForm
                // that belongs to this thread, so the dialog Show opens returns without a user.
                EventHandler close = (s, e) => Application.OpenForms.OfType<CommonSettingForm>().FirstOrDefault(f => f.Modal && !f.InvokeRequired)?.Close();
                // Attached just before Show and detached after it returns, so it acts only while
                // the dialog is open.
                Application.Idle += close;
                new PSCPropertyDlg().Show();
                Application.Idle -= close;
            });
            // and the host's login saves again while the plug-in runs
            new ConcordBrokerLogin().SetFutureParts(true);

            // Reflection reaches the running engine's setting list and takes the futures module's
            // FutureSetting, the object the engine holds rather than a fresh read of the registry.
            object engine = typeof(BaseImplMCTP).GetField("_engine", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(_host.Plugin);
            var settings = (Core.PELRATOR.SettingList.SettingList)engine.GetType().GetField("_settingList", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(engine);
            var setting = (FutureSetting)settings[ETradeModule.Futures].Base;
            // what the connection, general and month-model dialogs change, saved as each of them saves
            setting.BrokerConnectInformations.Add(new BrokerConnectInformation { Broker = "Concord", ConnectID = "Saved" + _host.LoginID, ConnectHost = "tradeapi.saved" });
            setting.ReconnectWaitSeconds = 30;
            setting.SwitchMonthGroupList["測試轉倉"] = new SwitchMonthGroup();
            setting.SaveRegistry();

            // Reads the values straight from the registry under ImplMCTP's common key, where the
            // running setting has to have saved them.
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(ImplMCTP.CommonRegKey))
            {
                Assert.Equal("30", key.GetValue("ReconnectWaitSeconds").ToString());
                Assert.Contains("Saved" + _host.LoginID, key.OpenSubKey("Futures").GetValue("Connect") as string);
                Assert.Contains("測試轉倉", key.OpenSubKey(@"Futures\SwitchMonth").GetValueNames());
            }
            // the start's own key, read through the one that RegistryHelper has kept since the engine started
            Assert.Equal(setting.LogPath, RegistryHelper.GetValue(ImplMCTP.CommonRegKey, "LogPath"));
        }
    }
}
