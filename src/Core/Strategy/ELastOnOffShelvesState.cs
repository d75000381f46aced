namespace Core.Strategy
{
    /// <summary>
    /// 策略上次因規則而上架或下架的狀態; None 表示還沒有規則讓它上下架過.
    /// </summary>
    public enum ELastOnOffShelvesState
    {
        None,
        On,
        Off
    }
}
