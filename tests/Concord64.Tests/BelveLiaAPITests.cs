/*
 * Drives BelveLiaAPI for MCKind.FenviviaPlus against the PlusWebService opened under a fixed host.
 * Each test gets a fresh registry root and a new random account, which is registered with the
 * service and saved as the Fenvivia_Web data-feed login. The API's callbacks fill blocking queues
 * that the tests Take from to see logins, permission changes, expiry limits and app traffic.
 * Phone-app tests log in, mark the account paid, set an app password and wait for the connector,
 * then talk over the transport router. Their payloads are gzip'ed, then AES-encrypted with a key
 * made from the app password's MD5. Dispose tears the API down and restores global and registry
 * state.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using Core.BaseBroker;
using Core.BelveLia;
using Core.BelveLia.APPJson;
using Core.BelveLia.Enums;
using Core.Gzip;
using Core.Strategy;
using DiffSnapshotLib;
using FenviviaCryptography;
using FenviviaSolace.Net;
using FenviviaSolace.Net.Native;
using KWTools.JsonSupport;
using libOrderVerifyApi;
using Microsoft.Win32;
using Newtonsoft.Json.Linq;
using SolaceSystems.Solclient.Messaging;
using VendorServiceStub;
using Xunit;
using GlobalData = Core.GlobalData.GlobalData;

namespace Concord64.Tests
{
    /// <summary>
    /// Core.BelveLia.BelveLiaAPI as it runs for MCKind.FenviviaPlus, over the vendor's service stand-in
    /// under the host name that the code holds, with the permission handler doing what the engine's does.
    /// </summary>
    [Collection(nameof(ConnectionParams))]
    public class BelveLiaAPITests : IDisposable
    {
        private const string ServiceHost = "msg-broker.example";
        /// <summary>
        /// Reply the app-message callback returns for every phone query; a decrypted reply equal to
        /// it shows that the query went through the callback.
        /// </summary>
        private const string Answer = "{\"rspCode\":\"0\",\"rspMsg\":\"OK\",\"data\":[]}";
        /// <summary>
        /// Fresh registry root per test instance, so settings written by Initialize and
        /// SaveToStorage stay out of other tests; Dispose deletes the whole tree.
        /// </summary>
        private readonly string _regRoot = @"Software\Concord64Tests\BelveLia" + Guid.NewGuid().ToString("N");
        /// <summary>
        /// Captured before the constructor repoints the shared static root, and put back in
        /// Dispose.
        /// </summary>
        private readonly string _savedDataFeedRoot = ConnectionParams.RegistryRoot;
        /// <summary>
        /// 'A' plus the GUID's first 9 hex digits, 10 characters in all, so accounts added to the
        /// one shared service stay apart.
        /// </summary>
        private readonly string _account = "A" + Guid.NewGuid().ToString("N").Substring(0, 9);
        /// <summary>
        /// Open hands back the instance already registered for the host, so every test shares one
        /// service and its account and token tables.
        /// </summary>
        private readonly PlusWebService _service = PlusWebService.Open(ServiceHost);
        /// <summary>
        /// Each OnPermissionsUpdate call adds its (web, strategy) pair; Take returns them in order
        /// and blocks until the next one arrives.
        /// </summary>
        private readonly BlockingCollection<Tuple<PermissionState, PermissionState>> _permissions = new BlockingCollection<Tuple<PermissionState, PermissionState>>();
        private readonly BlockingCollection<DateTime> _limits = new BlockingCollection<DateTime>();
        private readonly BlockingCollection<string> _appMessages = new BlockingCollection<string>();
        /// <summary>
        /// Error-log messages from the third callback; the app-password test searches them with
        /// Contains.
        /// </summary>
        private readonly ConcurrentQueue<string> _errors = new ConcurrentQueue<string>();
        /// <summary>
        /// Set from the API's callback; ConnectPhoneApp waits on it, up to 20 seconds, before
        /// connecting a phone.
        /// </summary>
        private readonly System.Threading.ManualResetEventSlim _connectorInited = new System.Threading.ManualResetEventSlim();

        public BelveLiaAPITests()
        {
            // Repointed before anything saves a data-feed login, so SetDataFeedAccount writes
            // under this test's key.
            ConnectionParams.RegistryRoot = _regRoot + @"\DataFeeds";
            // The service and the saved data-feed settings both hold the password 'pwd'; a test
            // makes login fail by saving a different one, so ServicesLogin is expected to send
            // what SaveToStorage stored.
            _service.AddAccount(_account, "pwd");
            SetDataFeedAccount(_account, "pwd");
            // Starting from false lets the first enabling update in OnPermissionsUpdate see a
            // change and call InitAppConnector.
            GlobalData.GetInstance().FenviviaPlusPermissions = false;
            // Callbacks are positional: the third collects errors, the fourth is
            // OnPermissionsUpdate, the fifth records expiry limits, the seventh sets
            // _connectorInited, and the last records topic|json and answers with Answer.
            var events = new BelveLiaAPI.BelveLiaAPICallbackContainer(
                msg => { }, msg => { }, msg => _errors.Enqueue(msg),
                OnPermissionsUpdate, limit => _limits.Add(limit), () => { },
                () => _connectorInited.Set(), msg => { },
                (topic, json) => { _appMessages.Add(topic.OriginalTopicString + "|" + json); return Answer; });
            BelveLiaAPI.Initialize(MCKind.FenviviaPlus, events, _regRoot);
        }

        /// <summary>
        /// Records every update, but stores the flag and reruns InitAppConnector only when
        /// web.Enable differs from the global flag, so repeated updates with the same value leave
        /// the connector alone.
        /// </summary>
        private void OnPermissionsUpdate(PermissionState web, PermissionState strategy, bool manual)
        {
            _permissions.Add(Tuple.Create(web, strategy));
            if (GlobalData.GetInstance().FenviviaPlusPermissions != web.Enable)
            {
                GlobalData.GetInstance().FenviviaPlusPermissions = web.Enable;
                BelveLiaAPI.Instance.InitAppConnector();
            }
        }

        private static void SetDataFeedAccount(string account, string pwd)
        {
            // Saved for the Fenvivia_Web brokerage under ConnectionParams.RegistryRoot, which the
            // constructor pointed at this test's key.
            new ConnectionParams { Account = account, Pws = pwd }.SaveToStorage(EnBrokerage.Fenvivia_Web);
        }

        [Fact]
        public void ServiceLoginGivesTheTokenAndGuidAndRefusesAWrongPassword()
        {
            var api = BelveLiaAPI.Instance;
            Assert.True(api.ServicesLogin(true).Success);
            Assert.NotEmpty(api.JWT_Token);
            Assert.Equal(_service.GetGuid(_account), api.UserGuid);
            Assert.True(_permissions.Take().Item1.Enable);

            // Only the saved password changes; the service still holds the MD5 of 'pwd', so its
            // check fails and it answers rspCode -1.
            SetDataFeedAccount(_account, "wrong");
            var refused = api.ServicesLogin(true);
            Assert.False(refused.Success);
            Assert.Equal("帳號或密碼錯誤", refused.Msg);
            Assert.False(_permissions.Take().Item1.Enable);
        }

        [Fact]
        public void UserInfoAnswersUnpaidUntilTheTestsCallSetsPaid()
        {
            var api = BelveLiaAPI.Instance;
            api.ServicesLogin(true);
            // Web permission comes from the login and strategy permission from Userinfo, which
            // answers perms 0 until SetPaid.
            var state = _permissions.Take();
            Assert.True(state.Item1.Enable);
            Assert.False(state.Item2.Enable);

            // Expiry is stored as yyyyMMdd, which drops the time of day; DateTime.Today has none,
            // so the limit taken below can compare equal.
            _service.SetPaid(_account, true, DateTime.Today.AddDays(30));
            Assert.True(api.CheckStrategyPermission(false, true));
            Assert.True(_permissions.Take().Item2.Enable);
            Assert.Equal(DateTime.Today.AddDays(30), _limits.Take());
        }

        [Fact]
        public void AUserInfoThatKeepsAskingForANewLoginDoesNotStartTheLoginAgainFromTheLogin()
        {
            var api = BelveLiaAPI.Instance;
            int checks = 0;
            // the service answers the user info with "please log in again" (-9100) each time: the check sends a token it does not know
            api.Events.OnLog = msg => { if (msg.Contains("策略控管驗證") && ++checks <= 5) api.JWT_Token = "stale"; };

            Assert.True(api.ServicesLogin(true).Success);
            // checks also counts marker logs past the fifth, which no longer swap the token, so
            // any repeated check would make it greater than one.
            Assert.Equal(1, checks);
            Assert.True(api.PermissionErrored);
        }

        [Fact]
        public void AppConnectorHandsAPhoneQueryToTheCallbackAndAnswersAHeartbeat()
        {
            using (var phone = ConnectPhoneApp("1234"))
            {
                var api = BelveLiaAPI.Instance;
                string query = "{\"term\":\"Account\"}";
                // Topic is <user GUID>/<device>/Query; Ask packs and unpacks with '1234', so a
                // readable reply shows both sides use that password.
                Assert.Equal(Answer, Ask(phone, $"{api.UserGuid}/dev1/Query", query, "1234"));
                Assert.Equal($"{api.UserGuid}/dev1/Query|{query}", _appMessages.Take());

                // the signed-on device's heartbeat is answered by the API itself with a 24-hour stamp
                // and keeps the device signed on (20 minutes without one sign it off)
                api.CurrentDeviceID = "dev1";
                // Nineteen minutes back keeps the device inside the 20-minute window, so the beat
                // is answered and the stamp moves to now.
                api.LastAppHeartBeatTime = DateTime.Now.AddMinutes(-19);
                string beat = Ask(phone, $"{api.UserGuid}/dev1/h", "{\"t\":\"1\"}", "1234");
                // Parsed with the 24-hour format; an afternoon reply stamped in 12-hour form would
                // be hours off and fail the ±1 minute range.
                DateTime rt = DateTime.ParseExact(beat.Deserialize<APPHeartBeat_Response>().rt, "yyyyMMddHHmmss", null);
                Assert.InRange((DateTime.Now - rt).TotalMinutes, -1, 1);
                Assert.InRange((DateTime.Now - api.LastAppHeartBeatTime).TotalMinutes, 0, 1);
                // The beat is answered without reaching the app callback, so nothing is queued.
                Assert.Empty(_appMessages);
            }
        }

        [Fact]
        public void ADisposedApisAppConnectorStopsAnsweringThePhone()
        {
            using (var phone = ConnectPhoneApp("1234"))
            {
                string topic = $"{BelveLiaAPI.Instance.UserGuid}/dev1/Query";
                Assert.Equal(Answer, Ask(phone, topic, "{}", "1234"));

                // as Initialize does to the previous instance
                BelveLiaAPI.Instance.Dispose();
                // Each Ask waits 200 ms and gives null when no reply comes; TestWait.Until retries
                // until one does.
                Assert.True(TestWait.Until(() => Ask(phone, topic, "{}", "1234", 200) == null));
            }
        }

        [Fact]
        public void AppTrafficIsPackedWithTheAppPasswordAndAWrongOneDoesNotOpenIt()
        {
            using (var phone = ConnectPhoneApp("1234"))
            {
                string topic = $"{BelveLiaAPI.Instance.UserGuid}/dev1/Query";
                Assert.Equal(ReturnCode.SOLCLIENT_OK, phone.SendRequest(topic, Pack("{}", "1234"), out byte[] reply, true, 5000));
                Assert.Equal(Answer, Unpack(reply, "1234"));
                // Unpack with a different password is expected to throw, whether in decryption or
                // in the gzip step.
                Assert.ThrowsAny<Exception>(() => Unpack(reply, "4321"));

                Assert.True(BelveLiaAPI.Instance.ChangeAppPwd("1234", "4321", out _));
                // With the key changed, a request packed with the old password gets no reply
                // within one second, and the decode failure is logged.
                Assert.Null(Ask(phone, topic, "{}", "1234", 1000));
                Assert.Contains(_errors, e => e.Contains("資料解碼失敗"));
                Assert.Equal(Answer, Ask(phone, topic, "{}", "4321"));
            }
        }

        [Fact]
        public async Task DiscordNotificationPostsTheMessageToTheWebhook()
        {
            // HttpListener prefixes must end with '/', as this one does.
            string url = $"http://localhost:{FreePort()}/webhook/";
            using (var listener = new HttpListener())
            {
                listener.Prefixes.Add(url);
                listener.Start();
                GlobalData.GetInstance().MCKindHasNotify = true;
                GlobalData.GetInstance().DiscordWebhook = url;

                Assert.True(BelveLiaAPI.Instance.SendAPPNotification(EAPPNotificationType.OrderReply, "委託回報:TXF 買 1"));

                // Racing GetContextAsync against a 10-second delay makes a missing POST fail the
                // Same check instead of hanging the test.
                var received = listener.GetContextAsync();
                Assert.Same(received, await Task.WhenAny(received, Task.Delay(10000)));
                HttpListenerContext context = await received;
                string body = new StreamReader(context.Request.InputStream, Encoding.UTF8).ReadToEnd();
                // The request is answered and closed before the assertions, so the sender is not
                // left waiting if one of them fails.
                context.Response.StatusCode = 204;
                context.Response.Close();
                Assert.Equal("POST", context.Request.HttpMethod);
                Assert.Equal("委託回報:TXF 買 1", (string)JObject.Parse(body)["content"]);
            }
        }

        [Fact]
        public void AStrategysPositionProfitChangeIsPublishedToTheAppAsPl()
        {
            var item = new StrategyItem_DataObject { MasterSymbolName = "TXF", StrategyName = "S1", PositionProfit = 1200 };
            var published = new[] { new StrategyKPI_ForApp(item) };
            item.PositionProfit = 1500;

            var snapshot = new DiffDataSnapshot<string, StrategyKPI_ForApp>(new[] { new StrategyKPI_ForApp(item) }, published);
            string json = JsonHelper.Serialize(new StrategyKPI_PublishData { mod = snapshot.Mod });
            // The new profit of 1500 is expected in the first mod entry under the key pl; the old
            // 1200 is what the published state holds.
            Assert.Equal(1500, (double)JObject.Parse(json)["mod"][0]["pl"]);
        }

        /// <summary>
        /// Logs in with the app password set, waits for the app connector, and connects a phone app
        /// to the transport router that the service named.
        /// </summary>
        private SolaceMessenger ConnectPhoneApp(string appPwd)
        {
            var api = BelveLiaAPI.Instance;
            Assert.True(api.ServicesLogin(true).Success);
            // Paid before the app password is set, as the app-traffic path in these tests assumes.
            _service.SetPaid(_account, true, DateTime.Today.AddDays(30));
            Assert.True(api.SetupAppPwd(appPwd, out _));
            Assert.True(_connectorInited.Wait(20000));
            // The service answers the transport query with 'transport.' plus its host, and opened
            // that router when it was created.
            var phone = new SolaceMessenger(_service.TransportHost, "OrderV2", "default", "", 3, false, false);
            Assert.Equal(CatchedReturnCode.Success, phone.Connect());
            return phone;
        }

        /// <summary>
        /// Any return code other than OK, such as a timeout, gives null, so callers test for no
        /// reply without catching.
        /// </summary>
        internal static string Ask(SolaceMessenger phone, string topic, string json, string appPwd, int timeoutMs = 5000)
        {
            ReturnCode rtn = phone.SendRequest(topic, Pack(json, appPwd), out byte[] reply, true, timeoutMs);
            return rtn == ReturnCode.SOLCLIENT_OK ? Unpack(reply, appPwd) : null;
        }

        /// <summary>
        /// Key and IV are the same string: the 32-character lowercase hex of the app password's
        /// MD5.
        /// </summary>
        private static AESCrypter Crypter(string appPwd)
        {
            using (var md5 = MD5.Create())
            {
                string key = string.Concat(md5.ComputeHash(Encoding.UTF8.GetBytes(appPwd)).Select(b => b.ToString("x2")));
                return new AESCrypter(Encoding.UTF8, key, key);
            }
        }

        /// <summary>
        /// Gzip comes first, then encryption; Unpack undoes them in reverse order.
        /// </summary>
        internal static byte[] Pack(string json, string appPwd) => Crypter(appPwd).Encrypt(Encoding.UTF8.GetBytes(json).Gzip());

        internal static string Unpack(byte[] data, string appPwd) => Encoding.UTF8.GetString(Crypter(appPwd).Decrypt(data).UnGzip());

        /// <summary>
        /// Binding port 0 lets the OS choose a free loopback port; the probe stops at once, so the
        /// port is free then but not reserved for HttpListener.
        /// </summary>
        private static int FreePort()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        /// <summary>
        /// The API is disposed before the global flags are reset; DeleteSubKeyTree is given false,
        /// so it does not throw if the tree was never created.
        /// </summary>
        public void Dispose()
        {
            BelveLiaAPI.Instance.Dispose();
            GlobalData.GetInstance().FenviviaPlusPermissions = false;
            GlobalData.GetInstance().MCKindHasNotify = false;
            GlobalData.GetInstance().DiscordWebhook = string.Empty;
            ConnectionParams.RegistryRoot = _savedDataFeedRoot;
            Registry.CurrentUser.DeleteSubKeyTree(_regRoot, false);
        }
    }
}
