/*
 * Off-shelves mode; the target stays Off until an on rule triggers.
 */
namespace Core.Strategy
{
    public class StrategyStateMode_OffShelves : AStrategyStateMode
    {
        public override EStrategyState PresentState => EStrategyState.OffShelves;
    }
}
