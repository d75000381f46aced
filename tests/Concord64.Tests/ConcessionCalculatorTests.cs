/*
 * Checks that ConcessionCalculator moves a price a given number of ticks for futures and stocks,
 * using each price band's own tick when a move crosses a band edge. Also checks that
 * RuleKeyConverter.TwStock maps stock codes to their rule groups.
 */
using Core.BusinessLogic.Concession;
using Xunit;

namespace Concord64.Tests
{
    public class ConcessionCalculatorTests
    {
        [Fact]
        public void FutureSymbolStepsAcrossABandEdge()
        {
            var calculator = new ConcessionCalculator(Module.Future);

            // TXO: 0.1 below 10, 0.5 from 10 to 50.
            Assert.Equal(11.5, calculator.GetConcessionPrice("TXO", 9.8, 5), 6);
            // Downward: 11.5, 11.0, 10.5, 10.0 by 0.5, then 9.9 and 9.8 by 0.1, which is five
            // ticks.
            Assert.Equal(9.8, calculator.GetConcessionPrice("TXO", 11.5, 5, false), 6);
            // A futures symbol with one tick size.
            Assert.Equal(17005, calculator.GetConcessionPrice("TXF", 17000, 5), 6);
        }

        [Fact]
        public void StockSymbolStepsAcrossABandEdge()
        {
            var calculator = new ConcessionCalculator(Module.Stock);

            // Listed stock (R1): 0.05 below 50, 0.1 from 50 to 100; the band edge takes two ticks.
            Assert.Equal(50.3, calculator.GetConcessionPrice("2330", 49.9, 5), 6);
            // Downward: 50.3, 50.2, 50.1, 50.0 by 0.1, then 49.95 and 49.9 by 0.05, which is five
            // ticks.
            Assert.Equal(49.9, calculator.GetConcessionPrice("2330", 50.3, 5, false), 6);
            // ETF (R4): 0.01 below 50.
            Assert.Equal(30.03, calculator.GetConcessionPrice("00632R", 30, 3), 6);
        }

        [Fact]
        public void StockCodesMapToTheirRuleGroups()
        {
            Assert.Equal("R1", RuleKeyConverter.TwStock.Convert("2330"));
            Assert.Equal("R2", RuleKeyConverter.TwStock.Convert("030001"));
            Assert.Equal("R4", RuleKeyConverter.TwStock.Convert("00632R"));
            Assert.Equal("R3", RuleKeyConverter.TwStock.Convert("123456"));
            // A code matching no group gives an empty key.
            Assert.Equal("", RuleKeyConverter.TwStock.Convert("XYZ"));
        }

        [Fact]
        public void UnknownSymbolMovesOneUnitPerStep()
        {
            // NOPE has no rule, so each of the three steps adds 1: 100 becomes 103.
            Assert.Equal(103, new ConcessionCalculator(Module.Future).GetConcessionPrice("NOPE", 100, 3), 6);
        }
    }
}
