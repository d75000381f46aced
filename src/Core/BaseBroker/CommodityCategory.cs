namespace Core.BaseBroker
{
    /// <summary>
    /// 商品類別. Stored as a number in the symbol settings (SymbolSetting "Cate=").
    /// </summary>
    public enum CommodityCategory
    {
        None = 0,
        /// <summary> 台指 </summary>
        TX = 1
    }
}
