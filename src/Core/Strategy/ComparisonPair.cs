/*
 * Holds two numbers and a direction, and IsTrue compares leftValue against rightValue with the
 * operator that direction names; for example, left 5 and right 5 give true for LargeOrEqual and
 * false for Large.
 */
using Core.GlobalData;

namespace Core.Strategy
{
    public class ComparisonPair
    {

        public double leftValue { get; set; }
        public double rightValue { get; set; }
        public EStrategyDirection Direction { get; set; }

        public bool IsTrue
        {
            get
            {
                switch (this.Direction)
                {
                    case EStrategyDirection.Large: return this.leftValue > this.rightValue;
                    case EStrategyDirection.LargeOrEqual: return this.leftValue >= this.rightValue;
                    case EStrategyDirection.LessOrEqual: return this.leftValue <= this.rightValue;
                    case EStrategyDirection.Less: return this.leftValue < this.rightValue;
                    // A direction other than the four handled ones gives false instead of
                    // throwing.
                    default: return false;
                }
            }
        }
    }
}
