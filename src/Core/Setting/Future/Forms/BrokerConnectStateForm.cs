namespace Core.Setting.Future.Forms
{
    /// <summary>
    /// 【期】連線狀態: the connection state window of a futures setting.
    /// </summary>
    public class BrokerConnectStateForm : Stock.Forms.BrokerConnectStateForm
    {
        public BrokerConnectStateForm(FutureSetting setting) : base(setting)
        {
            Text = "【期】Broker連線狀態";
        }
    }
}
