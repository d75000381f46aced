namespace Core.Setting
{
    /// <summary>
    /// 設定種類. The name is the registry sub-key of the type's values (root\Stock, root\Futures).
    /// </summary>
    public enum SettingType
    {
        Stock,
        Futures
    }
}
