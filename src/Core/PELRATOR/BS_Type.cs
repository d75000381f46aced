namespace Core.PELRATOR
{
    /// <summary>
    /// APP 洗價資訊的買賣別 (WashState_ForApp.o_side), 與 BuySell 的數值相同
    /// </summary>
    public static class BS_Type
    {
        public const int BS_IS_BUY = 1;
        public const int BS_IS_SELL = 2;
    }
}
