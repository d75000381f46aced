namespace Core.Strategy
{
    /// <summary>
    /// 上下架規則類型
    /// </summary>
    public enum EShelvesType
    {
        None,
        On,
        Off
    }
}
