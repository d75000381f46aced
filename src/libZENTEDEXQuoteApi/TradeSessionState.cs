namespace libZENTEDEXQuoteApi
{
    /// <summary>
    /// 商品交易時段狀態
    /// </summary>
    public enum TradeSessionState
    {
        Open,
    }
}
