/*
 * Value types whose char arrays are shared by reference when a TQuotPipeData is copied; only Basic
 * is copied by value.
 */
namespace libZENTEDEXQuoteApi
{
    /// <summary>
    /// 行情Pipe的商品狀態資料
    /// </summary>
    public struct TQuotPipeData
    {
        public char[] szExch;
        public char[] szCmdy;
        public TQuotBasic Basic;
    }

    public struct TQuotBasic
    {
        public TradeSessionState TsState;
    }
}
