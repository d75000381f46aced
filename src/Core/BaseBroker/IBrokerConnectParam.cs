namespace Core.BaseBroker
{
    /// <summary>
    /// Broker 連線參數: 主機, 登入帳號與密碼, 以及兩個由各 Broker 自行解讀的參數.
    /// </summary>
    public interface IBrokerConnectParam
    {
        string BrokerName { get; }
        string ConnectHost { get; }
        string ConnectID { get; }
        string ConnectPwd { get; }
        string ConnectParam_1 { get; }
        string ConnectParam_2 { get; }

        IBrokerConnectParam CloneConnectParam();
    }
}
