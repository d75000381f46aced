namespace Core.Strategy
{
    /// <summary>
    /// 規則與另一規則的範圍關係 (Rule.GetRuleRangeConflictType)
    /// </summary>
    public enum ERuleRangeConflictType
    {
        NoneConflict,
        /// <summary> 範圍在對方之內 </summary>
        Win,
        /// <summary> 範圍包含對方, 須扣除對方範圍 </summary>
        Lose,
        /// <summary> 相同或由兩側重疊: 不可儲存 </summary>
        FatalConflict
    }
}
