namespace Core.Setting.Inventory
{
    /// <summary>
    /// 轉倉狀態 of a position: Processing from the close of the old month until the rollover ends.
    /// </summary>
    public enum EProcessState
    {
        Ready,
        Processing
    }
}
