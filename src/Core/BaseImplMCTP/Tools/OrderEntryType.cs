namespace Core.BaseImplMCTP.Tools
{
    /// <summary>
    /// 下單種類
    /// </summary>
    public enum OrderEntryType
    {
        /// <summary>
        /// 新單(開倉)
        /// </summary>
        Entry = 1,
        /// <summary>
        /// 平倉
        /// </summary>
        Exit = 2
    }
}
