/*
 * Describes one order as it is pushed to the app server. It holds identity fields (order key,
 * order ID, order number, account, broker and user), the market, symbol and side, and the order's
 * price type, entry type and prices as text. Quantities are whole numbers. Dates and times are
 * packed into integers. ordstatus holds an AppOrderStateEnum name. Filled and canceled quantities
 * are carried next to the original quantity, so the app can show progress without further lookups.
 */
namespace Core.PELRATOR
{
    /// <summary>
    /// APP推播: 一筆委託的狀態 (日期為 yyyyMMdd, 時間為 HHmmss 或 HHmm 的整數)
    /// </summary>
    public class AppOrdData
    {
        public string orderKey { get; set; }
        public int orderID { get; set; }
        public string Market { get; set; }
        public string ordstatus { get; set; }
        public int sendTime { get; set; }
        public string LastMsg { get; set; }
        public bool DisableOrder { get; set; }
        public string symbol { get; set; }
        public string bs { get; set; }
        public int orderQty { get; set; }
        public string orderPType { get; set; }
        public string eType { get; set; }
        public string limitPrice { get; set; }
        public string stopPrice { get; set; }
        public int orderDate { get; set; }
        public int orderTime { get; set; }
        public string orderNo { get; set; }
        public int canceledQty { get; set; }
        public string sigleFilledPrice { get; set; }
        public int sigleFilledQty { get; set; }
        public string filledPrice { get; set; }
        public int filledQty { get; set; }
        public int filledDate { get; set; }
        public int filledTime { get; set; }
        public string UserID { get; set; }
        public string accNo { get; set; }
        public string brokerID { get; set; }
    }
}
