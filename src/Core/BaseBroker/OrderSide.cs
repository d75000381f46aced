namespace Core.BaseBroker
{
    /// <summary>
    /// 委託單各腳的買賣方向. None marks a leg an order does not have (O_Side2 of a single-leg order).
    /// </summary>
    public enum OrderSide
    {
        None,
        Buy,
        Sell
    }
}
