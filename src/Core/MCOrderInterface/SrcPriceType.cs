namespace Core.MCOrderInterface
{
    /// <summary>
    /// 原始下單價種 (IMCOrder.OriginalPriceType 的數值). Numbered as Core.BaseBroker.OrderPType, whose
    /// value MasterOrder hands on.
    /// </summary>
    public enum SrcPriceType
    {
        PRICE_TYPE_MARKET = 1,
        PRICE_TYPE_STOP = 2,
        PRICE_TYPE_LIMIT = 3,
        PRICE_TYPE_STOP_LIMIT = 4
    }
}
