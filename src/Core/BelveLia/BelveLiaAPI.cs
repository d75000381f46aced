/*
 * Keeps one process-wide client that reads the data-feed account, logs in to a Solace
 * request/reply service to get a token and two permission states, and reports changes through
 * caller-supplied delegates. The service calls share JWT_Token, UserGuid, the permission states,
 * _keepingCheck and PermissionErrored, so ServicesLogin has to succeed before the token-based
 * requests make sense. For the FenviviaPlus kind, one background thread renews the token and
 * rechecks permissions on a timer. A second thread connects another Solace messenger that relays
 * app messages to OnAppMsgRecv; these are gzip-packed and AES-encrypted with the app password
 * hash. SendApp and AppPwd persist in the current user's registry.
 */
using Core.BaseBroker;
using Core.BelveLia.APPJson;
using Core.BelveLia.Enums;
using KwayCollections;
using FenviviaCryptography;
using KwayExceptionLib;
using FenviviaSolace.Net;
using FenviviaSolace.Net.Events;
using FenviviaSolace.Net.Native;
using KWTools.JsonSupport;
using libOrderVerifyApi;
using Microsoft.Win32;
using Newtonsoft.Json;
using SolaceSystems.Solclient.Messaging;
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using WebUrl45;

namespace Core.BelveLia
{
    using GlobalData = global::Core.GlobalData.GlobalData;

    /// <summary>
    /// FenviviaAPI
    /// </summary>
    public class BelveLiaAPI : IDisposable
    {
        /// <summary>
        /// Holds the single instance. Initialize replaces it, so a reference taken before a later
        /// Initialize still points at the old object, which Initialize has already disposed.
        /// </summary>
        private static BelveLiaAPI _instance;
        public static BelveLiaAPI Instance
        {
            get
            {
                // Throws instead of building a default instance, because construction needs the
                // kind, the callbacks and the registry root, and only Initialize supplies them.
                if (_instance == null)
                {
                    throw new Exception("使用BelveLiaAPI前應先執行初始化(Initialize)");
                }

                return _instance;
            }
            private set => _instance = value;
        }
        /// <summary>
        /// Calling this again first disposes the previous instance, which sets its close flag and
        /// ends both of its loops. Only then does the new instance start its own threads.
        /// </summary>
        public static void Initialize(MCKind kind, BelveLiaAPICallbackContainer callbackContainer,string regRoot)
        {
            if (_instance != null)
            {
                _instance.Dispose();
            }

            _instance = new BelveLiaAPI(kind, callbackContainer, regRoot);
        }

        #region Callback

        /// <summary>
        /// Bundles every callback the API raises. Each one is invoked with a null-conditional call,
        /// so any field may be left null. Dispose sets OnPermissionsUpdate and OnErrorLog on this
        /// object to null, so a container passed to Initialize again needs those two reassigned.
        /// </summary>
        public class BelveLiaAPICallbackContainer
        {
            public OnLogEvent OnLog;
            public OnLogEvent OnWarnLog;
            public OnLogEvent OnErrorLog;
            public PermissionsUpdateEvent OnPermissionsUpdate;
            public NotifyStrategyPermissionTimeLimitEvent OnNotifyStrategyPermissionTimeLimit;
            public PermissionErrorHintEvent OnPermissionErrorHint;
            public AppConnectorInited OnAppConnectorInited;
            public MsgTunnelTypeChanged OnMsgTunnelTypeChanged;
            public AppMsgRecvEventHandler OnAppMsgRecv;

            public BelveLiaAPICallbackContainer(OnLogEvent OnLog,OnLogEvent OnWarnLog,OnLogEvent OnErrorLog, PermissionsUpdateEvent OnPermissionsUpdate, NotifyStrategyPermissionTimeLimitEvent OnNotifyStrategyPermissionTimeLimit, PermissionErrorHintEvent OnPermissionErrorHint,AppConnectorInited OnAppConnectorInited,MsgTunnelTypeChanged OnMsgTunnelTypeChanged, AppMsgRecvEventHandler OnAppMsgRecv)
            {
                this.OnLog = OnLog;
                this.OnWarnLog = OnWarnLog;
                this.OnErrorLog = OnErrorLog;
                this.OnPermissionsUpdate = OnPermissionsUpdate;
                this.OnNotifyStrategyPermissionTimeLimit = OnNotifyStrategyPermissionTimeLimit;
                this.OnPermissionErrorHint = OnPermissionErrorHint;
                this.OnAppConnectorInited = OnAppConnectorInited;
                this.OnMsgTunnelTypeChanged = OnMsgTunnelTypeChanged;
                this.OnAppMsgRecv = OnAppMsgRecv;
            }
        }

        public BelveLiaAPICallbackContainer Events { get; set; }

        public delegate void OnLogEvent(string msg);
        public delegate void PermissionsUpdateEvent(PermissionState webApiPermissionState,PermissionState strategyPermissionState,bool forceShowPoput=false);//forceShowPoput 用於手動執行webAPI設定視窗時，確保彈出視窗
        public delegate void NotifyStrategyPermissionTimeLimitEvent(DateTime limit);
        public delegate void PermissionErrorHintEvent();

        public delegate void AppConnectorInited();
        public delegate void MsgTunnelTypeChanged(string msg);
        /// <summary>
        /// Returns the reply JSON for an incoming message. OnAPPConnectorPackRecv sends no reply
        /// when the result is null or empty.
        /// </summary>
        public delegate string AppMsgRecvEventHandler(SolaceTopic topic, string jsonStr);
        #endregion

        #region AppCommunication

        private const string SOLACE_HOST_NAME = "msg-broker.example";
        private const string SOLACE_HOST_NAME_SUB = "";
        /// <summary>
        /// UTF-8 is used for the text before gzip and after gunzip, and it is also passed to
        /// AESCrypter, so both ends of a packed message have to use it.
        /// </summary>
        public System.Text.Encoding Encoding => System.Text.Encoding.UTF8;
        


        #endregion

        #region Permission Control
        public PermissionState StrategyPermission
        {
            get
            {
                return _strategyPermission;
            }
            set
            {
                _strategyPermission = value;
            }
        }

        public PermissionState WebApiPermission
        {
            get
            {
                return _webApiPermission;
            }
            set
            {
                _webApiPermission= value;
            }
        }

        /// <summary>
        /// Both states start disabled with an unverified message until the first login or strategy
        /// check replaces them. Every update in this class assigns a new PermissionState instead of
        /// changing the existing one.
        /// </summary>
        PermissionState _strategyPermission = new PermissionState(false, "策略管理:未驗證");
        PermissionState _webApiPermission = new PermissionState(false, "權限驗證:未驗證");

        #endregion

        #region Data
        public string Account { get; set; }
        public string Pwd { get; set; }

        /// <summary>
        /// Recomputed from Pwd on every read. Reading it while Pwd is null throws, because
        /// Encoding.GetBytes rejects null.
        /// </summary>
        public byte[] Pwd_MD5_ByteArray => EncryptStringToMD5ByteArray(Pwd);

        /// <summary>
        /// Both properties format the same 16-byte hash. The hex form is two lowercase digits per
        /// byte, 32 characters in all; the Base64 form is 24 characters. ServicesLogin sends the
        /// Base64 form.
        /// </summary>
        public string Pwd_MD5_ServerReadableString => MD5ByteArrayToServerReadableString(Pwd_MD5_ByteArray);
        public string Pwd_MD5_Base64String => MD5ByteArrayToBase64String(Pwd_MD5_ByteArray);

        /// <summary>
        /// Serializes reading the test-host flag file in _solaceHostName_Test.
        /// </summary>
        private object _dataLocker = new object();

        public string JWT_Token { get; set; } = string.Empty;
        public string UserGuid { get; set; } = string.Empty;
        public string CurrentDeviceID { get; set; } = string.Empty;
        public string AppUserID { get; set; } = string.Empty;

        /// <summary>
        /// Mirrors the AppPwd registry value. InitializeRegistry loads it straight into this field
        /// without going through the setter, so loading does not write it back.
        /// </summary>
        private string _appPwd = "";
        public string AppPwd
        {
            get
            {
                return _appPwd;
            }
            // Writes to the registry first and updates the field only if that write succeeds. On a
            // registry error the in-memory password stays as it was, and only an error is logged.
            set
            {
                try
                {
                    _regKey.SetValue("AppPwd", value);
                    _appPwd = value;
                }
                catch (Exception ex)
                {
                    ErrorLog(string.Format("更新設定[APP密碼]發生錯誤:{0}|{1}", ex.Message, ex.GetSimplifiedStackTrace()));
                    return;
                }
            }
        }

        /// <summary>
        /// The lowercase-hex form of this hash is the default AES password for
        /// JsonStringPackToTransferByteArray and ReceiveDataUnPackToString. Changing AppPwd
        /// therefore changes how every later app message is encrypted and decrypted.
        /// </summary>
        public byte[] AppPwd_MD5_ByteArray => EncryptStringToMD5ByteArray(AppPwd);
        public string AppPwd_MD5_ServerReadableString => MD5ByteArrayToServerReadableString(AppPwd_MD5_ByteArray);
        public string AppPwd_MD5_Base64String => MD5ByteArrayToBase64String(AppPwd_MD5_ByteArray);

        /// <summary>
        /// Derived from UserGuid, so it changes whenever a login or renew updates UserGuid. Its
        /// hashed hex form keys the messages on the internal topic handled in
        /// OnAPPConnectorPackRecv, in both directions.
        /// </summary>
        private string LineServicesTransferPwd => UserGuid + "_internel";
        private byte[] LineServicesTransferPwd_MD5_ByteArray => EncryptStringToMD5ByteArray(LineServicesTransferPwd);
        public string LineServicesTransferPwd_MD5_ServerReadableString => MD5ByteArrayToServerReadableString(LineServicesTransferPwd_MD5_ByteArray);
        #endregion

        #region Solace
        /// <summary>
        /// Notification targets are read from GlobalData on every access, so a change there applies
        /// to the next send without re-initializing.
        /// </summary>
        private string LINENOTIFY_TOKEN => GlobalData.GetInstance().LineNotifyToken;
        private string DISCORD_WEBHOOK => GlobalData.GetInstance().DiscordWebhook;
        private string TELEGRAM_API => GlobalData.GetInstance().TelegramAPI;
        private string TELEGRAM_CHAT_ID => GlobalData.GetInstance().TelegramChatID;

        /// <summary>
        /// Caches the first non-empty line read from the flag file. A missing file or an empty
        /// result is not cached, so the file is checked again on the next read.
        /// </summary>
        private string _solaceHostName_Test_Cache = string.Empty;

        private string _solaceHostName_Test
        {
            get
            {
                if (!string.IsNullOrEmpty(_solaceHostName_Test_Cache))
                {
                    return _solaceHostName_Test_Cache;
                }

                string res = null;

                try
                {
                    lock (_dataLocker)
                    {
                        if (File.Exists(testFlagFilePath))
                        {
                            using (StreamReader sr = new StreamReader(testFlagFilePath))
                            {
                                // Only the first line of the file is used as the host name.
                                res = sr.ReadLine();

                                _solaceHostName_Test_Cache = res;
                            }
                        }
                    }
                }
                catch
                {
                    // Any read error is swallowed here and falls back to localhost below instead
                    // of propagating.
                    res = null;
                }

                // Example: a missing file and a blank first line both yield localhost.
                if (string.IsNullOrEmpty(res))
                {
                    res = "localhost";
                }

                return res;
            }
        }

        private string _solaceHostName_Test_Sub => "";

        private string _solaceHostName => SOLACE_HOST_NAME;

        private string _solaceHostName_Sub => SOLACE_HOST_NAME_SUB;

        /// <summary>
        /// Service requests and the fake services use this host. The app connector instead connects
        /// to SolaceHostName_Trasfer.
        /// </summary>
        internal string SolaceHostName => _solaceHostName;

        internal string SolaceHostName_Sub => _solaceHostName_Sub;

        internal string SolaceHostName_Trasfer
        {
            get;
            set;
        }

        /// <summary>
        /// The VPN, user name and password are shared by the service requests, the fake services
        /// and the app connector messenger.
        /// </summary>
        internal string SolaceVPNName => "OrderV2";
        internal string SolaceUserName => "default";
        internal string SolaceUserPwd => "<SOLACE_PASSWORD>";

        #endregion

        #region AutoRenewFunction
        /// <summary>
        /// Tracks whether the last permission check failed. The renew loop uses it to pick the
        /// shorter check interval, and measures the hint and forced-logout thresholds from
        /// _firstPermissionErrorTime.
        /// </summary>
        public bool PermissionErrored
        {
            get
            {
                return _permissionErrored;
            }
            // A change from false to true stamps the start of an error streak, while true to true
            // leaves the stamp alone so the streak keeps its first time. Setting false also
            // restamps. Example: failures at 10:00 and 10:10 keep 10:00 as the start.
            set
            {
                if (!_permissionErrored && value)
                {
                    _firstPermissionErrorTime = DateTime.Now;
                }

                if (!value)
                {
                    _firstPermissionErrorTime = DateTime.Now;
                }
                _permissionErrored = value;
            }
        }

        private bool _permissionErrored = false;
        private DateTime _firstPermissionErrorTime;
        /// <summary>
        /// Holds the last pwd_set result written by CheckRemotePwdExist.
        /// </summary>
        private bool _lastCheckAppPwdSet = false;
        private bool _sendApp = false;
        /// <summary>
        /// _threadClose ends both the renew loop and the app connector loop. _keepingCheck decides
        /// whether the renew loop does any work on a pass.
        /// </summary>
        private bool _threadClose = false;
        private bool _keepingCheck = false;
        private bool appConnectThreadloopDisabled = false;
        public bool SendApp
        {
            get
            {
                return _sendApp;
            }
            set
            {
                // Logs the requested value before the registry write, so the line appears even
                // when saving fails and _sendApp keeps its old value.
                InfoLog(string.Format("更新設定[傳送資料至APP] = {0}", value));
                try
                {
                    _regKey.SetValue("SendApp", value);
                    _sendApp = value;
                }
                catch (Exception ex)
                {
                    ErrorLog(string.Format("更新設定[傳送資料至APP]發生錯誤:{0}|{1}", ex.Message, ex.GetSimplifiedStackTrace()));
                    return;
                }
            }
        }

        private Thread _renewTokenThread;
        /// <summary>
        /// Stamped at construction, so the first renew comes one full interval after startup unless
        /// ServicesLogin restamps it sooner.
        /// </summary>
        private DateTime _lastCheckTokenTime = DateTime.Now;
        #endregion

        #region Registry
        private MCKind _mcKind;
        private string _root;
        private string _regPath;
        // Each key is kept by its name and opened where it is used (see RegistryHelper.Reopen).
        private string _regRootName, _regKeyName;
        /// <summary>
        /// Assigning a key stores only its Name, and a null key clears the name. Reading reopens
        /// the key by that name on every access.
        /// </summary>
        private RegistryKey _regRoot { get { return RegistryKeyRepository.RegistryHelper.Reopen(_regRootName); } set { _regRootName = value?.Name; } }
        private RegistryKey _regKey { get { return RegistryKeyRepository.RegistryHelper.Reopen(_regKeyName); } set { _regKeyName = value?.Name; } }
        /// <summary>
        /// Creates the root key under HKCU, then the same path with a trailing backslash, and
        /// narrows _regKey to its WebAPI subkey. If either creation yields null it returns early,
        /// leaving _sendApp false and _appPwd empty.
        /// </summary>
        private void InitializeRegistry(string root)
        {
            InfoLog(string.Format("初始化Reg資料"));
            _root = root;
            _regRoot = Registry.CurrentUser.CreateSubKey(_root);

            if (_regRoot == null)
            {
                return;
            }

            _regPath = root + @"\";
            _regKey = Registry.CurrentUser.CreateSubKey(_regPath);

            if (_regKey == null)
            {
                return;
            }

            // From here on _regKey means the WebAPI subkey, and both the SendApp and AppPwd
            // setters write there.
            _regKey = _regKey.CreateSubKey("WebAPI");

            object res_sendApp = _regKey.GetValue("SendApp");
            if (res_sendApp == null)
            {
                // A missing value goes through the setter, so the default true is also written
                // back to the registry.
                SendApp = true;
            }
            else
            {
                // RegistryKey.SetValue stores a bool as its string form, so a saved true reads
                // back as the text True. Anything else, including a non-string value, counts as
                // false.
                if (res_sendApp as string == "True")
                {
                    _sendApp = true;
                }
                else
                {
                    _sendApp = false;
                }
            }

            object res_appPwd = _regKey.GetValue("AppPwd");
            if(res_appPwd == null)
            {
                _appPwd = string.Empty;
            }
            else
            {
                // A non-string registry value becomes null through the as cast.
                _appPwd = res_appPwd as string;
            }
        }
        #endregion

        /// <summary>
        /// Order matters here. Events must be set first, because registry setup logs and may call
        /// the SendApp setter. _mcKind must be set before LoadDataFeedAccount, which picks the
        /// brokerage from it.
        /// </summary>
        private BelveLiaAPI(MCKind kind, BelveLiaAPICallbackContainer callbackContainer, string regRoot)
        {
            Events = callbackContainer;
            InitializeRegistry(regRoot);
            // Sets the process-wide ServicePointManager protocol list, so it also governs the
            // notification HTTP posts.
            OpenNetworkSSLSetting();

            _mcKind = kind;

            LoadDataFeedAccount();

            // Other kinds get their credentials loaded but no renew thread, no fake services and
            // no app connector.
            if (kind != MCKind.FenviviaPlus)
            {
                return;
            }

            if (_renewTokenThread == null)
            {
                // A background thread, so it does not keep the process alive; it exits when
                // Dispose sets _threadClose.
                _renewTokenThread = new Thread(AutoRenewToken);
                _renewTokenThread.IsBackground = true;
                _renewTokenThread.Start();
                _threadClose = false;
            }

            if(TestLevel == EWebAPITestLevel.NoServices)
            {
                BuildFakeServices();
            }

            // The connector loop does nothing while in Inited until GlobalData reports
            // FenviviaPlus permissions.
            _appConnecterThread = new Thread(AppConnectorThread);
            _appConnecterThread.IsBackground = true;
            _appConnecterThread.Start();
            AppConnectorState = APPConnecterState.Inited;
        }

        /// <summary>
        /// Sets _threadClose, which ends both loops, and aborts the renew thread. An abort error,
        /// including the one raised when no renew thread exists for other kinds, is swallowed. The
        /// connector thread is not aborted; it leaves its loop on a later pass and disposes its own
        /// messenger.
        /// </summary>
        public void Dispose()
        {
            Events.OnPermissionsUpdate = null;
            Events.OnErrorLog = null;
            _threadClose = true;
            try
            {
                _renewTokenThread.Abort();
            }
            catch
            {
                ;
            }
            _renewTokenThread = null;
        }

        public struct LoginResult
        {
            public bool Success;
            public string Msg;
        }

        /// <summary>
        /// NoServices makes the constructor start an in-process fake of the login services.
        /// </summary>
        public enum EWebAPITestLevel
        {
            Release = 0,
            Normal = 1,
            NoServices = 2,

        }

        #region TestMode
        /// <summary>
        /// Test mode swaps in the fixed test account and short renew intervals wherever IsTestMode
        /// is checked.
        /// </summary>
        public bool IsTestMode => false;
        public EWebAPITestLevel TestLevel => EWebAPITestLevel.Release;
        private const string testFlagFilePath = @"C:\FenviviaWebAPITest.flag";
        private const string Account_Test = "Z000000000";
        private const string Pwd_Test = "<TEST_PASSWORD>";


        #endregion

        #region FakeSolaceServer
        private bool _fakeAppset = false;
        private SolaceMessenger _fakeServices;
        /// <summary>
        /// Connects a separate messenger to the login host and answers the service topics with
        /// fixed replies, so SendServicesRequest gets responses without a real backend. Replies are
        /// packed with encryptByAppPwd false, which matches how SendServicesRequest unpacks them.
        /// </summary>
        private void BuildFakeServices()
        {
            _fakeServices = new SolaceMessenger(SolaceHostName, SolaceVPNName, SolaceUserName, SolaceUserPwd, 3, true);

            var cRtn = _fakeServices.Connect();

            if(cRtn != CatchedReturnCode.Success)
            {
                InfoLog("模擬SolaceServices登入失敗");
                return;
            }

            // Subscribes only after a successful connect, one topic per fake handler below.
            _fakeServices.SubscribeTopic("Service/Login/PC");
            _fakeServices.SubscribeTopic("Service/Login/PC/Renew");
            _fakeServices.SubscribeTopic("Service/Userinfo");
            _fakeServices.SubscribeTopic("Service/AppPwd/Set");
            _fakeServices.SubscribeTopic("Service/AppPwd/Update");
            _fakeServices.SubscribeTopic("Service/Message/Push");

            // Dispatches on the exact topic string, and each matching branch replies on the
            // request message. A topic that matches no branch gets no reply.
            _fakeServices.OnReceive += (SolaceReceivePackage recv) =>
            {
                SolaceTopic topic = new SolaceTopic(recv.TopicName);
                var topicHead = topic.Head.Child;
                if (topic.OriginalTopicString == "Service/Login/PC")
                {
                    FenviviaPlusLoginData loginData = new FenviviaPlusLoginData()
                    {
                        u_guid = "TESTER",
                        u_token = "TESTER"
                    };

                    var rsp = new FenviviaPlusBaseResponse()
                    {
                        rspCode = "0",
                        rspMsg = "登入成功",
                        data = loginData
                    };

                    string rspstr = rsp.Serialize();
                    byte[] rspByte = JsonStringPackToTransferByteArray(rspstr, false);

                    _fakeServices.SendReply(recv.Message, rspByte,true);
                    return;
                }

                // Renew always answers the non-zero code -9100 here, so the renew loop's failure
                // path runs.
                if (topic.OriginalTopicString == "Service/Login/PC/Renew")
                {
                    FenviviaPlusLoginData loginData = new FenviviaPlusLoginData()
                    {
                        u_guid = "TESTER",
                        u_token = "TESTER"
                    };

                    var rsp = new FenviviaPlusBaseResponse()
                    {
                        rspCode = "-9100",
                        rspMsg = "請重連",
                        data = loginData
                    };

                    string rspstr = rsp.Serialize();
                    byte[] rspByte = JsonStringPackToTransferByteArray(rspstr, false);

                    _fakeServices.SendReply(recv.Message, rspByte, true);
                    return;
                }

                if (topic.OriginalTopicString == "Service/Userinfo")
                {
                    // pwd_set reports whether Service/AppPwd/Set has been received since the fake
                    // services started.
                    FenviviaPlusUserDataInfo userinfo = new FenviviaPlusUserDataInfo()
                    {
                        perms = 1,
                        perms_expiry = "20230818",
                        pwd_set = _fakeAppset ? 1 : 0
                    };

                    var rsp = new FenviviaPlusBaseResponse()
                    {
                        rspCode = "0",
                        rspMsg = "查詢成功",
                        data = userinfo
                    };

                    string rspstr = rsp.Serialize();
                    byte[] rspByte = JsonStringPackToTransferByteArray(rspstr, false);

                    _fakeServices.SendReply(recv.Message, rspByte, true);
                    return;
                }

                if (topic.OriginalTopicString == "Service/AppPwd/Set")
                {
                    string reqstr = ReceiveDataUnPackToString(recv.BinaryAttachment, false);
                    FenviviaPlusAppPwdRequestData appPwdRq = reqstr.Deserialize<FenviviaPlusAppPwdRequestData>();
                    // The request carries the Base64 MD5 of the new password. It is kept as
                    // lowercase hex so the Update branch can compare against it.
                    byte[] nPwdB = Convert.FromBase64String(appPwdRq.new_pwd);

                    _fakeRemoteAPPPwd_MD5_ServerString = MD5ByteArrayToServerReadableString(nPwdB);
                    _fakeAppset = true;

                    var rsp = new FenviviaPlusBaseResponse()
                    {
                        rspCode = "0",
                        rspMsg = "設定成功"
                    };

                    string rspstr = rsp.Serialize();
                    byte[] rspByte = JsonStringPackToTransferByteArray(rspstr, false);

                    _fakeServices.SendReply(recv.Message, rspByte, true);
                    return;
                }

                if (topic.OriginalTopicString == "Service/AppPwd/Update")
                {
                    string reqstr = ReceiveDataUnPackToString(recv.BinaryAttachment, false);
                    FenviviaPlusAppPwdRequestData appPwdRq = reqstr.Deserialize<FenviviaPlusAppPwdRequestData>();
                    byte[] oldPwdB = Convert.FromBase64String(appPwdRq.old_pwd);
                    string oldPwdStr = MD5ByteArrayToServerReadableString(Convert.FromBase64String(appPwdRq.old_pwd));
                    string newPwdStr = MD5ByteArrayToServerReadableString(Convert.FromBase64String(appPwdRq.new_pwd));

                    // Compares the hex forms of the old-password hash. A match replaces the stored
                    // hash with the new one; a mismatch answers -5 and keeps it. CheckPwdDiff
                    // depends on this comparison by sending the same password as both old and new.
                    if(oldPwdStr == _fakeRemoteAPPPwd_MD5_ServerString)
                    {

                        _fakeRemoteAPPPwd_MD5_ServerString = newPwdStr;
                        {
                            var rsp = new FenviviaPlusBaseResponse()
                            {
                                rspCode = "0",
                                rspMsg = "設定成功"
                            };

                            string rspstr = rsp.Serialize();
                            byte[] rspByte = JsonStringPackToTransferByteArray(rspstr, false);

                            _fakeServices.SendReply(recv.Message, rspByte, true);
                        }

                        return;
                    }
                    else
                    {
                        {
                            var rsp = new FenviviaPlusBaseResponse()
                            {
                                rspCode = "-5",
                                rspMsg = "密碼不一致"
                            };

                            string rspstr = rsp.Serialize();
                            byte[] rspByte = JsonStringPackToTransferByteArray(rspstr, false);

                            _fakeServices.SendReply(recv.Message, rspByte, true);

                            return;
                        }
                    }
                }

                if (topic.OriginalTopicString == "Service/Message/Push")
                {
                    var rsp = new FenviviaPlusBaseResponse()
                    {
                        rspCode = "0",
                        rspMsg = "成功"
                    };

                    string rspstr = rsp.Serialize();
                    byte[] rspByte = JsonStringPackToTransferByteArray(rspstr, false);

                    _fakeServices.SendReply(recv.Message, rspByte, true);
                }


            };

            // Routes fake-service log lines through InfoLog whatever their level.
            _fakeServices.OnLog += FakeServices_OnLog;
        }

        private void FakeServices_OnLog(LogLevel level, string msg)
        {
            InfoLog("[FakeServices]" + msg);
        }

        private string _fakeRemoteAPPPwd_MD5_ServerString = "";
        #endregion

        #region ServicesAPI
        /// <summary>
        /// Serializes packing and publishing in PublishAppData.
        /// </summary>
        private object _publishLocker = new object();
        /// <summary>
        /// Reloads the data-feed credentials and sends the account with the Base64 MD5 password. On
        /// success it stores the token and user GUID, then checks strategy permission, then raises
        /// one permission update. Failures other than Kick set PermissionErrored, so the renew loop
        /// retries on the shorter interval. Only a manual call also rewrites both states and stops
        /// the checks.
        /// </summary>
        public LoginResult ServicesLogin(bool manual = false)
        {
            try
            {
                LoadDataFeedAccount();
                InfoLog(string.Format("權限驗證-Login with {0}",Account));
                // Restamps the renew timer, so the loop waits a full interval after any login
                // attempt.
                _lastCheckTokenTime = DateTime.Now;
                FenviviaPlusLoginRequesetData requestData = new FenviviaPlusLoginRequesetData()
                {
                    account = Account,
                    password = Pwd_MD5_Base64String,
                    kind = _mcKind.ToString()
                };

                FenviviaPlusBaseResponse rspObject = SendServicesRequest("Service/Login/PC", requestData);
                var rspType = rspObject.RspCodeType;
                switch (rspType)
                {
                    case EServicesRspCodeType.Success:
                        {
                            // data arrives untyped and is re-parsed from its string form into the
                            // login payload.
                            FenviviaPlusLoginData res = KWTools.JsonSupport.JsonHelper.Deserialize<FenviviaPlusLoginData>(rspObject.data.ToString());




                            JWT_Token = res.u_token;
                            UserGuid = res.u_guid;
                            WebApiPermission = new PermissionState(true,"權限驗證:驗證成功");
                            _keepingCheck = true;
                            PermissionErrored = false;
                            // Passing true suppresses the check's own update, so the single
                            // InvokePermissionUpdate below reports both states and the check does
                            // not call back into login.
                            CheckStrategyPermission(true, manual);
                            InvokePermissionUpdate(manual);

                            return new LoginResult()
                            {
                                Success = true,
                                Msg = "權限驗證:驗證成功"
                            };
                        }
                    // Reconnect and every unlisted code share this path. Kick matches its own case
                    // below, because case order in a C# switch does not affect matching.
                    case EServicesRspCodeType.Reconnect:
                    default:
                        WarnLog(string.Format("權限驗證發生問題:rspCode={0}|msg={1}", rspObject.rspCode, rspObject.rspMsg));
                        if (manual)
                        {
                            WebApiPermission = new PermissionState(false, "權限驗證:" + rspObject.rspMsg);
                            StrategyPermission = new PermissionState(false, "策略管理權限:權限驗證未通過");
                            InvokePermissionUpdate(manual);
                            _keepingCheck = false;
                        }
                        PermissionErrored = true;
                        return new LoginResult()
                        {
                            Success = false,
                            Msg = rspObject.rspMsg ?? ""
                        };
                    // Kick turns both states off and stops the renew loop's checks. It raises no
                    // permission update here and leaves PermissionErrored as it was.
                    case EServicesRspCodeType.Kick:
                        {
                            ErrorLog(string.Format("權限驗證失敗:rspCode={0}|msg={1}", rspObject.rspCode, rspObject.rspMsg));
                            if (rspType == EServicesRspCodeType.Kick)
                            {
                                WebApiPermission = new PermissionState(false, "權限驗證:" + rspObject.rspMsg);
                                StrategyPermission = new PermissionState(false, "策略管理權限:權限驗證未通過");
                                _keepingCheck = false;
                            }


                            return new LoginResult()
                            {
                                Success = false,
                                Msg = rspObject.rspMsg ?? ""
                            };
                        }
                }

            }
            catch (Exception ex)
            {
                ErrorLog(string.Format("權限驗證失敗:{0}|{1}", ex.Message, ex.GetSimplifiedStackTrace()));
                // On an exception the enable flag is kept and only the message changes, so a local
                // error does not revoke a permission already granted.
                WebApiPermission = new PermissionState(WebApiPermission.Enable, string.Format("權限驗證失敗:{0}|{1}", ex.Message, ex.GetSimplifiedStackTrace()));
                InvokePermissionUpdate(manual);
                PermissionErrored = true;
                return new LoginResult()
                {
                    Success = false,
                    Msg = string.Format("{0}|{1}", ex.Message, ex.GetSimplifiedStackTrace())
                };
            }
        }

        /// <summary>
        /// Asks the service for the address the app connector should use. Every failure returns
        /// null, which makes AppConnectorThread wait five seconds and try again. A Reconnect reply
        /// triggers a fresh login but still returns null for this attempt.
        /// </summary>
        public string GetTransferIP()
        {
            try
            {
                FenviviaGetTransferIPRequestObject requestData = new FenviviaGetTransferIPRequestObject() { term = "Transport", u_token = JWT_Token };
                FenviviaPlusBaseResponse rspObject = SendServicesRequest("Service/Transport/PC", requestData);

                switch (rspObject.RspCodeType)
                {

                    case EServicesRspCodeType.Success:
                        {
                            FenviviaTransferIPObject res = KWTools.JsonSupport.JsonHelper.Deserialize<FenviviaTransferIPObject>(rspObject.data.ToString());
                            return res.transport;
                        }
                    case EServicesRspCodeType.Reconnect:
                        {
                            ServicesLogin();
                            ErrorLog(string.Format("取得Solace串接伺服器失敗:{0}", rspObject.rspMsg));
                            return null;
                        }
                    default:
                        {
                            ErrorLog(string.Format("取得Solace串接伺服器失敗:{0}", rspObject.rspMsg));

                            return null;
                        }
                    case EServicesRspCodeType.Kick:
                        // Kick revokes both states and notifies with the forced-popup flag set. It
                        // also stops the renew checks and marks the error.
                        WebApiPermission = new PermissionState(false, "權限驗證:" + rspObject.rspMsg);
                        StrategyPermission = new PermissionState(false, "策略管理權限:權限驗證未通過");
                        InvokePermissionUpdate(true);
                        _keepingCheck = false;
                        PermissionErrored = true;
                        return null;
                }

            }
            catch (Exception ex)
            {
                ErrorLog(string.Format("取得Solace串接伺服器失敗:{0}|{1}", ex.Message, ex.GetSimplifiedStackTrace()));
                return null;
            }
        }

        /// <summary>
        /// Queries perms and perms_expiry with the current token. perms equal to 1 grants strategy
        /// permission and reports the expiry date; any other value denies it. Pass
        /// withServicesLogin true only from ServicesLogin or the renew loop. Those callers raise
        /// the update themselves and must not be re-entered.
        /// </summary>
        public bool CheckStrategyPermission(bool withServicesLogin, bool manual = false)
        {
            try {
                InfoLog(string.Format("策略控管驗證-Login with {0}", Account));

                FenviviaPlusGetUserDataRequest requestData = new FenviviaPlusGetUserDataRequest() { u_token = JWT_Token, field = new string[] { "perms", "perms_expiry" } };
                FenviviaPlusBaseResponse rspObject = SendServicesRequest("Service/Userinfo", requestData);
                switch (rspObject.RspCodeType)
                {
                    case EServicesRspCodeType.Success:
                        {
                            FenviviaPlusUserDataInfo res = KWTools.JsonSupport.JsonHelper.Deserialize<FenviviaPlusUserDataInfo>(rspObject.data.ToString());

                            if(res.perms == 1)
                            {
                                // perms_expiry has to be eight digits, year then month then day.
                                // Any other shape throws into the catch below, which keeps the
                                // previous enable flag.
                                DateTime dt = DateTime.ParseExact(res.perms_expiry, "yyyyMMdd", null);
                                Events.OnNotifyStrategyPermissionTimeLimit?.Invoke(dt);
                                StrategyPermission = new PermissionState(true, "策略管理權限:驗證成功");
                            }
                            else
                            {
                                StrategyPermission = new PermissionState(false, "策略管理權限:無權限或已到期");
                            }

                            if (!withServicesLogin)
                            {
                                InvokePermissionUpdate(manual);
                            }
                            _keepingCheck = true;
                            PermissionErrored = false;
                            return true;
                        }
                    // Reconnect and unlisted codes leave StrategyPermission as it was and only
                    // mark the error.
                    case EServicesRspCodeType.Reconnect:
                    default:
                        WarnLog(string.Format("查詢策略控管權限發生問題:rspCode={0}|msg={1}", rspObject.rspCode, rspObject.rspMsg));
                        // 由登入呼叫時不再重新登入，否則登入與查詢互相呼叫不止
                        if (!withServicesLogin)
                        {
                            ServicesLogin();
                        }
                        PermissionErrored = true;
                        return false;
                    // Warn rewrites the strategy state only for manual calls. Automatic checks
                    // keep the last state and just mark the error.
                    case EServicesRspCodeType.Warn:
                        WarnLog(string.Format("查詢策略控管權限失敗:rspCode={0}|msg={1}", rspObject.rspCode, rspObject.rspMsg));
                        if (manual)
                        {
                            StrategyPermission = new PermissionState(false, string.Format("策略管理權限驗證失敗:rspCode={0}|msg={1}", rspObject.rspCode, rspObject.rspMsg));

                            if (!withServicesLogin)
                            {
                                InvokePermissionUpdate(manual);
                            }
                        }
                        PermissionErrored = true;
                        return false;
                    case EServicesRspCodeType.Kick:
                        {
                            ErrorLog(string.Format("權限驗證失敗:rspCode={0}|msg={1}", rspObject.rspCode, rspObject.rspMsg));
                            if (rspObject.RspCodeType == EServicesRspCodeType.Kick)
                            {
                                WebApiPermission = new PermissionState(false, rspObject.rspMsg);
                                StrategyPermission = new PermissionState(false, "策略管理權限:權限驗證未通過");
                                _keepingCheck = false;
                            }

                            return false;
                        }
                }
            }
            catch (Exception ex)
            {
                ErrorLog(string.Format("策略管理權限驗證失敗:{0}|{1}", ex.Message, ex.GetSimplifiedStackTrace()));
                StrategyPermission = new PermissionState(StrategyPermission.Enable, string.Format("權限驗證失敗:{0}|{1}", ex.Message, ex.GetSimplifiedStackTrace()));
                InvokePermissionUpdate(manual);
                PermissionErrored = true;
                return false;
            }
        }

        
        /// <summary>
        /// Returns true only when the user-info reply has pwd_set equal to 1, and false on every
        /// failure. A Reconnect reply also triggers a fresh login before returning.
        /// </summary>
        public bool CheckRemotePwdExist()
        {
            try
            {
                FenviviaPlusGetUserDataRequest requestData = new FenviviaPlusGetUserDataRequest() { u_token = JWT_Token, field = new string[] { "perms", "perms_expiry" } };
                FenviviaPlusBaseResponse rspObject = SendServicesRequest("Service/Userinfo", requestData);
                switch (rspObject.RspCodeType)
                {
                    case EServicesRspCodeType.Success:
                        {
                            FenviviaPlusUserDataInfo res = KWTools.JsonSupport.JsonHelper.Deserialize<FenviviaPlusUserDataInfo>(rspObject.data.ToString());

                            _lastCheckAppPwdSet = res.pwd_set == 1;
                            return res.pwd_set == 1;
                        }
                    case EServicesRspCodeType.Reconnect:
                        ServicesLogin();
                        ErrorLog(string.Format("檢查遠端APP設置密碼發生錯誤:{0}", rspObject.rspMsg));
                        string errMsg = rspObject.rspMsg;
                        return false;
                    default:
                        ErrorLog(string.Format("檢查遠端APP設置密碼發生錯誤:{0}", rspObject.rspMsg));
                        errMsg = rspObject.rspMsg;
                        _lastCheckAppPwdSet = false;
                        return false;
                    case EServicesRspCodeType.Kick:
                        WebApiPermission = new PermissionState(false, "權限驗證:" + rspObject.rspMsg);
                        StrategyPermission = new PermissionState(false, "策略管理權限:權限驗證未通過");
                        InvokePermissionUpdate(true);
                        _keepingCheck = false;
                        PermissionErrored = true;
                        return false;
                }

            }
            catch (Exception ex)
            {
                ErrorLog(string.Format("檢查遠端APP設置密碼發生錯誤:{0}|{1}", ex.Message, ex.GetSimplifiedStackTrace()));
                return false;
            }
        }

        /// <summary>
        /// Sends the Base64 MD5 of the new password. Only after a successful reply does it store
        /// the password locally through AppPwd, which also writes it to the registry. Any rejection
        /// leaves the local value unchanged.
        /// </summary>
        public bool SetupAppPwd(string pwd, out string errMsg)
        {
            try
            {
                errMsg = "";
                byte[] md5Pwd = EncryptStringToMD5ByteArray(pwd);
                string base64Pwd = MD5ByteArrayToBase64String(md5Pwd);

                FenviviaPlusAppPwdRequestData requestData = new FenviviaPlusAppPwdRequestData() { u_token = JWT_Token, acct = Account, id = AppUserID, new_pwd = base64Pwd };
                FenviviaPlusBaseResponse rspObject = SendServicesRequest("Service/AppPwd/Set", requestData);
                switch (rspObject.RspCodeType)
                {
                    case EServicesRspCodeType.Success:
                        {
                            // Updating AppPwd here also changes the key used for every later
                            // packed app message.
                            AppPwd = pwd;
                            return true;
                        }
                    case EServicesRspCodeType.Reconnect:
                        ServicesLogin();
                        errMsg = rspObject.rspMsg;
                        WarnLog(string.Format("遠端APP設置密碼發生錯誤:{0}", errMsg));
                        return false;
                    default:
                        errMsg = rspObject.rspMsg;
                        WarnLog(string.Format("遠端APP設置密碼發生錯誤:{0}", errMsg));
                        return false;
                    case EServicesRspCodeType.Kick:
                        WebApiPermission = new PermissionState(false, "權限驗證:" + rspObject.rspMsg);
                        StrategyPermission = new PermissionState(false, "策略管理權限:權限驗證未通過");
                        InvokePermissionUpdate(true);
                        _keepingCheck = false;
                        PermissionErrored = true;
                        return false;
                }

            }
            catch (Exception ex)
            {
                ErrorLog(string.Format("遠端APP設置密碼發生錯誤:{0}|{1}", ex.Message, ex.GetSimplifiedStackTrace()));
                errMsg = string.Format("遠端APP設置密碼發生錯誤:{0}|{1}", ex.Message, ex.GetSimplifiedStackTrace());
                return false;
            }
        }

        public bool ChangeAppPwd(string oldPwd, string newPwd, out string errMsg, bool updateLocal = true)
        {
            // Hashing happens outside the try, so a null oldPwd or newPwd throws to the caller
            // instead of returning false.
            var md5_oldPwd = EncryptStringToMD5ByteArray(oldPwd);
            var md5_newPwd = EncryptStringToMD5ByteArray(newPwd);

            var base64_oldPwd = MD5ByteArrayToBase64String(md5_oldPwd);
            var base64_newPwd = MD5ByteArrayToBase64String(md5_newPwd);

            try
            {
                // The service decides by comparing old_pwd with the hash it holds. With
                // updateLocal false a success changes nothing locally, so this call can be used
                // only to verify.
                FenviviaPlusAppPwdRequestData requestData = new FenviviaPlusAppPwdRequestData() { u_token = JWT_Token, acct = Account, id = AppUserID, new_pwd = base64_newPwd, old_pwd = base64_oldPwd };
                FenviviaPlusBaseResponse rspObject = SendServicesRequest("Service/AppPwd/Update", requestData);
                switch (rspObject.RspCodeType)
                {
                    case EServicesRspCodeType.Success:
                        {
                            errMsg = "";
                            if (updateLocal)
                            {
                                AppPwd = newPwd;
                            }
                            return true;
                        }
                    case EServicesRspCodeType.Reconnect:
                        ServicesLogin();
                        errMsg = rspObject.rspMsg;
                        ErrorLog(string.Format("更新APP密碼發生問題:{0}", errMsg));
                        return false;
                    default:
                        errMsg = rspObject.rspMsg;
                        ErrorLog(string.Format("更新APP密碼發生問題:{0}", errMsg));
                        return false;
                    case EServicesRspCodeType.Kick:
                        WebApiPermission = new PermissionState(false, "權限驗證:" + rspObject.rspMsg);
                        StrategyPermission = new PermissionState(false, "策略管理權限:權限驗證未通過");
                        InvokePermissionUpdate(true);
                        _keepingCheck = false;
                        PermissionErrored = true;
                        errMsg = rspObject.rspMsg;
                        return false;
                }

            }
            catch (Exception ex)
            {
                ErrorLog(string.Format("遠端APP更新/檢查密碼發生錯誤:{0}|{1}", ex.Message, ex.GetSimplifiedStackTrace()));
                errMsg = string.Format("遠端APP更新//檢查密碼發生錯誤:{0}|{1}", ex.Message, ex.GetSimplifiedStackTrace());
                return false;
            }
        }

        /// <summary>
        /// Sends the local password as both old and new with updateLocal false. A success means the
        /// service holds the same hash, so this returns false; any failure, including a network
        /// error, reads as different. Example: the service holds the hash of abc while the local
        /// value is abd, the update is rejected, and the result is true.
        /// </summary>
        public bool CheckPwdDiff()
        {
            return !ChangeAppPwd(AppPwd, AppPwd, out _,false);
        }

        /// <summary>
        /// Wakes every second but acts only while _keepingCheck is set and the interval since
        /// _lastCheckTokenTime has passed. During an error streak it raises the hint after the
        /// notify threshold and revokes everything after the logout threshold. Otherwise it
        /// confirms the data-feed credentials are unchanged, then renews the token.
        /// </summary>
        private void AutoRenewToken()
        {
            while (!_threadClose)
            {
                Thread.Sleep(1000);
                if (!_keepingCheck)
                {
                    continue;
                }

                // Values are in seconds: 7200 is 2 hours, 86400 is 24 hours, 43200 is 12 hours and
                // 600 is 10 minutes. Test mode shortens them to 15 or 30 seconds.
                int _permissionErrorTimeoutLimitSecondUntilNotify = 7200;
                int _permissionErrorTimeoutLimitSecondUntilLogout = 86400;
                int _permissionTimeAutoChecktNormal = 43200;
                int _permissionTimeAutoChecktErrored = 600;
                if (IsTestMode)
                {
                    _permissionTimeAutoChecktNormal = 15;
                    _permissionErrorTimeoutLimitSecondUntilNotify = 30;
                    _permissionErrorTimeoutLimitSecondUntilLogout = 30;
                    _permissionTimeAutoChecktErrored = 15;
                }

                // Example: with an error streak that started at 10:00 and errored checks every 10
                // minutes, the first check at or after 12:00 raises the hint. Checks from 10:00
                // the next day revoke both states.
                if ((DateTime.Now - _lastCheckTokenTime).TotalSeconds >= (PermissionErrored ? _permissionTimeAutoChecktErrored : _permissionTimeAutoChecktNormal))
                {
                    // Stamped before any work, so a failing or throwing renew still waits a full
                    // interval before the next try.
                    _lastCheckTokenTime = DateTime.Now;

                    if (PermissionErrored)
                    {
                        if((DateTime.Now - _firstPermissionErrorTime).TotalSeconds >= _permissionErrorTimeoutLimitSecondUntilNotify)
                        {
                            // Raised on every check once the streak passes the notify threshold,
                            // not only once.
                            Events.OnPermissionErrorHint?.Invoke();
                        }

                        if ((DateTime.Now - _firstPermissionErrorTime).TotalSeconds >= _permissionErrorTimeoutLimitSecondUntilLogout)
                        {
                            ErrorLog(string.Format("FenviviaWebAPI驗證失敗:超過24小時驗證失敗"));
                            WebApiPermission = new PermissionState(false, "權限驗證:超過24小時權限驗證失敗");
                            StrategyPermission = new PermissionState(false, "策略管理權限:權限驗證未通過");
                            PermissionErrored = true;
                            _keepingCheck = false;
                            InvokePermissionUpdate(false);
                            continue;
                        }
                    }

                    // Reads the credentials fresh each time. Any change to the account or password
                    // revokes both states and stops the checks without contacting the service.
                    var accountAndPwd = GetAccountAndPwdFromDatafeed();
                    string accountDF = accountAndPwd[0];
                    string pwdDF = accountAndPwd[1];

                    if (accountDF != Account || pwdDF != Pwd)
                    {
                        WebApiPermission = new PermissionState(false, "權限驗證:資傳帳密已被更改，請重新登入");
                        StrategyPermission = new PermissionState(false, "策略管理權限:權限驗證未通過");
                        InvokePermissionUpdate(false);
                        _keepingCheck = false;
                        continue;
                    }

                    try
                    {
                        InfoLog(string.Format("BelveLiaAPI-RenewToken"));

                        FenviviaPlusRenewRequesetData requestData = new FenviviaPlusRenewRequesetData() { u_token = JWT_Token };
                        FenviviaPlusBaseResponse rspObject = SendServicesRequest("Service/Login/PC/Renew", requestData);
                        // Success is tested on the raw code 0 here, not on RspCodeType.
                        if (rspObject.rspCode == "0")
                        {
                            FenviviaPlusLoginData res = KWTools.JsonSupport.JsonHelper.Deserialize<FenviviaPlusLoginData>(rspObject.data.ToString());
                            JWT_Token = res.u_token;
                            UserGuid = res.u_guid;
                            
                            WebApiPermission = new PermissionState(true, "權限驗證:驗證成功");
                            _keepingCheck = true;
                            PermissionErrored = false;

                            // Passing true keeps the check from re-entering login or raising its
                            // own update; the update below covers both states.
                            CheckStrategyPermission(true);

                            InvokePermissionUpdate(false);
                            continue;
                        }
                        else
                        {
                            ErrorLog(string.Format("權限驗證失敗:rspCode={0}|msg={1}", rspObject.rspCode, rspObject.rspMsg));

                            // Kick revokes both states and stops further checks, and the shared
                            // update below then reports it.
                            if (rspObject.RspCodeType == EServicesRspCodeType.Kick)
                            {
                                WebApiPermission = new PermissionState(false, rspObject.rspMsg);
                                StrategyPermission = new PermissionState(false, "策略管理權限:權限驗證未通過");
                                _keepingCheck = false;
                            }
                            else if(rspObject.RspCodeType == EServicesRspCodeType.Warn)
                            {
                                WebApiPermission = new PermissionState(StrategyPermission.Enable, string.Format("權限驗證失敗:rspCode={0}|msg={1}", rspObject.rspCode, rspObject.rspMsg));
                                StrategyPermission = new PermissionState(StrategyPermission.Enable, StrategyPermission.StateMsg);
                            }
                            else if(rspObject.RspCodeType == EServicesRspCodeType.Reconnect)
                            {
                                // Reconnect hands off to ServicesLogin, which records success or
                                // failure itself, so the update and error flag below are skipped.
                                ServicesLogin();
                                continue;
                            }
                            InvokePermissionUpdate(false);
                            PermissionErrored = true;
                        }
                    }
                    catch (Exception ex)
                    {
                        // A thrown renew leaves both states unchanged and only marks the error, so
                        // the next attempt uses the shorter errored interval.
                        ErrorLog(string.Format("FenviviaWebAPI驗證失敗:{0}|{1}", ex.Message, ex.GetSimplifiedStackTrace()));
                        PermissionErrored = true;
                        continue;
                    }
                }


            }
        }

        /// <summary>
        /// When GlobalData allows notifications, queues one thread-pool item each for Discord and
        /// Telegram. It returns true at once without waiting, so delivery failures appear only in
        /// the error log.
        /// </summary>
        public bool SendAPPNotification(EAPPNotificationType msgType, string message)
        {
            if (GlobalData.GetInstance().MCKindHasNotify)
            {
                // A null message is sent as an empty string.
                ThreadPool.QueueUserWorkItem(o =>
                {
                    SendDiscord(message ?? "", 3000);
                });

                ThreadPool.QueueUserWorkItem(o =>
                {
                    SendTelegram(message ?? "", 3000);
                });
            }

            return true;
        }




        /// <summary>
        /// Posts the text as a form field with a bearer token, and skips the post when no token is
        /// configured. A status other than 200 becomes an exception that the catch logs, so callers
        /// never see a failure.
        /// </summary>
        private void SendLineNotify(string texts, int timeout = 3000)
        {
            string apiKey = LINENOTIFY_TOKEN;

            if (string.IsNullOrEmpty(apiKey))
            {
                return;
            }

            try
            {
                HttpAgent httpAgent = new HttpAgent();
                httpAgent.IgnoreSSLErrors = false;
                httpAgent.AsFormUrlEncoded();
                httpAgent.WithHeader(HttpRequestHeader.Authorization, $@"Bearer {apiKey}");
                httpAgent.WithData("message", texts);
                httpAgent.ExecPost("https://notify-api.line.me/api/notify");

                InfoLog("SendLineNotify:" + texts);
                if (httpAgent.ResponseCode != 200)
                {
                    throw new Exception($"推送資料內容有誤或伺服器回傳錯誤:{httpAgent.ResponseContent}");
                }


            }
            catch (Exception ex)
            {
                ErrorLog($"推送LineNotify錯誤:{ex.Message}|{ex.GetSimplifiedStackTrace()}");
            }
        }

        /// <summary>
        /// Posts JSON with the text under content to the configured webhook, and skips the post
        /// when none is set. Success is exactly status 204; any other status is logged as an error.
        /// </summary>
        private void SendDiscord(string texts, int timeout = 3000)
        {
            string webHook = DISCORD_WEBHOOK;

            if (string.IsNullOrEmpty(webHook))
            {
                return;
            }

            try
            {
                HttpAgent httpAgent = new HttpAgent();
                httpAgent.IgnoreSSLErrors = false;
                httpAgent.AsJson();

                httpAgent.WithData("content", texts);

                httpAgent.ExecPost(webHook);

                InfoLog("SendDiscord:" + texts);
                if (httpAgent.ResponseCode != 204)
                {
                    throw new Exception($"推送資料內容有誤或伺服器回傳錯誤:{httpAgent.ResponseContent}");
                }
            }
            catch (Exception ex)
            {
                ErrorLog($"推送Discord錯誤:{ex.Message}|{ex.GetSimplifiedStackTrace()}");
            }
        }

        /// <summary>
        /// Needs both the bot token and the chat id. The token goes into the request path, and the
        /// chat id and text go into the JSON body. A status other than 200 is logged.
        /// </summary>
        private void SendTelegram(string texts, int timeout = 3000)
        {
            string apiKey = TELEGRAM_API;
            string chatID = TELEGRAM_CHAT_ID;

            if (string.IsNullOrEmpty(apiKey) || string.IsNullOrEmpty(chatID) )
            {
                return;
            }

            try
            {
                HttpAgent httpAgent = new HttpAgent();
                httpAgent.IgnoreSSLErrors = false;
                httpAgent.AsJson();
                httpAgent.WithData("chat_id", chatID);
                httpAgent.WithData("text", texts);
                httpAgent.ExecPost($"https://api.telegram.org/bot{apiKey}/sendMessage");

                InfoLog("SendTelegram:" + texts);
                if (httpAgent.ResponseCode != 200)
                {
                    throw new Exception($"推送資料內容有誤或伺服器回傳錯誤:{httpAgent.ResponseContent}");
                }
            }
            catch (Exception ex)
            {
                ErrorLog($"推送Telegram錯誤:{ex.Message}|{ex.GetSimplifiedStackTrace()}");
            }
        }





        /// <summary>
        /// All service calls go through here. It serializes the request, gzips it without
        /// encryption and makes one synchronous Solace request to the login host. It always returns
        /// a response object: a transport failure becomes the SolaceNoResponse name in rspCode, and
        /// a local exception becomes LocalError.
        /// </summary>
        private FenviviaPlusBaseResponse SendServicesRequest(string topic, object requestObject)
        {
            try
            {


                string jsonStr = requestObject.Serialize();
                string err;
                byte[] transferByte;

                var retCode = SolaceRequester.SendSingleRequest(SolaceHostName, SolaceVPNName, SolaceUserName, SolaceUserPwd, topic, JsonStringPackToTransferByteArray(jsonStr, false), out transferByte, out err, SolaceHostName_Sub, true, InfoLog);

                if (retCode != SolaceSystems.Solclient.Messaging.ReturnCode.SOLCLIENT_OK)
                {
                    return new FenviviaPlusBaseResponse()
                    {
                        rspCode = EServicesApiReturnCodeEnum.SolaceNoResponse.ToString(),
                        rspMsg = retCode.ToString()+"|"+err
                    };
                }

                // The reply is unpacked the same way, gunzipped without decryption.
                return ReceiveDataUnPackToString(transferByte, false).Deserialize<FenviviaPlusBaseResponse>();

            }
            catch (Exception ex)
            {
                return new FenviviaPlusBaseResponse()
                {
                    rspCode = EServicesApiReturnCodeEnum.LocalError.ToString(),
                    rspMsg = "本機執行錯誤|" + ex.Message + ex.GetSimplifiedStackTrace()
                };
            }
        }

        /// <summary>
        /// Takes the account and password from the saved data-feed connection for the current kind.
        /// If none is saved, Account and Pwd become empty strings. Test mode replaces everything
        /// with the fixed test account.
        /// </summary>
        private void LoadDataFeedAccount()
        {
            string account = "";
            string pwd = "";
            string brokerID = "";
            ConnectionParams dfCon = GetDataFeedConnectionParams();
            if (dfCon != null)
            {
                account = dfCon.Account;
                pwd = dfCon.Pws;

                if (_mcKind != MCKind.FenviviaPlus)
                {
                    brokerID = dfCon.BrokerUserID;
                }
                else
                {
                    AppUserID = account;
                }
            }

            if (IsTestMode)
            {
                Account = Account_Test;
                Pwd = Pwd_Test;
                brokerID = Account_Test;
                AppUserID = brokerID;
                return;
            }

            Account = account;
            Pwd = pwd;
            AppUserID = brokerID;
        }



        /// <summary>
        /// Maps the kind to the brokerage whose saved connection holds the credentials.
        /// FenviviaPlus and any unlisted kind both use Fenvivia_Web.
        /// </summary>
        private ConnectionParams GetDataFeedConnectionParams()
        {
            EnBrokerage brokerage;
            switch (_mcKind)
            {
                case MCKind.Master:
                    brokerage = EnBrokerage.MasterW;
                    break;
                case MCKind.Online:
                    brokerage = EnBrokerage.Online;
                    break;
                case MCKind.TradeStation:
                    brokerage = EnBrokerage.TradeStation;
                    break;
                case MCKind.IB:
                    brokerage = EnBrokerage.IB;
                    break;
                case MCKind.Fenvivia:
                    brokerage = EnBrokerage.Fenvivia;
                    break;
                case MCKind.CTP:
                    brokerage = EnBrokerage.CTP;
                    break;
                case MCKind.TNS:
                    brokerage = EnBrokerage.TNS;
                    break;
                case MCKind.FenviviaPlus:
                    brokerage = EnBrokerage.Fenvivia_Web;
                    break;
                default:
                    brokerage = EnBrokerage.Fenvivia_Web;
                    break;
            }

            return ConnectionParams.LoadFromStorage(brokerage);
        }

        /// <summary>
        /// Encodes the JSON as UTF-8, gzips it and AES-encrypts it only when encryptByAppPwd is
        /// true. The key is customEncryptedPwd if given, otherwise the hex hash of AppPwd. The
        /// receiving side has to use the same flag and password, or it cannot read the payload.
        /// </summary>
        private byte[] JsonStringPackToTransferByteArray(string jsonStr, bool encryptByAppPwd, string customEncryptedPwd ="")
        {
            string pwd;
            if (string.IsNullOrEmpty(customEncryptedPwd))
            {
                pwd = AppPwd_MD5_ServerReadableString;
            }
            else
            {
                pwd = customEncryptedPwd;
            }

            AESCrypter crypter = new AESCrypter(Encoding, pwd, pwd);

            byte[] gZipByte = Core.Gzip.GZip.Gzip(Encoding.GetBytes(jsonStr));
            byte[] transferByte = gZipByte;

            if (encryptByAppPwd)
            {
                transferByte = crypter.Encrypt(gZipByte);
            }

            return transferByte;
        }

        /// <summary>
        /// Reverses the packing: optional AES decryption with the chosen password, then gunzip,
        /// then UTF-8 decoding. A wrong password or flag throws from decryption or gunzip.
        /// </summary>
        private string ReceiveDataUnPackToString(byte[] data, bool dncryptByAppPwd, string customDncryptPwd = "")
        {
            string pwd;
            if (string.IsNullOrEmpty(customDncryptPwd))
            {
                pwd = AppPwd_MD5_ServerReadableString;
            }
            else
            {
                pwd = customDncryptPwd;
            }

            AESCrypter crypter = new AESCrypter(Encoding, pwd, pwd);
            byte[] jsonBytes = Core.Gzip.GZip.UnGzip(dncryptByAppPwd ? crypter.Decrypt(data) : data);
            return Encoding.GetString(jsonBytes);
        }

        /// <summary>
        /// Returns the account, password and broker user id in that order, read fresh on each call.
        /// Unlike LoadDataFeedAccount it sets no properties, so the renew loop can compare the
        /// result against the values in use.
        /// </summary>
        private string[] GetAccountAndPwdFromDatafeed()
        {
            string account = "";
            string pwd = "";
            string brokerUserID = "";
            ConnectionParams dfCon = GetDataFeedConnectionParams();
            if (dfCon != null)
            {
                account = dfCon.Account;
                pwd = dfCon.Pws;

                brokerUserID = dfCon.BrokerUserID;
            }

            if (IsTestMode)
            {
                account = Account_Test;
                pwd = Pwd_Test;
                brokerUserID = Account_Test;

                return new string[3] { account, pwd, brokerUserID };
            }

            return new string[3] { account, pwd, brokerUserID };
        }

        #region Encryption
        private static string MD5ByteArrayToBase64String(byte[] source)
        {
            return Convert.ToBase64String(source);
        }

        /// <summary>
        /// MD5 always yields 16 bytes, whatever the length of the input.
        /// </summary>
        private static byte[] EncryptStringToMD5ByteArray(string sourceStr)
        {
            using (MD5 md5Hash = MD5.Create())
            {
                byte[] sourceByte = Encoding.UTF8.GetBytes(sourceStr);
                return md5Hash.ComputeHash(sourceByte);
            }
        }

        /// <summary>
        /// Writes each byte as lowercase hex padded to two digits, so 0x0A becomes 0a, not a. A
        /// 16-byte MD5 gives 32 characters.
        /// </summary>
        private static string MD5ByteArrayToServerReadableString(byte[] source)
        {
            StringBuilder sBuilder = new StringBuilder(32);

            for (int i = 0; i < source.Length; i++)
            {
                sBuilder.Append(source[i].ToString("x").PadLeft(2,'0'));
            }

            string retStr = sBuilder.ToString();

            sBuilder = null;

            return retStr;
        }

        #endregion

        private void OpenNetworkSSLSetting()
        {
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Ssl3 | SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
        }
        /// <summary>
        /// Reports both current states together and forwards manual as the forceShowPoput flag.
        /// </summary>
        private void InvokePermissionUpdate(bool manual = false)
        {
            Events.OnPermissionsUpdate?.Invoke(WebApiPermission, StrategyPermission,manual);
        }

        /// <summary>
        /// All three log helpers add the same prefix and do nothing when their callback is null.
        /// Events itself has to be non-null.
        /// </summary>
        private void InfoLog(string msg)
        {
            Events.OnLog?.Invoke("{FenviviaWebAPI}:" + msg);
        }

        private void ErrorLog(string msg)
        {
            Events.OnErrorLog?.Invoke("{FenviviaWebAPI}:" + msg);
        }

        private void WarnLog(string msg)
        {
            Events.OnWarnLog?.Invoke("{FenviviaWebAPI}:" + msg);
        }

        #endregion
        #region AppConnect
        /// <summary>
        /// Drives AppConnectorThread. Inited means connect on the next pass, Connected means watch
        /// the heartbeat and disconnects, and any other value only reports that nothing is sent.
        /// </summary>
        public APPConnecterState AppConnectorState;
        private SolaceMessenger _appConnecter;
        private Thread _appConnecterThread;
        /// <summary>
        /// Refreshed on connect and on each heartbeat from the current device. Twenty minutes
        /// without one triggers a sign-off publish.
        /// </summary>
        public DateTime LastAppHeartBeatTime = DateTime.Now;

        /// <summary>
        /// Replaces the receive queue, sets the state to Inited, disposes any messenger and
        /// re-enables the loop, so the next pass looks up the address and reconnects.
        /// APPStartConnectInit's handler enqueues into this queue, so it has to exist before a
        /// connection succeeds.
        /// </summary>
        public void InitAppConnector()
        {
            if (_solaceRecvJobQueue != null)
            {
                _solaceRecvJobQueue.Dispose();
            }
            // Queued packages are processed by OnAPPConnectorPackRecv, the handler given here.
            _solaceRecvJobQueue = new AutoJobQueue<SolaceReceivePackage>(OnAPPConnectorPackRecv);

            AppConnectorState = APPConnecterState.Inited;

            if (_appConnecter != null)
            {
                _appConnecter.Dispose();
            }
            _appConnecter = null;
            appConnectThreadloopDisabled = false;
        }



        private AutoJobQueue<SolaceReceivePackage> _solaceRecvJobQueue;

        /// <summary>
        /// Refuses with an error text unless the state is Connected, then publishes encrypted with
        /// the app password hash. An empty err means the publish succeeded. The lock serializes
        /// concurrent publishes.
        /// </summary>
        public void PublishAppData(string topic, string JsonStr,out string err)
        {
            err = "";
            if(AppConnectorState != APPConnecterState.Connected)
            {
                err = "AppConnector未連接";
                return;
            }
            lock (_publishLocker)
            {
                byte[] transferByte = JsonStringPackToTransferByteArray(JsonStr, true);

                var sendRtn = _appConnecter.Publish(topic, transferByte, true);
                if(sendRtn != CatchedReturnCode.Success)
                {
                    // A failed publish reports the payload length and the return code, and nothing
                    // is retried.
                    err =string.Format("PublishAppDataFailed:dataLength = {0}|{1}",transferByte.Length, sendRtn) ;
                }
            }
        }

        /// <summary>
        /// Set by the messenger's critical-disconnect event and cleared by the connector loop,
        /// which then returns to Inited to reconnect.
        /// </summary>
        public bool _appSolaceCriticalDisconnect = false;
        /// <summary>
        /// Sleeps 500 ms per pass unless a branch continues early. In Inited it waits for
        /// GlobalData permission, fetches the transfer address and connects a new messenger,
        /// retrying every 5 seconds on failure. In Connected it handles heartbeat timeouts and
        /// critical disconnects. Exceptions are logged, and the loop continues.
        /// </summary>
        private void AppConnectorThread()
        {
            while (!_threadClose)
            {
                try
                {
                    if(_mcKind != MCKind.FenviviaPlus)
                    {
                        appConnectThreadloopDisabled = true;
                        continue;
                    }

                    if (appConnectThreadloopDisabled)
                    {
                        Thread.Sleep(500);
                        continue;
                    }

                    if (AppConnectorState == APPConnecterState.Inited)
                    {
                        if (!GlobalData.GetInstance().FenviviaPlusPermissions)
                        {
                            Thread.Sleep(500);
                            continue;
                        }

                        if(_appConnecter != null)
                        {
                            _appConnecter.Dispose();
                        }
                        _appConnecter = null;

                        // The address is requested again on each reconnect, so a changed address
                        // is picked up.
                        SolaceHostName_Trasfer = GetTransferIP();
                        if(SolaceHostName_Trasfer == null)
                        {
                            WarnLog("SolaceIP查詢失敗");
                            Thread.Sleep(5000);
                            continue;
                        }

                        // The connector is disabled for this value, and the loop idles until
                        // InitAppConnector clears the flag.
                        if(SolaceHostName_Trasfer == "0.0.0.0")
                        {
                            WarnLog("本資傳帳號為試用帳號，停用AppConnector");

                            appConnectThreadloopDisabled = true;

                            continue;
                        }

                        _appConnecter = new SolaceMessenger(SolaceHostName_Trasfer, SolaceVPNName, SolaceUserName, SolaceUserPwd, 3, true,false);

                        _appConnecter.OnCriticalDisconnect += delegate(object sender)
                        {
                            _appSolaceCriticalDisconnect = true;
                        };

                        _appConnecter.OnLog += (LogLevel level, string msg) =>
                        {
                            if (level == LogLevel.Info || level ==  LogLevel.Warn)
                            {
                                Events.OnLog?.Invoke($"[AppConnector]:{msg}");
                            }
                        };

                        CatchedReturnCode rtn = _appConnecter.Connect();
                        if (rtn == CatchedReturnCode.Success)
                        {
                            // Topics are subscribed before the state becomes Connected, so
                            // PublishAppData keeps refusing until the subscriptions are in place.
                            APPStartConnectInit();

                            
                            Events.OnMsgTunnelTypeChanged?.Invoke("[AppConnector]:傳輸管道:Solace");
                            AppConnectorState = APPConnecterState.Connected;
                            LastAppHeartBeatTime = DateTime.Now;
                        }
                        else
                        {
                            Events.OnErrorLog?.Invoke($"[APPConnector]:SolaceConnectFailed:{rtn}");
                            Thread.Sleep(5000);
                        }
                    }
                    else if(AppConnectorState == APPConnecterState.Connected)
                    {
                        if((DateTime.Now - LastAppHeartBeatTime).TotalMinutes >= 20)
                        {
                            // Acts only while a device is known, and clearing CurrentDeviceID
                            // afterwards stops repeated sign-offs. The heartbeat check in
                            // OnAPPConnectorPackRecv then matches no device until CurrentDeviceID
                            // is set again.
                            if (CurrentDeviceID != null && !IsTestMode)
                            {
                                APPSignOn_Publish signOnRQ = new APPSignOn_Publish()
                                {
                                    state = -2,
                                    msg = "長時間未收到心跳",
                                    time = DateTime.Now.ToString("yyyyMMddHHmmss")
                                };

                                // Publishes state -2 with a yyyyMMddHHmmss timestamp to the
                                // device's signon topic and ignores any publish error.
                                PublishAppData($"{UserGuid}/{CurrentDeviceID}/signon", signOnRQ.Serialize(), out var _);

                                CurrentDeviceID = null;

                                continue;
                            }
                        }

                        // Resets the heartbeat time so the fresh connection is not treated as
                        // stale right away.
                        if(_appSolaceCriticalDisconnect)
                        {
                            Events.OnMsgTunnelTypeChanged?.Invoke("[AppConnector]:傳輸管道:無");
                            AppConnectorState = APPConnecterState.Inited;
                            LastAppHeartBeatTime = DateTime.Now;
                            _appSolaceCriticalDisconnect = false;

                            continue;
                        }
                    }
                    else
                    {
                        // Any other state reports that nothing is sent, on every pass.
                        Events.OnMsgTunnelTypeChanged?.Invoke("[AppConnector]:不傳送");
                    }
                }
                catch
                {
                    ErrorLog("AppConnector發生錯誤，重新連一輪");
                    continue;
                }


                Thread.Sleep(500);
            }

            // The messenger is disposed only when the loop ends because _threadClose was set.
            _appConnecter?.Dispose();
        }

        /// <summary>
        /// Subscribes under the user GUID with a wildcard device level for requests and heartbeats,
        /// plus the user-level signon topic, and sends every received package to the job queue.
        /// UserGuid has to be set by a login first; an empty GUID gives topics with an empty first
        /// level.
        /// </summary>
        private void APPStartConnectInit()
        {
            _appConnecter.SubscribeTopic($"{UserGuid}/*/Exucute");
            _appConnecter.SubscribeTopic($"{UserGuid}/*/Query");
            _appConnecter.SubscribeTopic($"{UserGuid}/*/Subscribe");
            _appConnecter.SubscribeTopic($"{UserGuid}/*/Unsubscribe");
            _appConnecter.SubscribeTopic($"{UserGuid}/*/h");
            _appConnecter.SubscribeTopic($"{UserGuid}/signon");

            _appConnecter.OnReceive += (recv) =>
            {
                _solaceRecvJobQueue.Enqueue(recv);
            };


            Events.OnAppConnectorInited?.Invoke();
        }

        /// <summary>
        /// True only when the first level equals UserGuid and the second level is exactly Internel.
        /// Example: guid/Internel/x counts as internal, while guid/device/Internel does not.
        /// </summary>
        public bool TopicIsLineServices(SolaceTopic topic)
        {
            var name = topic.Head;

            if(name != null)
            {
                if(name.Name == UserGuid)
                {
                    var sub = name.Child;

                    if(sub != null)
                    {
                        if(sub.Name == "Internel")
                        {
                            return true;
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Splits traffic with TopicIsLineServices. App messages are decrypted with the app
        /// password hash. A heartbeat from the current device is answered directly with the time;
        /// anything else goes to OnAppMsgRecv, and a non-empty reply is sent back encrypted the
        /// same way. Internal messages use the GUID-derived password in both directions.
        /// </summary>
        private void OnAPPConnectorPackRecv(SolaceReceivePackage recv)
        {
            try
            {
                SolaceTopic topic = new SolaceTopic(recv.TopicName);
                if (!TopicIsLineServices(topic))
                {
                    string jsonStr = "";
                    //解碼
                    try
                    {
                        // A decryption or gunzip failure drops the message without any reply.
                        jsonStr = ReceiveDataUnPackToString(recv.BinaryAttachment, true);
                    }
                    catch
                    {
                        ErrorLog($"接收APP訊息錯誤Topic={recv.TopicName}|資料解碼失敗");
                        return;
                    }

                    // Only a heartbeat on the current device's topic refreshes
                    // LastAppHeartBeatTime. Heartbeats from other devices fall through to
                    // OnAppMsgRecv.
                    if (topic.OriginalTopicString == $"{UserGuid}/{CurrentDeviceID}/h")
                    {
                        LastAppHeartBeatTime = DateTime.Now;
                        string rspRT = new APPHeartBeat_Response()
                        {
                            rt = DateTime.Now.ToString("yyyyMMddHHmmss")
                        }.Serialize();

                        _appConnecter.SendReply(recv.Message, JsonStringPackToTransferByteArray(rspRT, true), true);
                        return;
                    }

                    InfoLog($"接收APP訊息:{jsonStr}");
                    string rtn = Events.OnAppMsgRecv?.Invoke(topic, jsonStr);

                    if (string.IsNullOrEmpty(rtn))
                    {
                        return;
                    }

                    InfoLog($"回傳APP訊息:{rtn}");

                    byte[] transferByte = JsonStringPackToTransferByteArray(rtn, true);

                    var rtnCode = _appConnecter.SendReply(recv.Message, transferByte, true);

                    if (rtnCode != CatchedReturnCode.Success)
                    {
                        ErrorLog($"回傳APP訊息失敗:{string.Format("dataLength = {0}|{1}", transferByte.Length, rtnCode)}");
                    }

                }
                else// 內部訊息傳送
                {
                    // Unlike the app path, a decode failure here reaches the outer catch and is
                    // logged with the exception.
                    string jsonStr = ReceiveDataUnPackToString(recv.BinaryAttachment, true, LineServicesTransferPwd_MD5_ServerReadableString);
                    InfoLog($"接收LineServices訊息:{jsonStr}");
                    string rtn = Events.OnAppMsgRecv?.Invoke(topic, jsonStr);

                    if (string.IsNullOrEmpty(rtn))
                    {
                        return;
                    }

                    InfoLog($"回傳LineServices訊息:{rtn}");

                    byte[] transferByte = JsonStringPackToTransferByteArray(rtn, true, LineServicesTransferPwd_MD5_ServerReadableString);
                    var rtnCode = _appConnecter.SendReply(recv.Message, transferByte, true);

                    if (rtnCode != CatchedReturnCode.Success)
                    {
                        ErrorLog($"回傳APP訊息失敗:{string.Format("dataLength = {0}|{1}", transferByte.Length, rtnCode)}");
                    }
                }

            }
            catch (Exception ex)
            {
                ErrorLog($"接收APP訊息錯誤Topic={recv.TopicName}|{ex.Message}|{ex.GetSimplifiedStackTrace()}");
            }
        }

        #endregion
    }
}
