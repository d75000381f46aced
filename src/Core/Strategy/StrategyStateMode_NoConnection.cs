/*
 * No-connection mode; its next state follows AStrategyStateMode's shared rules.
 */
namespace Core.Strategy
{
    public class StrategyStateMode_NoConnection : AStrategyStateMode
    {
        public override EStrategyState PresentState => EStrategyState.NoConnection;
    }
}
