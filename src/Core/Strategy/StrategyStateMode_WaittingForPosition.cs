/*
 * Counts as going on, so each check retries On until the position agrees.
 */
namespace Core.Strategy
{
    public class StrategyStateMode_WaittingForPosition : AStrategyStateMode
    {
        public override EStrategyState PresentState => EStrategyState.WaittingForPosition;
    }
}
