using Core.BaseBroker;

namespace Core.Setting.OrderGroupList
{
    /// <summary>
    /// 一個委託商品 (a single symbol or one leg of a group symbol) of a master order.
    /// </summary>
    public class OrderSymbolInfo
    {
        public string SymbolName { get; set; }
        public BuySell BS { get; set; }
        public double MultiplePrice { get; set; } = 1;
        public int Qty { get; set; }
        public MarketType Market { get; set; }
        public SymbolMod SymbolMod { get; set; }
    }
}
