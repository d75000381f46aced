namespace Core.BaseBroker
{
    /// <summary>
    /// 商品第二腳的種類. None: single-leg symbol; CrossMonth: 跨月價差 (second leg is another month).
    /// </summary>
    public enum BrokerSymbolSide2
    {
        None,
        CrossMonth
    }
}
