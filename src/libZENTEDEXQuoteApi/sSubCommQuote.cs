namespace libZENTEDEXQuoteApi
{
    /// <summary>
    /// 訂閱/解訂閱請求
    /// </summary>
    public struct sSubCommQuote
    {
        public string cExch;
        public string cComm;
        /// <summary>
        /// true: 洗價機, false: 下單匣
        /// </summary>
        public bool bWM;
        public bool bSub;
    }
}
