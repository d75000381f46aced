/*
 * Publishes live trading data to an app as JSON messages that carry only what changed, and builds
 * the app-side objects and responses those messages use. PrepareSubscribe turns on one topic's
 * flag in _subscribedDictionary, empties that topic's last-sent array and sends at once, so the
 * first message after subscribing carries every current item as an add.
 * OneSecondPublishThreadProcess then repeats most broadcasts each second. Each one checks
 * BelveLiaAPI.SendApp and the topic flag, then diffs current items against the last-sent array
 * with DiffDataSnapshot under _broadcastLocker. It publishes add, mod and del to
 * "{UserGuid}/{CurrentDeviceID}/Data/{topic}" and keeps the new array as the baseline, while the
 * two log topics drain queues instead. OnAppConnectorInited must build the flag dictionary before
 * any broadcast reads it.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using KwayCollections;
using ExtLib.Enum;
using KwayExceptionLib;
using KWTools.JsonSupport;
using Core.Strategy;
using Core.BelveLia;
using Core.BelveLia.APPJson;
using Logger;
using System.Threading;
using Core.BelveLia.Enums;
using DiffSnapshotLib;
using System.Security.Cryptography;
using Core.PELRATOR.SettingList;
using Core.Setting.Inventory;
using Core.BaseBroker;
using Core.UI;
using Core.GlobalData;
using Core.MCOrderInterface;
using WindowDialog = System.Windows.Forms.Form;
namespace Core.PELRATOR
{
    public partial class PELRATOR
    {
        /// <summary>
        /// Starts or restarts one topic for the app. Every branch empties the topic's baseline
        /// before sending, so the immediate broadcast diffs against nothing and sends the full
        /// current set, even to an app that had already subscribed. A name that matches no case
        /// changes nothing and sets no flag.
        /// </summary>
        private void PrepareSubscribe(string subscribeName)
        {
            switch (subscribeName)
            {
                case SolacePublishTypeNames.Log: //log資訊通知
                    // Any earlier job queue is disposed before a new one is made, so subscribing
                    // again still leaves a single queue feeding Logger_OnWritten_ForAPPRecord.
                    if (_logger_OnWrittenJobQueue != null)
                        _logger_OnWrittenJobQueue.Dispose();
                    _logger_OnWrittenJobQueue = new AutoJobQueue<MCLogger.LogInfo>(Logger_OnWritten_ForAPPRecord);
                    _subscribedDictionary[SolacePublishTypeNames.Log] = true;
                    // The pending app queue is replaced by a copy of _logInfos, so the first send
                    // carries that backlog. The swap happens under _logInfosForAPPLocker, the lock
                    // BroadcastAPPData_SubscribeLog holds while draining.
                    lock (_logInfosForAPPLocker)
                        _logInfosForAPP = new ConcurrentQueue<MCLogger.LogInfo>(_logInfos);
                    // The broadcast comes after the flag is set because every broadcast returns
                    // early while its flag is false.
                    BroadcastAPPData_SubscribeLog();
                    break;
                case SolacePublishTypeNames.RealPosition:
                    _realpositionsForAPP = new Realposition_ForAPP[0];
                    _subscribedDictionary[SolacePublishTypeNames.RealPosition] = true;
                    BroadcastAPPData_SubscribeRealPosition();
                    break;
                case SolacePublishTypeNames.ConnectState:
                    _connectStatesForApp = new ConnectState_ForApp[0];
                    // Clearing _lastQuoteJsonString as well as the broker baseline lets the quote
                    // comparison in BroadcastAPPData_SubscribeConnect see a change, so the feed
                    // states go out with the first message.
                    _lastQuoteJsonString = "";
                    _subscribedDictionary[SolacePublishTypeNames.ConnectState] = true;
                    BroadcastAPPData_SubscribeConnect();
                    break;
                case SolacePublishTypeNames.StrategyActionLog:
                    // As with the log topic, the old queue is disposed first so only one queue
                    // feeds StrategyStateChangedForAPPRecord.
                    if (_strategyStateChangeJobQueue != null)
                        _strategyStateChangeJobQueue.Dispose();
                    _strategyStateChangeJobQueue = new AutoJobQueue<StrategyLog_ForAPP>((StrategyLog_ForAPP item) =>
                    {
                        StrategyStateChangedForAPPRecord(item);
                    });
                    _subscribedDictionary[SolacePublishTypeNames.StrategyActionLog] = true;
                    var lists = ShelvesLogStorageFile.LoadShelvesLogToList();
                    // The file holds every state change, this run's too, so the strategy log
                    // backlog is filled again from it.
                    _strategyLogs = new ConcurrentQueue<StrategyLog_ForAPP>();
                    foreach (var item in lists)
                    {
                        // The check runs before each enqueue and drops one entry only once the
                        // count exceeds LOGINFOS_APP_MAX, so the backlog keeps the newest
                        // LOGINFOS_APP_MAX + 1 entries. With a limit of 2, loading 5 lines keeps
                        // the last 3.
                        if (_strategyLogs.Count > LOGINFOS_APP_MAX)
                        {
                            StrategyLog_ForAPP _;
                            _strategyLogs.TryDequeue(out _);
                        }
                        // Each stored entry is turned into the app form with a 14-digit, 24-hour
                        // yyyyMMddHHmmss time stamp, the same format the live log entries use.
                        _strategyLogs.Enqueue(new StrategyLog_ForAPP() { msg = item.Msg, s_symb = item.StrategySymbol, time = item.LogTime.ToString("yyyyMMddHHmmss") });
                    }
                    lock (_strategyLogInfosForAPPLocker)
                        _strategyLogsForAPP = new ConcurrentQueue<StrategyLog_ForAPP>(_strategyLogs);
                    BroadcastAPPData_SubscribeStrategyLog();
                    break;
                case SolacePublishTypeNames.Wash:
                    _wsashStatesForApp = new WashState_ForApp[0];
                    _subscribedDictionary[SolacePublishTypeNames.Wash] = true;
                    BroadcastAPPData_SubscribeWashState();
                    break;
                case SolacePublishTypeNames.Order:
                    _masterOrderDataForApp = new MasterOrder_DataObject[0];
                    _subscribedDictionary[SolacePublishTypeNames.Order] = true;
                    BroadcastAPPData_SubscribeOrder();
                    break;
                case SolacePublishTypeNames.StrategyList:
                    _strategyItemDatasForApp = new StrategyItem_DataObject[0];
                    _subscribedDictionary[SolacePublishTypeNames.StrategyList] = true;
                    BroadcastAPPData_StrategyList();
                    break;
                case SolacePublishTypeNames.WarnOrder:
                    _incompleteOrdersForApp = new MasterOrder_DataObject[0];
                    _subscribedDictionary[SolacePublishTypeNames.WarnOrder] = true;
                    BroadcastAPPData_WarnOrder();
                    break;
                case SolacePublishTypeNames.StrategyPosition:
                    _strategyPositionDatasForApp = new StrategyPosition_ForApp[0];
                    _subscribedDictionary[SolacePublishTypeNames.StrategyPosition] = true;
                    BroadcastAPPData_StrategyPosition();
                    break;
                case SolacePublishTypeNames.StrategyMain:
                    _masterSymbolStrategyDatasForApp = new MasterSymbolStrategy_ForAPP[0];
                    _subscribedDictionary[SolacePublishTypeNames.StrategyMain] = true;
                    BroadcastAPPData_StrategyMain();
                    break;
                case SolacePublishTypeNames.StrategyKPI:
                    _strategyKPIDatasForApp = new StrategyKPI_ForApp[0];
                    _subscribedDictionary[SolacePublishTypeNames.StrategyKPI] = true;
                    BroadcastAPPData_StrategyKPI();
                    break;
            }
        }

        /// <summary>
        /// Never returns, so it needs a thread of its own. Each pass calls the diff broadcasts,
        /// which return early when their topic is off or nothing changed. It then refreshes the
        /// order window and strategy UI and sleeps 1000 ms, so a change reaches the app about a
        /// second later plus the pass's own work. BroadcastAPPData_SubscribeConnect is not part of
        /// this loop.
        /// </summary>
        private void OneSecondPublishThreadProcess()
        {
            while (true)
            {
                BroadcastAPPData_SubscribeLog();
                BroadcastAPPData_SubscribeWashState();
                BroadcastAPPData_SubscribeStrategyLog();
                BroadcastAPPData_SubscribeRealPosition();
                BroadcastAPPData_SubscribeOrder();
                BroadcastAPPData_StrategyList();
                BroadcastAPPData_WarnOrder();
                BroadcastAPPData_StrategyPosition();
                BroadcastAPPData_StrategyMain();
                BroadcastAPPData_StrategyKPI();
                UpdateOrderShowWindow();
                UpdateIncompleteOrderToStrategyUI();
                Thread.Sleep(1000);
            }
        }

        /// <summary>
        /// Sends the data-feed states whole and the broker states as a diff. Each feed maps to idx
        /// = its key text, name = the key's enum description, and state = 1 only for
        /// DatafeedConnectionState.Complete, else 0.
        /// </summary>
        private void BroadcastAPPData_SubscribeConnect()
        {
            if (BelveLiaAPI.SendApp && _subscribedDictionary[SolacePublishTypeNames.ConnectState])
            {
                lock (_broadcastLocker)
                {
                    var DataFeedQuotes = new List<ConnectState_ForApp>();
                    foreach (var DataFeed in _dataFeedConnectStates)
                        DataFeedQuotes.Add(new ConnectState_ForApp { idx = DataFeed.Key.ToString(), name = DataFeed.Key.GetEnumDescription(), state = (DataFeed.Value == DatafeedConnectionState.Complete ? 1 : 0) });
                    string QuoteJsonString = JsonHelper.Serialize(DataFeedQuotes.ToArray());
                    var result = GetAllBrokerConnectStateForApp();
                    var snapshot = new DiffDataSnapshot<string, ConnectState_ForApp>(result, _connectStatesForApp);
                    // The message is skipped only when the broker diff is clear and the feed JSON
                    // equals the last text sent. If one feed drops from Complete, its state goes
                    // from 1 to 0 and the JSON changes, so a message with empty add, mod and del
                    // still goes out carrying the new quote list.
                    if (snapshot.IsClear && _lastQuoteJsonString == QuoteJsonString)
                        return;
                    string jsonString = JsonHelper.Serialize(new ConnectState_PublishData()
                    {
                        quote = DataFeedQuotes.ToArray(),
                        @add = snapshot.Add,
                        mod = snapshot.Mod,
                        del = snapshot.Del
                    });
                    PublishAppDataTaskJob($"{BelveLiaAPI.UserGuid}/{BelveLiaAPI.CurrentDeviceID}/Data/{SolacePublishTypeNames.ConnectState}", jsonString);

                    // Both baselines are updated only after the publish call, so if building or
                    // publishing throws, the next call diffs against the old state and sends the
                    // same change again.
                    _connectStatesForApp = result;
                    _lastQuoteJsonString = QuoteJsonString;
                }
            }
        }

        /// <summary>
        /// Diffs positions keyed by the string idx, which comes from the inventory Key. When
        /// GetAllRealPositionForAPP fails it returns an empty array, and this diff then reports
        /// every position sent before as deleted.
        /// </summary>
        private void BroadcastAPPData_SubscribeRealPosition()
        {
            if (BelveLiaAPI.SendApp && _subscribedDictionary[SolacePublishTypeNames.RealPosition])
            {
                lock (_broadcastLocker)
                {
                    var result = GetAllRealPositionForAPP();
                    var snapshot = new DiffDataSnapshot<string, Realposition_ForAPP>(result, _realpositionsForAPP);
                    if (snapshot.IsClear)
                        return;
                    string jsonString = JsonHelper.Serialize(new RealPosition_PublishData()
                    {
                        add = snapshot.Add,
                        mod = snapshot.Mod,
                        del = snapshot.Del
                    });
                    PublishAppDataTaskJob($"{BelveLiaAPI.UserGuid}/{BelveLiaAPI.CurrentDeviceID}/Data/{SolacePublishTypeNames.RealPosition}", jsonString);
                    _realpositionsForAPP = result;
                }
            }
        }

        /// <summary>
        /// Orders from GetNowAllMasterOrderDatasForDisplay are diffed by an int key rather than a
        /// string.
        /// </summary>
        private void BroadcastAPPData_SubscribeOrder()
        {
            lock (_broadcastLocker)
            {
                if (!BelveLiaAPI.SendApp || !_subscribedDictionary[SolacePublishTypeNames.Order])
                    return;
                var currentDatas = GetNowAllMasterOrderDatasForDisplay();
                var snapshot = new DiffDataSnapshot<int, MasterOrder_DataObject>(currentDatas, _masterOrderDataForApp);
                if (snapshot.IsClear)
                    return;
                // Each removed entry is written as its ToString() text, giving the string array
                // that the del field takes whatever the key type.
                var dels = new string[snapshot.Del.Length];
                for (var index = 0; index < snapshot.Del.Length; index++)
                {
                    dels[index] = snapshot.Del[index].ToString();
                }
                string jsonString = JsonHelper.Serialize(new OrderState_PublishData()
                {
                    add = snapshot.Add,
                    mod = snapshot.Mod,
                    del = dels
                });
                PublishAppDataTaskJob($"{BelveLiaAPI.UserGuid}/{BelveLiaAPI.CurrentDeviceID}/Data/{SolacePublishTypeNames.Order}", jsonString);
                _masterOrderDataForApp = currentDatas;
            }
        }

        /// <summary>
        /// The position, KPI and list topics all read GetNowAllStrategyItemDatas, each through its
        /// own app type and against its own baseline, so one item change can lead to a message on
        /// more than one topic.
        /// </summary>
        private void BroadcastAPPData_StrategyPosition()
        {
            lock (_broadcastLocker)
            {
                if (!BelveLiaAPI.SendApp || !_subscribedDictionary[SolacePublishTypeNames.StrategyPosition])
                    return;
                var result = GetNowAllStrategyItemDatas();
                var strategyPositionList = new List<StrategyPosition_ForApp>();
                foreach (var res in result)
                    strategyPositionList.Add(new StrategyPosition_ForApp(res));
                var strategyPositions = strategyPositionList.ToArray();
                var snapshot = new DiffDataSnapshot<string, StrategyPosition_ForApp>(strategyPositions, _strategyPositionDatasForApp);
                if (snapshot.IsClear)
                    return;
                var dels = new string[snapshot.Del.Length];
                for (var index = 0; index < snapshot.Del.Length; index++)
                {
                    dels[index] = snapshot.Del[index].ToString();
                }
                string jsonString = JsonHelper.Serialize(new StrategyPosition_PublishData()
                {
                    add = snapshot.Add,
                    mod = snapshot.Mod,
                    del = dels
                });
                PublishAppDataTaskJob($"{BelveLiaAPI.UserGuid}/{BelveLiaAPI.CurrentDeviceID}/Data/{SolacePublishTypeNames.StrategyPosition}", jsonString);
                _strategyPositionDatasForApp = strategyPositions;
            }
        }

        /// <summary>
        /// Same steps as the position topic, but each item is wrapped in StrategyKPI_ForApp and
        /// diffed against _strategyKPIDatasForApp.
        /// </summary>
        private void BroadcastAPPData_StrategyKPI()
        {
            lock (_broadcastLocker)
            {
                if (!BelveLiaAPI.SendApp || !_subscribedDictionary[SolacePublishTypeNames.StrategyKPI])
                    return;
                var result = GetNowAllStrategyItemDatas();
                var strategyKPIList = new List<StrategyKPI_ForApp>();
                foreach (var res in result)
                    strategyKPIList.Add(new StrategyKPI_ForApp(res));
                var strategyKPIs = strategyKPIList.ToArray();
                var snapshot = new DiffDataSnapshot<string, StrategyKPI_ForApp>(strategyKPIs, _strategyKPIDatasForApp);
                if (snapshot.IsClear)
                    return;
                var dels = new string[snapshot.Del.Length];
                for (var index = 0; index < snapshot.Del.Length; index++)
                {
                    dels[index] = snapshot.Del[index].ToString();
                }
                string jsonString = JsonHelper.Serialize(new StrategyKPI_PublishData()
                {
                    add = snapshot.Add,
                    mod = snapshot.Mod,
                    del = dels
                });
                PublishAppDataTaskJob($"{BelveLiaAPI.UserGuid}/{BelveLiaAPI.CurrentDeviceID}/Data/{SolacePublishTypeNames.StrategyKPI}", jsonString);
                _strategyKPIDatasForApp = strategyKPIs;
            }
        }

        /// <summary>
        /// Diffs master-symbol strategy rows from GetNowAllMasterSymbolStrategyDatas, keyed by
        /// string.
        /// </summary>
        private void BroadcastAPPData_StrategyMain()
        {
            lock (_broadcastLocker)
            {
                if (!BelveLiaAPI.SendApp || !_subscribedDictionary[SolacePublishTypeNames.StrategyMain])
                    return;
                var result = GetNowAllMasterSymbolStrategyDatas();
                var snapshot = new DiffDataSnapshot<string, MasterSymbolStrategy_ForAPP>(result, _masterSymbolStrategyDatasForApp);
                if (snapshot.IsClear)
                    return;
                var dels = new string[snapshot.Del.Length];
                for (var index = 0; index < snapshot.Del.Length; index++)
                {
                    dels[index] = snapshot.Del[index].ToString();
                }
                string jsonString = JsonHelper.Serialize(new StrategyMain_PublishData()
                {
                    add = snapshot.Add,
                    mod = snapshot.Mod,
                    del = dels
                });
                PublishAppDataTaskJob($"{BelveLiaAPI.UserGuid}/{BelveLiaAPI.CurrentDeviceID}/Data/{SolacePublishTypeNames.StrategyMain}", jsonString);
                _masterSymbolStrategyDatasForApp = result;
            }
        }

        /// <summary>
        /// Diffs the strategy item objects as they are, with no app wrapper.
        /// </summary>
        private void BroadcastAPPData_StrategyList()
        {
            lock (_broadcastLocker)
            {
                if (!BelveLiaAPI.SendApp || !_subscribedDictionary[SolacePublishTypeNames.StrategyList])
                    return;
                var result = GetNowAllStrategyItemDatas();
                var snapshot = new DiffDataSnapshot<string, StrategyItem_DataObject>(result, _strategyItemDatasForApp);
                if (snapshot.IsClear)
                    return;
                var dels = new string[snapshot.Del.Length];
                for (var index = 0; index < snapshot.Del.Length; index++)
                {
                    dels[index] = snapshot.Del[index].ToString();
                }
                string jsonString = JsonHelper.Serialize(new StrategyList_PublishData()
                {
                    add = snapshot.Add,
                    mod = snapshot.Mod,
                    del = dels
                });
                PublishAppDataTaskJob($"{BelveLiaAPI.UserGuid}/{BelveLiaAPI.CurrentDeviceID}/Data/{SolacePublishTypeNames.StrategyList}", jsonString);
                _strategyItemDatasForApp = result;
            }
        }

        /// <summary>
        /// Uses only the incomplete orders from GetNowAllIncompleteOrderDatas. An order that leaves
        /// that set appears in del here, even while it is still sent on the Order topic.
        /// </summary>
        private void BroadcastAPPData_WarnOrder()
        {
            lock (_broadcastLocker)
            {
                if (!BelveLiaAPI.SendApp || !_subscribedDictionary[SolacePublishTypeNames.WarnOrder])
                    return;
                var result = GetNowAllIncompleteOrderDatas();
                var snapshot = new DiffDataSnapshot<int, MasterOrder_DataObject>(result, _incompleteOrdersForApp);
                if (snapshot.IsClear)
                    return;
                var dels = new string[snapshot.Del.Length];
                for (var index = 0; index < snapshot.Del.Length; index++)
                {
                    dels[index] = snapshot.Del[index].ToString();
                }
                string jsonString = JsonHelper.Serialize(new WarnOrder_PublishData()
                {
                    add = snapshot.Add,
                    mod = snapshot.Mod,
                    del = dels
                });
                PublishAppDataTaskJob($"{BelveLiaAPI.UserGuid}/{BelveLiaAPI.CurrentDeviceID}/Data/{SolacePublishTypeNames.WarnOrder}", jsonString);
                _incompleteOrdersForApp = result;
            }
        }

        /// <summary>
        /// Unlike the diff topics, log entries are consumed: everything queued in _logInfosForAPP
        /// is dequeued and sent once, and no baseline is kept. Each entry becomes level = the
        /// integer value of its Type, log = OrigMsg, and time = yyyyMMddHHmmss text.
        /// </summary>
        private void BroadcastAPPData_SubscribeLog()
        {
            lock (_broadcastLocker)
            {
                if (!BelveLiaAPI.SendApp || !_subscribedDictionary[SolacePublishTypeNames.Log])
                    return;
                var LogList = new List<LogInfo_ForApp>();
                lock (_logInfosForAPPLocker)
                {
                    while (_logInfosForAPP.Count > 0)
                    {
                        MCLogger.LogInfo item;
                        _logInfosForAPP.TryDequeue(out item);
                        LogList.Add(new LogInfo_ForApp() { level = (int)item.Type, log = item.OrigMsg, time = item.LogTime.ToString("yyyyMMddHHmmss") });
                    }
                }
                Log_PublishData send = new Log_PublishData()
                {
                    log = LogList.ToArray(),
                };
                // The empty check comes after the drain, so an empty queue sends nothing.
                if (LogList.Count <= 0)
                    return;
                var jsonstring = JsonHelper.Serialize(send);
                PublishAppDataTaskJob($"{BelveLiaAPI.UserGuid}/{BelveLiaAPI.CurrentDeviceID}/Data/{SolacePublishTypeNames.Log}", jsonstring);
            }
        }

        /// <summary>
        /// Drains _strategyLogsForAPP under _strategyLogInfosForAPPLocker in the same way. The
        /// entries are already in app form and are sent unchanged.
        /// </summary>
        private void BroadcastAPPData_SubscribeStrategyLog()
        {
            lock (_broadcastLocker)
            {
                if (!BelveLiaAPI.SendApp || !_subscribedDictionary[SolacePublishTypeNames.StrategyActionLog])
                    return;
                var LogList = new List<StrategyLog_ForAPP>();
                lock (_strategyLogInfosForAPPLocker)
                {
                    while (_strategyLogsForAPP.Count > 0)
                    {
                        StrategyLog_ForAPP item;
                        _strategyLogsForAPP.TryDequeue(out item);
                        LogList.Add(item);
                    }
                }
                StrategyLog_PublishData send = new StrategyLog_PublishData()
                {
                    log = LogList.ToArray(),
                };
                if (LogList.Count <= 0)
                    return;
                var jsonstring = JsonHelper.Serialize(send);
                PublishAppDataTaskJob($"{BelveLiaAPI.UserGuid}/{BelveLiaAPI.CurrentDeviceID}/Data/{SolacePublishTypeNames.StrategyActionLog}", jsonstring);
            }
        }

        /// <summary>
        /// Reads the current wash states from the values of _currentWsashStatesForApp, diffs them
        /// by string key against _wsashStatesForApp and sends only changes. As in the connect and
        /// real-position broadcasts, the flags are checked before the lock is taken.
        /// </summary>
        private void BroadcastAPPData_SubscribeWashState()
        {
            if (BelveLiaAPI.SendApp && _subscribedDictionary[SolacePublishTypeNames.Wash])
            {
                lock (_broadcastLocker)
                {
                    var result = _currentWsashStatesForApp.Values.ToArray();
                    var snapshot = new DiffDataSnapshot<string, WashState_ForApp>(result, _wsashStatesForApp);
                    if (snapshot.IsClear)
                        return;
                    string jsonString = JsonHelper.Serialize(new WashState_PublishData()
                    {
                        add = snapshot.Add,
                        mod = snapshot.Mod,
                        del = snapshot.Del
                    });
                    PublishAppDataTaskJob($"{BelveLiaAPI.UserGuid}/{BelveLiaAPI.CurrentDeviceID}/Data/{SolacePublishTypeNames.Wash}", jsonString);

                    _wsashStatesForApp = result;
                }
            }
        }

        /// <summary>
        /// Builds a response with the code as text and null data. The message is customMsg when it
        /// is non-empty, otherwise the description of rspCode read as EAppSolaceRspCode; for
        /// example, rspCode 0 with no message gives rspCode "0" and the description of enum value
        /// 0. If anything throws, the Unknow code and its description are returned instead.
        /// </summary>
        private FenviviaPlusBaseResponse BuildAPPResponse(int rspCode, string customMsg = null)
        {
            try
            {
                string rspMsg = string.IsNullOrEmpty(customMsg) ? ((EAppSolaceRspCode)rspCode).GetEnumDescription() : customMsg;
                return new FenviviaPlusBaseResponse()
                {
                    rspCode = rspCode.ToString(),
                    rspMsg = rspMsg,
                    data = null
                };
            }
            catch
            {
                return new FenviviaPlusBaseResponse()
                {
                    rspCode = ((int)EAppSolaceRspCode.Unknow).ToString(),
                    rspMsg = EAppSolaceRspCode.Unknow.GetEnumDescription(),
                    data = null
                };
            }
        }

        /// <summary>
        /// Maps one inventory state to an app position: account key, real quantity, symbol, and the
        /// inventory Key as idx, which the diff uses as key. It reads inv.Account, so a null
        /// account throws to the caller.
        /// </summary>
        private Realposition_ForAPP? GenerateRealpositionByInventoryState(InventoryState inv)
        {
            return new Realposition_ForAPP()
            {
                acct = inv.Account.AccKey,
                qty = inv.RealQuantity,
                symb = inv.SymbolCode,
                idx = inv.Key,
            };
        }

        /// <summary>
        /// Collects inventories from every setting's Base.InventoryGroup and keys them by idx, so a
        /// repeated key keeps the last one seen. For example, two settings each holding Key "A"
        /// give one entry with the later quantity. Any exception is logged and yields an empty
        /// array.
        /// </summary>
        private Realposition_ForAPP[] GetAllRealPositionForAPP()
        {
            try
            {
                var inventoryStateList = new List<InventoryState>();
                foreach (var setting in _settingList)
                {
                    var baseSetting = setting.Value.Base;
                    inventoryStateList.AddRange(baseSetting.InventoryGroup.InventoryList);
                }

                var dic = new Dictionary<string, Realposition_ForAPP>();
                foreach (var inv in inventoryStateList)
                {
                    var app_inv = GenerateRealpositionByInventoryState(inv);
                    if (app_inv != null)
                        dic[app_inv.Value.idx] = app_inv.Value;
                }

                return dic.Values.ToArray();

            }
            catch (Exception e)
            {
                ErrorLog("獲取真實部位資訊時發生錯誤:" + e.Message + "|" + e.GetSimplifiedStackTrace());
                return new Realposition_ForAPP[0];
            }
        }

        /// <summary>
        /// Marks the order as changed for the app and queues a file update for it.
        /// </summary>
        private void OnMasterOrderDataChanged(MasterOrder masterOrder)
        {
            masterOrder.LastUpdateTime = DateTime.Now;//每一次回報動作 都紀錄一次 時間
            masterOrder.APPDataChanged = true;
            EnqueueModifyMasterOrderTask(masterOrder);
        }

        /// <summary>
        /// 加入更新MasterOrder DataObject的工作, 同時會觸發把整包資料存到硬碟的動作
        /// </summary>
        /// <param name="masterOrder"></param>
        private void EnqueueModifyMasterOrderTask(MasterOrder masterOrder)
        {
            var tupleData = new Tuple<string, MasterOrder_DataObject>(masterOrder.LinkDataPath, masterOrder.MakeDataObject());
            _masterOrderDataFileJobQueue.Enqueue(tupleData);
        }

        /// <summary>
        /// Both delete overloads queue the path with a null data object, where a modify job carries
        /// one.
        /// </summary>
        private void EnqueueDeleteMasterOrderTask(string filePath)
        {
            var tupleData = new Tuple<string, MasterOrder_DataObject>(filePath, null);
            _masterOrderDataFileJobQueue.Enqueue(tupleData);
        }

        private void EnqueueDeleteMasterOrderTask(MasterOrder masterOrder)
        {
            var tupleData = new Tuple<string, MasterOrder_DataObject>(masterOrder.LinkDataPath, null);
            _masterOrderDataFileJobQueue.Enqueue(tupleData);
        }

        /// <summary>
        /// Only queues the notification; this method sends nothing itself.
        /// </summary>
        private void SendAppNotify(EAPPNotificationType msgType, string notifyMsg)
        {
            _appNotifyJobQueue.Enqueue(new APPNotifyDataStruct() { type = msgType, msg = notifyMsg });
        }

        /// <summary>
        /// One entry per enabled broker: idx is BrokerKey, name joins BrokerDesc and ConnectID with
        /// "-", and state is 1 when connected, else 0. The connect broadcast diffs these by idx.
        /// </summary>
        public ConnectState_ForApp[] GetAllBrokerConnectStateForApp()
        {
            var quoteObjList = new List<ConnectState_ForApp>();
            foreach (var PairValue in _enableBrokerDic)
            {
                var BrokerObj = PairValue.Value;
                quoteObjList.Add(
                    new ConnectState_ForApp()
                    {
                        idx = BrokerObj.BrokerKey,
                        name = BrokerObj.Broker.BrokerDesc + "-" + BrokerObj.Broker.ConnectID,
                        state = BrokerObj.Broker.IsConnected ? 1 : 0,
                    });
            }
            return quoteObjList.ToArray();
        }

        private void OnAppConnectorInited()
        {
            // Every flag starts false and a new dictionary replaces any old one, so calling this
            // again turns every topic off. Broadcasts read flags by indexer, so each topic name
            // must be in this dictionary before they run.
            var allSubscribeTypes = this.GetConstValuesOfStaticClass(typeof(SolacePublishTypeNames));
            _subscribedDictionary = new Dictionary<string, bool>();
            foreach (var subs in allSubscribeTypes)
            {
                _subscribedDictionary.Add(subs, false);
            }
        }

        private string[] GetConstValuesOfStaticClass(Type staticClassType)
        {
            try
            {
                // Reads the public static fields of the type, including inherited ones through
                // FlattenHierarchy. IsLiteral && !IsInitOnly keeps const fields and leaves out
                // static readonly ones.
                var result = staticClassType.GetFields(System.Reflection.BindingFlags.Static |
                                                        System.Reflection.BindingFlags.Public |
                                                        System.Reflection.BindingFlags.FlattenHierarchy)
                                                        .Where(field => field.IsLiteral && !field.IsInitOnly)
                                                        .Select(field => field.GetValue(null).ToString()).ToArray();
                // Each value is followed by ", ", so two constants holding the texts A and B give
                // a log ending in "A, B, ".
                var log = "APP目前支援的訂閱列表:";
                foreach (var item in result)
                {
                    log += item + ", ";
                }
                // When _applogger is null the ?. skips the log line and the list is still
                // returned.
                _applogger?.Info(log);
                return result;
            }
            catch (Exception e)
            {
                _applogger?.Error("初始化取得APP支援訂閱列表失敗:" + e.Message + "|" + e.GetSimplifiedStackTrace());
                // On failure the result is an empty array, which leaves the flag dictionary built
                // from it empty.
                return new string[0];
            }
        }

        /// <summary>
        /// Gathers the accounts of every enabled broker whose account list is not null and tags
        /// each with BrokerDesc. It keeps one entry per HashKey, and the last one seen wins.
        /// </summary>
        private AcctInfo_ForAPP[] GetAcctInfosForApp()
        {
            var accDic = new Dictionary<string, AcctInfo_ForAPP>();
            foreach (var PairValue in _enableBrokerDic)
            {
                if (PairValue.Value.Acclist != null)
                {
                    foreach (var item in PairValue.Value.Acclist)
                    {
                        var acc = new AcctInfo_ForAPP()
                        {
                            acct = item.AccKey,
                            bk = PairValue.Value.Broker.BrokerDesc
                        };
                        accDic[acc.HashKey] = acc;
                    }
                }
            }
            var accList = new List<AcctInfo_ForAPP>();
            foreach (var PairValue in accDic)
            {
                accList.Add(PairValue.Value);
            }

            return accList.ToArray();
        }

        /// <summary>
        /// Merges the Name of every future and stock type info from BrokerManager.Manager. The
        /// HashSet keeps a name found in both lists only once, and the array follows the HashSet's
        /// order rather than the source lists.
        /// </summary>
        private string[] GetBrokerListNames()
        {
            var brokerManager = BrokerManager.Manager;
            var futAll = brokerManager.FutureTypeInfos;
            var stkAll = brokerManager.StockTypeInfos;
            var brokerNames = new HashSet<string>();
            foreach (var item in futAll)
            {
                brokerNames.Add(item.Name);
            }
            foreach (var item in stkAll)
            {
                brokerNames.Add(item.Name);
            }

            return brokerNames.ToArray();
        }
    }
}
