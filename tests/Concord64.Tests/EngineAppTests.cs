using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Reflection;
using Core.BaseBroker;
using Core.BelveLia;
using Core.BelveLia.Enums;
using Core.PELRATOR;
using Core.Strategy;
using FenviviaSolace.Net;
using FenviviaSolace.Net.Native;
using libOrderVerifyApi;
using Microsoft.Win32;
using netDumbster.smtp;
using Newtonsoft.Json.Linq;
using VendorServiceStub;
using Xunit;
using GlobalData = Core.GlobalData.GlobalData;

namespace Concord64.Tests
{
    /// <summary>
    /// The phone app's requests handled by the engine's own app handlers (see EngineTestBase). The
    /// product's kind has no app channel, so the test runs the API as it runs for a kind that has
    /// it (FenviviaPlus), with the engine's own callbacks; the stand-ins of the message broker and
    /// the vendor's service carry it, and the app permission is paid by the test's own call.
    /// </summary>
    [Collection(nameof(ConnectionParams))]
    public class EngineAppTests : EngineTestBase, IDisposable
    {
        private const string AppPwd = "1234";
        /// <summary>
        /// Saved at construction and put back in Dispose, because ConnectPhone points the shared
        /// ConnectionParams root at this test's registry path.
        /// </summary>
        private readonly string _savedDataFeedRoot = ConnectionParams.RegistryRoot;
        /// <summary>
        /// Holds every message the phone receives, as its topic and unpacked JSON; the tests filter
        /// it by topic suffix.
        /// </summary>
        private readonly ConcurrentQueue<(string topic, string json)> _published = new ConcurrentQueue<(string, string)>();
        private SolaceMessenger _phone;
        /// <summary>
        /// The API's user GUID, which prefixes every topic the phone asks or subscribes on.
        /// </summary>
        private string _user;

        /// <summary>
        /// The engine's app channel up (logged in, paid, app password set, connector connected,
        /// sending on) and a phone connected to the transport router, listening on devices dev1 and
        /// dev2.
        /// </summary>
        private void ConnectPhone()
        {
            string account = "A" + Guid.NewGuid().ToString("N").Substring(0, 9);
            var service = PlusWebService.Open("msg-broker.example");
            service.AddAccount(account, "pwd");
            ConnectionParams.RegistryRoot = RegPath + @"\DataFeeds";
            // The credentials are saved for the Fenvivia_Web brokerage under the test's own
            // registry path.
            new ConnectionParams { Account = account, Pws = "pwd" }.SaveToStorage(EnBrokerage.Fenvivia_Web);
            var e = BelveLiaAPI.Instance.Events;
            BelveLiaAPI.Initialize(MCKind.FenviviaPlus, new BelveLiaAPI.BelveLiaAPICallbackContainer(e.OnLog, e.OnWarnLog, e.OnErrorLog, e.OnPermissionsUpdate,
                e.OnNotifyStrategyPermissionTimeLimit, e.OnPermissionErrorHint, e.OnAppConnectorInited, e.OnMsgTunnelTypeChanged, e.OnAppMsgRecv), RegPath);
            var api = BelveLiaAPI.Instance;
            Assert.True(api.ServicesLogin(true).Success);
            // The account is marked as paid for 30 days, after the login.
            service.SetPaid(account, true, DateTime.Today.AddDays(30));
            Assert.True(api.SetupAppPwd(AppPwd, out _));
            api.SendApp = true;
            // With sending on, the test waits up to 20 s for the connector to report Connected.
            Assert.True(TestWait.Until(() => api.AppConnectorState == APPConnecterState.Connected, 20000));

            _user = api.UserGuid;
            _phone = new SolaceMessenger(service.TransportHost, "OrderV2", "default", "", 3, false, false);
            Assert.Equal(CatchedReturnCode.Success, _phone.Connect());
            _phone.OnReceive += r => _published.Enqueue((r.TopicName, BelveLiaAPITests.Unpack(r.BinaryAttachment, AppPwd)));
            // dev1 hears its sign-on, Log and StrategyActionLog. dev2 hears only its sign-on,
            // which is enough to see dev1 being signed off.
            foreach (string topic in new[] { "dev1/signon", "dev2/signon", "dev1/Data/Log", "dev1/Data/StrategyActionLog" })
                _phone.SubscribeTopic($"{_user}/{topic}");
        }

        /// <summary>
        /// Asks on a topic under the user, waits up to 20 s and parses the reply as JSON.
        /// </summary>
        private JObject Ask(string topic, string json) => JObject.Parse(BelveLiaAPITests.Ask(_phone, $"{_user}/{topic}", json, AppPwd, 20000));

        [Fact]
        public void APhoneSignsOnAndQueriesTheEngineAndEveryStampItGetsIs24Hour()
        {
            CreateEngine();
            OnEngineThread(() => Engine.Start());
            PassCheck();
            ConnectPhone();

            // An rspCode of "0" means success.
            Assert.Equal("0", (string)Ask("signon", "{\"token\":\"dev1\"}")["rspCode"]);
            JObject accounts = Ask("dev1/Query", "{\"term\":\"Account\"}");
            // The account query lists the engine's account key with its broker's name.
            Assert.Equal(AccKey + " 康和期貨", string.Join(" ", accounts["data"][0]["acct"], accounts["data"][0]["bk"]));
            Assert.Equal("0", (string)Ask("dev1/Subscribe", "{\"term\":\"Log\"}")["rspCode"]);
            // the strategy logs on disk go to the phone that subscribes them, and a later one too
            DateTime afternoon = DateTime.Today.AddHours(15.5);
            // This log is written to disk before the subscription, yet it is still sent once the
            // phone subscribes.
            ShelvesLogStorageFile.Write(ShelvesLogItem.BuildShelvesLog(afternoon, "T10TXF", "手動啟用規則"));
            Assert.Equal("0", (string)Ask("dev1/Subscribe", "{\"term\":\"StrategyActionLog\"}")["rspCode"]);
            // The engine's private strategy-state handler is called directly to make a second log
            // one minute later.
            typeof(PELRATOR).GetMethod("OnStrategyItemStateChanged", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(Engine, new object[] { afternoon.AddMinutes(1), "T10TXF", "手動關閉規則" });
            var strategyLogs = _published.Where(p => p.topic.EndsWith("/StrategyActionLog")).SelectMany(p => JObject.Parse(p.json)["log"]);
            Assert.True(TestWait.Until(() => strategyLogs.Count() == 2));
            // Times are yyyyMMddHHmmss, so 15.5 hours gives 153000 and one minute later gives
            // 153100; a 12-hour clock would give 03.
            Assert.Equal(new[] { "手動啟用規則 " + afternoon.ToString("yyyyMMdd") + "153000", "手動關閉規則 " + afternoon.ToString("yyyyMMdd") + "153100" },
                strategyLogs.Select(l => l["msg"] + " " + l["time"]));
            // a second device signs on: the first is signed off
            Assert.Equal("0", (string)Ask("signon", "{\"token\":\"dev2\"}")["rspCode"]);

            Assert.True(TestWait.Until(() => _published.Count(p => p.topic.EndsWith("signon")) == 3 && _published.Any(p => p.topic.EndsWith("/Log"))));
            // dev1 signs on with state 0, gets -1 when dev2 signs on, then dev2 signs on with 0.
            Assert.Equal(new[] { "dev1 0", "dev1 -1", "dev2 0" }, _published.Where(p => p.topic.EndsWith("signon"))
                .Select(p => p.topic.Split('/')[1] + " " + JObject.Parse(p.json)["state"]));
            var stamps = _published.Where(p => p.topic.EndsWith("signon")).Select(p => (string)JObject.Parse(p.json)["time"])
                .Concat(_published.Where(p => p.topic.EndsWith("/Log")).SelectMany(p => JObject.Parse(p.json)["log"].Select(l => (string)l["time"])));
            // Each stamp must parse as 24-hour time and lie from 1 minute ahead to 5 minutes
            // behind now; an afternoon stamp on a 12-hour clock would be 12 hours off.
            Assert.All(stamps, t => Assert.InRange((DateTime.Now - DateTime.ParseExact(t, "yyyyMMddHHmmss", null)).TotalMinutes, -1, 5));
        }

        [Fact]
        public void ALogUploadFromThePhoneMailsTheLogFolderAndAFailedMailIsReportedAsFailed()
        {
            CreateEngine();
            ConnectPhone();
            Assert.Equal("0", (string)Ask("signon", "{\"token\":\"dev1\"}")["rspCode"]);
            string upload = "{\"term\":\"LogUpload\",\"data\":{\"name\":\"王小明\",\"email\":\"user@localhost\",\"bk\":[\"康和期貨\"]}}";

            using (var root = Registry.CurrentUser.CreateSubKey(RegPath))
            {
                // The mail host, recipient and port are set in the registry under the test's path.
                root.SetValue("MailHost", "127.0.0.1");
                root.SetValue("MailTo", "support@localhost");
                // A server that is started and stopped at once leaves a port where nothing
                // listens.
                using (var gone = SimpleSmtpServer.Start())
                    root.SetValue("MailPort", gone.Configuration.Port);
                // no mail server answers: the phone is told
                Assert.Equal("-5", (string)Ask("dev1/Exucute", upload)["rspCode"]);

                using (var server = SimpleSmtpServer.Start())
                {
                    root.SetValue("MailPort", server.Configuration.Port);
                    // With a server listening, the same request succeeds.
                    Assert.Equal("0", (string)Ask("dev1/Exucute", upload)["rspCode"]);
                    Assert.True(TestWait.Until(() => server.ReceivedEmailCount == 1));
                    // The mail carries a zip attachment, and its first part names the broker.
                    Assert.Contains(server.ReceivedEmail[0].MessageParts, p => p.HeaderData.Contains(".zip"));
                    Assert.Contains("券商: ConcordBroker", server.ReceivedEmail[0].MessageParts[0].BodyData);
                }
            }
            // and the log says why the first one failed
            string log = Path.Combine(LogPath, $"AppConnector_x64_{DateTime.Now:yyyyMMdd}.log");
            // The failure's reason appears in the day's AppConnector log.
            Assert.True(TestWait.Until(() => File.Exists(log) && File.ReadAllText(log).Contains("[遠端指令上傳LOG]發生問題:Log上傳失敗")));
        }

        /// <summary>
        /// Disposes the phone and the API, clears the permission flag and puts back the registry
        /// root, then runs the base class's cleanup.
        /// </summary>
        void IDisposable.Dispose()
        {
            _phone?.Dispose();
            BelveLiaAPI.Instance.Dispose();
            GlobalData.GetInstance().FenviviaPlusPermissions = false;
            ConnectionParams.RegistryRoot = _savedDataFeedRoot;
            Dispose();
        }
    }
}
