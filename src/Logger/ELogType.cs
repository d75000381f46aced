namespace Logger
{
    /// <summary>
    /// Log 等級；轉成 int 即為 APP 日誌回報的 level (Info = 0, Warn = 1, Error = 2)
    /// </summary>
    public enum ELogType
    {
        Info = 0,
        Warn = 1,
        Error = 2,
    }
}
