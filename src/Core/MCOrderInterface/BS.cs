namespace Core.MCOrderInterface
{
    /// <summary>
    /// 買賣別 (IMCOrder.BS 的數值). Numbered as Core.BaseBroker.BuySell, whose value MasterOrder hands on.
    /// </summary>
    public enum BS
    {
        Buy = 1,
        Sell = 2
    }
}
