namespace Core.Strategy
{
    /// <summary>
    /// 上下架規則的排序方式. ByName is 0, the default, so the list always has a sort.
    /// </summary>
    public enum EActionRuleSortMethod
    {
        ByName,
        ByOnShelves,
        ByOffShelves
    }
}
