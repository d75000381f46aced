using Core.MCOrderInterface;

namespace Core.Strategy
{
    /// <summary>
    /// 策略未完全成交委託的顯示物件
    /// </summary>
    public class IncompleteOrderViewItem
    {
        /// <summary> 委託ID </summary>
        public int OrderID { get; }

        /// <summary> 委託的MC商品名稱 </summary>
        public string MC_SymbolName { get; }

        /// <summary> 連結的策略商品 (與 StrategyItem.StrategySymbol 同格式) </summary>
        public string LinkStrategySymbol { get; }

        public IncompleteOrderViewItem(MasterOrder_DataObject source)
        {
            OrderID = source.OrderID;
            MC_SymbolName = source.MC_SymbolName;
            LinkStrategySymbol = source.MC_SymbolName + "_" + source.LinkedStrategyName;
        }
    }
}
