/*
 * Rule-waiting mode; when no rule triggers, the last rule state decides.
 */
namespace Core.Strategy
{
    public class StrategyStateMode_Waitting : AStrategyStateMode
    {
        public override EStrategyState PresentState => EStrategyState.Waitting;
    }
}
