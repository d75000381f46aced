namespace Core.Setting.OrderGroupList
{
    /// <summary>
    /// 自動市價: an allowance order not filled within OrderGroup.AutoMarketSeconds is sent again as
    /// a market order; with Enable_Execute_And_Modify a modified order too.
    /// </summary>
    public enum EAutoMarketOrderMode
    {
        Disable,
        Enable_Execute,
        Enable_Execute_And_Modify
    }
}
