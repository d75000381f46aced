namespace Core.Strategy
{
    /// <summary>
    /// 狀態刷新結果
    /// </summary>
    public class StrategyStateFrameUpdateData
    {
        /// <summary>
        /// 下個狀態模組
        /// </summary>
        public IStrategyStateMode NextState { get; set; }

        /// <summary>
        /// 刷新後的上次規則上下架狀態
        /// </summary>
        public ELastOnOffShelvesState LastOnOffShelvesState { get; set; }

        /// <summary>
        /// 需要的補倉方向
        /// </summary>
        public EPositionFixDirection PositionFixDirection { get; set; }
    }
}
