/*
 * Answers requests that a mobile app sends over Solace topics, and returns one JSON reply string
 * per message. BelveLiaAPI_OnAppMsgRecv routes each request by the shape of its topic.
 * Line-service topics get read-only queries only. Topics under the current user GUID and the
 * signed-in device ID also get execute, subscribe, unsubscribe and heartbeat commands. A "signon"
 * segment hands the session to a new device. Query branches take snapshots from the rest of
 * PELRATOR and wrap them through ProcessAPPBasicQuery, and calls share state through
 * _subscribedDictionary, BelveLiaAPI.CurrentDeviceID and BelveLiaAPI.LastAppHeartBeatTime.
 */
using Core.BaseBroker;
using Core.PELRATOR.SettingList;
using Core.GlobalData;
using Core.BelveLia;
using Core.BelveLia.APPJson;
using Core.Setting;
using Core.Setting.LogUpload;
using Core.Strategy;
using Core.UI;
using ExtLib.Enum;
using KWTools.JsonSupport;
using KwayExceptionLib;
using FenviviaSolace.Net;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Runtime.Remoting;
using System.Threading;
using System.Windows.Forms;

namespace Core.PELRATOR
{
    public partial class PELRATOR : IDisposable
    {
        /// <summary>
        /// Returns the serialized reply for one app message. It returns an empty string when the
        /// user GUID does not match or when anything throws, including a malformed jsonStr. Topic
        /// segments are walked through Head and then Child, and in both accepted branches the
        /// command name is the third segment.
        /// </summary>
        private string BelveLiaAPI_OnAppMsgRecv(SolaceTopic topic, string jsonStr)
        {
            _applogger?.Info("[PELRATOR]接收APP訊息:topic=" + topic.OriginalTopicString);
            try
            {
                var firstTopicElement = topic.Head;
                // Line-service topics are checked before the GUID branch, so they never need a
                // signed-in device.
                if (BelveLiaAPI.TopicIsLineServices(topic))
                {
                    var child = firstTopicElement.Child.Child;
                    // Only request.term is read here, and it selects the query inside the Query
                    // command. A deserialization failure jumps to the outer catch, which yields
                    // "".
                    var request = JsonHelper.Deserialize<BasicAPPRequest>(jsonStr);
                    _applogger?.Info($"[PELRATOR]APP-{child.Name}:{request.term}");
                    switch (child.Name)
                    {
                        // Exucute, Subscribe, Unsubscribe and heartbeat are only logged on this
                        // path, and then they fall through to the NotSupported reply below.
                        case "Exucute":
                            {
                                WarningLog("LineServices不支援Exucute");
                                break;
                            }
                        case "Query":
                            {
                                // A term with no matching case breaks out of this switch and
                                // receives NotSupported.
                                switch (request.term)
                                {
                                    case "RealPosition":
                                        {
                                            return ProcessAPPBasicQuery(request.term, GetAllRealPositionForAPP());
                                        }
                                    case "Account":
                                        {
                                            return ProcessAPPBasicQuery(request.term, GetAcctInfosForApp());
                                        }
                                    case "Wash":
                                        {
                                            // Values.ToArray takes a snapshot of the wash states,
                                            // so the reply is built from a fixed array rather than
                                            // the live collection.
                                            return ProcessAPPBasicQuery(request.term, _currentWsashStatesForApp.Values.ToArray());
                                        }
                                    case "StrategyPosition":
                                        {
                                            // Each strategy item is wrapped in an app-facing
                                            // position view. The typed array then goes to
                                            // ProcessAPPBasicQuery.
                                            var allStrategyItemDatas = GetNowAllStrategyItemDatas();
                                            var result = new List<StrategyPosition_ForApp>();

                                            foreach (var item in allStrategyItemDatas)
                                            {
                                                result.Add(new StrategyPosition_ForApp(item));
                                            }

                                            return ProcessAPPBasicQuery(request.term, result.ToArray());
                                        }
                                    case "StrategyKPI":
                                        {
                                            // Same walk as StrategyPosition, but each item is
                                            // turned into a KPI view.
                                            var allStrategyItemDatas = GetNowAllStrategyItemDatas();
                                            var result = new List<StrategyKPI_ForApp>();

                                            foreach (var item in allStrategyItemDatas)
                                            {
                                                result.Add(new StrategyKPI_ForApp(item));
                                            }
                                            return ProcessAPPBasicQuery(request.term, result.ToArray());
                                        }
                                    case "WarnOrder":
                                        {
                                            return ProcessAPPBasicQuery(request.term, GetNowAllIncompleteOrderDatas());
                                        }
                                    case "StrategyList":
                                        {
                                            return ProcessAPPBasicQuery(request.term, GetNowAllStrategyItemDatas());
                                        }
                                    case "Order":
                                        {
                                            return ProcessAPPBasicQuery(request.term, GetNowAllMasterOrderDatasForDisplay());
                                        }
                                    case "StrategyMain":
                                        {
                                            return ProcessAPPBasicQuery(request.term, GetNowAllMasterSymbolStrategyDatas());
                                        }
                                    case "ConnectState":
                                        {
                                            // ConnectState does not use ProcessAPPBasicQuery,
                                            // because its reply combines broker and datafeed lists
                                            // in one object.
                                            return ProcessConnectStateQuery();
                                        }
                                    case "BrokerType":
                                        {
                                            return ProcessAPPBasicQuery(request.term, GetBrokerListNames());
                                        }
                                }
                                break;
                            }
                        case "Subscribe":
                            {
                                WarningLog("LineServices不支援Subscribe");
                                break;
                            }
                        case "Unsubscribe":
                            {
                                WarningLog("LineServices不支援Unsubscribe");
                                break;
                            }
                        case "h":
                            {
                                WarningLog("LineServices不支援心跳包");
                                break;
                            }
                    }
                    // Reached by every line-service command except a Query with a known term.
                    return JsonHelper.Serialize(BuildAPPResponse((int)EAppSolaceRspCode.NotSupported));
                }
                else if (firstTopicElement != null && firstTopicElement.Name == BelveLiaAPI.UserGuid)
                {
                    // The second segment must equal the device ID that signed on last. The only
                    // other accepted value is "signon".
                    var secondTopicElement = firstTopicElement.Child;
                    if (secondTopicElement.Name == BelveLiaAPI.CurrentDeviceID)
                    {
                        // Commands from this point on come only from the signed-in device.
                        _applogger?.Info("[PELRATOR]接收來自此DeviceID的APP請求=" + BelveLiaAPI.CurrentDeviceID);
                        var child = secondTopicElement.Child;
                        var request = JsonHelper.Deserialize<BasicAPPRequest>(jsonStr);
                        _applogger?.Info($"[PELRATOR]APP-{child.Name}:{request.term}");
                        switch (child.Name)
                        {
                            case "Exucute":
                                {
                                    // Execute terms change state: strategy enable flags, log
                                    // upload, or engine and broker connections.
                                    switch (request.term)
                                    {
                                        case "StrategyAction":
                                            {
                                                return ProcessAPPStrategyActionChange(jsonStr);
                                            }
                                        case "LogUpload":
                                            {
                                                return ProcessAPPUploadLog(jsonStr);
                                            }
                                        case "ConnectState":
                                            {
                                                return ProcessAPPChangeConnectState(jsonStr);
                                            }
                                    }
                                    // An unknown execute term leaves the switch and is answered
                                    // with NotSupported.
                                    break;
                                }
                            case "Query":
                                {
                                    // This query table repeats the line-service one term for term,
                                    // so a new query term must be added in both places.
                                    switch (request.term)
                                    {
                                        case "RealPosition":
                                            {
                                                return ProcessAPPBasicQuery(request.term, GetAllRealPositionForAPP());
                                            }
                                        case "Account":
                                            {
                                                return ProcessAPPBasicQuery(request.term, GetAcctInfosForApp());
                                            }
                                        case "Wash":
                                            {
                                                return ProcessAPPBasicQuery(request.term, _currentWsashStatesForApp.Values.ToArray());
                                            }
                                        case "StrategyPosition":
                                            {
                                                var allStrategyItemDatas = GetNowAllStrategyItemDatas();
                                                var result = new List<StrategyPosition_ForApp>();
                                                
                                                foreach (var item in allStrategyItemDatas)
                                                {
                                                    result.Add(new StrategyPosition_ForApp(item));
                                                }

                                                return ProcessAPPBasicQuery(request.term, result.ToArray());
                                            }
                                        case "StrategyKPI":
                                            {
                                                var allStrategyItemDatas = GetNowAllStrategyItemDatas();
                                                var result = new List<StrategyKPI_ForApp>();
                                                
                                                foreach (var item in allStrategyItemDatas)
                                                {
                                                    result.Add(new StrategyKPI_ForApp(item));
                                                }
                                                return ProcessAPPBasicQuery(request.term, result.ToArray());
                                            }
                                        case "WarnOrder":
                                            {
                                                return ProcessAPPBasicQuery(request.term, GetNowAllIncompleteOrderDatas());
                                            }
                                        case "StrategyList":
                                            {
                                                return ProcessAPPBasicQuery(request.term, GetNowAllStrategyItemDatas());
                                            }
                                        case "Order":
                                            {
                                                return ProcessAPPBasicQuery(request.term, GetNowAllMasterOrderDatasForDisplay());
                                            }
                                        case "StrategyMain":
                                            {
                                                return ProcessAPPBasicQuery(request.term, GetNowAllMasterSymbolStrategyDatas());
                                            }
                                        case "ConnectState":
                                            {
                                                return ProcessConnectStateQuery();
                                            }
                                        case "BrokerType":
                                            {
                                                return ProcessAPPBasicQuery(request.term, GetBrokerListNames());
                                            }
                                    }
                                    break;
                                }
                            case "Subscribe":
                                {
                                    _applogger?.Info("[PELRATOR]APP訂閱資訊:" + request.term);
                                    try
                                    {
                                        // Only terms that already exist as keys in
                                        // _subscribedDictionary can be subscribed. Any other term
                                        // gets InvalidParam, and no entry is added for it.
                                        if (!_subscribedDictionary.ContainsKey(request.term))
                                        {
                                            return JsonHelper.Serialize(BuildAPPResponse((int)EAppSolaceRspCode.InvalidParam));
                                        }
                                        // The term is passed to PrepareSubscribe. Any exception it
                                        // throws is turned into an Exception reply that carries
                                        // the message and a simplified stack trace.
                                        PrepareSubscribe(request.term);
                                        return JsonHelper.Serialize(BuildAPPResponse((int)EAppSolaceRspCode.Success));
                                    }
                                    catch (Exception ex)
                                    {
                                        return JsonHelper.Serialize(BuildAPPResponse((int)EAppSolaceRspCode.Exception, $"訂閱失敗，錯誤原因:{ex.Message}|{ex.GetSimplifiedStackTrace()}"));
                                    }
                                }
                            case "Unsubscribe":
                                {
                                    _applogger?.Info("[PELRATOR]APP解訂閱:" + request.term);
                                    // Unsubscribe sets the flag to false and keeps the key, so a
                                    // later Subscribe for the same term still passes the
                                    // ContainsKey check.
                                    if (_subscribedDictionary.ContainsKey(request.term))
                                    {
                                        _subscribedDictionary[request.term] = false;
                                        return JsonHelper.Serialize(BuildAPPResponse((int)EAppSolaceRspCode.Success));
                                    }
                                    return JsonHelper.Serialize(BuildAPPResponse((int)EAppSolaceRspCode.InvalidParam));
                                }
                            case "h":
                                {
                                    // A heartbeat only stamps the local time on BelveLiaAPI and
                                    // replies Success.
                                    BelveLiaAPI.LastAppHeartBeatTime = DateTime.Now;
                                    return JsonHelper.Serialize(BuildAPPResponse((int)EAppSolaceRspCode.Success));
                                }
                        }
                        return JsonHelper.Serialize(BuildAPPResponse((int)EAppSolaceRspCode.NotSupported));
                    }
                    else if (secondTopicElement.Name == "signon")
                    {
                        // Signon is accepted from any device ID under this user GUID, including
                        // when no device has signed on yet.
                        return ProcessAPPSignon(jsonStr);
                    }

                    // Reached when the second segment is neither the current device ID nor
                    // "signon". The reply carries the NoLogin code, its description and null data.
                    _applogger?.Info("[PELRATOR]接收到非登入狀態的裝置ID");

                    var response = new FenviviaPlusBaseResponse();
                    response.rspCode = ((int)EAppSolaceRspCode.NoLogin).ToString();
                    response.rspMsg = EAppSolaceRspCode.NoLogin.GetEnumDescription();
                    response.data = null;

                    return JsonHelper.Serialize(response);
                }
                else
                {
                    // A foreign GUID gets no reply body; execution falls through to return "".
                    _applogger?.Info("[PELRATOR]接收到不正確的UserGUID");
                }

            }
            catch (Exception ex)
            {
                // Exceptions are logged with the topic and the raw JSON, and the caller receives
                // an empty string.
                ErrorLog($"接收APP訊息錯誤:topic={topic},jsonStr={jsonStr},errMsg = {ex.Message}");
            }
            return "";
        }

        /// <summary>
        /// Hands the app session to the device token in the request. First it clears every
        /// subscription flag. Then it tells the previously recorded device, if any, that it is
        /// signed off. It switches BelveLiaAPI.CurrentDeviceID to the new token and publishes a
        /// signed-in message to the new device. If the same device signs on again, it receives the
        /// sign-off message first and then the sign-on message.
        /// </summary>
        private string ProcessAPPSignon(string jsonStr)
        {
            _applogger?.Info("[PELRATOR]收到APP登錄請求");

            var request = JsonHelper.Deserialize<APPSignOn_Request>(jsonStr);
            string nowDeviceToken = request.token;

            string userToken = BelveLiaAPI.UserGuid;
            string oldDeviceToken = BelveLiaAPI.CurrentDeviceID;

            // 登錄切希望終中斷所有現在的訂閱
            var subKeys = _subscribedDictionary.Keys.ToArray();
            // The keys are copied to an array first, so the loop does not enumerate the collection
            // it writes into. Flags become false but the keys stay, so each term can be subscribed
            // again.
            foreach (var key in subKeys)
            {
                _subscribedDictionary[key] = false;
            }
            // CurrentDeviceID is null only before any device has signed on, and then no sign-off
            // message is sent.
            if (oldDeviceToken != null)
            {
                _applogger?.Info("[PELRATOR]對" + oldDeviceToken + "送出登出訊息");
                var signoffPub = new APPSignOn_Publish()
                {
                    state = -1,
                    msg = "已登出",
                    time = DateTime.Now.ToString("yyyyMMddHHmmss")
                };
                // The sign-off goes to "{userGuid}/{oldDevice}/signon" with state -1 and a
                // 14-digit local timestamp. oldDeviceToken was captured before CurrentDeviceID
                // changes, so the old device is still addressable here.
                PublishAppDataTaskJob($"{userToken}/{oldDeviceToken}/signon", JsonHelper.Serialize(signoffPub));
            }

            var data = new APPSignOn_Publish()
            {
                state = 0,
                msg = "已登入",
                time = DateTime.Now.ToString("yyyyMMddHHmmss")
            };

            // From here on, messages that carry the old device ID fail the device check in
            // BelveLiaAPI_OnAppMsgRecv and get NoLogin.
            BelveLiaAPI.CurrentDeviceID = nowDeviceToken;
            _applogger?.Info("[PELRATOR]APP裝置已登錄，Devicetoken = " + nowDeviceToken);

            // The new device is told it is signed in (state 0) on its own signon topic. The
            // returned Success reply answers the request itself.
            PublishAppDataTaskJob($"{userToken}/{nowDeviceToken}/signon", JsonHelper.Serialize(data));

            return JsonHelper.Serialize(BuildAPPResponse((int)EAppSolaceRspCode.Success));
        }

        /// <summary>
        /// Sets ManualEnable on each strategy listed in data.idxs: true when state is 1, false for
        /// any other value. Keys missing from _strategyItems are skipped without notice, and the
        /// reply is still Success.
        /// </summary>
        private string ProcessAPPStrategyActionChange(string jsonStr)
        {
            string responseStr;
            // Deserialization and the log string are built outside the try. A failure here, such
            // as a null idxs, reaches the outer handler, and the app receives "".
            APPChangeStrategyAction_ObjectData targetData = JsonHelper.Deserialize<APPChangeStrategyAction_Request>(jsonStr).data;

            string targetIdxs = "";
            // The log string ends with a comma; for example, idxs ["A","B"] gives "A,B,".
            foreach (var idx in targetData.idxs)
            {
                targetIdxs += idx + ",";
            }
            _applogger?.Info(string.Format("[遠端APP操控]變更策略上下架設定:state = {0} | idxs = {1}", targetData.state == 1, targetIdxs));

            try
            {
                for (int i = 0; i < targetData.idxs.Length; i++)
                {
                    string strategyKWIDKey = targetData.idxs[i];
                    // The lock is taken for each key separately, not for the whole batch. Other
                    // threads can therefore run between two items.
                    lock (_strategyItems.Lock)
                    {
                        StrategyItem targetItem;
                        if (_strategyItems.TryGetValue(strategyKWIDKey, out targetItem))
                        {
                            targetItem.ManualEnable = targetData.state == 1;
                        }
                    }
                }
                responseStr = JsonHelper.Serialize(BuildAPPResponse((int)EAppSolaceRspCode.Success));
            }
            catch (Exception ex)
            {
                _applogger?.Error("[遠端APP操控]變更策略上下架設定 Error:" + ex.Message + "|" + ex.GetSimplifiedStackTrace());
                responseStr = JsonHelper.Serialize(BuildAPPResponse((int)EAppSolaceRspCode.Exception));
            }

            return responseStr;
        }

        /// <summary>
        /// Maps the boolean from UploadLogByData to Success or Exception. Any exception, including
        /// one from deserialization, becomes an Exception reply instead of reaching the caller.
        /// </summary>
        private string ProcessAPPUploadLog(string jsonStr)
        {
            try
            {
                _applogger?.Info("[遠端APP操控]上傳LOG");
                var appReq = JsonHelper.Deserialize<APPUploadLog_Request>(jsonStr);

                return JsonHelper.Serialize(BuildAPPResponse((int)(UploadLogByData(appReq.data) ? EAppSolaceRspCode.Success : EAppSolaceRspCode.Exception)));
            }
            catch (Exception ex)
            {
                _applogger?.Error("[遠端APP操控]上傳LOG Error:" + ex.Message + "|" + ex.GetSimplifiedStackTrace());
                return JsonHelper.Serialize(BuildAPPResponse((int)EAppSolaceRspCode.Exception));
            }
        }

        /// <summary>
        /// Gathers logs and mails them. Broker names in data.bk are resolved to broker types from
        /// the manager's future and stock type lists, and the log folder is chosen. The collected
        /// data goes to MailSender, which zips the logs and sends them. The return value is the
        /// result of sendMail_APP.
        /// </summary>
        public bool UploadLogByData(LogUploadData data)
        {
            // Tuple equality compares the name and type values, so an identical name/type pair
            // listed twice is stored once.
            HashSet<Tuple<string, Type>> setsByString = new HashSet<Tuple<string, Type>>();

            var brokerManager = Core.BaseBroker.BrokerManager.Manager;
            var possibleFutureTypes = brokerManager.FutureTypeInfos;
            var possibleStockTypes = brokerManager.StockTypeInfos;
            foreach (var info in possibleFutureTypes)
            {
                setsByString.Add(new Tuple<string, Type>(info.Name, info.Type));
            }
            foreach (var info in possibleStockTypes)
            {
                setsByString.Add(new Tuple<string, Type>(info.Name, info.Type));
            }

            // Duplicate names in data.bk collapse here. A name with no registered type adds
            // nothing and is dropped without notice.
            HashSet<string> destinationBrokerType = new HashSet<string>(data.bk);
            //收集Type
            HashSet<Type> brokerTypes = new HashSet<Type>();
            // Every pair whose name matches contributes its type. A name registered in both the
            // future and stock lists can therefore add two types.
            foreach (var brokerString in destinationBrokerType)
            {
                foreach (var item in setsByString)
                {
                    if (brokerString == item.Item1)
                    {
                        brokerTypes.Add(item.Item2);
                    }
                }
            }

            // The first entry of _settingList supplies the log path, and which one that is depends
            // on the collection's order. An empty list gives null.
            var firstSetting = _settingList.Values.FirstOrDefault()?.Base;

            // A null or empty LogPath, including the empty-list case, falls back to
            // _defaultLogPath.
            var logPath = string.IsNullOrEmpty(firstSetting?.LogPath) ? _defaultLogPath : firstSetting?.LogPath;

            MailSender sender = new MailSender();

            sender.setMailSender(
                data.name,
                data.phone,
                data.email,
                data.sales,
                data.type,
                _mcKind,
                data.msg,
                false,
                logPath,
                _caption,
                brokerTypes.ToArray(),
                SystemIcons.Application,
                _mcKind != MCKind.KwayBox,
                true
                );

            string outFilePath;

            sender.zipFile_App(out outFilePath);

            string message;

            bool result = sender.sendMail_APP(out message);

            // A non-empty zip output path is logged as a warning, but it does not change the
            // returned result.
            if (!string.IsNullOrEmpty(outFilePath))
            {
                _applogger?.Warn($"[遠端指令上傳LOG]發生問題:{outFilePath}");
            }
            if (!result)
            {
                _applogger?.Warn($"[遠端指令上傳LOG]發生問題:{message}");
            }
            return result;
        }

        /// <summary>
        /// Without broker keys, the request stops the whole engine via Close or starts it via
        /// Start(false). With keys, it acts only on the named brokers. Any state other than
        /// Disconnected counts as a connect request, and the reply is Success unless something
        /// throws.
        /// </summary>
        private string ProcessAPPChangeConnectState(string jsonStr)
        {
            try
            {
                APPChangeConnectState_Request request = JsonHelper.Deserialize<APPChangeConnectState_Request>(jsonStr);

                if (request.idx == null || request.idx.Length == 0)
                {
                    if (request.state == (int)EAppSolaceConnectionState.Disconnected)
                    {
                        Close();
                    }
                    else
                    {
                        Start(false);
                    }
                }
                else
                {
                    if (request.state == (int)EAppSolaceConnectionState.Disconnected)
                    {
                        App_DisconnectBrokers(request);
                    }
                    else
                    {
                        App_ConnectBrokers(request);
                    }
                }

                return JsonHelper.Serialize(BuildAPPResponse((int)EAppSolaceRspCode.Success));
            }
            catch (Exception ex)
            {
                _applogger?.Error("[遠端APP操控]變更連線狀態失敗 Error:" + ex.Message + "|" + ex.GetSimplifiedStackTrace());
                return JsonHelper.Serialize(BuildAPPResponse((int)EAppSolaceRspCode.Exception));
            }
        }

        /// <summary>
        /// For each key, every wrapper in _enableBrokerDic whose BrokerKey matches is verified and
        /// connected, so duplicate keys connect several wrappers. The values are copied per key
        /// before the scan. A missing key is only logged and does not change the Success reply.
        /// </summary>
        private void App_ConnectBrokers(APPChangeConnectState_Request req)
        {
            foreach (var key in req.idx)
            {
                bool found = false;
                _applogger?.Info("[遠端APP指令]:建立券商連線 - " + key);

                var wrapperList = _enableBrokerDic.Values.ToArray();
                foreach (var wrapper in wrapperList)
                {
                    if (wrapper.BrokerKey == key)
                    {
                        CheckVerifyAndConnect(wrapper);
                        found = true;
                    }
                }

                if (!found)
                {
                    _applogger?.Info("[遠端APP指令]:建立券商連線失敗 - " + key + " 不存在");
                }
            }
        }

        /// <summary>
        /// Looks each key up directly in _brokerWrapperDic; connecting searches _enableBrokerDic
        /// instead. A missing key is only logged.
        /// </summary>
        public void App_DisconnectBrokers(APPChangeConnectState_Request req)
        {
            foreach (var key in req.idx)
            {
                _applogger?.Info("[遠端APP指令]:切斷券商連線 - " + key);
                if (_brokerWrapperDic.TryGetValue(key, out BrokerWrapper wrapper))
                {
                    var checkOrder = false;
                    // The order check on disconnect is requested if any one of the wrapper's
                    // settings has CheckOrderDisconnect set. The combined flag goes to
                    // CloseBroker.
                    foreach (SettingList.Setting item in wrapper.Settings)
                    {
                        if (item.Common.CheckOrderDisconnect)
                        {
                            checkOrder = true;
                        }
                    }
                    CloseBroker(wrapper, checkOrder);
                }
                else
                {
                    _applogger?.Info("[遠端APP指令]:切斷券商連線 - " + key + " 不存在");
                }
            }
        }

        /// <summary>
        /// Builds a combined reply whose data is an object with broker and datafeed arrays. Only
        /// the serialization is inside the try, so a failure while building the lists reaches the
        /// caller's catch.
        /// </summary>
        private string ProcessConnectStateQuery()
        {
            List<ConnectState_ForApp> datafeedStateList = new List<ConnectState_ForApp>();
            foreach (var kv in _dataFeedConnectStates)
            {
                // idx is the enum member name and name is its description. Only Complete maps to
                // Connected; every other datafeed state is reported as Disconnected.
                datafeedStateList.Add(new ConnectState_ForApp()
                {
                    idx = kv.Key.ToString(),
                    name = kv.Key.GetEnumDescription(),
                    state = kv.Value == DatafeedConnectionState.Complete ? (int)EAppSolaceConnectionState.Connected : (int)EAppSolaceConnectionState.Disconnected
                });
            }

            var brokerStates = GetAllBrokerConnectStateForApp();

            try
            {
                return JsonHelper.Serialize(new FenviviaPlusBaseResponse
                {
                    data = new { broker = brokerStates.ToArray(), datafeed = datafeedStateList.ToArray() },
                    rspCode = ((int)EAppSolaceRspCode.Success).ToString(),
                    rspMsg = EAppSolaceRspCode.Success.GetEnumDescription()
                });
            }
            catch (Exception ex)
            {
                var response = new FenviviaPlusBaseResponse();
                response.data = null;
                response.rspCode = ((int)EAppSolaceRspCode.Exception).ToString();
                response.rspMsg = EAppSolaceRspCode.Exception.GetEnumDescription();

                _applogger?.Error("ProcessAPPQuery[ConnectState] Error:" + ex.Message + "|" + ex.GetSimplifiedStackTrace());
                return JsonHelper.Serialize(response);

            }
        }


        /// <summary>
        /// Overload for arrays, which produces a FenviviaPlusBaseResponse_Array. An array of a
        /// reference type binds here by array covariance; other values go to the object overload.
        /// rspCode is the numeric code written as a string.
        /// </summary>
        public string ProcessAPPBasicQuery(string type, object[] arg)
        {
            try
            {
                return JsonHelper.Serialize(new FenviviaPlusBaseResponse_Array
                {
                    data = arg,
                    rspCode = ((int)EAppSolaceRspCode.Success).ToString(),
                    rspMsg = EAppSolaceRspCode.Success.GetEnumDescription()
                });
            }
            catch (Exception ex)
            {
                // If serialization fails, the reply carries an empty data array with the Exception
                // code, and the failure is logged under the query type.
                var response = new FenviviaPlusBaseResponse_Array();
                response.data = new object[0];
                response.rspCode = ((int)EAppSolaceRspCode.Exception).ToString();
                response.rspMsg = EAppSolaceRspCode.Exception.GetEnumDescription();

                _applogger?.Error("ProcessAPPQuery[" + type + "] Error:" + ex.Message + "|" + ex.GetSimplifiedStackTrace());
                return JsonHelper.Serialize(response);
            }
        }

        /// <summary>
        /// Overload for a single object or non-array data, wrapped in FenviviaPlusBaseResponse.
        /// </summary>
        private string ProcessAPPBasicQuery(string type, object arg)
        {
            try
            {
                return JsonHelper.Serialize(new FenviviaPlusBaseResponse
                {
                    data = arg,
                    rspCode = ((int)EAppSolaceRspCode.Success).ToString(),
                    rspMsg = EAppSolaceRspCode.Success.GetEnumDescription()
                });
            }
            catch (Exception ex)
            {
                var response = new FenviviaPlusBaseResponse();
                // On failure, data is set to an empty string, whereas the array overload sends an
                // empty array. App code reading both kinds of reply sees different empty shapes.
                response.data = "";
                response.rspCode = ((int)EAppSolaceRspCode.Exception).ToString();
                response.rspMsg = EAppSolaceRspCode.Exception.GetEnumDescription();

                _applogger?.Error("ProcessAPPQuery[" + type + "] Error:" + ex.Message + "|" + ex.GetSimplifiedStackTrace());
                return JsonHelper.Serialize(response);
            }
        }


    }
}
