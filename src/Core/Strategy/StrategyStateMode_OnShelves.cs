/*
 * On-shelves mode; the target stays On unless an off rule triggers.
 */
namespace Core.Strategy
{
    public class StrategyStateMode_OnShelves : AStrategyStateMode
    {
        public override EStrategyState PresentState => EStrategyState.OnShelves;
    }
}
