/*
 * Turns a symbol, a starting price and a count of steps into a new price. The symbol's rule comes
 * from the given Module, and Rule.Default, whose one open-ended rank moves by one per step, is
 * used when the module has no match.
 */
namespace Core.BusinessLogic.Concession
{
    public class ConcessionCalculator
    {
        public Module Module {
            get; private set;
        }

        public ConcessionCalculator(Module module)
        {
            Module = module;
        }

        public virtual double GetConcessionPrice(string symbolName, double origPrice, int step, bool isPositive = true)
        {
            Rule rule = null;
            if (!Module.TryGetRule(symbolName, out rule))
            {
                rule = Rule.Default;
            }

            return rule.GetVariablePrice(origPrice, step, isPositive);
        }
    }
}
