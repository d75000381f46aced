/*
 * Keeps an on-shelf and an off-shelf Rule side by side under one unit type, exposes their settings
 * as bindable properties, and decides whether either rule fires for a pair of inputs. The public
 * IsRuleTriggered maps the shelves type to the private overload. That overload builds a threshold
 * from StrategyUnitType and the rule's Value, compares the left input against it, and, when the
 * opponent rule is enabled and this rule loses the range conflict, also requires the negation of
 * the opponent's condition. Both the display strings and the trigger check read the same two Rule
 * instances and StrategyUnitType, so a change made through a wrapper is seen at once by the next
 * check.
 */
using System;
using System.ComponentModel;
using Core.GlobalData;
using ExtLib.PropertyChanged;

namespace Core.Strategy
{
    /// <summary>
    /// Pairs an on-shelf and an off-shelf rule under one unit type, and each rule is the other's
    /// opponent in conflict checks. Only the wrapper properties raise PropertyChanged; writing
    /// OnRule or OffRule members directly raises none.
    /// </summary>
    public class RulePair : INotifyPropertyChanged
    {
        #region UI
        /// <summary>
        /// Placeholder name until a caller assigns one.
        /// </summary>
        private string _name = "RuleName";
        public event PropertyChangedEventHandler PropertyChanged;

        public String RuleName
        {
            get { return _name; }
            // The null-conditional call means a setter with no subscribers just stores the value.
            set { _name = value; this.PropertyChanged?.InvokeExt(this, new PropertyChangedEventArgs("RuleName")); }
        }

        /// <summary>
        /// Selects which threshold formula IsRuleTriggered uses; Delta applies until changed.
        /// </summary>
        private EStrategyUnitType _strategyUnitType = EStrategyUnitType.Delta;
        public EStrategyUnitType StrategyUnitType
        {
            get { return _strategyUnitType; }
            set { _strategyUnitType = value; this.PropertyChanged?.InvokeExt(this, new PropertyChangedEventArgs("StrategyUnitType")); }
        }
        private bool _positionFix;

        /// <summary>
        /// The private setters and the initializers mean each pair starts with two separate Rule
        /// objects; no member shown here replaces them, so the wrappers always act on these same
        /// instances.
        /// </summary>
        public Rule OnRule { get; private set; } = new Rule();
        public Rule OffRule { get; private set; } = new Rule();

        public bool PositionFix
        {
            get { return _positionFix; }
            set { _positionFix = value; this.PropertyChanged?.InvokeExt(this, new PropertyChangedEventArgs("PositionFix")); }
        }

        /// <summary>
        /// Display form of PositionFix: a single space when false, a check mark when true.
        /// </summary>
        [ChangeDependOn("PositionFix")]
        public string PositionFix_Str
        {
            get
            {
                if (!this.PositionFix) return " ";
                else return "✅";
            }
        }

        public bool EnableOnShelves
        {
            // The wrappers hold no state of their own; they read and write the Rule members and
            // then raise change notices under the wrapper names.
            get { return this.OnRule.Enable; }
            set { this.OnRule.Enable = value; this.PropertyChanged?.InvokeExt(this, new PropertyChangedEventArgs("EnableOnShelves")); }
        }

        public double OnValue
        {
            get { return this.OnRule.Value; }
            set { this.OnRule.Value = value; this.PropertyChanged?.InvokeExt(this, new PropertyChangedEventArgs("OnValue")); }
        }

        public EStrategyDirection OnShelveDirection
        {
            get { return this.OnRule.Direction; }
            set { this.OnRule.Direction = value; this.PropertyChanged?.InvokeExt(this, new PropertyChangedEventArgs("OnShelveDirection")); }
        }

        public bool EnableOffShelves
        {
            get { return this.OffRule.Enable; }
            set { this.OffRule.Enable = value; this.PropertyChanged?.InvokeExt(this, new PropertyChangedEventArgs("EnableOffShelves")); }
        }

        public double OffValue
        {
            get { return this.OffRule.Value; }
            set { this.OffRule.Value = value; this.PropertyChanged?.InvokeExt(this, new PropertyChangedEventArgs("OffValue")); }
        }
        public EStrategyDirection OffShelveDirection
        {
            get { return this.OffRule.Direction; }
            set { this.OffRule.Direction = value; this.PropertyChanged?.InvokeExt(this, new PropertyChangedEventArgs("OffShelveDirection")); }
        }


        #endregion

        #region simple display

        /// <summary>
        /// Declared to depend on every wrapper input of both rules, because the opponent's settings
        /// change this rule's conflict result and its Lose text.
        /// </summary>
        [ChangeDependOn("StrategyUnitType")]
        [ChangeDependOn("EnableOnShelves")]
        [ChangeDependOn("OnValue")]
        [ChangeDependOn("OnShelveDirection")]
        [ChangeDependOn("EnableOffShelves")]
        [ChangeDependOn("OffValue")]
        [ChangeDependOn("OffShelveDirection")]
        public string OnShelveSimpleString
        {
            get
            {
                // OffRule is passed as the opponent, so the on-shelf text reflects a conflict with
                // the off-shelf rule.
                return this.OnRule.SimpleDisplayString(this.StrategyUnitType, this.OffRule);
            }
        }
        [ChangeDependOn("StrategyUnitType")]
        [ChangeDependOn("EnableOnShelves")]
        [ChangeDependOn("OnValue")]
        [ChangeDependOn("OnShelveDirection")]
        [ChangeDependOn("EnableOffShelves")]
        [ChangeDependOn("OffValue")]
        [ChangeDependOn("OffShelveDirection")]
        public string OffShelveSimpleString
        {
            get
            {
                // Mirror of the on-shelf string, with OnRule as the opponent.
                return this.OffRule.SimpleDisplayString(this.StrategyUnitType, this.OnRule);
            }
        }
        #endregion


        /// <summary>
        /// Any shelves type other than On or Off never triggers.
        /// </summary>
        public bool IsRuleTriggered(EShelvesType shelvesType, double leftInput, double rightInput, out string triggedMsg)
        {
            // An out parameter must be set on every path, so the empty message is what callers get
            // whenever nothing fires.
            triggedMsg = "";
            if (shelvesType == EShelvesType.On)
            {
                return this.IsRuleTriggered(true, leftInput, rightInput, out triggedMsg);
            }
            else if (shelvesType == EShelvesType.Off)
            {
                return this.IsRuleTriggered(false, leftInput, rightInput, out triggedMsg);
            }
            else
            {
                return false;
            }
        }

        private bool IsRuleTriggered(bool checkOnRule, double leftInput, double rightInput, out string triggedMsg)
        {

            triggedMsg = "";
            // The rule not being checked becomes the opponent, so the same code serves both
            // directions.
            Rule targetRule = checkOnRule ? this.OnRule : this.OffRule;
            Rule OppositionRule = checkOnRule ? this.OffRule : this.OnRule;
            double rightValue = 0;
            bool targetRuleTrue = false;
            bool opponentNegationTrue = false;
            // A disabled rule never fires, and its opponent is not looked at.
            if (!targetRule.Enable)
            {
                return false;
            }

            // Threshold per unit type. With MDD 200, Value -50 gives 150 in Delta, and Value 80
            // gives 160 in Percentage. The Value unit ignores rightInput.
            switch (this.StrategyUnitType)
            {
                case EStrategyUnitType.Delta: rightValue = rightInput + targetRule.Value; break;
                case EStrategyUnitType.Percentage: rightValue = rightInput * targetRule.Value * 0.01; break;
                case EStrategyUnitType.Value: rightValue = targetRule.Value; break;
            }

            // The left input is compared against the threshold using the rule's own direction.
            targetRuleTrue = new ComparisonPair() { Direction = targetRule.Direction, leftValue = leftInput, rightValue = rightValue }.IsTrue;


            // Only a Lose result adds the negated opponent condition, matching the "&" line of the
            // display text. Win, NoneConflict and FatalConflict leave opponentNegationTrue true, so this rule
            // alone decides.
            if (OppositionRule.Enable && targetRule.GetRuleRangeConflictType(OppositionRule, this.StrategyUnitType) == ERuleRangeConflictType.Lose)
            {
                // The opponent threshold uses the same three formulas with the opponent's Value,
                // and it overwrites rightValue, which is no longer needed once targetRuleTrue is
                // known.
                switch (this.StrategyUnitType)
                {
                    case EStrategyUnitType.Delta: rightValue = rightInput + OppositionRule.Value; break;
                    case EStrategyUnitType.Percentage: rightValue = rightInput * OppositionRule.Value * 0.01; break;
                    case EStrategyUnitType.Value: rightValue = OppositionRule.Value; break;
                }

                // Each direction maps to its logical negation, Large to LessOrEqual and
                // LargeOrEqual to Less, and back. For example, an opponent of Large 150 becomes a
                // requirement of at most 150. A direction outside these four keeps the Less
                // default.
                EStrategyDirection opDirection = EStrategyDirection.Less;
                switch (OppositionRule.Direction)
                {
                    case EStrategyDirection.Large: opDirection = EStrategyDirection.LessOrEqual; break;
                    case EStrategyDirection.LargeOrEqual: opDirection = EStrategyDirection.Less; break;
                    case EStrategyDirection.LessOrEqual: opDirection = EStrategyDirection.Large; break;
                    case EStrategyDirection.Less: opDirection = EStrategyDirection.LargeOrEqual; break;
                }
                opponentNegationTrue = new ComparisonPair() { Direction = opDirection, leftValue = leftInput, rightValue = rightValue }.IsTrue;

            }
            else
            {
                // Any result other than Lose, or a disabled opponent, adds no second condition.
                opponentNegationTrue = true;
            }
            // A rule fires only when its own comparison holds and, after a Lose, the input also
            // falls outside the opponent's range.
            if (targetRuleTrue && opponentNegationTrue)
            {
                // Reuses the simple display string, so the message shows the narrowed range
                // whenever this rule loses.
                triggedMsg = $"觸發{(checkOnRule ? "上架" : "下架")}規則 {(checkOnRule ? this.OnShelveSimpleString : this.OffShelveSimpleString)} (DD={leftInput}, MDD={rightInput})";
                return true;
            }
            else
                return false;
        }

        private bool Compare(double reference, double value, EStrategyDirection direction)
        {
            switch (direction)
            {
                case EStrategyDirection.Less: break;
                case EStrategyDirection.LessOrEqual: break;
                case EStrategyDirection.LargeOrEqual: break;
                case EStrategyDirection.Large: break;
            }
            return false;
        }
    }
}
