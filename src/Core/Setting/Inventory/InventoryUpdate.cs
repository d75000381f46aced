namespace Core.Setting.Inventory
{
    /// <summary>
    /// 庫存更新方式: Restart clears the saved positions at every start.
    /// </summary>
    public enum InventoryUpdate
    {
        Keep,
        Restart
    }
}
