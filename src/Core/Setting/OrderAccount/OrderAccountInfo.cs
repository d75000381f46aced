using Core.BaseBroker;

namespace Core.Setting.OrderAccount
{
    /// <summary>
    /// 下單帳號: the account key ("branch-acc-sub"), the broker it trades through once one has
    /// listed it, and its quantity multiple in an account group.
    /// </summary>
    public class OrderAccountInfo
    {
        public OrderAccountInfo(string key, int multipleQty = 1)
        {
            Key = key;
            MultipleQty = multipleQty;
        }

        public string Key { get; private set; }
        public int MultipleQty { get; set; }
        public BaseBroker.BaseBroker Broker { get; set; }

        public AccRec AccRec
        {
            get { return AccRec.FetchAccRec(Key); }
        }
    }
}
