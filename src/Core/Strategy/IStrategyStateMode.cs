namespace Core.Strategy
{
    /// <summary>
    /// 策略的狀態模組: one object per EStrategyState, which works out the next state from the
    /// inputs of one check.
    /// </summary>
    public interface IStrategyStateMode
    {
        /// <summary>
        /// 此模組代表的狀態
        /// </summary>
        EStrategyState PresentState { get; }

        /// <summary>
        /// 依本次檢查的資料流刷新下個狀態
        /// </summary>
        /// <param name="lastOnOffShelvesState">上次因規則上下架的狀態</param>
        /// <param name="onRuleTriggered">上架規則是否觸發</param>
        /// <param name="offRuleTriggered">下架規則是否觸發</param>
        /// <param name="needPositionFix">規則是否要補倉</param>
        /// <param name="hasStrategyConnection">交易程式是否已連線</param>
        /// <param name="manualEnable">是否手動啟用</param>
        /// <param name="isPositionFlat">策略部位是否為0</param>
        StrategyStateFrameUpdateData FrameUpdateResult(ELastOnOffShelvesState lastOnOffShelvesState, bool onRuleTriggered, bool offRuleTriggered, bool needPositionFix, bool hasStrategyConnection, bool manualEnable, bool isPositionFlat);
    }
}
