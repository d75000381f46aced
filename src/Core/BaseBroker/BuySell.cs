namespace Core.BaseBroker
{
    /// <summary>
    /// 買賣別. Numbered as the host's MTPA_OrdrActn, since MasterOrder hands it on as an int (BS).
    /// </summary>
    public enum BuySell
    {
        Unknow = 0,
        Buy = 1,
        Sell = 2
    }
}
