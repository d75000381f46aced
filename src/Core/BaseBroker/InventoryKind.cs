namespace Core.BaseBroker
{
    /// <summary>
    /// 庫存種類 of an RpInventory. Stored as a number in the inventory keys of the settings.
    /// </summary>
    public enum InventoryKind
    {
        Futures = 0
    }
}
