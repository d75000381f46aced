namespace Core.BaseBroker
{
    /// <summary>
    /// 一筆 Broker 回報, handed to OrderPool.Reply. Work tells which Process*Reply it goes to. A Send
    /// reply (the answer to a new order) is matched to its order by RegID, the others by OrderNo.
    /// Data is the broker API's own reply object, read by that broker's Process*Reply.
    /// </summary>
    public class ReplyWork
    {
        public enum EWork { Send, Order, Deal, Cancel }

        public ReplyWork(EWork work, string regID, string orderNo, object data)
        {
            Work = work;
            RegID = regID;
            OrderNo = orderNo;
            Data = data;
        }

        public EWork Work { get; private set; }
        public string RegID { get; private set; }
        public string OrderNo { get; private set; }
        public object Data { get; private set; }

        public override string ToString()
        {
            return $"{Work}: RegID={RegID}, OrderNo={OrderNo}";
        }
    }
}
