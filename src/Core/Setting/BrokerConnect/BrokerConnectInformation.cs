using Core.BaseBroker;
using Newtonsoft.Json;

namespace Core.Setting.BrokerConnect
{
    /// <summary>
    /// 一組券商連線設定: the broker (its registered type's Name), the login, the host and the time
    /// jobs ("HHMM~HHMM", empty for none). It is the IBrokerConnectParam that BaseBroker.Connect
    /// takes, through CloneConnectParam.
    /// </summary>
    public class BrokerConnectInformation : IBrokerConnectParam
    {
        public string Broker { get; set; } = "";
        public string ConnectID { get; set; } = "";
        public string ConnectPwd { get; set; } = "";
        public string ConnectHost { get; set; } = "";
        public string ConnectParam_1 { get; set; } = "";
        public string ConnectParam_2 { get; set; } = "";
        public bool Enable { get; set; }
        public string TimeJobs { get; set; } = "";

        [JsonIgnore]
        public string BrokerName
        {
            get { return Broker; }
        }

        /// <summary>
        /// 連線鍵值: one broker connection per broker and login, shared by every setting that
        /// names it.
        /// </summary>
        [JsonIgnore]
        public string BrokerKey
        {
            get { return Broker + "_" + ConnectID; }
        }

        public IBrokerConnectParam CloneConnectParam()
        {
            return new BrokerConnectParam(this);
        }
    }
}
