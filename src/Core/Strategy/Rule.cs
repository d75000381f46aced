/*
 * Models one threshold rule, made of a value, a comparison direction and an enabled flag, and
 * compares it with a paired opponent rule to decide how their ranges overlap.
 * GetRuleRangeConflictType classifies the pair as no conflict, fatal conflict, win or lose.
 * GenerateDisplayString uses that result to choose between a conflict message, a single condition
 * or a two-line range. SimpleDisplayString and FullDisplayString differ only in the label and
 * conflict strings they pass in. The opponent must be non-null whenever this rule is enabled,
 * because both paths read it after the Enable check.
 */
using Core.GlobalData;

namespace Core.Strategy
{
    /// <summary>
    /// 此類別中使用到的
    /// OnShelve OFF；用來做上下架規則，
    /// OnShelve: 當下條件入場。
    /// OFF:      條件離場。
    /// </summary>
    public class Rule
    {
        public double Value { get; set; }
        public EStrategyDirection Direction { get; set; }
        public bool Enable { get; set; }

        /// <summary>
        /// Ignores Enable; GetRuleRangeConflictType has already returned for disabled rules before
        /// it calls this.
        /// </summary>
        private bool IsEquleTo(Rule target)
        {
            return this.Direction == target.Direction && this.Value == target.Value;
        }

        /// <summary>
        /// True for Large and LargeOrEqual; every other direction counts as the Less side in the
        /// conflict checks.
        /// </summary>
        public bool IsLargeDirection
        {
            get { return this.Direction == EStrategyDirection.Large || this.Direction == EStrategyDirection.LargeOrEqual; }
        }

        public string SimpleDisplayString(EStrategyUnitType strategyUnitType, Rule opponent)
        {
            string str_L = "DD";
            string str_R = "MDD";
            string str_Conflict = "Conflict!!";
            return this.GenerateDisplayString(str_L, str_R, str_Conflict, strategyUnitType, opponent);
        }

        public string FullDisplayString(EStrategyUnitType strategyUnitType, Rule opponent)
        {
            string str_L = "策略虧損(DD)";
            string str_R = "最大策略虧損(MDD)";
            string str_Conflict = "設定衝突:與另一個規則有模稜兩可的情況!";
            return this.GenerateDisplayString(str_L, str_R, str_Conflict, strategyUnitType, opponent);
        }

        private string GenerateDisplayString(string str_L, string str_R, string str_Conflict, EStrategyUnitType strategyUnitType, Rule opponent)
        {
            string txt = "";
            // A disabled rule shows a single space, and this happens before the opponent is read.
            if (!this.Enable) return " ";
            ERuleRangeConflictType conflictType = this.GetRuleRangeConflictType(opponent, strategyUnitType);
            if (conflictType == ERuleRangeConflictType.FatalConflict)
            {
                return str_Conflict;
            }
            string str = "";

            string RightValueString = "";
            // Builds the right-hand part for each unit. Delta writes the second label with '+' for
            // positive values and no sign otherwise, because a negative number's ToString already
            // carries '-'. Percentage writes the second label with '*' and a '%' suffix. Value
            // writes only the number. For Delta, direction Large and Value 3, the result is 'DD >
            // MDD+3', and Value 0 drops the number, giving 'DD > MDD'.
            switch (strategyUnitType)
            {
                case EStrategyUnitType.Delta:
                    string sign = "";
                    if (this.Value > 0)
                        sign = "+";
                    else if (this.Value < 0)
                        sign = "";
                    RightValueString = str_R + sign;
                    str = "";
                    break;
                case EStrategyUnitType.Percentage:
                    RightValueString = str_R + "*";
                    str = "%";
                    break;
                case EStrategyUnitType.Value:
                    RightValueString = "";
                    break;
            }
            txt = str_L + " " + this.GetDirectionSymbol(this.Direction) + " " + RightValueString + (this.Value == 0 && strategyUnitType == EStrategyUnitType.Delta ? "" : this.Value.ToString()) + str;

            // When this rule's range is the wider one, the text shows what is left of it after
            // removing the opponent's range. The opponent's direction is flipped to its complement
            // and appended, joined by '&' and a newline. For Value units, this '≧ 3' against
            // opponent '> 5' gives 'DD ≧ 3' and then 'DD ≦ 5'.
            if (conflictType == ERuleRangeConflictType.Lose)
            {
                EStrategyDirection opDirection = EStrategyDirection.Less;
                switch (opponent.Direction)
                {
                    case EStrategyDirection.Large: opDirection = EStrategyDirection.LessOrEqual; break;
                    case EStrategyDirection.LargeOrEqual: opDirection = EStrategyDirection.Less; break;
                    case EStrategyDirection.LessOrEqual: opDirection = EStrategyDirection.Large; break;
                    case EStrategyDirection.Less: opDirection = EStrategyDirection.LargeOrEqual; break;
                }
                switch (strategyUnitType)
                {
                    case EStrategyUnitType.Delta:
                        string sign = "";
                        if (opponent.Value > 0)
                            sign = "+";
                        else if (opponent.Value < 0)
                            sign = "";
                        RightValueString = str_R + sign;
                        str = "";
                        break;
                    case EStrategyUnitType.Percentage:
                        RightValueString = str_R + "*";
                        str = "%";
                        break;
                    case EStrategyUnitType.Value:
                        RightValueString = "";
                        break;
                }
                txt = txt + "&\n" + str_L + " " + this.GetDirectionSymbol(opDirection) + " " + RightValueString + (opponent.Value == 0 && strategyUnitType == EStrategyUnitType.Delta ? "" : opponent.Value.ToString()) + str;

                // Equal values leave a single point, so the two lines are replaced by an equality;
                // for example, '≧ 5' against '> 5' becomes 'DD = 5'.
                if (this.Value == opponent.Value)
                {
                    txt = str_L + " = " + RightValueString + (opponent.Value == 0 && strategyUnitType == EStrategyUnitType.Delta ? "" : opponent.Value.ToString()) + str;
                }
            }
            return txt;
        }

        /// <summary>
        /// "判斷是否有衝突情形"
        /// </summary>
        /// <param name="opponent">另一個同等規則 e.x 上架與下架</param>
        /// <param name="unitType">規則比較單位</param>
        /// <returns></returns>
        public ERuleRangeConflictType GetRuleRangeConflictType(Rule opponent, EStrategyUnitType unitType)
        {

            if (!this.Enable || !opponent.Enable)
            {
                return ERuleRangeConflictType.NoneConflict;  // if this is filter by enable , not conflict
            }

            // Identical direction and value count as fatal, so two rules cannot share the same
            // threshold.
            if (this.IsEquleTo(opponent))
            {
                return ERuleRangeConflictType.FatalConflict;
            }

            double ownValue = 0;
            double opponentValue = 0;
            // Every unit type takes the raw values, so the comparison below is the same for Delta,
            // Percentage and Value.
            switch (unitType)
            {
                case EStrategyUnitType.Delta:
                case EStrategyUnitType.Percentage:
                case EStrategyUnitType.Value:
                default:
                    ownValue = this.Value;
                    opponentValue = opponent.Value;
                    break;
            }

            // Same-side rules give nested ranges. Win means this rule's range lies inside the
            // opponent's, and Lose means it is the wider one. On the Large side, a higher value is
            // narrower, and at equal values the strict Large is narrower; for example, '> 5'
            // against '≧ 5' wins.
            if (this.IsLargeDirection == opponent.IsLargeDirection)
            {
                if (this.IsLargeDirection == true)
                {
                    if (ownValue == opponentValue)
                    {
                        if (this.Direction == EStrategyDirection.Large)
                        {
                            return ERuleRangeConflictType.Win;
                        }
                        else
                        {
                            return ERuleRangeConflictType.Lose;
                        }
                    }
                    else if (ownValue > opponentValue)
                    {
                        return ERuleRangeConflictType.Win;
                    }
                    else
                    {
                        return ERuleRangeConflictType.Lose;
                    }

                }
                else
                {
                    if (ownValue == opponentValue)
                    {
                        if (this.Direction == EStrategyDirection.Less)
                        {
                            return ERuleRangeConflictType.Win;
                        }
                        else
                        {
                            return ERuleRangeConflictType.Lose;
                        }

                    }
                    else if (ownValue < opponentValue)
                    {
                        return ERuleRangeConflictType.Win;
                    }
                    else
                    {
                        return ERuleRangeConflictType.Lose;
                    }
                }

            }
            else if (this.IsLargeDirection == true)
            {
                if (ownValue == opponentValue)
                {
                    if (this.Direction == EStrategyDirection.LargeOrEqual && opponent.Direction == EStrategyDirection.LessOrEqual)
                    {
                        return ERuleRangeConflictType.FatalConflict;
                    }
                    else
                    {
                        return ERuleRangeConflictType.NoneConflict;
                    }

                }
                else if (ownValue < opponentValue)
                {
                    return ERuleRangeConflictType.FatalConflict;

                }
                else
                {
                    return ERuleRangeConflictType.NoneConflict;
                }
            }
            else
            {
                // Mirror of the Large branch: the ranges overlap when this upper bound lies above
                // the opponent's lower bound, or when both are inclusive at the same value.
                if (ownValue == opponentValue)
                {
                    if (this.Direction == EStrategyDirection.LessOrEqual && opponent.Direction == EStrategyDirection.LargeOrEqual)
                        return ERuleRangeConflictType.FatalConflict;
                    else
                        return ERuleRangeConflictType.NoneConflict;
                }
                else if (ownValue > opponentValue)
                {
                    return ERuleRangeConflictType.FatalConflict;
                }
                else
                {
                    return ERuleRangeConflictType.NoneConflict;
                }
            }
        }

        /// <summary>
        /// Any other direction gives an empty symbol, leaving only the surrounding spaces in the
        /// display text.
        /// </summary>
        public string GetDirectionSymbol(EStrategyDirection direction)
        {
            switch (direction)
            {
                case EStrategyDirection.Large: return ">";
                case EStrategyDirection.LargeOrEqual: return "≧";
                case EStrategyDirection.LessOrEqual: return "≦";
                case EStrategyDirection.Less: return "<";
                default: return "";
            }
        }
    }
}
