namespace Core.BaseBroker
{
    /// <summary>
    /// 商品市場別. Stored as a number in the symbol settings (SymbolSetting "Market="), so the
    /// values are fixed.
    /// </summary>
    public enum MarketType
    {
        None = 0,
        /// <summary> 國內證券 </summary>
        Stock = 1,
        /// <summary> 國內期貨 </summary>
        TWFuture = 2,
        TWOptionStock = 3,
        TWOptionFuture = 4,
        DomesticOption = 5,
        /// <summary> 國外證券 (複委託) </summary>
        Stock_foreign = 6,
        /// <summary> 國外期貨 </summary>
        FrFut = 7,
        FrOpt = 8,
        FT = 9,
        HK = 10
    }
}
