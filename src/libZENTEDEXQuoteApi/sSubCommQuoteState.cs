/*
 * Counts subscribers for one commodity by source, wash and display, and derives totals from them;
 * as a struct, any update has to be written back to where it is stored.
 */
namespace libZENTEDEXQuoteApi
{
    /// <summary>
    /// 商品的訂閱計數
    /// </summary>
    public struct sSubCommQuoteState
    {
        public string cComm;
        /// <summary>
        /// 已向行情源送出訂閱
        /// </summary>
        public bool SubFlag;
        public int TotalWash;
        public int TotalDisplay;

        /// <summary>
        /// E.g. TotalWash 2 and TotalDisplay 1 give TotalSub 3, with HasWash and HasDisplay both
        /// true.
        /// </summary>
        public int TotalSub => TotalWash + TotalDisplay;
        public bool HasWash => TotalWash > 0;
        public bool HasDisplay => TotalDisplay > 0;

        public override string ToString()
        {
            return $"{cComm}(訂閱:{SubFlag}, 洗價:{TotalWash}, 下單匣:{TotalDisplay})";
        }
    }
}
