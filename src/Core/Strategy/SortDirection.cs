namespace Core.Strategy
{
    /// <summary>
    /// 排序方向
    /// </summary>
    public enum SortDirection
    {
        Ascending,
        Descending
    }
}
