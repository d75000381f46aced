namespace Core.Strategy
{
    /// <summary>
    /// 規則比較方向 (DD 相對門檻). Less is 0, the default of a new rule and of the direction button.
    /// </summary>
    public enum EStrategyDirection
    {
        Less,
        LessOrEqual,
        LargeOrEqual,
        Large
    }
}
