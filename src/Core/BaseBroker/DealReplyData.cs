/*
 * Holds one fill as a value whose properties only BuildDealbySingle can set, taking the single
 * price as the average and price times quantity as the amount.
 */
namespace Core.BaseBroker
{
    /// <summary>
    /// 一筆成交回報的本次成交: 時間 (HHmmssfff), 數量, 均價與金額.
    /// </summary>
    public struct DealReplyData
    {
        /// <summary>
        /// default(DealReplyData) leaves ThisTime null and all three numbers zero.
        /// </summary>
        public string ThisTime { get; private set; }
        public int ThisQty { get; private set; }
        public double ThisAvgPrice { get; private set; }
        public double ThisAmount { get; private set; }

        /// <summary>
        /// 單筆成交: 3 at 17000 gives ThisAvgPrice 17000 and ThisAmount 51000.
        /// </summary>
        public static DealReplyData BuildDealbySingle(string timeHHmmssfff, double price, int qty)
        {
            return new DealReplyData()
            {
                ThisTime = timeHHmmssfff,
                ThisQty = qty,
                ThisAvgPrice = price,
                ThisAmount = price * qty
            };
        }
    }
}
