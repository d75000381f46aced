namespace Core.Strategy
{
    /// <summary>
    /// 補倉方向: On 依策略部位建倉, Off 平掉策略部位, None 不補倉.
    /// </summary>
    public enum EPositionFixDirection
    {
        None,
        On,
        Off
    }
}
