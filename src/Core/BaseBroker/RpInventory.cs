/*
 * One position from an inventory query reply; Engine_OnQueryInventoryReply passes Quantity to the
 * host negated when BuySell is Sell.
 */
namespace Core.BaseBroker
{
    /// <summary>
    /// 庫存查詢回報的一筆部位: 帳號, 商品, 方向與口數.
    /// </summary>
    public class RpInventory
    {
        public AccRec Account { get; set; }
        public Symbol Symbol { get; set; }
        public BuySell BuySell { get; set; }
        public InventoryKind Kind { get; set; }
        public int Quantity { get; set; }
    }
}
