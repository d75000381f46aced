namespace Core.BaseBroker
{
    /// <summary>
    /// 成交回報種類: Part 部分成交, Full 委託全部成交.
    /// </summary>
    public enum DealReplyFlag
    {
        Part,
        Full
    }
}
