namespace Core.BaseBroker
{
    /// <summary>
    /// 委託條件 (開平倉 / 現股 / 信用 / 當沖). New and Cover take the host's Entry (1) and Exit (2),
    /// since MasterOrder stores the value as an int.
    /// </summary>
    public enum OrderEType
    {
        New = 1,
        Cover = 2,
        Daytrading = 3,
        CashBuy = 4,
        CashSell = 5,
        MarginBuy = 6,
        Daytrading_Buy = 7,
        Daytrading_Sell = 8
    }
}
