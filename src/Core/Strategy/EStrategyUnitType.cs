namespace Core.Strategy
{
    /// <summary>
    /// 規則門檻單位: Delta 為 MDD+值, Percentage 為 MDD*值%, Value 為值本身.
    /// </summary>
    public enum EStrategyUnitType
    {
        Delta,
        Percentage,
        Value
    }
}
