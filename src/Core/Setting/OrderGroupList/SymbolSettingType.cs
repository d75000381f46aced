namespace Core.Setting.OrderGroupList
{
    /// <summary>
    /// 商品模組的種類: 組合商品, 換月模組, 履約價模組.
    /// </summary>
    public enum SymbolSettingType
    {
        GroupSymbol,
        SwitchMonth,
        StrikePrice
    }
}
