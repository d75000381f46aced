/*
 * Plain value type; assigning it copies all five fields, so edits to a copy don't reach the
 * original.
 */
namespace libZENTEDEXQuoteApi
{
    /// <summary>
    /// 下單匣顯示的報價
    /// </summary>
    public struct sDisPlayQuote
    {
        public string cExch;
        public string cComm;
        public double dAskPri;
        public double dBidPri;
        public double dDealPri;
    }
}
