/*
 * Checks RulePair's shelving rules. It covers how each direction and unit turns a rule's value and
 * MDD into a DD threshold, and how the on and off rules' ranges are judged for conflict. It also
 * covers how, when one rule's range lies inside the other's, the inner rule keeps the shared part
 * and the outer rule keeps only the rest. Pair builds a pair whose on rule is always enabled. The
 * off rule is enabled unless the caller says otherwise.
 */
using Core.Strategy;
using Xunit;

namespace Concord64.Tests
{
    public class RulePairTests
    {
        /// <summary>
        /// offEnabled is false in the first test, so only the on rule can answer there.
        /// </summary>
        private static RulePair Pair(EStrategyUnitType unit, EStrategyDirection onDirection, double onValue, EStrategyDirection offDirection, double offValue, bool offEnabled = true)
        {
            return new RulePair()
            {
                StrategyUnitType = unit,
                EnableOnShelves = true, OnShelveDirection = onDirection, OnValue = onValue,
                EnableOffShelves = offEnabled, OffShelveDirection = offDirection, OffValue = offValue
            };
        }

        [Fact]
        public void EachDirectionAndUnitComparesDDWithItsThreshold()
        {
            // With MDD 100 each unit puts the threshold at 80: MDD-20, MDD*80%, 80.
            var units = new[] { (EStrategyUnitType.Delta, -20.0), (EStrategyUnitType.Percentage, 80.0), (EStrategyUnitType.Value, 80.0) };
            // Each string holds the results for DD 79, 80 and 81 in that order. For example,
            // LessOrEqual against a threshold of 80 is true, true, false, which gives "110".
            var directions = new[] { (EStrategyDirection.Less, "100"), (EStrategyDirection.LessOrEqual, "110"), (EStrategyDirection.LargeOrEqual, "011"), (EStrategyDirection.Large, "001") };
            foreach (var (unit, value) in units)
            {
                foreach (var (direction, expected) in directions)
                {
                    // The off rule is given Less 0 but disabled, so only the on rule is under
                    // test.
                    var pair = Pair(unit, direction, value, EStrategyDirection.Less, 0, false);
                    string got = "";
                    foreach (double dd in new[] { 79.0, 80.0, 81.0 })
                        got += pair.IsRuleTriggered(EShelvesType.On, dd, 100, out _) ? "1" : "0";
                    // The message names the unit and direction and shows the actual bits, so a
                    // failure shows which combination broke.
                    Assert.True(expected == got, $"{unit} {direction}: {got}");
                }
            }
        }

        [Fact]
        public void OverlappingRangesConflictInEveryUnit()
        {
            foreach (var unit in new[] { EStrategyUnitType.Delta, EStrategyUnitType.Value })
            {
                // DD ≧ 3 and DD ≦ 5 share 3..5: the rule window refuses to save it.
                var overlap = Pair(unit, EStrategyDirection.LargeOrEqual, 3, EStrategyDirection.LessOrEqual, 5);
                // With a FatalConflict the on-shelve summary text becomes "Conflict!!" instead of
                // a rule description.
                Assert.Equal(ERuleRangeConflictType.FatalConflict, overlap.OnRule.GetRuleRangeConflictType(overlap.OffRule, unit));
                Assert.Equal("Conflict!!", overlap.OnShelveSimpleString);

                // Swapping the values gives DD ≧ 5 and DD ≦ 3, which share no DD.
                var apart = Pair(unit, EStrategyDirection.LargeOrEqual, 5, EStrategyDirection.LessOrEqual, 3);
                Assert.Equal(ERuleRangeConflictType.NoneConflict, apart.OnRule.GetRuleRangeConflictType(apart.OffRule, unit));
            }
        }

        [Fact]
        public void TheWiderOfTwoNestedRulesLeavesTheNarrowerItsRange()
        {
            // On: DD > MDD+5 lies inside off: DD > MDD+3, so off holds only (MDD+3, MDD+5].
            var pair = Pair(EStrategyUnitType.Delta, EStrategyDirection.Large, 5, EStrategyDirection.Large, 3);

            Assert.Equal(ERuleRangeConflictType.Win, pair.OnRule.GetRuleRangeConflictType(pair.OffRule, EStrategyUnitType.Delta));
            // With MDD 100 and DD 110, the on rule is DD > 105, so it triggers. Its message
            // carries the text checked next.
            Assert.True(pair.IsRuleTriggered(EShelvesType.On, 110, 100, out string msg));
            Assert.Contains("上架", msg);
            // The off rule is DD > 103, but the on rule wins the overlap. DD 110 therefore doesn't
            // trigger off, while 104 lies in (103, 105] and does.
            Assert.False(pair.IsRuleTriggered(EShelvesType.Off, 110, 100, out _));
            Assert.True(pair.IsRuleTriggered(EShelvesType.Off, 104, 100, out _));
            // The off summary joins its own bound and the bound it was cut to with "&" and a
            // newline.
            Assert.Equal("DD > MDD+3&\nDD ≦ MDD+5", pair.OffShelveSimpleString);
        }
    }
}
