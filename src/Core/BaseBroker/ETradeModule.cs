namespace Core.BaseBroker
{
    /// <summary>
    /// 交易模組. The name is the registry value that turns the module on.
    /// </summary>
    public enum ETradeModule
    {
        STOCK,
        Futures
    }
}
