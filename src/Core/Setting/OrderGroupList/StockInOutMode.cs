namespace Core.Setting.OrderGroupList
{
    /// <summary>
    /// 證券進出場模式: how the host's day-trading buy/sell becomes a stock order condition.
    /// </summary>
    public enum StockInOutMode
    {
        MC應用模式,
        現股券商用模式,
        不使用當沖唯1卻用Buy並Sell
    }
}
