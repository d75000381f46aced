/*
 * One price band of a rule: prices in the half-open range [Under, Top) move by UnitPrice per step.
 * The only constructor sets all three values, so the property defaults never stay in effect.
 */
namespace Core.BusinessLogic.Concession
{
    public class Rank
    {
        public double Under {
            get; internal set;
        } = Rule.MIN_VALUE;

        public double Top {
            get; internal set;
        } = Rule.MAX_VALUE;

        public double UnitPrice {
            get; internal set;
        } = 1;

        internal Rank(double under, double top, double unit) {
            Under = under;
            Top = top;
            UnitPrice = unit;
        }

		public bool InRange(double price)
		{
			return price >= Under && price < Top;
		}
    }
}
