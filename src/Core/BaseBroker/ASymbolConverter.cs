namespace Core.BaseBroker
{
    /// <summary>
    /// 商品轉換: fills a symbol's broker side (O_Code, O_Exchange) from its chart side.
    /// </summary>
    public abstract class ASymbolConverter
    {
        public abstract void Convert(Symbol symb);
    }
}
