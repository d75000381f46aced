/*
 * Wraps one broker instance created from a connection setting and shares it among the trade
 * modules that use the same connection key. It forwards connect, disconnect, cancel-all and query
 * calls, and re-raises every broker callback with itself added as the sender. Connection state and
 * account callbacks are first recorded here and pushed to each setting in Settings; only then do
 * the wrapper's own events fire, so listeners see the settings already updated. VerifyState gates
 * Connect(true) and forces State to Wait while verification is running.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using Core.BaseBroker;
using Core.Setting.BrokerConnect;
using Logger;

namespace Core.PELRATOR
{
    /// <summary>
    /// 一組券商連線 (BrokerKey) 的 Broker: 由 BrokerManager 依連線設定建立, 轉交連線、斷線、全部刪單與定時連線,
    /// 並以自己為發送者轉發 Broker 的回報. 使用此連線的各設定 (Settings) 同步取得連線狀態與帳號
    /// </summary>
    public class BrokerWrapper : IDisposable
    {
        #region 事件
        public delegate void ConnectStateEvent(StateFlag flag, string message, BrokerWrapper broker);
        public delegate void AccListEvent(AccRecs accs, string errmsg, BrokerWrapper broker);
        public delegate void OrderReplyEvent(OrderReplyFlag flag, Order order, string message, BrokerWrapper broker, int? thisCancelQty = null);
        public delegate void DealReplyEvent(DealReplyFlag flag, Order order, DealReplyData deal, string message, BrokerWrapper broker);
        public delegate void QueryInventoryReplyEvent(RpInventory[] inventories, BrokerWrapper broker);
        public delegate void QueryOrderReplyEvent(Order[] orders, BrokerWrapper broker);

        public event ConnectStateEvent OnConnectState;
        public event AccListEvent OnAccList;
        public event OrderReplyEvent OnOrderReply;
        public event DealReplyEvent OnDealReply;
        public event QueryInventoryReplyEvent OnQueryInventoryReply;
        public event QueryOrderReplyEvent OnQueryOrderReply;
        #endregion

        private BrokerConnectInformation _connectInformation;
        private VerifyStateFlag _verifyState;

        /// <summary>
        /// 依連線設定的 Broker 名稱建立 Broker; 名稱未註冊時丟出例外
        /// </summary>
        public BrokerWrapper(BrokerConnectInformation info, MCLogger logger)
        {
            // The wrapper cannot work without a broker, so an unknown broker name fails
            // construction instead of leaving Broker null.
            Broker = BrokerManager.Manager.CreateBrokerInstance(info.Broker);
            if (Broker == null)
            {
                throw new Exception("未註冊的券商: " + info.Broker);
            }
            Broker.Logger = logger;
            Broker.Init(info.BrokerName);
            // Assigning ConnectInformation after Init hands the connect parameters to the broker
            // before any Connect call.
            ConnectInformation = info;
            MergeTimeJobs(info.TimeJobs);

            Broker.OnConnectionState += Broker_OnConnectionState;
            Broker.OnCanTradeAccList += Broker_OnCanTradeAccList;
            // Each lambda captures this wrapper, so listeners know which connection replied. The
            // optional cancel quantity is passed through unchanged.
            Broker.OnOrderReply += (flag, order, message, cancelQty) => OnOrderReply?.Invoke(flag, order, message, this, cancelQty);
            Broker.OnDealReply += (flag, order, deal, message) => OnDealReply?.Invoke(flag, order, deal, message, this);
            Broker.OnQueryInventoryReply += (inventories) => OnQueryInventoryReply?.Invoke(inventories, this);
            Broker.OnQueryOrderReply += (orders) => OnQueryOrderReply?.Invoke(orders, this);
        }

        #region 屬性
        public BaseBroker.BaseBroker Broker { get; private set; }

        /// <summary>
        /// 連線設定; 設定時一併交給 Broker, 連線前即可取得 ConnectID、ArkOrdID
        /// </summary>
        public BrokerConnectInformation ConnectInformation
        {
            get { return _connectInformation; }
            set
            {
                _connectInformation = value;
                // The broker's parameters are replaced on every assignment. This includes
                // LoadBroker reusing this wrapper for another module's setting that has the same
                // key.
                Broker.SetConnectParam(value.CloneConnectParam());
            }
        }

        public string BrokerKey => ConnectInformation.BrokerKey;
        public string BrokerName => ConnectInformation.BrokerName;
        public string ConnectHost => ConnectInformation.ConnectHost;
        public string ConnectID => ConnectInformation.ConnectID;

        /// <summary> 給APP的連線密碼: 密碼的 MD5 雜湊值 (十六進位), 不送明碼 </summary>
        public string SecurePwdForApp
        {
            get
            {
                using (var md5 = MD5.Create())
                {
                    // A null password is hashed as the empty string. BitConverter yields
                    // dash-separated uppercase hex; removing the dashes leaves 32 characters.
                    return BitConverter.ToString(md5.ComputeHash(Encoding.UTF8.GetBytes(ConnectInformation.ConnectPwd ?? ""))).Replace("-", "");
                }
            }
        }

        /// <summary> Broker 最後回報的連線狀態; 權限驗證中為 Wait </summary>
        public StateFlag State { get; private set; } = StateFlag.Disconnected;

        /// <summary> 下單機權限驗證狀態 </summary>
        public VerifyStateFlag VerifyState
        {
            get { return _verifyState; }
            set
            {
                _verifyState = value;
                // Only Verifying changes State. A verified or failed result leaves State at the
                // broker's last report until the broker reports again.
                if (value == VerifyStateFlag.Verifying)
                {
                    State = StateFlag.Wait;
                }
            }
        }

        /// <summary> Broker 最後回報的可交易帳號, 尚未回報時為 null </summary>
        public AccRecs Acclist { get; private set; }

        /// <summary> 使用此連線的設定 </summary>
        public List<SettingList.Setting> Settings { get; } = new List<SettingList.Setting>();

        /// <summary> 已送出掛單中的委託數 </summary>
        public int OrderCount => Broker.OrderCount;
        #endregion

        #region 連線
        /// <summary>
        /// 以連線設定連線 (有定時連線時在時段內才連線). checkVerify 為 true 時, 只有下單機權限已驗證才連線
        /// </summary>
        public bool Connect(bool checkVerify)
        {
            // Callers that pass true must set VerifyState to Verifyed first; otherwise nothing is
            // sent to the broker and false comes back.
            if (checkVerify && VerifyState != VerifyStateFlag.Verifyed)
            {
                return false;
            }
            return Broker.Connect(ConnectInformation.CloneConnectParam());
        }

        public void Disconnect()
        {
            Broker.Disconnect();
        }

        public bool CancelAllOrder()
        {
            return Broker.CancelAllOrder();
        }

        /// <summary>
        /// 定時連線 "HHMM~HHMM": 空白或格式不符時保留原時段
        /// </summary>
        public void MergeTimeJobs(string timeJobs)
        {
            // A null value becomes an empty string. Slot 0 is the only job slot this wrapper sets.
            Broker.SetConnectJob(0, timeJobs ?? "");
        }
        #endregion

        #region 查詢
        /// <summary> 查詢每個可交易帳號的庫存 </summary>
        public void QueryInventory()
        {
            // Before the broker has reported accounts, Acclist is null, so the loop runs over an
            // empty list and no query is sent.
            foreach (AccRec acc in Acclist ?? new AccRecs())
            {
                Broker.QueryInventory(acc);
            }
        }

        public void QueryOrder(AccRec acc)
        {
            Broker.QueryOrder(acc);
        }
        #endregion

        #region Broker回報
        private void Broker_OnConnectionState(StateFlag flag, string message)
        {
            State = flag;
            // Looping over a copy lets a setting's handler change Settings without invalidating
            // this enumeration.
            foreach (var setting in Settings.ToArray())
            {
                setting.Base.SetBrokerConnectState(BrokerKey, flag, message);
            }
            OnConnectState?.Invoke(flag, message, this);
        }

        /// <summary>
        /// 帳號先交給各設定 (帳號與帳號群組取得其 Broker), 再轉發回報
        /// </summary>
        private void Broker_OnCanTradeAccList(AccRecs accs, string errmsg)
        {
            // Acclist is stored first, so QueryInventory and the engine's account list see the new
            // accounts from this point on, including inside the setting callbacks below.
            Acclist = accs;
            foreach (var setting in Settings.ToArray())
            {
                setting.Base.MakeAllOrderAccountList(Broker);
            }
            OnAccList?.Invoke(accs, errmsg, this);
        }
        #endregion

        public void Dispose()
        {
            Broker.Dispose();
        }
    }
}
