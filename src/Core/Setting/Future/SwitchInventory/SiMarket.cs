namespace Core.Setting.Future.SwitchInventory
{
    /// <summary>
    /// 轉倉委託的市場: Default keeps the position's market; FrFut and FrOpt send to the foreign
    /// futures or options market.
    /// </summary>
    public enum SiMarket
    {
        Default,
        FrFut,
        FrOpt
    }
}
