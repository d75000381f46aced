/*
 * Disabled mode; its transitions come wholly from AStrategyStateMode.
 */
namespace Core.Strategy
{
    public class StrategyStateMode_Disable : AStrategyStateMode
    {
        public override EStrategyState PresentState => EStrategyState.Disable;
    }
}
