using System;

namespace Core.BaseBroker
{
    /// <summary>
    /// 子單: one order as sent to a broker. The O_ fields are what the broker gets (O_Quantity is
    /// the size, O_Side1 the direction); the Filled/Canceled fields follow the broker's replies.
    /// The engine's fields (TradeID, OrderID, OrderGroupName, Multiple*, Orig*, PreDeal) are carried
    /// along for its own bookkeeping.
    /// </summary>
    public class Order
    {
        /// <summary> 回報編號, given by BaseBroker.SendOrder </summary>
        public string RegID { get; set; }
        /// <summary> 委託書號, given by the broker </summary>
        public string OrderNo { get; set; }
        public BaseBroker Broker { get; set; }
        public AccRec AccRec { get; set; }
        public Symbol Symbol { get; set; }

        public OrderSide O_Side1 { get; set; }
        public OrderSide O_Side2 { get; set; }
        /// <summary> Broker 端的買賣別代碼 </summary>
        public string O_BSCode1 { get; set; }
        public OrderPType O_PType { get; set; }
        public OrderEType O_EType { get; set; }
        public TimeInForce O_Tif { get; set; }
        public double O_Price { get; set; }
        public double O_TriggerPrice { get; set; }
        public int O_Quantity { get; set; }

        public OrderState State { get; set; }
        public int FilledQuantity { get; set; }
        public double FilledAmount { get; set; }
        public double FilledAvgPrice { get; set; }
        public int CanceledQuantity { get; set; }
        public DateTime SendingTime { get; set; }
        public DateTime LastTime { get; set; }
        public string LastMsg { get; set; }

        public int TradeID { get; set; }
        public int OrderID { get; set; }
        public string OrderGroupName { get; set; }
        public double MultipleQty { get; set; }
        public double MultiplePrice { get; set; }
        public double OrigPrice { get; set; }
        public int OrigQuantity { get; set; }
        public bool PreDeal { get; set; }

        public override string ToString()
        {
            return $"RegID={RegID}, OrderNo={OrderNo}, Acc={AccRec}, Symbol={Symbol?.SymbolCode}, {O_Side1}, {O_PType}, Price={O_Price}, Qty={O_Quantity}, State={State}";
        }
    }
}
