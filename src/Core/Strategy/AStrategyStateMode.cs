namespace Core.Strategy
{
    /// <summary>
    /// The transition table that every state mode shares. A rule that triggers (on before off)
    /// sets where the strategy goes; when none triggers it keeps going on or staying off, or
    /// returns to where the last rule put it. It goes on shelves only when its position is flat,
    /// or the last rule put it on, or the rule fixes the position that the last off left open.
    /// Without manual enable it is disabled, without a connection it waits for one; neither
    /// changes the last rule-driven state.
    /// </summary>
    public abstract class AStrategyStateMode : IStrategyStateMode
    {
        public abstract EStrategyState PresentState { get; }

        public StrategyStateFrameUpdateData FrameUpdateResult(ELastOnOffShelvesState lastOnOffShelvesState, bool onRuleTriggered, bool offRuleTriggered, bool needPositionFix, bool hasStrategyConnection, bool manualEnable, bool isPositionFlat)
        {
            var result = new StrategyStateFrameUpdateData() { LastOnOffShelvesState = lastOnOffShelvesState };
            bool goingOn = PresentState == EStrategyState.OnShelves || PresentState == EStrategyState.WaittingForPosition;
            ELastOnOffShelvesState target = lastOnOffShelvesState;
            if (onRuleTriggered || goingOn && !offRuleTriggered)
                target = ELastOnOffShelvesState.On;
            else if (offRuleTriggered || PresentState == EStrategyState.OffShelves)
                target = ELastOnOffShelvesState.Off;

            if (!manualEnable)
            {
                result.NextState = new StrategyStateMode_Disable();
            }
            else if (!hasStrategyConnection)
            {
                result.NextState = new StrategyStateMode_NoConnection();
            }
            else if (target == ELastOnOffShelvesState.Off)
            {
                // 規則上架時持有的部位在下架時平倉
                if (needPositionFix && !isPositionFlat && lastOnOffShelvesState == ELastOnOffShelvesState.On)
                    result.PositionFixDirection = EPositionFixDirection.Off;
                result.NextState = new StrategyStateMode_OffShelves();
                result.LastOnOffShelvesState = target;
            }
            else if (target == ELastOnOffShelvesState.On)
            {
                bool positionAgrees = isPositionFlat || PresentState == EStrategyState.OnShelves || lastOnOffShelvesState == ELastOnOffShelvesState.On;
                if (!positionAgrees && !(needPositionFix && lastOnOffShelvesState == ELastOnOffShelvesState.Off))
                {
                    // 部位歸零後才上架
                    result.NextState = new StrategyStateMode_WaittingForPosition();
                }
                else
                {
                    // 規則下架時平掉的部位在上架時補回
                    if (!positionAgrees)
                        result.PositionFixDirection = EPositionFixDirection.On;
                    result.NextState = new StrategyStateMode_OnShelves();
                    result.LastOnOffShelvesState = target;
                }
            }
            else
            {
                result.NextState = new StrategyStateMode_Waitting();
            }
            return result;
        }
    }
}
