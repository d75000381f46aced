/*
 * Value-type holder for a broker name, host, ID, password and two extra connection strings, copied
 * from any IBrokerConnectParam. CloneConnectParam returns a fresh copy boxed as the interface.
 */
namespace Core.BaseBroker
{
    public struct BrokerConnectParam : IBrokerConnectParam
    {
        /// <summary>
        /// Chaining to this() lets the struct constructor assign its auto-properties; a null
        /// argument throws.
        /// </summary>
        public BrokerConnectParam(IBrokerConnectParam param) : this()
        {
            BrokerName = param.BrokerName;
            ConnectHost = param.ConnectHost;
            ConnectID = param.ConnectID;
            ConnectPwd = param.ConnectPwd;
            ConnectParam_1 = param.ConnectParam_1;
            ConnectParam_2 = param.ConnectParam_2;
        }

        public string BrokerName { get; private set; }

        public string ConnectHost { get; private set; }

        public string ConnectID { get; private set; }

        public string ConnectPwd { get; private set; }

        public string ConnectParam_1 { get; private set; }

        public string ConnectParam_2 { get; private set; }

        public IBrokerConnectParam CloneConnectParam()
        {
            return new BrokerConnectParam(this);
        }
    }
}
