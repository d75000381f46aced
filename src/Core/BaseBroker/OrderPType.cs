namespace Core.BaseBroker
{
    /// <summary>
    /// 價格種類. Numbered as the host's MTPA_OrdrCtgry, since MasterOrder hands the value on as an
    /// int (IMCOrder.OriginalPriceType) and the app gets it as o_type.
    /// </summary>
    public enum OrderPType
    {
        /// <summary> 未指定 </summary>
        Qty = 0,
        Market = 1,
        Stop = 2,
        Limit = 3,
        StopLimit = 4,
        /// <summary> 一定範圍市價 </summary>
        PT_MarketLimit = 5
    }
}
